/*
 * One software image per row: name, category, path, URL, labels, size as text, and audit columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace MelsaNix.DataAccess.Tables
{
    public class tblSoftwareImages
    {
        [Key]
        public int image_id { get; set; }

        public string? image_name { get; set; }

        /// <summary>
        /// Has the same name as the key of tblSoftwareImageCategory; no relationship is declared,
        /// so the model does not enforce the match.
        /// </summary>
        public int image_category_id { get; set; }

        public string? image_path { get; set; }

        public string? image_url { get; set; }

        public string? owner { get; set; }

        public DateTime date_created { get; set; }

        public string? user_modified { get; set; }

        public DateTime date_modified { get; set; }
        public string? labels { get; set; }

        public string? filesize { get; set; }
    }
}
