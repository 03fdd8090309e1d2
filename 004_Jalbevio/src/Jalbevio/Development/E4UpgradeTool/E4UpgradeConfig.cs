using System;
using System.IO;
using System.Xml.Serialization;

namespace Jalbevio.Development.E4UpgradeTool
{
    /// <summary>
    /// Describes one archived firmware image. It is kept as E4UPGRADE_&lt;version&gt;.xml beside
    /// the image E4UPGRADE_&lt;version&gt;.dfu in Common.ArchivePath.
    /// </summary>
    public class E4UpgradeConfig
    {
        private string m_ShortCode = "";
        private DateTime m_CreationDate;
        private string m_FWImage = "";

        /// <summary>
        /// The firmware version the image holds (major.minor.build), shown in the archive list.
        /// </summary>
        public string ShortCode
        {
            get { return m_ShortCode; }
            set { m_ShortCode = value; }
        }

        /// <summary>
        /// When the image was archived.
        /// </summary>
        public DateTime CreationDate
        {
            get { return m_CreationDate; }
            set { m_CreationDate = value; }
        }

        /// <summary>
        /// File name of the image, relative to the archive folder.
        /// </summary>
        public string FWImage
        {
            get { return m_FWImage; }
            set { m_FWImage = value; }
        }

        /// <summary>
        /// Reads a configuration file; throws if it cannot be read or parsed.
        /// </summary>
        public static E4UpgradeConfig ReadXML(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(E4UpgradeConfig));
            using (StreamReader reader = new StreamReader(path))
            {
                return (E4UpgradeConfig)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Writes this configuration to a file, replacing any file of that name.
        /// </summary>
        public void WriteXML(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(E4UpgradeConfig));
            using (StreamWriter writer = new StreamWriter(path, false))
            {
                serializer.Serialize(writer, this);
            }
        }
    }
}
