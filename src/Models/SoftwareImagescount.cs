/*
 * The number of software images in one image category, keyed by category name.
 */
using Microsoft.EntityFrameworkCore;

namespace MelsaNix.Models
{
    public class SoftwareImagescount
    {
        public string imagecategoryname { get; set; }
        public int imagecount { get; set; }
    }
}
