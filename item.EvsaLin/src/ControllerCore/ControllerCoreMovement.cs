/*
 * Movement commands for the drive controller, sent by reading and writing com objects on the
 * controller. Most Movement_* methods first check the operating mode. ForceMode lets them switch
 * to the needed mode; without it they return MovementFailed_WrongMode. They then set the
 * controller enable when a status bit shows it is off, and finish by writing a command word or
 * setpoint whose result they return. Movement_DoMessfahrt is a polling state machine that drives
 * Movement_ReferenzfahrtStart repeatedly to measure the travel, stores the measured distances and
 * switch positions, and ends through MessfahrtStop and SetDefaultTippSpeed. It shares the fields
 * MessfahrtState, AbortMessfahrt and LastInputs with those helpers. The remaining methods turn the
 * feed constant into numerator/divisor scaling pairs and raise changed events so that motion and
 * torque objects are shown again.
 */
using item.Logger;
using item.Products;
using item.SharedObjects;

using System;
using System.IO.Ports;
using System.Threading;

namespace item.ControllerCore
{
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        /// <summary>
        /// Writes the same block of four values (speed, acceleration, deceleration and
        /// POSITIONRUCKFREI 5) into six position records chosen through POSITIONPOINTER. Only the
        /// speed differs between records, and acceleration and deceleration are always equal.
        /// Movement_DoMessfahrt calls this when it finishes, so it also restores record 258's speed
        /// after the measuring run has overwritten it.
        /// </summary>
        private void SetDefaultTippSpeed()
        {
            // Each limit is capped by the ILMU data. For example, with LinearIdentSpeed 30
            // MaxSpeed and MinimumSpeed both become 30, TippMindestSpeed becomes 5, and MaxAccel
            // stays 3000 unless MaximumAcceleration is lower.
            double MaxSpeed = Math.Min(100, CurrentILMU.LinearIdentSpeed);
            double MinimumSpeed = Math.Min(50, CurrentILMU.LinearIdentSpeed);
            double TippMindestSpeed = Math.Min(5, CurrentILMU.LinearIdentSpeed);
            double MaxAccel = Math.Min(3000, CurrentILMU.MaximumAcceleration);

            // The record at index MAXRAMCACHE gets the full speed, the same as records 258 and
            // 264.
            WriteComObject(ComObjectType.POSITIONPOINTER, MAXRAMCACHE, ComObjectType.POSITIONSPEED, MaxSpeed);
            WriteComObject(ComObjectType.POSITIONPOINTER, MAXRAMCACHE, ComObjectType.POSITIONACCEL, MaxAccel);
            WriteComObject(ComObjectType.POSITIONPOINTER, MAXRAMCACHE, ComObjectType.POSITIONDECEL, MaxAccel);
            WriteComObject(ComObjectType.POSITIONPOINTER, MAXRAMCACHE, ComObjectType.POSITIONRUCKFREI, 5);

            // Record 257 is the only one written with the smallest speed (at most 5).
            WriteComObject(ComObjectType.POSITIONPOINTER, 257, ComObjectType.POSITIONSPEED, TippMindestSpeed);
            WriteComObject(ComObjectType.POSITIONPOINTER, 257, ComObjectType.POSITIONACCEL, MaxAccel);
            WriteComObject(ComObjectType.POSITIONPOINTER, 257, ComObjectType.POSITIONDECEL, MaxAccel);
            WriteComObject(ComObjectType.POSITIONPOINTER, 257, ComObjectType.POSITIONRUCKFREI, 5);

            // Record 258 is the one Movement_DoMessfahrt fills with MessfahrtSpeed; these writes
            // set it back to MaxSpeed.
            WriteComObject(ComObjectType.POSITIONPOINTER, 258, ComObjectType.POSITIONSPEED, MaxSpeed);
            WriteComObject(ComObjectType.POSITIONPOINTER, 258, ComObjectType.POSITIONACCEL, MaxAccel);
            WriteComObject(ComObjectType.POSITIONPOINTER, 258, ComObjectType.POSITIONDECEL, MaxAccel);
            WriteComObject(ComObjectType.POSITIONPOINTER, 258, ComObjectType.POSITIONRUCKFREI, 5);

            // Records 259 and 260 get the middle speed (at most 50).
            WriteComObject(ComObjectType.POSITIONPOINTER, 259, ComObjectType.POSITIONSPEED, MinimumSpeed);
            WriteComObject(ComObjectType.POSITIONPOINTER, 259, ComObjectType.POSITIONACCEL, MaxAccel);
            WriteComObject(ComObjectType.POSITIONPOINTER, 259, ComObjectType.POSITIONDECEL, MaxAccel);
            WriteComObject(ComObjectType.POSITIONPOINTER, 259, ComObjectType.POSITIONRUCKFREI, 5);

            WriteComObject(ComObjectType.POSITIONPOINTER, 260, ComObjectType.POSITIONSPEED, MinimumSpeed);
            WriteComObject(ComObjectType.POSITIONPOINTER, 260, ComObjectType.POSITIONACCEL, MaxAccel);
            WriteComObject(ComObjectType.POSITIONPOINTER, 260, ComObjectType.POSITIONDECEL, MaxAccel);
            WriteComObject(ComObjectType.POSITIONPOINTER, 260, ComObjectType.POSITIONRUCKFREI, 5);

            WriteComObject(ComObjectType.POSITIONPOINTER, 264, ComObjectType.POSITIONSPEED, MaxSpeed);
            WriteComObject(ComObjectType.POSITIONPOINTER, 264, ComObjectType.POSITIONACCEL, MaxAccel);
            WriteComObject(ComObjectType.POSITIONPOINTER, 264, ComObjectType.POSITIONDECEL, MaxAccel);
            WriteComObject(ComObjectType.POSITIONPOINTER, 264, ComObjectType.POSITIONRUCKFREI, 5);
        }

        /// <summary>
        /// Read-modify-write of the control word in position record 264, so all bits other than 64
        /// and 128 keep their current value.
        /// </summary>
        private void SetDefaultPositionMode()
        {
            uint cword = GetComObjectValue<uint>(ComObjectType.POSITIONPOINTER, 264, ComObjectType.POSITIONCONTROLWORD);
            // UInt32.MaxValue minus 64 and 128 is 0xFFFFFF3F, so the AND below clears exactly bits
            // 6 and 7.
            const uint mask = UInt32.MaxValue - 64 - 128;

            cword &= mask; //Remove negative and positive limit
            WriteComObject(ComObjectType.POSITIONPOINTER, 264, ComObjectType.POSITIONCONTROLWORD, cword);
        }

