/*
 * Drives a motion controller through its com objects. It stops the current movement according to
 * MovementMode, sends encoder and referencing commands, sets a new zero point, drives or simulates
 * digital and analog I/O, reads, edits and decodes ProfiBus telegram layouts, and writes new
 * gearbox, linear unit and motor setups. Most operations are read-modify-write steps or sequences
 * of WriteComObject calls whose error codes are folded together with ExecuteAndMergeError. A
 * telegram layout is read by first selecting a telegram pointer and then querying per-slot
 * registers, so those sequences run under PointerAccessLocker and their results are kept in
 * CachedTelegramStructure, which ReadTelegramData reuses through ConvertToTelegramStructure when
 * decoding. Each public synchronous method has an async twin that runs it through TaskConverter.
 */
using item.Logger;
using item.Shared;
using itemProductsList;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace item.ControllerCore
{
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        /// <inheritdoc />
        public LogErrorCodes SendMovementStopToController()
        {
            // The status word is read once before the switch; only the reversing and referencing
            // branches test its bits, and the other branches write their stop values regardless of
            // it.
            uint status = ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>(-1);
            switch (MovementMode)
            {
                case MovementMode.CalibrateMotor:
                    WriteComObject(ComObjectType.IDENTCONTROL, 0);
                    break;

                case MovementMode.CalibrateExtents:
                    // Extents calibration is stopped through MessfahrtStop with STOPPED rather
                    // than through a direct com object write.
                    MessfahrtStop(MovementStatus.STOPPED);
                    break;

                case MovementMode.StartReversingProcess:
                    // Reversal is only stopped through REGLERFREIGABE when bit 15 of the status
                    // word is set; otherwise nothing is written for this mode, yet the state below
                    // is still reset to stopped.
                    if ((status & (1 << 15)) != 0)
                    {
                        WriteComObject(ComObjectType.REGLERFREIGABE, 36u);
                    }
                    break;

                case MovementMode.StartReferencingProcess:
                case MovementMode.NoDriveReferencing:
                    // Both referencing modes share this branch; if bit 11 is clear, no write is
                    // made at all.
                    if ((status & (1 << 11)) != 0)
                    {//Referenzfahrt ON
                        WriteComObject(ComObjectType.REGLERFREIGABE, 38u);
                        // The zero pulse distance is read right after the stop write; its returned
                        // value is not used by this method.
                        ReadComObjectFromController_Internal(ComObjectType.NULLIMPULSDISTANCE);
                    }
                    break;

                // These modes and the default case make the same REGLERFREIGABE write, so a mode
                // without its own case is stopped the same way.
                case MovementMode.NotDocumented:
                case MovementMode.MoveToPosition:
                case MovementMode.MoveToWaypoint:
                case MovementMode.JogForward:
                case MovementMode.JogBackwards:
                    WriteComObject(ComObjectType.REGLERFREIGABE, 37u);
                    break;

                case MovementMode.CalibrateMotorVoltage:
                case MovementMode.CalibrateAngleEncoder:
                    // Both calibration modes are stopped through AUTOPARAM rather than
                    // REGLERFREIGABE.
                    WriteComObject(ComObjectType.AUTOPARAM, 0);
                    break;

                case MovementMode.MoveBackwards:
                case MovementMode.MoveForward:
                case MovementMode.MoveTorqueBackwards:
                case MovementMode.MoveTorqueForward:
                case MovementMode.MoveRPMBackwards:
                case MovementMode.MoveRPMForward:
                    // Both setpoints are cleared whichever of speed or torque mode was active, and
                    // only then are the two selection matrices rewritten, in this order.
                    WriteComObject(ComObjectType.DREHMOMENTSOLLWERT, 0);
                    WriteComObject(ComObjectType.DREHZAHLSOLLWERT, 0);
                    WriteComObject(ComObjectType.SPEEDSELECTIONMATRIX, 1);
                    WriteComObject(ComObjectType.TORQUESELECTIONMATRIX, 16);
                    break;

                default:
                    WriteComObject(ComObjectType.REGLERFREIGABE, 37u);
                    break;
            }
            // The local state is reset after every branch, including those that write nothing, and
            // OK is returned without checking any write result.
            MovementStatus = MovementStatus.STOPPED;
            MovementActive = false;
            return LogErrorCodes.OK;
        }

        /// <inheritdoc />
        public async Task<LogErrorCodes> SendEncoderCommandAsync(EncoderCommand cmd) => await TaskConverter.ToTaskAsync(() => SendEncoderCommand(cmd)).ConfigureAwait(false);

        /// <inheritdoc />
        public LogErrorCodes SendEncoderCommand(EncoderCommand cmd)
        {
            // Encoder commands are only sent for motors with an absolute encoder; for other motors
            // nothing is written and NoEncoderCommandIgnored is returned, which SetZeroPoint
            // merges into its own result.
            if (CurrentMotor.HasAbsoluteEncoder)
            {
                LogEvent($"Send Encoder Command: {cmd.ToString()}", LogErrorCodes.EncoderKommandoEmpfangen, LogType.Controller);
                // Blocks the calling thread for 250 ms after logging and before the write; callers
                // that must not block use the async twin.
                Thread.Sleep(250);
                // The returned code is that of the encoder write, with the command's enum value
                // sent as an int.
                return WriteComObject(ComObjectType.ENCODER_SENDCOMMAND, (int)cmd);
            }
            else
                return LogErrorCodes.NoEncoderCommandIgnored;
        }

        /// <inheritdoc />
        public async Task<LogErrorCodes> SetZeroPointAsync(double ZeroPointOffset, ReferenceMethod NewRefMethod, bool CorrectWaypoints = false, bool ForceMode = true) => await TaskConverter.ToTaskAsync(() => SetZeroPoint(ZeroPointOffset, NewRefMethod, CorrectWaypoints, ForceMode)).ConfigureAwait(false);

        /// <inheritdoc />
        public LogErrorCodes SetZeroPoint(double ZeroPointOffset, ReferenceMethod NewRefMethod, bool CorrectWaypoints = false, bool ForceMode = true)
        {
            // Rewrites the software end switch limits and the reference offset around a new zero
            // point, then runs a referencing cycle, waits for it, and has the encoder and the
            // device store the result.
            LogErrorCodes result;
            double ElectricStrokeLength = GetComObjectValue<double>(ComObjectType.USABLEDISTANCE);//Maximaler Hub
            // The stroke length and the security distance are both obtained before any write, so
            // all three values below derive from the same inputs.
            double security = CalculateAndSetSecurityDistance(); //Get Security Distance

            // The new reference method is written first and its code starts result; every later
            // step is merged into it.
            result = WriteComObject(ComObjectType.REFERENZMETHODE, (int)NewRefMethod);

            //Set Reference Values
            double swEndSwitchMaxPosH;
            double swEndSwitchMinPosH;
            double offRefPosH;
            // Both branches give the same end switch limits; only the reference offset differs.
            // Example with stroke 500, offset 20, tolerance T and security S: max = 480 + T and
            // min = -20 - T, while the offset is -480 - S for the listed methods and 20 + S
            // otherwise.
            if (NewRefMethod == ReferenceMethod.EndSwitchPos
                || NewRefMethod == ReferenceMethod.EndSwitchZeroPulsePos
                || NewRefMethod == ReferenceMethod.LimitStopPos
                || NewRefMethod == ReferenceMethod.LimitStopZeroPulsePos
                || NewRefMethod == ReferenceMethod.RefSwitchPos
                || NewRefMethod == ReferenceMethod.RefSwitchZeroPulsePos)
            {
                swEndSwitchMaxPosH = ElectricStrokeLength - ZeroPointOffset + TOLERANCEDISTANCE;
                swEndSwitchMinPosH = -ZeroPointOffset - TOLERANCEDISTANCE;
                offRefPosH = -ElectricStrokeLength + ZeroPointOffset - security;
            }
            else
            {
                swEndSwitchMaxPosH = ElectricStrokeLength - ZeroPointOffset + TOLERANCEDISTANCE;
                swEndSwitchMinPosH = -ZeroPointOffset - TOLERANCEDISTANCE;
                offRefPosH = ZeroPointOffset + security;
            }
            if (CorrectWaypoints)
            {
                // OFFSETREFPOSH must be read before the new offset is written below, because old
                // minus new is what every stored position is shifted by; for example an old value
                // of -480 - S and a new value of 20 + S give a shift of -500 - 2S.
                double offRefPosH_Orig = GetComObjectValue<double>(ComObjectType.OFFSETREFPOSH);//Direct read after that is required!
                OffsetAllPositions(offRefPosH_Orig - offRefPosH);
            }

            // Each WriteComObject here is an argument, so it always runs before
            // ExecuteAndMergeError sees its code; a failed earlier step does not stop the later
            // writes, the referencing or the save.
            ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, swEndSwitchMaxPosH));
            ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH, swEndSwitchMinPosH));
            ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.OFFSETREFPOSH, offRefPosH));
            ExecuteAndMergeError(ref result, StartReferencing(ReferenceDirection.CURRENTLY_SET, ForceMode));
            // Referencing starts with the method written above, since CURRENTLY_SET leaves it
            // untouched. The wait gets 120000 as its limit, and only after it are the encoder
            // offset and the device data saved.
            ExecuteAndMergeError(ref result, WaitForReferencingOnAndThenOff(120000));
            ExecuteAndMergeError(ref result, SendEncoderCommand(EncoderCommand.SET_POSITION_OFFSET_AND_SAVE_PARAMETERS));
            ExecuteAndMergeError(ref result, SendDeviceCommandToController(IlmuCmd.SaveData));
            return result;
        }

        /// <inheritdoc />
        public async Task<LogErrorCodes> StartReferencingAsync(ReferenceDirection _ReferenceDirection = ReferenceDirection.CURRENTLY_SET, bool ForceMode = true) => await TaskConverter.ToTaskAsync(() => StartReferencing(_ReferenceDirection, ForceMode)).ConfigureAwait(false);

        /// <inheritdoc />
        public LogErrorCodes StartReferencing(ReferenceDirection _ReferenceDirection = ReferenceDirection.CURRENTLY_SET, bool ForceMode = true)
        {
            // result stays OK when the direction is CURRENTLY_SET, because that value has no case
            // and the configured reference method is kept.
            LogErrorCodes result = LogErrorCodes.OK;
            {//Set Motor Direction
                switch (_ReferenceDirection)
                {
                    case ReferenceDirection.POSITIVE:
                        // When PRODNOLIMITSWITCH reads nonzero, the positive code is written;
                        // otherwise its negated value is. The same direction therefore maps to
                        // opposite signs depending on that flag, and NEGATIVE below follows the
                        // same rule.
                        if (Get(ComObjectType.PRODNOLIMITSWITCH).GetValue<int>(-1) != 0)
                            result = WriteComObject(ComObjectType.REFERENZMETHODE, 18); //Treat as Specified
                        else
                            result = WriteComObject(ComObjectType.REFERENZMETHODE, -18);//Invert Direction
                        break;
                    case ReferenceDirection.NEGATIVE:
                        if (Get(ComObjectType.PRODNOLIMITSWITCH).GetValue<int>(-1) != 0)
                            result = WriteComObject(ComObjectType.REFERENZMETHODE, 17); //Treat as Specified
                        else
                            result = WriteComObject(ComObjectType.REFERENZMETHODE, -17);//Invert Direction
                        break;
                    case ReferenceDirection.NO_MOVEMENT:
                        // NO_MOVEMENT writes a fixed method code without checking
                        // PRODNOLIMITSWITCH.
                        result = WriteComObject(ComObjectType.REFERENZMETHODE, 34);
                        break;
                }
            }

            // The config word and the start call run even if the direction write failed; their
            // codes are merged into the returned result.
            ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.SETCONFIGWORD, 512));
            ExecuteAndMergeError(ref result, Movement_ReferenzfahrtStart(ForceMode));
            return result;
        }

        /// <inheritdoc />
        public async Task<LogErrorCodes> SetDigitalOutputAsync(DigitalOut Which, bool Value) => await TaskConverter.ToTaskAsync(() => SetDigitalOutput(Which, Value)).ConfigureAwait(false);

        /// <inheritdoc />
        public LogErrorCodes SetDigitalOutput(DigitalOut Which, bool Value)
        {
            LogErrorCodes ret = LogErrorCodes.OK;

            // The outputs are spread over five registers of four bytes each. Each branch picks a
            // register and subtracts the first output index it holds, so that one byte per output
            // is addressed. Outputs past OUT19 match no branch, and OK is returned without a
            // write.
            if (Which <= DigitalOut.OUT3)
            {
                // The register is read fresh from the controller so that the other three bytes are
                // written back unchanged.
                int DOutReg0 = (int)this.GetComObjectValue<uint>(ComObjectType.DIGITALOUTFUNCTIONS);
                // Clearing the output's whole byte before adding makes the += act like an OR and
                // turns the output off when Value is false. Example for an output value of 1: the
                // mask ~(0xFF << 8) clears bits 8 to 15, and when switching on, 12 << 8 = 3072 is
                // added.
                DOutReg0 &= ~(0xFF << ((int)Which * 8));
                if (Value) DOutReg0 += (12 << ((int)Which * 8));         //OUTx = ON
                ret = WriteComObject(ComObjectType.DIGITALOUTFUNCTIONS, (uint)DOutReg0);
            }
            else if (Which <= DigitalOut.OUT7)
            {
                int DOutReg1 = (int)this.GetComObjectValue<uint>(ComObjectType.DIGITALOUTFUNCTIONS2);
                // Same byte arithmetic after subtracting 4, so an output whose value is 5 lands in
                // byte 1 of the second register.
                DOutReg1 &= ~(0xFF << (((int)Which - 4) * 8));
                if (Value) DOutReg1 += (12 << (((int)Which - 4) * 8));         //OUTx = ON
                ret = WriteComObject(ComObjectType.DIGITALOUTFUNCTIONS2, (uint)DOutReg1);
            }
            else if (Which <= DigitalOut.OUT11)
            {
                int DOutReg2 = (int)this.GetComObjectValue<uint>(ComObjectType.DIGITALOUTFUNCTIONS3);
                // Same arithmetic on the third register, offset by 8.
                DOutReg2 &= ~(0xFF << (((int)Which - 8) * 8));
                if (Value) DOutReg2 += (12 << (((int)Which - 8) * 8));         //OUTx = ON
                ret = WriteComObject(ComObjectType.DIGITALOUTFUNCTIONS3, (uint)DOutReg2);
            }
            else if (Which <= DigitalOut.OUT15)
            {
                int DOutReg3 = (int)this.GetComObjectValue<uint>(ComObjectType.DIGITALOUTFUNCTIONS4);
                // Same arithmetic on the fourth register, offset by 12.
                DOutReg3 &= ~(0xFF << (((int)Which - 12) * 8));
                if (Value) DOutReg3 += (12 << (((int)Which - 12) * 8));         //OUTx = ON
                ret = WriteComObject(ComObjectType.DIGITALOUTFUNCTIONS4, (uint)DOutReg3);
            }
            else if (Which <= DigitalOut.OUT19)
            {
                int DOutReg4 = (int)this.GetComObjectValue<uint>(ComObjectType.DIGITALOUTFUNCTIONS5);
                // Same arithmetic on the fifth register, offset by 16.
                DOutReg4 &= ~(0xFF << (((int)Which - 16) * 8));
                if (Value) DOutReg4 += (12 << (((int)Which - 16) * 8));         //OUTx = ON
                ret = WriteComObject(ComObjectType.DIGITALOUTFUNCTIONS5, (uint)DOutReg4);
            }
            return ret;
        }

        /// <inheritdoc />
        public async Task<LogErrorCodes> SetAnalogOutputAsync(AnalogOut Which, double Voltage) => await TaskConverter.ToTaskAsync(() => SetAnalogOutput(Which, Voltage)).ConfigureAwait(false);

        /// <inheritdoc />
        public LogErrorCodes SetAnalogOutput(AnalogOut Which, double Voltage)
        {
            LogErrorCodes ret = LogErrorCodes.OK;
            // Clamped to the range -10 to 10 before any write; for example 12.5 becomes 10 and -11
            // becomes -10.
            Voltage = Math.Min(10, Math.Max(-10, Voltage));
            if (Which == AnalogOut.Amon0)
            {
                // The output function is set on every call before the fixed voltage. Its result is
                // not checked; only the voltage write's code is returned, and AnalogOut values
                // other than the two listed return OK without writing.
                WriteComObject(ComObjectType.FUNCTIONAOUT0, 9u);
                ret = WriteComObject(ComObjectType.FIXEDVOLTAGEAOUT0, Voltage);
            }
            else if (Which == AnalogOut.Amon1)
            {
                WriteComObject(ComObjectType.FUNCTIONAOUT1, 9u);
                ret = WriteComObject(ComObjectType.FIXEDVOLTAGEAOUT1, Voltage);
            }
            return ret;
        }

        /// <inheritdoc />
        public async Task<LogErrorCodes> SimulateDigitalInputAsync(DigitalIn Which, bool Value) => await TaskConverter.ToTaskAsync(() => SimulateDigitalInput(Which, Value)).ConfigureAwait(false);

        /// <inheritdoc />
        public LogErrorCodes SimulateDigitalInput(DigitalIn Which, bool Value)
        {
            // The current simulated input mask is read and passed through Bit.Set or Bit.Unset
            // with Which's index before being written back, unlike the uint overload, which writes
            // the given mask as it is.
            uint old = GetComObjectValue<uint>(ComObjectType.SIMULATEDDIN);

            if (Value)
                old = Bit.Set(old, (int)Which);
            else
                old = Bit.Unset(old, (int)Which);

            // The write's code is returned; the read above has no error check.
            return WriteComObject(ComObjectType.SIMULATEDDIN, old);
        }

        /// <inheritdoc />
        public async Task<LogErrorCodes> SimulateDigitalInputAsync(uint Bitmask) => await TaskConverter.ToTaskAsync(() => SimulateDigitalInput(Bitmask)).ConfigureAwait(false);

        /// <inheritdoc />
        public LogErrorCodes SimulateDigitalInput(uint Bitmask) => WriteComObject(ComObjectType.SIMULATEDDIN, Bitmask);

        /// <inheritdoc />
        public async Task<LogErrorCodes> SimulateAnalogInputAsync(AnalogIn Which, double Voltage) => await TaskConverter.ToTaskAsync(() => SimulateAnalogInput(Which, Voltage)).ConfigureAwait(false);

        /// <inheritdoc />
        public LogErrorCodes SimulateAnalogInput(AnalogIn Which, double Voltage)
        {
            LogErrorCodes ret = LogErrorCodes.OK;
            // Same clamp as SetAnalogOutput; inputs other than Ain0 and Ain1 write nothing and
            // return OK.
            Voltage = Math.Min(10, Math.Max(-10, Voltage));
            if (Which == AnalogIn.Ain0)
                ret = WriteComObject(ComObjectType.SIMULATEDAIN0, Voltage);
            else if (Which == AnalogIn.Ain1)
                ret = WriteComObject(ComObjectType.SIMULATEDAIN1, Voltage);
            return ret;
        }

        /// <summary>
        /// Fetches the latest captured receive and send telegram strings from the connection,
        /// decodes whichever are present and raises TelegramDataSend with both; returns true only
        /// when the connection reports 1.
        /// </summary>
        private bool ReadTelegramData()
        {
            string recvData = "", sendData = "";
            // recvData and sendData start empty and are filled by reference; either may stay
            // blank.
            int ret = Connection.GetTelegramData(ref recvData, ref sendData);
            // The event is raised when at least one side has data; the blank side gets an empty
            // TelegramStructure, so subscribers always receive both members set.
            if (!string.IsNullOrWhiteSpace(recvData) || !string.IsNullOrWhiteSpace(sendData))
            {
                TelegramPackage tp = new TelegramPackage();
                if (!string.IsNullOrWhiteSpace(recvData))
                {
                    ProfiBusTelegramType type = ProfiBusTelegramType.Receive0;
                    // The telegram number comes from the string's prefix: E1 to E3 map to Receive1
                    // to Receive3, and any other prefix is treated as Receive0. Send strings use
                    // F1 to F3 the same way below.
                    if (recvData.StartsWith("E1"))
                        type = ProfiBusTelegramType.Receive1;
                    else if (recvData.StartsWith("E2"))
                        type = ProfiBusTelegramType.Receive2;
                    else if (recvData.StartsWith("E3"))
                        type = ProfiBusTelegramType.Receive3;

                    tp.TelegramFromSPS = ConvertToTelegramStructure(type, recvData);
                    // Decoded telegrams are logged with LogType.FileSystem and code OK.
                    LogEvent($"TG Read: {recvData}", LogErrorCodes.OK, LogType.FileSystem);
                }
                else
                {
                    tp.TelegramFromSPS = new TelegramStructure();
                }

                if (!string.IsNullOrWhiteSpace(sendData))
                {
                    ProfiBusTelegramType type = ProfiBusTelegramType.Send0;
                    if (sendData.StartsWith("F1"))
                        type = ProfiBusTelegramType.Send1;
                    else if (sendData.StartsWith("F2"))
                        type = ProfiBusTelegramType.Send2;
                    else if (sendData.StartsWith("F3"))
                        type = ProfiBusTelegramType.Send3;

                    tp.TelegramFromController = ConvertToTelegramStructure(type, sendData);
                    LogEvent($"TG Send: {sendData}", LogErrorCodes.OK, LogType.FileSystem);
                }
                else
                {
                    tp.TelegramFromController = new TelegramStructure();
                }
                // Raised before the return code is checked, so data that arrived together with a
                // failing code is still delivered.
                TelegramDataSend?.Invoke(this, tp);
            }
            if (ret == 1)
                return true;
            else
            {
                // On failure over a non-serial connection, the telegram subscription is dropped
                // and an error is logged; over a serial connection the caller just gets false.
                if (ConnectInfo.ConnectMethod != ComDeviceType.RS232 && ConnectInfo.ConnectMethod != ComDeviceType.USB)
                {
                    UnsubscribeFromTelegram();
                    LogEvent("Telegram Data can only be read with a serial connection.", LogErrorCodes.OperationNotPossibleInCurrentConfiguration, LogType.Error);
                }
                return false;
            }
        }

        /// <summary>
        /// Decodes a hex telegram string into the slot layout for its type, filling each slot's
        /// Value in slot order.
        /// </summary>
        private TelegramStructure ConvertToTelegramStructure(ProfiBusTelegramType type, string Data)
        {
            TelegramStructure str = null;
            // A layout not yet cached is read from the controller; GetTelegramStructure also
            // stores it in the cache, so later calls skip the controller reads.
            if (!CachedTelegramStructure.ContainsKey(type))
            {
                //Prepare Telegram Structure for better processing
                str = GetTelegramStructure(type);
            }
            else
                str = CachedTelegramStructure[type];

            // GetTelegramStructure returns null when the telegram pointer cannot be selected; in
            // that case an empty structure with only the type set is returned.
            if (str == null)
                return new TelegramStructure() { TelegramType = type };
            // The cached instance itself is filled and returned, so its DataString and slot values
            // are replaced by the next telegram of the same type.
            str.DataString = Data;
            // Parsing starts at index 2 to skip the two-character prefix used to detect the type.
            int startIDX = 2;
            try
            {
                // Slots are read in Slot order because each slot's field follows the previous one
                // in the string; the first slot with PNU NULL ends the decoding, and later slots
                // keep their old values.
                foreach (TelegramDataSlot i in str.Structure.Values.OrderBy(x => x.Slot))
                {
                    if (i.PNU == ProfiBusPNU.NULL)
                        break;
                    // Each slot takes Length bytes, that is Length * 2 hex characters. Example for
                    // "E1" followed by "0A0102", with a byte slot of length 1 and a ushort slot of
                    // length 2: the first reads "0A" = 10 and moves to index 4, the second reads
                    // "0102" = 258 and ends at 8. A data type not listed here leaves Value as it
                    // is but still advances the index.
                    if (i.DataType == typeof(byte))
                        i.Value = byte.Parse(Data.Substring(startIDX, (int)i.Length * 2), System.Globalization.NumberStyles.HexNumber);
                    else if (i.DataType == typeof(ushort))
                        i.Value = ushort.Parse(Data.Substring(startIDX, (int)i.Length * 2), System.Globalization.NumberStyles.HexNumber);
                    else if (i.DataType == typeof(uint))
                        i.Value = uint.Parse(Data.Substring(startIDX, (int)i.Length * 2), System.Globalization.NumberStyles.HexNumber);
                    else if (i.DataType == typeof(ulong))
                        i.Value = ulong.Parse(Data.Substring(startIDX, (int)i.Length * 2), System.Globalization.NumberStyles.HexNumber);
                    else if (i.DataType == typeof(sbyte))
                        i.Value = sbyte.Parse(Data.Substring(startIDX, (int)i.Length * 2), System.Globalization.NumberStyles.HexNumber);
                    else if (i.DataType == typeof(short))
                        i.Value = short.Parse(Data.Substring(startIDX, (int)i.Length * 2), System.Globalization.NumberStyles.HexNumber);
                    else if (i.DataType == typeof(int))
                        i.Value = int.Parse(Data.Substring(startIDX, (int)i.Length * 2), System.Globalization.NumberStyles.HexNumber);
                    else if (i.DataType == typeof(long))
                        i.Value = long.Parse(Data.Substring(startIDX, (int)i.Length * 2), System.Globalization.NumberStyles.HexNumber);
                    startIDX += (int)i.Length * 2;
                }
            }
            catch (Exception)
            {
                // A string too short for the layout, or one holding non-hex text, throws in
                // Substring or Parse, and the caller then gets an empty structure of that type.
                return new TelegramStructure() { TelegramType = type };
            }
            return str;
        }

        /// <inheritdoc />
        public async Task<LogErrorCodes> EditTelegramStructureAsync(ProfiBusTelegramType TelegramIndex, ProfiBusDataSlot DataIndex, ProfiBusPNU PNU, int SubIndex) => await TaskConverter.ToTaskAsync(() => EditTelegramStructure(TelegramIndex, DataIndex, PNU, SubIndex)).ConfigureAwait(false);

        /// <inheritdoc />
        public LogErrorCodes EditTelegramStructure(ProfiBusTelegramType TelegramIndex, ProfiBusDataSlot DataIndex, ProfiBusPNU PNU, int SubIndex)
        {
            // The lock keeps the pointer selection and the slot write together, so a concurrent
            // GetTelegramStructure cannot move the pointer in between. The lock is reentrant, so
            // the nested GetTelegramStructure call at the end takes it again on the same thread.
            lock (PointerAccessLocker)
            {
                LogErrorCodes ret = LogErrorCodes.OK;
                // PNU goes into bits 16 to 31 and SubIndex into bits 8 to 15, the same layout
                // GetTelegramStructure unpacks. Example: PNU 0x0123 with SubIndex 2 gives
                // 0x01230200.
                int cmdData = ((int)PNU << 16) + (SubIndex << 8);
                switch (TelegramIndex)
                {
                    case ProfiBusTelegramType.Receive0:
                    case ProfiBusTelegramType.Receive1:
                    case ProfiBusTelegramType.Receive2:
                    case ProfiBusTelegramType.Receive3:
                        ret = WriteComObject(ComObjectType.PROFINETRECEIVETELEGRAMPOINTER, (uint)TelegramIndex);
                        // The slot register is a base address plus DataIndex, with separate bases
                        // for receive and send telegrams.
                        ExecuteAndMergeError(ref ret, WriteComObject((ComObjectType)(0x50011 + (int)DataIndex), cmdData));
                        break;

                    case ProfiBusTelegramType.Send0:
                    case ProfiBusTelegramType.Send1:
                    case ProfiBusTelegramType.Send2:
                    case ProfiBusTelegramType.Send3:
                        // For send telegrams the enum value is lowered by 4 before it is written
                        // as the pointer.
                        ret = WriteComObject(ComObjectType.PROFINETSENDTELEGRAMPOINTER, (uint)TelegramIndex - 0x04);
                        ExecuteAndMergeError(ref ret, WriteComObject((ComObjectType)(0x50021 + (int)DataIndex), cmdData));
                        break;
                }
                // The layout is read back from the controller for the event, which also refreshes
                // CachedTelegramStructure for this telegram. This happens even if a write failed,
                // and telegram types outside both groups write nothing before it.
                TelegramStructureChanged?.Invoke(this, GetTelegramStructure(TelegramIndex));
                return ret;
            }
        }

        /// <inheritdoc />
        public async Task<TelegramStructure> GetTelegramStructureAsync(ProfiBusTelegramType TelegramIndex) => await TaskConverter.ToTaskAsync(() => GetTelegramStructure(TelegramIndex)).ConfigureAwait(false);

        /// <inheritdoc />
        public TelegramStructure GetTelegramStructure(ProfiBusTelegramType TelegramIndex)
        {
            lock (PointerAccessLocker)
            {
                // A type matching neither group yields this empty structure, which is still
                // cached.
                TelegramStructure ret = new TelegramStructure() { TelegramType = TelegramIndex };
                switch (TelegramIndex)
                {
                    case ProfiBusTelegramType.Receive0:
                    case ProfiBusTelegramType.Receive1:
                    case ProfiBusTelegramType.Receive2:
                    case ProfiBusTelegramType.Receive3:
                        // Any nonzero code from selecting the pointer aborts with null and leaves
                        // the cache unchanged.
                        if ((int)WriteComObject(ComObjectType.PROFINETRECEIVETELEGRAMPOINTER, (uint)TelegramIndex) != 0)//Pointer nachführen
                            return null;
                        uint byteIDX = 0;
                        // MaxReadErrors serves as the slot count, so that many slot registers are
                        // read for every telegram.
                        for (int i = 0; i < ControllerCore.MaxReadErrors; i++)
                        {
                            // The packed slot value holds the PNU in its upper 16 bits and the
                            // subindex in bits 8 to 15, as written by EditTelegramStructure.
                            var t = GetComObjectValue<int>((ComObjectType)(0x50011 + i));//PNU Pointer
                            int PNU = (int)(t & 0xFFFF0000) >> 16;
                            int subIndex = (t & 0x0000FF00) >> 8;
                            // The packed value is written to the PNU pointer so that the following
                            // length read refers to this slot.
                            WriteComObject(ComObjectType.PROFINETRECEIVEPNUPOINTER, (uint)t);
                            uint length = GetComObjectValue<uint>(ComObjectType.PROFINETRECEIVEPNULENGTH);
                            // GetTelegramPNUDescription uses First, so a PNU and subindex pair
                            // missing from PNUList throws out of this method.
                            Type dataType = GetTelegramPNUDescription((ProfiBusPNU)PNU, subIndex).Type;
                            ret.Structure.Add((ProfiBusDataSlot)i, new TelegramDataSlot() { Slot = (ProfiBusDataSlot)i, PNU = (ProfiBusPNU)PNU, SubIndex = subIndex, DataType = dataType, Name = GetTelegramPNUName((ProfiBusPNU)PNU, subIndex), Length = length, Offset = byteIDX });
                            // Offsets are the running sum of lengths; lengths 2, 4 and 1 give
                            // offsets 0, 2 and 6.
                            byteIDX += length;
                        }
                        break;

                    case ProfiBusTelegramType.Send0:
                    case ProfiBusTelegramType.Send1:
                    case ProfiBusTelegramType.Send2:
                    case ProfiBusTelegramType.Send3:
                        if ((int)WriteComObject(ComObjectType.PROFINETSENDTELEGRAMPOINTER, (uint)TelegramIndex - 0x04) != 0)//Pointer nachführen
                            return null;
                        // Same per-slot procedure as the receive branch, using the send pointer
                        // and registers.
                        byteIDX = 0;
                        for (int i = 0; i < ControllerCore.MaxReadErrors; i++)
                        {
                            var t = GetComObjectValue<int>((ComObjectType)(0x50021 + i));//PNU Pointer
                            int PNU = (int)(t & 0xFFFF0000) >> 16;
                            int subIndex = (t & 0x0000FF00) >> 8;
                            WriteComObject(ComObjectType.PROFINETSENDPNUPOINTER, (uint)t);
                            uint length = GetComObjectValue<uint>(ComObjectType.PROFINETSENDPNULENGTH);
                            Type dataType = GetTelegramPNUDescription((ProfiBusPNU)PNU, subIndex).Type;
                            ret.Structure.Add((ProfiBusDataSlot)i, new TelegramDataSlot() { Slot = (ProfiBusDataSlot)i, PNU = (ProfiBusPNU)PNU, SubIndex = subIndex, DataType = dataType, Name = GetTelegramPNUName((ProfiBusPNU)PNU, subIndex), Length = length, Offset = byteIDX });
                            byteIDX += length;
                        }
                        break;
                }

                // The freshly read layout replaces any cached one for this telegram type.
                CachedTelegramStructure[TelegramIndex] = ret;
                return ret;
            }
        }

        /// <summary>
        /// Returns the display name of the first PNUList entry matching PNU and SubIndex, or an
        /// empty string when none does.
        /// </summary>
        public string GetTelegramPNUName(ProfiBusPNU PNU, int SubIndex)
        {
            var e = PNUList.Values.FirstOrDefault(x => x.PNU == PNU && x.SubIndex == SubIndex);
            if (e == null) return "";
            else return e.DisplayName;
        }

        /// <summary>
        /// Unlike GetTelegramPNUName there is no fallback: First throws InvalidOperationException
        /// when no entry matches.
        /// </summary>
        public PNUDescription GetTelegramPNUDescription(ProfiBusPNU PNU, int SubIndex)
        {
            return PNUList.Values.First(x => x.PNU == PNU && x.SubIndex == SubIndex);
        }

        public List<PNUDescription> GetPossiblePNUs()
        {
            // ToList returns a new list, so callers can change it without touching PNUList; the
            // descriptions in it are the same objects.
            return PNUList.Values.ToList();
        }

        /// <inheritdoc />
        public async Task<LogErrorCodes> SetBasicComponentSetupAsync(int GearboxProductNumber, int LinearUnitProductNumber, int MotorProductNumber, int TempSensorProductNumber, int LimitSwitchProductNumber, bool OverWriteBusSettings = false, bool SuppressReset = false, bool ConvertPositions = true) => await TaskConverter.ToTaskAsync(() => SetBasicComponentSetup(GearboxProductNumber, LinearUnitProductNumber, MotorProductNumber, TempSensorProductNumber, LimitSwitchProductNumber, OverWriteBusSettings, SuppressReset, ConvertPositions)).ConfigureAwait(false);

        /// <inheritdoc />
        public LogErrorCodes SetBasicComponentSetup(int GearboxProductNumber, int LinearUnitProductNumber, int MotorProductNumber, int TempSensorProductNumber, int LimitSwitchProductNumber, bool OverWriteBusSettings = false, bool SuppressReset = false, bool ConvertPositions = true)
        {
            // Writes a full component set in a fixed order: gearbox, linear unit, motor and limit
            // switch first, then defaults, optional bus factor groups, forced modes, the safety
            // module, the clearing of warnings and, if requested, the converted positions. Any
            // exception ends the sequence with NoWrite_UnknownError; the return codes of the
            // individual steps are not checked.
            try
            {
                LogErrorCodes result = LogErrorCodes.OK;
                //Detect change in total feed const
                if (!CurrentGearbox.ProductNumbers.Contains(GearboxProductNumber) || !CurrentILMU.ProductNumbers.Contains(LinearUnitProductNumber))
                {
                    // Positions are backed up only when the gearbox or linear unit product number
                    // differs from the current one; with ConvertPositions false, the backup is not
                    // written back and the result reports TotalFeedConstantInvalidatedPositions.
                    BackupPositionsBeforeTotalFeedConstantChanges();
                    if (!ConvertPositions)
                        result = LogErrorCodes.TotalFeedConstantInvalidatedPositions;
                }

                // The gearbox and linear unit setters get false for bus settings and position
                // conversion, leaving both to this method's later steps, and the motor is set with
                // its reset suppressed.
                SetNewGearbox(GearboxProductNumber, false, false);
                SetNewLinearMotionUnit(LinearUnitProductNumber, false, false);
                SetNewMotor(MotorProductNumber, true);
                SetNewLimitSwitch(LimitSwitchProductNumber);
                WriteProfinetDevicename(ComObjectType.PROFINETNAMEPOINTER, ComObjectType.PROFINETNAMEDATA, "drive-device");

                SetDefaultBrakeValues();
                SetDefaultSchleppfehlerValues();
                SetDefaultErrorManagementValues();
                SetDefaultTippSpeed();
                SetDefaultPositionMode();

                if (OverWriteBusSettings)
                {
                    SetDefaultCANFactorGroup();
                    SetDefaultProfiBusFactorGroup();
                }
                // DisableBusSystemsAfterReset is set on every call, whether or not bus settings
                // were overwritten.
                DisableBusSystemsAfterReset = true;

                ForceAngleEncoderLoadAndSaveMasks();
                ForceNoPositioningWithoutReference();
                ForceTranslationalMode();

                // SuppressReset is used here, since SetNewMotor above always runs with its reset
                // suppressed.
                ApplySafetyModule(SuppressReset);

                ClearWarningsAndErrors();

                if (ConvertPositions)
                {
                    // Restoring positions comes last, after the new components and default values
                    // are in place.
                    WritePositionBackupIntoController();
                }

                // result is OK or TotalFeedConstantInvalidatedPositions; failures of the
                // individual steps do not reach it.
                return result;
            }
            catch
            {
                return LogErrorCodes.NoWrite_UnknownError;
            }
        }

        /// <inheritdoc />
        public async Task<LogErrorCodes> SetNewLinearMotionUnitAsync(int LinearUnitProductNumber, bool OverWriteBusSettings = false, bool ConvertPositions = true) => await TaskConverter.ToTaskAsync(() => SetNewLinearMotionUnit(LinearUnitProductNumber, OverWriteBusSettings, ConvertPositions)).ConfigureAwait(false);

        /// <inheritdoc />
        public LogErrorCodes SetNewLinearMotionUnit(int LinearUnitProductNumber, bool OverWriteBusSettings = false, bool ConvertPositions = true)
        {
            try
            {
                LogErrorCodes result = LogErrorCodes.OK;
                //Detect change in total feed const
                if (!CurrentILMU.ProductNumbers.Contains(LinearUnitProductNumber))
                {
                    // Same backup rule as SetBasicComponentSetup, checked against the linear unit
                    // alone.
                    BackupPositionsBeforeTotalFeedConstantChanges();
                    if (!ConvertPositions)
                        result = LogErrorCodes.TotalFeedConstantInvalidatedPositions;
                }

                LinearUnitData ilmu = GetLinearUnitData(LinearUnitProductNumber);
                // An unknown product number writes no unit data and raises LMUChanged with null;
                // the position restore and the brake defaults below still run.
                if (ilmu != null)
                {
                    WriteLinearMotionUnit(ilmu);
                    // The speed limit and the motor maximum current are rewritten after the unit
                    // data, and then the current unit object is refreshed.
                    WriteDrehzahlGrenze(limitToMotorMaxRPM: true);
                    WriteMotorMaxCurrent();
                    UpdateCurrentLMUObject();

                    if (OverWriteBusSettings)
                    {
                        SetDefaultCANFactorGroup();
                        SetDefaultProfiBusFactorGroup();
                    }
                }
                else
                {
                    LMUChanged?.Invoke(this, null);
                }

                if (ConvertPositions)
                {
                    WritePositionBackupIntoController();
                }

                // Brake defaults are written on every path that does not throw, after the
                // positions.
                SetDefaultBrakeValues();
                return result;
            }
            catch
            {
                return LogErrorCodes.NoWrite_UnknownError;
            }
        }

        /// <inheritdoc />
        public async Task<LogErrorCodes> SetNewMotorAsync(int MotorProductNumber, bool SuppressReset = false) => await TaskConverter.ToTaskAsync(() => SetNewMotor(MotorProductNumber, SuppressReset)).ConfigureAwait(false);

        /// <inheritdoc />
        public LogErrorCodes SetNewMotor(int MotorProductNumber, bool SuppressReset = false)
        {
            try
            {
                // A motor that is not found only raises MotorChanged with null, and the method
                // still returns OK.
                MotorData motor = GetMotorData(MotorProductNumber);
                if (motor != null)
                {
                    // The temperature sensor is looked up by the motor's SensorName and written
                    // before the motor data; if none is found, TempSensorChanged is raised with
                    // null and the motor is still written.
                    TempSensorData temp = GetTempSensorData(motor.SensorName);
                    if (temp != null)
                    {
                        WriteTempSensor(temp);
                        UpdateCurrentTempSensorObject();
                    }
                    else
                    {
                        TempSensorChanged?.Invoke(this, null);
                    }

                    // WriteMotorData reports whether a reset is needed; when it does and
                    // SuppressReset is false, the data is saved before the reset command is sent.
                    bool resetController = WriteMotorData(motor);
                    WriteDrehzahlGrenze(limitToMotorMaxRPM: true);
                    WriteMotorMaxCurrent();
                    UpdateCurrentMotorObject();

                    if (resetController && !SuppressReset)
                    {
                        SendDeviceCommandToController(IlmuCmd.SaveData);
                        SendDeviceCommandToController(IlmuCmd.DeviceReset);
                    }
                }
                else
                {
                    MotorChanged?.Invoke(this, null);
                }
                // OK is returned whether or not a motor was found; only exceptions give
                // NoWrite_UnknownError.
                return LogErrorCodes.OK;
            }
            catch
            {
                return LogErrorCodes.NoWrite_UnknownError;
            }
        }

        /// <inheritdoc />
        public async Task<LogErrorCodes> SetNewGearboxAsync(int GearboxProductNumber, bool OverWriteBusSettings = false, bool ConvertPositions = true) => await TaskConverter.ToTaskAsync(() => SetNewGearbox(GearboxProductNumber, OverWriteBusSettings, ConvertPositions)).ConfigureAwait(false);
    }
}
