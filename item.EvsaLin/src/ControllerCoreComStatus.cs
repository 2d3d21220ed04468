/*
 * Declares two enums: a three-state connection status and a combinable set of single-bit status
 * flags.
 */
using System;

namespace item
{
    namespace EvsaLin
    {
            public enum ComStatus
            {
                /// <summary>
                /// Members have no explicit values, so they are numbered 0, 1 and 2;
                /// default(ComStatus) is therefore OFFLINE.
                /// </summary>
                OFFLINE,
                CONNECTED,
                TRYCONNECTION
            }

            /// <summary>
            /// Each member is a distinct single bit, so values combine with | and are tested with
            /// &amp; or HasFlag; for example, READ | VALID equals 0x1100.
            /// </summary>
            [Flags()]
            public enum ComStatusFlags
            {
                CHANGED = 0x1,
                WRITE = 0x2,
                READONLY = 0x4,
                WRITEONLY = 0x8,
                NOREAD = 0x10,
                NOWRITE = 0x20,
                RESTORE = 0x40,
                VOLATILE = 0x80,
                VALID = 0x100,
                PARAMCHANGED = 0x400,
                POINTER = 0x800,
                READ = 0x1000,
                HASVALUE = 0x2000,
                NOTREADABLE = 0x4000,
                UNITCHANGED = 0x8000,
                MINNOTREADABLE = 0x10000,
                MAXNOTREADABLE = 0x20000,
                DATASIZEBYTE = 0x40000,
                DATASIZEWORD = 0x80000,
                MINMAXVALID = 0x100000,
                OBSERVERALLOWED = 0x200000,
                CONTROLLERALLOWED = 0x400000,
                ISARRAY = 0x800000,
                /// <summary>
                /// Bits 0x1000000 through 0x8000000 have no name here.
                /// </summary>
                ISPART = 0x10000000,
                NOTSAVEDTOIMS = 0x20000000
            }
    }
}
