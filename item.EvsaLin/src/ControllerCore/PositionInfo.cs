/*
 * Holds one entry of the controller's position table in engineering units and converts it to and
 * from the controller's integer record. Distance, speed and acceleration fields are scaled by a
 * feed constant, and the torque threshold by a torque constant as well. The two control words are
 * bit-flag enums that XML serialization skips, so their uint shadow properties carry them into the
 * XML instead. SuccessorMode, PosMode and WPMode are views over bits of Controlword, and
 * Successor1 and Successor2 read the low byte and bits 23..16 of Successor, so changing
 * Controlword or Successor changes them too.
 */
using item.Shared;
using itemProductsList;
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace item.ControllerCore
{
    /// <summary>
    /// Represents a Position from the Positiontable of the Controller
    /// </summary>
    [XmlType("Position")]
    public class PositionInfo
    {
        /// <summary>
        /// Positioning control bits
        /// </summary>
        [XmlIgnore]
        public PositionControlword Controlword { get; set; }

        /// <summary>
        /// To Serialize Controlword to int, as enum value can not be serialized to XML.
        /// </summary>
        [XmlElement("Controlword")]
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public uint ControlwordInt32 { get => (uint)Controlword; set => Controlword = (PositionControlword)value; }

        /// <summary>
        /// Extended positioning control bits
        /// </summary>
        [XmlIgnore]
        public PositionControlword2 Controlword2 { get; set; }

        /// <summary>
        /// To Serialize Controlword2 to int, as enum value can not be serialized to XML.
        /// </summary>
        [XmlElement("Controlword2")]
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public uint Controlword2Int32 { get => (uint)Controlword2; set => Controlword2 = (PositionControlword2)value; }

        /// <summary>
        /// Current gain during position mode
        /// </summary>
        public double CurrentGain { get; set; }

        /// <summary>
        /// End position
        /// </summary>
        public double Endpos { get; set; }

        /// <summary>
        /// Position is invalid (end position is zero)
        /// </summary>
        [XmlIgnore]
        public bool IsInvalid { get => Endpos == 0; internal set { if (value) { Endpos = 0; } else { if (Endpos == 0) { Endpos = 0.001; } } } }

        /// <summary>
        /// Profile velocity in position mode
        /// </summary>
        public double Speed { get; set; } = 100;

        /// <summary>
        /// Target velocity (continuous state)
        /// </summary>
        public double Endspeed { get; set; }

        /// <summary>
        /// Profile acceleration in position mode
        /// </summary>
        public double Accel { get; set; } = 1000;

        /// <summary>
        /// Profile deceleration in position mode
        /// </summary>
        public double Decel { get; set; } = 1000;

        /// <summary>
        /// Remaining distance for trigger signal 
        /// </summary>
        public double TriggerRemainingDistance { get; set; }

        /// <summary>
        /// Remaining time for trigger signal 
        /// </summary>
        public double TriggerRemainingTime { get; set; }

        /// <summary>
        /// Start delay for trigger signal
        /// </summary>
        public double StartDelay { get; set; }

        /// <summary>
        /// Jerk free time
        /// </summary>
        public double JerkFree { get; set; } = 5;

        /// <summary>
        /// Torque threshold value
        /// </summary>
        public double TorqueThreshold { get; set; }

        /// <summary>
        /// Cycle time for torque trigger evaluation
        /// </summary>
        public double ToleranceTime { get; set; }

        /// <summary>
        /// Number of succesor position / OR: Static WP Successor Position (amount of following WPs if PositioningMode is WPAppendAfterWP or WPEndAfterSet)
        /// </summary>
        public uint Successor { get; set; }

        /// <summary>
        /// Number of succesor for static WP positioning mode (ProfiBus: Bits 15..8 (0 = No positioning afterwards, 1 = Following position from table index) -> is workpiece value, NOT index)
        /// </summary>
        [XmlIgnore]
        public uint Successor1 { get => Successor & 0xFF; set => Successor = (Successor2 << 16) + value; }

        /// <summary>
        /// Amount of following workpieces if static mode and PositioningMode is WPAppendAfterWP or WPEndAfterSet (ProfiBus: Bits 23..16)
        /// </summary>
        [XmlIgnore]
        public uint Successor2 { get { var temp = Successor & 0x00FF0000; if (temp > 0) { temp = temp >> 16; } return temp; } set => Successor = (value << 16) + Successor1; }

        /// <summary>
        /// Selects a successive position, if any
        /// </summary>
        [XmlIgnore]
        public SuccessorMode SuccessorMode
        {
            // Bits 0x04, 0x08 and 0x10 of Controlword are isolated: all three set means Static,
            // only 0x10 means Dynamic, and every other combination reads as None. For example 0x1D
            // masks to 0x1C and gives Static, while 0x14 masks to 0x14 and gives None because 0x04
            // is also set.
            get
            {
                // The cast to uint lets the enum be masked with a plain number.
                uint flags = ((uint)Controlword) & 0x0000001C;
                if (flags == 0x1C)
                {
                    return SuccessorMode.Static;
                }
                else if (flags == 0x10)
                {
                    return SuccessorMode.Dynamic;
                }
                else
                {
                    return SuccessorMode.None;
                }
            }
            // Each branch rewrites Controlword in place; a SuccessorMode value outside the three
            // handled cases falls to the default case and leaves Controlword unchanged.
            set
            {
                switch (value)
                {
                    case SuccessorMode.None:
                        // ANDing with this mask keeps only the bits of the flags listed here and
                        // clears every other bit; the three StartWPPositioningMode flags that the
                        // Static branch sets are not in the list.
                        Controlword &= PositionControlword.StartPositioningMode2
                                                | PositionControlword.StartPositioningMode1
                                                | PositionControlword.CantStopAfterSet
                                                | PositionControlword.PositioningType2
                                                | PositionControlword.PositioningType1
                                                | PositionControlword.TurnDirection1
                                                | PositionControlword.TurnDirection2
                                                | PositionControlword.SynchronizationFlyingSawOn
                                                | PositionControlword.AutoStopOn
                                                | PositionControlword.TargetSWEndswitch
                                                | PositionControlword.ReservedProfileSpeed
                                                | PositionControlword.IsBackwardMovementForbidden
                                                | PositionControlword.IsEndSwitchIgnored
                                                | PositionControlword.TargetPositionFIFO
                                                | PositionControlword.TargetPositionAIN0
                                                | PositionControlword.TargetPositionReserved1
                                                | PositionControlword.TargetPositionReserved2
                                                | PositionControlword.Reserved1
                                                | PositionControlword.Reserved2
                                                | PositionControlword.Reserved3
                                                | PositionControlword.CalculateJerkfreeOnStart
                                                | PositionControlword.IsStartingContinuously
                                                | PositionControlword.ClampToLimitSwitches
                                                | PositionControlword.DisablePositioningErrorCheck
                                                | PositionControlword.Reserved4
                                                | PositionControlword.Reserved5
                                                | PositionControlword.Reserved6
                                                | PositionControlword.Reserved7
                                                | PositionControlword.Reserved8;
                        break;
                    case SuccessorMode.Static:
                        // ORing only adds the three StartWPPositioningMode flags and leaves every
                        // other bit untouched, including those that PosMode reads; the getter
                        // reports Static once bits 0x04, 0x08 and 0x10 are all set.
                        Controlword |= PositionControlword.StartWPPositioningMode1 | PositionControlword.StartWPPositioningMode2 | PositionControlword.StartWPPositioningMode3;
                        break;
                    case SuccessorMode.Dynamic:
                        // The same mask as the None branch first clears every unlisted bit. The
                        // cast to uint lets the plain number 0x10 be ORed in before the result is
                        // converted back to the enum; with 0x04 and 0x08 cleared, the getter reads
                        // this as Dynamic.
                        Controlword = (PositionControlword)(((uint)(Controlword & (PositionControlword.StartPositioningMode2
                                                | PositionControlword.StartPositioningMode1
                                                | PositionControlword.CantStopAfterSet
                                                | PositionControlword.PositioningType2
                                                | PositionControlword.PositioningType1
                                                | PositionControlword.TurnDirection1
                                                | PositionControlword.TurnDirection2
                                                | PositionControlword.SynchronizationFlyingSawOn
                                                | PositionControlword.AutoStopOn
                                                | PositionControlword.TargetSWEndswitch
                                                | PositionControlword.ReservedProfileSpeed
                                                | PositionControlword.IsBackwardMovementForbidden
                                                | PositionControlword.IsEndSwitchIgnored
                                                | PositionControlword.TargetPositionFIFO
                                                | PositionControlword.TargetPositionAIN0
                                                | PositionControlword.TargetPositionReserved1
                                                | PositionControlword.TargetPositionReserved2
                                                | PositionControlword.Reserved1
                                                | PositionControlword.Reserved2
                                                | PositionControlword.Reserved3
                                                | PositionControlword.CalculateJerkfreeOnStart
                                                | PositionControlword.IsStartingContinuously
                                                | PositionControlword.ClampToLimitSwitches
                                                | PositionControlword.DisablePositioningErrorCheck
                                                | PositionControlword.Reserved4
                                                | PositionControlword.Reserved5
                                                | PositionControlword.Reserved6
                                                | PositionControlword.Reserved7
                                                | PositionControlword.Reserved8)))
                                            | 0x10);
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Positioning mode
        /// </summary>
        [XmlIgnore]
        public PositioningMode PosMode
        {
            // StartPositioningMode2 is tested first, so it wins when both start flags are set and
            // the result is PosAppend. StartPositioningMode1 alone gives PosReplace, and neither
            // gives PosIgnore. There is no setter, so the mode is changed only through
            // Controlword.
            get
            {
                if (Controlword.HasFlag(PositionControlword.StartPositioningMode2))
                {
                    return PositioningMode.PosAppend;
                }
                else if (Controlword.HasFlag(PositionControlword.StartPositioningMode1))
                {
                    return PositioningMode.PosReplace;
                }
                return PositioningMode.PosIgnore;
            }
        }

        /// <summary>
        /// WP positioning mode
        /// </summary>
        [XmlIgnore]
        public PositioningMode WPMode
        {
            // The three StartWPPositioningMode flags form a truth table: all set gives
            // WPAppendAfterSet, only Mode3 gives WPIgnore, Mode1 with Mode3 gives WPReplace and
            // Mode2 with Mode3 gives WPAppendAfterWP. All four tested branches require Mode3, so
            // the final else covers every combination with Mode3 clear. A Controlword with none of
            // these flags therefore reads as WPEndAfterSet.
            get
            {
                if (Controlword.HasFlag(PositionControlword.StartWPPositioningMode1) && Controlword.HasFlag(PositionControlword.StartWPPositioningMode2) && Controlword.HasFlag(PositionControlword.StartWPPositioningMode3))
                {
                    return PositioningMode.WPAppendAfterSet;
                }
                else if (!Controlword.HasFlag(PositionControlword.StartWPPositioningMode1) && !Controlword.HasFlag(PositionControlword.StartWPPositioningMode2) && Controlword.HasFlag(PositionControlword.StartWPPositioningMode3))
                {
                    return PositioningMode.WPIgnore;
                }
                else if (Controlword.HasFlag(PositionControlword.StartWPPositioningMode1) && !Controlword.HasFlag(PositionControlword.StartWPPositioningMode2) && Controlword.HasFlag(PositionControlword.StartWPPositioningMode3))
                {
                    return PositioningMode.WPReplace;
                }
                else if (!Controlword.HasFlag(PositionControlword.StartWPPositioningMode1) && Controlword.HasFlag(PositionControlword.StartWPPositioningMode2) && Controlword.HasFlag(PositionControlword.StartWPPositioningMode3))
                {
                    return PositioningMode.WPAppendAfterWP;
                }
                else
                {
                    return PositioningMode.WPEndAfterSet;
                }
            }
        }

        /// <summary>
        /// Starts as an empty string, so Name is not null after construction, for example on a
        /// position built from controller data, which sets no name.
        /// </summary>
        private string _Name = "";
        /// <summary>
        /// Description of the position
        /// </summary>
        [XmlAttribute()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // Names longer than 12 characters are cut to their first 12, so the 14-character
                // ABCDEFGHIJKLMN is stored as ABCDEFGHIJKL. A null value throws
                // NullReferenceException at the Length check and leaves the old name in place.
                if (value.Length > 12)
                {
                    _Name = value.Substring(0, 12);
                }
                else
                {
                    _Name = value;
                }
            }
        }

        /// <summary>
        /// Index in positiontable
        /// </summary>
        [XmlAttribute()]
        public int Index { get; set; } = -1;

        /// <summary>
        /// last data was read completely from the controller
        /// </summary>
        [XmlIgnore]
        internal DateTime LastReadCompletely { get; set; } = DateTime.MinValue;

        /// <summary>
        /// used for next reading parts of the position
        /// </summary>
        [XmlIgnore]
        internal DateTime LastReadSuccessor { get; set; } = DateTime.MinValue;

        /// <summary>
        /// used for next reading parts of the position
        /// </summary>
        [XmlIgnore]
        internal DateTime LastReadEndpos { get; set; } = DateTime.MinValue;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor. The property initializers give a
        /// fresh instance Speed 100, Accel and Decel 1000, JerkFree 5, Index -1 and Endpos 0, so
        /// IsInvalid is true until an end position is set.
        /// </summary>
        public PositionInfo()
        {
        }

        /// <summary>
        /// Copies the values that are stored in XML and sent to the controller. Controlword and
        /// Successor are copied whole, so the derived modes and successor bytes match the source.
        /// The LastRead timestamps are not copied and stay at DateTime.MinValue in the copy.
        /// </summary>
        internal PositionInfo Clone()
        {
            return new PositionInfo
            {
                Index = Index,
                Controlword = Controlword,
                Controlword2 = Controlword2,
                CurrentGain = CurrentGain,
                Endpos = Endpos,
                Speed = Speed,
                Endspeed = Endspeed,
                Accel = Accel,
                Decel = Decel,
                TriggerRemainingDistance = TriggerRemainingDistance,
                TriggerRemainingTime = TriggerRemainingTime,
                StartDelay = StartDelay,
                JerkFree = JerkFree,
                TorqueThreshold = TorqueThreshold,
                ToleranceTime = ToleranceTime,
                Successor = Successor,
                Name = Name
            };
        }

        /// <summary>
        /// Rounds every double parameter to two decimals with midpoints going away from zero. For
        /// example 1.125 becomes 1.13 and -1.125 becomes -1.13, where banker's rounding would give
        /// 1.12. The control words, Successor and Name are left as they are.
        /// </summary>
        internal void Round()
        {
            CurrentGain = Math.Round(CurrentGain, 2, MidpointRounding.AwayFromZero);
            Endpos = Math.Round(Endpos, 2, MidpointRounding.AwayFromZero);
            Speed = Math.Round(Speed, 2, MidpointRounding.AwayFromZero);
            Endspeed = Math.Round(Endspeed, 2, MidpointRounding.AwayFromZero);
            Accel = Math.Round(Accel, 2, MidpointRounding.AwayFromZero);
            Decel = Math.Round(Decel, 2, MidpointRounding.AwayFromZero);
            TriggerRemainingDistance = Math.Round(TriggerRemainingDistance, 2, MidpointRounding.AwayFromZero);
            TriggerRemainingTime = Math.Round(TriggerRemainingTime, 2, MidpointRounding.AwayFromZero);
            StartDelay = Math.Round(StartDelay, 2, MidpointRounding.AwayFromZero);
            JerkFree = Math.Round(JerkFree, 2, MidpointRounding.AwayFromZero);
            TorqueThreshold = Math.Round(TorqueThreshold, 2, MidpointRounding.AwayFromZero);
            ToleranceTime = Math.Round(ToleranceTime, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Builds a position from the controller's integer record. Distance, speed and acceleration
        /// values are converted with TotalFeedConstant, times and the current gain with a factor of
        /// 1, and the torque threshold with both TotalFeedConstant and TorqueConstant. Endpos is
        /// assembled from EndposHigh and EndposLow, with the low part cast to uint before
        /// conversion. Name is not part of the record and stays empty.
        /// </summary>
        internal static PositionInfo CreateFromControllerPosition(int Index, IMDFile_V1.ControllerPositionInfo Data, double TotalFeedConstant, double TorqueConstant)
        {
            // The control words are cast straight from the record's int fields, so every bit the
            // controller sent is kept, including bits with no named flag.
            PositionInfo result = new PositionInfo()
            {
                Index = Index,
                Controlword = (PositionControlword)Data.Controlword,
                Controlword2 = (PositionControlword2)Data.Controlword2,
                CurrentGain = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.TORQUEFEEDFORWARD, Data.CurrentGain, 0, 1, 1),
                Endpos = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.POSH, Data.EndposHigh, (uint)Data.EndposLow, TotalFeedConstant, 1),
                Speed = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.SPEED, Data.Speed, 0, TotalFeedConstant, 1),
                Endspeed = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.SPEED, Data.Endspeed, 0, TotalFeedConstant, 1),
                Accel = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.ACCEL, Data.Accel, 0, TotalFeedConstant, 1),
                Decel = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.ACCEL, Data.Decel, 0, TotalFeedConstant, 1),
                TriggerRemainingDistance = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.POS, Data.TriggerRemainingDistance, 0, TotalFeedConstant, 1),
                TriggerRemainingTime = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.TIME, Data.TriggerRemainingTime, 0, 1, 1),
                StartDelay = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.TIME, Data.StartDelay, 0, 1, 1),
                JerkFree = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.TIME, Data.JerkFree, 0, 1, 1),
                TorqueThreshold = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.TORQUE, Data.TorqueThreshold, 0, TotalFeedConstant, TorqueConstant),
                ToleranceTime = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.TIME, Data.ToleranceTime, 0, 1, 1),
                Successor = (uint)Data.Successor,
            };
            return result;
        }

        /// <summary>
        /// Reverses CreateFromControllerPosition: each value goes back through the matching unit
        /// type and constants. Endpos is split into its high and low integers by separate POSH and
        /// POSL conversions. Index and Name are not written into the record.
        /// </summary>
        internal static IMDFile_V1.ControllerPositionInfo ConvertToControllerPosition(PositionInfo Data, double TotalFeedConstant, double TorqueConstant)
        {
            IMDFile_V1.ControllerPositionInfo result = new IMDFile_V1.ControllerPositionInfo
            {
                Controlword = (int)Data.Controlword,
                Controlword2 = (int)Data.Controlword2,
                CurrentGain = ComObject.ConvertDoubleToControllerINT(ComUnitType.TORQUEFEEDFORWARD, Data.CurrentGain, 1, 1),
                EndposHigh = ComObject.ConvertDoubleToControllerINT(ComUnitType.POSH, Data.Endpos, TotalFeedConstant, 1),
                EndposLow = ComObject.ConvertDoubleToControllerINT(ComUnitType.POSL, Data.Endpos, TotalFeedConstant, 1),
                Speed = ComObject.ConvertDoubleToControllerINT(ComUnitType.SPEED, Data.Speed, TotalFeedConstant, 1),
                Endspeed = ComObject.ConvertDoubleToControllerINT(ComUnitType.SPEED, Data.Endspeed, TotalFeedConstant, 1),
                Accel = ComObject.ConvertDoubleToControllerINT(ComUnitType.ACCEL, Data.Accel, TotalFeedConstant, 1),
                Decel = ComObject.ConvertDoubleToControllerINT(ComUnitType.ACCEL, Data.Decel, TotalFeedConstant, 1),
                TriggerRemainingDistance = ComObject.ConvertDoubleToControllerINT(ComUnitType.POS, Data.TriggerRemainingDistance, TotalFeedConstant, 1),
                TriggerRemainingTime = ComObject.ConvertDoubleToControllerINT(ComUnitType.TIME, Data.TriggerRemainingTime, 1, 1),
                StartDelay = ComObject.ConvertDoubleToControllerINT(ComUnitType.TIME, Data.StartDelay, 1, 1),
                JerkFree = ComObject.ConvertDoubleToControllerINT(ComUnitType.TIME, Data.JerkFree, 1, 1),
                TorqueThreshold = ComObject.ConvertDoubleToControllerINT(ComUnitType.TORQUE, Data.TorqueThreshold, TotalFeedConstant, TorqueConstant),
                ToleranceTime = ComObject.ConvertDoubleToControllerINT(ComUnitType.TIME, Data.ToleranceTime, 1, 1),
                Successor = (int)Data.Successor
            };
            return result;
        }

        /// <summary>
        /// Builds the default entry for an index, limited by the linear unit. Speed becomes the
        /// smaller of 100 and LinearIdentSpeed, so 50 gives 50 and 250 keeps 100. Accel and Decel
        /// become the smaller of 1000 and MaximumAcceleration, so 800 gives 800. Endpos stays 0, so
        /// the new entry reports IsInvalid.
        /// </summary>
        internal static PositionInfo CreateDefault(int index, LinearUnitData linearUnit)
        {
            PositionInfo result = new PositionInfo
            {
                Index = index
            };
            // The > 0 checks keep a zero or negative unit value from pulling speed or acceleration
            // down to it; the class default stays instead.
            if (linearUnit.LinearIdentSpeed > 0)
            {
                result.Speed = Math.Min(100, linearUnit.LinearIdentSpeed);
            }
            if (linearUnit.MaximumAcceleration > 0)
            {
                result.Accel = Math.Min(result.Accel, linearUnit.MaximumAcceleration);
                result.Decel = Math.Min(result.Decel, linearUnit.MaximumAcceleration);
            }
            return result;
        }
    }
}
