/*
 * Turns component data looked up by product number (gearbox, linear motion unit, temperature
 * sensor, limit switch) into controller parameters, writes default parameter sets, and starts the
 * various movement modes. For the linear unit, temperature sensor and limit switch, a Load method
 * looks the product number up and hands found data to a Calculate method, which stores a clone as
 * the current component and fills com objects through Set/Set64. The matching Write method stores
 * a clone and pushes the values with WriteComObject instead. Every Calculate and Write method ends
 * by raising its changed event with a clone, and a failed Load lookup raises it with null. Several
 * movement starts check or force the operating mode (BETRIEBSART) before sending a command word to
 * REGLERFREIGABE, and every movement method returns a LogErrorCodes value.
 */
using System;
using System.Linq;
using System.Threading;
using item.Products;
using item.Shared.Science;
using SimpleTcp;
using System.Net.NetworkInformation;
using System.Collections.Concurrent;

namespace item.EvsaLin
{
    /// <summary>
    /// Die ControllerCore-Klasse ist die zentrale Kommunikationsklasse mit dem item-Controller und repräsentiert diesen.<br/>
    /// Für jeden angeschlossenen item-Controller wird genau ein ControllerCore-Objekt benötigt.<br/>
    /// Die ControllerCore-Klasse speichert alle Informationen im Zusammenhang mit dem angeschlossenen Controller temporär im Speicher<br/>
    /// und muss somit nach dem Trennen vom Controller verworfen werden. Intern gibt es so genannte ComObjects, die einen Parameter auf dem<br/>
    /// Controller adressieren und jeweils dort ausgelesen oder geschrieben werden können.<br/>
    /// Die ControllerCore-Klasse ist Thread-Safe
    /// </summary>
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        #region Gearbox Calculation



        /// <summary>
        /// Stores a clone of the gearbox data as CurrentGearbox, then recalculates the total feed
        /// constant and the motion objects in that order, so both run after the new gearbox is in
        /// place. GearboxChanged receives a second Clone() rather than the stored reference. The
        /// data must not be null, since Clone() is called on it directly.
        /// </summary>
        private void CalculateGearboxUnitData(GearboxUnitData data)
        {
            CurrentGearbox = data.Clone();

            CalculateTotalFeedConstant();
            UpdateMotionObjects();
            GearboxChanged?.Invoke(this, CurrentGearbox.Clone());
        }



        #endregion Gearbox Calculation








        #region Linear Motion Unit

        /// <summary>
        /// When the lookup succeeds, the com objects and CurrentILMU are filled first, and only
        /// after that are SetDrehzahlGrenze (with CanGoUp) and SetMotorMaxCurrent called. When the
        /// lookup returns null, CurrentILMU keeps its old value and LMUChanged is raised with null.
        /// </summary>
        private void LoadLinearMotionUnitData(Int32 LinearUnitProductNumber)
        {
            LinearUnitData data = GetLinearUnitData(LinearUnitProductNumber);

            if (data != null)
            {
                CalculateLinearMotionUnitData(data);

                SetDrehzahlGrenze(CanGoUp: true);
                SetMotorMaxCurrent();

                UpdateCurrentLMUObject();
                UpdateCurrentMotorObject();
            }
            else
            {
                LMUChanged?.Invoke(this, null);
            }
        }

        private void UpdateCurrentLMUObject() { }


