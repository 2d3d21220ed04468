/*
 * Gives the byte width of each data size: 1, 2 and 4.
 */
using System;

namespace item
{
    namespace EvsaLin
    {
            public enum DataSize
            {
                Byte = 1,
                Word = 2,
                DWord = 4
            }
    }
}
