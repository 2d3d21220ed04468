/*
 * Gives each of the 32 bits of a configuration word its own name, so values combine with | and are
 * tested with & or HasFlag. Because every bit is named, ToString of any nonzero value lists names
 * only: 0x21 gives "MotorNoCommute, CanTipFromDigitalIO". A value of 0 prints "0", since no member
 * is zero.
 */
using System;

namespace item
{
    namespace EvsaLin
    {
            [Flags]
            public enum Config224Word
            {
                MotorNoCommute              = 0x1,
                UseActualPosForRemainDist   = 0x2,
                CanSwitchTorqueInPos        = 0x4,
                CanSwitchModeInPos          = 0x8,
                UseRS485CommOnSerial        = 0x10,
                CanTipFromDigitalIO         = 0x20,
                StartedWaypointRouting      = 0x40,
                RefNoTurnaroundAtLimit      = 0x80,
                RefAutoAfterPowerEnable     = 0x100,
                RefDriveToZeroAfterReferencing = 0x200,
                RefNoChangeOfDirectionDuringReferencing = 0x400,
                RefUseZeropointMarkerFromX2B = 0x800,
                RefCheckForTimeout              = 0x1000,
                RefNoRefAfterCalculatingCommute = 0x2000,
                RefAutoSwitchToPositioning      = 0x4000,
                RefAutoSwitchModeBackAfterReferencing = 0x8000,
                RefAlternativeLimitDetection          = 0x10000,
                RefFlyingReferencingActive            = 0x20000,
                RefAutoRefPriorWaypointZero           = 0x40000,
                RefNoPositioningWithoutReferencing    = 0x80000,
                AllowLowercaseLetters               = 0x100000,
                ThrowErrorOnRequestIfNotReady       = 0x200000,
                SuppressCamInOnCamChange            = 0x400000,
                ResetTgtReachedTimerOnPositioning   = 0x800000,
                LimitSwitchAutoAckSollwertsperre1   = 0x1000000,
                LimitSwitchAutoAckSollwertsperre2   = 0x2000000,
                SoftwareLimitInAllModes1            = 0x4000000,
                SoftwareLimitInAllModes2            = 0x8000000,              
                Reserved1                   = 0x10000000,
                Reserved2                   = 0x20000000,
                MotorIsAsync1               = 0x40000000,
                /// <summary>
                /// 0x80000000 exceeds int's range, so the unchecked cast stores it as int.MinValue,
                /// -2147483648. Any word with this bit set is negative.
                /// </summary>
                MotorIsAsync2               = unchecked((int)0x80000000)
            }
    }
}
