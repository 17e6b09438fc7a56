/*
 * Ties a system to one stored credential; because system_id is the key, each system can have only
 * one row.
 */
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    public class tblSystemCredentials
    {
        [Key]
        public int system_id { get; set; }
        public int authentication_id { get; set; }
    }
}