        /// <summary>
        /// Pushes a complete linear unit parameter set with WriteComObject, while
        /// CalculateLinearMotionUnitData only fills com objects via Set/Set64. Only the first entry
        /// of ProductNumbers is written as the unit's product number; an empty list yields the
        /// default of the element type. The total feed constant is recalculated and written right
        /// after CurrentILMU is replaced and before the gains.
        /// </summary>
        private void WriteLinearMotionUnit(LinearUnitData data)
        {
            CurrentILMU = data.Clone();

            WriteComObject(ComObjectType.PRODNOLINEARUNIT, data.ProductNumbers.FirstOrDefault());

            CalculateTotalFeedConstant();
            WriteTotalFeedConstant();

            WriteComObject(ComObjectType.REFSPEED, data.LinearIdentSpeed);
            // The "BL" series gets its own speed controller gain and time (the _BL_C fields). The
            // string comparison is exact and case-sensitive, so any other series value, including
            // null, takes the else branch.
            if(CurrentController.Series == "BL")
            {
                WriteComObject(ComObjectType.SPEEDCONTROLGAIN, data.SpeedControlGain_BL_C);
                WriteComObject(ComObjectType.SPEEDCONTROLTIME, data.SpeedControlTime_BL_C);
            }
            else
            {
                WriteComObject(ComObjectType.SPEEDCONTROLGAIN, data.SpeedControlGain);
                WriteComObject(ComObjectType.SPEEDCONTROLTIME, data.SpeedControlTime);
            }
            WriteComObject(ComObjectType.POSCONTROLGAIN, data.PositionControlGain);
            // The dead range is written as a symmetric window: a PositionControlDeadRange of 0.5
            // becomes +0.5 for the positive limit and -0.5 for the negative one. The two
            // positioning speeds that follow are fixed at +10.0 and -10.0 and do not come from the
            // unit data.
            WriteComObject(ComObjectType.POSCONTROLDEADRANGEPOSH, data.PositionControlDeadRange);
            WriteComObject(ComObjectType.POSCONTROLDEADRANGENEGH, -data.PositionControlDeadRange);
            WriteComObject(ComObjectType.POSCONTROLPOSSPEED, 10.0);
            WriteComObject(ComObjectType.POSCONTROLNEGSPEED, -10.0);
            WriteComObject(ComObjectType.SCHLEPPFEHLERGRENZEH, data.MaximumFollowingError);
            
            WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH, data.MinimumPosition);
            WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, data.MaximumPosition);
            
            // All four ramps (acceleration and deceleration in both directions) get the same
            // MaximumAcceleration value.
            WriteComObject(ComObjectType.DREHZAHLACCELPOS, data.MaximumAcceleration);
            WriteComObject(ComObjectType.DREHZAHLDECELPOS, data.MaximumAcceleration);
            WriteComObject(ComObjectType.DREHZAHLACCELNEG, data.MaximumAcceleration);
            WriteComObject(ComObjectType.DREHZAHLDECELNEG, data.MaximumAcceleration);
            
            UpdateCurrentLMUObject();

            // Here the security distance is derived by CalculateAndSetSecurityDistance, whereas
            // CalculateLinearMotionUnitData chooses it inline.
            CalculateAndSetSecurityDistance();

            UpdateMotionObjects();
            LMUChanged?.Invoke(this, CurrentILMU.Clone());
        }


        /// <summary>
        /// Local counterpart of WriteLinearMotionUnit. It replaces CurrentILMU and fills the same
        /// com objects through Set/Set64, but sets neither the product number nor the fixed
        /// positioning speeds. The 64-bit setter is used for the dead range, the following-error
        /// limit and the software end switch positions; everything else goes through Set.
        /// </summary>
        private void CalculateLinearMotionUnitData(LinearUnitData data)
        {
            CurrentILMU = data.Clone();

            CalculateTotalFeedConstant();

            Set(ComObjectType.REFSPEED, data.LinearIdentSpeed);
            if(CurrentController.Series == "BL")
            {
                Set(ComObjectType.SPEEDCONTROLGAIN, data.SpeedControlGain_BL_C);
                Set(ComObjectType.SPEEDCONTROLTIME, data.SpeedControlTime_BL_C);
            }
            else
            {
                Set(ComObjectType.SPEEDCONTROLGAIN, data.SpeedControlGain);
                Set(ComObjectType.SPEEDCONTROLTIME, data.SpeedControlTime);
            }
            Set(ComObjectType.POSCONTROLGAIN, data.PositionControlGain);
            Set64(ComObjectType.POSCONTROLDEADRANGEPOSH, data.PositionControlDeadRange);
            Set64(ComObjectType.POSCONTROLDEADRANGENEGH, -data.PositionControlDeadRange);
            Set64(ComObjectType.SCHLEPPFEHLERGRENZEH, data.MaximumFollowingError);

            Set64(ComObjectType.SWENDSWITCHMINIMUMH, data.MinimumPosition);
            Set64(ComObjectType.SWENDSWITCHMAXIMUMH, data.MaximumPosition);

            Set(ComObjectType.DREHZAHLACCELPOS, data.MaximumAcceleration);
            Set(ComObjectType.DREHZAHLDECELPOS, data.MaximumAcceleration);
            Set(ComObjectType.DREHZAHLACCELNEG, data.MaximumAcceleration);
            Set(ComObjectType.DREHZAHLDECELNEG, data.MaximumAcceleration);

            // Any stored limit switch product number other than 0 selects the fixed
            // SECURITYDISTANCE_LIMITSWITCH constant. A product number of 0 takes the unit's own
            // SecurityDistance.
            if (Get(ComObjectType.PRODNOLIMITSWITCH).GetValue<Int32>(-1) != 0)
            {
                Set(ComObjectType.SECURITYDISTANCE, SECURITYDISTANCE_LIMITSWITCH);
            }
            else
            {
                Set(ComObjectType.SECURITYDISTANCE, data.SecurityDistance);
            }
            
            UpdateMotionObjects();
            LMUChanged?.Invoke(this, CurrentILMU.Clone());
        }


        #endregion Linear Motion Unit












        #region Temp Sensor

        /// <summary>
        /// Same pattern as LoadLinearMotionUnitData: found data goes through
        /// CalculateTempSensorData, while a null lookup leaves CurrentTempSensor unchanged and
        /// raises TempSensorChanged with null.
        /// </summary>
        private void LoadTempSensorData(Int32 TempSensorProductNumber)
        {
            TempSensorData data = GetTempSensorData(TempSensorProductNumber);

            if (data != null)
            {
                CalculateTempSensorData(data);
                UpdateCurrentTempSensorObject();
            }
            else
            {
                TempSensorChanged?.Invoke(this, null);
            }            
        }

        private void UpdateCurrentTempSensorObject() { }


        /// <summary>
        /// Writes the product number, the sensor type bits, the four resistance thresholds and the
        /// whole resistance/temperature curve. IOHCONTROLBITS is read, modified and written back,
        /// so bits outside the sensor field keep their current values.
        /// </summary>
        private void WriteTempSensor(TempSensorData data)
        {
            CurrentTempSensor = data.Clone();

            WriteComObject(ComObjectType.PRODNOTEMPSENSOR, data.ProductNumbers.FirstOrDefault());
                        
            UInt32 tmpIOControlBits = this.GetComObjectValue<UInt32>(ComObjectType.IOHCONTROLBITS);

            // For a non-linear sensor, bits 17 to 19 (mask 0xE0000) are cleared and bit 16 is set;
            // for a linear one, bits 16 to 19 (mask 0xF0000) are all cleared. Example: 0x000F0004
            // becomes 0x00010004 for a non-linear sensor and 0x00000004 for a linear one.
            if(!data.IsLinear)
            {
                tmpIOControlBits &= ~0xE0000u;
                tmpIOControlBits |= 0x10000u;
            }
            else
            {
                tmpIOControlBits &= ~0xF0000u;
            }

            WriteComObject(ComObjectType.IOHCONTROLBITS, tmpIOControlBits);

            WriteComObject(ComObjectType.TEMPRES25, data.Resistance25);
            WriteComObject(ComObjectType.TEMPRES100, data.Resistance100);
            WriteComObject(ComObjectType.TEMPRESBREAK, data.WireBreak);
            WriteComObject(ComObjectType.TEMPRESSHORT, data.ShortCircuit);
            // All MAXTEMPPOINTS curve points are written as pointer/value pairs, so TempCurve must
            // hold at least that many elements. PointerAccessLocker is held around both writes for
            // one index, so other code taking the same lock cannot run its own pointer-based
            // access between the resistance and temperature writes.
            for (Int32 i=0; i < TempSensorData.MAXTEMPPOINTS; i++)
            {
                lock (PointerAccessLocker)
                {
                    WriteComObject(ComObjectType.TEMPCURVEPOINTER, i, ComObjectType.TEMPCURVEENTRY_R, data.TempCurve[i].CurveResistance);
                    WriteComObject(ComObjectType.TEMPCURVEPOINTER, i, ComObjectType.TEMPCURVEENTRY_T, data.TempCurve[i].CurveTemperature);
                }
            }

            TempSensorChanged?.Invoke(this, CurrentTempSensor.Clone());
        }


        /// <summary>
        /// Local counterpart of WriteTempSensor. It only toggles bit 16 of IOHCONTROLBITS (set for
        /// non-linear, cleared for linear) and leaves bits 17 to 19 as they are. It also sets only
        /// curve entry 0 rather than the full curve.
        /// </summary>
        private void CalculateTempSensorData(TempSensorData data)
        {
            CurrentTempSensor = data.Clone();

            UInt32 tmpIOControlBits = this.GetComObjectValue<UInt32>(ComObjectType.IOHCONTROLBITS);

            if(!data.IsLinear)
            {
                tmpIOControlBits |= 0x10000u;
            }
            else
            {
                tmpIOControlBits &= ~0x10000u;
            }

            Set(ComObjectType.IOHCONTROLBITS, tmpIOControlBits);

            Set(ComObjectType.TEMPRES25, data.Resistance25);
            Set(ComObjectType.TEMPRES100, data.Resistance100);
            Set(ComObjectType.TEMPRESBREAK, data.WireBreak);
            Set(ComObjectType.TEMPRESSHORT, data.ShortCircuit);
            // The pointer is set to 0 before the two entry values, and TempCurve must contain at
            // least one element.
            Set(ComObjectType.TEMPCURVEPOINTER, 0);
            Set(ComObjectType.TEMPCURVEENTRY_R, data.TempCurve[0].CurveResistance);
            Set(ComObjectType.TEMPCURVEENTRY_T, data.TempCurve[0].CurveTemperature);

            TempSensorChanged?.Invoke(this, CurrentTempSensor.Clone());
        }


        #endregion Temp Sensor








        #region Limit Switch

        /// <summary>
        /// Found data goes through CalculateLimitSwitchData; a null lookup raises
        /// LimitSwitchChanged with null and leaves CurrentLimitSwitch unchanged.
        /// </summary>
        private void LoadLimitSwitchData(Int32 LimitSwitchProductNumber)
        {
            LimitSwitchData data = GetLimitSwitchData(LimitSwitchProductNumber);

            if (data != null)
            {
                CalculateLimitSwitchData(data);
            }
            else
            {
                LimitSwitchChanged?.Invoke(this, null);
            }
        }
        private void UpdateCurrentLimitSwitchObject() { }

        /// <summary>
        /// After the product number, IOHCONTROLBITS is read and bit index 2 is changed: Bit.Set
        /// when IsOpener is true, Bit.Unset otherwise. The whole word is then written back, so the
        /// other bits keep their values.
        /// </summary>
        private void WriteLimitSwitch(LimitSwitchData data)
        {
            CurrentLimitSwitch = data.Clone();

            WriteComObject(ComObjectType.PRODNOLIMITSWITCH, data.ProductNumbers.FirstOrDefault());

            UInt32 tmpIOControlBits = this.GetComObjectValue<UInt32>(ComObjectType.IOHCONTROLBITS);

            if(data.IsOpener)
            {
                tmpIOControlBits = Bit.Set(tmpIOControlBits, 2);
            }
            else
            {
                tmpIOControlBits = Bit.Unset(tmpIOControlBits, 2);
            }

            WriteComObject(ComObjectType.IOHCONTROLBITS, tmpIOControlBits);

            LimitSwitchChanged?.Invoke(this, CurrentLimitSwitch.Clone());
        }


        /// <summary>
        /// Performs the same bit 2 update as WriteLimitSwitch, but the word comes from the local
        /// com object via Get(...).GetValue and the result is stored with Set. No product number is
        /// set here.
        /// </summary>
        private void CalculateLimitSwitchData(LimitSwitchData data)
        {
            CurrentLimitSwitch = data.Clone();

            UInt32 tmpIOControlBits = Get(ComObjectType.IOHCONTROLBITS).GetValue<UInt32>(-1);

            if(data.IsOpener)
            {
                tmpIOControlBits = Bit.Set(tmpIOControlBits, 2);
            }
            else
            {
                tmpIOControlBits = Bit.Unset(tmpIOControlBits, 2);
            }

            Set(ComObjectType.IOHCONTROLBITS, tmpIOControlBits);

            LimitSwitchChanged?.Invoke(this, CurrentLimitSwitch.Clone());
        }

        #endregion Limit Switch










        #region Set defaut values

        /// <summary>
        /// Ensures bit 19 (REQUESTFREI, 0x80000) of CONFIGWORD224 is set and reports whether a
        /// write was needed. Example: 0x00000010 is written back as 0x00080010 and true is
        /// returned, while 0x00080010 causes no write and returns false. Only that bit is added;
        /// all others are preserved.
        /// </summary>
        private Boolean ForceNoPositioningWithoutReference()
        {
            const UInt32 REQUESTFREI = 0x80000;

            UInt32 tmpConfigWort = GetComObjectValue<UInt32>(ComObjectType.CONFIGWORD224);
            if ((tmpConfigWort & REQUESTFREI) == 0)
            {
                WriteComObject(ComObjectType.CONFIGWORD224, tmpConfigWort | REQUESTFREI);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Each of the two masks is checked and corrected independently, so one call can write
        /// none, one or both. The result is true when at least one write happened.
        /// </summary>
        private bool ForceAngleEncoderLoadAndSaveMasks()
        {
            bool ret = false;

            if(GetComObjectValue<UInt32>(ComObjectType.MOTOR_PARAMETER_LOAD_MASK) != 9)
            {
                WriteComObject(ComObjectType.MOTOR_PARAMETER_LOAD_MASK, 9);
                ret = true;
            }
            if (GetComObjectValue<UInt32>(ComObjectType.MOTOR_PARAMETER_SAVE_MASK) != 9)
            {
                WriteComObject(ComObjectType.MOTOR_PARAMETER_SAVE_MASK, 9);
                ret = true;
            }
            return ret;
        }


        /// <summary>
        /// Legt Standard-Einstellungen für die Ausrichtung des Controllers für die Positionierung fest (umfasst die wichtigsten skalierten Parameter)
        /// </summary>
        private void ForceTranslationalMode()
        {
            // The casts fix the type of each written value (UInt32 for the variable indices, SByte
            // for the conversion indices), which selects the WriteComObject overload used for each
            // parameter.
            WriteComObject(ComObjectType.MOTIONTYPE, (UInt32)1);
            WriteComObject(ComObjectType.POSVARINDEX, (UInt32)1);
            WriteComObject(ComObjectType.POSCONVINDEX, (SByte)(-6));
            WriteComObject(ComObjectType.SPEEDVARINDEX, (UInt32)13);
            WriteComObject(ComObjectType.SPEEDCONVINDEX, (SByte)(-6));
            WriteComObject(ComObjectType.ACCELVARINDEX, (UInt32)62);
            WriteComObject(ComObjectType.ACCELCONVINDEX, (SByte)(-3));
        }



        /// <summary>
        /// Setzt den Bluetooth-Modus (wenn eine entsprechende Funktion erkannt wurde) im Controller
        /// </summary>
        private void ForceDefaultBluetoothMode()
        {
            // Only the "BL" series gets Bluetooth enabled; for any other series nothing is written
            // and the controller keeps its current setting.
            if(CurrentController.Series == "BL")
            {
                WriteComObject(ComObjectType.BLUETOOTHENABLE, 1);
            }
        }



        /// <summary>
        /// CurrentGearbox and CurrentILMU are dereferenced without a null check, so both must be
        /// set before this runs. The gear reduction goes to the numerator as an int, and the feed
        /// constant is passed on to SetProfibusFeedConstant.
        /// </summary>
        private void SetDefaultProfiBusFactorGroup()
        {
            WriteComObject(ComObjectType.PROFIBUSGEARNUMERATOR, (int)CurrentGearbox.GearReduction);
            SetProfibusFeedConstant(CurrentILMU.FeedConstant);
        }

        /// <summary>
        /// CANANTRIEB gets the gear reduction and CANABTRIEB is fixed at 1, so a reduction of 5
        /// gives a 5:1 pair. The three DECIMALS values are written before the feed constant. As
        /// with the Profibus group, CurrentGearbox and CurrentILMU must not be null.
        /// </summary>
        private void SetDefaultCANFactorGroup()
        {
            WriteComObject(ComObjectType.CANANTRIEB, (UInt32)CurrentGearbox.GearReduction);
            WriteComObject(ComObjectType.CANABTRIEB, (UInt32)1);
            WriteComObject(ComObjectType.CANPOSDECIMALS, -4);
            WriteComObject(ComObjectType.CANSPEEDDECIMALS, -3);
            WriteComObject(ComObjectType.CANACCELDECIMALS, -3);
            SetCANFeedConstant(CurrentILMU.FeedConstant);
        }



        /// <summary>
        /// Each call selects an index through ERRORACTIONINDEX and writes its ERRORACTION mask.
        /// Twelve indices get one of three masks (0x10, 0x40 or 0x04); indices not listed keep
        /// their current action.
        /// </summary>
        private void SetDefaultErrorManagementValues()
        {
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 2, ComObjectType.ERRORACTION, 0x00000010);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 3, ComObjectType.ERRORACTION, 0x00000010);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 4, ComObjectType.ERRORACTION, 0x00000010);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 8, ComObjectType.ERRORACTION, 0x00000040);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 10, ComObjectType.ERRORACTION, 0x00000040);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 11, ComObjectType.ERRORACTION, 0x00000010);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 12, ComObjectType.ERRORACTION, 0x00000010);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 17, ComObjectType.ERRORACTION, 0x00000040);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 18, ComObjectType.ERRORACTION, 0x00000004);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 31, ComObjectType.ERRORACTION, 0x00000004);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 40, ComObjectType.ERRORACTION, 0x00000040);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 43, ComObjectType.ERRORACTION, 0x00000040);
        }


        /// <summary>
        /// The comparison window is derived from the value currently stored in
        /// SCHLEPPFEHLERGRENZEH, so this must run after that limit has been written. Math.Abs keeps
        /// the window symmetric whatever the stored sign: a stored -2000 gives -2000 and +2000.
        /// </summary>
        private void SetDefaultSchleppfehlerValues()
        {
            WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT, 150);
            Double schleppFehlerGrenze = Math.Abs(GetComObjectValue<Double>(ComObjectType.SCHLEPPFEHLERGRENZEH));
            WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERNEGH, -schleppFehlerGrenze);
            WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERPOSH, schleppFehlerGrenze);
        }


        private void SetDefaultBrakeValues()
        {
            WriteComObject(ComObjectType.NOTHALTDECEL, 10000.0);
            WriteComObject(ComObjectType.HWENDSWITCHDECEL, 10000.0);
            WriteComObject(ComObjectType.SWENDSWITCHMINDECEL, 10000.0);
        }


        /// <summary>
        /// Speeds are capped by the unit's LinearIdentSpeed, and the ramp by its
        /// MaximumAcceleration. Example: LinearIdentSpeed 30 and MaximumAcceleration 5000 give
        /// SAVEHIGH 30, SAVELOW 30, JOGSPEED 5 and MAXACCEL 3000. CurrentILMU must be set first.
        /// </summary>
        private void SetDefaultTippSpeed()
        {
            Double SAVEHIGH = Math.Min(100, CurrentILMU.LinearIdentSpeed);
            Double SAVELOW = Math.Min(50, CurrentILMU.LinearIdentSpeed);
            Double JOGSPEED = Math.Min(5, CurrentILMU.LinearIdentSpeed);
            Double MAXACCEL = Math.Min(3000, CurrentILMU.MaximumAcceleration); // Max. 3000 um/s^2 im Jogging / Positioning
            // Records MAXRAMCACHE, 258 and 264 get SAVEHIGH, record 257 gets JOGSPEED, and records
            // 259 and 260 get SAVELOW. Every record gets the same acceleration and deceleration
            // and POSITIONRUCKFREI 5. Each write passes the record index through POSITIONPOINTER
            // together with the field.
            WriteComObject(ComObjectType.POSITIONPOINTER, MAXRAMCACHE, ComObjectType.POSITIONSPEED, SAVEHIGH);
            WriteComObject(ComObjectType.POSITIONPOINTER, MAXRAMCACHE, ComObjectType.POSITIONACCEL, MAXACCEL);
            WriteComObject(ComObjectType.POSITIONPOINTER, MAXRAMCACHE, ComObjectType.POSITIONDECEL, MAXACCEL);
            WriteComObject(ComObjectType.POSITIONPOINTER, MAXRAMCACHE, ComObjectType.POSITIONRUCKFREI, 5);
                
            WriteComObject(ComObjectType.POSITIONPOINTER, 257, ComObjectType.POSITIONSPEED, JOGSPEED);
            WriteComObject(ComObjectType.POSITIONPOINTER, 257, ComObjectType.POSITIONACCEL, MAXACCEL);
            WriteComObject(ComObjectType.POSITIONPOINTER, 257, ComObjectType.POSITIONDECEL, MAXACCEL);
            WriteComObject(ComObjectType.POSITIONPOINTER, 257, ComObjectType.POSITIONRUCKFREI, 5);
                
            WriteComObject(ComObjectType.POSITIONPOINTER, 258, ComObjectType.POSITIONSPEED, SAVEHIGH);
            WriteComObject(ComObjectType.POSITIONPOINTER, 258, ComObjectType.POSITIONACCEL, MAXACCEL);
            WriteComObject(ComObjectType.POSITIONPOINTER, 258, ComObjectType.POSITIONDECEL, MAXACCEL);
            WriteComObject(ComObjectType.POSITIONPOINTER, 258, ComObjectType.POSITIONRUCKFREI, 5);
                        
            WriteComObject(ComObjectType.POSITIONPOINTER, 259, ComObjectType.POSITIONSPEED, SAVELOW);
            WriteComObject(ComObjectType.POSITIONPOINTER, 259, ComObjectType.POSITIONACCEL, MAXACCEL);
            WriteComObject(ComObjectType.POSITIONPOINTER, 259, ComObjectType.POSITIONDECEL, MAXACCEL);
            WriteComObject(ComObjectType.POSITIONPOINTER, 259, ComObjectType.POSITIONRUCKFREI, 5);

            WriteComObject(ComObjectType.POSITIONPOINTER, 260, ComObjectType.POSITIONSPEED, SAVELOW);
            WriteComObject(ComObjectType.POSITIONPOINTER, 260, ComObjectType.POSITIONACCEL, MAXACCEL);
            WriteComObject(ComObjectType.POSITIONPOINTER, 260, ComObjectType.POSITIONDECEL, MAXACCEL);
            WriteComObject(ComObjectType.POSITIONPOINTER, 260, ComObjectType.POSITIONRUCKFREI, 5);
                        
            WriteComObject(ComObjectType.POSITIONPOINTER, 264, ComObjectType.POSITIONSPEED, SAVEHIGH);
            WriteComObject(ComObjectType.POSITIONPOINTER, 264, ComObjectType.POSITIONACCEL, MAXACCEL);
            WriteComObject(ComObjectType.POSITIONPOINTER, 264, ComObjectType.POSITIONDECEL, MAXACCEL);
            WriteComObject(ComObjectType.POSITIONPOINTER, 264, ComObjectType.POSITIONRUCKFREI, 5);
        }
        


        private void SetDefaultPositionMode()
        {
            //Movementcontrol QuickStop ausschalten für die Cnc-Boards
            UInt32 tmpPositioncontrol = GetComObjectValue<UInt32>(ComObjectType.POSITIONPOINTER, 264, ComObjectType.POSITIONCONTROLWORD);
            // Bits 6 and 7 (mask 0xC0) are cleared and all other bits are kept; for example
            // 0x000000FF becomes 0x0000003F.
            tmpPositioncontrol &= ~0xC0u;

            WriteComObject(ComObjectType.POSITIONPOINTER, 264, ComObjectType.POSITIONCONTROLWORD, tmpPositioncontrol);
        }

        #endregion Set Default Values










        #region Movement




        /// <summary>
        /// If DrehmomentPrepare fails, its error is returned unchanged before any state is reset.
        /// On success the local torque values are zeroed, AnfahrmomentTimer is set to 5 and
        /// ANFAHRMOMENT is written as 0; the result of that write is returned.
        /// </summary>
        private LogErrorCodes Movement_AnfahrenStart(bool ForceMode)
        {
            LogErrorCodes ret = DrehmomentPrepare(ForceMode);
            if (ret != LogErrorCodes.OK)
            {
                return ret;
            }
            Drehmoment = 0.0;
            Anfahrmoment = 0.0;
            AnfahrmomentTimer = 5;
            return WriteComObject(ComObjectType.ANFAHRMOMENT, 0);
        }

        /// <summary>
        /// MovementMode switches to NormalStop before the torque setpoint write, so it changes even
        /// when the write returns an error.
        /// </summary>
        private LogErrorCodes Movement_AnfahrenStop()
        {
            MovementMode = MovementMode.NormalStop;
            return WriteComObject(ComObjectType.DREHMOMENTSOLLWERT, 0);
        }

        /// <summary>
        /// After DrehmomentPrepare succeeds, SollDrehmoment is written and the changed event for
        /// the torque setpoint is raised whatever the write returned. The write result is the
        /// return value.
        /// </summary>
        private LogErrorCodes Movement_DrehmomentStart(bool ForceMode)
        {
            LogErrorCodes ret = DrehmomentPrepare(ForceMode);
            if (ret != LogErrorCodes.OK)
            {
                return ret;
            }
            ret = WriteComObject(ComObjectType.DREHMOMENTSOLLWERT, SollDrehmoment);
            RaiseComObjectChangedEvent(ComObjectType.DREHMOMENTSOLLWERT);

            return ret;
        }

        /// <summary>
        /// All four ramps are copied from DREHZAHLACCEL before the mode check, so they are sent
        /// even when the method then returns MovementFailed_WrongMode. If the controller is not in
        /// ControlledByRPM, the start is refused without ForceMode. With ForceMode, the mode is
        /// written and WaitForOperatingModeToggle is called before continuing.
        /// </summary>
        private LogErrorCodes Movement_DrehzahlStart(Double SollDrehzahl, Boolean ForceMode)
        {
            WriteComObject(ComObjectType.DREHZAHLACCELPOS, ComObjects[ComObjectType.DREHZAHLACCEL].GetValue<Double>(-1));
            WriteComObject(ComObjectType.DREHZAHLACCELNEG, ComObjects[ComObjectType.DREHZAHLACCEL].GetValue<Double>(-1));
            WriteComObject(ComObjectType.DREHZAHLDECELPOS, ComObjects[ComObjectType.DREHZAHLACCEL].GetValue<Double>(-1));
            WriteComObject(ComObjectType.DREHZAHLDECELNEG, ComObjects[ComObjectType.DREHZAHLACCEL].GetValue<Double>(-1));

            if (Get(ComObjectType.BETRIEBSART).GetValue<UInt32>(-1) != (UInt32)BetriebsArt.ControlledByRPM)
            {
                if (ForceMode)
                {
                    WriteComObject(ComObjectType.BETRIEBSART, (UInt32)BetriebsArt.ControlledByRPM);
                }
                else
                {
                    return LogErrorCodes.MovementFailed_WrongMode;
                }
                WaitForOperatingModeToggle(TRANSMISSION_TIMEOUT, BetriebsArt.ControlledByRPM);
            }

            // We are control by Speedmode, lets check our Torque
            // bit A selects input
            ComObject SpeedSelectorA = this.Get(ComObjectType.SPEEDSELECTORA);
            // Speed selector A is set with its second argument false and sent directly through
            // SendComObjectToController_Internal instead of WriteComObject.
            SpeedSelectorA.SetValue(1, false);
            this.SendComObjectToController_Internal(SpeedSelectorA);
            
            // if we have some specified Torque
            if(ComObjects[ComObjectType.DREHMOMENTBEGRENZUNG].GetValue<Double>(-1) != 0 ) {
                // When a torque limit is configured, the selection matrix is written as 0x221 only
                // if it differs, selector B is set to 0, and the limit itself becomes the torque
                // setpoint. With a limit of 0, the matrix is written as 1 and the torque setpoint
                // as 0 on every call.
                if(Get(ComObjectType.SPEEDSELECTIONMATRIX).GetValue<UInt32>(-1) != 0x221) {
                    WriteComObject(ComObjectType.SPEEDSELECTIONMATRIX, 0x221);
                }
            ComObject SpeedSelectorB = this.Get(ComObjectType.SPEEDSELECTORB);
            SpeedSelectorB.SetValue(0, false);
            this.SendComObjectToController_Internal(SpeedSelectorB);
            WriteComObject(ComObjectType.DREHMOMENTSOLLWERT, ComObjects[ComObjectType.DREHMOMENTBEGRENZUNG].GetValue<Double>(-1));
            } else {
                WriteComObject(ComObjectType.SPEEDSELECTIONMATRIX, 1);
                WriteComObject(ComObjectType.DREHMOMENTSOLLWERT, 0);
            }

            // Mask 2 tests bit 1 of the locally stored STATUSWORD, not a fresh controller read.
            // When that bit is clear, REGLERFREIGABE is written as 1 before the speed setpoint,
            // whose write result is returned.
            if ((ComObjects[ComObjectType.STATUSWORD].GetValue<UInt32>(-1) & 2) == 0)
            {
                WriteComObject(ComObjectType.REGLERFREIGABE, (UInt32)1);
            }
            
            return WriteComObject(ComObjectType.DREHZAHLSOLLWERT, SollDrehzahl);
        }


        /// <summary>
        /// A wrong operating mode returns MovementFailed_WrongMode unless ForceMode is set; with
        /// ForceMode, Positioning is written and awaited.
        /// </summary>
        private LogErrorCodes Movement_PositionierenStart(Int32 Waypoint, Boolean ForceMode)
        {
            if (Get(ComObjectType.BETRIEBSART).GetValue<UInt32>(-1) != (UInt32)BetriebsArt.Positioning)
            {
                if (ForceMode)
                {
                    WriteComObject(ComObjectType.BETRIEBSART, (UInt32)BetriebsArt.Positioning);
                }
                else
                {
                    return LogErrorCodes.MovementFailed_WrongMode;
                }

                WaitForOperatingModeToggle(TRANSMISSION_TIMEOUT, BetriebsArt.Positioning);
            }

            // If bit 1 of the status word is clear, REGLERFREIGABE is written as 1 and the thread
            // then sleeps for TRANSMISSION_TIMEOUT, a fixed wait rather than a check of the new
            // state.
            if ((Get(ComObjectType.STATUSWORD).GetValue<UInt32>(-1) & 2) == 0)
            {
                WriteComObject(ComObjectType.REGLERFREIGABE, (UInt32)1);
                Thread.Sleep(TRANSMISSION_TIMEOUT);
            }

            // The waypoint goes into the upper 16 bits and 33 (0x21) into the lower ones, so
            // waypoint 3 gives 0x00030021. Waypoints above 0xFFFF lose their high bits in the
            // shift, and a negative value is reinterpreted as unsigned before shifting.
            return WriteComObject(ComObjectType.REGLERFREIGABE, ((UInt32)Waypoint << 16) | 33u);
        }


        /// <summary>
        /// Positioning mode is handled as in Movement_PositionierenStart, but there is no enable
        /// step. MovementActive and the UTC timestamp LastMovementSwitch are updated before command
        /// 39 is written, so they change even if the write fails.
        /// </summary>
        private LogErrorCodes Movement_JogForward(Boolean ForceMode)
        {
            if (Get(ComObjectType.BETRIEBSART).GetValue<UInt32>(-1) != (UInt32)BetriebsArt.Positioning)
            {
                if (ForceMode)
                {
                    WriteComObject(ComObjectType.BETRIEBSART, (UInt32)BetriebsArt.Positioning);
                }
                else
                {
                    return LogErrorCodes.MovementFailed_WrongMode;
                }

                WaitForOperatingModeToggle(TRANSMISSION_TIMEOUT, BetriebsArt.Positioning);
            }

            MovementActive = true;
            LastMovementSwitch = DateTime.UtcNow;

            return WriteComObject(ComObjectType.REGLERFREIGABE, (UInt32)39);
        }


        /// <summary>
        /// Mirror of Movement_JogForward; the only difference is command value 40.
        /// </summary>
        private LogErrorCodes Movement_JogBackward(Boolean ForceMode)
        {
            if (Get(ComObjectType.BETRIEBSART).GetValue<UInt32>(-1) != (UInt32)BetriebsArt.Positioning)
            {
                if (ForceMode)
                {
                    WriteComObject(ComObjectType.BETRIEBSART, (UInt32)BetriebsArt.Positioning);
                }
                else
                {
                    return LogErrorCodes.MovementFailed_WrongMode;
                }

                WaitForOperatingModeToggle(TRANSMISSION_TIMEOUT, BetriebsArt.Positioning);
            }
            
            MovementActive = true;
            LastMovementSwitch = DateTime.UtcNow;

            return WriteComObject(ComObjectType.REGLERFREIGABE, (UInt32)40);
        }


        /// <summary>
        /// The status word here is read fresh from the controller rather than from the local com
        /// object. Its UInt32 value is cast through Int32 into the StatusWord flags enum.
        /// </summary>
        private LogErrorCodes Movement_ReferenzfahrtStart(Boolean ForceMode)
        {
            if (Get(ComObjectType.BETRIEBSART).GetValue<UInt32>(-1) != (UInt32)BetriebsArt.Positioning)
            {
                if (ForceMode)
                {
                    WriteComObject(ComObjectType.BETRIEBSART, (UInt32)BetriebsArt.Positioning);
                }
                else
                {
                    return LogErrorCodes.MovementFailed_WrongMode;
                }

                WaitForOperatingModeToggle(TRANSMISSION_TIMEOUT, BetriebsArt.Positioning);
            }

            // Check if the power stage is enabled and switch it on if not

            StatusWord tmpStatus = (StatusWord)(Int32)ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<UInt32>(-1) ;

            // First of all - is there power on the power stage, if yes don't switch it
            if (!tmpStatus.HasFlag(StatusWord.EndstufeAktiv))
            {
                    // When the power stage flag is clear, REGLERFREIGABE 1 is written and the
                    // method waits for the stage to switch on. tmpStatus is not read again, so the
                    // reference check below uses the status from before enabling.
                    WriteComObject(ComObjectType.REGLERFREIGABE, (UInt32)1);
                    WaitForPowerStageToggleOn(TRANSMISSION_TIMEOUT);
            }

            // or we are doing reference at the moment - do not do reference again
            if (!tmpStatus.HasFlag(StatusWord.ReferenceFahrtAktiv))
            {
                    // Command 34 is written only when ReferenceFahrtAktiv was clear. If that flag
                    // is set, nothing is written and CommandFailed is returned.
                    return WriteComObject(ComObjectType.REGLERFREIGABE, (UInt32)34);
            }

            return LogErrorCodes.CommandFailed;
        }



        private LogErrorCodes Movement_ReversierenStart()
        {

                // There is no mode check here. The status word is read fresh, and if bit 18
                // (0x40000) is clear, MovementStatus becomes NOREFERENCE and NoReferencePosition
                // is returned without a write; otherwise command 35 is written.
                if ((ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<UInt32>(-1) & 0x40000u) == 0)
                {
                    MovementStatus = MovementStatus.NOREFERENCE;
                    return LogErrorCodes.NoReferencePosition;
                }

                return WriteComObject(ComObjectType.REGLERFREIGABE, (UInt32)35);
        }




        /// <summary>
        /// Widens the software end switches to a symmetric window of 100000 or twice the absolute
        /// current position, whichever is larger, before writing 16 to IDENTCONTROL. Example:
        /// POSACTUAL -80000 gives ±160000, while POSACTUAL 20000 gives ±100000. The previous limits
        /// are not restored in this method.
        /// </summary>
        private LogErrorCodes Movement_CalibrateMotorStart()
        {
            Double Sicherheitsmarge = Math.Max(100000, Math.Abs(GetComObjectValue<Double>(ComObjectType.POSACTUAL)) * 2);
            WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH, -Sicherheitsmarge);
            WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, Sicherheitsmarge);
            return WriteComObject(ComObjectType.IDENTCONTROL, 16);
        }


        #endregion Movement
    }
}
