/*
 * Wraps one error code and message; the constructor creates WinError, so error is never null after
 * construction.
 */
namespace MelsaNix.Models
{
    public class ExceptionError
    {
        public class WinError
        {
            public int ErrorCode { get; set; }
            public string ErrorMessage { get; set; } = default!;
        }

        public ExceptionError()
        {
            error = new WinError();
        }

        public WinError error { get; set; } = default!;
    }
}
