/*
 * Named bits of a second configuration word. 0x20 and 0x400 to 0x8000 have no member, so [Flags]
 * ToString prints the plain number when such a bit is set: 0x21 prints "33".
 */
using System;

namespace item
{
    namespace EvsaLin
    {
            [Flags]
            public enum Config225Word
            {
                AmplifyCurveDiscs                     = 0x1,
                NoValidityChangeOnRefMethodChange     = 0x2,
                HigherBrakeRampWins                   = 0x4,
                CompleteEmergencyBrakeBeforeDisabling = 0x8,
                AllowModeChangeOnEndswitch            = 0x10,
                NoRemainDistAtZero                    = 0x40,
                SaveAbsolutePosition                  = 0x80,
                IgnoreEEPROMParameters                = 0x100,
                IgnorePLLOffCommand                   = 0x200,
                Activate8ChannelOszi                  = 0x10000
            }
    }
}
