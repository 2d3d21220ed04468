namespace item.FenriVo.Wpf.Controls;

/// <summary>
/// The side of the window a sidebar is docked to.
/// </summary>
public enum DockingMode
{
    Left,
    Right
}