        #region Replacements for the old main executable logic.

        /// <summary>
        /// Starts a torque-mode move by reusing DrehmomentPrepare and returns its error unchanged
        /// if the mode cannot be set. Otherwise it zeroes the running torque values before writing
        /// ANFAHRMOMENT.
        /// </summary>
        private LogErrorCodes Movement_AnfahrenStart(bool ForceMode)
        {
            LogErrorCodes prepareResult = DrehmomentPrepare(ForceMode);
            if (prepareResult != LogErrorCodes.OK)
            {
                return prepareResult;
            }
            // Both values are reset before the timer is armed, so the next cycle starts from zero
            // torque.
            Drehmoment = 0;
            Anfahrmoment = 0;
            AnfahrmomentTimer = 5; //Little time to make the motor move, around 50ms
            return WriteComObject(ComObjectType.ANFAHRMOMENT, 0);
        }
        /// <summary>
        /// MovementMode is set before the setpoint write, so the mode reads NormalStop even if that
        /// write fails.
        /// </summary>
        private LogErrorCodes Movement_AnfahrenStop()
        {
            MovementMode = MovementMode.NormalStop;
            return WriteComObject(ComObjectType.DREHMOMENTSOLLWERT, 0);
        }

        /// <summary>
        /// Same preparation as Movement_AnfahrenStart, but it sends the stored SollDrehmoment as
        /// the torque setpoint instead of resetting values.
        /// </summary>
        private LogErrorCodes Movement_DrehmomentStart(bool ForceMode)
        {
            LogErrorCodes prepareResult = DrehmomentPrepare(ForceMode);
            if (prepareResult != LogErrorCodes.OK)
            {
                return prepareResult;
            }
            LogErrorCodes ret = WriteComObject(ComObjectType.DREHMOMENTSOLLWERT, SollDrehmoment);

            // The changed event is raised whatever the write returned; the caller still gets ret.
            RaiseComObjectChangedEvent(ComObjectType.DREHMOMENTSOLLWERT);
            return ret;
        }

        /// <summary>
        /// Speed-controlled move. The single DREHZAHLACCEL value is copied into all four
        /// positive/negative accel and decel objects first. Those writes happen before the mode
        /// check, so they stay applied even when the method then returns MovementFailed_WrongMode.
        /// </summary>
        private LogErrorCodes Movement_DrehzahlStart(double SollDrehzahl, bool ForceMode)
        {
            //Preparation for movement
            WriteComObject(ComObjectType.DREHZAHLACCELPOS, ComObjects[ComObjectType.DREHZAHLACCEL].GetValue<double>(-1));
            WriteComObject(ComObjectType.DREHZAHLACCELNEG, ComObjects[ComObjectType.DREHZAHLACCEL].GetValue<double>(-1));
            WriteComObject(ComObjectType.DREHZAHLDECELPOS, ComObjects[ComObjectType.DREHZAHLACCEL].GetValue<double>(-1));
            WriteComObject(ComObjectType.DREHZAHLDECELNEG, ComObjects[ComObjectType.DREHZAHLACCEL].GetValue<double>(-1));

            // Mode 8 is used for speed control; the wait below only runs when the mode had to be
            // changed.
            if (Get(ComObjectType.BETRIEBSART).GetValue<uint>(-1) != 8)
            {
                if (ForceMode)
                {
                    WriteComObject(ComObjectType.BETRIEBSART, 8u);
                }
                else
                {
                    return LogErrorCodes.MovementFailed_WrongMode;
                }
                WaitForOperatingModeToggle(500, BetriebsArt.ControlledByRPM);
            }

            ComObject speedSelector = Get(ComObjectType.SPEEDSELECTORA);

            // The value is set locally without the automatic send (false) and then pushed
            // explicitly, so the controller gets it before the matrix and setpoint writes below.
            speedSelector.SetValue(1, false);
            SendComObjectToController_Internal(speedSelector);

            // A nonzero torque limit selects a second path: selector B is set to 0 and the limit
            // itself is written as the torque setpoint. With a zero limit the matrix is set to 1
            // and the torque setpoint to 0.
            if (ComObjects[ComObjectType.DREHMOMENTBEGRENZUNG].GetValue<double>(-1) != 0)
            {
                // The matrix is only rewritten when it differs, avoiding a redundant write.
                if (Get(ComObjectType.SPEEDSELECTIONMATRIX).GetValue<uint>(-1) != 545)
                {
                    WriteComObject(ComObjectType.SPEEDSELECTIONMATRIX, 545);
                }

                speedSelector = Get(ComObjectType.SPEEDSELECTORB);

                speedSelector.SetValue(0, false);
                SendComObjectToController_Internal(speedSelector);
                WriteComObject(ComObjectType.DREHMOMENTSOLLWERT, ComObjects[ComObjectType.DREHMOMENTBEGRENZUNG].GetValue<double>(-1));
            }
            else
            {
                WriteComObject(ComObjectType.SPEEDSELECTIONMATRIX, 1);
                WriteComObject(ComObjectType.DREHMOMENTSOLLWERT, 0);
            }


            // Bit value 2 of the cached status word is tested; the enable is written only when
            // that bit is clear.
            if ((ComObjects[ComObjectType.STATUSWORD].GetValue<uint>(-1) & 2) == 0)
            {
                WriteComObject(ComObjectType.REGLERFREIGABE, 1u);
            }
            // Only this final write's result is returned; the results of the earlier writes are
            // not checked.
            return WriteComObject(ComObjectType.DREHZAHLSOLLWERT, SollDrehzahl);
        }

