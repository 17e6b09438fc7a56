using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    /// <summary>
    /// Category lookup referenced by tblSoftwareImages.image_category_id.
    /// </summary>
    public class tblSoftwareImageCategory
    {
        [Key]
        public int image_category_id { get; set; }

        public string? image_category_string { get; set; }

        public string? image_category_name { get; set; }
    }
}
