/*
 * Builds, writes and reads an XML project file whose root element is iMDFile. The constructor that
 * takes a ControllerCore takes a snapshot of the controller: filtered com objects, a fixed set of
 * array entries read index by index, two fixed register writer entries, product and application
 * parameters, and the positions worth keeping. SerializeCurrentStateToXML is the write entry
 * point; it builds that snapshot, fills in a default project name and comment, and serializes it
 * with XmlSerializer. DeserializeFromXML reads the file as text, strips empty elements with two
 * regular expressions, then deserializes. Both paths catch every exception, log it through the
 * service and return a LogErrorCodes value instead of throwing.
 */
using item.Shared.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace item.EvsaLin
{
    /// <summary>
    /// The root element name comes from XmlRoot. Public fields become child elements, except the
    /// three marked XmlAttribute, which become attributes of iMDFile.
    /// </summary>
    [XmlRoot("iMDFile")]
    public class IMDFile_V2
    {
        [XmlAttribute] public string FileVersion;
        [XmlAttribute] public string FileWriter = "";

        [XmlAttribute] public string FileDate = "";

        public ItemIMDProjectSection Project = new();
        public ItemSharedFileSection Shared = new();
        public ItemIMDFileSection iMD = new();
        public ItemIMSFileSection iMS = new();

        /// <summary>
        /// XmlSerializer also uses this parameterless constructor when reading. A freshly read
        /// object therefore starts with these stamps, and the values from the file replace them
        /// wherever the file has them.
        /// </summary>
        public IMDFile_V2()
        {
            FileVersion = "2";
            FileWriter = "FenriVo " + Assembly.GetExecutingAssembly().GetName().Version.ToString(); ;
            // The timestamp is taken in UTC rather than local time, day first, on a 24-hour clock.
            FileDate = DateTime.UtcNow.ToString("dd.MM.yyyy HH:mm:ss");
        }

        /// <summary>
        /// Runs the parameterless constructor first so the header stamps are set, then copies
        /// controller state. The iMD section is left at its defaults.
        /// </summary>
        public IMDFile_V2(ControllerCore Service) : this()
        {

            // A blank name or comment leaves the empty default in place, and SerializeToXML
            // replaces it later.
            if (!string.IsNullOrWhiteSpace(Service.ProjectName))
            {
                Project.name = Service.ProjectName;
            }
            if (!string.IsNullOrWhiteSpace(Service.ProjectComment))
            {
                Project.comment = Service.ProjectComment;
            }

            // create ComObject list
            foreach (ComObject obj in Service.GetComObjectListInternal())
            {
                // Skips three kinds of object: those flagged ISARRAY, those flagged NOTSAVEDTOIMS,
                // and those with RegisterType None. Array values are written separately below as
                // indexed records.
                if (!obj.HasFlag(ComStatusFlags.ISARRAY) && !obj.HasFlag(ComStatusFlags.NOTSAVEDTOIMS) && obj.RegisterType != RegisterType.None)
                {
                    iMS.ComObjects.Add(ComObjectInfo.CreateFromComObject(obj));
                }
            }

            // special requirement: PROFINET Device Name is processed via C4
            iMS.ComObjects.Add(
                    new ComObjectInfo()
                    {
                        ID = 16711730,
                        Value = Service.GetComObjectValue<string>(ComObjectType.PROFINETDEVICENAME),
                        Name = ComObjectType.PROFINETDEVICENAME.ToString()
                    }
                );

            // special requirement: C4 Arrays are to be written completely
            {

                // Only these array indices are written. The loop runs over 0 to 95 and checks each
                // index against this list, so 12 records go out, each with IndexID 616 and ID 617.
                List<int> errorActionIndexDefinedValues = new() { 2, 3, 4, 8, 10, 11, 12, 17, 18, 31, 40, 43 };

                for (int arrayIndex = 0; arrayIndex < 96; arrayIndex++)
                {
                    if (errorActionIndexDefinedValues.Contains(arrayIndex))
                    {

                        // The value is read through ERRORACTIONINDEX at the current arrayIndex. If
                        // the result is null, the ToString call below throws, which aborts the
                        // whole snapshot; SerializeCurrentStateToXML then reports
                        // IMD_IMS_Write_UnableToWrite.
                        string combit901 = Service.GetComObjectValue<string>(ComObjectType.ERRORACTIONINDEX, arrayIndex, ComObjectType.ERRORACTION);

                        iMS.ComObjectArrays.Add(
                                new ComObjectArrayInfo()
                                {
                                    IndexID = 616,
                                    Index = arrayIndex,
                                    ID = 617,
                                    Value = combit901.ToString(),
                                    Name = ComObjectType.ERRORACTION.ToString()
                                }
                        );
                    }
                }
            }

            // Each of the indices 0 to 3 yields two records, left and right, so this loop adds 8
            // records in total. All of them have IndexID 194, with ID 196 for left and 197 for
            // right.
            for (int arrayIndex = 0; arrayIndex < 4; arrayIndex++)
            {
                string combit178 = Service.GetComObjectValue<string>(ComObjectType.POSTRIGGERINDEX, arrayIndex, ComObjectType.POSTRIGGERLEFT);
                string combit180 = Service.GetComObjectValue<string>(ComObjectType.POSTRIGGERINDEX, arrayIndex, ComObjectType.POSTRIGGERRIGHT);

                iMS.ComObjectArrays.Add(
                        new ComObjectArrayInfo()
                        {
                            IndexID = 194,
                            Index = arrayIndex,
                            ID = 196,
                            Value = combit178.ToString(),
                            Name = ComObjectType.POSTRIGGERLEFT.ToString()
                        }
                );
                iMS.ComObjectArrays.Add(
                        new ComObjectArrayInfo()
                        {
                            IndexID = 194,
                            Index = arrayIndex,
                            ID = 197,
                            Value = combit180.ToString(),
                            Name = ComObjectType.POSTRIGGERRIGHT.ToString()
                        }
                );
            }

            // Same layout as the position trigger loop: 8 records with IndexID 195, ID 198 for
            // left and 199 for right.
            for (int arrayIndex = 0; arrayIndex < 4; arrayIndex++)
            {
                string combit179 = Service.GetComObjectValue<string>(ComObjectType.ROTORTRIGGERINDEX, arrayIndex, ComObjectType.ROTORTRIGGERLEFT);
                string combit181 = Service.GetComObjectValue<string>(ComObjectType.ROTORTRIGGERINDEX, arrayIndex, ComObjectType.ROTORTRIGGERRIGHT);

                iMS.ComObjectArrays.Add(
                        new ComObjectArrayInfo()
                        {
                            IndexID = 195,
                            Index = arrayIndex,
                            ID = 198,
                            Value = combit179.ToString(),
                            Name = ComObjectType.ROTORTRIGGERLEFT.ToString()
                        }
                );
                iMS.ComObjectArrays.Add(
                        new ComObjectArrayInfo()
                        {
                            IndexID = 195,
                            Index = arrayIndex,
                            ID = 199,
                            Value = combit181.ToString(),
                            Name = ComObjectType.ROTORTRIGGERRIGHT.ToString()
                        }
                );
            }

            // These two register writer entries are added on every write with fixed contents,
            // whatever the controller state is. Both use index 0x000F, subindex 1, 32 bits and the
            // same value.
            iMS.RegisterWriter.Add(
                    new ComObjectGeneric()
                    {
                        Name = "SomeRegister",
                        RegisterType = (int)RegisterType.None,
                        Index = (Int16)0x000F,
                        SubIndex = 1,
                        DataSize = 32,
                        Value = 123456789
                    }
                );

            iMS.RegisterWriter.Add(
                    new ComObjectGeneric()
                    {
                        Name = "AnotherRegister",
                        RegisterType = (int)RegisterType.None,
                        Index = (Int16)0x000F,
                        SubIndex = 1,
                        DataSize = 32,
                        Value = 123456789
                    }
                );

            // Product numbers and application values are copied into the Shared section. Each is
            // read as int, except the reference point offset, which is read as double.
            Shared.ApplicationParameters.ProductNumber_Gearbox = Service.GetComObjectValue<int>(ComObjectType.PRODNOGEARBOX);
            Shared.ApplicationParameters.ProductNumber_LinearUnit = Service.GetComObjectValue<int>(ComObjectType.PRODNOLINEARUNIT);
            Shared.ApplicationParameters.ProductNumber_Motor = Service.GetComObjectValue<int>(ComObjectType.PRODNOMOTOR);
            Shared.ApplicationParameters.ProductNumber_TempSensor = Service.GetComObjectValue<int>(ComObjectType.PRODNOTEMPSENSOR);
            Shared.ApplicationParameters.ProductNumber_LimitSwitch = Service.GetComObjectValue<int>(ComObjectType.PRODNOLIMITSWITCH);

            Shared.ApplicationParameters.TransmissionPosition = Service.GetComObjectValue<int>(ComObjectType.TRANSMISSIONPOSITION);
            Shared.ApplicationParameters.OffsetReferencePoint = Service.GetComObjectValue<double>(ComObjectType.OFFSETREFPOSH);
            Shared.ApplicationParameters.ApplicationType = Service.GetComObjectValue<int>(ComObjectType.AXISAPPLICATIONTYPE);

            foreach (PositionInfo pos in Service.GetPositionDataListInternal())
            {
                // A position is kept when its index is non-negative and it is either referenced by
                // another position, valid, or at index 256 or above. For example, index 12 that is
                // invalid and unreferenced is dropped, invalid index 300 is kept, and index -1 is
                // always dropped.
                if (pos.Index >= 0 && (Service.GetReferencingPositions(pos.Index, false).Count != 0 || !pos.IsInvalid || pos.Index >= 256))
                {
                    // Round is applied to the same instance that is then stored in Positions.
                    pos.Round();
                    Shared.Positions.Add(pos);
                }


            }
        }

        /// <summary>
        /// Fills in a missing project name or comment on this object itself before writing, so
        /// calling this changes the instance.
        /// </summary>
        private void SerializeToXML(string filename)
        {
            XmlSerializer SerializerObj = new XmlSerializer(typeof(IMDFile_V2));
            XmlSerializerNamespaces Namespace = new XmlSerializerNamespaces();
            // Registering an empty prefix with an empty namespace stops XmlSerializer from adding
            // its default xsi and xsd declarations to the root element.
            Namespace.Add("", "");

            if (string.IsNullOrWhiteSpace(Project.name))
            {
                Project.name = "FenriVo Project";
            }

            // Only the file name goes into the default comment. For example, "C:\files\axis.ims"
            // gives "FenriVo Auto Generated. File: 'axis.ims'.".
            string _filename = Path.GetFileName(filename);

            if (string.IsNullOrWhiteSpace(Project.comment))
            {
                Project.comment = "FenriVo Auto Generated. File: '" + _filename + "'.";
            }

            // StreamWriter creates or overwrites the file. The using block closes it even when
            // Serialize throws, and the exception still propagates to the caller.
            using (TextWriter WriteFileStream = new StreamWriter(filename))
            {
                SerializerObj.Serialize(WriteFileStream, this, Namespace);
            }
        }

        /// <summary>
        /// On success it returns OK with NewData populated. On any exception (a missing file,
        /// malformed XML, a value that does not parse, or a wrong root element) it logs the error,
        /// sets NewData to null and returns IMD_IMS_Read_BadFormat.
        /// </summary>
        internal static LogErrorCodes DeserializeFromXML(ControllerCore Service, string filename, out IMDFile_V2 NewData)
        {

            try
            {

                XmlSerializer SerializerObj = new(typeof(IMDFile_V2));

                using (TextReader ReadFileStream = new StreamReader(filename))
                {
                    // The whole file is read into memory as text so the two replacements below can
                    // run over it. They delete empty elements, either self-closing like <comment/>
                    // or as an open-close pair like <comment></comment>. This way a field typed
                    // int or double never receives empty text it cannot parse, and it keeps its
                    // initializer or default instead. The character class excludes quotes, dots,
                    // parentheses and angle brackets, so elements with quoted attributes or dotted
                    // names are left as they are.
                    String FileString = ReadFileStream.ReadToEnd();

                    // if there are null elements in the file, i.e., <someelement />, remove them in order to avoid crash
                    FileString = Regex.Replace(FileString, @"<[a-zA-Z].[^(><.\"")]+/>", new MatchEvaluator(RemoveText));

                    // if there are fully null elements in the file, i.e., <someelement></someelement>, remove them in order to avoid crash
                    FileString = Regex.Replace(FileString, @"<[a-zA-Z].[^(><.\"")]+></[a-zA-Z].[^(><.\"")]+>", new MatchEvaluator(RemoveText));

                    // The cleaned text is encoded back to UTF-8 bytes and deserialized from a
                    // MemoryStream.
                    using (MemoryStream stringToStream = new(new System.Text.UTF8Encoding().GetBytes(FileString)))
                    {
                        // The cast holds because the serializer was built for IMDFile_V2. A root
                        // element other than iMDFile makes Deserialize throw, which lands in the
                        // catch below.
                        NewData = (IMDFile_V2)SerializerObj.Deserialize(stringToStream);
                    }

                    return LogErrorCodes.OK;
                }
            }
            catch (Exception e)
            {
                NewData = null;
                Service.LogEvent("Reading iMD/iMS file failed", 9, LogType.COMMUNICATION, e);
                return LogErrorCodes.IMD_IMS_Read_BadFormat;
            }
        }

        /// <summary>
        /// Serves as the MatchEvaluator for both replacements. Returning an empty string deletes
        /// each match from the text.
        /// </summary>
        private static string RemoveText(Match m)
        {
            return "";
        }

        /// <summary>
        /// Building the snapshot and writing it share one try block. A failure in either step, such
        /// as a controller read or file access, is logged and returned as
        /// IMD_IMS_Write_UnableToWrite.
        /// </summary>
        internal static LogErrorCodes SerializeCurrentStateToXML(ControllerCore Service, string Filename)
        {
            try
            {
                new IMDFile_V2(Service).SerializeToXML(Filename);
                return LogErrorCodes.OK;
            }
            catch (Exception e)
            {
                Service.LogEvent("Writing iMD/iMS file failed", 6, LogType.COMMUNICATION, e);
                return LogErrorCodes.IMD_IMS_Write_UnableToWrite;
            }
        }


        #region IMD_V2 Sections

        /// <summary>
        /// XmlRoot on these nested types only applies when one of them is serialized as the root.
        /// As fields, their element names come from the field names; for example,
        /// ItemIMDParameterInfo is written as &lt;Project&gt; because its field is named Project.
        /// </summary>
        [XmlRoot("Project")]
        public class ItemIMDProjectSection
        {
            public string name = "";
            public string comment = "";
        }



        [XmlRoot("ApplicationParameters")]
        public class ItemApplicationParametersInfo
        {
            public int ProductNumber_LinearUnit;
            public int ProductNumber_Gearbox;
            public int ProductNumber_Motor;
            public int ProductNumber_TempSensor;
            public int ProductNumber_LimitSwitch;
            public int ProductNumber_DriveSet;
            public int TransmissionPosition;
            public double OffsetReferencePoint;
            public int ApplicationType;
        }

        [XmlRoot("Shared")]
        public class ItemSharedFileSection
        {
            /// <summary>
            /// Positions is serialized as a Positions wrapper element with one child element per
            /// stored position.
            /// </summary>
            public ItemApplicationParametersInfo ApplicationParameters = new();
            public List<PositionInfo> Positions = new();
        }

        [XmlRoot("DrivingProfileMotion")]
        public class ItemIMDDrivingProfileMotion
        {
            /// <summary>
            /// All fields here are strings. Fields left null are omitted when writing. Fields
            /// initialized to "" are written as empty elements, which DeserializeFromXML strips on
            /// read, so they come back as "" from their initializer.
            /// </summary>
            public string number;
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
            public string name = "";
        }

        [XmlRoot("DrivingProfileLoads")]
        public class ItemIMDDrivingProfileLoad
        {
            public string id;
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
            public string name = "";
        }

        [XmlRoot("DrivingProfile")]

        public class ItemIMDDrivingProfile
        {
            public string travelRange;
            public string offsetReferencePoint;
            public string motionColumns;
            public string loadColumns;
            public string isValid;
            public string definedUnits = "";

            /// <summary>
            /// XmlElement on a list writes its items directly as repeated elements named
            /// DrivingProfileMotions or DrivingProfileLoads, with no wrapper element around them.
            /// </summary>
            [XmlElement("DrivingProfileMotions")] public List<ItemIMDDrivingProfileMotion> DrivingProfileMotions = new();
            [XmlElement("DrivingProfileLoads")] public List<ItemIMDDrivingProfileLoad> DrivingProfileLoads = new();
        }

        [XmlRoot("Project")]
        public class ItemIMDParameterInfo
        {
            public string type;
            public string mode;
            public string isDirty;
            public string repeatability;
            public string includeToothBeltDriveUnits;
            public string includeMonophaseDevices;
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
            public string hasMotorBrake;
            public string maximumStrokeLength;
            public string amount;
            public string dutyCycle;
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

            public string name = "";
            public string comment = "";
            public string includeRackDriveUnits = "";
            public string includeChainDriveUnits = "";
            public string includeSpindleDriveUnits = "";
            public string includeTriphaseDevices = "";
            public string exportLinearUnit = "";
            public string exportControl = "";
            public string exportMotor = "";
            public string exportTransmission = "";
            public string desiredStrokeLength = "";
            public string absoluteSpanningPath = "";
            public string relativeSpanningPath = "";
            public string linearUnitAccessory = "";
            public string controllerAccessory = "";
            public string definedUnits = "";


            
            /// <summary>
            /// Like every member of this class, DrivingProfile only has content when it was read
            /// from a file.
            /// </summary>
            public ItemIMDDrivingProfile DrivingProfile = new();
            

        }


        [XmlRoot("iMD")]
        public class ItemIMDFileSection
        {
            /// <summary>
            /// The ControllerCore constructor never fills this section, so a written file carries
            /// its defaults.
            /// </summary>
            public ItemIMDParameterInfo Project = new();
        }


        [XmlRoot("iMS")]
        public class ItemIMSFileSection
        {
            /// <summary>
            /// The ControllerCore constructor fills all three lists. ComObjects gets the filtered
            /// objects plus the PROFINET device name entry. ComObjectArrays gets the error action,
            /// position trigger and rotor trigger records. RegisterWriter gets the two fixed
            /// entries.
            /// </summary>
            public List<ComObjectInfo> ComObjects = new();
            public List<ComObjectArrayInfo> ComObjectArrays = new();
            public List<ComObjectGeneric> RegisterWriter = new();
        }
        #endregion

    }
}
