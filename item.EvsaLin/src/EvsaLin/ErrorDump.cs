/*
 * Collects error and warning descriptions in two lists and writes or reads the whole collection as
 * XML through XmlSerializer. Add sorts each object by its exact runtime type. The serialize
 * methods write the object without namespace declarations. The deserialize methods return an empty
 * dump instead of throwing when reading fails.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using item.Shared.OS;

namespace item.EvsaLin
{
    public class ErrorDump
    {

        public List<ErrorDescription> Errors = new List<ErrorDescription>();
        public List<WarningDescription> Warnings = new List<WarningDescription>();

        public void Add(object e)
        {
            // Exact type comparison: a subclass of either description type, or any other object,
            // is dropped silently, and a null argument throws here.
            if (e.GetType() == typeof(ErrorDescription))
                Errors.Add(e as ErrorDescription);
            else if (e.GetType() == typeof(WarningDescription))
                Warnings.Add(e as WarningDescription);
        }

        public void SerializeToXML(XmlWriter writer)
        {
            XmlSerializer Serializer = new XmlSerializer(typeof(ErrorDump));
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps the serializer from adding its
            // default xsi and xsd declarations to the root element.
            namespaces.Add("", "");
            Serializer.Serialize(writer, this, namespaces);
        }

        public void SerializeToXML(string filename)
        {
            XmlSerializer Serializer = new XmlSerializer(typeof(ErrorDump));
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", "");
            using (TextWriter Writer = new StreamWriter(filename))
            {
                Serializer.Serialize(Writer, this, namespaces);
            }
        }

        public static ErrorDump DeserializeFromXML(XmlReader reader)
        {
            try
            {
                XmlSerializer Serializer = new XmlSerializer(typeof(ErrorDump));                
                return (ErrorDump)Serializer.Deserialize(reader);
            }
            catch (Exception)
            {
                // Any failure, such as malformed XML, yields an empty dump, so a caller cannot
                // tell it apart from a dump that has no entries.
                return new ErrorDump();
            }
        }

        public static ErrorDump DeserializeFromXML(string filename)
        {
            try
            {
                XmlSerializer Serializer = new XmlSerializer(typeof(ErrorDump));
                using (TextReader Reader = new StreamReader(filename))
                {
                    return (ErrorDump)Serializer.Deserialize(Reader);
                }
            }
            catch (Exception)
            {
                // A missing or unreadable file lands here too, so a file that does not exist also
                // reads as an empty dump.
                return new ErrorDump();
            }
        }
    }
}
