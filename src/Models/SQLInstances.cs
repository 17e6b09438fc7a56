/*
 * An SQL instance entry: a numeric id and an optional name.
 */
namespace MelsaNix.Models
{
    public class SQLInstances
    {
        public int Id { get; set; }

        public string? Name { get; set; }

    }
}
