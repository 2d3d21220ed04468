/*
 * Reads and writes a version 1 iMD/iMS configuration file as XML whose root element is
 * item_C_Series. The constructor that takes a ControllerCore snapshots the controller: the feed
 * constant, the product numbers, the saved com objects and the position table.
 * SerializeCurrentStateToXML builds that snapshot and writes it to a file. DeserializeFromXML
 * strips empty elements from the raw text with two regular expressions before XmlSerializer parses
 * it. The iMD section is made of plain string fields that XmlSerializer handles, while the iMS
 * section implements IXmlSerializable so its parameters, numbered positions and com objects are
 * written and read by hand.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using item.Shared;
using item.Shared.OS;
using System.Text;
using System.Linq;
using item.Shared.Logger;

namespace item.EvsaLin
{
    /// <summary>
    /// This is a copy of the iMD file Version 1 class from the old Configuration App.
    /// </summary>
    [XmlRoot("item_C_Series")]
    public class IMDFile_V1
    {
        /// <summary>
        /// Both constructors set these header fields to fixed values; when a file is read,
        /// XmlSerializer replaces them with the values the file holds.
        /// </summary>
        public string FileType;
        public string Version;

        /// <summary>
        /// The controller constructor never fills this section, so a written file carries empty
        /// project and driving profile data.
        /// </summary>
        public ItemIMDFileSection iMD = new ItemIMDFileSection();
        public ItemIMSFileSection iMS = new ItemIMSFileSection();

        #region Constructor

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the object while reading;
        /// it sets the same header values as the controller constructor.
        /// </summary>
        public IMDFile_V1()
        {
            FileType = "iMSUnits";
            Version = "1";
        }

        /// <summary>
        /// Captures the controller's current state into the iMS section only. Any exception thrown
        /// here reaches SerializeCurrentStateToXML, which reports it as a write failure.
        /// </summary>
        public IMDFile_V1(ControllerCore Service)
        {
            FileType = "iMSUnits";
            Version = "1";

            // The value stored is the result of ConvertDoubleToControllerINT, not
            // Service.TotalFeedConstant itself, even though the field is a double.
            iMS.ApplicationParameters.TotalFeedConstant =
                ComObject.ConvertDoubleToControllerINT(ComUnitType.FEEDCONSTANT, Service.TotalFeedConstant, 1, 1);
            // The product numbers are not saved as com objects (NOTSAVEDTOIMS); they go here, as in V2.
            iMS.ApplicationParameters.ProductNumber_LinearUnit = Service.GetComObjectValue<int>(ComObjectType.PRODNOLINEARUNIT);
            iMS.ApplicationParameters.ProductNumber_Gearbox = Service.GetComObjectValue<int>(ComObjectType.PRODNOGEARBOX);
            iMS.ApplicationParameters.ProductNumber_Motor = Service.GetComObjectValue<int>(ComObjectType.PRODNOMOTOR);

            // Com objects are visited in ascending numeric ID order.
            foreach (var O in Service.GetComObjectListInternal().OrderBy(x=>(int)x.ID))
            {
                // Array objects, objects flagged NOTSAVEDTOIMS and objects whose Index is 0 are
                // left out. Two objects with the same ID would make Dictionary.Add throw, and the
                // whole write would fail.
                if ((!O.HasFlag(ComStatusFlags.ISARRAY)) && (!O.HasFlag(ComStatusFlags.NOTSAVEDTOIMS)) && (O.Index != 0))
                {
                    iMS.ComObjects.Add(O.ID, ComObjectInfo.CreateFromComObject(O));
                }
            }

            foreach (PositionInfo Position in Service.GetPositionDataListInternal())
            {
                // Each position is converted to controller integer form with the feed constant and
                // torque constant the service holds at this moment.
                ControllerPositionInfo P = PositionInfo.ConvertToControllerPosition(Position, Service.TotalFeedConstant, Service.TorqueConstant);
                iMS.Positions.Add(P);
            }
        }

        #endregion

        #region Methodes

        /// <summary>
        /// Called only from SerializeCurrentStateToXML. StreamWriter creates or overwrites the
        /// file, and the empty namespace mapping keeps xsi and xsd declarations off the root
        /// element.
        /// </summary>
        private void SerializeToXML(string filename)
        {
            XmlSerializer Serializer = new XmlSerializer(typeof(IMDFile_V1));
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", "");
            using (TextWriter Writer = new StreamWriter(filename))
            {
                Serializer.Serialize(Writer, this, namespaces);
            }
        }

        /// <summary>
        /// On success, returns OK with NewData filled. On any exception, including a missing file,
        /// it logs the exception, sets NewData to null and returns IMD_IMS_Read_BadFormat.
        /// </summary>
        internal static LogErrorCodes DeserializeFromXML(ControllerCore Service, string filename, out IMDFile_V1 NewData)
        {
            try
            {
                XmlSerializer Serializer = new XmlSerializer(typeof(IMDFile_V1));
                using (TextReader Reader = new StreamReader(filename))
                {
                    // The whole file is read as text first so the empty elements can be removed
                    // before parsing.
                    string iMD_iMSRaw = Reader.ReadToEnd();
                    // The pattern matches a self-closing tag: '<', a letter, any one character,
                    // then one or more characters other than ( ) < > . or a double quote, then
                    // '/>'. For example, '<Speed/>' is deleted. A tag with a quoted attribute is
                    // kept because the quote is excluded.
                    string Cleanedup = Regex.Replace(iMD_iMSRaw, "<[a-zA-Z].[^(><.\")]+/>", new MatchEvaluator(RemoveText));
                    // The same name pattern, used for an opening tag followed directly by its
                    // closing tag, as in '<Speed></Speed>'. Elements that hold text are untouched,
                    // so only empty elements disappear and their fields keep their defaults.
                    Cleanedup = Regex.Replace(Cleanedup, "<[a-zA-Z].[^(><.\")]+></[a-zA-Z].[^(><.\")]+>", new MatchEvaluator(RemoveText));

                    // The cleaned string is turned back into UTF-8 bytes so XmlSerializer can read
                    // it from a stream.
                    using (MemoryStream Stream = new MemoryStream(new UTF8Encoding().GetBytes(Cleanedup)))
                    {
                        NewData = (IMDFile_V1)Serializer.Deserialize(Stream);
                    }
                    return LogErrorCodes.OK;
                }
            }
            catch (Exception E)
            {
                NewData = null;
                Service.LogEvent("Reading iMD/iMS file failed", 9, LogType.Status, E);
                return LogErrorCodes.IMD_IMS_Read_BadFormat;
            }
        }

        /// <summary>
        /// MatchEvaluator that deletes each match by replacing it with an empty string.
        /// </summary>
        private static string RemoveText(Match m)
        {
            return "";
        }

        /// <summary>
        /// Builds the snapshot and writes it in one step. Any exception from either part is logged
        /// and returned as IMD_IMS_Write_UnableToWrite.
        /// </summary>
        internal static LogErrorCodes SerializeCurrentStateToXML(ControllerCore Service, string Filename)
        {
            try
            {
                IMDFile_V1 Datafile = new IMDFile_V1(Service);
                Datafile.SerializeToXML(Filename);
                return LogErrorCodes.OK;
            }
            catch (Exception E)
            {
                Service.LogEvent("Writing iMD/iMS file failed", 6, LogType.Status, E);
                return LogErrorCodes.IMD_IMS_Write_UnableToWrite;
            }

        }

        #endregion

        // The classes that are used for the XML serialization

        [XmlRoot("DrivingProfileMotion")]
        public class ItemIMDDrivingProfileMotion
        {
            /// <summary>
            /// Every driving profile field is a string, so XmlSerializer copies the element text as
            /// it stands, without parsing numbers or booleans.
            /// </summary>
            public string number;
            public string name = "";
            public string startPosition;
            public string targetPosition;
            public string relativeMovement;
            public string totalDistance;
            public string duration;
            public string initialVelocity;
            public string finalVelocity;
            public string maxVelocity;
            public string acceleration;
            public string jerk;
            public string type;
            public string isRelative;
            public string isRelativeMovementSet;
            public string isTargetPositionSet;
            public string isFinalVelocitySet;
            public string isMaxVelocitySet;
            public string isAccelerationSet;
            public string isDurationSet;
            public string isJerkSet;
            public string isJerkInPercentage;
            public string jerkInPercentage;
            public string hasChangeOfDirection;
            public string idLoad;
        }

        /// <summary>
        /// XmlRoot applies only when this type is the document root; inside DrivingProfile, the
        /// XmlElement name on the list field decides the element name.
        /// </summary>
        [XmlRoot("DrivingProfileLoads")]
        public class ItemIMDDrivingProfileLoad
        {
            public string id;
            public string name = "";
            public string weight;
            public string offsetX;
            public string offsetY;
            public string offsetZ;
            public string forceX;
            public string offsetYToForceX;
            public string offsetZToForceX;
            public string forceY;
            public string offsetXToForceY;
            public string offsetZToForceY;
            public string forceZ;
            public string offsetXToForceZ;
            public string offsetYToForceZ;
        }

        [XmlRoot("DrivingProfile")]
        public class ItemIMDDrivingProfile
        {
            /// <summary>
            /// XmlSerializer writes a string initialized to "" as an empty element but leaves a
            /// null string out. On reading, such empty elements are stripped by the regular
            /// expressions before parsing.
            /// </summary>
            public string definedUnits = "";
            public string travelRange;
            public string offsetReferencePoint;
            public string motionColumns;
            public string loadColumns;
            public string isValid;

            /// <summary>
            /// XmlElement on a list writes each item as its own repeated DrivingProfileMotions
            /// element directly under DrivingProfile, with no wrapping element.
            /// </summary>
            [XmlElement("DrivingProfileMotions")]
            public List<ItemIMDDrivingProfileMotion> DrivingProfileMotions = new List<ItemIMDDrivingProfileMotion>();

            [XmlElement("DrivingProfileLoads")]
            public List<ItemIMDDrivingProfileLoad> DrivingProfileLoads = new List<ItemIMDDrivingProfileLoad>();
        }

        /// <summary>
        /// Inside ItemIMDFileSection this is written under its field name, Project. Like the
        /// driving profile, all fields are strings taken over as text.
        /// </summary>
        [XmlRoot("Project")]
        public class ItemIMDParameterInfo
        {
            public string name = "";
            public string comment = "";

            public string type;
            public string mode;
            public string isDirty;

            public string repeatability;

            public string includeRackDriveUnits = "";
            public string includeToothBeltDriveUnits;
            public string includeChainDriveUnits = "";
            public string includeSpindleDriveUnits = "";
            public string includeMonophaseDevices;
            public string includeTriphaseDevices = "";
            public string levelOfPollution;
            public string requiredLifespan;

            public string sledgeArrangement;
            public string linearUnitTilt;
            public string isDirectionOfTravelInverted;

            public string transmissionPosition;
            public string isTransmissionMounted;
            public string transmissionOrientation;

            public string isMotorMounted;
            public string motorOrientation;

            public string isPreParameterized;
            public string maintenanceHolePosition;

            public string exportLinearUnit = "";
            public string exportControl = "";
            public string exportMotor = "";
            public string exportTransmission = "";
            public string desiredStrokeLength = "";
            public string absoluteSpanningPath = "";
            public string relativeSpanningPath = "";
            public string hasMotorBrake;
            public string maximumStrokeLength;
            public string amount;
            public string dutyCycle;

            public string linearUnitAccessory = "";
            public string controllerAccessory = "";

            public string isMotorSelected;
            public string isTransmissionSelected;
            public string isControllerSelected;
            public string isDriveSetSelected;
            public string isLimitSwitchSelected;
            public string isTempSensorSelected;

            public string idSelectedLinearUnit;
            public string idSelectedMotor;
            public string idSelectedTransmission;
            public string idSelectedController;
            public string idSelectedDriveSet;
            public string idSelectedLimitSwitch;
            public string idSelectedTempSensor;
            public string definedUnits = "";

            /// <summary>
            /// Nested object, written as a DrivingProfile element inside Project.
            /// </summary>
            public ItemIMDDrivingProfile DrivingProfile = new ItemIMDDrivingProfile();
        }

        [XmlRoot("iMD")]
        public class ItemIMDFileSection
        {
            /// <summary>
            /// The only content of the iMD section.
            /// </summary>
            public ItemIMDParameterInfo Project = new ItemIMDParameterInfo();
        }

        /// <summary>
        /// Position record in controller integer form. Index only decides the element name
        /// Position_NNN, and Statusword is neither written nor read by the iMS XML code.
        /// </summary>
        public class ControllerPositionInfo
        {
            public int Index;
            public int Controlword;
            public int Statusword;
            public int CurrentGain;
            public int Successor;
            public int EndposHigh;
            public int EndposLow;
            public int Speed;
            public int Endspeed;
            public int Accel;
            public int Decel;
            public int TriggerRemainingDistance;
            public int TriggerRemainingTime;
            public int StartDelay;
            public int JerkFree;
            public int Controlword2;
            public int TorqueThreshold;
            public int ToleranceTime;
        }

        [XmlRoot("ApplicationParameters")]
        public class ItemApplicationParametersInfo
        {
            /// <summary>
            /// Written with ToString and read back with ReadElementContentAsDouble.
            /// </summary>
            public double TotalFeedConstant;
            public int ProductNumber_LinearUnit;
            public int ProductNumber_Gearbox;
            public int ProductNumber_Motor;
        }

        /// <summary>
        /// Hand-written XML, because XmlSerializer cannot serialize a Dictionary field and the
        /// positions use numbered element names.
        /// </summary>
        public class ItemIMSFileSection : IXmlSerializable
        {
            public ItemApplicationParametersInfo ApplicationParameters = new ItemApplicationParametersInfo();
            /// <summary>
            /// Keyed by ComObjectType, so each type appears at most once. On reading, a duplicate
            /// element keeps the first value.
            /// </summary>
            public Dictionary<ComObjectType, ComObjectInfo> ComObjects = new Dictionary<ComObjectType, ComObjectInfo>();
            public List<ControllerPositionInfo> Positions = new List<ControllerPositionInfo>();

            #region IXmlSerializable

            /// <summary>
            /// IXmlSerializable implementations return null here; no schema is supplied.
            /// </summary>
            public System.Xml.Schema.XmlSchema GetSchema()
            {
                return (null);
            }

            /// <summary>
            /// WriteXml indexes the MOTIONTYPE entry directly, so if it is missing from ComObjects
            /// the write throws KeyNotFoundException.
            /// </summary>
            public void WriteXml(XmlWriter writer)
            {
                // The serializer has written the iMS element itself, which ReadXml enters.
                writer.WriteStartElement("ApplicationParameters");
                // On reading, MotionType has no case in the ApplicationParameters switch and is
                // skipped; the MOTIONTYPE value comes back through the ComObjects section instead.
                writer.WriteElementString("MotionType", ComObjects[ComObjectType.MOTIONTYPE].Value);
                writer.WriteElementString("TotalFeedConstant", ApplicationParameters.TotalFeedConstant.ToString());
                writer.WriteElementString("prodno_linearunit", ApplicationParameters.ProductNumber_LinearUnit.ToString());
                writer.WriteElementString("prodno_gearbox", ApplicationParameters.ProductNumber_Gearbox.ToString());
                writer.WriteElementString("prodno_motor", ApplicationParameters.ProductNumber_Motor.ToString());

                writer.WriteEndElement();
                foreach (ControllerPositionInfo Info in Positions)
                {
                    // The index is formatted with three digits, so Index 7 gives Position_007.
                    // ReadXml reads exactly three digits back, so the round trip holds for indexes
                    // 0 to 999.
                    writer.WriteStartElement("Position_" + Info.Index.ToString("000"));
                    writer.WriteElementString("PositionControlword", Info.Controlword.ToString());
                    writer.WriteElementString("PositionCurrentGain", Info.CurrentGain.ToString());
                    writer.WriteElementString("PositionSuccessor", Info.Successor.ToString());
                    writer.WriteElementString("PositionEndposHigh", Info.EndposHigh.ToString());
                    writer.WriteElementString("PositionEndposLow", Info.EndposLow.ToString());
                    writer.WriteElementString("PositionSpeed", Info.Speed.ToString());
                    writer.WriteElementString("PositionEndspeed", Info.Endspeed.ToString());
                    writer.WriteElementString("PositionAccel", Info.Accel.ToString());
                    writer.WriteElementString("PositionDecel", Info.Decel.ToString());
                    writer.WriteElementString("PositionTriggerRemainingDistance", Info.TriggerRemainingDistance.ToString());
                    writer.WriteElementString("PositionTriggerRemainingTime", Info.TriggerRemainingTime.ToString());
                    writer.WriteElementString("PositionStartDelay", Info.StartDelay.ToString());
                    writer.WriteElementString("PositionJerkFree", Info.JerkFree.ToString());
                    writer.WriteElementString("PositionControlword2", Info.Controlword2.ToString());
                    writer.WriteElementString("PositionTorqueThreshold", Info.TorqueThreshold.ToString());
                    writer.WriteElementString("PositionToleranceTime", Info.ToleranceTime.ToString());
                    writer.WriteEndElement();
                }
                // The com objects go into one section of name/value pairs, the form ReadXml reads back.
                writer.WriteStartElement("ComObjects");
                // Each entry's Name becomes the element name and its Value the text, such as a
                // MOTIONTYPE element holding the value.
                foreach (ComObjectInfo Info in ComObjects.Values)
                    writer.WriteElementString(Info.Name, Info.Value);
                writer.WriteEndElement();
            }

            /// <summary>
            /// Dispatches on each child's name until the closing iMS tag: ApplicationParameters,
            /// any Position_ element, or anything else read as a list of com object name/value
            /// pairs.
            /// </summary>
            public void ReadXml(XmlReader reader)
            {
                // An empty iMS element leaves all three collections at their defaults.
                if (reader.IsEmptyElement)
                    return;

                // The reader must sit on the iMS start tag itself. Any other name throws
                // itemException, which DeserializeFromXML turns into IMD_IMS_Read_BadFormat.
                if (reader.Name != "iMS")
                    throw new itemException("Xml Error - iMS tag not found.");

                // ReadStartElement steps inside, and MoveToContent skips whitespace and comments
                // so that Name and NodeType refer to the first child.
                reader.ReadStartElement();
                reader.MoveToContent();

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    if (reader.Name == "ApplicationParameters")
                    {
                        reader.ReadStartElement();
                        reader.MoveToContent();
                        while (reader.NodeType != XmlNodeType.EndElement)
                        {
                            // The try covers one child at a time. A value that cannot be converted
                            // leaves that field at its default, and the loop goes on with the next
                            // element.
                            try
                            {
                                switch (reader.Name)
                                {
                                    // Each ReadElementContentAs call consumes the whole element,
                                    // so the loop advances to the next sibling.
                                    case "TotalFeedConstant":
                                        ApplicationParameters.TotalFeedConstant = reader.ReadElementContentAsDouble();
                                        break;
                                    case "prodno_linearunit":
                                        ApplicationParameters.ProductNumber_LinearUnit = reader.ReadElementContentAsInt();
                                        break;
                                    case "prodno_gearbox":
                                        ApplicationParameters.ProductNumber_Gearbox = reader.ReadElementContentAsInt();
                                        break;
                                    case "prodno_motor":
                                        ApplicationParameters.ProductNumber_Motor = reader.ReadElementContentAsInt();
                                        break;
                                    default:
                                        reader.ReadStartElement();      // This is an unhandled variable
                                        reader.Read();                  // Lets go to the value
                                        reader.ReadEndElement();        // Close and continue
                                        break;
                                }
                            }
                            catch (Exception)
                            {
                                // Variable not found, just continue. A value that does not
                                // convert leaves the reader on its end tag; read past it.
                                if (reader.NodeType == XmlNodeType.EndElement) reader.ReadEndElement();
                            }
                        }
                        reader.ReadEndElement();
                    }
                    else if (reader.Name.StartsWith("Position_"))
                    {
                        // Substring(9, 3) takes the three characters after the 9-character prefix
                        // 'Position_', so 'Position_012' gives 12. A shorter name or non-digit
                        // characters throw, and with no try in this branch, the whole read fails.
                        int PosiID = int.Parse(reader.Name.Substring(9, 3));
                        ControllerPositionInfo NewPosition = new ControllerPositionInfo() { Index = PosiID };
                        reader.ReadStartElement();
                        reader.MoveToContent();
                        // Unlike in ApplicationParameters, a value that is not an integer is not
                        // caught here and ends the whole read.
                        while (reader.NodeType != XmlNodeType.EndElement)
                        {
                            switch (reader.Name)
                            {
                                case "PositionControlword": NewPosition.Controlword = reader.ReadElementContentAsInt(); break;
                                case "PositionCurrentGain": NewPosition.CurrentGain = reader.ReadElementContentAsInt(); break;
                                case "PositionSuccessor": NewPosition.Successor = reader.ReadElementContentAsInt(); break;
                                case "PositionEndposHigh": NewPosition.EndposHigh = reader.ReadElementContentAsInt(); break;
                                case "PositionEndposLow": NewPosition.EndposLow = reader.ReadElementContentAsInt(); break;
                                case "PositionSpeed": NewPosition.Speed = reader.ReadElementContentAsInt(); break;
                                case "PositionEndspeed": NewPosition.Endspeed = reader.ReadElementContentAsInt(); break;
                                case "PositionAccel": NewPosition.Accel = reader.ReadElementContentAsInt(); break;
                                case "PositionDecel": NewPosition.Decel = reader.ReadElementContentAsInt(); break;
                                case "PositionTriggerRemainingDistance": NewPosition.TriggerRemainingDistance = reader.ReadElementContentAsInt(); break;
                                case "PositionTriggerRemainingTime": NewPosition.TriggerRemainingTime = reader.ReadElementContentAsInt(); break;
                                case "PositionStartDelay": NewPosition.StartDelay = reader.ReadElementContentAsInt(); break;
                                case "PositionJerkFree": NewPosition.JerkFree = reader.ReadElementContentAsInt(); break;
                                case "PositionControlword2": NewPosition.Controlword2 = reader.ReadElementContentAsInt(); break;
                                case "PositionTorqueThreshold": NewPosition.TorqueThreshold = reader.ReadElementContentAsInt(); break;
                                case "PositionToleranceTime": NewPosition.ToleranceTime = reader.ReadElementContentAsInt(); break;
                                default:
                                    reader.ReadStartElement();      // This is an unhandled variabls
                                    reader.Read();                  // Lets go to the value
                                    reader.ReadEndElement();        // Close and continue
                                    break;
                            }
                        }
                        // Positions are added in file order, and duplicate indexes are kept.
                        Positions.Add(NewPosition);
                        reader.ReadEndElement();
                    }
                    else
                    {
                        // In the written format this branch handles the ComObjects element, but
                        // any unrecognized element name is read the same way.
                        string Name = "";
                        string Value = "";
                        reader.ReadStartElement();
                        reader.MoveToContent();
                        while (reader.NodeType != XmlNodeType.EndElement)
                        {
                            try
                            {
                                Name = reader.Name;
                                // ReadElementContentAsString moves past the element before the
                                // name is checked, so the loop still advances when the name is
                                // rejected below.
                                Value = reader.ReadElementContentAsString();

                                ComObjectType NewType;
                                // First tries a direct match with an enum member name, which is
                                // how WriteXml names each element.
                                if (Enum.TryParse<ComObjectType>(Name, out NewType))
                                {
                                    // Dictionary.Add throws on a duplicate key, and the catch
                                    // below swallows it, so the first occurrence wins.
                                    ComObjects.Add(NewType, new ComObjectInfo() { ID = (int)NewType, Name = NewType.ToString(), Value = Value });
                                }
                                else
                                {
                                    // VARIABLE marks that there is no match yet; a name found
                                    // neither as an enum member nor in the fallback table is
                                    // dropped.
                                    NewType = ComObjectType.VARIABLE;
                                    //This is not the direct string id, lets test the known fallbacks

                                    switch (Name)
                                    {
                                        // Fallback names map to their ComObjectType, so
                                        // 'QuickStopDecel', for example, is stored under
                                        // NOTHALTDECEL.
                                        case "PhaseOrder": NewType = ComObjectType.MOTOR_PHASEORDER; break;
                                        case "ConfigWord21": NewType = ComObjectType.CONFIGWORD224; break;
                                        case "ResolverNumerator": NewType = ComObjectType.RESOLVER_NUMERATOR_X2A; break;
                                        case "ResolverDenominator": NewType = ComObjectType.RESOLVER_DENOMINATOR_X2A; break;
                                        case "SWEndswitchMinimumHigh": NewType = ComObjectType.SWENDSWITCHMINIMUMH; break;
                                        case "SWEndswitchMinimumLow": NewType = ComObjectType.SWENDSWITCHMINIMUML; break;
                                        case "SWEndswitchMaximumHigh": NewType = ComObjectType.SWENDSWITCHMAXIMUMH; break;
                                        case "SWEndswitchMaximumLow": NewType = ComObjectType.SWENDSWITCHMAXIMUML; break;
                                        case "OverSpeedProtection": NewType = ComObjectType.DURCHDREHSCHUTZ; break;
                                        case "FSMDiscrepancyTime": NewType = ComObjectType.FSMDISKREPANZZEIT; break;
                                        case "ShutdownFollowingErrorHigh": NewType = ComObjectType.SCHLEPPFEHLERGRENZEH; break;
                                        case "ShutdownFollowingErrorLow": NewType = ComObjectType.SCHLEPPFEHLERGRENZEL; break;
                                        case "SpeedLimitPositive": NewType = ComObjectType.DREHZAHLGRENZEPOSITIV; break;
                                        case "SpeedLimitNegative": NewType = ComObjectType.DREHZAHLGRENZENEGATIV; break;
                                        case "PositioningRangeDecel": NewType = ComObjectType.SWENDSWITCHMINDECEL; break;
                                        case "HWLimitswitchDecel": NewType = ComObjectType.HWENDSWITCHDECEL; break;
                                        case "QuickStopDecel": NewType = ComObjectType.NOTHALTDECEL; break;
                                    }
                                    if (NewType != ComObjectType.VARIABLE)
                                    {
                                        // Stored under the enum member's own name, so writing the
                                        // file again uses that name rather than the fallback name
                                        // that was read.
                                        ComObjects.Add(NewType, new ComObjectInfo() { ID = (int)NewType, Name = NewType.ToString(), Value = Value });
                                    }
                                }
                            }
                            catch
                            {
                                // Variable not found, just continue
                            }
                        }
                        // Closes the com object section; the outer loop then checks for the next
                        // section or the closing iMS tag.
                        reader.ReadEndElement();
                    }

                }
                // Consumes the closing iMS tag so XmlSerializer continues after it.
                reader.ReadEndElement();
            }
            #endregion
        }

        /// <summary>
        /// For XmlSerializer this type is named ComObject, and its three fields are written as
        /// attributes.
        /// </summary>
        [XmlType(TypeName = "ComObject")]
        public class ComObjectInfo
        {
            [XmlAttribute]
            public int ID;
            [XmlAttribute]
            public string Name;
            [XmlAttribute]
            public string Value;

            internal static ComObjectInfo CreateFromComObject(ComObject Data)
            {
                // Name is the enum member name of the ID, which WriteXml uses as the element name
                // and ReadXml parses back. Value is GetValueForController converted with ToString.
                return new ComObjectInfo() { ID = (int)Data.ID, Name = Data.ID.ToString(), Value = Data.GetValueForController().ToString() };
            }
        }
    }
}
