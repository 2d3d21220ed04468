using System.Collections.Generic;
using item.FenriVo.Models.CommandLine;
using item.FenriVo.Models.IDNs;
using TriniDat.Core.Shared;

namespace item.FenriVo.Models.Parameters.Motor;

public class CommandLine
{
    public IEnumerable<CommandLineObject> Objects { get; set; }
}
