/*
 * Handles controller configuration files, firmware download, CAN and Profibus feed-constant
 * scaling, and discovery of controllers over UDP, serial and USB. Saving reads every com object
 * from the controller and serializes it as V1 or V2 XML; the ProcessIMDv1Data and ProcessIMDv2Data
 * loaders pause background updating, write the project, component, com object and position data
 * back, then save to flash. Firmware download streams S-record lines through the shared
 * Connection, while FirmwareDownloadControl reads or cancels that transfer through DownloadLineCnt
 * and DownloadCancelled. Detection routines drive the single Connection object one candidate at a
 * time, identify each device through GetConnectionInfo and always disconnect afterwards.
 * GetConnectionInfo and GetConnectionSerial set ComStatus to CONNECTED for their reads and back to
 * OFFLINE when they finish.
 */
using item.Logger;
using item.Shared;
using item.Shared.DHCP;
using itemProductsList;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace item.ControllerCore
{
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        public async Task<LogErrorCodes> SaveiMSiMDFileAsync(string Filename, int Version = 2)
        {
            // ConfigureAwait(false) means the continuation does not return to the caller's
            // synchronization context, so the result is not tied to a UI thread.
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => SaveiMSiMDFile(Filename, Version)).ConfigureAwait(false);
        }

        /// <summary>
        /// Version selects the XML layout: 1 writes IMDFile_V1 and 2 writes IMDFile_V2; any other
        /// value still writes a V2 file.
        /// </summary>
        public LogErrorCodes SaveiMSiMDFile(string Filename, int Version = 2)
        {
            // Reads every com object from the controller first, so the file holds current device
            // values; if that fails, its error code is returned and no file is written.
            LogErrorCodes ret = LoadAllComObjectsFromController(true);
            if (ret != LogErrorCodes.OK) return ret;
            switch (Version)
            {
                case 1:
                    ret = IMDFile_V1.SerializeCurrentStateToXML(this, Filename);
                    break;
                case 2:
                    ret = IMDFile_V2.SerializeCurrentStateToXML(this, Filename);
                    break;
                // Example: Version 3 logs an error and writes a V2 file; if that write succeeds,
                // IMD_IMS_Write_UnsupportedVersion is returned instead of OK, so the caller knows
                // a file exists but not in the format it asked for; if the write fails, that
                // write's own error code is returned.
                default:
                    LogEvent("SaveConfigurationFile failed - Version not supported. Defaulting to newest supported version and saving.", 7, LogType.ERROR);
                    ret = IMDFile_V2.SerializeCurrentStateToXML(this, Filename);
                    if (ret == LogErrorCodes.OK)
                    {
                        return LogErrorCodes.IMD_IMS_Write_UnsupportedVersion;
                    }
                    break;
            }
            return ret;
        }

        public async Task<LogErrorCodes> ReadFromSDCardAsync()
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => ReadFromSDCard()).ConfigureAwait(false);
        }

        /// <summary>
        /// A single device command; its result code is passed through unchanged.
        /// </summary>
        public LogErrorCodes ReadFromSDCard()
        {
            return SendDeviceCommandToController(IlmuCmd.ReadFromSD);
        }

        public async Task<LogErrorCodes> SaveToSDCardAsync()
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => SaveToSDCard()).ConfigureAwait(false);
        }

        /// <summary>
        /// Same pattern as ReadFromSDCard, but with the SaveToSD command.
        /// </summary>
        public LogErrorCodes SaveToSDCard()
        {
            return SendDeviceCommandToController(IlmuCmd.SaveToSD);
        }

        /// <summary>
        /// Control 0 polls progress and returns DownloadLineCnt, which is the number of lines sent
        /// so far, or -1 while FirmwareDownload waits for the device to restart. A negative Control
        /// sets the cancel flag. Positive values do nothing. Every call except a poll returns 0.
        /// </summary>
        public int FirmwareDownloadControl(int Control)
        {
            if (Control == 0)
            {
                return DownloadLineCnt;
            }

            if (Control < 0)
            {
                DownloadCancelled = true;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 on success, -2 if any exception escapes the transfer, and otherwise the
        /// nonzero code from the Connection send call that stopped the loop. Background updating
        /// stays paused for the whole download, including the wait for the device to restart.
        /// </summary>
        public int FirmwareDownload(string Filename)
        {
            PauseUpdating();
            int iRet = 0;
            try
            {
                // Both shared fields are reset first, so a cancel left over from an earlier run
                // does not end this one before its first line.
                DownloadLineCnt = 0;
                DownloadCancelled = false;
                // Limits the RS232 baud-rate fallback below to a single try per download.
                bool bsetfallback = false;
                using (StreamReader AcceptS19 = new StreamReader(Filename))
                {
                    // Forward message mode stays on for the whole transfer and is switched off
                    // again in the second try block, even after a failure.
                    if (ConnectInfo.ConnectMethod == ComDeviceType.UDP)
                    {
                        Connection.SetUDPForwardMessageMode(true);
                    }

                    string Line;
                    // The cancel flag is checked before each line is read, so a cancel from
                    // another thread through FirmwareDownloadControl takes effect after the line
                    // currently being sent.
                    while (!DownloadCancelled && ((Line = AcceptS19.ReadLine()) != null))
                    {
                        // Only the first line is sent as an S0 record. Before it goes out, the
                        // connection is cleared and a forward cancel is sent.
                        if (DownloadLineCnt == 0)
                        {
                            while (true)
                            {
                                Connection.ClearConnection();
                                iRet = Connection.SendForwardCancel();
                                // On RS232, a -1 from the cancel causes one switch to 9600, the
                                // boot baud-rate command, and a switch back to 115200, and then
                                // the cancel is retried. After a second -1 the loop exits and the
                                // S0 record is sent anyway, and its result replaces iRet.
                                if ((iRet == -1) && !bsetfallback && (ConnectInfo.ConnectMethod == ComDeviceType.RS232))
                                {
                                    Connection.SetBaudrate(9600);
                                    Connection.SetBootBaudrate();
                                    Connection.SetBaudrate(115200);
                                    bsetfallback = true;
                                    continue;
                                }
                                break;
                            }
                            // A nonzero send result exits the loop before DownloadLineCnt is
                            // incremented, so the count holds only lines that were accepted.
                            if ((iRet = Connection.SendS0Record(Line)) != 0)
                            {
                                break;
                            }
                        }
                        else
                        {
                            if ((iRet = Connection.SendSRecord(Line)) != 0)
                            {
                                break;
                            }
                        }
                        DownloadLineCnt++;
                    }

                    // When cancelled, the result of the final forward cancel becomes the return
                    // value, whatever the last line returned.
                    if (DownloadCancelled)
                    {
                        iRet = Connection.SendForwardCancel();
                    }
                    else
                    {
                        // The end command and the restart wait run only if every line succeeded
                        // and at least one line was read. An empty file returns 0 without sending
                        // anything.
                        if ((iRet == 0) && (DownloadLineCnt > 0))
                        {
                            iRet = Connection.SendForwardEnd();

                            // On RS232 the baud rate drops to 9600 before the reconnect polling
                            // starts.
                            if (ConnectInfo.ConnectMethod == ComDeviceType.RS232)
                            {
                                Connection.SetBaudrate(9600);
                            }
                            int iRetry = 0;
                            // -1 tells anyone polling FirmwareDownloadControl that the device is
                            // restarting and no lines are being sent.
                            DownloadLineCnt = -1;
                            // Because the counter is pre-incremented, iRetry takes the values 1 to
                            // 29, so there are at most 29 reconnect attempts about one second
                            // apart. Polling stops early when GetBoot reports true or when a
                            // cancel arrives.
                            while (!DownloadCancelled && (++iRetry < 30))
                            {
                                System.Threading.Thread.Sleep(1000);
                                Connection.Connect(ComDeviceType.NONE);
                                Connection.ClearConnection();

                                if (Connection.GetBoot())
                                {
                                    break;
                                }
                            }
                            // The counter is reset to 0 whether or not the device answered in boot
                            // mode; the return value does not show a timeout here.
                            DownloadLineCnt = 0;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception in the transfer, including failure to open Filename, is reported
                // only as -2.
                iRet = -2;
            }
            // Re-reads the three firmware version objects so the cached values match the newly
            // loaded firmware. Errors here are ignored and do not change iRet.
            try
            {
                if (ConnectInfo.ConnectMethod == ComDeviceType.UDP)
                {
                    Connection.SetUDPForwardMessageMode(false);
                }
                ReadComObjectFromController_Internal(ComObjectType.FWVERSION);
                ReadComObjectFromController_Internal(ComObjectType.FWREVISION);
                ReadComObjectFromController_Internal(ComObjectType.FWSUBREVISION);
            }
            catch (Exception)
            {
            }

            // Runs after both guarded blocks, so updating resumes on success, failure and cancel
            // alike.
            ResumeUpdating();
            return iRet;
        }

        public async Task<LogErrorCodes> SetCANFeedConstantAsync(double FeedConstant)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => SetCANFeedConstant(FeedConstant)).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds three fractions, for position, speed and acceleration, each with a numerator of
        /// gear ratio times a fixed scale times a decimal factor and a divisor from GetCANDivisor.
        /// Time units are applied to the speed and acceleration fractions, each fraction is
        /// reduced, all are written, and CANFeedConstant is then refreshed from the device.
        /// </summary>
        public LogErrorCodes SetCANFeedConstant(double FeedConstant)
        {
            byte canPosUnit = (byte)Get(ComObjectType.CANPOSUNITS).GetValue<uint>(-1);

            byte canSpdUnit = (byte)Get(ComObjectType.CANSPEEDUNITS).GetValue<uint>(-1);
            byte canAccUnit = (byte)Get(ComObjectType.CANACCELUNITS).GetValue<uint>(-1);
            uint canAbtrieb = ComObjects[ComObjectType.CANABTRIEB].GetValue<uint>(-1);
            // The stored decimal counts are negated before they go to GetCANFactors; for example,
            // a stored 2 is passed as -2.
            sbyte canPosDecimals = (sbyte)(-ComObjects[ComObjectType.CANPOSDECIMALS].GetValue<int>(-1));
            sbyte canSpdDecimals = (sbyte)(-ComObjects[ComObjectType.CANSPEEDDECIMALS].GetValue<int>(-1));
            sbyte canAccDecimals = (sbyte)(-ComObjects[ComObjectType.CANACCELDECIMALS].GetValue<int>(-1));
            // The same integer gear ratio goes into every numerator and is also written as
            // CANANTRIEB, so the numerators and that object stay consistent.
            int gearRatio = (int)CurrentGearbox.GearReduction;
            int tmpFactor; int tmpDivisor;
            GetCANFactors(canPosDecimals, out tmpFactor, out tmpDivisor);
            // The position scale is 0x10000 (65536). Example: gearRatio 10 and tmpFactor 1 give
            // 655360. The products use int arithmetic, so large gear ratios combined with large
            // factors can go beyond the int range.
            int posfactornom = gearRatio * 0x10000 * tmpFactor;
            // The speed and acceleration divisors below are also built from canPosUnit, so all
            // three fractions share the same length base; only the time-unit switches make them
            // differ.
            uint posfactordiv = GetCANDivisor(canPosUnit, canAbtrieb, tmpDivisor, FeedConstant);
            Reduce(ref posfactornom, ref posfactordiv);

            GetCANFactors(canSpdDecimals, out tmpFactor, out tmpDivisor);
            // The speed scale is 0x1000 (4096). With gearRatio 10 and tmpFactor 1 the numerator is
            // 40960, before any time-unit adjustment.
            int spdfactornom = gearRatio * 0x1000 * tmpFactor;
            uint spdfactordiv = GetCANDivisor(canPosUnit, canAbtrieb, tmpDivisor, FeedConstant);
            switch (canSpdUnit)
            {
                // DIVRPM multiplies the numerator by 60; every other speed unit leaves the
                // fraction unchanged.
                case (byte)AppCanSpeedUnit.DIVRPM:
                    spdfactornom *= 60;
                    break;
            }
            Reduce(ref spdfactornom, ref spdfactordiv);

            GetCANFactors(canAccDecimals, out tmpFactor, out tmpDivisor);
            // The acceleration scale is 0x100 (256).
            int accfactornom = gearRatio * 0x100 * tmpFactor;
            uint accfactordiv = GetCANDivisor(canPosUnit, canAbtrieb, tmpDivisor, FeedConstant);
            switch (canAccUnit)
            {
                // DIVRPMS multiplies the numerator by 60, while DIVRPMMIN multiplies the divisor
                // by 60, so the two units move the factor in opposite directions.
                case (byte)AppCanAccUnit.DIVRPMS:
                    accfactornom *= 60;
                    break;
                case (byte)AppCanAccUnit.DIVRPMMIN:
                    accfactordiv *= 60;
                    break;
            }
            Reduce(ref accfactornom, ref accfactordiv);

            // Every write is attempted even after an earlier one fails; ExecuteAndMergeError folds
            // each result into returnval.
            LogErrorCodes returnval = WriteComObject(ComObjectType.CANANTRIEB, gearRatio);
            ExecuteAndMergeError(ref returnval, WriteComObject(ComObjectType.CANPOSFACTORNUMERATOR, posfactornom));
            ExecuteAndMergeError(ref returnval, WriteComObject(ComObjectType.CANPOSFACTORDIVISOR, posfactordiv));
            ExecuteAndMergeError(ref returnval, WriteComObject(ComObjectType.CANSPEEDFACTORNUMERATOR, spdfactornom));
            ExecuteAndMergeError(ref returnval, WriteComObject(ComObjectType.CANSPEEDFACTORDIVISOR, spdfactordiv));
            ExecuteAndMergeError(ref returnval, WriteComObject(ComObjectType.CANACCELFACTORNUMERATOR, accfactornom));
            ExecuteAndMergeError(ref returnval, WriteComObject(ComObjectType.CANACCELFACTORDIVISOR, accfactordiv));

            // Both start at 1 so they hold 1/1 if GetNumDivfromFeedConstant leaves them unchanged.
            int numfinal = 1;
            uint divfinal = 1;
            GetNumDivfromFeedConstant(FeedConstant, ref numfinal, ref divfinal);
            WriteComObject(ComObjectType.CANFEEDCONSTANTNUMERATOR, (uint)numfinal);
            WriteComObject(ComObjectType.CANFEEDCONSTANTDIVISOR, divfinal);
            ExecuteAndMergeError(ref returnval, WriteComObject(ComObjectType.CANFEEDCONSTANTNUMERATOR, (uint)numfinal));
            ExecuteAndMergeError(ref returnval, WriteComObject(ComObjectType.CANFEEDCONSTANTDIVISOR, divfinal));
            // The feed constant is read back from the com objects rather than taken from the
            // argument. A numerator below 1 counts as 1 and a zero divisor as 1; for example, num
            // 3 and div 2 give 1.5, and num 0 and div 0 give 1.0.
            uint num = this.GetComObjectValue<uint>(ComObjectType.CANFEEDCONSTANTNUMERATOR);
            uint div = this.GetComObjectValue<uint>(ComObjectType.CANFEEDCONSTANTDIVISOR);
            CANFeedConstant = Math.Max(1d, num) / (div == 0 ? 1d : div);
            return returnval;
        }

        public async Task<LogErrorCodes> SetProfibusFeedConstantAsync(double FeedConstant)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => SetProfibusFeedConstant(FeedConstant)).ConfigureAwait(false);
        }

        /// <summary>
        /// Same pattern as the CAN feed constant without the unit fractions: the value is split
        /// into numerator and divisor, written, and then read back into ProfibusFeedConstant.
        /// </summary>
        public LogErrorCodes SetProfibusFeedConstant(double FeedConstant)
        {
            int num = 1;
            uint div = 1;
            // num and div keep their starting value of 1 if the conversion does not assign them.
            GetNumDivfromFeedConstant(FeedConstant, ref num, ref div);

            LogErrorCodes returnval = LogErrorCodes.OK;
            WriteComObject(ComObjectType.PROFIBUSFEEDCONSTANTNUMERATOR, num);
            WriteComObject(ComObjectType.PROFIBUSFEEDCONSTANTDIVISOR, (int)div);
            ExecuteAndMergeError(ref returnval, WriteComObject(ComObjectType.PROFIBUSFEEDCONSTANTNUMERATOR, num));
            ExecuteAndMergeError(ref returnval, WriteComObject(ComObjectType.PROFIBUSFEEDCONSTANTDIVISOR, (int)div));
            // These are read as int, and the divisor was written as int, so a divisor above
            // int.MaxValue would change sign in the unchecked cast.
            int numprofi = this.GetComObjectValue<int>(ComObjectType.PROFIBUSFEEDCONSTANTNUMERATOR);
            int divprofi = this.GetComObjectValue<int>(ComObjectType.PROFIBUSFEEDCONSTANTDIVISOR);
            // The same guards as the CAN version apply: for example, numprofi 5 and divprofi 0
            // give 5.0.
            ProfibusFeedConstant = Math.Max(1d, numprofi) / (divprofi == 0 ? 1d : divprofi);
            return returnval;
        }

        /// <summary>
        /// Returns 1 when the root is item_C_Series with a Version child, the parsed FileVersion
        /// attribute when the root is iMDFile, and -1 otherwise. A missing or unparseable
        /// FileVersion also gives -1, but a missing file or malformed XML throws out of this
        /// method.
        /// </summary>
        private double IdentifyIMDVersion(string Filename)
        {
            double retVersion = -1;
            using (FileStream fs = File.OpenRead(Filename))
            {
                XDocument iMD = XDocument.Load(fs);

                // V1
                XElement VersionNode = iMD.XPathSelectElement("/item_C_Series/Version");
                if (VersionNode != null)
                {
                    return 1;
                }

                // V2
                VersionNode = iMD.XPathSelectElement("/iMDFile");
                if (VersionNode != null)
                {
                    try
                    {
                        // The invariant culture makes "2.0" parse with a decimal point on any
                        // system locale. A missing attribute causes a null dereference, which the
                        // catch turns into -1.
                        return double.Parse(VersionNode.Attribute("FileVersion").Value, CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return retVersion;
        }

        // IMD XML routines moved here to better resolve the namespace of the ComObjects
        private void ProcessIMDv1Data(IMDFile_V1 Data, bool ProductInfo = true, bool ControllerSettings = true, bool Positions = true)
        {
            PauseUpdating();

            try
            {
                // Reset controller to all factory default values before writing configuration
                if (ProductInfo)
                {
                    SendDeviceCommandToController(IlmuCmd.DeviceSetFactoryValuesAndReset);
                }

                // general data goes here
                if (!string.IsNullOrWhiteSpace(Data.iMD.Project.name))
                {
                    ProjectName = Data.iMD.Project.name;
                }
                else
                {
                    // A blank or whitespace-only name is replaced by a fixed default, and a blank
                    // comment becomes an empty string.
                    ProjectName = "FenriVo Project";
                }
                if (!string.IsNullOrWhiteSpace(Data.iMD.Project.comment))
                {
                    ProjectComment = Data.iMD.Project.comment;
                }
                else
                {
                    ProjectComment = "";
                }

                // Process application parameters
                if (ProductInfo)
                {
                    // V1 stores the feed constant as an integer, which is converted to a double
                    // here. Setting it before the position table matters, because each position is
                    // converted using TotalFeedConstant; without ProductInfo, the value already
                    // held is used.
                    this.TotalFeedConstant = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.FEEDCONSTANT, (int)Data.iMS.ApplicationParameters.TotalFeedConstant, 0, 1, 1);
                    // The product numbers are stored locally with false as the second argument,
                    // and then SetBasicComponentSetup is called with 0 for the last two component
                    // numbers.
                    Get(ComObjectType.PRODNOGEARBOX).SetValue(Data.iMS.ApplicationParameters.ProductNumber_Gearbox, false);
                    Get(ComObjectType.PRODNOLINEARUNIT).SetValue(Data.iMS.ApplicationParameters.ProductNumber_LinearUnit, false);
                    Get(ComObjectType.PRODNOMOTOR).SetValue(Data.iMS.ApplicationParameters.ProductNumber_Motor, false);
                    SetBasicComponentSetup(Data.iMS.ApplicationParameters.ProductNumber_Gearbox,
                                           Data.iMS.ApplicationParameters.ProductNumber_LinearUnit,
                                           Data.iMS.ApplicationParameters.ProductNumber_Motor,
                                           0, 0);
                }

                // Now all ComObjects
                if (ControllerSettings)
                {
                    // Every V1 value is parsed as an int. The per-entry try means a bad value or
                    // unknown ID skips only that entry, without logging.
                    foreach (IMDFile_V1.ComObjectInfo co in Data.iMS.ComObjects.Values)
                    {
                        try
                        {
                            // First write it to the internal buffer directly so it can be retrieved from within and the later comarrays are handled correct
                            Get((ComObjectType)co.ID).SetValueFromController(int.Parse(co.Value));

                            // Then write it
                            WriteComObject((ComObjectType)co.ID);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Now all position table values
                if (Positions)
                {
                    // PointerAccessLocker is held for the whole table, so other code using this
                    // lock does not see PositionData half-updated.
                    lock (PointerAccessLocker)
                    {
                        foreach (IMDFile_V1.ControllerPositionInfo pos in Data.iMS.Positions)
                        {
                            // Converts from the file's controller format using the current
                            // TotalFeedConstant and TorqueConstant.
                            PositionInfo posInfo = PositionInfo.CreateFromControllerPosition(pos.Index, pos, TotalFeedConstant, TorqueConstant);

                            PositionData[pos.Index] = posInfo;
                            // The local table entry is replaced before the write, so PositionData
                            // matches what is sent even if the write itself fails.
                            WritePositionData(posInfo.Index, posInfo, false);
                        }
                    }
                }

                // The non-short-circuit | evaluates both flags but gives the same result as ||:
                // CheckObjects runs if either product info or settings were applied.
                if (ProductInfo | ControllerSettings)
                {
                    CheckObjects();
                }

                ClearWarningsAndErrors();

                // Save all values to FLASH before reset
                SendDeviceCommandToController(IlmuCmd.SaveData);

                // The final reset is paired with the factory reset at the start; both happen only
                // when ProductInfo is set.
                if (ProductInfo)
                {
                    SendDeviceCommandToController(IlmuCmd.DeviceReset);
                }
            }
            catch (Exception)
            {
            }

            ResumeUpdating();
        }

        /// <summary>
        /// Same sequence as ProcessIMDv1Data, but with V2 data. Temp sensor and limit switch
        /// product numbers are included, com objects are filtered and parsed by their output type,
        /// com object arrays are written with their index, and positions are taken as they are.
        /// </summary>
        private void ProcessIMDv2Data(IMDFile_V2 Data, bool ProductInfo = true, bool ControllerSettings = true, bool Positions = true)
        {
            PauseUpdating();

            try
            {
                // Reset controller to all factory default values before writing configuration
                if (ProductInfo)
                {
                    SendDeviceCommandToController(IlmuCmd.DeviceSetFactoryValuesAndReset);
                }

                // general data goes here
                if (!string.IsNullOrWhiteSpace(Data.Project.name))
                {
                    ProjectName = Data.Project.name;
                }
                else
                {
                    ProjectName = "FenriVo Project";
                }
                if (!string.IsNullOrWhiteSpace(Data.Project.comment))
                {
                    ProjectComment = Data.Project.comment;
                }
                else
                {
                    ProjectComment = "";
                }

                // Process application parameters
                if (ProductInfo)
                {
                    // Unlike V1, neither TotalFeedConstant nor the three product number com
                    // objects are set here; only SetBasicComponentSetup receives the five numbers.
                    SetBasicComponentSetup(Data.Shared.ApplicationParameters.ProductNumber_Gearbox,
                                          Data.Shared.ApplicationParameters.ProductNumber_LinearUnit,
                                          Data.Shared.ApplicationParameters.ProductNumber_Motor,
                                          Data.Shared.ApplicationParameters.ProductNumber_TempSensor,
                                          Data.Shared.ApplicationParameters.ProductNumber_LimitSwitch);
                }

                // Now all ComObjects
                // Do not set some com objects, like error counters or supply monitoring
                if (ControllerSettings)
                {
                    ComObject comobj = null;
                    foreach (ComObjectInfo coInfo in Data.iMS.ComObjects)
                    {
                        comobj = Get((ComObjectType)coInfo.ID);
                        // Entries whose ID does not resolve to a com object are skipped silently.
                        if (comobj != null)
                        {
                            // Because we? have objects with same name, we need to treat them separately.
                            if (comobj.ID == ComObjectType.PROFINETDEVICENAME)
                            {
                                // The Profinet device name is written through its pointer and data
                                // objects instead of its own ID.
                                WriteProfinetDevicename(ComObjectType.PROFINETNAMEPOINTER, ComObjectType.PROFINETNAMEDATA, coInfo.Value);
                            }
                            else
                            {
                                // Array objects, objects flagged NOTSAVEDTOIMS, and objects with
                                // Index 0 are not written from this list.
                                if (!comobj.HasFlag(ComStatusFlags.ISARRAY) &&
                                    !comobj.HasFlag(ComStatusFlags.NOTSAVEDTOIMS) &&
                                    (comobj.Index != 0))
                                {
                                    // Only the ILMUNAME1 entry is acted on, by passing its value
                                    // to WriteILMUIdentification; ILMUNAME2 and ILMUNAME3 entries
                                    // in the range are ignored.
                                    if ((coInfo.ID >= (ushort)ComObjectType.ILMUNAME1) &&
                                        (coInfo.ID <= (ushort)ComObjectType.ILMUNAME3))
                                    {
                                        if (coInfo.ID == (ushort)ComObjectType.ILMUNAME1)
                                        {
                                            WriteILMUIdentification(coInfo.Value);
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // This is really ugly, but to be able to write strings with leading zeroes, we have to check for the outVarType instead of final var type
                                            ComObject obj = Get((ComObjectType)coInfo.ID);
                                            // int.Parse and uint.Parse use the current culture,
                                            // while double.Parse uses the invariant one. A parse
                                            // or write failure is logged with the object name and
                                            // value, and the loop goes on to the next entry.
                                            if (obj.OutVariableType == typeof(int))
                                            {
                                                WriteComObject((ComObjectType)coInfo.ID, int.Parse(coInfo.Value));
                                            }
                                            else if (obj.OutVariableType == typeof(uint))
                                            {
                                                WriteComObject((ComObjectType)coInfo.ID, uint.Parse(coInfo.Value));
                                            }
                                            else if (obj.OutVariableType == typeof(double))
                                            {
                                                WriteComObject((ComObjectType)coInfo.ID, double.Parse(coInfo.Value, CultureInfo.InvariantCulture));
                                            }
                                            else
                                            {
                                                WriteComObject((ComObjectType)coInfo.ID, coInfo.Value);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            LogEvent("Exception while reading file on ComObject: " + coInfo.Name + " with value: " + coInfo.Value, 9, LogType.ERROR, ex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Array entries are not filtered by flags; each value is written together with
                    // its IndexID and Index. If Get returns null, the resulting exception is
                    // caught and logged like a parse error.
                    foreach (ComObjectArrayInfo coaInfo in Data.iMS.ComObjectArrays)
                    {
                        try
                        {
                            // This is really ugly, but to be able to write strings with leading zeroes, we have to check for the outVarType instead of final var type
                            ComObject obj = Get((ComObjectType)coaInfo.ID);
                            if (obj.OutVariableType == typeof(int))
                            {
                                WriteComObject((ComObjectType)coaInfo.IndexID, coaInfo.Index, (ComObjectType)coaInfo.ID, int.Parse(coaInfo.Value));
                            }
                            else if (obj.OutVariableType == typeof(uint))
                            {
                                WriteComObject((ComObjectType)coaInfo.IndexID, coaInfo.Index, (ComObjectType)coaInfo.ID, uint.Parse(coaInfo.Value));
                            }
                            else if (obj.OutVariableType == typeof(double))
                            {
                                WriteComObject((ComObjectType)coaInfo.IndexID, coaInfo.Index, (ComObjectType)coaInfo.ID, double.Parse(coaInfo.Value, CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                WriteComObject((ComObjectType)coaInfo.IndexID, coaInfo.Index, (ComObjectType)coaInfo.ID, coaInfo.Value);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogEvent("Exception while reading file on ComObject: " + coaInfo.Name + " with value: " + coaInfo.Value, 9, LogType.ERROR, ex);
                        }
                    }
                }

                // Now all position table values
                if (Positions)
                {
                    lock (PointerAccessLocker)
                    {
                        // V2 positions are already PositionInfo objects, so they are stored and
                        // written without any feed-constant conversion.
                        foreach (PositionInfo pos in Data.Shared.Positions)
                        {
                            PositionData[pos.Index] = pos;
                            WritePositionData(pos.Index, pos, false);
                        }
                    }
                }

                // The closing steps match V1: object check, clearing warnings, saving to flash,
                // and a reset only when product info was applied.
                if (ProductInfo | ControllerSettings)
                {
                    CheckObjects();
                }

                ClearWarningsAndErrors();

                // Save all values to FLASH before reset
                SendDeviceCommandToController(IlmuCmd.SaveData);

                if (ProductInfo)
                {
                    SendDeviceCommandToController(IlmuCmd.DeviceReset);
                }
            }
            catch (Exception)
            {
            }
            ResumeUpdating();
        }

        private void DHCPServer_OnOffer(DHCPMessage RcvdDHCPMessage, string MacID)
        {
        }

        private void DHCPServer_OnRequest(DHCPMessage RcvdDHCPMessage, string MacID)
        {
        }

        private void DHCPServer_OnDiscover(DHCPMessage RcvdDHCPMessage, string MacID)
        {
        }

        /// <summary>
        /// The null-conditional invoke means messages are dropped when nobody subscribes to
        /// LogMessage.
        /// </summary>
        private void DHCPServer_OnLogMessage(object sender, LogMessageEventArgs e)
        {
            //Forward Log Messages from Controller DHCP module
            LogMessage?.Invoke(this, e);
        }

        // Connection handling and auto detection
        private void DetectILMUDevices_UDP(List<string> IP, List<int> Port, Dictionary<string, ConnectionInfo> ret)
        {
            try
            {
                RespondingUDPEndpoints.Clear();
                // Binds local UDP port 60666. If the port cannot be bound, the constructor throws
                // and the outer catch ends detection with nothing added.
                PortChecker = new UdpClient(60666);
                UDPServerRunning = true;

                // The listener is started before any probe is sent. Clearing UDPServerRunning and
                // closing PortChecker after the wait is what ends it.
                Task ServerTask = TaskConverter.ToTask(new Action(PortChecker_OnDataReceived));

                byte[] buf = Encoding.ASCII.GetBytes("BOOT?");

                foreach (string sIP in IP)
                {
                    int pos = sIP.LastIndexOf('.');
                    if (pos >= 5)
                    {
                        string IPStr = sIP.Substring(0, pos + 1);

                        // The probe count is 254 times the number of ports for each address; for
                        // example, two addresses and two ports give 1016 datagrams. Send errors on
                        // single datagrams are ignored.
                        for (int iLast = 1; iLast < 255; iLast++)
                        {
                            foreach (int Prt in Port)
                            {
                                try
                                {
                                    string ipSend = IPStr + iLast.ToString();
                                    PortChecker.Send(buf, buf.Length, ipSend, Prt);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }

                // Only replies that arrive within this one-second window are considered.
                System.Threading.Thread.Sleep(1000);

                UDPServerRunning = false;
                PortChecker.Close();
                // Waits at most 100 ms for the listener task and then goes on whether or not it
                // has ended.
                ServerTask.Wait(100);

                foreach (var connectionURl in RespondingUDPEndpoints)
                {
                    try
                    {
                        Connection.SetUDPIPAddress(connectionURl.IP, connectionURl.Port);
                        // Candidates share the single Connection, so each one is connected,
                        // identified and disconnected in the finally block before the next is
                        // tried.
                        ComDeviceType coninfo = Connection.Connect(ComDeviceType.UDP);
                        if (coninfo != ComDeviceType.UDP)
                        {
                            continue;
                        }

                        // YES URL, got him - now get his name and serial number and so on
                        var con = new ConnectionInfo()
                        {
                            URL = connectionURl.ToString()
                        };
                        GetConnectionInfo(ref con);

                        // The prefix keeps UDP entries apart from serial and USB entries that
                        // share a serial number.
                        ret["UDP" + con.Serial] = con;
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        Connection.Disconnect();
                    }
                }
            }
            catch {  }
        }

        /// <summary>
        /// Tries every system port whose name starts with "COM" as RS232. A port that does not
        /// connect or throws is skipped, and the connection is released in finally either way.
        /// </summary>
        private void DetectILMUDevices_Serial(Dictionary<string, ConnectionInfo> ret)
        {
            foreach (string serialport in SerialPort.GetPortNames())
            {
                if (serialport.StartsWith("COM"))
                {
                    try
                    {
                        Connection.SetComPort(serialport);
                        ComDeviceType coninfo = Connection.Connect(ComDeviceType.RS232);
                        if (coninfo != ComDeviceType.RS232)
                        {
                            continue;
                        }

                        // YES URL, got him - now get his name and serial number and so on
                        var con = new ConnectionInfo()
                        {
                            URL = "serial://" + serialport
                        };
                        GetConnectionInfo(ref con);

                        // The same device found again under the same serial replaces the earlier
                        // entry.
                        ret["SER" + con.Serial] = con;
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        Connection.Disconnect();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the serial scan, the first index that fails to connect ends the scan with break,
        /// so later indices are not tried. The finally block still disconnects on that exit.
        /// </summary>
        private void DetectILMUDevices_USB(Dictionary<string, ConnectionInfo> ret)
        {
            int cnt = Connection.USBConnection.EnumerateAllConnectableDevices();

            for (int iUSBIndex = 0; iUSBIndex < cnt; iUSBIndex++)
            {
                try
                {
                    Connection.SetUSBIndex(iUSBIndex);
                    ComDeviceType coninfo = Connection.Connect(ComDeviceType.USB);
                    if (coninfo != ComDeviceType.USB)
                    {
                        break;
                    }

                    // YES URL, got him - now get his name and serial number and so on
                    var con = new ConnectionInfo()
                    {
                        URL = "usb://" + iUSBIndex.ToString()
                    };
                    GetConnectionInfo(ref con);

                    ret["USB" + con.Serial] = con;
                }
                catch (Exception)
                {
                }
                finally
                {
                    Connection.Disconnect();
                }
            }
        }

        // Detects ILMU devices by probing defined connections for an ILMU in boot mode
        private ConnectionInfo FindILMUDevice_UDP(List<string> IP, List<int> Port, UInt32 Serial)
        {
            try
            {
                RespondingUDPEndpoints.Clear();
                PortChecker = new UdpClient(60666);
                UDPServerRunning = true;

                Task ServerTask = TaskConverter.ToTask(new Action(PortChecker_OnDataReceived));

                byte[] buf = Encoding.ASCII.GetBytes("BOOT?");

                foreach (string sIP in IP)
                {
                    int pos = sIP.LastIndexOf('.');
                    if (pos >= 5)
                    {
                        string IPStr = sIP.Substring(0, pos + 1);

                        for (int iLast = 1; iLast < 255; iLast++)
                        {
                            try
                            {
                                foreach (int Prt in Port)
                                {
                                    try
                                    {
                                        string ipSend = IPStr + iLast.ToString();
                                        PortChecker.Send(buf, buf.Length, ipSend, Prt);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                System.Threading.Thread.Sleep(1000);

                UDPServerRunning = false;
                PortChecker.Close();
                ServerTask.Wait(100);

                //Now check if any respondig client has our requested serial number
                foreach (var connectionURl in RespondingUDPEndpoints)
                {
                    try
                    {
                        Connection.SetUDPIPAddress(connectionURl.IP, connectionURl.Port);
                        if (Connection.Connect(ComDeviceType.UDP) != ComDeviceType.UDP)
                        {
                            continue;
                        }

                        // YES URL, got him - now get his name and serial number and so on
                        var con = new ConnectionInfo() { URL = connectionURl.ToString() };
                        GetConnectionInfo(ref con);

                        // The match is a string comparison of decimal text, so the serial read
                        // from the device must format exactly like Serial.ToString().
                        if (con.Serial != Serial.ToString())
                        {
                            continue;
                        }
                        // The finally block still runs on this return, so the connection is
                        // already closed when the caller gets con and must be opened again.
                        return con;
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        Connection.Disconnect();
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the first COM port whose device serial matches, already disconnected by finally,
        /// or null after every port has been tried.
        /// </summary>
        private ConnectionInfo FindILMUDevice_Serial(UInt32 Serial)
        {
            foreach (string serialport in SerialPort.GetPortNames())
            {
                if (serialport.StartsWith("COM"))
                {
                    try
                    {
                        Connection.SetComPort(serialport);
                        ComDeviceType coninfo = Connection.Connect(ComDeviceType.RS232);
                        if (coninfo != ComDeviceType.RS232)
                        {
                            continue;
                        }

                        // YES URL, got him - now get his name and serial number and so on
                        var con = new ConnectionInfo() { URL = "serial://" + serialport };
                        GetConnectionInfo(ref con);

                        if (con.Serial != Serial.ToString())
                        {
                            continue;
                        }
                        return con;
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        Connection.Disconnect();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Probes a fixed range of indices 0 to 49 instead of an enumerated count, and stops at the
        /// first index that fails to connect.
        /// </summary>
        private ConnectionInfo FindILMUDevice_USB(UInt32 Serial)
        {
            for (int iUSBIndex = 0; iUSBIndex < 50; iUSBIndex++)
            {
                try
                {
                    Connection.SetUSBIndex(iUSBIndex);
                    ComDeviceType coninfo = Connection.Connect(ComDeviceType.USB);
                    if (coninfo != ComDeviceType.USB)
                    {
                        break;
                    }

                    // YES URL, got him - now get his name and serial number and so on
                    var con = new ConnectionInfo() { URL = "usb://" + iUSBIndex.ToString() };
                    GetConnectionInfo(ref con);

                    if (con.Serial != Serial.ToString())
                    {
                        continue;
                    }
                    return con;
                }
                catch (Exception)
                {
                }
                finally
                {
                    Connection.Disconnect();
                }
            }
            return null;
        }

        // Connection handling and auto detection
        private int GetConnectionSerial()
        {
            // The status is set to CONNECTED before the flag changes and the read, and is reset to
            // OFFLINE only after the value has been fetched.
            ComStatus = ComStatus.CONNECTED;

            // Update ComObjects of interest
            ClearFlag(ComObjectType.SERIALNUMBER, ComStatusFlags.VALID);

            UInt32 serNumber;

            // Now fill it with content - serial number and what else?!?
            SetFlag(ComObjectType.SERIALNUMBER, ComStatusFlags.MINMAXVALID);
            // The VALID flag is cleared and MINMAXVALID is set before this read.
            serNumber = GetComObjectValue<UInt32>(ComObjectType.SERIALNUMBER);

            // BOY, what a nasty timing problem ... Secure threads entering and leaving CLOSED/OFFLINE + Connect... hard, really hard!
            ComStatus = ComStatus.OFFLINE;
            return (int)serNumber;
        }

        /// <summary>
        /// Fills ret with name, model, series, serial, axis type, module types, component names and
        /// a timestamp. The values come from identification com objects read while the status is
        /// CONNECTED, and the status is set back to OFFLINE at the end.
        /// </summary>
        private void GetConnectionInfo(ref ConnectionInfo ret)
        {
            // Every identification object has its VALID flag cleared and its MINMAXVALID flag set
            // before ReadILMUIdentification and the reads below.
            ComStatus = ComStatus.CONNECTED;

            // Update ComObjects of interest
            ClearFlag(ComObjectType.ILMUNAME1, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.ILMUNAME2, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.ILMUNAME3, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.SERIALNUMBER, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.AXISTYPE, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.FSMTYP, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.TYPTECHMODUL1, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.TYPTECHMODUL2, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.PRODNOGEARBOX, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.PRODNOLIMITSWITCH, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.PRODNOLINEARUNIT, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.PRODNOMOTOR, ComStatusFlags.VALID);

            SetFlag(ComObjectType.ILMUNAME1, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.ILMUNAME2, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.ILMUNAME3, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.SERIALNUMBER, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.AXISTYPE, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.FSMTYP, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.TYPTECHMODUL1, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.TYPTECHMODUL2, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.PRODNOGEARBOX, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.PRODNOLIMITSWITCH, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.PRODNOLINEARUNIT, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.PRODNOMOTOR, ComStatusFlags.MINMAXVALID);

            ReadILMUIdentification();

            // Now fill it with content - serial number and what else?!?
            UInt32 serNumber = GetComObjectValue<UInt32>(ComObjectType.SERIALNUMBER);
            int axisType = GetComObjectValue<int>(ComObjectType.AXISTYPE);
            int fsmType = GetComObjectValue<int>(ComObjectType.FSMTYP);
            UInt32 techModuleType = GetComObjectValue<UInt32>(ComObjectType.TYPTECHMODUL1);
            UInt32 techModule2Type = GetComObjectValue<UInt32>(ComObjectType.TYPTECHMODUL2);
            int gearboxType = GetComObjectValue<int>(ComObjectType.PRODNOGEARBOX);
            // Each product number is looked up in its product data. A lookup that yields null
            // leads to an empty name further down.
            GearboxUnitData gearboxUnit = GetGearboxUnitData(gearboxType);
            int limitSwitchType = GetComObjectValue<int>(ComObjectType.PRODNOLIMITSWITCH);
            LimitSwitchData limitSwitch = GetLimitSwitchData(limitSwitchType);
            int linearUnitType = GetComObjectValue<int>(ComObjectType.PRODNOLINEARUNIT);
            LinearUnitData linearUnit = GetLinearUnitData(linearUnitType);
            int motorType = GetComObjectValue<int>(ComObjectType.PRODNOMOTOR);
            MotorData motor = GetMotorData(motorType);

            // A controller type not in the product list gets a new entry named "Unknown", so
            // CurrentController is never null when ret is filled.
            CurrentController = itemProducts.ControllerList.Find(x => x.ArsType == ControllerType);
            if (CurrentController != null)
            {
                this.CurrentController.SoftwareVersion = ControllerSoftwareVersion;
                this.CurrentController.HWConfig = ControllerHardware;
            }
            else
            {
                this.CurrentController = new ControllerData()
                {
                    Name = "Unknown",
                    ArsType = ControllerType,
                    HWConfig = ControllerHardware,
                    SoftwareVersion = ControllerSoftwareVersion
                };
            }
            ret.FSMType = ((FsmType)fsmType).ToString();
            // The two module types are joined with a single space, and each is formatted as its
            // enum name.
            ret.TechModuleType = ((TechModuleType)techModuleType).ToString() + " " + ((TechModuleType)techModule2Type).ToString();

            ret.Name = Name;
            ret.Model = CurrentController.ArsType;
            ret.ControllerName = CurrentController.ShortName;
            ret.Series = CurrentController.Series;
            ret.Serial = serNumber.ToString();
            ret.AxisType = (AxisType)axisType;
            // The time is UTC, not local, formatted as two-digit day.month, four-digit year and
            // 24-hour time.
            ret.LastConnection = DateTime.UtcNow.ToString("dd.MM.yyyy HH:mm:ss");

            ret.MotorName = motor != null ? motor.Name : "";
            ret.LinearUnitName = linearUnit != null ? linearUnit.Name : "";
            ret.LimitSwitchName = limitSwitch != null ? limitSwitch.Name : "";
            ret.GearboxName = gearboxUnit != null ? gearboxUnit.Name : "";

            // Each identified device is logged at INFORMATION level with its URL, name, model and
            // serial.
            LogEvent("Detected: " + ret.URL + " -> " + ret.Name + "  |  " + ret.Model + "  |  " + ret.Serial, 0, LogType.INFORMATION);

            // BOY, what a nasty timing problem ... Secure threads entering and leaving CLOSED/OFFLINE + Connect... hard, really hard!
            ComStatus = ComStatus.OFFLINE;
        }
    };
}
