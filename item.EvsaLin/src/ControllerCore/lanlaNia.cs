/*
 * Wraps controller parameters as typed value holders (int, uint, double, string) that format
 * themselves with a unit suffix, and stores per-parameter min/max limits in XML.
 * ComObjectValue.Create copies a ComObject's ID, unit, limits, typed value and raw controller
 * integer into the subclass that matches its output type, and ToString joins GetValue_String with
 * GetUnit. ConvertValue moves a number between unit types by passing it through the controller
 * integer form, using the feed and torque constants. ComObjectMinMax walks the controller's
 * parameter list, keeps entries with readable and informative limits, and writes them with
 * XmlSerializer. Reading the file returns an empty list on any error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Xml;
using System.Xml.Serialization;
using item.Logger;
using item.Shared;
using itemProductsListDLL;
using itemSharedDLL;
using SimpleTcp;

namespace item.ControllerCore;

public sealed partial class ControllerCore : IControllerCore, IDisposable
{
    /// <summary>
    /// Relative path ending in a slash, so a file name can be appended to it directly.
    /// </summary>
    private static readonly string CONFIG_PATH = "config/";

    private static readonly double TOLERANCEDISTANCE = 5.0;

    private static readonly double SECURITYDISTANCE_LIMITSWITCH = 10.0;
}

/// <summary>
/// Flat record that XmlSerializer writes as a "Register" element, with every field as an attribute.
/// </summary>
[XmlType(TypeName = "Register")]
public class ComObjectGeneric
{
    [XmlAttribute]
    public string Name;

    [XmlAttribute]
    public int RegisterType;

    [XmlAttribute]
    public short Index;

    [XmlAttribute]
    public byte SubIndex;

    [XmlAttribute]
    public byte DataSize;

    [XmlAttribute]
    public int Value;
}

/// <summary>
/// Written as a "ComObject" element holding an ID, a name and a string value.
/// </summary>
[XmlType(TypeName = "ComObject")]
public class ComObjectInfo
{
    [XmlAttribute]
    public int ID;

    [XmlAttribute]
    public string Name;

    [XmlAttribute]
    public string Value;

    /// <summary>
    /// ID is the numeric enum value and Name is the enum member's name, so both identify the same
    /// parameter in two forms.
    /// </summary>
    internal static ComObjectInfo CreateFromComObject(ComObject Data)
    {
        return new ComObjectInfo
        {
            ID = (int)Data.ID,
            Name = Data.ID.ToString(),
            Value = Data.GetValue<string>(2)
        };
    }
}

/// <summary>
/// Root element "MinMaxFile" holds one "ComObject" element per entry, and XmlSerializer writes the
/// ID enum by member name.
/// </summary>
[XmlRoot("MinMaxFile")]
public class ComObjectMinMax
{
    [XmlType(TypeName = "ComObject")]
    public class MinMaxInfo
    {
        [XmlAttribute]
        public ComObjectType ID { get; set; }

        [XmlAttribute]
        public int Min { get; set; }

        [XmlAttribute]
        public int Max { get; set; }
    }

    /// <summary>
    /// Starts empty, so a file without entries, the fallback from DeserializeFromXML and a
    /// filtered-out list all give an empty list rather than null.
    /// </summary>
    public List<MinMaxInfo> ComObjects = new List<MinMaxInfo>();

    /// <summary>
    /// XmlSerializer needs this public parameterless constructor to build the object while reading.
    /// </summary>
    public ComObjectMinMax()
    {
    }

    /// <summary>
    /// Builds a snapshot of the current limits from the service's parameter list. The list is read
    /// once here and is not tracked after that.
    /// </summary>
    public ComObjectMinMax(ControllerCore Service)
    {
        foreach (ComObject item in Service.GetComObjectListInternal())
        {
            // An entry is skipped when its minimum or maximum cannot be read, or when its Index is
            // 0.
            if (!item.HasFlag(ComStatusFlags.MINNOTREADABLE) && !item.HasFlag(ComStatusFlags.MAXNOTREADABLE) && item.Index != 0)
            {
                // Limits that span the whole range of the input type say nothing, so they are left
                // out of the file. For example, an int limited to -2147483648..2147483647 is
                // skipped, while an int limited to 0..1000 is written.
                if (item.InVariableType == typeof(int))
                {
                    if (item.iMinValue == -2147483648.0 && item.iMaxValue == 2147483647.0)
                    {
                        continue;
                    }
                }
                else if (item.InVariableType == typeof(uint))
                {
                    if (item.iMinValue == 0.0 && item.iMaxValue == -1.0)
                    {
                        continue;
                    }
                }
                else if (item.InVariableType == typeof(ushort))
                {
                    if (item.iMinValue == 0.0 && item.iMaxValue == 65535.0)
                    {
                        continue;
                    }
                }
                else if (item.InVariableType == typeof(byte) && item.iMinValue == 0.0 && item.iMaxValue == 255.0)
                {
                    continue;
                }
                // The double limits are cast to int, which drops any fraction: 12.7 becomes 12 and
                // -3.9 becomes -3.
                ComObjects.Add(new MinMaxInfo
                {
                    ID = item.ID,
                    Min = (int)item.iMinValue,
                    Max = (int)item.iMaxValue
                });
            }
        }
    }

    /// <summary>
    /// The empty prefix/namespace pair stops the root element from getting xmlns:xsi and xmlns:xsd
    /// attributes. StreamWriter creates the file or overwrites it, and its exceptions reach
    /// SerializeCurrentStateToXML.
    /// </summary>
    private void SerializeToXML(string filename)
    {
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(ComObjectMinMax));
        XmlSerializerNamespaces xmlSerializerNamespaces = new XmlSerializerNamespaces();
        xmlSerializerNamespaces.Add("", "");
        using TextWriter writer = new StreamWriter(filename);
        xmlSerializer.Serialize(writer, this, xmlSerializerNamespaces);
    }

    /// <summary>
    /// DTDs are prohibited and no resolver is set, so external entities and DTD references are
    /// never loaded. Any failure, such as malformed XML, a wrong root element or an unknown enum
    /// name, gives an empty object, so callers cannot tell a failed read from an empty file.
    /// Disposing the StreamReader also closes the stream the caller passed in.
    /// </summary>
    public static ComObjectMinMax DeserializeFromXML(Stream StreamData)
    {
        try
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ComObjectMinMax));
            using StreamReader reader = new StreamReader(StreamData);
            using XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null
            });
            return (ComObjectMinMax)xmlSerializer.Deserialize(xmlReader);
        }
        catch (Exception)
        {
            return new ComObjectMinMax();
        }
    }

    /// <summary>
    /// Builds a snapshot and writes it in one step. Exceptions from either step are logged with
    /// event code 11 and returned as an error code instead of being thrown.
    /// </summary>
    internal static LogErrorCodes SerializeCurrentStateToXML(ControllerCore Service, string Filename)
    {
        try
        {
            new ComObjectMinMax(Service).SerializeToXML(Filename);
            return LogErrorCodes.OK;
        }
        catch (Exception e)
        {
            Service.LogEvent("Writing min/max file failed", 11, LogType.Error, e);
            return LogErrorCodes.MIN_MAX_Write_UnableToWrite;
        }
    }
}

/// <summary>
/// Base of the typed parameter wrappers. Subclasses keep the typed Value, and the base keeps
/// metadata, limits and the raw controller integer.
/// </summary>
public abstract class ComObjectValue
{
    public ComObjectType ID { get; protected set; } = ComObjectType.VARIABLE;

    public ComObjectType PointerID { get; protected set; } = ComObjectType.VARIABLE;

    /// <summary>
    /// Create sets this from the flags: Byte when DATASIZEBYTE is set, otherwise Word when
    /// DATASIZEWORD is set, otherwise DWord. Byte wins when both flags are set.
    /// </summary>
    public DataSize Size { get; protected set; } = DataSize.DWord;

    /// <summary>
    /// Set only through Create's object initializer. Instances made with a plain constructor have
    /// none, and the instance ConvertValue reads its constants.
    /// </summary>
    private ControllerCore Service { get; set; }

    public abstract string GetValue_String();

    public abstract T GetValue<T>();

    public abstract object GetValue();

    public abstract void SetValue(object value);

    /// <summary>
    /// Untyped gateway to the subclass value. Because the setter goes through SetValue, a value of
    /// the wrong boxed type is dropped silently and the old value stays.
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
    /// Raw controller integer taken from GetValueForController when the object is created. The
    /// instance ConvertValue reads this field, not the typed Value, so editing Value does not
    /// change what ConvertValue returns.
    /// </summary>
    public int UValue { get; set; }

    public string Name => ID.ToString();

    public ComUnitType UnitType { get; protected set; }

    public Type VariableType { get; protected set; }

    public double MinValue { get; protected set; }

    public double MaxValue { get; protected set; }

    /// <summary>
    /// These limits, not MinValue/MaxValue, are the ones ComObjectMinMax checks against full type
    /// ranges and writes to the file.
    /// </summary>
    public double iMinValue { get; protected set; }

    public double iMaxValue { get; protected set; }

    public short Index { get; protected set; }

    public byte SubIndex { get; protected set; }

    /// <summary>
    /// Appends the unit after a space when there is one; for example, a TIME value of 1.5 becomes
    /// "1.5" followed by the translated millisecond unit. When the value string is null and there
    /// is no unit, the method returns "" rather than null.
    /// </summary>
    public override string ToString()
    {
        string text = GetValue_String();
        string unit = GetUnit(UnitType);
        if (!string.IsNullOrWhiteSpace(unit))
        {
            text = text + " " + unit;
        }
        if (!String.IsNullOrWhiteSpace(text))
        {
            return text;
        }
        return "";
    }

    /// <summary>
    /// MotionIsTranslatorisch matters only for POS, POSL, POSH, SPEED and ACCEL; false switches
    /// those to revolution-based units, and the default gives millimetre-based units. Types not
    /// listed, such as GAIN, FACTOR or IPADDRESS, return null, and ToString then adds no suffix.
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
            if (!MotionIsTranslatorisch)
            {
                return Translate("Unit_Revolutions");
            }
            return Translate("Unit_Millimeters");
        case ComUnitType.SPEED:
            if (!MotionIsTranslatorisch)
            {
                return Translate("Unit_RevolutionsPerMinute");
            }
            return Translate("Unit_MillimetersPerSecond");
        case ComUnitType.ACCEL:
            if (!MotionIsTranslatorisch)
            {
                return Translate("Unit_RevolutionsPerMinuteSeconds");
            }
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
        default:
            return null;
        }
    }

    /// <summary>
    /// Looks up a resource key in the translation engine, so unit text follows the active language,
    /// while symbols such as "V" or "°C" are returned as fixed text.
    /// </summary>
    private static string Translate(string text)
    {
        return Translation.TranslationEngine.Engine.TranslateString(text);
    }

    /// <summary>
    /// Picks the subclass from OutVariableType and copies the source fields into it. Any other
    /// output type returns null, so callers must check the result.
    /// </summary>
    internal static ComObjectValue Create(ComObject source, ControllerCore _Service)
    {
        if (source.OutVariableType == typeof(int))
        {
            ComObject_INT obj = new ComObject_INT
            {
                Service = _Service,
                ID = source.ID,
                PointerID = source.PointerID,
                UnitType = source.OutUnitType,
                VariableType = source.OutVariableType,
                MinValue = source.MinValue,
                MaxValue = source.MaxValue,
                iMinValue = source.iMinValue,
                iMaxValue = source.iMaxValue,
                Value = source.GetValue<int>(-1),
                UValue = source.GetValueForController(),
                Index = source.Index,
                SubIndex = source.SubIndex,
                Size = source.HasFlag(ComStatusFlags.DATASIZEBYTE) ? DataSize.Byte : (source.HasFlag(ComStatusFlags.DATASIZEWORD) ? DataSize.Word : DataSize.DWord)
            };
            return obj;
        }
        if (source.OutVariableType == typeof(uint))
        {
            ComObject_UINT obj2 = new ComObject_UINT
            {
                Service = _Service,
                ID = source.ID,
                PointerID = source.PointerID,
                UnitType = source.OutUnitType,
                VariableType = source.OutVariableType,
                MinValue = source.MinValue,
                MaxValue = source.MaxValue,
                iMinValue = source.iMinValue,
                iMaxValue = source.iMaxValue,
                Value = source.GetValue<uint>(-1),
                UValue = source.GetValueForController(),
                Index = source.Index,
                SubIndex = source.SubIndex,
                Size = source.HasFlag(ComStatusFlags.DATASIZEBYTE) ? DataSize.Byte : (source.HasFlag(ComStatusFlags.DATASIZEWORD) ? DataSize.Word : DataSize.DWord)
            };
            return obj2;
        }
        if (source.OutVariableType == typeof(double))
        {
            ComObject_DOUBLE obj3 = new ComObject_DOUBLE
            {
                Service = _Service,
                ID = source.ID,
                PointerID = source.PointerID,
                UnitType = source.OutUnitType,
                VariableType = source.OutVariableType,
                MinValue = source.MinValue,
                MaxValue = source.MaxValue,
                iMinValue = source.iMinValue,
                iMaxValue = source.iMaxValue,
                Value = source.GetValue<double>(-1),
                UValue = source.GetValueForController(),
                Index = source.Index,
                SubIndex = source.SubIndex,
                Size = source.HasFlag(ComStatusFlags.DATASIZEBYTE) ? DataSize.Byte : (source.HasFlag(ComStatusFlags.DATASIZEWORD) ? DataSize.Word : DataSize.DWord)
            };
            return obj3;
        }
        if (source.OutVariableType == typeof(string))
        {
            ComObject_STRING obj4 = new ComObject_STRING
            {
                Service = _Service,
                ID = source.ID,
                PointerID = source.PointerID,
                UnitType = source.OutUnitType,
                VariableType = source.OutVariableType,
                MinValue = source.MinValue,
                MaxValue = source.MaxValue,
                iMinValue = source.iMinValue,
                iMaxValue = source.iMaxValue,
                Value = source.GetValue<string>(-1),
                UValue = source.GetValueForController(),
                Index = source.Index,
                SubIndex = source.SubIndex,
                Size = source.HasFlag(ComStatusFlags.DATASIZEBYTE) ? DataSize.Byte : (source.HasFlag(ComStatusFlags.DATASIZEWORD) ? DataSize.Word : DataSize.DWord)
            };
            return obj4;
        }
        return null;
    }

    /// <summary>
    /// Converts by turning Value into the controller integer for From and then reading that integer
    /// back as To. Because the step in between is an int, the result is limited to whole controller
    /// units.
    /// </summary>
    public static double ConvertValue(ComUnitType From, ComUnitType To, double Value, double TotalFeedConstant = 1.0, double TorqueConstant = 1.0)
    {
        int controllerINT = ComObject.ConvertDoubleToControllerINT(From, Value, TotalFeedConstant, TorqueConstant);
        return ComObject.ConvertControllerINTToDoubleValue(To, controllerINT, 0u, TotalFeedConstant, TorqueConstant);
    }

    /// <summary>
    /// Same round trip, but the feed and torque constants come from the service's current settings.
    /// </summary>
    public static double ConvertValue(ComUnitType From, ComUnitType To, double Value, ControllerCore Service)
    {
        int controllerINT = ComObject.ConvertDoubleToControllerINT(From, Value, Service.TotalFeedConstant, Service.TorqueConstant);
        return ComObject.ConvertControllerINTToDoubleValue(To, controllerINT, 0u, Service.TotalFeedConstant, Service.TorqueConstant);
    }

    /// <summary>
    /// Starts from the stored UValue instead of the typed Value, and needs Service, which only
    /// Create sets.
    /// </summary>
    public double ConvertValue(ComUnitType To)
    {
        return ComObject.ConvertControllerINTToDoubleValue(To, UValue, 0u, Service.TotalFeedConstant, Service.TorqueConstant);
    }
}

public class ComObject_INT : ComObjectValue
{
    /// <summary>
    /// Value is the only storage. Byte1 to Byte4 and the bit indexer are views onto it, with Byte1
    /// as the least significant byte.
    /// </summary>
    public int Value { get; set; }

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
    /// Bit view of Value: for Value 5, this[0] and this[2] are true and this[1] is false. C# masks
    /// int shift counts to their low five bits, so index 32 acts like index 0.
    /// </summary>
    public bool this[int index]
    {
        get
        {
            return (Value & (1 << index)) != 0;
        }
        set
        {
            if (value)
            {
                Value |= 1 << index;
            }
            else
            {
                Value &= ~(1 << index);
            }
        }
    }

    /// <summary>
    /// Create's object initializer assigns VariableType after this constructor runs, so for created
    /// objects the source's type replaces the one set here.
    /// </summary>
    public ComObject_INT()
    {
        if (UnitType == ComUnitType.IPADDRESS)
        {
            VariableType = typeof(string);
        }
        else
        {
            VariableType = typeof(int);
        }
    }

    public override string GetValue_String()
    {
        if (UnitType == ComUnitType.IPADDRESS)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:D}.{1:D}.{2:D}.{3:D}", Value >> 24 & 0xFF, Value >> 16 & 0xFF, Value >> 8 & 0xFF, Value & 0xFF);
        }
        return Value.ToString();
    }

    /// <summary>
    /// Returns the value only when T is exactly int. Any other T, even long, gets default(T) with
    /// no conversion.
    /// </summary>
    public override T GetValue<T>()
    {
        if (typeof(T) == typeof(int))
        {
            return (T)(object)Value;
        }
        return default(T);
    }

    public override object GetValue()
    {
        return Value;
    }

    /// <summary>
    /// Unboxing needs a boxed int exactly. A boxed long, short or string throws
    /// InvalidCastException, which is swallowed and leaves Value unchanged.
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

    private void ValidateIndex(int value)
    {
        if (value < 0 || value > 3)
        {
            throw new itemException("Invalid index! Valid indices for bytes are between 0 and 3.");
        }
    }

    public byte GetByte(int index)
    {
        ValidateIndex(index);
        // Shifts the chosen byte down and masks it: for Value 0x12345678, index 1 gives 0x56.
        return (byte)(Value >> index * 8 & 255);
    }

    public void SetByte(int index, byte value)
    {
        ValidateIndex(index);
        // The mask selects the target byte and its complement clears it before the new byte is
        // ORed in. For example, 0x12345678 with SetByte(0, 0xAB) becomes 0x123456AB, and for index
        // 3 the mask 255 << 24 is negative but still masks correctly.
        int num = 255 << index * 8;
        Value = (Value & ~num) | (value << (index * 8));
    }
}

/// <summary>
/// Unsigned twin of ComObject_INT. Right shifts here are logical, so the top byte of an address
/// needs no sign handling.
/// </summary>
public class ComObject_UINT : ComObjectValue
{
    public uint Value { get; set; }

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

    public bool this[int index]
    {
        get
        {
            return (Value & (1 << index)) != 0;
        }
        set
        {
            if (value)
            {
                // 1 << 31 is int.MinValue, and the cast turns it into 0x80000000, so bit 31 can be
                // set and cleared like the others.
                Value |= (uint)(1 << index);
            }
            else
            {
                Value &= (uint)(~(1 << index));
            }
        }
    }

    public ComObject_UINT()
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

    public override string GetValue_String()
    {
        if (UnitType == ComUnitType.IPADDRESS)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:D}.{1:D}.{2:D}.{3:D}", Value >> 24 & 0xFF, Value >> 16 & 0xFF, Value >> 8 & 0xFF, Value & 0xFF);
        }
        return Value.ToString();
    }

    public override T GetValue<T>()
    {
        if (typeof(T) == typeof(uint))
        {
            return (T)(object)Value;
        }
        return default(T);
    }

    public override object GetValue()
    {
        return Value;
    }

    /// <summary>
    /// Only a boxed uint unboxes here. A boxed int, even a positive one, is rejected silently and
    /// Value keeps its old content.
    /// </summary>
    public override void SetValue(object value)
    {
        try
        {
            Value = (uint)value;
        }
        catch (Exception)
        {
        }
    }

    private void ValidateIndex(int value)
    {
        if (value < 0 || value > 3)
        {
            throw new itemException("Invalid index! Valid indices for bytes are between 0 and 3.");
        }
    }

    public byte GetByte(int index)
    {
        ValidateIndex(index);
        return (byte)(Value >> index * 8 & 255);
    }

    public void SetByte(int index, byte value)
    {
        ValidateIndex(index);
        int num = 255 << index * 8;
        // ~num is cast to uint to clear the target byte, so 0xFFFFFFFF with SetByte(2, 0) gives
        // 0xFF00FFFF.
        Value = (Value & (uint)~num) | (uint)(value << index * 8);
    }
}

public class ComObject_DOUBLE : ComObjectValue
{
    public double Value { get; set; }

    public ComObject_DOUBLE()
    {
        VariableType = typeof(double);
    }

    /// <summary>
    /// Every format uses the invariant culture, so the decimal separator is always a dot. "0.0##"
    /// shows one to three decimals (2 gives "2.0", 1.23456 gives "1.235"), "0.000" always shows
    /// three, and "0" rounds to a whole number. The default case uses Convert.ToString, which
    /// follows the current culture.
    /// </summary>
    public override string GetValue_String()
    {
        return (UnitType) switch
        {
            ComUnitType.TIME => string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value),
            ComUnitType.SPEEDRPM => string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value),
            ComUnitType.SPEEDMMS => string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value),
            ComUnitType.SPEED => string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value),
            ComUnitType.ACCEL => string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value),
            ComUnitType.POS => string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value),
            ComUnitType.POSH => string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value),
            ComUnitType.POSL => string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value),
            ComUnitType.ROTORANGLE => string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value),
            ComUnitType.ROTORANGLE1000 => string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value),
            ComUnitType.GAIN => string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value),
            ComUnitType.VOLT => string.Format(CultureInfo.InvariantCulture, "{0:0.000}", Value),
            ComUnitType.CURRENT => string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value),
            ComUnitType.CURRENTEFF => string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value),
            ComUnitType.TORQUE => string.Format(CultureInfo.InvariantCulture, "{0:0.000}", Value),
            ComUnitType.TORQUEFEEDFORWARD => string.Format(CultureInfo.InvariantCulture, "{0:0.000}", Value),
            ComUnitType.TORQUESCALE => string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value),
            ComUnitType.POWER => string.Format(CultureInfo.InvariantCulture, "{0:0}", Value),
            ComUnitType.RESISTANCE => string.Format(CultureInfo.InvariantCulture, "{0:0}", Value),
            ComUnitType.TEMP => string.Format(CultureInfo.InvariantCulture, "{0:0.0}", Value),
            ComUnitType.TORQUECONSTANT => string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value),
            ComUnitType.TORQUECHANGE => string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value),
            ComUnitType.PERCENT => string.Format(CultureInfo.InvariantCulture, "{0:0}", Value),
            ComUnitType.FEEDCONSTANT or ComUnitType.FACTOR => string.Format(CultureInfo.InvariantCulture, "{0:0.000}", Value),
            _ => Convert.ToString(Value),
        };
    }

    public override T GetValue<T>()
    {
        if (typeof(T) == typeof(double))
        {
            return (T)(object)Value;
        }
        return default(T);
    }

    public override object GetValue()
    {
        return Value;
    }

    /// <summary>
    /// A boxed int or float fails the unbox to double and is ignored, so callers must pass a real
    /// double.
    /// </summary>
    public override void SetValue(object value)
    {
        try
        {
            Value = (double)value;
        }
        catch (Exception)
        {
        }
    }
}

/// <summary>
/// Value may be null. GetValue_String then returns null, and ToString turns that into "" when there
/// is no unit.
/// </summary>
public class ComObject_STRING : ComObjectValue
{
    public string Value { get; set; }

    public ComObject_STRING()
    {
        VariableType = typeof(string);
    }

    public override string GetValue_String()
    {
        return Value;
    }

    public override T GetValue<T>()
    {
        if (typeof(T) == typeof(string))
        {
            return (T)(object)Value;
        }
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
            Value = (string)value;
        }
        catch (Exception)
        {
        }
    }
}
