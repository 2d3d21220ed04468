/*
 * Flags enum, so Motor and ParallelDrive combine to 0x0003.
 */
using System;

namespace item.FenriVo.Services
{
    [Flags]
    public enum ApplicationType
    {
        None                = 0x0000,
        Motor               = 0x0001,
        ParallelDrive       = 0x0002
    }
}
