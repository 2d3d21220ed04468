/*
 * Holds the updater's user settings and per-component install wishes, and loads and saves them as
 * XML through XmlSerializer. The server addresses and credentials are XmlIgnore fields, so they
 * always carry their code defaults. Loading from a file that cannot be read or parsed makes a
 * default config with Documentation and SDK entries and writes it back to disk.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using item.Translation;

namespace SymeZa
{
    [XmlRoot("UpdaterConfig")]
    public class UpdaterConfig
    {
        /// <summary>
        /// XmlIgnore keeps these update-source fields out of the file, so editing the saved XML
        /// cannot change them.
        /// </summary>
        [XmlIgnore]
        public string Update_Primary = "web";
        [XmlIgnore]
        public string Update_URL_FTP = "updates.example:79";
        [XmlIgnore]
        public string Update_Username_FTP = "<FTP_USERNAME>";
        [XmlIgnore]
        public string Update_Password_FTP = "<FTP_PASSWORD>";
        [XmlIgnore]
        public string Update_URL_WEB = "https://updater.example";
        [XmlIgnore]
        public string Update_URL_FOLDER = "stable";

        public string Language { get; set; } = "";

        public bool AutoStartEnabled { get; set; }

        public bool UpdaterUpdatingEnabled { get; set; } = true;

        public string Name { get; set; } = "";
        public string Email { get; set; } = "";
        public string Telephone { get; set; } = "";

        public bool PrivacyPermissionGranted { get; set; } = false;
        public bool PrivacyPermissionShown { get; set; } = false;

        /// <summary>
        /// Install state per component; XmlSerializer writes it as a list of VersionStatus
        /// elements.
        /// </summary>
        public List<VersionStatus> Versions { get; set; } = new List<VersionStatus>();

        public void SerializeToXML(XmlWriter writer)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(UpdaterConfig));
            var XmlNames = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from adding xsi
            // and xsd declarations to the root element.
            XmlNames.Add("", "");
            serializer.Serialize(writer, this, XmlNames);
        }

        public void SerializeToXML(string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(UpdaterConfig));
            var XmlNames = new XmlSerializerNamespaces();
            XmlNames.Add("", "");
            using (var writer = new StreamWriter(filename))
            {
                serializer.Serialize(writer, this, XmlNames);
            }
        }

        /// <summary>
        /// Any read failure returns a plain new config, without the Documentation and SDK defaults
        /// and without writing anything.
        /// </summary>
        public static UpdaterConfig DeserializeFromXML(XmlReader reader)
        {
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(UpdaterConfig));
                return (UpdaterConfig)deserializer.Deserialize(reader);
            }
            catch (Exception)
            {
                return new UpdaterConfig();
            }
        }

        public static UpdaterConfig DeserializeFromXML(string filename)
        {
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(UpdaterConfig));
                using (TextReader reader = new StreamReader(filename))
                {
                    return (UpdaterConfig)deserializer.Deserialize(reader);
                }
            }
            catch (Exception)
            {
                // define defaults
                var config = new UpdaterConfig();
                
                // Adds Documentation and SDK entries that should be installed but are not yet,
                // unless an entry with that name is present.
                var q = config.Versions.Where(x => x.Name == "Documentation").FirstOrDefault();
                if (q == null)
                {
                    config.Versions.Add(new VersionStatus { ShouldBeInstalled = true, Name = "Documentation", IsInstalled = false });
                }
                
                q = config.Versions.Where(x => x.Name == "SDK").FirstOrDefault();
                if (q == null)
                {
                    config.Versions.Add(new VersionStatus { ShouldBeInstalled = true, Name = "SDK", IsInstalled = false });
                }

                // create config directory
                try
                {
                    // A filename with no directory part gives an empty name, which makes this
                    // throw; the error is ignored.
                    Directory.CreateDirectory(Path.GetDirectoryName(filename));
                }
                catch (Exception)
                {
                }
                // Not inside a try, so a failure to write the default file propagates to the
                // caller of DeserializeFromXML.
                config.SerializeToXML(filename);

                // return default
                return config;
            }
        }
    }
}