        /// <summary>
        /// Starts a positioning run to the given waypoint in operating mode 16, the mode that the
        /// jog and reference methods also require.
        /// </summary>
        private LogErrorCodes Movement_PositionierenStart(int Waypoint, bool ForceMode)
        {
            if (Get(ComObjectType.BETRIEBSART).GetValue<uint>(-1) != 16)
            {
                if (ForceMode)
                {
                    WriteComObject(ComObjectType.BETRIEBSART, 16u);
                }
                else
                {
                    return LogErrorCodes.MovementFailed_WrongMode;
                }
                WaitForOperatingModeToggle(500, BetriebsArt.Positioning);
            }
            uint StatusWord = Get(ComObjectType.STATUSWORD).GetValue<uint>(-1);
            // When enable has to be written, the 500 ms sleep gives the controller time before the
            // start command follows.
            if ((StatusWord & 2) == 0)
            {
                WriteComObject(ComObjectType.REGLERFREIGABE, 1u);
                Thread.Sleep(500);
            }
            // The waypoint goes into the upper 16 bits and the command into the lower bits. For
            // example, Waypoint 3 gives (3 << 16) | 33 = 196608 + 33 = 196641.
            uint ReglerfreigabeWord = (uint)((Waypoint << 16) | 33); //Reglerfreigabe + Start position operation
            return WriteComObject(ComObjectType.REGLERFREIGABE, ReglerfreigabeWord);
        }

        /// <summary>
        /// Jog in one direction. It differs from Movement_JogBackward only in the command word (39
        /// here, 40 there).
        /// </summary>
        private LogErrorCodes Movement_JogForward(bool ForceMode)
        {
            if (Get(ComObjectType.BETRIEBSART).GetValue<uint>(-1) != 16)
            {
                if (ForceMode)
                {
                    WriteComObject(ComObjectType.BETRIEBSART, 16u);
                }
                else
                {
                    return LogErrorCodes.MovementFailed_WrongMode;
                }
                WaitForOperatingModeToggle(500, BetriebsArt.Positioning);
            }

            // These flags are set before the command is written, so they are set even if the write
            // fails.
            MovementActive = true;
            LastMovementSwitch = DateTime.UtcNow;
            return WriteComObject(ComObjectType.REGLERFREIGABE, 39u);
        }

        /// <summary>
        /// Mirror of Movement_JogForward, writing command word 40.
        /// </summary>
        private LogErrorCodes Movement_JogBackward(bool ForceMode)
        {
            if (Get(ComObjectType.BETRIEBSART).GetValue<uint>(-1) != 16)
            {
                if (ForceMode)
                {
                    WriteComObject(ComObjectType.BETRIEBSART, 16u);
                }
                else
                {
                    return LogErrorCodes.MovementFailed_WrongMode;
                }
                WaitForOperatingModeToggle(500, BetriebsArt.Positioning);
            }

            MovementActive = true;
            LastMovementSwitch = DateTime.UtcNow;
            return WriteComObject(ComObjectType.REGLERFREIGABE, 40u);
        }

        /// <summary>
        /// Starts a reference run. Movement_DoMessfahrt calls it for every pass after choosing the
        /// reference method and offset.
        /// </summary>
        private LogErrorCodes Movement_ReferenzfahrtStart(bool ForceMode)
        {
            if (Get(ComObjectType.BETRIEBSART).GetValue<uint>(-1) != 16)
            {
                if (ForceMode)
                {
                    WriteComObject(ComObjectType.BETRIEBSART, 16u);
                }
                else
                {
                    return LogErrorCodes.MovementFailed_WrongMode;
                }
                WaitForOperatingModeToggle(500, BetriebsArt.Positioning);
            }
            // The status is read fresh from the controller rather than taken from the cache. It is
            // read once, before the enable below, and that same value is used for both checks.
            StatusWord status = (StatusWord)(int)ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>(-1);
            if (!status.HasFlag(StatusWord.EndstufeAktiv))
            {
                WriteComObject(ComObjectType.REGLERFREIGABE, 1u);
                WaitForPowerStageToggleOn(500);
            }
            // A reference run is only started when none is active; if one is already running the
            // method returns CommandFailed without writing anything.
            if (!status.HasFlag(StatusWord.ReferenceFahrtAktiv))
            {
                return WriteComObject(ComObjectType.REGLERFREIGABE, 34u);
            }
            return LogErrorCodes.CommandFailed;
        }

        /// <summary>
        /// Needs a valid reference: bit 18 (value 262144) of a fresh status read must be set,
        /// otherwise MovementStatus becomes NOREFERENCE and no command is sent.
        /// </summary>
        private LogErrorCodes Movement_ReversierenStart()
        {
            uint currentStatus = ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>(-1); //Position valid
            if ((currentStatus & 262144) == 0)
            {
                MovementStatus = MovementStatus.NOREFERENCE;
                return LogErrorCodes.NoReferencePosition;
            }
            return WriteComObject(ComObjectType.REGLERFREIGABE, 35u);
        }

