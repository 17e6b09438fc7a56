namespace MelsaNix.Source_Files
{
    /// <summary>
    /// Values and helpers shared by every part of the API. The class is not static because some
    /// callers make an instance of it; its shared values are static members.
    /// </summary>
    public partial class Global
    {
        /// <summary>
        /// The database every repository works on: "postgres" or "mssql". Set at the start from
        /// Locations:SelectedDatabase.
        /// </summary>
        public static string SelectedDatabase = "postgres";

        public static string appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MelsaNix");

        public static string linuxappSettingsPath = Path.Combine(appDataPath, "settings");

        public static string windowsappSettingsPath = Path.Combine(appDataPath, "settings");
    }
}
