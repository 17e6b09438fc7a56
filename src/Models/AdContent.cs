/*
 * Plain data record holding an id, a value, its type and a selected object.
 */
namespace MelsaNix.Models;

public partial class AdContent
{
    public int id { get; set; }
    public string value { get; set; }
    public string type { get; set; }
    public string selectedobject { get; set; }
}
