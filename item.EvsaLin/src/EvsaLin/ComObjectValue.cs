/*
 * Holds one controller value in a typed wrapper: an int, uint, double or string Value together
 * with its unit type, limits, object IDs, index, sub-index, data size and the raw controller
 * integer UValue. Create chooses the subclass from the source's output type and fills every field
 * in one step, also storing the controller used later for unit conversion. Readers go through
 * GetValue, GetValue<T>, TValue or ToString, which adds the translated unit text from GetUnit to
 * the subclass's formatted value. The static ConvertValue overloads turn a value from one unit
 * into another through the controller integer, and the instance overload converts the stored
 * UValue. The integer subclasses also expose Value as four bytes and as single bits.
 */
using item.Shared;
using item.Shared.OS;
using item.Translation;
using System;
using System.Globalization;

namespace item.EvsaLin
{
    public abstract class ComObjectValue
    {
        /// <summary>
        /// Picks the subclass by comparing source.OutVariableType with exactly int, uint, double
        /// and string, in that order. It copies the source's metadata, typed value and controller
        /// integer into the new object. For any other type, such as long or bool, it returns null,
        /// so callers must check the result before use.
        /// </summary>
        internal static ComObjectValue Create(ComObject source, ControllerCore _Service)
        {
            if (source.OutVariableType == typeof(int))
            {
                // Size comes from the status flags, with DATASIZEBYTE checked before DATASIZEWORD:
                // a source carrying both reports Byte, and one carrying neither reports DWord. The
                // object initializer runs after the constructor, so VariableType and UnitType end
                // up as copied from source.
                return new ComObject_INT() { Service = _Service, ID = source.ID, PointerID = source.PointerID, UnitType = source.OutUnitType, VariableType = source.OutVariableType, MinValue = source.MinValue, MaxValue = source.MaxValue, iMinValue = source.iMinValue, iMaxValue = source.iMaxValue, Value = source.GetValue<int>(-1), UValue = source.GetValueForController(), Index = source.Index, SubIndex = source.SubIndex, Size = source.HasFlag(ComStatusFlags.DATASIZEBYTE) ? DataSize.Byte : source.HasFlag(ComStatusFlags.DATASIZEWORD) ? DataSize.Word : DataSize.DWord };
            }
            else if (source.OutVariableType == typeof(uint))
            {
                return new ComObject_UINT() { Service = _Service, ID = source.ID, PointerID = source.PointerID, UnitType = source.OutUnitType, VariableType = source.OutVariableType, MinValue = source.MinValue, MaxValue = source.MaxValue, iMinValue = source.iMinValue, iMaxValue = source.iMaxValue, Value = source.GetValue<uint>(-1), UValue = source.GetValueForController(), Index = source.Index, SubIndex = source.SubIndex, Size = source.HasFlag(ComStatusFlags.DATASIZEBYTE) ? DataSize.Byte : source.HasFlag(ComStatusFlags.DATASIZEWORD) ? DataSize.Word : DataSize.DWord };
            }
            else if (source.OutVariableType == typeof(double))
            {
                return new ComObject_DOUBLE() { Service = _Service, ID = source.ID, PointerID = source.PointerID, UnitType = source.OutUnitType, VariableType = source.OutVariableType, MinValue = source.MinValue, MaxValue = source.MaxValue, iMinValue = source.iMinValue, iMaxValue = source.iMaxValue, Value = source.GetValue<double>(-1), UValue = source.GetValueForController(), Index = source.Index, SubIndex = source.SubIndex, Size = source.HasFlag(ComStatusFlags.DATASIZEBYTE) ? DataSize.Byte : source.HasFlag(ComStatusFlags.DATASIZEWORD) ? DataSize.Word : DataSize.DWord };
            }
            else if (source.OutVariableType == typeof(string))
            {
                return new ComObject_STRING() { Service = _Service, ID = source.ID, PointerID = source.PointerID, UnitType = source.OutUnitType, VariableType = source.OutVariableType, MinValue = source.MinValue, MaxValue = source.MaxValue, iMinValue = source.iMinValue, iMaxValue = source.iMaxValue, Value = source.GetValue<string>(-1), UValue = source.GetValueForController(), Index = source.Index, SubIndex = source.SubIndex, Size = source.HasFlag(ComStatusFlags.DATASIZEBYTE) ? DataSize.Byte : source.HasFlag(ComStatusFlags.DATASIZEWORD) ? DataSize.Word : DataSize.DWord };
            }
            else
                return null;
        }

