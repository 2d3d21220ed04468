using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using item.Products;
using item.Shared.OS;

namespace item.EvsaLin;

/// <summary>
/// Contains all controller communication and calculation/unit conversion logic.
/// </summary>
/// <remarks>
/// Create a new instance for every device that's added.
/// </remarks>
public sealed partial class ControllerCore : IControllerCore, IDisposable
{
    /// <summary>
    /// Does the Messfahrt.
    /// </summary>
    /// <returns></returns>
    private LogErrorCodes Movement_DoMessfahrt(bool ForceMode)
    {
        // The whole calibration runs synchronously on the calling thread and polls the controller
        // every 25 ms until the step machine returns to None or AbortMessfahrt is set. Return
        // values: MessfahrtAlreadyStarted if a run is in progress, MovementFailed_WrongMode when
        // the drive is not in positioning mode and ForceMode is false, and OK after the loop ends,
        // including stops through MessfahrtStop.
        try
        {
            if (MessfahrtState != MessfahrtStep.None)
            {
                return LogErrorCodes.MessfahrtAlreadyStarted;
            }

            // Both values are captured before anything is written so the loop exit and the error
            // paths can put the following-error filter time and the clearance selector back.
            double OrgSchleppFilter = GetComObjectValue<double>(ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT);
            uint OrgClearance = GetComObjectValue<uint>(ComObjectType.REGLERFREIGABESELECTOR);
            MessfahrtState = MessfahrtStep.RequestedStart;
            AbortMessfahrt = false;

            double Z_Actual = 0;
            double Z_LastChanged = 0;
            bool StartedReferenceFlagReceived = false;
            bool FinishedReferenceFlagReceived = false;
            bool ReferenceEndDetected = false;
            double Velocity;
            DateTime DateTime_Timeout = DateTime.UtcNow;
            DateTime DateTime_PMLAktiv = DateTime.UtcNow;
            DateTime DateTime_RefEnd = DateTime.UtcNow;

            double MaxPosEndSwitch = 0;
            double MaxNegEndSwitch = 0;
            double PosEndSwitch = 0;
            double RefSwitchPosition = 0;
            int NumberMessfahrt = 0;
            double totalDistance = 0;
            int SumMessfahrt = 0;
            bool InitialSmallStep = false;
            double BiggestZ = 0;
            double SafeArea = SECURITYDISTANCE_LIMITSWITCH;

            // MessfahrtStop sets AbortMessfahrt and resets the state to None, so any stop ends the
            // loop after the current pass.
            while (MessfahrtState != MessfahrtStep.None && !AbortMessfahrt)
            {
                Thread.Sleep(25);
                StatusWord Status = (StatusWord)GetComObjectValue<uint>(ComObjectType.STATUSWORD);

                double LastZ = Z_Actual;
                Z_Actual = GetComObjectValue<double>(ComObjectType.POSACTUAL);
                Velocity = GetComObjectValue<double>(ComObjectType.SPEEDACTUAL);

                // If position has changed, record time of last change and
                // position of last change.
                if ((Math.Abs(Z_Actual - Z_LastChanged) > 0.01) && (Math.Abs(Velocity) > 0.25))
                {
                    DateTime_PMLAktiv = DateTime.UtcNow;
                    // LastZ is stored, not Z_Actual, so Z_LastChanged trails by one poll and the
                    // 0.01 threshold is compared against the previous sample.
                    Z_LastChanged = LastZ;
                }

                // Get the time since the current step started and since the last movement
                double sinceStateStart_ms = (DateTime.UtcNow - DateTime_Timeout).TotalMilliseconds;
                // The reference-start steps set DateTime_PMLAktiv to MinValue, so this value is
                // very large until the first detected movement.
                double timeSinceLastMove_ms = (DateTime.UtcNow - DateTime_PMLAktiv).TotalMilliseconds;

                // Read in the new input states
                uint Inputs = GetComObjectValue<uint>(ComObjectType.DIGITALINPUTS) >> 1;

                // Control messfahrt
                if ((MessfahrtState > MessfahrtStep.Preparation) && (!Status.HasFlag(StatusWord.EndstufeAktiv)))
                {
                    // Once preparation is done, a dropped output stage means the drive was
                    // disabled externally or by a fault, so the run stops with STOPPED.
                    MessfahrtStop(MovementStatus.STOPPED);
                    break;
                }

                switch (MessfahrtState)
                {
                    // ==============================
                    // Start requested
                    // ==============================
                    case MessfahrtStep.RequestedStart:
                        {
                            MessfahrtState++;
                            DateTime_Timeout = DateTime.UtcNow;
                        }
                        break;

                    // ==============================
                    // Check status and set MESSFARHT speed
                    // ==============================
                    case MessfahrtStep.Preparation:
                        {
                            // if pre-messfahrt control word not cleared, then clear that.
                            uint config224 = GetComObjectValue<uint>(ComObjectType.CONFIGWORD224);
                            // While bit 8 is set, this pass only clears it. The enable and mode
                            // checks run on a later 25 ms pass against the rewritten word.
                            if((config224 & (1 << 8)) != 0)
                            {
                                // Clear bit 8. BitMask is 0xFFFFFEFF (4294967039)
                                WriteComObject(ComObjectType.CONFIGWORD224, config224 & 4294967039);
                            }
                            else
                            {
                                // Do not start 'Messfahrt' if amplifier is already in use by any reason.
                                if (!Status.HasFlag(StatusWord.EndstufeAktiv))
                                {
                                    // Controller is not in use - enable it
                                    uint clearance = GetComObjectValue<uint>(ComObjectType.REGLERFREIGABESELECTOR);
                                    // Selector 1 needs digital input 5 to be set before a software
                                    // enable can work. Selector 17 accepts it directly.
                                    if (((clearance == 1) && IsDinEnabled(5)) || (clearance == 17))
                                    {
                                        WriteComObject(ComObjectType.REGLERFREIGABE, 0x01u);

                                        // Give some time to controller to activate the output and update its status.
                                        Thread.Sleep(TRANSMISSION_TIMEOUT);
                                    }
                                    else if (CurrentController.Series == "BL" && clearance != 17)
                                    {
                                        // Only the selector is changed here. The enable itself is
                                        // retried on a following pass, still inside the 1000 ms
                                        // preparation timeout.
                                        SetClearanceSelector(ReglerFreigabeSelector.OnlyPC);
                                    }
                                    else
                                    {
                                        MessfahrtStop(MovementStatus.NOENABLE);
                                        LogEvent("DoMessfahrt - Unable to enable controller, please do so manually.", 2, Shared.Logger.LogType.Error);
                                    }
                                }
                                // erneuter check, ob vorher aktiviert wurde
                                else if (GetComObjectValue<uint>(ComObjectType.BETRIEBSART) != (uint)BetriebsArt.Positioning)
                                {
                                    if (ForceMode)
                                    {
                                        WriteComObject(ComObjectType.BETRIEBSART, (uint)BetriebsArt.Positioning);
                                    }
                                    else
                                    {
                                        // This returns without restoring the filter time or
                                        // clearance selector. MessfahrtState is reset to
                                        // None, so a later call can start again.
                                        MessfahrtState = MessfahrtStep.None;
                                        return LogErrorCodes.MovementFailed_WrongMode;
                                    }
                                    WaitForOperatingModeToggle(ControllerCore.TRANSMISSION_TIMEOUT, BetriebsArt.Positioning);
                                }
                                else
                                {
                                    // Melde die Software Endschalter auf den HW Endschalter-Abstand
                                    double HWEndLimit = Math.Max(100000, Math.Abs(GetComObjectValue<double>(ComObjectType.POSACTUAL)) * 2);
                                    WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH, -HWEndLimit);
                                    WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, HWEndLimit);

                                    MessfahrtSpeed = GetComObjectValue<double>(ComObjectType.REFSPEED);

                                    SafeArea = CalculateAndSetSecurityDistance();

                                    // Set the position pointer to a known and unused area of RAM
                                    WriteComObject(ComObjectType.POSITIONPOINTER, MAXRAMCACHE + 2, ComObjectType.POSITIONSPEED, MessfahrtSpeed);

                                    // Load up the local copy into the RAM
                                    lock (PointerAccessLocker)
                                    {
                                        // Written again inside the lock so no other pointer access
                                        // can redirect POSITIONPOINTER between selecting the
                                        // record and filling it.
                                        WriteComObject(ComObjectType.POSITIONPOINTER, MAXRAMCACHE + 2, ComObjectType.POSITIONSPEED, MessfahrtSpeed);
                                        WriteComObject(ComObjectType.POSITIONPOINTER, MAXRAMCACHE + 0, ComObjectType.POSITIONCONTROLWORD, 0);
                                        WriteComObject(ComObjectType.POSITIONENDH, 100.0);
                                        WriteComObject(ComObjectType.POSITIONSPEED, MessfahrtSpeed);
                                        WriteComObject(ComObjectType.POSITIONENDSPEED, 0.0);
                                        WriteComObject(ComObjectType.POSITIONACCEL, 1000.0);
                                        WriteComObject(ComObjectType.POSITIONDECEL, 1000.0);
                                        WriteComObject(ComObjectType.POSITIONRESTWEGTRIGGER, 0.0);
                                        WriteComObject(ComObjectType.POSITIONRUCKFREI, 0x05);
                                        WriteComObject(ComObjectType.POSITIONCONTROLWORD2, 0x0000);

                                        /* Perform an entire limit to limit reference move that should of course stop at the respective end switch and
                                         * get distance to zero to both limits. This is better to be done outside the Motion Program, because the
                                         * motion program abort timeout might be too short for the length of the rail.*/
                                        WriteComObject(ComObjectType.REFSUCHBEREICHH, HWEndLimit);

                                        // A short filter and a ±5 following-error window make
                                        // blocking at a hard end register quickly as an error.
                                        WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT, 150);
                                        WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERNEGH, -5.0);
                                        WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERPOSH, 5.0);
                                    }
                                    // Go to the next command
                                    MessfahrtState = MessfahrtStep.StartRefPass;
                                    DateTime_Timeout = DateTime.UtcNow;
                                    // This break leaves the switch early and skips the preparation
                                    // timeout check for this pass.
                                    break;
                                }
                            }

