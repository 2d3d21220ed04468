/*
 * Defines two XML records for controller objects. ComObjectInfo is written as a ComObject element,
 * and CreateFromComObject fills it from a live ComObject. ComObjectGeneric is written as a
 * Register element and holds raw register addressing fields with an integer value.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using item.EvsaLin;

namespace item.EvsaLin
{
    [XmlType(TypeName = "ComObject")]
    public class ComObjectInfo
    {
        [XmlAttribute]
        public int ID;
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string Value;

        internal static ComObjectInfo CreateFromComObject(ComObject Data)
        {
            ComObjectInfo ComDetails = new ComObjectInfo();
            ComDetails.ID = (int)Data.ID;
            // Name is the ID's own ToString text, so it is derived from ID rather than read
            // separately.
            ComDetails.Name = Data.ID.ToString();
            ComDetails.Value = Data.GetValue<string>(2);
            return ComDetails;
        }
    }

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
}
