/*
 * Turns one ComObject into a record that can be written as XML attributes of a ComObjectArray
 * element, together with two index values supplied by the caller.
 */
using System.Xml.Serialization;
namespace item.EvsaLin
{
    [XmlType(TypeName = "ComObjectArray")]
    public class ComObjectArrayInfo
    {
        [XmlAttribute]
        public int IndexID;
        [XmlAttribute]
        public int ID;
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public int Index;
        [XmlAttribute]
        public string Value;
        internal static ComObjectArrayInfo CreateFromComObject(int _IndexID, int _Index, ComObject Data)
        {
            // Both ID and Name come from Data.ID: ID holds its integer cast and Name holds its
            // ToString text.
            return new ComObjectArrayInfo() { ID = (int)Data.ID, Name = Data.ID.ToString(), Value = Data.GetValue<string>(-1), Index = _Index, IndexID = _IndexID };
        }
    }
}
