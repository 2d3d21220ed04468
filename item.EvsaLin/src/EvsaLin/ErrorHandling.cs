using System;
using System.Xml.Serialization;

namespace item.EvsaLin
{
    /// <summary>
    /// Drive error log entry serialized as XML attributes.
    /// </summary>
    [XmlType("Error")]
    public class ErrorDescription
    {
        /// <summary>
        /// The index.
        /// </summary>
        [XmlAttribute]
        public Int32 Index;
        /// <summary>
        /// The time.
        /// </summary>
        [XmlAttribute]
        public String Time { get; set; }
        /// <summary>
        /// The betriebsdauer.
        /// </summary>
        [XmlAttribute]
        public UInt32 Betriebsdauer;
        /// <summary>
        /// The error time.
        /// </summary>
        [XmlAttribute]
        public UInt32 ErrorTime;
        /// <summary>
        /// The code.
        /// </summary>
        [XmlAttribute]
        public String Code { get; set; }
        /// <summary>
        /// The msg.
        /// </summary>
        [XmlAttribute]
        public String Msg { get; set; }

        /// <summary>
        /// Not stored. Code and Time are the persisted forms, so this must be rebuilt after
        /// loading.
        /// </summary>
        [XmlIgnore]
        public UInt32 ErrorValue;

        [XmlIgnore]
        public DateTime TimeValue;


        /// <summary>
        /// The const.
        /// </summary>
        [XmlAttribute]
        public UInt32 Const;
        /// <summary>
        /// The info.
        /// </summary>
        [XmlAttribute]
        public UInt32 Info;
        /// <summary>
        /// The info 2.
        /// </summary>
        [XmlAttribute]
        public UInt32 Info2;
    }

    /// <summary>
    /// Warning log entry with the same layout as ErrorDescription, serialized under the element
    /// name "Warning".
    /// </summary>
    [XmlType("Warning")]
    public class WarningDescription
    {
        /// <summary>
        /// The index.
        /// </summary>
        [XmlAttribute]
        public Int32 Index;
        /// <summary>
        /// The time.
        /// </summary>
        [XmlAttribute]
        public String Time { get; set; }
        /// <summary>
        /// The betriebsdauer.
        /// </summary>
        [XmlAttribute]
        public UInt32 Betriebsdauer;
        /// <summary>
        /// The error time.
        /// </summary>
        [XmlAttribute]
        public UInt32 ErrorTime;
        /// <summary>
        /// The code.
        /// </summary>
        [XmlAttribute]
        public String Code { get; set; }
        /// <summary>
        /// The msg.
        /// </summary>
        [XmlAttribute]
        public String Msg { get; set; }

        /// <summary>
        /// Not stored, like the matching fields in ErrorDescription.
        /// </summary>
        [XmlIgnore]
        public UInt32 ErrorValue;

        [XmlIgnore]
        public DateTime TimeValue;


        /// <summary>
        /// The const.
        /// </summary>
        [XmlAttribute]
        public UInt32 Const;
        /// <summary>
        /// The info.
        /// </summary>
        [XmlAttribute]
        public UInt32 Info;
        /// <summary>
        /// The info 2.
        /// </summary>
        [XmlAttribute]
        public UInt32 Info2;

    }
}
