using Microsoft.Extensions.Hosting;
using Microsoft.Win32;
using System.Diagnostics;

namespace MelsaNix.Source_Files
{
    public class DumpPreventionService : BackgroundService
    {
        /// <summary>
        /// Runs once at startup and then completes; it does not loop on stoppingToken.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            try
            {
                // Disable Windows Error Reporting (WER)
                using (RegistryKey? werKey = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows\Windows Error Reporting", writable: true))
                {
                    // If the key is missing or cannot be opened, werKey is null and this step is
                    // skipped silently.
                    werKey?.SetValue("Disabled", 1, RegistryValueKind.DWord);
                }

                // Disable LocalDumps for this process
                string exeName = Process.GetCurrentProcess().ProcessName + ".exe";
                // Registry.SetValue creates the per-executable key if absent, e.g. process
                // "MelsaNix" gives subkey "MelsaNix.exe".
                Registry.SetValue(
                    $@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\Windows Error Reporting\LocalDumps\{exeName}",
                    "DumpType",
                    0,
                    RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                // Failures, for example lacking rights to write HKLM, are only logged and never
                // stop the host.
                Console.WriteLine("Dump prevention failed: " + ex.Message);
            }
        }
    }
}