        /// <summary>
        /// Set only by Create, through the object initializers above. The instance ConvertValue
        /// reads its feed and torque constants, so an instance built directly with new has no
        /// controller here.
        /// </summary>
        private ControllerCore Service;

        public abstract string GetValue_String();

        public abstract T GetValue<T>();

        public abstract object GetValue();

        public abstract void SetValue(object value);

        /// <summary>
        /// Untyped access that forwards to the subclass GetValue and SetValue, so writing a boxed
        /// value of the wrong type is silently dropped.
        /// </summary>
        public object TValue
        {
            get
            {
                return GetValue();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Raw controller integer that Create captures from GetValueForController. SetValue and the
        /// typed Value setters do not update it, so after a write it can differ from Value. The
        /// instance ConvertValue still works from this stored integer.
        /// </summary>
        public int UValue { get; set; }

        /// <summary>
        /// Taken from the ID enum member's name, so it changes only when ID changes.
        /// </summary>
        public string Name
        {
            get { return ID.ToString(); }
        }

        public ComUnitType UnitType { get; protected set; }

        public Type VariableType { get; protected set; }

        public double MinValue { get; protected set; }

        public double MaxValue { get; protected set; }

        public double iMinValue { get; protected set; }

        public double iMaxValue { get; protected set; }

        /// <summary>
        /// These defaults apply only to instances not built through Create, which overwrites them
        /// from the source.
        /// </summary>
        public ComObjectType ID { get; protected set; } = ComObjectType.VARIABLE;

        public ComObjectType PointerID { get; protected set; } = ComObjectType.VARIABLE;

        public short Index { get; protected set; } = 0;

        public byte SubIndex { get; protected set; } = 0;

        public DataSize Size { get; protected set; } = DataSize.DWord;

        protected ComObjectValue()
        {
        }

        /// <summary>
        /// Joins the formatted value and the unit with one space. For example, a double 12.5 with
        /// TIME gives 12.5 followed by the translated milliseconds text.
        /// </summary>
        public override string ToString()
        {
            string tstr = GetValue_String();
            // Always asks for the linear unit names, so POS, SPEED and ACCEL values print with the
            // millimetre-based keys here.
            string sstr = GetUnit(UnitType, true);

            // GetUnit returns null for unlisted units, and this check then leaves out the
            // separator, so no trailing space is added.
            if (!string.IsNullOrWhiteSpace(sstr))
                tstr += " " + sstr;

            // A string subclass whose Value is null and which has no unit ends here as an empty
            // string, so ToString never returns null.
            if (!string.IsNullOrWhiteSpace(tstr))
                return tstr;

            return "";
        }

        #region Unit Converter

        /// <summary>
        /// Maps a unit type to display text. Most entries go through translation by resource key,
        /// while symbols such as V, A, Nm, W and °C are returned as literal text. Any unit not
        /// listed, for example GAIN, FACTOR or IPADDRESS, yields null.
        /// </summary>
        public static string GetUnit(ComUnitType Type, bool MotionIsTranslatorisch = true)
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
                    // POS, POSL and POSH share one answer. The flag chooses between the linear and
                    // the rotary name, as it also does for SPEED and ACCEL below.
                    return MotionIsTranslatorisch ? Translate("Unit_Millimeters") : Translate("Unit_Revolutions");
                case ComUnitType.SPEED:
                    return MotionIsTranslatorisch ? Translate("Unit_MillimetersPerSecond") : Translate("Unit_RevolutionsPerMinute");
                case ComUnitType.ACCEL:
                    return MotionIsTranslatorisch ? Translate("Unit_MillimetersPerSecondSquared") : Translate("Unit_RevolutionsPerMinuteSeconds");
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
                default:
                    return null;
            }
        }
        /// <summary>
        /// Every translated unit goes through this one lookup by key in the shared
        /// TranslationEngine instance.
        /// </summary>
        private static string Translate(string text)
        {
            return TranslationEngine.Engine.TranslateString(text);
        }

        /// <summary>
        /// Converts by a round trip through the controller integer: Value in the From unit becomes
        /// an int, and that int is turned back into a double in the To unit. The result therefore
        /// carries only the resolution of the integer form. The feed and torque constants default
        /// to 1 when they are not given.
        /// </summary>
        public static double ConvertValue(ComUnitType From, ComUnitType To, double Value, double TotalFeedConstant = 1, double TorqueConstant = 1)
        {
            int UValue = ComObject.ConvertDoubleToControllerINT(From, Value, TotalFeedConstant, TorqueConstant);
            return ComObject.ConvertControllerINTToDoubleValue(To, UValue, 0, TotalFeedConstant, TorqueConstant);
        }

