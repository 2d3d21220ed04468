/*
 * Exposes the initialization state and connection status data objects a dashboard binds to.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Dashboard;

public class DashboardWizard
{
    public UIntData InitializationState { get; set; }
    public IntData ConnectionStatus { get; set; }
}
