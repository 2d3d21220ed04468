/*
 * Holds one element of a ComObject array as a flat record that XML serialization writes under the
 * type name ComObjectArray, with each field as an attribute; the factory fills it from a live
 * ComObject plus the caller's two indices.
 */
using System;

namespace item.ControllerCore {
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "ComObjectArray")]
    public class ComObjectArrayInfo {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int IndexID;
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ID;
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name;
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Index;
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value;

        /// <summary>
        /// convert ComObject to xml info class
        /// </summary>
        /// <param name="Data">reference to data on runtime object !</param>
        internal static ComObjectArrayInfo CreateFromComObject(int _IndexID, int _Index, ComObject Data) {
            // ID is stored twice, cast to int for ID and as its ToString text for Name; Value is
            // read as a string through GetValue with -1.
            return new ComObjectArrayInfo() {
                ID = (int)Data.ID,
                Name = Data.ID.ToString(),
                Value = Data.GetValue<string>(-1),
                Index = _Index,
                IndexID = _IndexID,
            };
        }
    }
}
