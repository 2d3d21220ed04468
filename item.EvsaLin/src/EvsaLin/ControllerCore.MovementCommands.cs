/*
 * Turns movement requests into controller object writes, and blocks until the longer runs finish.
 * SendMovementCommandToController is the central path. It rejects a request when the link is down
 * or the inputs and status word forbid it. It then either starts a movement and returns, or, for
 * motor and encoder calibration, MoveToPosition and referencing, starts it, waits, resets
 * MovementMode to NormalStop and re-reads the affected objects. StopMotor picks its stop write
 * from the MovementMode still stored, so the mode must be recorded only after the stop has been
 * sent. The other methods set zero points, referencing, outputs and simulated inputs, and
 * ReadTelegramData forwards raw serial telegram text to subscribers.
 */
using item.Products;
using item.Shared;
using item.Shared.Logger;
using item.Shared.OS;
using item.Shared.Science;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace item.EvsaLin
{
    /// <summary>
    /// Implements the controller functionality for iLMS controllers as well as for old ILM controllers.
    /// </summary>
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        #region Methods
        /// <summary>
        /// Sends the given movement command to the controller.
        /// </summary>
        public LogErrorCodes SendMovementCommandToController(MovementMode Movement, double Position = 0, double Speed = 0, double Acceleration = 0, PositioningMode Mode = PositioningMode.NoChange, bool ForceMode = true)
        {
            // The connection check comes first, so an offline controller gets no write at all, not
            // even a stop, and observers see MovementStatus OFFLINE.
            if (ComStatus != ComStatus.CONNECTED)
            {
                MovementStatus = MovementStatus.OFFLINE;
                LogEvent($"SendMovementCommandToController - Not connected to controller", 1, LogType.FAILS_ONLY);
                return LogErrorCodes.NotConnected;
            }
            LogEvent($"SendMovementCommandToController({Movement.ToString()}, {Position.ToString("0.0")}, {Speed.ToString("0.0")}, {Acceleration.ToString("0.0")}, {Mode.ToString()}, {ForceMode.ToString()}", 0, LogType.NORMAL);

            // Ret starts OK and is replaced by the stop or start call of the chosen case; the
            // blocking cases also merge the wait result into it.
            LogErrorCodes Ret = LogErrorCodes.OK;
            // Stops run here, before any precondition check, while MovementMode still holds the
            // movement being interrupted, because StopMotor chooses its stop command from that old
            // mode. They then fall through to the common tail, which records NormalStop or NotAus
            // as the new mode.
            switch (Movement)
            {
                case MovementMode.NotAus:
                    // For NotAus, REGLERFREIGABE is written with 2 before the mode-specific stop;
                    // the result of this write is not kept in Ret.
                    WriteComObject(ComObjectType.REGLERFREIGABE, (uint)2);
                    Ret = StopMotor();
                    break;
                case MovementMode.NormalStop:
                    Ret = StopMotor();
                    break;
            }

            #region Check controller status
            // A normal or emergency stop skips every precondition check, so it can still be sent
            // while the controller reports errors, has no reference or is not enabled.
            if (Movement != MovementMode.NormalStop && Movement != MovementMode.NotAus)
            {
                // The status word is fetched once and used for both the reference test and the
                // enable test below.
                uint StatusWord = this.GetComObjectValue<uint>(ComObjectType.STATUSWORD);

                // Each input is demanded only when the current controller type requires it; for
                // example, a controller that requires only DIN4 passes with DIN5 off.
                if ((IsDinEnabled(4) == false && CurrentController.RequiresDin4) ||
                    (IsDinEnabled(5) == false && CurrentController.RequiresDin5))
                {
                    MovementStatus = MovementStatus.NOSWITCH;
                    LogEvent($"SendMovementCommandToController - Controller or power not enabled.", 2, LogType.FAILS_ONLY);
                    return LogErrorCodes.NoPowerOrNotEnabled;
                }

                // The error test follows the input test, so a controller with both missing inputs
                // and errors reports NOSWITCH, not ERROR.
                if (HasError)
                {
                    MovementStatus = MovementStatus.ERROR;
                    LogEvent($"SendMovementCommandToController - controller errors.", 3, LogType.FAILS_ONLY);
                    return LogErrorCodes.ControllerErrorsPresent;
                }

                if (Movement == MovementMode.MoveToWaypoint || Movement == MovementMode.MoveToPosition)
                {
                    // Only the two absolute moves need a reference: if the bit of mask 262144 (bit
                    // 18) is clear, the request ends with NOREFERENCE. Jog, speed, torque,
                    // referencing and calibration requests skip this test.
                    if ((StatusWord & 262144u) == 0)
                    {
                        MovementStatus = MovementStatus.NOREFERENCE;
                        LogEvent($"SendMovementCommandToController - No reference position.", 4, LogType.FAILS_ONLY);
                        return LogErrorCodes.NoReferencePosition;
                    }
                }

                // The four calibration modes may start without the 4096 bit (bit 12); every other
                // mode, including referencing, needs it set or ends with NOENABLE.
                switch (Movement)
                {
                    case MovementMode.CalibrateMotor:
                    case MovementMode.CalibrateAngleEncoder:
                    case MovementMode.CalibrateMotorVoltage:
                    case MovementMode.CalibrateExtents:
                        break;
                    default:
                        if ((StatusWord & 4096u) == 0)
                        {
                            MovementStatus = MovementStatus.NOENABLE;
                            LogEvent($"SendMovementCommandToController - Controller not enabled.", 5, LogType.FAILS_ONLY);
                            return LogErrorCodes.ControllerNotEnabled;
                        }
                        break;
                }
            }
            #endregion

            // Cases that return inside this switch block until the controller reports the end or
            // the wait times out, and set their own status. Cases that break only start the
            // movement and leave the bookkeeping to the common tail below.
            switch (Movement)
            {
                case MovementMode.CalibrateMotor:
                    // The software end switch limits are read before identification because this
                    // case writes them back, bounded, once it has finished.
                    double identMin = this.GetComObjectValue<double>(ComObjectType.SWENDSWITCHMINIMUMH);
                    double identMax = this.GetComObjectValue<double>(ComObjectType.SWENDSWITCHMAXIMUMH);

                    // The start result is kept but does not stop the flow: the wait below runs in
                    // any case and its result is merged into Ret.
                    Ret = Movement_CalibrateMotorStart();

                    LogEvent("Switching Movement: " + MovementMode.ToString() + " -> " + Movement.ToString(), 47, LogType.NORMAL);
                    MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    SetMovementStatus(MovementStatus.STARTED);

                    // Waits up to 120000 ms for the identification to start and end; a timeout or
                    // failure is merged into Ret instead of skipping the readback.
                    ExecuteAndMergeError(ref Ret, WaitForIdentStartAndEnd(TimeoutMS: 120000));

                    // The mode is switched back to NormalStop once identification has ended.
                    LogEvent("Switching Movement: " + MovementMode.ToString() + " -> " + MovementMode.NormalStop.ToString(), 47, LogType.NORMAL);
                    MovementMode = MovementMode.NormalStop;

                    // These objects are re-read from the controller after the identification run,
                    // before the end status is set.
                    ReadComObjectFromController_Internal(ComObjectType.IDENTSTATUS);
                    ReadComObjectFromController_Internal(ComObjectType.CURRENTGAIN);
                    ReadComObjectFromController_Internal(ComObjectType.CURRENTTIME);
                    ReadComObjectFromController_Internal(ComObjectType.SPEEDCONTROLGAIN);
                    ReadComObjectFromController_Internal(ComObjectType.SPEEDCONTROLTIME);
                    ReadComObjectFromController_Internal(ComObjectType.SPEEDACTUALFILTER);
                    ReadComObjectFromController_Internal(ComObjectType.POSCONTROLGAIN);
                    ReadComObjectFromController_Internal(ComObjectType.POLEPAIRS);
                    ReadComObjectFromController_Internal(ComObjectType.RESOLVEROFFSET);
                    ReadComObjectFromController_Internal(ComObjectType.MOTOR_PHASEORDER);

                    // Unlike the other blocking cases, the end status follows IdentMOKStatus:
                    // NORMALEND only when IdentSuccess is set, otherwise ERROR, even if Ret is OK.
                    SetMovementStatus(IdentMOKStatus.HasFlag(IdentMOKStatus.IdentSuccess) ? MovementStatus.NORMALEND : MovementStatus.ERROR);

                    #region Set New Tolerances
                    // The limits read before identification are written back bounded to ±100000;
                    // for example, identMin -250000 becomes -100000 while identMax 80000 is
                    // written unchanged.
                    WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH, Math.Max(-100000, identMin));
                    WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, Math.Min(100000, identMax));
                    #endregion
                    return Ret;

                case MovementMode.CalibrateExtents:
                    LogEvent("Switching Movement: " + MovementMode.ToString() + " -> " + Movement.ToString(), 47, LogType.NORMAL);
                    MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    SetMovementStatus(MovementStatus.STARTED);

                    // MovementMode is set before Movement_DoMessfahrt runs and is not reset
                    // afterwards, so after return it still reads CalibrateExtents and a later
                    // StopMotor sends MessfahrtStop.
                    Ret = Movement_DoMessfahrt(ForceMode);

                    LogEvent("Switching Movement: " + Movement.ToString() + " -> " + MovementMode.ToString(), 47, LogType.NORMAL);
                    return Ret;

                case MovementMode.MoveToPosition:
                    // The target goes into slot 264 with the given mode, speed and acceleration,
                    // and that same slot number is then started; the arguments 5, -1 and -1 are
                    // passed as they stand.
                    SetPosition(264, Mode, Position, Speed, Acceleration, 5, -1, -1);
                    Ret = Movement_PositionierenStart(264, ForceMode);

                    LogEvent("Switching Movement: " + MovementMode.ToString() + " -> " + Movement.ToString(), 47, LogType.NORMAL);
                    MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    SetMovementStatus(MovementStatus.STARTED);

                    // The wait gets the target Position. Afterwards the status is set to NORMALEND
                    // whatever Ret holds, so only the returned code shows a failed or timed-out
                    // move.
                    ExecuteAndMergeError(ref Ret, WaitForMovementStartAndEnd(TimeoutMS: 120000, Position));
                    LogEvent("Switching Movement: " + MovementMode.ToString() + " -> " + MovementMode.NormalStop.ToString(), 47, LogType.NORMAL);
                    MovementMode = MovementMode.NormalStop;
                    SetMovementStatus(MovementStatus.NORMALEND);
                    return Ret;

                case MovementMode.CalibrateMotorVoltage:
                    // AUTOPARAM 1 starts this calibration and AUTOPARAM 2 starts the angle encoder
                    // one; StopMotor cancels both by writing 0.
                    Ret = WriteComObject(ComObjectType.AUTOPARAM, 1);
                    LogEvent("Switching Movement: " + MovementMode.ToString() + " -> " + Movement.ToString(), 47, LogType.NORMAL);
                    MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    SetMovementStatus(MovementStatus.STARTED);

                    // The end is detected by the power stage turning on and then off, bounded by
                    // CONNECT_TIMEOUT rather than the 120000 ms used by the other blocking cases.
                    ExecuteAndMergeError(ref Ret, WaitForPowerStageToggleOnAndThenOff(CONNECT_TIMEOUT));
                    LogEvent("Switching Movement: " + MovementMode.ToString() + " -> " + MovementMode.NormalStop.ToString(), 47, LogType.NORMAL);
                    MovementMode = MovementMode.NormalStop;
                    SetMovementStatus(MovementStatus.NORMALEND);

                    // Only the two current controller objects are re-read after this calibration.
                    ReadComObjectFromController_Internal(ComObjectType.CURRENTGAIN);
                    ReadComObjectFromController_Internal(ComObjectType.CURRENTTIME);
                    return Ret;

                case MovementMode.CalibrateAngleEncoder:
                    Ret = WriteComObject(ComObjectType.AUTOPARAM, 2);
                    LogEvent("Switching Movement: " + MovementMode.ToString() + " -> " + Movement.ToString(), 47, LogType.NORMAL);
                    MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    SetMovementStatus(MovementStatus.STARTED);

                    ExecuteAndMergeError(ref Ret, WaitForPowerStageToggleOnAndThenOff(CONNECT_TIMEOUT));
                    LogEvent("Switching Movement: " + MovementMode.ToString() + " -> " + MovementMode.NormalStop.ToString(), 47, LogType.NORMAL);
                    MovementMode = MovementMode.NormalStop;
                    SetMovementStatus(MovementStatus.NORMALEND);

                    // Only the pole pair, resolver offset and phase order objects are re-read
                    // after the encoder calibration.
                    ReadComObjectFromController_Internal(ComObjectType.POLEPAIRS);
                    ReadComObjectFromController_Internal(ComObjectType.RESOLVEROFFSET);
                    ReadComObjectFromController_Internal(ComObjectType.MOTOR_PHASEORDER);
                    return Ret;

                case MovementMode.StartReferencingProcess:
                    // This case starts referencing with whatever method is already stored on the
                    // controller, while NoDriveReferencing below goes through StartReferencing
                    // with NO_MOVEMENT, which writes method 34 first.
                    Ret = Movement_ReferenzfahrtStart(ForceMode);

                    LogEvent("Switching Movement: " + MovementMode.ToString() + " -> " + Movement.ToString(), 47, LogType.NORMAL);
                    MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    SetMovementStatus(MovementStatus.STARTED);

                    ExecuteAndMergeError(ref Ret, WaitForReferencingOnAndThenOff(120000));
                    LogEvent("Switching Movement: " + MovementMode.ToString() + " -> " + MovementMode.NormalStop.ToString(), 47, LogType.NORMAL);
                    MovementMode = MovementMode.NormalStop;
                    SetMovementStatus(MovementStatus.NORMALEND);
                    // NULLIMPULSDISTANCE is re-read once referencing has ended; StopMotor re-reads
                    // it too when it aborts a running referencing.
                    ReadComObjectFromController_Internal(ComObjectType.NULLIMPULSDISTANCE);
                    return Ret;

                case MovementMode.NoDriveReferencing:
                    Ret = StartReferencing(ReferenceDirection.NO_MOVEMENT, ForceMode);

                    LogEvent("Switching Movement: " + MovementMode.ToString() + " -> " + Movement.ToString(), 47, LogType.NORMAL);
                    MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    SetMovementStatus(MovementStatus.STARTED);

                    ExecuteAndMergeError(ref Ret, WaitForReferencingOnAndThenOff(120000));
                    LogEvent("Switching Movement: " + MovementMode.ToString() + " -> " + MovementMode.NormalStop.ToString(), 47, LogType.NORMAL);
                    MovementMode = MovementMode.NormalStop;
                    SetMovementStatus(MovementStatus.NORMALEND);
                    ReadComObjectFromController_Internal(ComObjectType.NULLIMPULSDISTANCE);
                    return Ret;

                case MovementMode.MoveToWaypoint:
                    // Here Position is a slot number, truncated by the int cast, so 3.9 starts
                    // slot 3; MoveToPosition instead writes the value as a target into slot 264.
                    Ret = Movement_PositionierenStart((int)Position, ForceMode);
                    break;

                case MovementMode.MoveBackwards:
                    Ret = Movement_AnfahrenStart(ForceMode);
                    break;
                case MovementMode.MoveForward:
                    Ret = Movement_AnfahrenStart(ForceMode);
                    break;

                case MovementMode.MoveTorqueBackwards:
                    // The torque setpoint comes from DREHMOMENT, negated for backwards (2.5
                    // becomes -2.5), and is stored in SollDrehmoment before the start call, which
                    // takes no torque argument.
                    SollDrehmoment = -this.GetComObjectValue<double>(ComObjectType.DREHMOMENT);
                    Ret = Movement_DrehmomentStart(ForceMode);
                    break;

                case MovementMode.MoveTorqueForward:
                    SollDrehmoment = this.GetComObjectValue<double>(ComObjectType.DREHMOMENT);
                    Ret = Movement_DrehmomentStart(ForceMode);
                    break;

                case MovementMode.MoveRPMBackwards:
                    // The speed modes pass the DREHZAHL value, negated for backwards, directly as
                    // an argument rather than through a field.
                    Ret = Movement_DrehzahlStart(-this.GetComObjectValue<double>(ComObjectType.DREHZAHL), ForceMode);
                    break;

                case MovementMode.MoveRPMForward:
                    Ret = Movement_DrehzahlStart(this.GetComObjectValue<double>(ComObjectType.DREHZAHL), ForceMode);
                    break;

                case MovementMode.StartReversingProcess:
                    Ret = Movement_ReversierenStart();
                    break;

                case MovementMode.JogBackwards:
                    Ret = Movement_JogBackward(ForceMode);
                    break;

                case MovementMode.JogForward:
                    Ret = Movement_JogForward(ForceMode);
                    break;
            }

            // Common tail for stops and non-blocking starts, where the mode is recorded only after
            // the command was sent. Stops keep the STOPPED status and MovementActive false left by
            // StopMotor. Every other mode is marked STARTED and active whatever Ret holds, and
            // LastMovementSwitch is stamped in UTC.
            LogEvent("Switching Movement: " + MovementMode.ToString() + " -> " + Movement.ToString(), 47, LogType.NORMAL);
            MovementMode = Movement;
            if (Movement != MovementMode.NormalStop && Movement != MovementMode.NotAus)
            {
                MovementStatus = MovementStatus.STARTED;

                MovementActive = true;
                LastMovementSwitch = DateTime.UtcNow;

            }
            return Ret;
        }

        /// <summary>
        /// Stops the currently executing movement.
        /// </summary>
        public async Task<LogErrorCodes> StopMotorAsync()
            => await TaskConverter.ToTaskAsync(() => StopMotor()).ConfigureAwait(false);

        /// <summary>
        /// Stops the currently executing movement.
        /// </summary>
        public LogErrorCodes StopMotor()
        {
            // GetValue's argument is the number of decimals, which only a string value uses. If the
            // status word cannot be read, the object keeps the last value read, and the conditional
            // stop commands below follow that value.
            uint StatusWord = ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>(-1);

            // The stop command depends on the stored MovementMode, which this method does not
            // change, so calling it twice sends the same stop again.
            switch (MovementMode)
            {
                case MovementMode.CalibrateMotor:
                    WriteComObject(ComObjectType.IDENTCONTROL, 0);
                    break;

                case MovementMode.CalibrateExtents:
                    MessfahrtStop(MovementStatus.STOPPED);
                    break;

                case MovementMode.StartReversingProcess:
                    // The reversing stop is written only when the 32768 bit (bit 15) of the
                    // freshly read status word is set; otherwise nothing is written, but the
                    // status still becomes STOPPED.
                    if ((StatusWord & 32768u) != 0) WriteComObject(ComObjectType.REGLERFREIGABE, (uint)36);     // Reversierstop
                    break;

                case MovementMode.StartReferencingProcess:
                case MovementMode.NoDriveReferencing:

                    // Referencing follows the same pattern with the 2048 bit (bit 11): only a set
                    // bit sends the stop and re-reads NULLIMPULSDISTANCE.
                    if ((StatusWord & 2048u) != 0)
                    {
                        WriteComObject(ComObjectType.REGLERFREIGABE, (uint)38);     // Referenzfahrtstop
                        ReadComObjectFromController_Internal(ComObjectType.NULLIMPULSDISTANCE);
                    }

                    break;

                case MovementMode.MoveToWaypoint:
                case MovementMode.NotDocumented:
                case MovementMode.JogBackwards:
                case MovementMode.JogForward:
                case MovementMode.MoveToPosition:
                    // Positioning and jog modes share REGLERFREIGABE 37, which is also the default
                    // for any mode not listed.
                    WriteComObject(ComObjectType.REGLERFREIGABE, (uint)37);
                    break;

                case MovementMode.CalibrateMotorVoltage:
                case MovementMode.CalibrateAngleEncoder:
                    WriteComObject(ComObjectType.AUTOPARAM, 0);
                    break;

                case MovementMode.MoveBackwards:
                case MovementMode.MoveForward:
                case MovementMode.MoveTorqueBackwards:
                case MovementMode.MoveTorqueForward:
                case MovementMode.MoveRPMBackwards:
                case MovementMode.MoveRPMForward:
                    // Speed and torque modes are stopped by zeroing both setpoints, then writing 1
                    // and 16 to the two selection matrix objects; REGLERFREIGABE is not written
                    // for them.
                    WriteComObject(ComObjectType.DREHMOMENTSOLLWERT, 0);
                    WriteComObject(ComObjectType.DREHZAHLSOLLWERT, 0);
                    WriteComObject(ComObjectType.SPEEDSELECTIONMATRIX, 1);
                    WriteComObject(ComObjectType.TORQUESELECTIONMATRIX, 16);
                    break;

                default:
                    WriteComObject(ComObjectType.REGLERFREIGABE, (uint)37);
                    break;
            }

            // The status, the active flag and the OK result are set after the writes and do not
            // depend on the results of those writes.
            MovementStatus = MovementStatus.STOPPED;
            MovementActive = false;

            return LogErrorCodes.OK;
        }

        /// <summary>
        /// Runs SendEncoderCommand through TaskConverter.ToTaskAsync; ConfigureAwait(false) keeps
        /// the continuation off the caller's synchronization context.
        /// </summary>
        public async Task<LogErrorCodes> SendEncoderCommandAsync(EncoderCommand cmd)
            => await TaskConverter.ToTaskAsync(() => SendEncoderCommand(cmd)).ConfigureAwait(false);

        /// <summary>
        /// Sends the given command to the encoder.
        /// </summary>
        public LogErrorCodes SendEncoderCommand(EncoderCommand cmd)
        {
            // Only motors with an absolute encoder get the command; all others get
            // NoEncoderCommandIgnored without any write.
            if (CurrentMotor.HasAbsoluteEncoder)
            {
                LogEvent($"Send Encoder Command: {cmd.ToString()}", 49, LogType.NORMAL);
                // A fixed 250 ms pause precedes every encoder write and blocks the calling thread.
                Thread.Sleep(250);
                return WriteComObject(ComObjectType.ENCODER_SENDCOMMAND, (int)cmd);
            }
            else
                return LogErrorCodes.NoEncoderCommandIgnored;
        }

        /// <summary>
        /// Asynchronous wrapper over SetZeroPoint with the same defaults; the whole referencing
        /// run, up to 120000 ms, happens inside the wrapped call.
        /// </summary>
        public async Task<LogErrorCodes> SetZeroPointAsync(double ZeroPointOffset, ReferenceMethod NewRefMethod, bool CorrectWaypoints = false, bool ForceMode = true)
            => await TaskConverter.ToTaskAsync(() => SetZeroPoint(ZeroPointOffset, NewRefMethod, CorrectWaypoints, ForceMode)).ConfigureAwait(false);

        /// <summary>
        /// Moves the zero point by rewriting the software limits and the reference offset, then
        /// references, stores the encoder offset and saves the controller data. The steps run in
        /// order whatever an earlier step returned, and each result is merged into Ret.
        /// </summary>
        public LogErrorCodes SetZeroPoint(double ZeroPointOffset, ReferenceMethod NewRefMethod, bool CorrectWaypoints = false, bool ForceMode = true)
        {
            LogErrorCodes Ret;

            // mLaenge is the usable distance; the safety distance from
            // CalculateAndSetSecurityDistance enters only the offset ow.
            double mLaenge = this.GetComObjectValue<double>(ComObjectType.USABLEDISTANCE);
            double safetyDistance = CalculateAndSetSecurityDistance();

            double swh, swl, ow;

            // The new method is written first so that the referencing started below with
            // CURRENTLY_SET, which writes no method of its own, uses it.
            Ret = WriteComObject(ComObjectType.REFERENZMETHODE, (int)NewRefMethod);
            // Both branches give the same limits and differ only in the offset. With mLaenge 500
            // and ZeroPointOffset 100, swh is 400 + TOLERANCEDISTANCE and swl is -100 -
            // TOLERANCEDISTANCE. For the six listed methods ow is -400 - safetyDistance; for any
            // other method it is 100 + safetyDistance.
            if (NewRefMethod == ReferenceMethod.EndSwitchPos ||
                NewRefMethod == ReferenceMethod.EndSwitchZeroPulsePos ||
                NewRefMethod == ReferenceMethod.LimitStopPos ||
                NewRefMethod == ReferenceMethod.LimitStopZeroPulsePos ||
                NewRefMethod == ReferenceMethod.RefSwitchPos ||
                NewRefMethod == ReferenceMethod.RefSwitchZeroPulsePos)
            {
                swh = mLaenge - ZeroPointOffset + TOLERANCEDISTANCE;
                swl = -ZeroPointOffset - TOLERANCEDISTANCE;
                ow = -mLaenge + ZeroPointOffset - safetyDistance;
            }
            else
            {
                swh = mLaenge - ZeroPointOffset + TOLERANCEDISTANCE;
                swl = -ZeroPointOffset - TOLERANCEDISTANCE;
                ow = ZeroPointOffset + safetyDistance;
            }

            if (CorrectWaypoints)
            {
                // The old offset is read before the new one is written, and all stored positions
                // are shifted by the difference; for example, an old offset of 50 and a new ow of
                // 30 shift them by 20.
                double OldOffset = this.GetComObjectValue<double>(ComObjectType.OFFSETREFPOSH);
                OffsetAllPositions(OldOffset - ow);
            }

            ExecuteAndMergeError(ref Ret, WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, swh));
            ExecuteAndMergeError(ref Ret, WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH, swl));
            ExecuteAndMergeError(ref Ret, WriteComObject(ComObjectType.OFFSETREFPOSH, ow));
            // CURRENTLY_SET matches no case in StartReferencing, so only the config word is
            // written and referencing starts with the method set above.
            ExecuteAndMergeError(ref Ret, StartReferencing(ReferenceDirection.CURRENTLY_SET, ForceMode));                     // Starte Referenzfahrt in die aktive Richtung
            ExecuteAndMergeError(ref Ret, WaitForReferencingOnAndThenOff(120000));

            // After referencing, the encoder offset is set and saved and the controller data is
            // saved; without an absolute encoder, the NoEncoderCommandIgnored result is merged
            // into Ret as well.
            ExecuteAndMergeError(ref Ret, SendEncoderCommand(EncoderCommand.SET_POSITION_OFFSET_AND_SAVE_PARAMETERS));
            ExecuteAndMergeError(ref Ret, SendDeviceCommandToController(IlmuCmd.SaveData));

            return Ret;
        }

        /// <summary>
        /// Asynchronous wrapper over StartReferencing with the same defaults.
        /// </summary>
        public async Task<LogErrorCodes> StartReferencingAsync(
            ReferenceDirection _ReferenceDirection = ReferenceDirection.CURRENTLY_SET,
            bool ForceMode = true
        )
            => await TaskConverter.ToTaskAsync(() => StartReferencing(_ReferenceDirection, ForceMode)).ConfigureAwait(false);

        /// <summary>
        /// Selects the referencing method from the requested direction, writes SETCONFIGWORD 512
        /// and starts referencing. It does not wait for the run to end; callers such as
        /// SetZeroPoint do that.
        /// </summary>
        public LogErrorCodes StartReferencing(
            ReferenceDirection _ReferenceDirection = ReferenceDirection.CURRENTLY_SET,
            bool ForceMode = true
        )
        {
            LogErrorCodes Ret = LogErrorCodes.OK;

            switch (_ReferenceDirection)
            {
                case ReferenceDirection.POSITIVE:
                    // A nonzero PRODNOLIMITSWITCH value selects the positive method; a zero value
                    // selects its negated form. The negative direction mirrors this with 17.
                    if (Get(ComObjectType.PRODNOLIMITSWITCH).GetValue<int>(-1) != 0)
                        Ret = WriteComObject(ComObjectType.REFERENZMETHODE, 18);     // AE abfahren -> EZPO -> Reversieren
                    else
                        Ret = WriteComObject(ComObjectType.REFERENZMETHODE, -18);    // EZPO Reversieren
                    break;

                case ReferenceDirection.NEGATIVE:
                    if (Get(ComObjectType.PRODNOLIMITSWITCH).GetValue<int>(-1) != 0)
                        Ret = WriteComObject(ComObjectType.REFERENZMETHODE, 17);     // AE abfahren -> EZPO -> Reversieren
                    else
                        Ret = WriteComObject(ComObjectType.REFERENZMETHODE, -17);    // EZPO Reversieren
                    break;

                case ReferenceDirection.NO_MOVEMENT:
                    Ret = WriteComObject(ComObjectType.REFERENZMETHODE, 34);     // Set Reference point to 0
                    break;
            }

            // The config word write and the start are merged into Ret, so a failed method write is
            // still followed by the start attempt; for CURRENTLY_SET, Ret is still OK at this
            // point.
            ExecuteAndMergeError(ref Ret, WriteComObject(ComObjectType.SETCONFIGWORD, 512));

            ExecuteAndMergeError(ref Ret, Movement_ReferenzfahrtStart(ForceMode));                     // Starte Referenzfahrt in die aktive Richtung

            return Ret;
        }

        /// <summary>
        /// Switches an individual bool function for a digital output.
        /// </summary>
        public async Task<LogErrorCodes> SetDigitalOutputAsync(DigitalOut Which, bool Value)
            => await TaskConverter.ToTaskAsync(() => SetDigitalOutput(Which, Value)).ConfigureAwait(false);

        /// <summary>
        /// Turns one digital output on or off by rewriting its 8-bit function field. Outputs are
        /// packed four per 32-bit object: 0 to 3 in DIGITALOUTFUNCTIONS, 4 to 7 in
        /// DIGITALOUTFUNCTIONS2, and so on up to 16 to 19 in DIGITALOUTFUNCTIONS5. Values above 19
        /// write nothing and return OK.
        /// </summary>
        public LogErrorCodes SetDigitalOutput(DigitalOut Which, bool Value)
        {
            LogErrorCodes Ret = LogErrorCodes.OK;
            if ((int)Which <= 3)
            {
                // The uint-to-int cast and back keep all 32 bits under C#'s default unchecked
                // conversion, including the top byte used by outputs 3, 7, 11, 15 and 19.
                int DIOut = (int)this.GetComObjectValue<uint>(ComObjectType.DIGITALOUTFUNCTIONS);
                // Clears this output's byte, then adds 12 into it when Value is true; false leaves
                // the byte at 0. Because the byte was just cleared, the addition cannot carry into
                // the next field.
                DIOut &= ~(0xFF << ((int)Which * 8));
                if (Value) DIOut += 12 << ((int)Which * 8);
                Ret = WriteComObject(ComObjectType.DIGITALOUTFUNCTIONS, (uint)DIOut);
            }
            else if ((int)Which <= 7)
            {
                int DIOut = (int)this.GetComObjectValue<uint>(ComObjectType.DIGITALOUTFUNCTIONS2);
                // Example for output 5: the shift is (5 - 4) * 8 = 8, the mask clears bits 8 to 15
                // and 12 << 8 = 3072 is added, leaving the other three outputs in
                // DIGITALOUTFUNCTIONS2 unchanged.
                DIOut &= ~(0xFF << (((int)Which - 4) * 8));
                if (Value) DIOut += 12 << (((int)Which - 4) * 8);
                Ret = WriteComObject(ComObjectType.DIGITALOUTFUNCTIONS2, (uint)DIOut);
            }
            else if ((int)Which <= 11)
            {
                int DIOut = (int)this.GetComObjectValue<uint>(ComObjectType.DIGITALOUTFUNCTIONS3);
                DIOut &= ~(0xFF << (((int)Which - 8) * 8));
                if (Value) DIOut += 12 << (((int)Which - 8) * 8);
                Ret = WriteComObject(ComObjectType.DIGITALOUTFUNCTIONS3, (uint)DIOut);
            }
            else if ((int)Which <= 15)
            {
                int DIOut = (int)this.GetComObjectValue<uint>(ComObjectType.DIGITALOUTFUNCTIONS4);
                DIOut &= ~(0xFF << (((int)Which - 12) * 8));
                if (Value) DIOut += 12 << (((int)Which - 12) * 8);
                Ret = WriteComObject(ComObjectType.DIGITALOUTFUNCTIONS4, (uint)DIOut);
            }
            else if ((int)Which <= 19)
            {
                int DIOut = (int)this.GetComObjectValue<uint>(ComObjectType.DIGITALOUTFUNCTIONS5);
                DIOut &= ~(0xFF << (((int)Which - 16) * 8));
                if (Value) DIOut += 12 << (((int)Which - 16) * 8);
                Ret = WriteComObject(ComObjectType.DIGITALOUTFUNCTIONS5, (uint)DIOut);
            }

            return Ret;
        }

        /// <summary>
        /// Sets an analog output to the given constant voltage. Values are automatically limited to -10V to +10V.
        /// </summary>
        public async Task<LogErrorCodes> SetAnalogOutputAsync(AnalogOut Which, double Voltage)
            => await TaskConverter.ToTaskAsync(() => SetAnalogOutput(Which, Voltage)).ConfigureAwait(false);

        /// <summary>
        /// Writes 9 to the output's function object before the voltage; only the result of the
        /// voltage write is returned. Outputs other than Amon0 and Amon1 write nothing and return
        /// OK.
        /// </summary>
        public LogErrorCodes SetAnalogOutput(AnalogOut Which, double Voltage)
        {
            LogErrorCodes Ret = LogErrorCodes.OK;
            // Clamps to ±10 V: 12.5 becomes 10 and -11 becomes -10.
            Voltage = Math.Min(10, Math.Max(-10, Voltage));

            if (Which == AnalogOut.Amon0)
            {
                WriteComObject(ComObjectType.FUNCTIONAOUT0, (uint)9);
                Ret = WriteComObject(ComObjectType.FIXEDVOLTAGEAOUT0, Voltage);
            }
            else if (Which == AnalogOut.Amon1)
            {
                WriteComObject(ComObjectType.FUNCTIONAOUT1, (uint)9);
                Ret = WriteComObject(ComObjectType.FIXEDVOLTAGEAOUT1, Voltage);
            }

            return Ret;
        }

        /// <summary>
        /// Overrides the measured value of the Digital Input Bit and overwrites the measured input with the set value. This command can be used for function tests.
        /// </summary>
        public async Task<LogErrorCodes> SimulateDigitalInputAsync(DigitalIn Which, bool Value)
            => await TaskConverter.ToTaskAsync(() => SimulateDigitalInput(Which, Value)).ConfigureAwait(false);

        public LogErrorCodes SimulateDigitalInput(DigitalIn Which, bool Value)
        {
            // Read-modify-write of the SIMULATEDDIN word: (int)Which is passed as the bit index to
            // Set or Unset, and the resulting word is written back.
            uint DIn = this.GetComObjectValue<uint>(ComObjectType.SIMULATEDDIN);
            if (Value) DIn = DIn.Set((int)Which);
            else DIn = DIn.Unset((int)Which);
            return WriteComObject(ComObjectType.SIMULATEDDIN, DIn);
        }

        /// <summary>
        /// Overrides the measured value of the Digital Input Bit and overwrites the measured input with the set value. This command can be used for function tests.
        /// </summary>
        public async Task<LogErrorCodes> SimulateDigitalInputAsync(uint Bitmask)
            => await TaskConverter.ToTaskAsync(() => SimulateDigitalInput(Bitmask)).ConfigureAwait(false);

        /// <summary>
        /// Replaces the whole simulated input word with Bitmask, unlike the per-input overload,
        /// which starts from the stored value.
        /// </summary>
        public LogErrorCodes SimulateDigitalInput(uint Bitmask)
            => WriteComObject(ComObjectType.SIMULATEDDIN, Bitmask);

        /// <summary>
        /// Overrides the measured value of the determined input voltage and overrides the measured input with the set value. This command can be used for function tests. The set voltage must be within the range of -10V to +10V.
        /// </summary>
        public async Task<LogErrorCodes> SimulateAnalogInputAsync(AnalogIn Which, double Voltage)
            => await TaskConverter.ToTaskAsync(() => SimulateAnalogInput(Which, Voltage)).ConfigureAwait(false);

        public LogErrorCodes SimulateAnalogInput(AnalogIn Which, double Voltage)
        {
            LogErrorCodes Ret = LogErrorCodes.OK;
            // Same ±10 V clamp as the analog outputs; inputs other than Ain0 and Ain1 write
            // nothing and return OK.
            Voltage = Math.Min(10, Math.Max(-10, Voltage));

            if (Which == AnalogIn.Ain0)
                Ret = WriteComObject(ComObjectType.SIMULATEDAIN0, Voltage);
            else if (Which == AnalogIn.Ain1)
                Ret = WriteComObject(ComObjectType.SIMULATEDAIN1, Voltage);

            return Ret;
        }

        #region Private functions
        /// <summary>
        /// Fetches one pair of raw telegram strings from the connection and forwards them through
        /// TelegramDataSend; returns true only when GetTelegramData reports 1.
        /// </summary>
        bool ReadTelegramData()
        {
            string dataFromSPS = "";
            string dataToSPS = "";

            int didRead = Connection.GetTelegramData(ref dataFromSPS, ref dataToSPS);

            // The event is raised whenever either string has text, even when didRead is not 1; a
            // blank side is filled with an empty TelegramStructure.
            if (!string.IsNullOrWhiteSpace(dataFromSPS) || !string.IsNullOrWhiteSpace(dataToSPS))
            {
                var telegramPackage = new TelegramPackage();
                if (!string.IsNullOrWhiteSpace(dataFromSPS))
                {
                    ProfiBusTelegramType type = ProfiBusTelegramType.Receive0;
                    // The prefix selects the telegram type: E1 to E3 map to Receive1 to Receive3,
                    // and any other text maps to Receive0; the send side does the same with F1 to
                    // F3 and Send0.
                    if (dataFromSPS.StartsWith("E1")) type = ProfiBusTelegramType.Receive1;
                    else if (dataFromSPS.StartsWith("E2")) type = ProfiBusTelegramType.Receive2;
                    else if (dataFromSPS.StartsWith("E3")) type = ProfiBusTelegramType.Receive3;

                    telegramPackage.TelegramFromSPS = ConvertToTelegramStructure(type, dataFromSPS);

                    LogEvent($"TG Read: {dataFromSPS}", 0, LogType.DIAGNOSTICS);
                }
                else
                    telegramPackage.TelegramFromSPS = new TelegramStructure();

                if (!string.IsNullOrWhiteSpace(dataToSPS))
                {
                    ProfiBusTelegramType type = ProfiBusTelegramType.Send0;
                    if (dataToSPS.StartsWith("F1")) type = ProfiBusTelegramType.Send1;
                    else if (dataToSPS.StartsWith("F2")) type = ProfiBusTelegramType.Send2;
                    else if (dataToSPS.StartsWith("F3")) type = ProfiBusTelegramType.Send3;

                    telegramPackage.TelegramFromController = ConvertToTelegramStructure(type, dataToSPS);
                    LogEvent($"TG Send: {dataToSPS}", 0, LogType.DIAGNOSTICS);
                }
                else
                    telegramPackage.TelegramFromController = new TelegramStructure();

                // The null-conditional call skips the event when nobody is subscribed.
                TelegramDataSend?.Invoke(this, telegramPackage);
            }


            if (didRead == 1)
            {
                return true;
            }
            else
            {
                // A failed read on a connection that is neither RS232 nor USB unsubscribes from
                // telegrams and logs that telegram data needs a serial connection; a failed serial
                // read only returns false.
                if (ConnectInfo.ConnectMethod != ComDeviceType.RS232 && ConnectInfo.ConnectMethod != ComDeviceType.USB)
                {
                    UnsubscribeFromTelegram();
                    LogEvent("Telegram Data can only be read with a serial connection.", 52, LogType.SENDRECEIVE);
                }
                return false;
            }
        }
        #endregion
        #endregion
    }
}
