using item.EvsaLin;

namespace item.FenriVo.Models.CommandLine;

/// <summary>
/// A controller object read by index and subindex; ObjectId is null for an object the core does not know.
/// </summary>
public class CommandLineResult
{
    public ComObjectType? ObjectId { get; set; }
    public int? ValueInt { get; set; }
    public string StringRepresentation { get; set; }
    public int? MinimumInt { get; set; }
    public int? MaximumInt { get; set; }
    public double MinimumDouble { get; set; }
    public double MaximumDouble { get; set; }
    public string ValueType { get; set; }
}

public class RegisterChangedInfo
{
    public int Index { get; set; }
    public int SubIndex { get; set; }
    public CommandLineResult Data { get; set; }
}
