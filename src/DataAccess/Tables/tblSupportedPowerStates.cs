/*
 * Lists the power state values each system supports, one row per value, with the time the row was
 * created.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    public class tblSupportedPowerStates
    {
        [Key]
        public int id { get; set; }

        public int system_id { get; set; }

        public int power_state_value { get; set; }

        public DateTime date_created { get; set; }
    }
}
