namespace MelsaNix.Helper
{
    /// <summary>
    /// One page of a list, with the paging figures the X-Pagination header carries.
    /// </summary>
    public class PagedList<T> : List<T>
    {
        public int CurrentPage { get; private set; }
        public int TotalPages { get; private set; }
        public int PageSize { get; private set; }
        public int TotalCount { get; private set; }

        public bool HasPrevious => CurrentPage > 1;
        public bool HasNext => CurrentPage < TotalPages;

        public PagedList(List<T> items, int count, int pageNumber, int pageSize)
        {
            TotalCount = count;
            PageSize = pageSize;
            CurrentPage = pageNumber;
            // Rounds up so a partial last page counts: 25 items at page size 10 give 3 pages.
            TotalPages = (int)Math.Ceiling(count / (double)pageSize);
            AddRange(items);
        }

        public static PagedList<T> ToPagedList(IEnumerable<T> source, int pageNumber, int pageSize)
        {
            var list = source.ToList();
            // Pages start at 1: page 3 of size 10 skips 20. The whole source is listed first so it
            // can be counted.
            var items = list.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();
            return new PagedList<T>(items, list.Count, pageNumber, pageSize);
        }
    }
}
