using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;

namespace MelsaNix.DataService.Repository
{
    /// <summary>
    /// Keeps the log entries read from a system.
    /// </summary>
    public class EventRepository
    {
        private readonly IDBSelector _context;

        public EventRepository(IDBSelector context)
        {
            _context = context;
        }

        public void SaveEvent(events_mast ev)
        {
            _context.Add(Global.SelectedDatabase, ev);
            _context.SaveChanges(Global.SelectedDatabase);
        }
    }
}
