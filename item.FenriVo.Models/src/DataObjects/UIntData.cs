namespace item.FenriVo.Models.DataObjects;

public class UIntData : NumericalData<uint>
{
    /// <summary>
    /// The four bytes of <see cref="NumericalData{T}.Value"/>, lowest first.
    /// </summary>
    public byte Byte1 => (byte)Value;

    public byte Byte2 => (byte)(Value >> 8);

    public byte Byte3 => (byte)(Value >> 16);

    public byte Byte4 => (byte)(Value >> 24);
}
