/*
 * Holds the current position, rotation and torque values for the sidebar.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.SidebarItems;

public class ActualValues
{
    public DoubleData CurrentPosition { get; set; }
    public DoubleData CurrentRotation { get; set; }
    public DoubleData CurrentTorque { get; set; }
}
