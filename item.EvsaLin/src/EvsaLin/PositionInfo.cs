/*
 * Holds one stored motion position of the axis: target, speed, ramps, trigger, torque and timing
 * values, plus two control-word bit sets, serialized to XML as a "Position" element. The control
 * word is decoded into a positioning mode, a waypoint mode and a successor mode, and SuccessorMode
 * can also rewrite its three StartWP bits. Successor packs two successor numbers into one integer.
 * CreateFromControllerPosition and ConvertToControllerPosition translate between these doubles and
 * the controller's integer record through the ComObject conversion helpers, scaled by the feed and
 * torque constants passed in. CreateDefault, Clone and Round build, copy and normalize records.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using static item.EvsaLin.IMDFile_V1;

namespace item.EvsaLin
{
    [XmlType(TypeName = "Position")]
    public class PositionInfo
    {
        /// <summary>
        /// Written as an XML attribute; -1 stays until an index is assigned, which CreateDefault
        /// and CreateFromControllerPosition always do from their index parameter.
        /// </summary>
        [XmlAttribute]
        public int Index { get; set; } = -1;
        /// <summary>
        /// Backing field for Name; starts as an empty string, so a fresh record never reports a
        /// null Name.
        /// </summary>
        private string _Name = "";
        /// <summary>
        /// Defaults used when nothing else is given; CreateDefault may lower Speed, Accel and Decel
        /// to the limits of the linear unit.
        /// </summary>
        public double Speed { get; set; } = 100;
        public double Accel { get; set; } = 1000;
        public double Decel { get; set; } = 1000;
        public double JerkFree { get; set; } = 5;

        /// <summary>
        /// The three LastRead timestamps are not written to XML and start at DateTime.MinValue;
        /// Clone does not copy them, so a clone starts at MinValue again.
        /// </summary>
        [XmlIgnore]
        internal DateTime LastReadCompletely { get; set; } = DateTime.MinValue;

        [XmlIgnore]
        internal DateTime LastReadSuccessor { get; set; } = DateTime.MinValue;

        [XmlIgnore]
        internal DateTime LastReadEndpos { get; set; } = DateTime.MinValue;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create instances while
        /// reading the file.
        /// </summary>
        public PositionInfo()
        {

        }

        /// <summary>
        /// Der Name wird auf 12 Zeichen gekürzt
        /// </summary>
        [XmlAttribute]
        public string Name
        {
            get
            {
                return _Name;
            }

            set
            {
                // Longer names are cut to their first 12 characters, e.g. "MotorPosition123"
                // becomes "MotorPositio"; a null value throws a NullReferenceException at
                // value.Length.
                if (value.Length > 12)
                    this._Name = value[..12];
                else
                    this._Name = value;
            }
        }

        /// <summary>
        /// Not serialized as an enum; ControlwordInt32 and Controlword2Int32 write both words as
        /// plain numbers under the element names "Controlword" and "Controlword2".
        /// </summary>
        [XmlIgnore]
        public PositionControlword Controlword { get; set; }

        [XmlIgnore]
        public PositionControlword2 Controlword2 { get; set; }

        [XmlIgnore]
        public PositioningMode PosMode
        {
            get
            {
                // StartPositioningMode2 is tested first, so with both mode bits set the result is
                // PosAppend; only Mode1 gives PosReplace, and neither gives PosIgnore.
                if (Controlword.HasFlag(PositionControlword.StartPositioningMode2))
                    return PositioningMode.PosAppend;
                else if (Controlword.HasFlag(PositionControlword.StartPositioningMode1))
                    return PositioningMode.PosReplace;
                else
                    return PositioningMode.PosIgnore;
            }
        }

        [XmlIgnore]
        public PositioningMode WPMode
        {
            get
            {
                // Decodes the three StartWP bits: all three give WPAppendAfterSet, only Mode3
                // gives WPIgnore, Mode1 plus Mode3 gives WPReplace, Mode2 plus Mode3 gives
                // WPAppendAfterWP, and any combination with Mode3 clear falls through to
                // WPEndAfterSet.
                if (Controlword.HasFlag(PositionControlword.StartWPPositioningMode1) &&
                    Controlword.HasFlag(PositionControlword.StartWPPositioningMode2) &&
                    Controlword.HasFlag(PositionControlword.StartWPPositioningMode3))
                    return PositioningMode.WPAppendAfterSet;
                else if
                    (!Controlword.HasFlag(PositionControlword.StartWPPositioningMode1) &&
                    !Controlword.HasFlag(PositionControlword.StartWPPositioningMode2) &&
                    Controlword.HasFlag(PositionControlword.StartWPPositioningMode3))
                    return PositioningMode.WPIgnore;
                else if
                    (Controlword.HasFlag(PositionControlword.StartWPPositioningMode1) &&
                    !Controlword.HasFlag(PositionControlword.StartWPPositioningMode2) &&
                    Controlword.HasFlag(PositionControlword.StartWPPositioningMode3))
                    return PositioningMode.WPReplace;
                else if
                    (!Controlword.HasFlag(PositionControlword.StartWPPositioningMode1) &&
                    Controlword.HasFlag(PositionControlword.StartWPPositioningMode2) &&
                    Controlword.HasFlag(PositionControlword.StartWPPositioningMode3))
                    return PositioningMode.WPAppendAfterWP;
                else
                    return PositioningMode.WPEndAfterSet;
            }
        }

        #region HelperForXMLSerialization
        
        /// <summary>
        /// Einfache Helferei zum korrekten sichern in der Datei, vielleicht optisch nicht so schön (zuerst intern definiert),
        /// aber explizit korrekt von der Anzahl Bits getrennt.
        /// </summary>
        [XmlElement("Controlword")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public UInt32 ControlwordInt32
        {
            get
            {
                // The cast keeps every bit, including bits that match no named flag, so loading
                // and saving returns the same number.
                return (uint)Controlword;
            }
            set
            {
                Controlword = (PositionControlword)value;
            }
        }

        /// <summary>
        /// Einfache Helferei zum korrekten sichern in der Datei, vielleicht optisch nicht so schön (zuerst intern definiert),
        /// aber explizit korrekt von der Anzahl Bits getrennt.
        /// </summary>
        [XmlElement("Controlword2")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public UInt32 Controlword2Int32
        {
            get
            {
                return (uint)Controlword2;
            }
            set
            {
                Controlword2 = (PositionControlword2)value;
            }
        }

        #endregion

        #region Successor

        /// <summary>
        /// Successor1 reads the low 8 bits; its setter rebuilds Successor as (Successor2 &lt;&lt;
        /// 16) + value. Example: Successor 0x00030005 gives Successor1 5; setting Successor1 to 7
        /// yields 0x00030007. Bits other than the two 8-bit fields are dropped by this rebuild.
        /// </summary>
        [XmlIgnore]
        public UInt32 Successor1 { get { return Successor & 0xff; } set { Successor = (Successor2 << 16) + value; } }

        [XmlIgnore]
        public UInt32 Successor2
        {
            get
            {
                // Keeps only bits 16 to 23 and shifts them down, so 0x00030005 gives 3.
                UInt32 result = (Successor & 0xff0000);
                if (result > 0)
                    result >>= 16;

                return (result);
            }
            set
            {
                // Rebuilds Successor from the new upper value and the current Successor1, e.g.
                // setting 4 on 0x00030005 gives 0x00040005.
                Successor = (value << 16) + Successor1;
            }
        }

        [XmlIgnore]
        public SuccessorMode SuccessorMode
        {
            get
            {
                // Isolates the same three StartWP bits that WPMode reads. All three set means
                // Static (WPMode reports WPAppendAfterSet), only Mode3 means Dynamic (WPMode
                // reports WPIgnore), and every other pattern reads as None.
                uint raw = (uint)Controlword & (uint)(PositionControlword.StartWPPositioningMode1 | PositionControlword.StartWPPositioningMode2 | PositionControlword.StartWPPositioningMode3);

                if (raw == (uint)(PositionControlword.StartWPPositioningMode1 | PositionControlword.StartWPPositioningMode2 | PositionControlword.StartWPPositioningMode3))
                    return EvsaLin.SuccessorMode.Static;
                else if (raw == (uint)(PositionControlword.StartWPPositioningMode3))
                    return EvsaLin.SuccessorMode.Dynamic;
                else
                    return EvsaLin.SuccessorMode.None;
            }
            set
            {
                // A value outside the three handled cases leaves Controlword unchanged.
                switch (value)
                {
                    case EvsaLin.SuccessorMode.None:
                        // Keeps only the flags listed in the mask. The three StartWP bits are not
                        // among them, so they are cleared, and SuccessorMode then reads None.
                        Controlword &= (PositionControlword.StartPositioningMode1 | PositionControlword.StartPositioningMode2 | PositionControlword.CantStopAfterSet
                                                        | PositionControlword.PositioningType1 | PositionControlword.PositioningType2
                                                        | PositionControlword.TurnDirection1 | PositionControlword.TurnDirection2
                                                        | PositionControlword.SynchronizationFlyingSawOn | PositionControlword.AutoStopOn
                                                        | PositionControlword.TargetSWEndswitch | PositionControlword.ReservedProfileSpeed | PositionControlword.IsBackwardMovementForbidden | PositionControlword.IsEndSwitchIgnored
                                                        | PositionControlword.TargetPositionFIFO | PositionControlword.TargetPositionAIN0 | PositionControlword.TargetPositionReserved1 | PositionControlword.TargetPositionReserved2
                                                        | PositionControlword.Reserved1 | PositionControlword.Reserved2 | PositionControlword.Reserved3 | PositionControlword.CalculateJerkfreeOnStart
                                                        | PositionControlword.IsStartingContinuously | PositionControlword.ClampToLimitSwitches | PositionControlword.DisablePositioningErrorCheck
                                                        | PositionControlword.Reserved4 | PositionControlword.Reserved5 | PositionControlword.Reserved6 | PositionControlword.Reserved7 | PositionControlword.Reserved8);
                        break;
                    case EvsaLin.SuccessorMode.Static:
                        // Sets all three StartWP bits and leaves every other bit as it was, so
                        // SuccessorMode then reads Static.
                        Controlword |= (PositionControlword.StartWPPositioningMode1 | PositionControlword.StartWPPositioningMode2 | PositionControlword.StartWPPositioningMode3);
                        break;
                    case EvsaLin.SuccessorMode.Dynamic:
                        // Masks away the StartWP bits with the same list as None and then sets
                        // only StartWPPositioningMode3, so Mode1 and Mode2 end up cleared and
                        // SuccessorMode reads Dynamic.
                        Controlword = (PositionControlword)(((uint)(Controlword & (PositionControlword.StartPositioningMode1 | PositionControlword.StartPositioningMode2 | PositionControlword.CantStopAfterSet
                                                        | PositionControlword.PositioningType1 | PositionControlword.PositioningType2
                                                        | PositionControlword.TurnDirection1 | PositionControlword.TurnDirection2
                                                        | PositionControlword.SynchronizationFlyingSawOn | PositionControlword.AutoStopOn
                                                        | PositionControlword.TargetSWEndswitch | PositionControlword.ReservedProfileSpeed | PositionControlword.IsBackwardMovementForbidden | PositionControlword.IsEndSwitchIgnored
                                                        | PositionControlword.TargetPositionFIFO | PositionControlword.TargetPositionAIN0 | PositionControlword.TargetPositionReserved1 | PositionControlword.TargetPositionReserved2
                                                        | PositionControlword.Reserved1 | PositionControlword.Reserved2 | PositionControlword.Reserved3 | PositionControlword.CalculateJerkfreeOnStart
                                                        | PositionControlword.IsStartingContinuously | PositionControlword.ClampToLimitSwitches | PositionControlword.DisablePositioningErrorCheck
                                                        | PositionControlword.Reserved4 | PositionControlword.Reserved5 | PositionControlword.Reserved6 | PositionControlword.Reserved7 | PositionControlword.Reserved8))
                                                        | (uint)PositionControlword.StartWPPositioningMode3));
                        break;
                }
            }
        }
        #endregion

        public double CurrentGain { get; set; }

        /// <summary>
        /// An Endpos of exactly 0 is what IsInvalid reports as an invalid record.
        /// </summary>
        public double Endpos { get; set; }

        public double Endspeed { get; set; }

        public double TriggerRemainingDistance { get; set; }

        public double TriggerRemainingTime { get; set; }

        public double StartDelay { get; set; }

        public double TorqueThreshold { get; set; }

        public double ToleranceTime { get; set; }

        /// <summary>
        /// The raw packed value, serialized as-is; Successor1 and Successor2 are not written to XML
        /// and are only views into it.
        /// </summary>
        public UInt32 Successor { get; set; }

        [XmlIgnore]
        public bool IsInvalid
        {
            // Validity is derived from Endpos alone; no separate flag is stored.
            get { return this.Endpos == 0; }

            internal set
            {
                if (value == true)
                {
                    // Marking the record invalid overwrites the end position with 0.
                    this.Endpos = 0;
                }
                else
                {
                    // Marking it valid changes Endpos only when it is 0, nudging it to 0.001 so
                    // the getter no longer reports invalid. Round() later turns 0.001 back into 0.
                    if (this.Endpos == 0)
                        this.Endpos = 0.001;
                }
            }
        }

        /// <summary>
        /// Copies every serialized setting into a new instance; Name passes through the truncating
        /// setter again, which has no effect because the name is already at most 12 characters.
        /// </summary>
        internal PositionInfo Clone()
        {
            return new PositionInfo
            {
                Index = this.Index,
                Controlword = this.Controlword,
                Controlword2 = this.Controlword2,
                CurrentGain = this.CurrentGain,
                Endpos = this.Endpos,
                Speed = this.Speed,
                Endspeed = this.Endspeed,
                Accel = this.Accel,
                Decel = this.Decel,
                TriggerRemainingDistance = this.TriggerRemainingDistance,
                TriggerRemainingTime = this.TriggerRemainingTime,
                StartDelay = this.StartDelay,
                JerkFree = this.JerkFree,
                TorqueThreshold = this.TorqueThreshold,
                ToleranceTime = this.ToleranceTime,
                Successor = this.Successor,
                Name = this.Name,
            };
        }

        /// <summary>
        /// Rounds only the double settings to two decimals, with midpoints away from zero, e.g.
        /// 12.125 becomes 12.13 instead of the banker's 12.12. Index, both control words and
        /// Successor are untouched.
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
        /// Index comes from the parameter, not from Data. Endpos is rebuilt from EndposHigh and
        /// EndposLow in one POSH conversion, while distances, speeds and accelerations scale with
        /// TotalFeedConstant. Times and the gain use factor 1, and TorqueThreshold also uses
        /// TorqueConstant. The control words and Successor are copied as raw bits.
        /// </summary>
        internal static PositionInfo CreateFromControllerPosition(int Index, ControllerPositionInfo Data, double TotalFeedConstant, double TorqueConstant)
        {
            return new PositionInfo
            {
                Index = Index,
                Controlword = (PositionControlword)Data.Controlword,
                Controlword2 = (PositionControlword2)Data.Controlword2,
                CurrentGain = ComObject.ConvertControllerINTToDoubleValue(EvsaLin.ComUnitType.TORQUEFEEDFORWARD, Data.CurrentGain, 0, 1, 1),
                Endpos = ComObject.ConvertControllerINTToDoubleValue(EvsaLin.ComUnitType.POSH, Data.EndposHigh, (uint)Data.EndposLow, TotalFeedConstant, 1),
                Speed = ComObject.ConvertControllerINTToDoubleValue(EvsaLin.ComUnitType.SPEED, Data.Speed, 0, TotalFeedConstant, 1),
                Endspeed = ComObject.ConvertControllerINTToDoubleValue(EvsaLin.ComUnitType.SPEED, Data.Endspeed, 0, TotalFeedConstant, 1),
                Accel = ComObject.ConvertControllerINTToDoubleValue(EvsaLin.ComUnitType.ACCEL, Data.Accel, 0, TotalFeedConstant, 1),
                Decel = ComObject.ConvertControllerINTToDoubleValue(EvsaLin.ComUnitType.ACCEL, Data.Decel, 0, TotalFeedConstant, 1),
                TriggerRemainingDistance = ComObject.ConvertControllerINTToDoubleValue(EvsaLin.ComUnitType.POS, Data.TriggerRemainingDistance, 0, TotalFeedConstant, 1),
                TriggerRemainingTime = ComObject.ConvertControllerINTToDoubleValue(EvsaLin.ComUnitType.TIME, Data.TriggerRemainingTime, 0, 1, 1),
                StartDelay = ComObject.ConvertControllerINTToDoubleValue(EvsaLin.ComUnitType.TIME, Data.StartDelay, 0, 1, 1),
                JerkFree = ComObject.ConvertControllerINTToDoubleValue(EvsaLin.ComUnitType.TIME, Data.JerkFree, 0, 1, 1),
                TorqueThreshold = ComObject.ConvertControllerINTToDoubleValue(EvsaLin.ComUnitType.TORQUE, Data.TorqueThreshold, 0, TotalFeedConstant, TorqueConstant),
                ToleranceTime = ComObject.ConvertControllerINTToDoubleValue(EvsaLin.ComUnitType.TIME, Data.ToleranceTime, 0, 1, 1),
                Successor = (uint)Data.Successor
            };
        }

        /// <summary>
        /// Mirrors CreateFromControllerPosition with the same unit types and constants. Endpos is
        /// converted twice, once as POSH and once as POSL, to fill the high and low words the
        /// reverse path combines.
        /// </summary>
        internal static ControllerPositionInfo ConvertToControllerPosition(PositionInfo Data, double TotalFeedConstant, double TorqueConstant)
        {
            return new ControllerPositionInfo
            {
                Index = Data.Index,
                Controlword = (int)Data.Controlword,
                Controlword2 = (int)Data.Controlword2,
                CurrentGain = ComObject.ConvertDoubleToControllerINT(EvsaLin.ComUnitType.TORQUEFEEDFORWARD, Data.CurrentGain, 1, 1),
                EndposHigh = ComObject.ConvertDoubleToControllerINT(EvsaLin.ComUnitType.POSH, Data.Endpos, TotalFeedConstant, 1),
                EndposLow = ComObject.ConvertDoubleToControllerINT(EvsaLin.ComUnitType.POSL, Data.Endpos, TotalFeedConstant, 1),
                Speed = ComObject.ConvertDoubleToControllerINT(EvsaLin.ComUnitType.SPEED, Data.Speed, TotalFeedConstant, 1),
                Endspeed = ComObject.ConvertDoubleToControllerINT(EvsaLin.ComUnitType.SPEED, Data.Endspeed, TotalFeedConstant, 1),
                Accel = ComObject.ConvertDoubleToControllerINT(EvsaLin.ComUnitType.ACCEL, Data.Accel, TotalFeedConstant, 1),
                Decel = ComObject.ConvertDoubleToControllerINT(EvsaLin.ComUnitType.ACCEL, Data.Decel, TotalFeedConstant, 1),
                TriggerRemainingDistance = ComObject.ConvertDoubleToControllerINT(EvsaLin.ComUnitType.POS, Data.TriggerRemainingDistance, TotalFeedConstant, 1),
                TriggerRemainingTime = ComObject.ConvertDoubleToControllerINT(EvsaLin.ComUnitType.TIME, Data.TriggerRemainingTime, 1, 1),
                StartDelay = ComObject.ConvertDoubleToControllerINT(EvsaLin.ComUnitType.TIME, Data.StartDelay, 1, 1),
                JerkFree = ComObject.ConvertDoubleToControllerINT(EvsaLin.ComUnitType.TIME, Data.JerkFree, 1, 1),
                TorqueThreshold = ComObject.ConvertDoubleToControllerINT(EvsaLin.ComUnitType.TORQUE, Data.TorqueThreshold, TotalFeedConstant, TorqueConstant),
                ToleranceTime = ComObject.ConvertDoubleToControllerINT(EvsaLin.ComUnitType.TIME, Data.ToleranceTime, 1, 1),
                Successor = (int)Data.Successor
            };
        }

        /// <summary>
        /// Starts from the class defaults and tightens them to the linear unit. A LinearIdentSpeed
        /// of 80 gives Speed 80, 250 is capped at 100, and 0 keeps 100. A MaximumAcceleration of
        /// 600 lowers both ramps to 600. Non-positive limits are ignored.
        /// </summary>
        internal static PositionInfo CreateDefault(int index, item.Products.LinearUnitData linearUnit)
        {
            PositionInfo item = new PositionInfo
            {
                Index = index
            };

            if (linearUnit.LinearIdentSpeed > 0)
                item.Speed = Math.Min(100, linearUnit.LinearIdentSpeed);

            if (linearUnit.MaximumAcceleration > 0)
            {
                item.Accel = Math.Min(item.Accel, linearUnit.MaximumAcceleration);
                item.Decel = Math.Min(item.Decel, linearUnit.MaximumAcceleration);
            }

            return item;
        }

    }
}
