/*
 * A software image record: its name, category id and name, path or URL, owner, labels and file
 * size, with creation and modification fields. The file size is kept as text.
 */
namespace MelsaNix.Models
{
    public class SoftwareImages
    {
        public int image_id { get; set; }
        public string image_name { get; set; }
        public int image_category_id { get; set; }
        public string? image_path { get; set; }
        public string? image_url { get; set; }
        public string owner { get; set; }
        public DateTime date_created { get; set; }
        public string? user_modified { get; set; }
        public DateTime date_modified { get; set; }
        public string? labels { get; set; }
        public string? category_name { get; set; }
        public string? filesize { get; set; }

    }
}