        /// <summary>
        /// Opens the software end switches wide around the current position before starting the
        /// identification.
        /// </summary>
        private LogErrorCodes Movement_CalibrateMotorStart()
        {
            // The limit is at least 100000 and otherwise twice the distance from zero. For
            // example, POSACTUAL -70000 gives 140000 and POSACTUAL 20000 gives 100000.
            double Value = Math.Max(100000.0, Math.Abs(GetComObjectValue<double>(ComObjectType.POSACTUAL)) * 2);
            WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH, -Value);
            WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, Value);
            return WriteComObject(ComObjectType.IDENTCONTROL, 16);
        }

        /// <summary>
        /// Runs the measuring travel synchronously on the calling thread, polling every 25 ms until
        /// MessfahrtState returns to None or AbortMessfahrt is set. It returns OK only if the final
        /// step stored the results.
        /// </summary>
        private LogErrorCodes Movement_DoMessfahrt(bool ForceMode)
        {
            try
            {
                // A second call while a run is in progress is rejected instead of starting a
                // parallel state machine on the shared fields.
                if (MessfahrtState != MessfahrtStep.None)
                {
                    return LogErrorCodes.MessfahrtAlreadyStarted;
                }

                #region Variable creation
                // The filter time and clearance selector are saved here and written back on every
                // exit that reaches the restore code.
                double OldDampingTime = GetComObjectValue<double>(ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT);
                uint ReglerFreigabe = GetComObjectValue<uint>(ComObjectType.REGLERFREIGABESELECTOR);

                // Resetting AbortMessfahrt here is required, because a previous MessfahrtStop
                // leaves it true and the loop condition would end at once.
                MessfahrtState = MessfahrtStep.RequestedStart;
                AbortMessfahrt = false;

                uint digitalInputs;
                uint parameter;
                StatusWord statuswort;
                double pos = 0;
                double lastpos = 0;
                bool timeoutActive = false;
                bool timeoutEnd = false;
                bool timeoutinel = false;
                double refPosPositiveHW = 0;
                double refPosNegativeHW = 0;
                double refPosReferenceHW = 0;
                double refPositiveMaximum = 0;
                double refPositiveMaxvalue = 0;
                // This is only a starting value; the Preparation step replaces it with
                // CalculateAndSetSecurityDistance.
                double refPositiveDistance = SECURITYDISTANCE_LIMITSWITCH;
                DateTime TotalTimer = DateTime.UtcNow;
                DateTime LastMovement = DateTime.UtcNow;
                DateTime LastLoop = DateTime.UtcNow;
                DateTime Timestamp = DateTime.UtcNow;
                int ReferenceCycle = 0;
                double DistanceAcc = 0;
                int SuccessCounter = 0;
                bool refPosPositiveHWActivated = false;
                double CurrentSpeed;
                bool messfahrtCompleted = false;
                #endregion Variable creation

                // Both exit conditions are set by MessfahrtStop, and some steps also set
                // MessfahrtState to None directly.
                while (MessfahrtState != MessfahrtStep.None && !AbortMessfahrt)
                {
                    // The 25 ms sleep sets the sampling rate for movement detection and the input
                    // edge checks below.
                    Thread.Sleep(25);

                    statuswort = (StatusWord)(int)GetComObjectValue<uint>(ComObjectType.STATUSWORD);
                    double lastpos2 = pos;
                    pos = GetComObjectValue<double>(ComObjectType.POSACTUAL);
                    CurrentSpeed = GetComObjectValue<double>(ComObjectType.SPEEDACTUAL);

                    //Reset last movement time if drive seems to be stopping in intervals.
                    if (Math.Abs(pos - lastpos) > 0.01 && Math.Abs(CurrentSpeed) > 0.25)
                    {
                        // Movement counts only when position changed by more than 0.01 and speed
                        // is above 0.25. When it does, lastpos is set to the previous sample's
                        // position, so slow creeping is still compared against a recent point.
                        // TimeSinceStop below is measured from LastMovement.
                        LastMovement = DateTime.UtcNow;
                        lastpos = lastpos2;
                    }

                    // All three times are taken from one loop pass. TotalTimer is reset at each
                    // state change, so TimeSinceStart is the time spent in the current step.
                    double TimeSinceStart = (DateTime.UtcNow - TotalTimer).TotalMilliseconds;
                    double TimeSinceStop = (DateTime.UtcNow - LastMovement).TotalMilliseconds;
                    double CycleTime = (DateTime.UtcNow - LastLoop).TotalMilliseconds;
                    LastLoop = DateTime.UtcNow;

                    //By default we have to ignore ENABLE
                    digitalInputs = GetComObjectValue<uint>(ComObjectType.DIGITALINPUTS) >> 1; //Inputs are offset 1.

                    //Lets abort if the enable is not active anymore.
                    if (MessfahrtState > MessfahrtStep.Preparation && !statuswort.HasFlag(StatusWord.EndstufeAktiv))
                    {
                        // The check only applies from Preparation onward. The break leaves the
                        // while loop directly, skipping the LastInputs update, and continues at
                        // the restore code after the loop.
                        MessfahrtStop(MovementStatus.STOPPED);
                        break;
                    }

                    switch (MessfahrtState)
                    {
                        // The first pass only moves to Preparation and restarts the step timer.
                        case MessfahrtStep.RequestedStart:
                            MessfahrtState++;
                            TotalTimer = DateTime.UtcNow; //We will be a little off because the real start is also in the function doing it, but meh.
                            break;

                        #region MessfahrtStep.Preparation
                        // Preparation does one corrective action per loop pass and re-checks on
                        // the next pass, in this order: clear bit 256 of CONFIGWORD224, get the
                        // enable on, set operating mode 16, and finally write the travel
                        // parameters.
                        case MessfahrtStep.Preparation:
                            parameter = GetComObjectValue<uint>(ComObjectType.CONFIGWORD224);
                            // Bit 256 is removed first; the other conditions are only looked at
                            // once it reads back as clear.
                            if ((parameter & 256) != 0)
                            {
                                WriteComObject(ComObjectType.CONFIGWORD224, parameter & ~256u);
                            }
                            else if (!statuswort.HasFlag(StatusWord.EndstufeAktiv))
                            {
                                uint RegFreFundamental = GetComObjectValue<uint>(ComObjectType.REGLERFREIGABESELECTOR);
                                // The enable is written directly only for selector value 17, or
                                // for value 1 with digital input 5 enabled.
                                if ((RegFreFundamental == 1 && IsDinEnabled(5)) || RegFreFundamental == 17)
                                {
                                    //Reglerfreigabe
                                    WriteComObject(ComObjectType.REGLERFREIGABE, 1u);
                                    Thread.Sleep(500);
                                }
                                else if (CurrentController.Series == "BL")
                                {
                                    // On the BL series the selector is changed to OnlyPC; later
                                    // passes read the selector again and decide anew.
                                    if (RegFreFundamental != 17)
                                    {
                                        SetClearanceSelector(ReglerFreigabeSelector.OnlyPC);
                                    }
                                }
                                else
                                {
                                    // MessfahrtStop sets AbortMessfahrt, so the loop ends after
                                    // this pass even though the code still reaches the timeout
                                    // check below.
                                    MessfahrtStop(MovementStatus.NOENABLE);
                                    LogEvent($"DoMessfahrt - Unable to enable controller, please do so manually.", 2, LogType.FILE_CONTROLLERCORE);
                                }
                            }
                            //Reglerfreigabe + Positioning mode
                            else if (GetComObjectValue<uint>(ComObjectType.BETRIEBSART) != 16)
                            {
                                // Without ForceMode the run ends with MessfahrtState back at None
                                // and returns from inside the loop.
                                if (ForceMode)
                                {
                                    WriteComObject(ComObjectType.BETRIEBSART, 16u);
                                }
                                else
                                {
                                    MessfahrtState = MessfahrtStep.None;
                                    return LogErrorCodes.MovementFailed_WrongMode;
                                }
                                WaitForOperatingModeToggle(500, BetriebsArt.Positioning);
                            }
                            else
                            {
                                // Same widening rule as Movement_CalibrateMotorStart: at least
                                // 100000, otherwise twice the current absolute position. The
                                // result is also used as the reference search range below.
                                double max_ = Math.Max(100000, Math.Abs(GetComObjectValue<double>(ComObjectType.POSACTUAL)) * 2);
                                WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH, -max_);
                                WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, max_);
                                MessfahrtSpeed = GetComObjectValue<double>(ComObjectType.REFSPEED);
                                // From here on refPositiveDistance holds the value that the later
                                // steps use as the offset, the minimum accepted position and the
                                // margin subtracted from the measured length.
                                refPositiveDistance = CalculateAndSetSecurityDistance();

                                WriteComObject(ComObjectType.POSITIONPOINTER, 258, ComObjectType.POSITIONSPEED, MessfahrtSpeed);

                                // The lock on PointerAccessLocker holds the POSITIONPOINTER
                                // selection and the position-record writes together while other
                                // code may use the same pointer.
                                lock (PointerAccessLocker)
                                {
                                    WriteComObject(ComObjectType.POSITIONPOINTER, 258, ComObjectType.POSITIONSPEED, MessfahrtSpeed);
                                    WriteComObject(ComObjectType.POSITIONPOINTER, MAXRAMCACHE, ComObjectType.POSITIONCONTROLWORD, 0);
                                    WriteComObject(ComObjectType.POSITIONENDH, 100.0);
                                    WriteComObject(ComObjectType.POSITIONSPEED, MessfahrtSpeed);
                                    WriteComObject(ComObjectType.POSITIONENDSPEED, 0.0);
                                    WriteComObject(ComObjectType.POSITIONACCEL, 1000.0);
                                    WriteComObject(ComObjectType.POSITIONDECEL, 1000.0);
                                    WriteComObject(ComObjectType.POSITIONRESTWEGTRIGGER, 0.0);
                                    WriteComObject(ComObjectType.POSITIONRUCKFREI, 5);
                                    WriteComObject(ComObjectType.POSITIONCONTROLWORD2, 0);
                                    WriteComObject(ComObjectType.REFSUCHBEREICHH, max_);
                                    WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT, 150);
                                    WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERNEGH, -5.0);
                                    WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERPOSH, 5.0);
                                }
                                // Leaving through break skips the 1000 ms Preparation timeout
                                // below; every other Preparation branch falls through to it.
                                MessfahrtState = MessfahrtStep.StartRefPass;
                                TotalTimer = DateTime.UtcNow;
                                break;
                            }
                            // The 1000 ms budget is counted from TotalTimer, which was reset when
                            // RequestedStart ran.
                            if (TimeSinceStart > 1000)
                            {
                                MessfahrtStop(MovementStatus.NOSWITCH);
                                LogEvent($"DoMessfahrt - Timeout while preparing the operation. Unable to set values.", 53, LogType.FILE_CONTROLLERCORE);
                            }
                            break;
                        #endregion
                        #region MessfahrtStep.StartRefPass
                        // Prepares one reference pass, and the state machine comes back here until
                        // ReferenceCycle reaches 3.
                        case MessfahrtStep.StartRefPass:
                            WriteComObject(ComObjectType.SETCONFIGWORD, 512);
                            // Passes alternate by cycle parity. Cycles 0 and 2 use offset +1 and
                            // method ±17, cycle 1 uses offset -1 and method ±18. The sign of the
                            // method is positive only when PRODNOLIMITSWITCH is nonzero.
                            if (ReferenceCycle % 2 == 0)
                            {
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
                            // refPositiveMaxvalue starts at double.MaxValue so that the first
                            // sample in the wait step always counts as a new maximum.
                            refPositiveMaximum = 0;
                            refPosPositiveHWActivated = false;
                            refPositiveMaxvalue = double.MaxValue;

                            timeoutActive = false;
                            timeoutEnd = false;
                            // With LastMovement at MinValue, TimeSinceStop stays huge until real
                            // movement is seen, so the stop conditions cannot fire early.
                            LastMovement = DateTime.MinValue;

                            // The return value is not checked; the wait step decides success from
                            // the status word and timers.
                            Movement_ReferenzfahrtStart(ForceMode);
                            MessfahrtState = MessfahrtStep.WaitForRefCompletion;
                            TotalTimer = DateTime.UtcNow; //We will be a little off because the real start is also in the function doing it, but meh.
                            break;
                        #endregion
                        #region MessfahrtStep.WaitForRefCompletion
                        // Three phases keyed on timeoutActive and timeoutEnd: wait for the pass to
                        // begin, track positions and switches until it has stopped, then evaluate
                        // the pass.
                        case MessfahrtStep.WaitForRefCompletion:
                            if (!timeoutActive && !timeoutEnd)
                            {
                                // Any of the three conditions counts as started: the reference
                                // flag is set, movement was seen within 500 ms, or 1500 ms have
                                // passed. LastMovement is then set to now so the stop timing
                                // starts fresh.
                                if (statuswort.HasFlag(StatusWord.ReferenceFahrtAktiv) || TimeSinceStop < 500 || TimeSinceStart > 1500)
                                {
                                    //We wait for the timeout to start
                                    timeoutActive = true;
                                    timeoutinel = false;
                                    LastMovement = DateTime.UtcNow;
                                }
                            }
                            else if (!timeoutEnd)
                            {
                                // While |pos| keeps rising, both values follow it. The first
                                // sample below the peak sets refPosPositiveHWActivated, and from
                                // then on only refPositiveMaxvalue can change.
                                double TrueValue = Math.Abs(pos);
                                //Record final value
                                if (TrueValue >= refPositiveMaximum)
                                {
                                    refPositiveMaximum = TrueValue;
                                    refPositiveMaxvalue = TrueValue;
                                }
                                else
                                {
                                    refPosPositiveHWActivated = true;
                                }

                                //Record maximum value but ignore the Input being lowered down again.
                                if (refPosPositiveHWActivated && TrueValue < refPositiveMaxvalue && TrueValue > refPositiveDistance && TrueValue > refPositiveMaximum * 0.5)
                                {
                                    // After the peak this keeps the lowest position seen that is
                                    // still above refPositiveDistance and above half the peak. For
                                    // example, with peak 500 and distance 10, a sample of 400
                                    // lowers it to 400, while a sample of 240 is ignored because
                                    // it is below 250.
                                    refPositiveMaxvalue = TrueValue;
                                }

                                //Record the switch values
                                int reg = 64;
                                // Edges are detected by comparing with LastInputs from the
                                // previous pass. Bit 64 records the position on its falling edge;
                                // bit 128 and the reference switch record it on their rising edge.
                                if ((digitalInputs & reg) != (LastInputs & reg) && (digitalInputs & reg) == 0) //Endswitch negative
                                {
                                    refPosNegativeHW = pos;
                                }
                                reg = 128;
                                if ((digitalInputs & reg) != (LastInputs & reg) && (digitalInputs & reg) != 0) //Endswitch positive
                                {
                                    refPosPositiveHW = pos;
                                }
                                // The reference switch mask is shifted right by one, the same
                                // shift applied to digitalInputs, so both use the same bit
                                // positions.
                                reg = GetComObjectValue<int>(ComObjectType.DIGINREFSWITCH) >> 1;
                                if ((digitalInputs & reg) != (LastInputs & reg) && (digitalInputs & reg) != 0) //Reference switch
                                {
                                    refPosReferenceHW = pos;
                                }

                                //Positive completion (don't stop on rising edge, not reliable!)
                                if (!statuswort.HasFlag(StatusWord.ReferenceFahrtAktiv))
                                {
                                    if (!timeoutinel)
                                    {
                                        //Save the time that we think we have stopped.
                                        timeoutinel = true;
                                        Timestamp = DateTime.UtcNow;
                                    }

                                    // The pass counts as ended once the drive has been still for
                                    // more than 250 ms, or 10 s after the reference flag was first
                                    // seen cleared, whichever comes first.
                                    if (TimeSinceStop > 250 || (DateTime.UtcNow - Timestamp).TotalMilliseconds > 10000)
                                    {
                                        timeoutActive = false;
                                        timeoutEnd = true;
                                    }
                                }
                            }
                            else
                            {
                                // The evaluation phase runs on the pass after the end is detected.
                                if (Math.Abs(pos) > refPositiveMaximum)
                                {
                                    refPositiveMaximum = Math.Abs(pos);
                                }

                                if (HasError)
                                {
                                    MessfahrtStop(MovementStatus.ERROR);
                                }
                                else
                                {
                                    // The first pass (cycle 0) is not counted, so after the three
                                    // passes only cycles 1 and 2 contribute: SuccessCounter is 2
                                    // and DistanceAcc holds two values of refPositiveMaxvalue + 2.
                                    if (ReferenceCycle > 0)
                                    {
                                        DistanceAcc += refPositiveMaxvalue + 2;
                                        SuccessCounter++;
                                    }
                                    ReferenceCycle++;

                                    // After three passes the state machine moves on to the final
                                    // return pass.
                                    if (ReferenceCycle < 3)
                                    {
                                        MessfahrtState = MessfahrtStep.StartRefPass;
                                    }
                                    else
                                    {
                                        MessfahrtState = MessfahrtStep.StartReturnToNegativeLimit;
                                    }
                                    TotalTimer = DateTime.UtcNow;
                                    break;
                                }
                            }
                            // Reached in every phase except a successful evaluation, which leaves
                            // through the break above. The run fails only when both the step time
                            // and the time since the last movement exceed 2000 ms.
                            if (TimeSinceStart > 2000 && TimeSinceStop > 2000)
                            {
                                MessfahrtStop(MovementStatus.NOSWITCH);
                                LogEvent($"DoMessfahrt - Timeout while waiting for RefPositive completion.", 53, LogType.FILE_CONTROLLERCORE);
                            }
                            break;
                        #endregion
                        #region MessfahrtStep.StartReturnToNegativeLimit
                        // Final pass with method ±17, like cycle 0, but the offset is the security
                        // distance instead of 1.
                        case MessfahrtStep.StartReturnToNegativeLimit:
                            // SETCONFIGWORD 512 is written again here, in the same way as for
                            // every measuring pass.
                            WriteComObject(ComObjectType.OFFSETREFPOSH, refPositiveDistance);
                            WriteComObject(ComObjectType.SETCONFIGWORD, 512);

                            if (Get(ComObjectType.PRODNOLIMITSWITCH).GetValue<int>(-1) != 0)
                            {
                                WriteComObject(ComObjectType.REFERENZMETHODE, 17);
                            }
                            else
                            {
                                WriteComObject(ComObjectType.REFERENZMETHODE, -17);
                            }

                            timeoutActive = false;
                            timeoutEnd = false;
                            LastMovement = DateTime.MinValue;

                            // The return value is again not checked; the next step watches the
                            // status flag.
                            Movement_ReferenzfahrtStart(ForceMode);
                            MessfahrtState = MessfahrtStep.WaitForNegativeLimitAndCleanup;
                            TotalTimer = DateTime.UtcNow; //We will be a little off because the real start is also in the function doing it, but meh.
                            break;
                        #endregion
                        #region MessfahrtStep.WaitForNegativeLimitAndCleanup
                        // The waiting logic repeats that of WaitForRefCompletion without the
                        // position and switch tracking. Its last phase computes and stores the
                        // results.
                        case MessfahrtStep.WaitForNegativeLimitAndCleanup:
                            if (!timeoutActive && !timeoutEnd)
                            {
                                if (statuswort.HasFlag(StatusWord.ReferenceFahrtAktiv) || TimeSinceStop < 500 || TimeSinceStart > 1500)
                                {
                                    //We wait for the timeout to start
                                    timeoutActive = true;
                                    timeoutinel = false;
                                    LastMovement = DateTime.UtcNow;
                                }
                            }
                            else if (!timeoutEnd)
                            {
                                //Positive completion (don't stop on rising edge, not reliable!)
                                if (!statuswort.HasFlag(StatusWord.ReferenceFahrtAktiv))
                                {
                                    if (!timeoutinel)
                                    {
                                        //Save the time that we think we have stopped.
                                        timeoutinel = true;
                                        Timestamp = DateTime.UtcNow;
                                    }

                                    if (TimeSinceStop > 250 || (DateTime.UtcNow - Timestamp).TotalMilliseconds > 10000)
                                    {
                                        timeoutActive = false;
                                        timeoutEnd = true;
                                    }
                                }
                            }
                            else
                            {
                                //Done, store values and move on.
                                SetDefaultTippSpeed();

                                // Example: two passes with refPositiveMaxvalue 500 and 502 give
                                // DistanceAcc (502 + 504) = 1006 and AvgSollPos 503. With
                                // refPositiveDistance 10, ScaleEnd is 503 - 20 = 483.
                                double AvgSollPos = DistanceAcc / SuccessCounter;
                                double ScaleEnd = AvgSollPos - refPositiveDistance * 2;

                                // Results are written only without errors and with a positive
                                // usable length; otherwise the saved settings are restored and
                                // MovementAbortedForError is returned.
                                if (!HasError && ScaleEnd > 0)
                                {
                                    WriteComObject(ComObjectType.TOTALDISTANCE, AvgSollPos);
                                    WriteComObject(ComObjectType.USABLEDISTANCE, ScaleEnd);

                                    WriteComObject(ComObjectType.HWENDSWITCH0, refPosNegativeHW);
                                    WriteComObject(ComObjectType.HWENDSWITCH1, refPosPositiveHW);
                                    WriteComObject(ComObjectType.HWREFSWITCH, refPosReferenceHW);

                                    WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH, -5.0);
                                    // With the example above the software limits become -5 and 483
                                    // - 10 + 5 = 478, and the reference search range becomes 503 +
                                    // 100 = 603.
                                    WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, ScaleEnd - refPositiveDistance + 5);
                                    WriteComObject(ComObjectType.REFSUCHBEREICHH, AvgSollPos + 100);
                                    // The encoder command follows the distance and switch writes.
                                    SendEncoderCommand(EncoderCommand.SET_POSITION_OFFSET_AND_SAVE_PARAMETERS);
                                    messfahrtCompleted = true;
                                    MessfahrtStop(MovementStatus.NORMALEND);
                                    TotalTimer = DateTime.UtcNow; //We will be a little off because the real start is also in the function doing it, but meh.
                                    LogEvent($"DoMessfahrt - Completed with {CurrentErrorCodes.Count} errors.", 0, LogType.FILE_MAIN);
                                    break;
                                }
                                else
                                {
                                    string Errors = String.Join(" | ", CurrentErrorCodes);
                                    // The log text lists the current error codes only when there
                                    // are any.
                                    LogEvent($"DoMessfahrt - Aborted with {CurrentErrorCodes.Count} errors and UsableDistance of {ScaleEnd.ToString("0.0")}" +
                                        $"{(String.IsNullOrWhiteSpace(Errors) ? "" : " Error: " + Errors)}", 3, LogType.FILE_CONTROLLERCORE);
                                    MessfahrtStop(MovementStatus.ERROR);
                                    WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT, OldDampingTime);
                                    SetClearanceSelector((ReglerFreigabeSelector)ReglerFreigabe);
                                    return LogErrorCodes.MovementAbortedForError;
                                }
                            }
                            // Unlike the earlier steps, a timeout here restores the filter time
                            // and selector itself and returns MessfahrtTimeout at once.
                            if (TimeSinceStart > 2000 && TimeSinceStop > 2000)
                            {
                                MessfahrtStop(MovementStatus.NOSWITCH);
                                LogEvent($"DoMessfahrt - Timeout while waiting for ReturnToZero completion.", 53, LogType.FILE_CONTROLLERCORE);

                                WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT, OldDampingTime);
                                SetClearanceSelector((ReglerFreigabeSelector)ReglerFreigabe);
                                return LogErrorCodes.MessfahrtTimeout;
                            }
                            break;
                            #endregion
                    }
                    // Stored after every state handled in this pass, so the edge checks always
                    // compare with the sample taken 25 ms earlier.
                    LastInputs = digitalInputs;
                }
                // Normal exit path after a stop: the values saved at the start are restored, and
                // success depends only on messfahrtCompleted.
                WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT, OldDampingTime);
                SetClearanceSelector((ReglerFreigabeSelector)ReglerFreigabe);
                return messfahrtCompleted ? LogErrorCodes.OK : LogErrorCodes.MovementAbortedForError;
            }
            catch (Exception ex)
            {
                // An exception also ends the run with REGLERFREIGABE 2 and clears the movement
                // flags. The saved filter time and selector are not restored on this path.
                WriteComObject(ComObjectType.REGLERFREIGABE, 2u);
                MessfahrtStop(MovementStatus.EXCEPTION);
                MovementMode = MovementMode.NormalStop;
                MovementActive = false;
                LogEvent($"DoMessfahrt - Aborted due to exception!", 30, LogType.FILE_CONTROLLERCORE, ex);
                return LogErrorCodes.MovementAbortedForException;
            }
        }

        /// <summary>
        /// Ends the measuring run. AbortMessfahrt and a None state both make the polling loop in
        /// Movement_DoMessfahrt exit at its next condition check.
        /// </summary>
        private void MessfahrtStop(MovementStatus Status)
        {
            AbortMessfahrt = true;
            SetMovementStatus(Status);
            MessfahrtState = MessfahrtStep.None;
            // The write happens only when bit 11 (value 2048) of the status word is set.
            if ((GetComObjectValue<uint>(ComObjectType.STATUSWORD) & 2048) != 0)
            {
                //Set power stage to off, not transport safety reaction!
                WriteComObject(ComObjectType.REGLERFREIGABE, 38u);
            }
        }

        /// <summary>
        /// Shared setup for the torque moves. It sets operating mode 4, configures the torque
        /// selectors and speed limit, and sets the enable, returning OK even if individual writes
        /// fail.
        /// </summary>
        private LogErrorCodes DrehmomentPrepare(bool ForceMode)
        {
            // Without ForceMode a wrong mode returns before any selector is touched.
            if (Get(ComObjectType.BETRIEBSART).GetValue<uint>(-1) != 4)
            {
                if (ForceMode)
                {
                    WriteComObject(ComObjectType.BETRIEBSART, 4u);
                }
                else
                {
                    return LogErrorCodes.MovementFailed_WrongMode;
                }
                WaitForOperatingModeToggle(500, BetriebsArt.ControlledByTorque);
            }


            ComObject torqueSelector = Get(ComObjectType.TORQUESELECTORA);

            torqueSelector.SetValue(1, false);
            SendComObjectToController_Internal(torqueSelector);
            // A nonzero DREHZAHLGRENZE is applied as the speed setpoint, with matrix 18 and
            // REFMUX10 3. A zero limit sets the speed setpoint to 0 with matrix 16.
            if (ComObjects[ComObjectType.DREHZAHLGRENZE].GetValue<double>(-1) != 0)
            {
                if (Get(ComObjectType.TORQUESELECTIONMATRIX).GetValue<uint>(-1) != 18)
                {
                    WriteComObject(ComObjectType.TORQUESELECTIONMATRIX, 18);
                }

                WriteComObject(ComObjectType.REFMUX10, 3);
                torqueSelector = Get(ComObjectType.TORQUESELECTORB);

                torqueSelector.SetValue(0, false);
                SendComObjectToController_Internal(torqueSelector);
                double Value = ComObjects[ComObjectType.DREHZAHLGRENZE].GetValue<double>(-1);
                // The limit takes the sign of the torque setpoint. For example, a limit of 1000
                // with SollDrehmoment -2 writes -1000.
                if (SollDrehmoment < 0)
                {
                    Value = -Value;
                }
                WriteComObject(ComObjectType.DREHZAHLSOLLWERT, Value);
            }
            else
            {
                WriteComObject(ComObjectType.DREHZAHLSOLLWERT, 0);
                WriteComObject(ComObjectType.TORQUESELECTIONMATRIX, 16);
            }

            // The same enable rule as the speed move: bit value 2 clear means write 1.
            if ((ComObjects[ComObjectType.STATUSWORD].GetValue<uint>(-1) & 2) == 0)
            {
                WriteComObject(ComObjectType.REGLERFREIGABE, 1u);
            }
            return LogErrorCodes.OK;
        }


        #endregion Replacements for the old main executable logic.

        /// <summary>
        /// Converts TotalFeedConstant into integer numerator/divisor pairs for position, and into a
        /// 60-times larger numerator for speed and acceleration.
        /// </summary>
        private void WriteTotalFeedConstant()
        {
            int Numerator;
            int Denominator;

            // Zero is treated as unset and replaced by 100, which also prevents a zero divisor
            // below.
            if (TotalFeedConstant == 0)
            {
                //If not set, just default to 100
                TotalFeedConstant = 100;
            }

            // A whole number gives 1/N. For example, 100 gives Numerator 1 and Denominator 100,
            // and speed then gets 60/100.
            if (TotalFeedConstant - (int)TotalFeedConstant == 0)
            {
                //Calculate adjustment factor
                Numerator = 1;
                Denominator = (int)TotalFeedConstant;
            }
            else
            {
                //Better to calculate with more precision for some constants
                Numerator = (int)(10000000 / TotalFeedConstant);
                // Fractional constants use a fixed divisor of 10000000. For example, 2.5 gives
                // Numerator (int)(10000000 / 2.5) = 4000000 over 10000000.
                Denominator = 10000000;
            }

            //Same values for all POS values
            WriteComObject(ComObjectType.POSNUMERATOR, Numerator);
            // Position gets the pair before any reduction below, so only the speed and
            // acceleration pairs can end up reduced.
            WriteComObject(ComObjectType.POSDIVISOR, Denominator);

            //Calculate for speed 60 times as much numerator
            long SpeedNumerator = (long)Numerator * 60;
            // Numerator * 60 is computed in long to detect overflow. For example, 0.25 gives
            // Numerator 40000000, and 60 times that is 2400000000, which exceeds int.MaxValue.
            // Dividing by the gcd 10000000 leaves 240/1.
            if (SpeedNumerator > int.MaxValue)
            {
                //Reduce the fraction so the numerator stays in range
                long Divisor = GreatestCommonDivisor(SpeedNumerator, Denominator);
                SpeedNumerator /= Divisor;
                Denominator = (int)(Denominator / Divisor);
            }
            Numerator = (int)SpeedNumerator;

            WriteComObject(ComObjectType.SPEEDNUMERATOR, Numerator);
            WriteComObject(ComObjectType.SPEEDDIVISOR, Denominator);
            WriteComObject(ComObjectType.ACCELNUMERATOR, Numerator);
            WriteComObject(ComObjectType.ACCELDIVISOR, Denominator);
        }

        /// <summary>
        /// Euclid's algorithm by repeated remainders. It returns a when b is 0; for example
        /// gcd(2400000000, 10000000) takes two steps to give 10000000.
        /// </summary>
        private static long GreatestCommonDivisor(long a, long b)
        {
            while (b != 0)
            {
                long t = a % b;
                a = b;
                b = t;
            }
            return a;
        }

        internal void CalculateTotalFeedConstant()
        {
            // A nonzero MOTIONTYPE uses the ILMU feed constant divided by the gearbox reduction,
            // computed in double because of the cast; otherwise the constant is 1.
            TotalFeedConstant = Get(ComObjectType.MOTIONTYPE).GetValue<uint>(-1) != 0 ? (double)CurrentILMU.FeedConstant / CurrentGearbox.GearReduction : 1;
        }

        /// <summary>
        /// Raises a changed event for the two analog-output scale objects and for every object
        /// whose output unit is one of the listed position, speed, acceleration or rotor-angle
        /// types.
        /// </summary>
        private void UpdateMotionObjects()
        {
            foreach (ComObject cObj in ComObjects.Values)
            {
                if (cObj.ID == ComObjectType.SCALEAOUT0 || cObj.ID == ComObjectType.SCALEAOUT1 || cObj.OutUnitType == ComUnitType.POS
                    || cObj.OutUnitType == ComUnitType.POSH || cObj.OutUnitType == ComUnitType.POSMM || cObj.OutUnitType == ComUnitType.ACCEL
                    || cObj.OutUnitType == ComUnitType.SPEEDMMS || cObj.OutUnitType == ComUnitType.SPEED || cObj.OutUnitType == ComUnitType.ROTORANGLE1000)
                {
                    RaiseComObjectChangedEvent(cObj);
                }
            }
        }
        /// <summary>
        /// Same pattern as UpdateMotionObjects, for the three torque unit types.
        /// </summary>
        private void UpdateTorqueObjects()
        {
            foreach (ComObject cObj in ComObjects.Values)
            {
                if (cObj.OutUnitType == ComUnitType.TORQUE || cObj.OutUnitType == ComUnitType.TORQUESCALE || cObj.OutUnitType == ComUnitType.TORQUECHANGE)
                {
                    RaiseComObjectChangedEvent(cObj);
                }
            }
        }
    }
}
