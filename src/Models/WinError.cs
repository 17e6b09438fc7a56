/*
 * Pairs a numeric error code with its message text.
 */
namespace MelsaNix.Models
{
    public class WinError
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
