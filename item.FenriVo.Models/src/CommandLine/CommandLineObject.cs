namespace item.FenriVo.Models.CommandLine;

/// <summary>
/// A controller object the command line offers by index and subindex.
/// </summary>
public class CommandLineObject
{
    public enum DataSize
    {
        Byte = 1,
        Word = 2,
        DWord = 4
    }

    public int Index { get; set; }
    public byte SubIndex { get; set; }
    public DataSize Size { get; set; }
}

public class CommandLineInput
{
    public short Index { get; set; }
    public byte SubIndex { get; set; }
    public CommandLineObject.DataSize Size { get; set; }
    public double Value { get; set; }
    public bool WriteDirectly { get; set; }
}