                            // Check for abort (timeout)
                            if (sinceStateStart_ms > 1000)
                            {
                                // Timeout while preparing movement
                                // Something is wrong with the communication so we cannot move
                                // Or the initial state is not "Resetted" tells us at least that
                                MessfahrtStop(MovementStatus.NOSWITCH);
                                LogEvent("DoMessfahrt - Timeout while preparing the operation. Unable to set values.",
                                    53, Shared.Logger.LogType.Error);
                            }
                        }
                        break;

                    // ==============================
                    // Start RefPos
                    // ==============================
                    case MessfahrtStep.StartRefPass:
                        {
                            // enable software limit control
                            WriteComObject(ComObjectType.SETCONFIGWORD, 0x0200);

                            // Even passes (0 and 2) use reference method ±17 and odd passes use
                            // ±18, so consecutive passes travel in opposite directions. The sign
                            // follows PRODNOLIMITSWITCH, and -1 is read as "limit switch present".
                            if (NumberMessfahrt % 2 == 0)
                            {
                                // typically 'Homing' is to the left from 'zero reference' at the right of the Cam and Guide rail.
                                WriteComObject(ComObjectType.OFFSETREFPOSH, 1.0);
                                if (Get(ComObjectType.PRODNOLIMITSWITCH).GetValue<int>(-1) != 0)
                                {
                                    WriteComObject(ComObjectType.REFERENZMETHODE, 17);
                                }
                                else
                                {
                                    WriteComObject(ComObjectType.REFERENZMETHODE, -17);
                                }
                            }
                            else
                            {
                                // Typically 'going home is to the right, to the 'zero reference' point.
                                WriteComObject(ComObjectType.OFFSETREFPOSH, -1.0);
                                if (Get(ComObjectType.PRODNOLIMITSWITCH).GetValue<int>(-1) != 0)
                                {
                                    WriteComObject(ComObjectType.REFERENZMETHODE, 18);
                                }
                                else
                                {
                                    WriteComObject(ComObjectType.REFERENZMETHODE, -18);
                                }
                            }

                            // initialize current data for movement and flags
                            BiggestZ = 0;
                            InitialSmallStep = false;
                            // MaxPosEndSwitch starts at MaxValue so the first sample always
                            // replaces it.
                            MaxPosEndSwitch = double.MaxValue;

                            StartedReferenceFlagReceived = false;
                            FinishedReferenceFlagReceived = false;
                            // MinValue makes timeSinceLastMove_ms huge, so start detection waits
                            // for the status flag, a real movement or 1500 ms.
                            DateTime_PMLAktiv = DateTime.MinValue;

                            Movement_ReferenzfahrtStart(ForceMode);

                            // continue to monitor/control the process
                            MessfahrtState = MessfahrtStep.WaitForRefCompletion;
                            DateTime_Timeout = DateTime.UtcNow;
                        }
                        break;

                    // ==============================
                    // Wait for RefMove completion
                    // ==============================
                    case MessfahrtStep.WaitForRefCompletion:

                        // A reference flag has not been received, check for it
                        if (!StartedReferenceFlagReceived && !FinishedReferenceFlagReceived)
                        {
                            // first wait until references move starts.
                            if (Status.HasFlag(StatusWord.ReferenceFahrtAktiv)
                                || timeSinceLastMove_ms < 500
                                || sinceStateStart_ms > 1500)
                            {
                                // The start is assumed when the status flag appears, when recent
                                // movement is seen, or after 1500 ms, so a flag that is missed
                                // between polls does not stall the step.
                                StartedReferenceFlagReceived = true;// Reference Flag was turned on
                                ReferenceEndDetected = false; // Reference Flag hasn't been turned off
                                DateTime_PMLAktiv = DateTime.UtcNow; // Save time at last change to zero
                            }
                        }
                        else
                        {
                            // check for finished refernce part.
                            if (!FinishedReferenceFlagReceived)
                            {
                                double currentZ = Math.Abs(Z_Actual);
                                if (currentZ >= BiggestZ)
                                {
                                    BiggestZ = currentZ;
                                    MaxPosEndSwitch = currentZ;
                                }
                                else
                                {
                                    // Once |Z| has dropped below its peak, the drive is coming
                                    // back from the switch. From then on MaxPosEndSwitch follows
                                    // the lowest |Z| that is still above SafeArea and above half
                                    // the peak, which captures the stop position after the
                                    // backoff.
                                    InitialSmallStep = true;
                                }

                                if ((InitialSmallStep && (currentZ < MaxPosEndSwitch) && (currentZ > SafeArea))
                                    && (currentZ > BiggestZ * 0.5))
                                {
                                    MaxPosEndSwitch = currentZ;
                                }

                                // An edge is a change from the previous poll together with the new
                                // level. Input 0x40 is recorded on its falling edge, and 0x80 and
                                // the reference switch on their rising edge.
                                uint changedInputs = (Inputs ^ LastInputs);
                                if (((changedInputs & 0x40) != 0) && ((Inputs & 0x40) == 0))
                                {
                                    MaxNegEndSwitch = Z_Actual;
                                }
                                if (((changedInputs & 0x80) != 0) && ((Inputs & 0x80) != 0))
                                {
                                    PosEndSwitch = Z_Actual;
                                }
                                int refSwitchFlag = GetComObjectValue<int>(ComObjectType.DIGINREFSWITCH) >> 1;
                                if ((changedInputs & refSwitchFlag) != 0 && ((Inputs & refSwitchFlag) != 0))
                                {
                                    RefSwitchPosition = Z_Actual;
                                }

                                if (!Status.HasFlag(StatusWord.ReferenceFahrtAktiv))
                                {
                                    // Wait between 0.25 seconds and 10 seconds after reference move
                                    // has finished before ending the reference move
                                    if (!ReferenceEndDetected)
                                    {
                                        ReferenceEndDetected = true;
                                        DateTime_RefEnd = DateTime.UtcNow;
                                    }

                                    // check until 250 ms after last movement or 10s time out.
                                    if (timeSinceLastMove_ms > 250 || (DateTime.UtcNow - DateTime_RefEnd).TotalMilliseconds > 10000)
                                    {
                                        // Controller RefMove has finished, move on
                                        StartedReferenceFlagReceived = false;
                                        FinishedReferenceFlagReceived = true;
                                    }
                                }
                            }
                            else
                            {
                                // ensure we capture the max position.
                                if (Math.Abs(Z_Actual) > BiggestZ)
                                {
                                    BiggestZ = Math.Abs(Z_Actual);
                                }

                                // run until all counts are done.
                                if (!HasError)
                                {
                                    // NumberMessfahrt 0 Refpos (fwd), 1 RetNeg (back), 2 Refpos (fwd), start is done.
                                    if (NumberMessfahrt > 0)
                                    {
                                        // Pass 0 only moves to a known end, so it is excluded.
                                        // Passes 1 and 2 each add the measured span plus 2. For
                                        // example, spans 498 and 500 give totalDistance = 1002 and
                                        // SumMessfahrt = 2.
                                        totalDistance += (MaxPosEndSwitch + 2);
                                        SumMessfahrt++;
                                    }

                                    // after third run (0,1,2), return to end switch and prepare for messfahrt.
                                    NumberMessfahrt++;
                                    if (NumberMessfahrt < 3)
                                    {
                                        MessfahrtState = MessfahrtStep.StartRefPass;
                                    }
                                    else
                                    {
                                        MessfahrtState = MessfahrtStep.StartReturnToNegativeLimit;
                                    }
                                    DateTime_Timeout = DateTime.UtcNow;
                                    // The break skips the timeout check, so the next step starts
                                    // with a fresh DateTime_Timeout.
                                    break;
                                }
                                else
                                {
                                    // Error detected, end here.
                                    MessfahrtStop(MovementStatus.ERROR);
                                }
                            }
                        }

                        // Check for timeout
                        if ((timeSinceLastMove_ms > 2000) && (sinceStateStart_ms > 2000))
                        {
                            // Something has gone badly wrong
                            MessfahrtStop(MovementStatus.NOSWITCH);
                            LogEvent("DoMessfahrt - Timeout while waiting for RefPositive completion.",
                                53, Shared.Logger.LogType.Error);
                        }
                        break;

                    // ==============================
                    // Start RetNeg
                    // ==============================
                    case MessfahrtStep.StartReturnToNegativeLimit:

                        // Set the reference offset to the security distance

                        WriteComObject(ComObjectType.OFFSETREFPOSH, SafeArea);

                        // kein PMC erlaubt
                        WriteComObject(ComObjectType.SETCONFIGWORD, 0x0200);

                        // We should be close to the pos endswitch, so pick the return refmode to go back to the neg endswitch
                        if (Get(ComObjectType.PRODNOLIMITSWITCH).GetValue<int>(-1) != 0)
                        {
                            WriteComObject(ComObjectType.REFERENZMETHODE, 17);
                        }
                        else
                        {
                            WriteComObject(ComObjectType.REFERENZMETHODE, -17);
                        }

                        // Clear the ref start/end flag variables
                        StartedReferenceFlagReceived = false;
                        FinishedReferenceFlagReceived = false;
                        DateTime_PMLAktiv = DateTime.MinValue;

                        Movement_ReferenzfahrtStart(ForceMode);

                        // continue to monitor the return move
                        MessfahrtState = MessfahrtStep.WaitForNegativeLimitAndCleanup;
                        DateTime_Timeout = DateTime.UtcNow;
                        break;

                    // ==============================
                    // Wait for RetNeg completion
                    // ==============================
                    case MessfahrtStep.WaitForNegativeLimitAndCleanup:

                        // A positive reference flag has not been received, check for it
                        if (!StartedReferenceFlagReceived && !FinishedReferenceFlagReceived)
                        {
                            // Check to see if the RefMove flag is set, or if not then check time
                            // waited since last change, or if not then check time from start of
                            // refmove
                            if (Status.HasFlag(StatusWord.ReferenceFahrtAktiv)
                                || timeSinceLastMove_ms < 500
                                || sinceStateStart_ms > 1500)
                            {
                                // Reference Flag was turned on - Save flag handling
                                StartedReferenceFlagReceived = true;
                                // Reference Flag hasn't been turned off
                                ReferenceEndDetected = false;
                                // Save time at last change to zero
                                DateTime_PMLAktiv = DateTime.UtcNow;
                            }
                        }
                        else
                        {
                            // Movement active flag is set, so wait for it to clear
                            if (!FinishedReferenceFlagReceived)
                            {
                                // Check if the RefPos flag has disappeared, and wait a bit
                                if (!Status.HasFlag(StatusWord.ReferenceFahrtAktiv))
                                {
                                    if (!ReferenceEndDetected)
                                    {
                                        // Remember when the reference move has ended
                                        ReferenceEndDetected = true;
                                        DateTime_RefEnd = DateTime.UtcNow;
                                    }

                                    // check until 250 ms after last movement or 10s time out.
                                    if (timeSinceLastMove_ms > 250 || (DateTime.UtcNow - DateTime_RefEnd).TotalMilliseconds > 10000)
                                    {
                                        // Controller RefMove has finished, move on
                                        StartedReferenceFlagReceived = false;
                                        FinishedReferenceFlagReceived = true;
                                    }
                                }
                            }
                            else
                            {
                                // Restore the default jog speed
                                SetDefaultTippSpeed();

                                // We are back at the start, get final statistics
                                double totalDistance_local = totalDistance / SumMessfahrt;
                                double DistanceToMove = totalDistance_local - SafeArea * 2;

                                if (!HasError && DistanceToMove > 0)
                                {
                                    WriteComObject(ComObjectType.TOTALDISTANCE, totalDistance_local);
                                    WriteComObject(ComObjectType.USABLEDISTANCE, DistanceToMove);

                                    WriteComObject(ComObjectType.HWENDSWITCH0, MaxNegEndSwitch);
                                    WriteComObject(ComObjectType.HWENDSWITCH1, PosEndSwitch);
                                    WriteComObject(ComObjectType.HWREFSWITCH, RefSwitchPosition);

                                    // Set the SW endswitch limits to the HW endswitches
                                    WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH, -TOLERANCEDISTANCE);
                                    // Continuing the example, the software range becomes -5 .. 481
                                    // - 10 + 5 = 476, which is the usable stroke plus
                                    // TOLERANCEDISTANCE on each side relative to the new zero.
                                    WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, DistanceToMove - SafeArea + TOLERANCEDISTANCE);

                                    // Up the reference move timeout
                                    WriteComObject(ComObjectType.REFSUCHBEREICHH, totalDistance_local + 100);

                                    SendEncoderCommand(EncoderCommand.SET_POSITION_OFFSET_AND_SAVE_PARAMETERS);
                                    MessfahrtStop(MovementStatus.NORMALEND);
                                    DateTime_Timeout = DateTime.UtcNow;

                                    LogEvent("DoMessfahrt - Completed with " + CurrentErrorCodes.Count + " errors.",
                                        (int)LogErrorCodes.OK, Shared.Logger.LogType.Information);
                                    // This break leaves the switch. MessfahrtStop has already set
                                    // None, so the loop ends and the originals are restored there.
                                    break;
                                }
                                else
                                {
                                    string errors = string.Join(" | ", CurrentErrorCodes);
                                    LogEvent("DoMessfahrt - Aborted with " + CurrentErrorCodes.Count + " errors and UsableDistance of " +
                                        DistanceToMove.ToString("0.0") + (string.IsNullOrWhiteSpace(errors) ? "" : " Error: " + errors), 3, Shared.Logger.LogType.Error);
                                    MessfahrtStop(MovementStatus.ERROR);

                                    WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT, OrgSchleppFilter);
                                    SetClearanceSelector((ReglerFreigabeSelector)OrgClearance);
                                    return LogErrorCodes.MovementAbortedForError;
                                }
                            }
                        }

                        // Check for timeout
                        if ((timeSinceLastMove_ms > 2000) && (sinceStateStart_ms > 2000))
                        {
                            // Something has gone badly wrong
                            MessfahrtStop(MovementStatus.NOSWITCH);
                            LogEvent("DoMessfahrt - Timeout while waiting for ReturnToZero completion.",
                                53, Shared.Logger.LogType.Error);

                            // Restore the original values
                            WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT, OrgSchleppFilter);
                            SetClearanceSelector((ReglerFreigabeSelector)OrgClearance);
                            return LogErrorCodes.MessfahrtTimeout;
                        }
                        break;
                }

                LastInputs = Inputs;
            }
            WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT, OrgSchleppFilter);
            // Restore the clearance selector
            SetClearanceSelector((ReglerFreigabeSelector)OrgClearance);

            return LogErrorCodes.OK;
        }
        catch (Exception ex)
        {
            // disable driver clearance when aborted.
            WriteComObject(ComObjectType.REGLERFREIGABE, 0x2u);
            MessfahrtStop(MovementStatus.EXCEPTION);
            this.MovementMode = MovementMode.NormalStop;
            this.MovementActive = false;

            LogEvent("DoMessfahrt - Aborted due to exception!", 30,
                Shared.Logger.LogType.Error, ex);

            return LogErrorCodes.MovementAbortedForException;
        }
    }

    /// <summary>
    /// Besides ending the loop and publishing the status, this writes 0x26 to REGLERFREIGABE
    /// whenever status bit 0x0800 is set.
    /// </summary>
    private void MessfahrtStop(MovementStatus Status)
    {
        AbortMessfahrt = true;
        SetMovementStatus(Status);
        MessfahrtState = MessfahrtStep.None;
        if ((GetComObjectValue<uint>(ComObjectType.STATUSWORD) & 0x0800) != 0)
        {
            WriteComObject(ComObjectType.REGLERFREIGABE, 0x26u);
        }
    }

    /// <summary>
    /// Prepares torque-controlled operation. The mode check and mode change are made first, so that
    /// the setpoint routing written afterwards applies in torque mode. Returns
    /// MovementFailed_WrongMode without touching anything when ForceMode is false.
    /// </summary>
    private LogErrorCodes DrehmomentPrepare(bool ForceMode)
    {
        // if controller isn't in Torque mode, set it
        if (Get(ComObjectType.BETRIEBSART).GetValue<uint>(-1) != (uint)BetriebsArt.ControlledByTorque)
        {
            if (ForceMode)
            {
                WriteComObject(ComObjectType.BETRIEBSART, (uint)BetriebsArt.ControlledByTorque);
            }
            else
            {
                return LogErrorCodes.MovementFailed_WrongMode;
            }

            WaitForOperatingModeToggle(ControllerCore.TRANSMISSION_TIMEOUT, BetriebsArt.ControlledByTorque);
        }

        // Select the torque setpoint source
        ComObject obj = Get(ComObjectType.TORQUESELECTORA);
        // The second argument is false, so the value is only stored locally and is then sent
        // explicitly on the next line.
        obj.SetValue(1, false);
        SendComObjectToController_Internal(obj);

        // Set the speed limit if it's enabled
        if (ComObjects[ComObjectType.DREHZAHLGRENZE].GetValue<double>(-1) != 0)
        {
            // Set it up so the speed command is brings the motor to the
            // set speed and holds it there

            // If the setpoint matrix isn't set correctly
            if (Get(ComObjectType.TORQUESELECTIONMATRIX).GetValue<uint>(-1) != 18)
            {
                // Change it
                WriteComObject(ComObjectType.TORQUESELECTIONMATRIX, 18);
            }

            // Ref mux for speed is set to 3
            WriteComObject(ComObjectType.REFMUX10, 3);

            // Set the setpoint selector on the torque module
            obj = Get(ComObjectType.TORQUESELECTORB);
            obj.SetValue(0, false);
            SendComObjectToController_Internal(obj);

            // Get the speed limit, the adjust it so that it's set correctly for
            // what direction we're going
            double Drehzahl = ComObjects[ComObjectType.DREHZAHLGRENZE].GetValue<double>(-1);
            // If we're going negative counts..
            if (SollDrehmoment < 0)
            {
                // Negate the limit
                Drehzahl = -Drehzahl;
            }

            // Write the speed command
            WriteComObject(ComObjectType.DREHZAHLSOLLWERT, Drehzahl);
        }
        else
        {
            // Next activate the torque drive
            // Set the speed limit to zero
            WriteComObject(ComObjectType.DREHZAHLSOLLWERT, 0);
            // With no speed limit, matrix 16 is used together with a zero speed setpoint instead
            // of the speed-limited routing 18.
            WriteComObject(ComObjectType.TORQUESELECTIONMATRIX, 16);
        }

        // Activate control
        uint statusWord = ComObjects[ComObjectType.STATUSWORD].GetValue<uint>(-1);
        // The controller is enabled only if status bit 0x0002 is clear, so an already active drive
        // is not sent a second enable.
        if ((statusWord & 0x0002) == 0x0000)
        {
            // Enable the controller
            WriteComObject(ComObjectType.REGLERFREIGABE, 0x01u);
        }

        return LogErrorCodes.OK;
    }

    /// <summary>
    /// Recalculate total constant and write to the controller.
    /// </summary>
    private void WriteTotalFeedConstant()
    {
        // A zero feed constant would divide by zero below, so it falls back to 100.
        if (TotalFeedConstant == 0)
        {
            TotalFeedConstant = 100;
        }
        // 'full' precision value for user values if nice value, nice number in controller for other cases.
        // Precise value for all internal actions.
        int numerator;
        int divisor;
        // check if value is 'nice'.
        if (TotalFeedConstant - (int)TotalFeedConstant == 0)
        {
            // full precision for practical numbers (watch overflow on 2147)
            numerator = 1;
            // Whole values map exactly, for example a feed constant of 200 gives 1/200. The int
            // cast limits this path to about 2.1e9.
            divisor = (int)(TotalFeedConstant);
        }
        else
        {
            // Give controller as many digits as we can, might not help in most cases.
            numerator = (int)(10000000 / TotalFeedConstant);
            divisor = 10000000;
        }

        WriteComObject(ComObjectType.POSNUMERATOR, numerator);
        WriteComObject(ComObjectType.POSDIVISOR, divisor);

        // Speed and acceleration use 60 times the position numerator with the same divisor.
        // Example: 1/200 becomes 60/200.
        numerator *= 60;
        WriteComObject(ComObjectType.SPEEDNUMERATOR, numerator);
        WriteComObject(ComObjectType.SPEEDDIVISOR, divisor);

        WriteComObject(ComObjectType.ACCELNUMERATOR, numerator);
        WriteComObject(ComObjectType.ACCELDIVISOR, divisor);
    }

    internal void CalculateTotalFeedConstant()
    {
        // Motion type 0 uses a feed constant of 1. Any other type divides the unit's feed constant
        // by the gearbox reduction, for example 200 / 2 = 100.
        TotalFeedConstant = Get(ComObjectType.MOTIONTYPE).GetValue<uint>(-1) == 0
            ? 1.0
            : (double)CurrentILMU.FeedConstant / CurrentGearbox.GearReduction;
    }

    /// <summary>
    /// Raises a change event for every object whose displayed value depends on position scaling, so
    /// listeners re-read it after a feed constant change.
    /// </summary>
    private void UpdateMotionObjects()
    {
        foreach (ComObject comObject in ComObjects.Values)
        {
            if (comObject.ID == ComObjectType.SCALEAOUT0 ||
                comObject.ID == ComObjectType.SCALEAOUT1 ||
                comObject.OutUnitType == ComUnitType.POS ||
                comObject.OutUnitType == ComUnitType.POSH ||
                comObject.OutUnitType == ComUnitType.POSMM ||
                comObject.OutUnitType == ComUnitType.ACCEL ||
                comObject.OutUnitType == ComUnitType.SPEEDMMS ||
                comObject.OutUnitType == ComUnitType.SPEED ||
                comObject.OutUnitType == ComUnitType.ROTORANGLE1000)
            {
                RaiseComObjectChangedEvent(comObject);
            }
        }
    }

    private void UpdateTorqueObjects()
    {
        foreach (ComObject comObject in ComObjects.Values)
        {
            if (comObject.OutUnitType == ComUnitType.TORQUE ||
                comObject.OutUnitType == ComUnitType.TORQUESCALE ||
                comObject.OutUnitType == ComUnitType.TORQUECHANGE)
            {
                RaiseComObjectChangedEvent(comObject);
            }
        }
    }

    public void CheckPositionTriggerMap()
    {
        // Each entry is read back by selecting it through TRIGFUNCPTR first. The event fires at
        // most once, on the first mismatch.
        for (int i = 0; i < this.positionTriggerMap.Length; i++)
        {
            WriteComObject(ComObjectType.TRIGFUNCPTR, i);
            if (GetComObjectValue<int>(ComObjectType.TRIGFUNCMASK) != positionTriggerMap[i])
            {
                InvalidPositionTriggerMap?.Invoke(this);
                return;
            }
        }
    }

    private static readonly string CONFIG_PATH = "config/";
    private static readonly double TOLERANCEDISTANCE = 5.0;
    private static readonly double SECURITYDISTANCE_LIMITSWITCH = 10.0;

    public LogErrorCodes ResetPositionTriggerMap()
    {
        LogErrorCodes error = LogErrorCodes.OK;
        for (int i = 0; i < this.positionTriggerMap.Length; i++)
        {
            // Pointer and mask are written in pairs in this order, because each mask write goes to
            // the entry that was just selected. Errors are merged rather than stopping the loop,
            // so later entries are still written.
            ExecuteAndMergeError(ref error, WriteComObject(ComObjectType.TRIGFUNCPTR, i));
            ExecuteAndMergeError(ref error, WriteComObject(ComObjectType.TRIGFUNCMASK, this.positionTriggerMap[i]));
        }

        return error;
    }

    public async Task<LogErrorCodes> ResetPositionTriggerMapAsync()
    {
        return await TaskConverter.ToTaskAsync<LogErrorCodes>(this.ResetPositionTriggerMap).ConfigureAwait(false);
    }
}
