/*
 * Groups folder paths, a test connection string and a schedule time with one connection string
 * that every caller shares.
 */
namespace MelsaNix.Models;

public class AppSettings
{
    public string? TestConnectionString { get; set; }
    public string? RootPath { get; set; }
    public string? SubISOPath { get; set; }
    public string? SubBacupPath { get; set; }
    public string? SQLFileFolder { get; set; }
    public int Scheduletime { get; set; }

    /// <summary>
    /// Static, so the value belongs to the type rather than to any instance.
    /// </summary>
    public static string? ConnectionString { get; set; }

}
