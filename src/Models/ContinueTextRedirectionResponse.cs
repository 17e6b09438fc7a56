namespace MelsaNix.Models
{
    /// <summary>
    /// A system set to boot from an image with its console redirected to text: the USB redirection
    /// the image is connected to, the text redirection and its port, and the next boot device.
    /// </summary>
    public class ContinueTextRedirectionResponse
    {
        public string? ImageURL { get; set; }
        public int UsbInstanceNumber { get; set; }
        public int TextInstanceNumber { get; set; }
        public int PortNumber { get; set; }
        public string? BootSourceOverrideTarget { get; set; }
    }
}
