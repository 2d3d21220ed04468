/*
 * Holds the Profibus and Profinet values. These are the bus activation flags, tech module and
 * operation mode, the Profibus control and status words, and the Profinet interface, port and
 * name. Unlike CANOpen, its tech module, units and feed constant are signed IntData.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Parameters.Interop;

public class Profibus
{
    public ProductData ProductData { get; set; }
    public IntData ConnectionStatus { get; set; }
    public IntData TechModule { get; set; }
    public UIntData PROFIBus { get; set; }
    public UIntData CANOpenActive { get; set; }
    public UIntData EtherCatActive { get; set; }
    public UIntData OperationMode { get; set; }
    public IntData ProfibusControlWord { get; set; }
    public IntData ProfibusStatusWord { get; set; }
    public IntData ProfinetInterface { get; set; }
    public IntData ProfinetPort { get; set; }
    public StringData ProfinetName { get; set; }
    /// <summary>
    /// Each quantity comes as a base unit paired with a scale value; the feed constant also has a
    /// numerator and a divisor.
    /// </summary>
    public IntData PositionBaseUnit { get; set; }
    public IntData PositionUnitScale { get; set; }
    public IntData SpeedBaseUnit { get; set; }
    public IntData SpeedUnitScale { get; set; }
    public IntData AccelerationBaseUnit { get; set; }
    public IntData AccelerationUnitScale { get; set; }
    public IntData FeedConstantBaseUnit { get; set; }
    public IntData FeedConstantUnitScale { get; set; }
    public IntData FeedConstantNumerator { get; set; }
    public IntData FeedConstantDivisor { get; set; }
}
