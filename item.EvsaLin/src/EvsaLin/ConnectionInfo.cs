/*
 * Plain settings record marked for XML serialization with the type name Info. It holds the device
 * identity, the URL, the last connection text, the axis type and the names of the attached drive
 * components, and its string members start empty rather than null.
 */
using System;
using System.Xml.Serialization;

namespace item.EvsaLin
{
    [XmlType("Info")]
    public class ConnectionInfo
    {
        public String Name { get; set; } = "";

        public String URL { get; set; } = "";

        public String Model { get; set; } = "";
        public String Series { get; set; } = "";
        public String FSMType { get; set; } = "";
        public String TechModuleType { get; set; } = "";

        /// <summary>
        /// Excluded from XML, so it is neither written nor restored and stays empty after loading.
        /// </summary>
        [XmlIgnore]
        public String Serial { get; set; } = "";

        public String VendorID { get; set; } = "";

        public String LastConnection { get; set; } = "";
        public AxisType AxisType { get; set; }

        /// <summary>
        /// Motor Name
        /// </summary>
        public  String MotorName { get; set; } = "";

        /// <summary>
        /// LinearUnitName Name
        /// </summary>
        public String LinearUnitName { get; set; } = "";

        /// <summary>
        /// Gearbox Name
        /// </summary>
        public String GearboxName { get; set; } = "";

        /// <summary>
        /// LimitSwitch Name
        /// </summary>
        public String LimitSwitchName { get; set; } = "";

        public String ControllerName { get; set; } = "";

        /// <summary>
        /// Also excluded from XML, so a loaded instance starts with Active false.
        /// </summary>
        [XmlIgnore]
        public bool Active { get; set; }
    }
}
