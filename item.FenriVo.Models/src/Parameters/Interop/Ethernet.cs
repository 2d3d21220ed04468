/*
 * Holds the single signed Ethernet configuration value.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Parameters.Interop;

public class Ethernet
{
    public IntData EthernetConfig { get; set; }
}
