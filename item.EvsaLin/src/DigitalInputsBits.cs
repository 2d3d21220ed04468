/*
 * Bit masks for digital inputs, expansion-module inputs and two analog inputs; the Flags attribute
 * lets several be combined into one value.
 */
using System;

namespace item
{
    namespace EvsaLin
    {
            [Flags]
            public enum DigitalInputsBits
            {
                None        = 0,
                /// <summary>
                /// Bit 0 (0x1) has no name, so Din0 starts at 0x2.
                /// </summary>
                Din0        = 0x2,
                Din1        = 0x4,
                Din2        = 0x8,
                Din3        = 0x10,
                Din4        = 0x20,
                Din5        = 0x40,
                Din6        = 0x80,
                Din7        = 0x100,
                Din8        = 0x200,
                Din9        = 0x400,
                Din10       = 0x800,
                Din11       = 0x1000,
                /// <summary>
                /// The first expansion bank's eight inputs take 0x2000 to 0x100000.
                /// </summary>
                EA88_1_Din0 = 0x2000,
                EA88_1_Din1 = 0x4000,
                EA88_1_Din2 = 0x8000,
                EA88_1_Din3 = 0x10000,
                EA88_1_Din4 = 0x20000,
                EA88_1_Din5 = 0x40000,
                EA88_1_Din6 = 0x80000,
                EA88_1_Din7 = 0x100000,
                /// <summary>
                /// The two analog inputs sit between the two expansion banks, with AIN2 on the
                /// lower bit.
                /// </summary>
                AIN2        = 0x200000,
                AIN1        = 0x400000,
                EA88_2_Din0 = 0x800000,
                EA88_2_Din1 = 0x1000000,
                EA88_2_Din2 = 0x2000000,
                EA88_2_Din3 = 0x4000000,
                EA88_2_Din4 = 0x8000000,
                EA88_2_Din5 = 0x10000000,
                EA88_2_Din6 = 0x20000000,
                /// <summary>
                /// 0x40000000 is the highest mask, so every combination still fits in a positive
                /// int.
                /// </summary>
                EA88_2_Din7 = 0x40000000,
            }
    }
}
