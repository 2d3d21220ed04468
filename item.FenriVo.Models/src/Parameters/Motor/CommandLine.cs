/*
 * Holds the sequence of command line objects for the motor parameters.
 */
using System.Collections.Generic;
using item.FenriVo.Models.CommandLine;

namespace item.FenriVo.Models.Parameters.Motor;

public class CommandLine
{
    public IEnumerable<CommandLineObject> Objects { get; set; }
}
