/*
 * Numbers the digital outputs from 1 upward with no gaps; these are ordinals, not bit masks.
 */
namespace item
{
    namespace EvsaLin
    {
            public enum DigitalOut
            {
                /// <summary>
                /// There is no Dout0 here, although DigitalOutputsBits has one.
                /// </summary>
                Dout1 = 1,
                Dout2,
                Dout3,
                /// <summary>
                /// Numbering continues at 4, so EA88_1_Dout0 to Dout7 are 4 to 11 and EA88_2_Dout0
                /// to Dout7 are 12 to 19.
                /// </summary>
                EA88_1_Dout0,
                EA88_1_Dout1,
                EA88_1_Dout2,
                EA88_1_Dout3,
                EA88_1_Dout4,
                EA88_1_Dout5,
                EA88_1_Dout6,
                EA88_1_Dout7,
                EA88_2_Dout0,
                EA88_2_Dout1,
                EA88_2_Dout2,
                EA88_2_Dout3,
                EA88_2_Dout4,
                EA88_2_Dout5,
                EA88_2_Dout6,
                EA88_2_Dout7
            }
    }
}
