namespace item.FenriVo.Wpf
{
    /// <summary>
    /// In which mode a page or control is shown: Simple outside expert mode, Expert in expert mode,
    /// God only in god mode; None (also read as Undefined) always.
    /// </summary>
    public enum VisibilityMode
    {
        None,
        Undefined = None,
        Simple,
        Expert,
        God
    }
}
