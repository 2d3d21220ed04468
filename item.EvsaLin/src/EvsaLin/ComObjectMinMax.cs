/*
 * Builds, writes and reads an XML list of per-object min/max limits. The controller-based
 * constructor walks the internal object list and keeps an object only if both limits are readable,
 * its Index is nonzero and its range is narrower than the full range of its input type.
 * SerializeCurrentStateToXML takes that snapshot and writes it to a file, turning a failure into a
 * logged error code. DeserializeFromXML reads such a document back and returns an empty list when
 * reading fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using item.Shared.Logger;

namespace item.EvsaLin
{
    [XmlRoot("MinMaxFile")]
    public class ComObjectMinMax
    {
        public ComObjectMinMax() { }

        public ComObjectMinMax(ControllerCore Service)
        {
            foreach (ComObject Data in Service.GetComObjectListInternal())
            {
                // Ignore already known
                if (Data.HasFlag(ComStatusFlags.MINNOTREADABLE))
                {
                    continue;
                }

                if (Data.HasFlag(ComStatusFlags.MAXNOTREADABLE))
                {
                    continue;
                }

                if (Data.Index == 0)
                {
                    continue;
                }

                // Types other than int, uint, ushort and byte skip this range test, so they are
                // kept whenever the flag and index checks pass.
                if (Data.InVariableType == typeof(int))
                {
                    if (Data.iMinValue == int.MinValue && Data.iMaxValue == int.MaxValue)
                    {
                        continue;
                    }
                }
                else if (Data.InVariableType == typeof(uint))
                {
                    // A uint maximum of 0xFFFFFFFF held in an int reads as -1, so 0 to -1 is the
                    // full uint range.
                    if (Data.iMinValue == 0 && Data.iMaxValue == -1)
                    {
                        continue;
                    }
                }
                else if (Data.InVariableType == typeof(ushort))
                {
                    if (Data.iMinValue == 0 && Data.iMaxValue == 65535)
                    {
                        continue;
                    }
                }
                else if (Data.InVariableType == typeof(byte))
                {
                    if (Data.iMinValue == 0 && Data.iMaxValue == 255)
                    {
                        continue;
                    }
                }

                // Only objects with a narrowed or unusual range reach this point, so the file
                // lists just those limits.
                this.ComObjects.Add(new MinMaxInfo() { ID = Data.ID, Min = Data.iMinValue, Max = Data.iMaxValue });
            }
        }

        /// <summary>
        /// The serializer writes this as a ComObjects element whose items are named ComObject, from
        /// MinMaxInfo's XmlType.
        /// </summary>
        public List<MinMaxInfo> ComObjects = new List<MinMaxInfo>();

        [XmlType(TypeName = "ComObject")]
        public class MinMaxInfo
        {
            [XmlAttribute]
            public ComObjectType ID { get; set; }
            [XmlAttribute]
            public int Min { get; set;}
            [XmlAttribute]
            public int Max { get; set; }
        }

        private void SerializeToXML(string filename)
        {
            XmlSerializer Serializer = new XmlSerializer(typeof(ComObjectMinMax));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // An empty prefix and namespace keeps the serializer from adding its default xsi and
            // xsd declarations to the root.
            ns.Add("", "");

            using (TextWriter Writer = new StreamWriter(filename))
            {
                Serializer.Serialize(Writer, this, ns);
            }
        }

        public static ComObjectMinMax DeserializeFromXML(Stream StreamData)
        {
            try
            {
                XmlSerializer Deserializer = new XmlSerializer(typeof(ComObjectMinMax));

                // Disposing the reader also closes the caller's stream.
                using (StreamReader reader = new StreamReader(StreamData))
                {
                    return (ComObjectMinMax)Deserializer.Deserialize(reader);
                }
            }
            catch (Exception)
            {
                // A malformed document gives the caller an empty list instead of an exception, so
                // missing limits and a read failure look the same.
                return new ComObjectMinMax();
            }
        }

        internal static LogErrorCodes SerializeCurrentStateToXML(ControllerCore Service, string Filename)
        {
            try
            {
                // The snapshot comes from the controller's current list at this moment; nothing is
                // cached between calls.
                ComObjectMinMax minMax = new ComObjectMinMax(Service);
                minMax.SerializeToXML(Filename);
                return LogErrorCodes.OK;
            }
            catch (Exception ex)
            {
                Service.LogEvent("Writing min/max file failed", 11, LogType.Error, ex);
                return LogErrorCodes.MIN_MAX_Write_UnableToWrite;
            }
        }
    }
}
