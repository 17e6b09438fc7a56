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

        /// <summary>
        /// Keeps each entry of a system once: an entry already stored is left as it is.
        /// </summary>
        public void SaveEvent(events_mast ev)
        {
            if (!_context.Query<events_mast>(Global.SelectedDatabase).Any(e => e.SYSTEM_ID == ev.SYSTEM_ID && e.SL == ev.SL))
            {
                _context.Add(Global.SelectedDatabase, ev);
                _context.SaveChanges(Global.SelectedDatabase);
            }
        }
    }
}
