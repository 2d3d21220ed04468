/*
 * Maps product records for gearbox, linear unit, motor, temperature sensor and limit switch onto
 * the controller's communication objects, and sets fixed defaults for several controller settings.
 * There are two paths. The Load/Calculate path starts from product numbers already held for the
 * controller and stores values through Set, then derives speed and current limits. The Write path
 * pushes a chosen record through WriteComObject, field by field. Both paths keep the CurrentMotor,
 * CurrentILMU, CurrentGearbox, CurrentTempSensor and CurrentLimitSwitch clones, plus
 * TotalFeedConstant and TorqueConstant, as shared state, which the limit calculations read. Each
 * path raises the matching Changed event with a fresh clone, or with null when no record is found.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using item.Controller.CTypes;
using itemProductsList;
using SimpleTcp;
using item.Shared;
using item.Shared.Extensions;
 
namespace item.ControllerCore
{
	public sealed partial class ControllerCore : IControllerCore
	{     
		/// <summary>
		/// Rebuilds the component state from values held for the controller: identification first,
		/// then the five product numbers, then the three feed constants and the torque constant.
		/// </summary>
		private void InitializeComObjectsFromControllersProductNumbers()
		{

			// The identification and serial number are read before the product numbers are
			// fetched.
			ReadILMUIdentification();
			
			ReadComObjectFromController_Internal(ComObjectType.SERIALNUMBER);

			// Each product number is read as an int and passed unchanged to the loaders, even when
			// it is zero.
			int l_LinearProductNumber = GetComObjectValue<int>(ComObjectType.PRODNOLINEARUNIT);
			int l_MotorProductNumber = GetComObjectValue<int>(ComObjectType.PRODNOMOTOR);
            int l_GearProductNumber = GetComObjectValue<int>(ComObjectType.PRODNOGEARBOX);
            int l_TempProductNumber = GetComObjectValue<int>(ComObjectType.PRODNOTEMPSENSOR);
            int l_LimitProductNumber = GetComObjectValue<int>(ComObjectType.PRODNOLIMITSWITCH);

            // TotalFeedConstant and TorqueConstant are assigned only after this call returns. The
            // speed limits derived inside the loaders therefore use whatever TotalFeedConstant
            // held when the loaders ran.
            InitializeComObjectsFromCurrentProductNumbers(l_LinearProductNumber, l_MotorProductNumber, l_GearProductNumber, l_TempProductNumber, l_LimitProductNumber);

            uint l_PositionDivider = GetComObjectValue<uint>(ComObjectType.POSDIVISOR);
			int l_PositionNumerator = GetComObjectValue<int>(ComObjectType.POSNUMERATOR);		
			// The divisor is clamped to at least 1, and a zero numerator is treated as 1, so the
			// result is always finite. For example, divisor 0 and numerator 0 give 1/1 = 1, and
			// divisor 360000 with numerator 1000 gives 360.
			TotalFeedConstant = Math.Max(1d, l_PositionDivider) / (l_PositionNumerator == 0 ? 1d : l_PositionNumerator);


			uint l_CANNumerator = GetComObjectValue<uint>(ComObjectType.CANFEEDCONSTANTNUMERATOR);
			uint l_CANDivider = GetComObjectValue<uint>(ComObjectType.CANFEEDCONSTANTDIVISOR);		
			// Here the numerator is clamped instead: numerator 0 with divisor 0 gives 1, and
			// numerator 1000 with divisor 4 gives 250.
			CANFeedConstant = Math.Max(1d, l_CANNumerator) / (l_CANDivider == 0 ?  1d : l_CANDivider);
			
			int l_ProfibusNumerator = GetComObjectValue<int>(ComObjectType.PROFIBUSFEEDCONSTANTNUMERATOR);
			int l_ProfibusDivider = GetComObjectValue<int>(ComObjectType.PROFIBUSFEEDCONSTANTDIVISOR);		
			// These values are signed ints, so a negative numerator is raised to 1 by Math.Max,
			// while a negative divisor passes through and makes the constant negative.
			ProfibusFeedConstant = Math.Max(1d, l_ProfibusNumerator) / (l_ProfibusDivider == 0 ? 1d : l_ProfibusDivider);

			// This is taken from the held value and overwrites the TorqueConstant that
			// LoadMotorData set from the catalog record.
			TorqueConstant = GetComObjectValue<double>(ComObjectType.TORQUECONSTANT);
		}

		/// <summary>
		/// The order matters. Gearbox and linear unit are loaded before the motor, so the motor's
		/// limit recalculation sees the CurrentGearbox and CurrentILMU from this pass. The
		/// temperature sensor and limit switch only touch their own objects and the IOH control
		/// bits.
		/// </summary>
		private void InitializeComObjectsFromCurrentProductNumbers(int prodno_lmu, int prodno_motor, int prodno_gearbox, int prodno_tempsensor, int prodno_limitswitch)
		{		
			LoadGearboxData(prodno_gearbox);
			LoadLinearMotionUnitData(prodno_lmu);
			LoadMotorData(prodno_motor);
            LoadTempSensorData(prodno_tempsensor);
            LoadLimitSwitchData(prodno_limitswitch);
        }

        /// <summary>
        /// Derives the speed limit from the lower of the motor's and the linear unit's maxima,
        /// using only the sides whose product-number lists are non-empty.
        /// </summary>
        private double CalculateDrehzahlgrenze()
        {
            double locMotorDrehzahlgrW;
            double locModDrehzahlgrenzenW;
            double locDrehzahl_W;
            // Converts the motor's maximum speed per minute, scaled by TotalFeedConstant, into a
            // per-second value and truncates it through the int cast. For example, 3000 × 0.5 / 60
            // = 25, and 3100 × 0.5 / 60 = 25.83 becomes 25.
            locMotorDrehzahlgrW = (int)(CurrentMotor.MaximumSpeed * TotalFeedConstant / 60);

            locModDrehzahlgrenzenW = CurrentILMU.MaximumSpeed;

            // This 100 is returned only when neither the motor nor the linear unit has any product
            // numbers.
            locDrehzahl_W = 100;
            // With both present, the smaller limit wins: a motor limit of 25 and a unit limit of
            // 20 give 20.
            if ((CurrentMotor.ProductNumbers.Count != 0) && (CurrentILMU.ProductNumbers.Count != 0))
            {
                locDrehzahl_W = Math.Min(locMotorDrehzahlgrW, locModDrehzahlgrenzenW);
            }
            else
            {
                if (CurrentILMU.ProductNumbers.Count != 0)
                {
                    locDrehzahl_W = locModDrehzahlgrenzenW;
                }
                else if (CurrentMotor.ProductNumbers.Count != 0)
                {
                    locDrehzahl_W = locMotorDrehzahlgrW;
                }
            }
            return locDrehzahl_W;
        }

		/// <summary>
		/// Limits motor current so that the torque reaching the linear unit through the gearbox
		/// stays within the unit's maximum torque.
		/// </summary>
		private double CalculateMotorMaxCurrent()
		{
			// This is the unit's torque limit referred back to the motor side. For example, 10
			// divided by a reduction of 5 gives 2.
			double locMaxTorqueReductor = CurrentILMU.MaximumTorque / CurrentGearbox.GearReduction;
			double locStromgrenzeK = CurrentMotor.MaximumCurrent_A;

			// A non-positive torque limit, such as a unit record with MaximumTorque 0, skips the
			// clamp and leaves the motor's own maximum current.
			if (locMaxTorqueReductor > 0)
			{
				if (locStromgrenzeK * CurrentMotor.TorqueConstant > locMaxTorqueReductor)
				{
					// With a motor maximum of 8 A and a torque constant of 0.5, the motor torque
					// is 8 × 0.5 = 4, which is above 2. The current is therefore lowered to 2 /
					// 0.5 = 4 A.
					locStromgrenzeK = locMaxTorqueReductor / CurrentMotor.TorqueConstant;
				}
			}

			return locStromgrenzeK;
		}

		/// <summary>
		/// Stores the symmetric speed limits and the overspeed protection value through Set. When
		/// CanGoUp is false, a limit is only replaced if the new one is tighter than the one
		/// mirrored in CurrentMotor. In this file every call uses the default of true.
		/// </summary>
		private void SetDrehzahlGrenze(bool CanGoUp = true)
		{
			double locDrehzahl_W = CalculateDrehzahlgrenze();

			// The positive limit is compared with the stored positive value, and the negative
			// limit is compared with the negated new value. A negative limit is tighter when it is
			// greater, for example −20 against a stored −30.
			if (CanGoUp || CurrentMotor.DrehzahlgrenzePositiv > locDrehzahl_W) Set(ComObjectType.DREHZAHLGRENZEPOSITIV, locDrehzahl_W);
			if (CanGoUp || CurrentMotor.DrehzahlgrenzeNegativ < -locDrehzahl_W) Set(ComObjectType.DREHZAHLGRENZENEGATIV, -locDrehzahl_W);
			// Overspeed protection always sits 10 % above the limit, for example 20 × 1.1 = 22,
			// and it is written regardless of CanGoUp.
			Set(ComObjectType.DURCHDREHSCHUTZ, locDrehzahl_W * 1.1);

			// All three events are raised even when CanGoUp suppressed a Set.
			RaiseComObjectChangedEvent(ComObjectType.DREHZAHLGRENZEPOSITIV);
			RaiseComObjectChangedEvent(ComObjectType.DREHZAHLGRENZENEGATIV);
			RaiseComObjectChangedEvent(ComObjectType.DURCHDREHSCHUTZ);

        }

		/// <summary>
		/// Stores the computed maximum current and keeps the nominal current at least 0.1 below it.
		/// For example, a maximum of 4 A with a stored nominal of 4.2 A lowers the nominal to 3.9
		/// A.
		/// </summary>
		private void SetMotorMaxCurrent()
		{
			double locStromgrenzeK = CalculateMotorMaxCurrent();

			Set(ComObjectType.MOTORMAXCURRENT, locStromgrenzeK);
			// A nominal current already at or below the maximum minus 0.1 is left unchanged.
			if (Get(ComObjectType.MOTORNOMINALCURRENT).GetValue<double>(-1) > (locStromgrenzeK - 0.1))
			{
				Set(ComObjectType.MOTORNOMINALCURRENT, locStromgrenzeK - 0.1);
			}

			RaiseComObjectChangedEvent(ComObjectType.MOTORMAXCURRENT);
			RaiseComObjectChangedEvent(ComObjectType.MOTORNOMINALCURRENT);
		}
		/// <summary>
		/// Same rules as SetDrehzahlGrenze, but the values go out through WriteComObject instead of
		/// Set.
		/// </summary>
		private void WriteDrehzahlGrenze(bool CanGoUp = true)
		{
			double locDrehzahl_W = CalculateDrehzahlgrenze();

			if (CanGoUp || CurrentMotor.DrehzahlgrenzePositiv > locDrehzahl_W) WriteComObject(ComObjectType.DREHZAHLGRENZEPOSITIV, locDrehzahl_W);
			if (CanGoUp || CurrentMotor.DrehzahlgrenzeNegativ < -locDrehzahl_W) WriteComObject(ComObjectType.DREHZAHLGRENZENEGATIV, -locDrehzahl_W);
			WriteComObject(ComObjectType.DURCHDREHSCHUTZ, locDrehzahl_W * 1.1);

			RaiseComObjectChangedEvent(ComObjectType.DREHZAHLGRENZEPOSITIV);
			RaiseComObjectChangedEvent(ComObjectType.DREHZAHLGRENZENEGATIV);
			RaiseComObjectChangedEvent(ComObjectType.DURCHDREHSCHUTZ);

        }

		/// <summary>
		/// WriteComObject counterpart of SetMotorMaxCurrent. It compares against the value from
		/// GetComObjectValue rather than Get(...).GetValue.
		/// </summary>
		private void WriteMotorMaxCurrent()
		{
			double locStromgrenzeK = CalculateMotorMaxCurrent();

			WriteComObject(ComObjectType.MOTORMAXCURRENT, locStromgrenzeK);
			if (GetComObjectValue<double>(ComObjectType.MOTORNOMINALCURRENT) > (locStromgrenzeK - 0.1))
			{
				WriteComObject(ComObjectType.MOTORNOMINALCURRENT, locStromgrenzeK - 0.1);
			}

			RaiseComObjectChangedEvent(ComObjectType.MOTORMAXCURRENT);
			RaiseComObjectChangedEvent(ComObjectType.MOTORNOMINALCURRENT);
		}
		
		/// <summary>
		/// A missing record raises MotorChanged with null and leaves CurrentMotor and all stored
		/// values as they were.
		/// </summary>
		private void LoadMotorData(int MotorProductNumber)
		{
			var data = GetMotorData(MotorProductNumber);

			if(null != data)
			{
                CalculateMotorData(data);
				// The limits are recomputed after CalculateMotorData has replaced CurrentMotor.
				// The MotorChanged clone raised inside CalculateMotorData is taken before this
				// recomputation, so it carries the limits the record itself held.
				SetDrehzahlGrenze();
				SetMotorMaxCurrent();
                UpdateCurrentMotorObject();
            }
            else
            {
                MotorChanged?.Invoke(this, null);
            }
        }
		
		/// <summary>
		/// Copies the stored limit and current values back into CurrentMotor. This keeps the
		/// CanGoUp comparisons and later event clones in step with what was just set.
		/// </summary>
		private void UpdateCurrentMotorObject()
		{
            CurrentMotor.DrehzahlgrenzePositiv = Get(ComObjectType.DREHZAHLGRENZEPOSITIV).GetValue<double>(-1);
            CurrentMotor.DrehzahlgrenzeNegativ = Get(ComObjectType.DREHZAHLGRENZENEGATIV).GetValue<double>(-1);
            CurrentMotor.Durchdrehschutz = Get(ComObjectType.DURCHDREHSCHUTZ).GetValue<double>(-1);
            CurrentMotor.CalculatedMaximumCurrent_A = Get(ComObjectType.MOTORMAXCURRENT).GetValue<double>(-1);
            CurrentMotor.CalculatedNominalCurrent_A = Get(ComObjectType.MOTORNOMINALCURRENT).GetValue<double>(-1);
        }
		
		/// <summary>
		/// Pushes a motor record field by field, configures the angle encoder input by the record's
		/// AngleEncoder name, and sets the temperature selection bits. It returns true when the
		/// actual-position encoder selection differs from the one read before the writes.
		/// </summary>
		private bool WriteMotorData(itemProductsList.MotorData data)
		{
			CurrentMotor = data.Clone();
			// An empty ProductNumbers list writes the element type's default value.
			WriteComObject(ComObjectType.PRODNOMOTOR, data.ProductNumbers.FirstOrDefault());
			WriteComObject(ComObjectType.POLEPAIRS, data.PolePairs);
			WriteComObject(ComObjectType.MOTORMAXCURRENT, data.MaximumCurrent_A);
			WriteComObject(ComObjectType.MOTORNOMINALCURRENT, data.NominalCurrent_A);
			WriteComObject(ComObjectType.TORQUECONSTANT, data.TorqueConstant);
			WriteComObject(ComObjectType.RESOLVEROFFSET, data.AngleEncoderOffset);
			WriteComObject(ComObjectType.TEMPSCHWELLE, data.AnalogTemperatureLimit);
			WriteComObject(ComObjectType.TEMPWARNSCHWELLE, data.MotorTemperatureWarning);
			WriteComObject(ComObjectType.CURRENTGAIN, data.CurrentGain);
			WriteComObject(ComObjectType.CURRENTTIME, data.CurrentTime);
			WriteComObject(ComObjectType.SPEEDACTUALFILTER, data.SpeedFilter);
			WriteComObject(ComObjectType.MOTOR_PHASEORDER, data.Direction ? (int)1 : (int)0);
			// This is read before any of the branches below overwrites it, so the return value
			// compares the old and new selection.
			uint oldAngleDecoder = GetComObjectValue<uint>(ComObjectType.RESOLVER_SELECTION_ACTUALPOSITION);
			uint newAngleDecoder;
            
            // Set resolver selection values

            if (data.AngleEncoder == "X2A")
            {
                newAngleDecoder = 1;
                WriteComObject(ComObjectType.RESOLVER_ENABLING, 5);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_ACTUALPOSITION, 1);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_KOMMUTIER, 1);
                WriteComObject(ComObjectType.RESOLVER_NUMERATOR_X2A, 1);
                WriteComObject(ComObjectType.RESOLVER_DENOMINATOR_X2A, 1);
            }
            else if (data.AngleEncoder == "X2B") //X2B
            {
                newAngleDecoder = 2;
                WriteComObject(ComObjectType.RESOLVER_ENABLING, 6);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_ACTUALPOSITION, 2);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_KOMMUTIER, 2);
                WriteComObject(ComObjectType.RESOLVER_RESOLUTION, 16);
                WriteComObject(ComObjectType.HALL_OFFSET, (double)0);
                WriteComObject(ComObjectType.HALL_PHASEORDER, data.Direction ? (int)1 : (int)0);
                WriteComObject(ComObjectType.RESOLVER_SETUP, 0x01000091);
                WriteComObject(ComObjectType.RESOLVER_NUMERATOR_X2B, 1);
                WriteComObject(ComObjectType.RESOLVER_DENOMINATOR_X2B, 1);

                var configWord225 = GetComObjectValue<uint>(ComObjectType.CONFIGWORD225) & 0xfffffeff; // bit 8 für 0 setzen
                WriteComObject(ComObjectType.CONFIGWORD225, configWord225);
            }
            else if (data.AngleEncoder == "X10") //X10
            {
                newAngleDecoder = 3;
                WriteComObject(ComObjectType.RESOLVER_ENABLING, 6);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_ACTUALPOSITION, 3);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_KOMMUTIER, 0x04);
                WriteComObject(ComObjectType.RESOLVER_NUMERATOR_X10, 1);
                WriteComObject(ComObjectType.RESOLVER_DENOMINATOR_X10, 1);
            }
            else
            {
                // Any other encoder name, including null, falls back to the same selection values
                // as X2A but writes no numerator or denominator.
                newAngleDecoder = 1;                
                WriteComObject(ComObjectType.RESOLVER_ENABLING, 5);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_ACTUALPOSITION, 1);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_KOMMUTIER, 1);
            }

            TorqueConstant = data.TorqueConstant;


            // temp sensor, analog/digital selection
            uint ioh = GetComObjectValue<uint>(ComObjectType.IOHCONTROLBITS);
            // The mask clears exactly the three bits 0x10, 0x40 and 0x80, which are then set again
            // from the record. Every other bit of the word is kept. For example, 0xF0 with only
            // AnalogTemperature set becomes 0x60.
            ioh &= 0xFFFFFF2F;
            if (data.DigitalTemperatureType == false) ioh |= 0x10; // KTY = 1
            if (data.AnalogTemperature == true) ioh |= 0x40;
            if (data.DigitalTemperature == true) ioh |= 0x80;

            WriteComObject(ComObjectType.IOHCONTROLBITS, ioh);

            UpdateCurrentMotorObject();
			// The event receives its own clone, so subscribers cannot change CurrentMotor through
			// it.
			MotorChanged?.Invoke(this, CurrentMotor.Clone());

            // For example, a controller previously on selection 1 that receives an X10 motor
            // returns true, while an X2A motor returns false.
            return newAngleDecoder != oldAngleDecoder;
		}
		
		/// <summary>
		/// Set-based counterpart of the motor part of WriteMotorData. It does not touch product
		/// number, currents, gains or encoder selection, and only updates pole pairs, torque,
		/// offset, temperature thresholds, phase order and the temperature bits.
		/// </summary>
		private void CalculateMotorData(itemProductsList.MotorData data)
		{
			CurrentMotor = data.Clone();
			Set(ComObjectType.POLEPAIRS, data.PolePairs);
			Set(ComObjectType.TORQUECONSTANT, data.TorqueConstant);
			Set(ComObjectType.RESOLVEROFFSET, data.AngleEncoderOffset);
			Set(ComObjectType.TEMPSCHWELLE, data.AnalogTemperatureLimit);
			Set(ComObjectType.TEMPWARNSCHWELLE, data.MotorTemperatureWarning);
            Set(ComObjectType.MOTOR_PHASEORDER, data.Direction ? (int)1 : (int)0);
            TorqueConstant = data.TorqueConstant;

            // temp sensor, analog/digital selection
            uint ioh = GetComObjectValue<uint>(ComObjectType.IOHCONTROLBITS);
            ioh &= 0xFFFFFF2F;
            if (data.DigitalTemperatureType == false) ioh |= 0x10; // KTY = 1
            if (data.AnalogTemperature == true) ioh |= 0x40;
            if (data.DigitalTemperature == true) ioh |= 0x80;

            Set(ComObjectType.IOHCONTROLBITS, ioh);

            MotorChanged?.Invoke(this, CurrentMotor.Clone());
		}
		
		/// <summary>
		/// A gearbox load also recomputes the speed and current limits, because both depend on the
		/// gear reduction and feed constant. It refreshes CurrentMotor, since that is where those
		/// limits are mirrored.
		/// </summary>
		private void LoadGearboxData(int GearboxProductNumber)
		{
			var data = GetGearboxUnitData(GearboxProductNumber);

			if(null != data)
			{
				CalculateGearboxUnitData(data);
				SetDrehzahlGrenze();
				SetMotorMaxCurrent();
				UpdateCurrentMotorObject();
            }
            else
            {
                GearboxChanged?.Invoke(this, null);
            }
        }
		
		private void UpdateCurrentGearboxObject()
		{
		}
		
		/// <summary>
		/// The feed constant is recalculated for the new CurrentGearbox and written before
		/// UpdateMotionObjects runs. The event fires last.
		/// </summary>
		private void WriteGearboxUnit(itemProductsList.GearboxUnitData data)
		{
			CurrentGearbox = data.Clone();
			WriteComObject(ComObjectType.PRODNOGEARBOX, data.ProductNumbers.FirstOrDefault());
			CalculateTotalFeedConstant();
			WriteTotalFeedConstant();
			UpdateMotionObjects();
			GearboxChanged?.Invoke(this, CurrentGearbox.Clone());
		}
		
		/// <summary>
		/// Same sequence as WriteGearboxUnit without the product number write and
		/// WriteTotalFeedConstant.
		/// </summary>
		private void CalculateGearboxUnitData(itemProductsList.GearboxUnitData data)
		{
			CurrentGearbox = data.Clone();
			CalculateTotalFeedConstant();
			UpdateMotionObjects();
			GearboxChanged?.Invoke(this, CurrentGearbox.Clone());
		}
		
		/// <summary>
		/// As with the gearbox, a new linear unit changes both limits, so they are recomputed and
		/// mirrored into CurrentMotor after the unit's own values are stored.
		/// </summary>
		private void LoadLinearMotionUnitData(int LinearUnitProductNumber)
		{
            var data = GetLinearUnitData(LinearUnitProductNumber);

			if(null != data)
			{
                CalculateLinearMotionUnitData(data);
				SetDrehzahlGrenze();
				SetMotorMaxCurrent();
				UpdateCurrentLMUObject();
				UpdateCurrentMotorObject();
            }
            else
            {
                LMUChanged?.Invoke(this, null);
            }
        }
		private void UpdateCurrentLMUObject()
		{
		}
		/// <summary>
		/// Pushes a linear unit record. CurrentILMU is replaced first, because
		/// CalculateTotalFeedConstant and CalculateAndSetSecurityDistance run afterwards and may
		/// read it.
		/// </summary>
		private void WriteLinearMotionUnit(itemProductsList.LinearUnitData data)
		{
			CurrentILMU = data.Clone();
			WriteComObject(ComObjectType.PRODNOLINEARUNIT, data.ProductNumbers.FirstOrDefault());
			CalculateTotalFeedConstant();
			WriteTotalFeedConstant();

            WriteComObject(ComObjectType.REFSPEED, data.LinearIdentSpeed);

            // Controllers whose Series equals "BL" take the record's _BL_C speed controller gain
            // and time. Every other series, including a null one, takes the plain pair.
            if (CurrentController.Series == "BL")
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
			// The dead range is written as a symmetric pair, for example 0.5 and −0.5. The
			// position-control speeds are fixed at ±10 whatever the record holds.
			WriteComObject(ComObjectType.POSCONTROLDEADRANGEPOSH, data.PositionControlDeadRange);
			WriteComObject(ComObjectType.POSCONTROLDEADRANGENEGH, -data.PositionControlDeadRange);
			WriteComObject(ComObjectType.POSCONTROLPOSSPEED, (double)10);
			WriteComObject(ComObjectType.POSCONTROLNEGSPEED, (double)-10);
			WriteComObject(ComObjectType.SCHLEPPFEHLERGRENZEH, data.MaximumFollowingError);
			WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH, data.MinimumPosition);
			WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, data.MaximumPosition);
			// One acceleration figure is used for all four acceleration and deceleration
			// directions.
			WriteComObject(ComObjectType.DREHZAHLACCELPOS, data.MaximumAcceleration);
			WriteComObject(ComObjectType.DREHZAHLDECELPOS, data.MaximumAcceleration);
			WriteComObject(ComObjectType.DREHZAHLACCELNEG, data.MaximumAcceleration);
			WriteComObject(ComObjectType.DREHZAHLDECELNEG, data.MaximumAcceleration);

			UpdateCurrentLMUObject();
			CalculateAndSetSecurityDistance();
			UpdateMotionObjects();
			LMUChanged?.Invoke(this, CurrentILMU.Clone());
		}
		
		/// <summary>
		/// Set-based counterpart of WriteLinearMotionUnit. Position-type values go through Set64,
		/// the fixed ±10 position-control speeds are not set, and the security distance is chosen
		/// here instead of by CalculateAndSetSecurityDistance.
		/// </summary>
		private void CalculateLinearMotionUnitData(itemProductsList.LinearUnitData data)
		{
			CurrentILMU = data.Clone();
			CalculateTotalFeedConstant();

            Set(ComObjectType.REFSPEED, data.LinearIdentSpeed);

            if (CurrentController.Series == "BL")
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

			// Any non-zero limit-switch product number stored at this moment selects
			// SECURITYDISTANCE_LIMITSWITCH over the unit's own distance. LoadLimitSwitchData runs
			// later in the load order and does not change this number.
			if ((Get(ComObjectType.PRODNOLIMITSWITCH).GetValue<int>(-1)) != 0)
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
		
		/// <summary>
		/// Only the sensor's own values and the IOH bit are touched. Speed and current limits are
		/// not recomputed.
		/// </summary>
		private void LoadTempSensorData(int TempSensorProductNumber)
		{
			var data = GetTempSensorData(TempSensorProductNumber);

			if(null != data)
			{
                CalculateTempSensorData(data);
				UpdateCurrentTempSensorObject();
            }
            else
            {
                TempSensorChanged?.Invoke(this, null);
            }
        }
		
		private void UpdateCurrentTempSensorObject()
		{
		}
		/// <summary>
		/// Pushes the sensor's resistance thresholds and its full curve. Non-linear sensors get
		/// bits 16 to 19 of the IOH word set to 0001, and linear sensors get all four cleared.
		/// </summary>
		private void WriteTempSensor(itemProductsList.TempSensorData data)
		{
			CurrentTempSensor = data.Clone();
			WriteComObject(ComObjectType.PRODNOTEMPSENSOR, data.ProductNumbers.FirstOrDefault());

            uint io = GetComObjectValue<uint>(ComObjectType.IOHCONTROLBITS);
            // 0xFFF1FFFF clears bits 17 to 19 and keeps bit 16, and the OR then sets bit 16. For
            // example, 0x000E0000 becomes 0x00010000.
            if (!data.IsLinear)
            {
                io &= 0xFFF1FFFF;
                io |= 0x00010000;
            }
            else
            {
                io &= 0xFFF0FFFF;
            }
            WriteComObject(ComObjectType.IOHCONTROLBITS, io);

            WriteComObject(ComObjectType.TEMPRES25, data.Resistance25);
			WriteComObject(ComObjectType.TEMPRES100, data.Resistance100);
			WriteComObject(ComObjectType.TEMPRESBREAK, data.WireBreak);
			WriteComObject(ComObjectType.TEMPRESSHORT, data.ShortCircuit);
            // Writes MAXTEMPPOINTS curve points, so TempCurve must hold at least that many entries
            // or indexing throws.
            for (int i = 0; i < itemProductsList.TempSensorData.MAXTEMPPOINTS; i++)
            {
                // The pointer is selected and the entry written inside one lock on
                // PointerAccessLocker. Other code holding the same lock cannot move the pointer
                // between these two steps.
                lock (PointerAccessLocker)
                {
                    WriteComObject(ComObjectType.TEMPCURVEPOINTER, i, ComObjectType.TEMPCURVEENTRY_R, data.TempCurve[i].CurveResistance);
                    WriteComObject(ComObjectType.TEMPCURVEPOINTER, i, ComObjectType.TEMPCURVEENTRY_T, data.TempCurve[i].CurveTemperature);
                }
            }
            TempSensorChanged?.Invoke(this, CurrentTempSensor.Clone());
		}
		
		/// <summary>
		/// Set-based counterpart of WriteTempSensor. Only bit 16 of the IOH word is set or cleared,
		/// and only curve point 0 is stored.
		/// </summary>
		private void CalculateTempSensorData(itemProductsList.TempSensorData data)
		{
			CurrentTempSensor = data.Clone();

            uint io = GetComObjectValue<uint>(ComObjectType.IOHCONTROLBITS);
            if (!data.IsLinear)
            {
                io |= 0x00010000;
            }
            else
            {
                io &= 0xFFFEFFFF;
            }
            Set(ComObjectType.IOHCONTROLBITS, io);

            Set(ComObjectType.TEMPRES25, data.Resistance25);
			Set(ComObjectType.TEMPRES100, data.Resistance100);
			Set(ComObjectType.TEMPRESBREAK, data.WireBreak);
			Set(ComObjectType.TEMPRESSHORT, data.ShortCircuit);

            // The pointer is set to 0 before the entries, so the stored R and T values belong to
            // point 0.
            Set(ComObjectType.TEMPCURVEPOINTER, 0);
            Set(ComObjectType.TEMPCURVEENTRY_R, data.TempCurve[0].CurveResistance);
            Set(ComObjectType.TEMPCURVEENTRY_T, data.TempCurve[0].CurveTemperature);

            TempSensorChanged?.Invoke(this, CurrentTempSensor.Clone());
		}
		
		/// <summary>
		/// Loading a limit switch only adjusts one IOH bit and the current object, and raises
		/// LimitSwitchChanged.
		/// </summary>
		private void LoadLimitSwitchData(int LimitSwitchProductNumber)
		{
			var data = GetLimitSwitchData(LimitSwitchProductNumber);

			if(null != data)
			{
                CalculateLimitSwitchData(data);
            }
            else
            {
                LimitSwitchChanged?.Invoke(this, null);
            }
        }

		private void UpdateCurrentLimitSwitchObject()
		{
		}

        /// <summary>
        /// Pushes the limit switch product number and sets or clears the IOH bit at index 2 through
        /// Bit, depending on IsOpener. All other bits are taken unchanged from the held word.
        /// </summary>
        private void WriteLimitSwitch(itemProductsList.LimitSwitchData data)
        {
            CurrentLimitSwitch = data.Clone();
            WriteComObject(ComObjectType.PRODNOLIMITSWITCH, data.ProductNumbers.FirstOrDefault());
            uint locTemp = GetComObjectValue<uint>(ComObjectType.IOHCONTROLBITS);
            if(data.IsOpener)
            {
                locTemp = Bit.Set(locTemp, 2);
            }
            else
            {
                locTemp = Bit.Unset(locTemp, 2);
            }
            WriteComObject(ComObjectType.IOHCONTROLBITS, locTemp);

			LimitSwitchChanged?.Invoke(this, CurrentLimitSwitch.Clone());
        }

		/// <summary>
		/// Set-based counterpart of WriteLimitSwitch. It reads the word through Get(...).GetValue
		/// instead of GetComObjectValue.
		/// </summary>
		private void CalculateLimitSwitchData(itemProductsList.LimitSwitchData data)
		{ 
            CurrentLimitSwitch = data.Clone();

            uint locTemp = Get(ComObjectType.IOHCONTROLBITS).GetValue<uint>(-1);

            if(data.IsOpener)
            {
                locTemp = Bit.Set(locTemp, 2);
            }
            else
            {
                locTemp = Bit.Unset(locTemp, 2);
            }

            Set(ComObjectType.IOHCONTROLBITS, locTemp);

			LimitSwitchChanged?.Invoke(this, CurrentLimitSwitch.Clone());
		}

        /// <summary>
        /// Sets bit 19 of config word 224 only when it is clear, and reports whether a write
        /// happened. For example, 0x00000005 is written back as 0x00080005 and returns true, while
        /// 0x00080005 writes nothing and returns false.
        /// </summary>
        private bool ForceNoPositioningWithoutReference()
        {
            uint locIndexMakeWithoutRef = 0x00080000; // Set Bit19 true

            uint value = GetComObjectValue<uint>(ComObjectType.CONFIGWORD224);

            if((value & locIndexMakeWithoutRef) == 0x0)
            {
                // The bit constant is reused as the accumulator, so OR-ing in the read value keeps
                // all other bits of the word.
                locIndexMakeWithoutRef |= value;
                WriteComObject(ComObjectType.CONFIGWORD224, locIndexMakeWithoutRef);
                
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns true if either mask differed from 9 and was rewritten, and false when both
        /// already held 9. Both masks are checked independently, so one call can fix both.
        /// </summary>
        private bool ForceAngleEncoderLoadAndSaveMasks()
        {
            bool Reboot_A = false;
            if (GetComObjectValue<uint>(ComObjectType.MOTOR_PARAMETER_LOAD_MASK) != 9)
            {
                WriteComObject(ComObjectType.MOTOR_PARAMETER_LOAD_MASK, 9);
                Reboot_A = true;
            }
            if (GetComObjectValue<uint>(ComObjectType.MOTOR_PARAMETER_SAVE_MASK) != 9)
            {
                WriteComObject(ComObjectType.MOTOR_PARAMETER_SAVE_MASK, 9);
                Reboot_A = true;
            }
            return Reboot_A;
        }
        /// <summary>
        /// Writes fixed unit settings in a fixed order. Each value is cast explicitly, so
        /// WriteComObject receives the stated uint or sbyte type rather than int.
        /// </summary>
        private void ForceTranslationalMode()
        {          
            WriteComObject(ComObjectType.MOTIONTYPE, (uint)1); //bei iTM: translatorisch 1, rotatorisch 0

            //VarInd Konvertierungsfaktoren
            //Weg: pos in s = 1 m
            WriteComObject(ComObjectType.POSVARINDEX, (uint)1);
            WriteComObject(ComObjectType.POSCONVINDEX, (sbyte)-6);

            //Drehzahl: speed in m/s = 1 mm/s
            WriteComObject(ComObjectType.SPEEDVARINDEX, (uint)13);
            WriteComObject(ComObjectType.SPEEDCONVINDEX, (sbyte)-6);

            //Beschleunigung: accel in m/s^2 = 1 mm/s^2
            WriteComObject(ComObjectType.ACCELVARINDEX, (uint)62);
            WriteComObject(ComObjectType.ACCELCONVINDEX, (sbyte)-3);
        }
        /// <summary>
        /// Has no effect for any series other than "BL".
        /// </summary>
        private void ForceDefaultBluetoothMode()
        {
            if (CurrentController.Series == "BL")
            {
                WriteComObject(ComObjectType.BLUETOOTHENABLE, 1);
            }
        }
        /// <summary>
        /// The gear reduction is truncated by the int cast, for example 5.5 becomes 5. The feed
        /// constant is then taken from CurrentILMU, so both current objects must already be loaded.
        /// </summary>
        private void SetDefaultProfiBusFactorGroup()
        {
            WriteComObject(ComObjectType.PROFIBUSGEARNUMERATOR, (int)CurrentGearbox.GearReduction);

            SetProfibusFeedConstant(CurrentILMU.FeedConstant);
        }
        /// <summary>
        /// The drive-to-output ratio is stored as the truncated gear reduction over 1, followed by
        /// fixed decimal exponents and the linear unit's feed constant.
        /// </summary>
        private void SetDefaultCANFactorGroup()
        {
            WriteComObject(ComObjectType.CANANTRIEB, (uint)CurrentGearbox.GearReduction);
            WriteComObject(ComObjectType.CANABTRIEB, (uint)(1));
            WriteComObject(ComObjectType.CANPOSDECIMALS, (int)-4);
            WriteComObject(ComObjectType.CANSPEEDDECIMALS, (int)-3);
            WriteComObject(ComObjectType.CANACCELDECIMALS, (int)-3);

   
            SetCANFeedConstant(CurrentILMU.FeedConstant);
        }

        /// <summary>
        /// Each call selects an error index through the pointer object and then writes that entry's
        /// action. Only these twelve indices are changed, and all others keep their present
        /// actions.
        /// </summary>
        private void SetDefaultErrorManagementValues()
        {
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 2, ComObjectType.ERRORACTION, 16);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 3, ComObjectType.ERRORACTION, 16);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 4, ComObjectType.ERRORACTION, 16);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 8, ComObjectType.ERRORACTION, 64);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 10, ComObjectType.ERRORACTION, 64);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 11, ComObjectType.ERRORACTION, 16);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 12, ComObjectType.ERRORACTION, 16);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 17, ComObjectType.ERRORACTION, 64);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 18, ComObjectType.ERRORACTION, 4);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 31, ComObjectType.ERRORACTION, 4);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 40, ComObjectType.ERRORACTION, 64);
            WriteComObject(ComObjectType.ERRORACTIONINDEX, 43, ComObjectType.ERRORACTION, 64);
        }

        /// <summary>
        /// Makes the comparison following-error window symmetric around zero from the size of the
        /// current limit. A limit of −2.5 or 2.5 gives −2.5 and +2.5. The window therefore follows
        /// whatever SCHLEPPFEHLERGRENZEH holds when this runs.
        /// </summary>
        private void SetDefaultSchleppfehlerValues()
        {
            //Standardwert für den Filter 150
            WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT, 150);
            double temp = Math.Abs(GetComObjectValue<double>(ComObjectType.SCHLEPPFEHLERGRENZEH));
            WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERNEGH, -temp);
            WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERPOSH, temp);
        }

        /// <summary>
        /// The emergency stop, hardware end switch and software minimum end switch decelerations
        /// all get the same fixed value.
        /// </summary>
        private void SetDefaultBrakeValues()
        {
            WriteComObject(ComObjectType.NOTHALTDECEL, (double)10000);
            WriteComObject(ComObjectType.HWENDSWITCHDECEL, (double)10000);
            WriteComObject(ComObjectType.SWENDSWITCHMINDECEL, (double)10000);
        }
    }
}
