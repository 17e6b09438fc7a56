namespace MelsaNix.Models;

public class SoftwareInventory
{
    /// <summary>The kinds of agent reply an inventory is built from.</summary>
    public enum Inventory_Type { DELL_HEALTHDETAIL }
}

/// <summary>One field of an inventory item.</summary>
public class SOFTWAREINFORMATION
{
    public string? Key { get; set; }
    public string? Value { get; set; }
}
