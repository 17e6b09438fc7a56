namespace MelsaNix.DataAccess.Tables
{
    /// <summary>
    /// The texts shown for an event id (Models.Events.BootSuccess, ...).
    /// </summary>
    public class tblMasterEvents
    {
        public int event_id { get; set; }

        public string event_desc { get; set; } = default!;

        public string additional_details { get; set; } = default!;
    }
}
