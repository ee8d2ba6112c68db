namespace BrasaVia.UI
{
    /// <summary>
    /// Typ eines MenuButtons im Full-Screen-Menü (Tabs + Logout).
    /// </summary>
    public enum MenuButtonType
    {
        Ship,
        Inventory,
        Skills,
        Quests,
        Settings,
        Logout
    }

    /// <summary>
    /// Wann ein MenuButton sichtbar ist (nach Dock-Status).
    /// </summary>
    public enum MenuContext
    {
        Always,
        SpaceOnly,
        DockedOnly
    }
}
