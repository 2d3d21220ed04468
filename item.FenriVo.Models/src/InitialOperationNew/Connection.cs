/*
 * Pairs the connection status value with the connected device value.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.InitialOperationNew;

public class Connection
{
    public IntData ConnectionStatus { get; set; }
    public IntData ConnectionDevice { get; set; }
}