        /// <summary>
        /// Same round trip, with the constants taken from the given controller, so Service must not
        /// be null.
        /// </summary>
        public static double ConvertValue(ComUnitType From, ComUnitType To, double Value, ControllerCore Service)
        {
            int UValue = ComObject.ConvertDoubleToControllerINT(From, Value,Service.TotalFeedConstant,  Service.TorqueConstant);
            return ComObject.ConvertControllerINTToDoubleValue(To, UValue, 0, Service.TotalFeedConstant, Service.TorqueConstant);
        }
        
        /// <summary>
        /// Converts the stored UValue, not the typed Value, into the requested unit, using the
        /// constants of the Service that Create set.
        /// </summary>
        public double ConvertValue(ComUnitType To)
        {
            return ComObject.ConvertControllerINTToDoubleValue(To,UValue, 0, Service.TotalFeedConstant,Service.TorqueConstant);
        }
       

        #endregion Unit Converter

    }

    /// <summary>
    /// Signed 32-bit value with byte and bit views over the same Value, so writes through
    /// Byte1..Byte4 or through the indexer change Value directly.
    /// </summary>
    public class ComObject_INT : ComObjectValue
    {
        #region Properties

        public int Value { get; set; }
        #endregion Properties

        /// <summary>
        /// ByteView Interface
        /// </summary>
        public byte Byte1
        {
            // Byte1 is the least significant byte and Byte4 the most significant. For Value
            // 0x12345678, Byte1 is 0x78 and Byte4 is 0x12.
            get
            {
                return GetByte(0);
            }
            set
            {
                SetByte(0, value);
            }
        }

        /// <summary>
        /// ByteView Interface
        /// </summary>
        public byte Byte2
        {
            get
            {
                return GetByte(1);
            }
            set
            {
                SetByte(1, value);
            }
        }
        /// <summary>
        /// ByteView Interface
        /// </summary>
        public byte Byte3
        {
            get
            {
                return GetByte(2);
            }
            set
            {
                SetByte(2, value);
            }
        }
        /// <summary>
        /// ByteView Interface
        /// </summary>
        public byte Byte4
        {
            get
            {
                return GetByte(3);
            }
            set
            {
                SetByte(3, value);
            }
        }

        /// <summary>
        /// Variabler Konstruktor
        /// </summary>
        public ComObject_INT() : base()
        {

            // At this point UnitType still holds its default, because Create assigns properties
            // only after the constructor returns.
            if (UnitType == ComUnitType.IPADDRESS)
            {
                VariableType = typeof(string);
            }
            else
            {
                VariableType = typeof(int);
            }
        }

        /// <summary>
        /// Bit
        /// </summary>
        /// <param name="index">
        /// Bitindex
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool this[int index]
        {
            get
            {
                // Shift binds tighter than &, so this tests Value & (1 << index). C# masks an int
                // shift count to its low five bits, so index 32 addresses bit 0, and index 31 is
                // the sign bit.
                return (Value & 1 << index) != 0;
            }
            set
            {
                if (value)
                {
                    // Sets the bit with OR; setting bit 31 makes Value negative.
                    this.Value |= 1 << index;
                }
                else
                {
                    // Clears the bit with AND against the inverted single-bit mask.
                    this.Value &= ~(1 << index);
                }
            }
        }

        public override string GetValue_String()
        {
            if (UnitType == ComUnitType.IPADDRESS)
            {
                // Prints the four bytes most significant first, so Value 0x0A000001 gives
                // 10.0.0.1. The & 0xFF after each shift removes the sign bits, so a negative Value
                // still yields octets from 0 to 255.
                return string.Format(CultureInfo.InvariantCulture, "{0:D}.{1:D}.{2:D}.{3:D}",
                    (Value >> 24) & 0xFF,
                    (Value >> 16) & 0xFF,
                    (Value >> 8) & 0xFF,
                    Value & 0xFF
                    );
            }
            // Other units print the plain integer using the current culture.
            return Value.ToString();
        }

