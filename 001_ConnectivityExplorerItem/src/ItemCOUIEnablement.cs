namespace Connectivity.Explorer.Item
{
    /// <summary>Whether the client offers items and change orders, and whether a user may override that.</summary>
    public class ItemCOUIEnablement
    {
        public bool ItemEnabled { get; set; }
        public bool AllowItemOverride { get; set; }
        public bool COEnabled { get; set; }
        public bool AllowCOOverride { get; set; }
    }
}
