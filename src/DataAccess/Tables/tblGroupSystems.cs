/*
 * Links systems to groups; the composite key lets each group and system pair appear only once.
 */
using Microsoft.EntityFrameworkCore;

namespace MelsaNix.DataAccess.Tables
{
    [PrimaryKey("group_id", "system_id")]
    public class tblGroupSystems
    {
        public int group_id { get; set; }
        public int system_id { get; set; }
    }
}