        /// <summary>
        /// Returns the value only when T is exactly int. Any other T, even long or object, gets
        /// default(T) with no conversion.
        /// </summary>
        public override T GetValue<T>()
        {
            if (typeof(T) == typeof(int))
                return (T)(object)Value;
            return default(T);
        }


        public override object GetValue()
        {
            return Value;
        }
        /// <summary>
        /// Unboxing needs exactly a boxed int. A boxed long, short or string, or null, makes the
        /// cast throw; the exception is swallowed and Value keeps its old value.
        /// </summary>
        public override void SetValue(object value)
        {
            try
            {
                Value = (int)value;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Bytes are numbered 0 to 3 from the least significant end; any other index throws an
        /// itemException.
        /// </summary>
        private void ValidateIndex(int value)
        {
            if (value < 0 || value > 3)
                throw new itemException("Invalid index! Valid indices for bytes are between 0 and 3.");
        }

        /// <summary>
        /// Bytezugriff auf das Integer
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The <see cref="byte"/>.
        /// </returns>
        public byte GetByte(int index)
        {
            ValidateIndex(index);
            // Moves the wanted byte to the bottom and masks it off. The sign-extending shift of a
            // negative Value does not matter because of the mask.
            return (byte)((Value >> (index * 8)) & 0xFF);
        }

        /// <summary>
        /// The set byte.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public void SetByte(int index, byte value)
        {
            ValidateIndex(index);
            // Builds a mask over the target byte, clears that byte in Value and ORs in the new
            // byte. Example: Value 0x11223344 with SetByte(1, 0xAB) uses mask 0xFF00 and gives
            // 0x1122AB44.
            int mask = (0xFF << (8 * index));
            this.Value = (this.Value & ~mask) | ((int)value << (index * 8));
        }
    }

    /// <summary>
    /// Unsigned counterpart of ComObject_INT, with the same byte numbering, bit indexer, IP
    /// formatting and exact-type rules, typed as uint.
    /// </summary>
    public class ComObject_UINT : ComObjectValue
    {
        #region Properties

        public uint Value { get; set; }

        #endregion Properties

        /// <summary>
        /// ByteView Interface
        /// </summary>
        public byte Byte1
        {
            get
            {
                return GetByte(0);
            }
            set
            {
                SetByte(0, value);
            }
        }

        /// <summary>
        /// ByteView Interface
        /// </summary>
        public byte Byte2
        {
            get
            {
                return GetByte(1);
            }
            set
            {
                SetByte(1, value);
            }
        }
        /// <summary>
        /// ByteView Interface
        /// </summary>
        public byte Byte3
        {
            get
            {
                return GetByte(2);
            }
            set
            {
                SetByte(2, value);
            }
        }
        /// <summary>
        /// ByteView Interface
        /// </summary>
        public byte Byte4
        {
            get
            {
                return GetByte(3);
            }
            set
            {
                SetByte(3, value);
            }
        }

        /// <summary>
        /// Variabler Konstruktor
        /// </summary>
        public ComObject_UINT() : base()
        {

            if (UnitType == ComUnitType.IPADDRESS)
            {
                VariableType = typeof(string);
            }
            else
            {
                VariableType = typeof(uint);
            }
        }

        /// <summary>
        /// Bit
        /// </summary>
        /// <param name="index">
        /// Bitindex
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool this[int index]
        {
            get
            {
                return (Value & 1 << index) != 0;
            }
            set
            {
                if (value)
                {
                    // The shift is done on a uint, so setting bit 31 gives 0x80000000 with no
                    // sign.
                    this.Value |= (uint)1 << index;
                }
                else
                {
                    // The int mask is inverted first and then cast to uint, which keeps every bit
                    // except the one at index.
                    this.Value &= (uint)~(1 << index);
                }
            }
        }

        public override string GetValue_String()
        {
            if (UnitType == ComUnitType.IPADDRESS)
            {
                // Shifts on a uint bring in no sign bits, so the octets come out directly, most
                // significant first.
                return string.Format(CultureInfo.InvariantCulture, "{0:D}.{1:D}.{2:D}.{3:D}",
                    (Value >> 24) & 0xFF,
                    (Value >> 16) & 0xFF,
                    (Value >> 8) & 0xFF,
                    Value & 0xFF
                    );
            }
            return Value.ToString();
        }

        /// <summary>
        /// Only T equal to uint returns the value; int or long gets default(T).
        /// </summary>
        public override T GetValue<T>()
        {
            if (typeof(T) == typeof(uint))
                return (T)(object)Value;
            return default(T);
        }


        public override object GetValue()
        {
            return Value;
        }

        public override void SetValue(object value)
        {
            try
            {
                // A boxed int, even a positive one, does not unbox to uint, so such a write is
                // swallowed and ignored.
                Value = (uint)value;
            }
            catch (Exception)
            {
            }
        }

        private void ValidateIndex(int value)
        {
            if (value < 0 || value > 3)
                throw new itemException("Invalid index! Valid indices for bytes are between 0 and 3.");
        }

        /// <summary>
        /// Bytezugriff auf das Integer
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The <see cref="byte"/>.
        /// </returns>
        public byte GetByte(int index)
        {
            ValidateIndex(index);
            return (byte)((Value >> (index * 8)) & 0xFF);
        }

        /// <summary>
        /// The set byte.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public void SetByte(int index, byte value)
        {
            ValidateIndex(index);
            int mask = (0xFF << (8 * index));
            // Same mask and merge as the int version, with the mask and the byte cast to uint
            // before they are combined.
            this.Value = (this.Value & ~(uint)mask) | ((uint)value << (index * 8));
        }
    }

    /// <summary>
    /// Holds a floating-point value and formats it according to its unit type.
    /// </summary>
    public class ComObject_DOUBLE : ComObjectValue
    {
        #region Properties

        public double Value { get; set; }

        #endregion Properties

        public ComObject_DOUBLE() : base()
        {
            VariableType = typeof(double);
        }

        public override string GetValue_String()
        {

            // Each unit has a fixed pattern in the invariant culture, so the decimal separator is
            // always a dot. The pattern 0.0## keeps one to three decimals (12 gives 12.0, 3.14159
            // gives 3.142), 0.000 always keeps three, and 0 rounds to a whole number.
            switch (UnitType)
            {
                case ComUnitType.TIME:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.SPEEDRPM:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.SPEEDMMS:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.SPEED:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.ACCEL:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.POS:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.POSH:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.POSL:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.ROTORANGLE:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.ROTORANGLE1000:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.GAIN:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.VOLT:
                    // Voltage keeps exactly three decimals, so 5 prints as 5.000.
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.000}", Value);
                case ComUnitType.CURRENT:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.CURRENTEFF:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.TORQUE:
                case ComUnitType.TORQUEFEEDFORWARD:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.000}", Value);
                case ComUnitType.TORQUESCALE:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.POWER:
                case ComUnitType.RESISTANCE:
                    // POWER and RESISTANCE round to a whole number, so 149.6 prints as 150.
                    return string.Format(CultureInfo.InvariantCulture, "{0:0}", Value);
                case ComUnitType.TEMP:
                    // Temperature keeps one decimal.
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0}", Value);
                case ComUnitType.TORQUECONSTANT:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.TORQUECHANGE:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.PERCENT:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0}", Value);
                case ComUnitType.FEEDCONSTANT:
                case ComUnitType.FACTOR:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.000}", Value);


