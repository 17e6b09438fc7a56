using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    /// <summary>
    /// Console settings; the last row applies. "0" in button_dependency reads the whole firmware
    /// inventory for a boot-to-text session (else only what boot configuration needs), "0" in
    /// keyboard_and_mouse_technique gives the user's keyboard and mouse technique (else the
    /// administrator's).
    /// </summary>
    public class tblsettings
    {
        [Key]
        public int settings_id { get; set; }

        public string? button_dependency { get; set; }

        public string? keyboard_and_mouse_technique { get; set; }
    }
}
