/*
 * Bit masks for outputs and status bits, combinable through the Flags attribute; unlike the input
 * masks, they start at bit 0.
 */
using System;

namespace item
{
    namespace EvsaLin
    {
            [Flags]
            public enum DigitalOutputsBits
            {
                None            = 0,
                Dout0           = 0x1,
                Dout1           = 0x2,
                Dout2           = 0x4,
                Dout3           = 0x8,
                /// <summary>
                /// The first expansion bank takes 0x10 to 0x800.
                /// </summary>
                EA88_1_Dout0    = 0x10,
                EA88_1_Dout1    = 0x20,
                EA88_1_Dout2    = 0x40,
                EA88_1_Dout3    = 0x80,
                EA88_1_Dout4    = 0x100,
                EA88_1_Dout5    = 0x200,
                EA88_1_Dout6    = 0x400,
                EA88_1_Dout7    = 0x800,
                /// <summary>
                /// CAN_LED and READY sit between the two expansion banks.
                /// </summary>
                CAN_LED         = 0x1000,
                READY           = 0x2000,
                EA88_2_Dout0    = 0x4000,
                EA88_2_Dout1    = 0x8000,
                EA88_2_Dout2    = 0x10000,
                EA88_2_Dout3    = 0x20000,
                EA88_2_Dout4    = 0x40000,
                EA88_2_Dout5    = 0x80000,
                EA88_2_Dout6    = 0x100000,
                EA88_2_Dout7    = 0x200000,
                /// <summary>
                /// BrakeOn is the highest mask, at 0x400000.
                /// </summary>
                BrakeOn         = 0x400000
            }
    }
}