                default:
                    // Units without an entry use Convert.ToString, which follows the current
                    // culture and so may print a comma as the decimal separator.
                    return Convert.ToString(Value);
            }
        }

        /// <summary>
        /// Only T equal to double returns the value; float or decimal gets default(T).
        /// </summary>
        public override T GetValue<T>()
        {
            if (typeof(T) == typeof(double))
                return (T)(object)Value;
            return default(T);
        }


        public override object GetValue()
        {
            return Value;
        }

        public override void SetValue(object value)
        {
            try
            {
                // Requires a boxed double. SetValue(5) passes a boxed int, so the cast throws and
                // Value stays unchanged.
                Value = (double)value;
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Text value, with no unit-specific formatting applied.
    /// </summary>
    public class ComObject_STRING : ComObjectValue
    {
        #region Properties

        public string Value { get; set; }
        #endregion Properties

        public ComObject_STRING() : base()
        {
            VariableType = typeof(string);
        }

        public override string GetValue_String()
        {
            // Returns Value as stored, which may be null.
            return Value;
        }



        public override T GetValue<T>()
        {
            if (typeof(T) == typeof(string))
                return (T)(object)Value;
            return default(T);
        }


        public override object GetValue()
        {
            return Value;
        }

        public override void SetValue(object value)
        {
            try
            {
                // A cast to string accepts null, so SetValue(null) clears Value, while any object
                // that is not a string throws and is ignored.
                Value = (string)value;
            }
            catch (Exception)
            {
            }
        }
    }
}
