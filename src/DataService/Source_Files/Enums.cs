namespace MelsaNix.DataService.Source_Files
{
    public static class Enums
    {
        /// <summary>
        /// The discovery choices of the client's radio items; "3" is a directory domain.
        /// </summary>
        public enum DiscoverType { Domain = 3 }
    }

    // Code inside MelsaNix.DataService writes Source_Files.Global and
    // Source_Files.JSONDoubleSerializable, which name this namespace: they are the classes of
    // MelsaNix.Source_Files.
    public class Global : MelsaNix.Source_Files.Global { }

    public class JSONDoubleSerializable : MelsaNix.Source_Files.JSONDoubleSerializable { }
}
