/*
 * Holds the CANopen, EtherCAT and Profibus activation flags, the tech module and the baud rate. It
 * also holds the position, speed and acceleration unit selections and the feed constant numerator
 * and divisor, all as unsigned values.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Parameters.Interop;

public class CANOpen
{
    public ProductData ProductData { get; set; }
    public UIntData CANOpenActive { get; set; }
    public UIntData EtherCatActive { get; set; }
    public UIntData ProfibusActive { get; set; }
    public UIntData TechModule { get; set; }
    public UIntData BaudRate { get; set; }
    public UIntData PositionUnit { get; set; }
    public UIntData SpeedUnit { get; set; }
    public UIntData AccelerationUnit { get; set; }
    public UIntData FeedConstantNumerator { get; set; }
    public UIntData FeedConstantDivisor { get; set; }
}
