namespace MelsaNix.Helper
{
    /// <summary>
    /// The page a caller asks for: PageNumber counts from 1.
    /// </summary>
    public abstract class QueryStringParameters
    {
        public int PageNumber { get; set; } = 1;

        public int PageSize { get; set; } = 100;
    }
}
