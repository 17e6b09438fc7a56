namespace MelsaNix.DataAccess.Tables
{
    /// <summary>
    /// A setting stored for one system; discovery only keeps empty lists of them.
    /// </summary>
    public class tblsystem_setting_data
    {
    }
}
