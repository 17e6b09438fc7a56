/*
 * One version per row: a version name and a build version, both kept as text.
 */
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    public class tblPortalVersions
    {
        [Key]
        public int version_id { get; set; }

        public string? version_name { get; set; }

        public string? build_version { get; set; }
    }
}
