/*
 * Holds one value of a controller, CAN or Profibus register as raw 32-bit words and converts
 * between those words and the engineering values shown to the user. Setters choose a path by
 * OutVariableType and OutUnitType. Doubles are scaled by ConvertDoubleToControllerINT using the
 * owning ControllerCore's TotalFeedConstant and TorqueConstant. 64-bit positions are split into a
 * high and a low word that are mirrored in a partner object at ID + 1 or ID - 1, and strings are
 * parsed or kept as text. Getters take the reverse path through ConvertControllerINTToDoubleValue
 * and format text with the invariant culture. A write that changes the low word, or the first
 * write, raises CHANGED, PARAMCHANGED and HASVALUE, and StoreBackup and RestoreBackup let a
 * temporary value be undone.
 */
using item.Shared.Logger;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace item.EvsaLin
{
    #region COM Stuff
    

    /// <summary>
    /// Implements IXmlSerializable so a value can be written as a ComObject element with Type, ID
    /// and Value attributes and read back. Every other member works on the raw words _IntValueH and
    /// _IntValueL and on _StringValue.
    /// </summary>
    internal class ComObject : IXmlSerializable
    {
        /// <summary>
        /// Flags is assigned before IntValue because the IntValue setter ORs CHANGED, PARAMCHANGED
        /// and HASVALUE into Flags. So unless _Flags already holds HASVALUE and _Value is 0, a new
        /// object starts marked as changed and as holding a value. _ComObjectType arrives as an int
        /// and is cast to ComObjectType with no range check.
        /// </summary>
        public ComObject(ControllerCore _Service, int _ComObjectType, RegisterType _RegisterType, Type _InVariableType, Type _OutVariableType, ComUnitType _OutUnitType = ComUnitType.NONE, ComStatusFlags _Flags = 0,
                         short _Index = 0, byte _SubIndex = 0, int _Value = 0, XMLCategory _Category = XMLCategory.NOCATEGORY, ComObjectType _PointerID = default)
        {

            Service = _Service;
            ID = (ComObjectType)_ComObjectType;
            RegisterType = _RegisterType;
            InVariableType = _InVariableType;
            OutVariableType = _OutVariableType;
            Index = _Index;
            OutUnitType = _OutUnitType;
            Flags = _Flags;
            SubIndex = _SubIndex;
            Category = _Category;
            IntValue = _Value;
            PointerID = _PointerID;
          

            // Default bounds are the full int range, and only uint, UInt16 and byte input types
            // narrow them. For uint, a max of -1 is the bit pattern 0xFFFFFFFF, which MaxValue and
            // CheckBounds read back as 4294967295 through unsigned casts.
            if (InVariableType == typeof(uint))
            {
                _iMinValue = 0;
                _iMaxValue = -1;
            }
            else
            {
                if (InVariableType == typeof(UInt16))
                {
                    _iMinValue = 0;
                    _iMaxValue = 0xFFFF;                    
                }

                else
                {
                    if (InVariableType == typeof(byte))
                    {
                        _iMinValue = 0;
                        _iMaxValue = 0xFF;                        
                    }
                    
                }
            }
            
        }

        /// <summary>
        /// Looks up a unit label through the shared TranslationEngine; GetUnit passes resource keys
        /// such as Unit_Milliseconds, not display text.
        /// </summary>
        private static string Translate(string text)
        {
            return item.Translation.TranslationEngine.Engine.TranslateString(text);
        }

        /// <summary>
        /// Hands this object and its ControllerCore to ComObjectValue.Create; what gets copied is
        /// decided there.
        /// </summary>
        public ComObjectValue Clone()
        {
            return ComObjectValue.Create(this,Service);
        }


        /// <summary>
        /// Returns the ComObjectType name of ID; an ID with no named enum member yields its number
        /// as text, as Enum.ToString does.
        /// </summary>
        public string GetXMLTag()
        {
            return ID.ToString();
        }

        /// <summary>
        /// Maps a unit type to its display label: a translated label where a resource key is used,
        /// a literal symbol otherwise. MotionIsTranslatorisch false switches POS, POSL, POSH, SPEED
        /// and ACCEL to revolution-based labels; SPEEDRPM, SPEEDMMS and ROTORANGLE1000 ignore it.
        /// Types without a case, such as NONE, GAIN, FACTOR, STRING and IPADDRESS, yield null,
        /// which GetValue_Text treats as no unit.
        /// </summary>
        public static string GetUnit(ComUnitType Type,bool MotionIsTranslatorisch = true)
        {
            switch (Type)
            {
                case ComUnitType.TIME:
                    return Translate("Unit_Milliseconds");                    

                case ComUnitType.SPEEDRPM:
                    return Translate("Unit_RevolutionsPerMinute");

                case ComUnitType.SPEEDMMS:
                    return Translate("Unit_MillimetersPerSecond");
                    
                case ComUnitType.POS:
                case ComUnitType.POSL:
                case ComUnitType.POSH:
                    if(MotionIsTranslatorisch==false) return Translate("Unit_Revolutions");
                    return Translate("Unit_Millimeters");

                case ComUnitType.SPEED:
                    if (MotionIsTranslatorisch == false) return Translate("Unit_RevolutionsPerMinute");
                    return Translate("Unit_MillimetersPerSecond");
                    

                case ComUnitType.ACCEL:
                    if (MotionIsTranslatorisch == false) return Translate("Unit_RevolutionsPerMinuteSeconds");
                    
                    return Translate("Unit_MillimetersPerSecondSquared");
                    

                case ComUnitType.ROTORANGLE:
                    return "°";

                case ComUnitType.ROTORANGLE1000:
                    return Translate("Unit_Millimeters");

                case ComUnitType.VOLT:
                    return "V";

                case ComUnitType.CURRENT:
                    return "A";

                case ComUnitType.CURRENTEFF:
                    return "A";

                case ComUnitType.TORQUE:
                    return "Nm";

                case ComUnitType.TORQUEFEEDFORWARD:
                    return Translate("Unit_TorqueFeedForward");

                case ComUnitType.TORQUESCALE:
                    return Translate("Unit_NewtonMetersPerVolt");                    

                case ComUnitType.POWER:
                    return "W";

                case ComUnitType.RESISTANCE:
                    return "Ohm";

                case ComUnitType.TEMP:
                    return "°C";

                case ComUnitType.FEEDCONSTANT:
                    return Translate("Unit_MillimetersPerRevolution");

                case ComUnitType.TORQUECONSTANT:
                    return Translate("Unit_NewtonMetersPerAmpere");

                case ComUnitType.TORQUECHANGE:
                    return Translate("Unit_NewtonMetersPerSecond");

                case ComUnitType.PERCENT:
                    return "%";


            }

            return null;


        }

        /// <summary>
        /// True when any bit of Flag is set, so several flags ORed together ask whether at least
        /// one is present. This differs from Enum.HasFlag, used in the IntValue setter, which needs
        /// all of them.
        /// </summary>
        public bool HasFlag(ComStatusFlags Flag)
        {
            return (Flags & Flag) != 0;
        }

        /// <summary>
        /// Picks the typed getter by T, not by OutVariableType, and converts the result to T
        /// through dynamic at run time. bool is true only when the low word (the high word for
        /// POSH) is exactly 1, so 2 reads as false. Decimals matters only for string, and any other
        /// T returns default(T).
        /// </summary>
        public T GetValue<T>(int Decimals = -1)
        {
            if(typeof(T)==typeof(double))
            {
                return (T)(dynamic)GetValue_Double();
            }
            else
            if (typeof(T) == typeof(int))
            {
                return (T)(dynamic)GetValue_Int();
            }
            else
            if (typeof(T) == typeof(uint))
            {
                return (T)(dynamic)GetValue_UInt();
            }
            else
            if (typeof(T) == typeof(string))
            {
                return (T)(dynamic)GetValue_String(Decimals);
            }
            else
            if (typeof(T) == typeof(bool))
            {
                return (T)(dynamic)(GetValue_Int()==1);
            }

            return default(T);
        }

        /// <summary>
        /// Returns the value boxed in the type named by OutVariableType; types other than double,
        /// int, uint and string fall back to the scaled double.
        /// </summary>
        public object GetValue()
        {
            if (OutVariableType == typeof(double))
            {
                return GetValue_Double();
            }
            else
            if (OutVariableType == typeof(int))
            {
                return GetValue_Int();
            }
            else
            if (OutVariableType == typeof(uint))
            {
                return GetValue_UInt();
            }
            else
            if (OutVariableType == typeof(string))
            {
                return GetValue_String();
            }
            else
            {
                return GetValue_Double();
            }
        }

        /// <summary>
        /// Returns the same text as GetValue_Text: the formatted value, followed by a space and the
        /// unit label when there is one.
        /// </summary>
        public override string ToString()
        {
            return GetValue_Text();
        }


        

        /// <summary>
        /// Scales a raw register value to its engineering value. SPEED, SPEEDMMS, ACCEL, POS,
        /// ROTORANGLE1000, POSL and POSH are multiplied by TotalFeedConstant, and TORQUE,
        /// TORQUESCALE and TORQUECHANGE by TorqueConstant; the rest use fixed divisors. ValueLow is
        /// read only for POSL and POSH. A unit without a case is divided by 10000, so raw 25000
        /// becomes 2.5.
        /// </summary>
        public static double ConvertControllerINTToDoubleValue(ComUnitType From, long Value, uint ValueLow = 0, double TotalFeedConstant = 1.0, double TorqueConstant = 1.0)
        {
            try
            {
              
                switch (From)
                {
                    case ComUnitType.TIME:
                        // The uint cast makes TIME unsigned: raw 25000 gives 2.5, and raw -1 gives
                        // 4294967295 / 10000 = 429496.7295 instead of a negative time.
                        return ((uint)Value) / 10000.0;                 

                    case ComUnitType.SPEED:
                    case ComUnitType.SPEEDMMS:
                        return (Value * TotalFeedConstant) / 245760;                  

                    case ComUnitType.SPEEDRPM:
                        return ((double)Value) / 4096;

                    case ComUnitType.ACCEL:
                        return (Value * TotalFeedConstant) / 15360;                        
                     

                    case ComUnitType.POS:
                        // Example with TotalFeedConstant 2.0: raw 131072 gives 131072 * 2 / 65536
                        // = 4.0, and ConvertDoubleToControllerINT maps 4.0 back to 131072.
                        return (Value * TotalFeedConstant) / 65536;                        
                    

                    case ComUnitType.POSL:
                    case ComUnitType.POSH:
                        {
                            // Value is the high word and ValueLow the unsigned low word of a 32.32
                            // fixed-point number. High 1 and low 0x80000000 give (4294967296 +
                            // 2147483648) / 4294967296 = 1.5, which is then multiplied by
                            // TotalFeedConstant. A negative high word keeps the result negative,
                            // since only Value carries a sign.
                            return ((((Value) << 32) | ValueLow) / 4294967296.0) * TotalFeedConstant;                          
                        }

                    case ComUnitType.ROTORANGLE:
                        // Raw 1073741824 gives 1073741824 / 65536 / 32768 * 180 = 90 degrees, so
                        // the int range spans just under plus and minus 180.
                        return (((double)Value) / 65536 / 32768) * 180;
                       
                    case ComUnitType.ROTORANGLE1000:
                        return (Value * TotalFeedConstant) / 1000.0;
                       

                    case ComUnitType.GAIN:
                        return ((double)Value) / 65536;
                       

                    case ComUnitType.VOLT:
                        return ((double)Value) / 65536;
                       

                    case ComUnitType.CURRENT:
                        return ((double)Value) / 65536;
                       

                    case ComUnitType.CURRENTEFF:
                        return ((double)Value) / 92681.9024896;
                       
                    case ComUnitType.TORQUE:
                        return ((double)Value * TorqueConstant) / 92681.9024896;
                        

                    case ComUnitType.TORQUESCALE:
                        return ((double)Value * TorqueConstant) / 92681.9024896;
                       

                    case ComUnitType.TORQUECHANGE:
                        return (Value * TorqueConstant) / 362.0386816;                      

                    case ComUnitType.POWER:
                    case ComUnitType.RESISTANCE:
                        return (double)Value / 256.0;
                    

                    case ComUnitType.TEMP:
                        // Sixteenths: raw 400 reads as 25.0, shown with the °C label from GetUnit.
                        return (double)Value / 16;
                                          

                    case ComUnitType.TORQUECONSTANT:
                        return (double)Value / 0x1000;                                         


                    case ComUnitType.PERCENT:
                        // 655.36 raw per percent, so raw 65536 reads as 100 and raw 32768 as 50.
                        return (double)Value / 655.36;

                    case ComUnitType.FEEDCONSTANT:
                    case ComUnitType.FACTOR:
                        return (double)Value / 65536;
                       

                    case ComUnitType.TORQUEFEEDFORWARD:
                        return ((double)Value) / 16777216;
                      

                   

                    default:
                        return (double)Value / 0x2710;                  


                }

            }
            catch(Exception ex)
            {                
                String mDEOut = "ConvertControllerINTToDoubleValue(): Conversion failed with FEEDCONSTANT: " + TotalFeedConstant.ToString("0.0") + " and TorqueConstant: " + TorqueConstant.ToString("0.0");

                // On any exception the raw Value is returned unscaled as the result.
                return Value;
            }
                     
        }


        /// <summary>
        /// Inverse of ConvertControllerINTToDoubleValue: it divides by the feed or torque constant
        /// the other multiplies by, and multiplies by the divisor the other divides by. The int
        /// cast then truncates toward zero, so a scaled 2.9 becomes 2. Only TIME, SPEED and the
        /// default case limit their range. POSH and POSL each return one 32-bit half, so a 64-bit
        /// position needs both calls.
        /// </summary>
        public static int ConvertDoubleToControllerINT(ComUnitType From, double Value, double TotalFeedConstant=1.0,double TorqueConstant = 1.0)
        {
            try
            {
                double d;
                int Result = 0;

                switch (From)
                {
                    case ComUnitType.TIME:
                        d = Value * 10000;
                        // TIME is stored unsigned, so 2.5 gives 25000. Anything at or above
                        // 4294967295 becomes -1, the all-ones pattern that reads back as
                        // 429496.7295. Smaller values go through uint, so values above
                        // int.MaxValue keep their bit pattern as a negative int.
                        if (d >= 4294967295)
                        {
                            Result = -1;
                        }
                        else
                        {
                            Result = (int)(uint)d;
                        }                        
                        break;

                    case ComUnitType.SPEED:
                    case ComUnitType.SPEEDMMS:
                        d = (Value / (double)TotalFeedConstant) * 245760;
                        // Only the upper side of the speed is capped, at raw 2048000000.
                        if (d > 2048000000.0)
                        {
                            d = 2048000000.0;
                        }
                        Result = (int)d;
                        break;

                    case ComUnitType.SPEEDRPM:
                        Result = (int)(Value * 4096);
                        break;

                    case ComUnitType.ACCEL:
                        Result = (int)((Value / (double)TotalFeedConstant) * 15360);
                        break;

                    case ComUnitType.POS:
                        Result = (int)((Value * 65536) / TotalFeedConstant);
                        break;
                    
                    case ComUnitType.ROTORANGLE:
                        // Example: 90 degrees gives 90 * 65536 * 32768 / 180 = 1073741824.
                        Result = (int)(Value * 65536 * 32768 / 180);
                        break;

                    case ComUnitType.ROTORANGLE1000:
                        Result = (int)((Value * 1000) / TotalFeedConstant);
                        break;

                    case ComUnitType.GAIN:
                        Result = (int)(Value * 65536);
                        break;

                    case ComUnitType.VOLT:
                        Result = (int)(Value * 65536);
                        break;

                    case ComUnitType.CURRENT:
                        Result = (int)(Value * 65536);
                        break;

                    case ComUnitType.CURRENTEFF:
                        Result = (int)(Value * 92681.9024896);
                        break;

                    case ComUnitType.TORQUE:
                        Result = (int)((Value * 92681.9024896) / TorqueConstant);
                        break;

                    case ComUnitType.TORQUEFEEDFORWARD:
                        Result = (int)(Value * 0x1000000);
                        break;

                    case ComUnitType.TORQUESCALE:
                        Result = (int)((Value * 92681.9024896) / TorqueConstant);
                        break;

                    case ComUnitType.POWER:
                    case ComUnitType.RESISTANCE:
                        Result = (int)(Value * 256.0);
                        break;

                    case ComUnitType.TEMP:
                        Result = (int)(Value * 16.0);
                        break;

                    case ComUnitType.TORQUECONSTANT:
                        Result = (int)(Value * 0x1000);
                        break;

                    case ComUnitType.TORQUECHANGE:
                        Result = (int)((Value * 362.0386816) / TorqueConstant);
                        break;

                    case ComUnitType.PERCENT:
                        d = Value * 655.36;
                        Result = (int)d;
                        break;

                    case ComUnitType.FEEDCONSTANT:
                    case ComUnitType.FACTOR:
                        Result = (int)(Value * 0x10000);
                        break;


                    case ComUnitType.POSH:
                        // Both halves come from the same rounded 64-bit number (Value /
                        // TotalFeedConstant) * 2^32. With feed 1, 1.5 gives 6442450944, so POSH
                        // returns 1 and POSL returns the low 32 bits 0x80000000, which as int is
                        // -2147483648.
                        Result = (int)(Convert.ToInt64((Value / (double)TotalFeedConstant) * 4294967296.0)>>32);                        
                        break;

                    case ComUnitType.POSL:
                        Result = (int)Convert.ToInt64((Value / (double)TotalFeedConstant) * 4294967296.0);                        
                        break;

                    default:
                        // Convert.ToInt32 rounds to the nearest integer, unlike the truncating
                        // casts in the other cases; values beyond the int range saturate.
                        Result = Convert.ToInt32(Math.Max(int.MinValue, Math.Min(int.MaxValue, Value * 10000)));
                        break;


                }

                return Result;

            }
            catch(Exception ex)
            {
                String mDEOut = "ConvertDoubleToControllerINT(): Conversion failed with FEEDCONSTANT: " + TotalFeedConstant.ToString("0.0") + " and TorqueConstant: " + TorqueConstant.ToString("0.0");

                // On any exception the input is truncated to int without scaling.
                return (int)Value;
            }

        }


        /// <summary>
        /// Resets through the normal setters, so change flags are raised as for any write. A
        /// position half zeroes itself and its partner through SetValue64, and STRING units get an
        /// empty string. Everything else goes through SetValue(int), which reroutes double and uint
        /// objects to their own setters and leaves int objects that carry another unit unchanged.
        /// </summary>
        internal void ClearValue()
        {
            if (OutUnitType == ComUnitType.POSH || OutUnitType == ComUnitType.POSL)
            {
                SetValue64(0,false);
            }
            else
            {
                if (OutUnitType == ComUnitType.STRING)
                {
                    SetValue("");
                }
                else
                {
                    SetValue(0);
                }
            }
        }

        /// <summary>
        /// Returns a raw-per-unit factor for OutUnitType, which GetValue_Double reads for the
        /// analog-output scale objects. SPEED and POS divide by the current TotalFeedConstant, and
        /// units without a case give 1. This table is separate from the two conversion functions,
        /// so editing one does not change the other.
        /// </summary>
        public double GetUnitFactor()
        {
            switch (OutUnitType)
            {
                case ComUnitType.CURRENT:
                    return 0x10000;

                case ComUnitType.CURRENTEFF:
                    return 92681.9024896;

                case ComUnitType.ACCEL:
                    return 15360 / 100.0;

                case ComUnitType.SPEED:
                    return 245760 / Service.TotalFeedConstant;                    

                case ComUnitType.POS:
                    return 65536 / Service.TotalFeedConstant;

               

                case ComUnitType.POSH:
                    return 1;

                case ComUnitType.POSL:
                    return 0xFFFFFFFF;

                case ComUnitType.TORQUE:
                    return 0x1000;

                case ComUnitType.VOLT:
                    return 0x10000;

                case ComUnitType.POWER:
                    return 256;

                case ComUnitType.GAIN:
                    return 0x10000;

                case ComUnitType.TIME:
                    return 0x2710;

                case ComUnitType.TEMP:
                    return 0x10;

                case ComUnitType.FACTOR:
                    return 0x10000;

                case ComUnitType.PERCENT:
                    return 0x10000;

                case ComUnitType.RESISTANCE:
                    return 0x1000;

                case ComUnitType.ROTORANGLE:
                    return 0xB60B61;

                case ComUnitType.TORQUECHANGE:
                    return 256;
            }

            return 1;
        }

        /// <summary>
        /// Writes both raw bounds under MinMaxValueLocker, the lock the iMinValue and iMaxValue
        /// getters also take.
        /// </summary>
        internal void SetMinMax(int Min, int Max)
        {
            lock(MinMaxValueLocker)
            {
                _iMinValue = Min;
                _iMaxValue = Max;
            }
            
        }

        /// <summary>
        /// Bounds are stored raw, converted with the current OutUnitType and constants. MinValue
        /// and MaxValue convert them back on every read, so they follow later changes of
        /// TotalFeedConstant. For POSH or POSL each bound becomes only that object's 32-bit half.
        /// </summary>
        internal void SetMinMax(double Min,double Max)
        {              
            int iMin = ConvertDoubleToControllerINT(OutUnitType, Min,Service.TotalFeedConstant,Service.TorqueConstant);
            int iMax = ConvertDoubleToControllerINT(OutUnitType, Max, Service.TotalFeedConstant, Service.TorqueConstant);

            SetMinMax(iMin, iMax);
                      
        }

        /// <summary>
        /// Clamps a boxed value to the bounds and returns it, keeping the boxed type where a bound
        /// replaces it. Double objects compare only a boxed double, against MinValue and MaxValue
        /// in engineering units; int and uint objects use the raw iMinValue and iMaxValue. Other
        /// boxed types, and objects of other OutVariableTypes, come back unchanged.
        /// </summary>
        internal object CheckBounds(object Value)
        {
            if (OutVariableType == typeof(double))
            {
                if (Value is double)
                {                 

                    if((double)Value < MinValue)
                    {
                        Value = MinValue;
                    }
                    else
                    {
                        if (((double)Value > MaxValue))
                        {
                            Value = MaxValue;
                        }
                    }                   

                }
                
                return Value;
            }
            else
            {
                if (OutVariableType == typeof(int))
                {
                    if (Value is int ivalue)
                    {                        
                        if(ivalue< iMinValue)
                        {
                            Value = iMinValue;
                        }
                        else
                        {
                            if(ivalue > iMaxValue)
                            {
                                Value = iMaxValue;
                            }
                        }                        
                    }
                    else
                    { 
                        if(Value is uint ivalueUint)
                        { 
                            // A uint is compared with bounds floored at 0: with iMinValue -10 and
                            // iMaxValue 100, uint 5 stays 5 and uint 200 becomes 100.
                            if(ivalueUint < (uint)Math.Max(0,iMinValue))
                            {
                                Value = (uint)Math.Max(0,iMinValue);
                            }
                            else
                            {
                                if (ivalueUint > (uint)Math.Max(0,iMaxValue))
                                {
                                    Value = (uint)Math.Max(0,iMaxValue);
                                }
                            }                                   
                        }

                    }

                    return Value;
                }

                if (OutVariableType == typeof(uint))
                {
                    if (Value is uint ivalue)
                    {
                        // Comparisons here are unsigned, so the default uint max of -1 acts as
                        // 4294967295 and no uint exceeds it. An int input is reinterpreted the
                        // same way, with -1 counting as 4294967295.
                        if (ivalue < (uint)iMinValue)
                        {
                            Value = (uint)iMinValue;
                        }
                        else
                        {
                            if (ivalue > (uint)iMaxValue)
                            {
                                Value = (uint)iMaxValue;
                            }
                        }
                    }
                    else
                    {
                        if (Value is int ivalueInt)
                        {
                            if ((uint)ivalueInt < (uint)iMinValue)
                            {
                                Value = iMinValue;
                            }
                            else
                            {
                                if ((uint)ivalueInt > (uint)iMaxValue)
                                {
                                    Value = iMaxValue;
                                }
                            }
                        }
                    }

                    return Value;
                }

                return Value;
            }
        }

        /// <summary>
        /// Sets every bit of Flag and leaves the others.
        /// </summary>
        public void SetFlag(ComStatusFlags Flag)
        {
            Flags |= Flag;
        }

        /// <summary>
        /// Clears every bit of Flag and leaves the others.
        /// </summary>
        public void ClearFlag(ComStatusFlags Flag)
        {
            Flags &= ~Flag;
        }

        /// <summary>
        /// Chooses the display unit from an analog function code: 1-2 SPEED, 3-7 CURRENTEFF, 8 and
        /// 9 ROTORANGLE, 11-12 POS, 13 VOLT. Code 0, 10 or anything above 13 gives NONE. The raw
        /// word is kept and only its interpretation changes.
        /// </summary>
        internal void SetAnalogUnitType(UInt32 Function)
        {
            if (Function >= 1 && Function <= 2)
            {
                OutUnitType = ComUnitType.SPEED;
            }
            else
            {
                if (Function >= 3 && Function <= 7)
                {
                    OutUnitType = ComUnitType.CURRENTEFF;
                }
                else
                {
                    if (Function == 8)
                    {
                        OutUnitType = ComUnitType.ROTORANGLE;
                    }
                    else
                    {
                        if (Function == 9)
                        {
                            OutUnitType = ComUnitType.ROTORANGLE;
                        }
                        else
                        {
                            if (Function >= 11 && Function <= 12)
                            {
                                OutUnitType = ComUnitType.POS;
                            }
                            else
                            {
                                if (Function == 13)
                                {
                                    OutUnitType = ComUnitType.VOLT;
                                }
                                else
                                {
                                    OutUnitType = ComUnitType.NONE;
                                }
                            }
                        }
                    }
                }
            }
            // Clearing HASVALUE makes the next IntValue write raise CHANGED and PARAMCHANGED even
            // if the raw word is the same. CHANGED and UNITCHANGED are raised at once to report
            // the new unit.
            Flags &= ~ComStatusFlags.HASVALUE;
            Flags |= ComStatusFlags.CHANGED;
            Flags |= ComStatusFlags.UNITCHANGED;
        }      

        /// <summary>
        /// Changes the unit alone: unlike SetAnalogUnitType it touches no flags, so nothing is
        /// reported as changed.
        /// </summary>
        internal void SetUnitType(ComUnitType UnitType)
        {
            OutUnitType = UnitType;
        }

        /// <summary>
        /// Routes a boxed value to the typed overload by its run-time type, always without
        /// SetTemporary. An enum is unboxed with (int), which succeeds only for enums whose
        /// underlying type is int. Value must not be null once it is not a double, because GetType
        /// is called on it. Types other than double, int, enum, uint and string return false.
        /// </summary>
        public bool SetValue(object value)
        {
            if (value is double)
            {
                return SetValue((double)value);
            }
            else
            {
                if (value is int || value.GetType().IsEnum == true)
                {
                    return SetValue((int)value);
                }
                else
                {
                    if (value is uint)
                    {
                        return SetValue((uint)value);
                    }
                    else
                    {
                        if (value is string)
                        {
                            return SetValue((string)value);
                        }
                    }
                }
            }

            return false;

        }               

        /// <summary>
        /// Accepts only double objects and stores a scaled raw word; returns false for another type
        /// or on any exception during conversion.
        /// </summary>
        internal bool SetValue(double value, bool SetTemporary = false)
        {
            try
            {
                if (OutVariableType != typeof(double))
                {
                    return false;
                }

                // The backup is taken only while RESTORE is unset, so a chain of temporary writes
                // keeps the value from before the first one until RestoreBackup clears the flag.
                if (SetTemporary)
                {
                    if (HasFlag(ComStatusFlags.RESTORE) == false)
                    {
                        StoreBackup();

                    }
                }

                

                if (OutUnitType == ComUnitType.POSL || OutUnitType == ComUnitType.POSH)
                {
                    return SetValue64(value, SetTemporary);
                }
                else
                {
                    // Example with unit TIME: 2.5 stores 25000.
                    IntValue = ConvertDoubleToControllerINT(OutUnitType, value, Service.TotalFeedConstant, Service.TorqueConstant);

                    if (ID == ComObjectType.EINRICHTDREHZAHL)
                    {
                        IntValue = Math.Min(IntValue, 65535); //Darf nicht größer als 65535 sein
                    }
                    
                }

            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        internal bool SetValue(int value,bool SetTemporary = false)
        {

            // uint objects take non-negative ints through the uint overload, and double objects
            // treat the int as an engineering value (5 means 5.0, not raw 5). A negative int on a
            // uint object falls through to the checks below.
            if (OutVariableType == typeof(uint) && value >= 0)
            {
                return SetValue((uint)value);
            }

            if (OutVariableType == typeof(double))
            {
                return SetValue((double)value);
            }

            // Only unitless, IPADDRESS, or one of the two analog-output scale objects accept a raw
            // int.
            if (OutUnitType != ComUnitType.NONE && OutUnitType != ComUnitType.IPADDRESS && ID != ComObjectType.SCALEAOUT0 && ID != ComObjectType.SCALEAOUT1
                
                )
            {
                return false;
            }

            // Same single-backup rule as in SetValue(double).
            if (SetTemporary)
            {
                if (HasFlag(ComStatusFlags.RESTORE) == false)
                {
                    StoreBackup();

                }
            }



            // A POSH object keeps its own word in IntValueH; this write raises no flags, since
            // only the IntValue setter does.
            if (OutUnitType == ComUnitType.POSH)
            {
                IntValueH = value;
            }
            else
            {                
                IntValue = value;
            }

            return true;
        }

        /// <summary>
        /// Accepts only uint objects and stores the value bit for bit, so 4294967295 is kept as -1
        /// and read back through GetValue_UInt.
        /// </summary>
        internal bool SetValue(uint value, bool SetTemporary = false)
        {
            if (OutVariableType != typeof(uint))
            {
                return false;
            }

            if (SetTemporary)
            {
                if (HasFlag(ComStatusFlags.RESTORE) == false)
                {
                    StoreBackup();

                }
            }

            IntValue = (int)value;

            return true;
        }

        /// <summary>
        /// Parses text for int, uint and double objects, stores text for string objects and returns
        /// false otherwise. Parse errors from Convert are not caught and reach the caller.
        /// </summary>
        internal bool SetValue(String value, bool SetTemporary = false)
        {
            if (OutVariableType != typeof(string))
            {
                if (OutVariableType == typeof(int))
                {
                    //parse hex strings in base 16

                    if (value.Contains("0x"))
                    {
                        // Convert.ToInt32 with base 16 accepts a leading 0x, so "0x1F" gives 31.
                        // Text without 0x is parsed as decimal.
                        return SetValue(Convert.ToInt32(value, 16));
                    }
                    else
                    {
                        return SetValue(Convert.ToInt32(value));
                    }
                }
                else
                {
                    if (OutVariableType == typeof(uint))
                    {
                        if (value.Contains("0x"))
                        {
                            return SetValue(Convert.ToUInt32(value, 16));
                        }
                        else
                        {
                            return SetValue(Convert.ToUInt32(value));
                        }

                    }

                    else
                    {
                        if (OutVariableType == typeof(double))
                        {
                            // When both separators appear, the dot is taken as a thousands
                            // separator: "1.234,5" becomes "1234.5". A lone comma is a decimal
                            // comma, so "1,5" becomes "1.5"; text with dots only is left as it is.
                            if (value.Contains(",") && value.Contains("."))
                            {
                                value = value.Replace(".", "").Replace(",", ".");
                            }
                            else
                            {
                               if(value.Contains(","))
                                {
                                    value = value.Replace(",", ".");

                                }
                            }

                            // Separators are normalised first, so the invariant-culture parse
                            // gives the same result on any machine locale.
                            return SetValue(Convert.ToDouble(value,CultureInfo.InvariantCulture));                            
                        }
                    }
                   

                        return false;                        
                        
                        
                    
                }
                
            }
            else
            {
                if (SetTemporary)
                {
                    if (HasFlag(ComStatusFlags.RESTORE) == false)
                    {
                        StoreBackup();

                    }
                }

               

                if (OutUnitType == ComUnitType.IPADDRESS && !string.IsNullOrWhiteSpace(value))
                {
                    byte b0;
                    byte b1;
                    byte b2;
                    byte b3;
                    // At most four parts are produced; each is parsed as int and cut to its low
                    // byte, so "300" would land as 44.
                    string[] parts = value.Split(new char[] { '.' }, 4);
                    if (parts.Length >= 4)
                    {
                        b0 = (byte)Convert.ToInt32(parts[0]);
                        b1 = (byte)Convert.ToInt32(parts[1]);
                        b2 = (byte)Convert.ToInt32(parts[2]);
                        b3 = (byte)Convert.ToInt32(parts[3]);
                        IntValue = (b0 << 24) | (b1 << 16) | (b2 << 8) | b3;
                    }
                    else
                    {
                        // Text without four dotted parts is taken as the packed int itself; if
                        // parsing fails, a fixed fallback value is stored.
                        int parsedValue;
                        try
                        {
                            parsedValue = int.Parse(value);
                        }
                        catch (Exception)
                        {
                            parsedValue = -1062731694;
                        }
                        IntValue = parsedValue;
                    }
                }
                else
                {
                    StringValue = value;
                }

              
            }

            return true;
        }

        /// <summary>
        /// Writes a 64-bit position into both halves of a POSH/POSL pair. The partner is the low
        /// half at ID + 1 for POSH, or the high half at ID - 1 for POSL, and both objects keep the
        /// same IntValueH and IntValue. The value is divided by TotalFeedConstant and rounded to
        /// 32.32 fixed point; a NaN or zero constant leaves both words 0.
        /// </summary>
        internal bool SetValue64(double value, bool SetTemporary = false)
        {
            if (OutVariableType != typeof(double))
            {
                return false;
            }            

            if (OutUnitType != ComUnitType.POSH && OutUnitType != ComUnitType.POSL)
            {
                return false;
            }

            if (SetTemporary)
            {
                if (HasFlag(ComStatusFlags.RESTORE) == false)
                {
                    StoreBackup();

                }
            }

            try
            {
                int IH = 0;
                int IL = 0;

                if (!double.IsNaN(Service.TotalFeedConstant) && Service.TotalFeedConstant != 0)
                {
                    // Example with feed 1: 1.5 gives 6442450944, so the high word is 1 and the low
                    // word is -2147483648 (0x80000000).
                    long fixedPoint = Convert.ToInt64((double)((double)((double)value / Service.TotalFeedConstant) * 4294967296.0));
                    IH = (int)(fixedPoint >> 0x20);
                    IL = (int)fixedPoint;
                }
                ComObject mObj = null;

                if (OutUnitType == ComUnitType.POSH)
                {
                    ComObjectType lowPartnerID = ID + 1;
                    mObj = Service.Get(lowPartnerID);
                }
                else
                {
                    ComObjectType highPartnerID = ID - 1;
                    mObj = Service.Get(highPartnerID);
                }

                if (mObj != null)
                {
                    // When the high word changes, writing IL + 1 before IL ensures at least one of
                    // the two IntValue writes differs from the stored low word. The setter then
                    // raises CHANGED, PARAMCHANGED and HASVALUE even if only the high word moved,
                    // since the IntValueH setter raises no flags.
                    if (mObj.IntValueH != IH)
                    {
                        mObj.IntValueH = IH;
                        mObj.IntValue = IL + 1;
                    }
                    mObj.IntValue = IL;
                }
                // Same change-forcing sequence for this object, after the partner has been
                // written.
                if (IntValueH != IH)
                {
                    IntValueH = IH;
                    IntValue = IL + 1;
                }
                IntValue = IL;
            }
            catch (Exception)
            {
            }

            // Exceptions inside the try, such as an overflow in Convert.ToInt64, are swallowed and
            // true is still returned; words already written stay.
            return true;
        }

        /// <summary>
        /// Same pair update as SetValue64(double), but with raw high and low words supplied by the
        /// caller, so there is no scaling or rounding.
        /// </summary>
        internal bool SetValue64(int High,int Low, bool SetTemporary = false)
        {
            if (OutVariableType != typeof(double))
            {
                return false;
            }

            if (OutUnitType != ComUnitType.POSH && OutUnitType != ComUnitType.POSL)
            {
                return false;
            }

            if (SetTemporary)
            {
                if (HasFlag(ComStatusFlags.RESTORE) == false)
                {
                    StoreBackup();

                }
            }


            ComObject mObj = null;

            if (OutUnitType == ComUnitType.POSH)
            {
                ComObjectType lowPartnerID = ID + 1;
                mObj = Service.Get(lowPartnerID);
            }
            else
            {
                ComObjectType highPartnerID = ID - 1;
                mObj = Service.Get(highPartnerID);
            }

            if (mObj != null)
            {
                if (mObj.IntValueH != High)
                {
                    mObj.IntValueH = High;
                    mObj.IntValue = Low + 1;
                }
                mObj.IntValue = Low;
            }
            if (IntValueH != High)
            {
                IntValueH = High;
                IntValue = Low + 1;
            }
            IntValue = Low;

            return true;
        }

        /// <summary>
        /// Stores a raw word read from the controller with no scaling, bounds or type check. For a
        /// POSH/POSL pair the word is copied into the matching half of both objects, so each keeps
        /// the full 64-bit position for GetValue_64. A POSH read updates only IntValueH and raises
        /// no change flags; a POSL read goes through the IntValue setter.
        /// </summary>
        internal bool SetValueFromController(int value,bool SetTemporary = false)
        {
            if (SetTemporary)
            {
                if (HasFlag(ComStatusFlags.RESTORE) == false)
                {
                    StoreBackup();

                }
            }


            if (OutUnitType == ComUnitType.POSH || OutUnitType == ComUnitType.POSL)
            {
                ComObject mObj;

                if (OutUnitType == ComUnitType.POSH)
                {
                    ComObjectType lowPartnerID = ID + 1;
                    mObj = Service.Get(lowPartnerID);


                    if (mObj != null)
                    {
                        mObj.IntValueH = value;
                    }
                    IntValueH = value;
                }
                else
                {
                    ComObjectType highPartnerID = ID - 1;
                    mObj = Service.Get(highPartnerID);

                    if (mObj != null)
                    {
                        mObj.IntValue = value;
                    }
                    IntValue = value;
                }                
            }
            else
            {               
               
                IntValue = value;
              
            }

            return true;
        }

        internal bool SetValueFromController(uint value)
        {
            // Passes the uint bits on as int (4294967295 as -1) and always reports true.
            SetValueFromController((int)value);

            return true;
        }      

        /// <summary>
        /// Counterpart of SetValueFromController: the word sent is the high half for POSH and the
        /// low word for every other unit, POSL included.
        /// </summary>
        internal int GetValueForController()
        {
            if (OutUnitType != ComUnitType.POSH)
            {
                return IntValue;
            }
            else
            {
                return IntValueH;
            }            
        }

        /// <summary>
        /// Snapshots both words and the string and marks RESTORE. The setters in this class check
        /// RESTORE first so the oldest snapshot survives; a direct call overwrites it.
        /// </summary>
        internal void StoreBackup()
        {
            this._IntValueH_Backup = this._IntValueH;
            this._IntValueL_Backup = this._IntValueL;
            this._StringValue_Backup = this._StringValue;
            this.SetFlag(ComStatusFlags.RESTORE);
        }

        /// <summary>
        /// Writes the backing fields directly, bypassing the setters, so restoring raises no
        /// CHANGED or PARAMCHANGED; returns false when no backup is pending. Other flags keep their
        /// current state.
        /// </summary>
        internal bool RestoreBackup()
        {
            if (HasFlag(ComStatusFlags.RESTORE) == true)
            {
                this._IntValueH = this._IntValueH_Backup;
                this._IntValueL = this._IntValueL_Backup;
                this._StringValue = this._StringValue_Backup;
                this.ClearFlag(ComStatusFlags.RESTORE);
                return true;
            }
            else
            {
                return false;
            }
        }
       
        /// <summary>
        /// Appends the GetUnit label, with its linear-motion default, to GetValue_String's text;
        /// text that ends up blank becomes an empty string.
        /// </summary>
        private string GetValue_Text()
        {
            var Value = GetValue_String();

            var Unit = GetUnit(OutUnitType);

            if (!string.IsNullOrWhiteSpace(Unit))
            {
                Value += " " + Unit;
            }

            if (!string.IsNullOrWhiteSpace(Value))
            {
                return Value;
            }

            return "";
        }

        private double GetValue_Double()
        {
            try
            {
                if (RegisterType == RegisterType.Controller)
                {
                    // For the two analog-output scale objects on a Controller register, the stored
                    // word is read relative to the owner's AOUTRANGE and AOUTRESOLUTION values and
                    // this object's unit factor.
                    if (ID == ComObjectType.SCALEAOUT0  ||
                        ID == ComObjectType.SCALEAOUT1)
                    {
                        double f = GetUnitFactor();
                        double aMax = Service.GetComObjectValue<double>(ComObjectType.AOUTRANGE);

                        double aRes = Service.GetComObjectValue<double>(ComObjectType.AOUTRESOLUTION);


                        double result = (aMax / (IntValue * f * aRes)) * (double)0xFFFFFFFF;

                        return result;
                    }
                }

                // Positions combine both halves through GetValue_64 before multiplying by
                // TotalFeedConstant; every other unit goes through
                // ConvertControllerINTToDoubleValue.
                if (OutUnitType == ComUnitType.POSL || OutUnitType == ComUnitType.POSH)
                {
                    return GetValue_64() * Service.TotalFeedConstant;
                }
                else
                {
                    return ConvertControllerINTToDoubleValue(OutUnitType, IntValue, 0, Service.TotalFeedConstant, Service.TorqueConstant);

                }
            }
            catch(Exception ex)
            {
                String mDEOut = "GetValue_Double(): Conversion failed with FEEDCONSTANT: " + Service.TotalFeedConstant.ToString("0.0") + " and TorqueConstant: " + Service.TorqueConstant.ToString("0.0");

                // A failure is logged through the owner with both constants, and the value reads
                // as 0.
                Service.LogEvent(mDEOut, 0, LogType.EXCEPTION, ex);

                return 0;
            }

        }

        private string GetValue_String(int Decimals = -1)
        {
            if (OutVariableType == typeof(string))
            {
                if (OutUnitType == ComUnitType.IPADDRESS)
                {
                    return string.Format(CultureInfo.InvariantCulture,"{0:D}.{1:D}.{2:D}.{3:D}", new object[] { ((IntValue >> 0x18) & 0xff), ((IntValue >> 0x10) & 0xff), ((IntValue >> 8) & 0xff), (IntValue & 0xff) });
                }
                return StringValue;
            }
            else
            {
                if (OutVariableType == typeof(int))
                {
                    return Convert.ToString(GetValue_Int());
                }
                else
                {
                    if (OutVariableType == typeof(uint))
                    {
                        return Convert.ToString(GetValue_UInt());
                    }

                    else
                    {
                        double num = GetValue_Double();
                        // Rounding is away from zero and happens before formatting: 2.25 with
                        // Decimals 1 gives 2.3. Decimals above the format's three places add
                        // nothing.
                        if (Decimals > -1)
                        {
                            num = Math.Round(num, Decimals, MidpointRounding.AwayFromZero);
                        }
                        switch (OutUnitType)
                        {
                            case ComUnitType.TIME:
                                {
                                    return string.Format(CultureInfo.InvariantCulture,"{0:0.0##}", num);
                                }
                            case ComUnitType.SPEEDRPM:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);
                                }
                            case ComUnitType.SPEEDMMS:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);
                                }
                            case ComUnitType.SPEED:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);
                                }
                            case ComUnitType.ACCEL:
                                {
                                return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);
                            }
                            case ComUnitType.POS:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);
                                }
                            case ComUnitType.POSH:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);
                                }
                            case ComUnitType.POSL:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);
                                }
                            case ComUnitType.ROTORANGLE:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);
                                }

                            case ComUnitType.ROTORANGLE1000:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);                                    
                                }


                            case ComUnitType.GAIN:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);

                                }
                            case ComUnitType.VOLT:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);
                                }
                            case ComUnitType.CURRENT:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);
                                }
                            case ComUnitType.CURRENTEFF:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);
                                }
                            case ComUnitType.TORQUE:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);
                                }
                             case ComUnitType.TORQUEFEEDFORWARD:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);
                                }

                            case ComUnitType.TORQUESCALE:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);

                                }
                            case ComUnitType.POWER:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0}", num);
                                }
                            case ComUnitType.RESISTANCE:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0}", num);

                                }
                            case ComUnitType.TEMP:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0}", num);

                                }
                            case ComUnitType.TORQUECONSTANT:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);

                                }
                            case ComUnitType.TORQUECHANGE:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);

                            }
                            case ComUnitType.PERCENT:
                            {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0}", num);

                            }
                            case ComUnitType.FEEDCONSTANT:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);
                            }
                            case ComUnitType.FACTOR:
                                {
                                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", num);

                                }
                            default:
                                {
                                    // Units without a case use Convert.ToString, which follows the
                                    // current culture, unlike the branches above.
                                    return System.Convert.ToString(num);
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// POSH objects report their own high word, all others the low word.
        /// </summary>
        private int GetValue_Int()
        {
          
            if (OutUnitType != ComUnitType.POSH)
            {
                return IntValue;
            }
            else
            {

                return IntValueH;
            }
        }

        /// <summary>
        /// Same word choice as GetValue_Int, reinterpreted as unsigned, so -1 reads as 4294967295.
        /// </summary>
        private uint GetValue_UInt()
        {
            if (OutUnitType != ComUnitType.POSH)
            {
                return (uint)IntValue;
            }
            else
            {

                return (uint)IntValueH;
            }
        }

        private double GetValue_64()
        {            
            // High word signed, low word unsigned, divided by 2^32: high 1 and low -2147483648
            // give 1.5, and high -1 and low 0 give -1.0.
            return ((((long)IntValueH) << 32) | (uint)IntValue) / 4294967296.0;
        }



        #region Serialization

        /// <summary>
        /// Owning controller: it supplies TotalFeedConstant and TorqueConstant for every
        /// conversion, finds POSH/POSL partners by ID and receives log events.
        /// </summary>
        private readonly ControllerCore Service;

        /// <summary>
        /// Writes a ComObject child element with Type, ID and Value. Value comes from
        /// GetValue().ToString(), so a double follows the current culture; the separator handling
        /// in SetValue(string) lets ReadXml parse either decimal mark.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("ComObject");
            writer.WriteAttributeString("Type", RegisterType.ToString());
            writer.WriteAttributeString("ID", ID.ToString());
            writer.WriteAttributeString("Value", GetValue().ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Steps past the start tag of the element it is given and reads the attributes from the
        /// next node, the ComObject element WriteXml writes. An empty outer element is passed over
        /// without reading anything.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            bool isEmptyElement = reader.IsEmptyElement;
            reader.Read();
            if (!isEmptyElement)
            {
                if (reader.HasAttributes)
                {
                    string strFrom = reader.GetAttribute("Type");
                    string strKey = reader.GetAttribute("ID");
                    string strValue = reader.GetAttribute("Value");

                    // ID is accepted either as the enum name written by WriteXml or as a number.
                    ID = (ComObjectType)Enum.Parse(typeof(ComObjectType), strKey);

                    // Type is matched case-insensitively, and an unknown name leaves RegisterType
                    // as it was.
                    switch (strFrom.ToLower())
                    {
                        case "can":
                            {
                                RegisterType = RegisterType.CAN;
                                break;
                            }
                        case "controller":
                            {
                                RegisterType = RegisterType.Controller;
                                break;
                            }
                        case "profibus":
                            {
                                RegisterType = RegisterType.Profibus;
                                break;
                            }
                    }


                    // The text is parsed according to the OutVariableType this object already has,
                    // since the XML carries no type.
                    SetValue(strValue);

                    string Index = reader.GetAttribute("Index");
                    string SubIndex = reader.GetAttribute("SubIndex");
                    string DataSize = reader.GetAttribute("Datasize");

                    // Index and SubIndex are hexadecimal, and a present Index replaces the ID read
                    // above. If only one is given, Convert.ToInt32 turns the missing one, null,
                    // into 0.
                    if (!string.IsNullOrWhiteSpace(Index) || !string.IsNullOrWhiteSpace(SubIndex))
                    {
                        this.Index = (short)Convert.ToInt32(Index, 16);
                        ID = (ComObjectType)this.Index;

                        this.SubIndex = (byte)Convert.ToInt32(SubIndex, 16);

                        if (!string.IsNullOrWhiteSpace(DataSize))
                        {
                            // DATASIZEBYTE and DATASIZEWORD are kept mutually exclusive; any other
                            // size name clears both, while an absent Datasize leaves them as they
                            // were.
                            switch (DataSize.ToLower())
                            {
                                case "byte":
                                    {
                                        SetFlag(ComStatusFlags.DATASIZEBYTE);
                                        ClearFlag(ComStatusFlags.DATASIZEWORD);
                                        break;
                                    }
                                case "word":
                                    {
                                        SetFlag(ComStatusFlags.DATASIZEWORD);
                                        ClearFlag(ComStatusFlags.DATASIZEBYTE);
                                        break;
                                    }

                                default:
                                    {
                                        ClearFlag(ComStatusFlags.DATASIZEBYTE);
                                        ClearFlag(ComStatusFlags.DATASIZEWORD);
                                        break;
                                    }
                            }
                        }
                    }


                }

                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Supplies no schema, which IXmlSerializable permits.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        #endregion



        #region Properties
        /// <summary>
        /// Lower bound in engineering units; non-double objects return the raw bound. A POSH/POSL
        /// half rebuilds the 64-bit bound from the POSH object's raw min (high word) and the POSL
        /// object's raw min (low word), so both halves report the same position.
        /// </summary>
        public Double MinValue
        { get { 
                //Special scaling for controller window znc, zsn, zfb

                if(OutVariableType != typeof(double))
                {
                    return iMinValue;
                }

                if (OutUnitType == ComUnitType.POSL)
                {
                    ComObject mHighOffset = Service.Get(ID - 1);
                    return ConvertControllerINTToDoubleValue(ComUnitType.POSL, mHighOffset.iMinValue, (UInt32)this.iMinValue, Service.TotalFeedConstant,Service.TorqueConstant);
                }
                else
                {
                    if (OutUnitType == ComUnitType.POSH)
                    {
                        ComObject mLowOffset = Service.Get(ID + 1);
                        return ConvertControllerINTToDoubleValue(ComUnitType.POSH, this.iMinValue, (UInt32)mLowOffset.iMinValue, Service.TotalFeedConstant, Service.TorqueConstant);
                    }
                    else
                    {
                        return ConvertControllerINTToDoubleValue(OutUnitType, this.iMinValue, 0, Service.TotalFeedConstant, Service.TorqueConstant);
                    }
                }
            }
          }


        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        /// <value>
        /// The maximum value.
        /// </value>
        public Double MaxValue
        { 
            // Like MinValue, but for UInt32 input types the raw words widen as unsigned: for POS
            // with feed 1, a raw max of -1 reads as about 65536.0 instead of about -0.000015.
            get{
                //Special scaling for controller window znc, zsn, zfb
                if (OutVariableType != typeof(double))
                {
                    return iMaxValue;
                }

                if (OutUnitType == ComUnitType.POSL)
                {
                    ComObject mHighOffset = Service.Get(ID - 1);
                    if (InVariableType == typeof(UInt32))
                    {
                        return ConvertControllerINTToDoubleValue(ComUnitType.POSL, (UInt32)mHighOffset.iMaxValue, (UInt32)this.iMaxValue, Service.TotalFeedConstant, Service.TorqueConstant);
                    }
                    else
                    {
                        return ConvertControllerINTToDoubleValue(ComUnitType.POSL, mHighOffset.iMaxValue, (UInt32)this.iMaxValue, Service.TotalFeedConstant, Service.TorqueConstant);
                    }
                    
                }
                else
                {
                    if (OutUnitType == ComUnitType.POSH)
                    {
                        ComObject mLowOffset = Service.Get(ID + 1);
                        if (InVariableType == typeof(UInt32))
                        {
                            return ConvertControllerINTToDoubleValue(ComUnitType.POSH, (UInt32)this.iMaxValue, (UInt32)mLowOffset.iMaxValue, Service.TotalFeedConstant, Service.TorqueConstant);
                        }
                        return ConvertControllerINTToDoubleValue(ComUnitType.POSH, this.iMaxValue, (UInt32)mLowOffset.iMaxValue, Service.TotalFeedConstant, Service.TorqueConstant);
                    }
                    else
                    {
                        if (InVariableType == typeof(UInt32))
                        {
                            return ConvertControllerINTToDoubleValue(OutUnitType, (UInt32)this.iMaxValue, 0, Service.TotalFeedConstant, Service.TorqueConstant);
                        }
                        return ConvertControllerINTToDoubleValue(OutUnitType, this.iMaxValue, 0, Service.TotalFeedConstant, Service.TorqueConstant);
                    }
                }
            }
        }

        /// <summary>
        /// Raw lower bound in controller units, read under MinMaxValueLocker; besides the
        /// constructor, SetMinMax is its writer here.
        /// </summary>
        public int iMinValue
        {
            get {
                lock (MinMaxValueLocker) {
                    return _iMinValue;
                }
                
            }

           
        }

        /// <summary>
        /// Raw upper bound, read under the same lock as iMinValue.
        /// </summary>
        public int iMaxValue
        { get {
                lock (MinMaxValueLocker) { 
                    return _iMaxValue;
                }
                
            }
        }

        /// <summary>
        /// Also the key for partner lookup: a POSH object expects its low half at ID + 1 and a POSL
        /// object its high half at ID - 1. ReadXml can replace it.
        /// </summary>
        public ComObjectType ID { get; private set; }

        public RegisterType RegisterType { get; private set; }

        public Type InVariableType { get; private set; }

        public Type OutVariableType { get; private set; }

        public ComUnitType OutUnitType { get; private set; }

        /// <summary>
        /// Taken by the accessors of IntValueH, IntValue and StringValue around every read and
        /// write of their backing fields.
        /// </summary>
        public object DataLocker = new object();

        /// <summary>
        /// Guards _iMinValue and _iMaxValue in SetMinMax and in the iMinValue and iMaxValue
        /// getters.
        /// </summary>
        public object MinMaxValueLocker = new object();
        
        public System.Int16 Index { get; private set; }

        public System.Byte SubIndex { get; private set; }

        public XMLCategory Category { get; private set; }

        public ComObjectType PointerID { get; private set; }

        /// <summary>
        /// Status bits shared by the value setters, SetAnalogUnitType, the backup methods and
        /// ReadXml.
        /// </summary>
        private ComStatusFlags Flags { get; set; }

        /// <summary>
        /// High word, meaningful for POSH/POSL pairs. Its setter raises no change flag, which is
        /// why the 64-bit writers follow a high-word change with two IntValue writes.
        /// </summary>
        private int IntValueH
        {
            get
            {
                lock (DataLocker)
                {
                    return _IntValueH;
                }
            }
            set
            {
                lock(DataLocker)
                {
                    _IntValueH = value;
                }
            }
        }


        /// <summary>
        /// Low word, or the whole raw value for objects that are not positions.
        /// </summary>
        private int IntValue
        {
            get
            {
                lock(DataLocker)
                {
                    return this._IntValueL;
                }
              
            }
            set
            {
                lock(DataLocker)
                {
                    // Flags are raised on a real change, or on the first write since HASVALUE was
                    // cleared. They are only ever added here; ClearFlag is what removes them.
                    if ((this._IntValueL != value) || !Flags.HasFlag(ComStatusFlags.HASVALUE))
                    {
                        Flags |= ComStatusFlags.CHANGED | ComStatusFlags.PARAMCHANGED | ComStatusFlags.HASVALUE;
                    }
                    this._IntValueL = value;
                }

               
            }
        }

        private string StringValue
        { get
            {
                lock(DataLocker)
                {
                    return _StringValue;
                }
                
            }
            // Raises CHANGED and PARAMCHANGED only when the text differs by ordinal comparison,
            // and never sets HASVALUE.
            set
            {
                lock(DataLocker)
                {
                    if (_StringValue != value)
                    {
                        _StringValue = value;
                        Flags |= ComStatusFlags.CHANGED | ComStatusFlags.PARAMCHANGED;
                    }
                }
               

            }
        }

        /// <summary>
        /// Snapshot written by StoreBackup and read back by RestoreBackup; it means something only
        /// while RESTORE is set.
        /// </summary>
        private int _IntValueH_Backup;
        private int _IntValueL_Backup;
        private int _IntValueH;
        private int _IntValueL;
        private string _StringValue;
        /// <summary>
        /// Until the constructor or SetMinMax narrows them, the raw bounds span the full int range.
        /// </summary>
        private int _iMinValue = int.MinValue;
        private int _iMaxValue = int.MaxValue;
        private string _StringValue_Backup = "";

        #endregion
    }
    #endregion
    
}
