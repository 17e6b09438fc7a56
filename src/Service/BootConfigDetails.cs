namespace MelsaNix.Service
{
    /// <summary>
    /// What a boot configuration function of a system gives: the keyboard and mouse technique of
    /// its console (whether a TCE/SMR request runs, the console class), or the functions enabled.
    /// </summary>
    public class BootConfigDetails
    {
        public string? keyboardandmouse { get; set; }
        public bool isTceSmrRequest { get; set; }
        public string? custClassName { get; set; }
        public string? functionenable { get; set; }
    }
}
