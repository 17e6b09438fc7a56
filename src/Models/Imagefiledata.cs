/*
 * Image entry with an id, a name, a URL, a category and a checked flag.
 */
namespace MelsaNix.Models
{
    public class Imagefiledata
    {
        public int id { get; set; }
        public string name { get; set; }
        public string url { get; set; }
        public string category { get; set; }
        public bool isChecked { get; set; }
    }
}
