/*
 * Describes the root XML file that ConfigReader looks for first. Its Product root holds plain
 * string children, and XmlSerializer reads each one into the property of the same name.
 * ConfigReader copies CurrentVersion, InstallType, InstallID and EikonXMLLocation into its map,
 * and EikonXMLLocation then points it at the product file. The type passed to XmlSerializer alone
 * decides the mapping, so this class and EikonXML can both use Product as their root name.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Management;

namespace QUADARIO.EikonUpdater
{
    [Serializable()]
    [XmlRoot("Product")]
    [XmlType("Product")]
    public class EikonRootXML
    {
        // <CurrentVersion>9.61.1</CurrentVersion>
        private string currentVersionField;

        // <HighestVersion>9.61.1.F</HighestVersion>
        private string highestVersionField;

        // <InstalledVersions>
        private string installedVersionsField;

        // <EikonXMLLocation>C:\Users\...\AppData\Local\Minerex Calleria\Eikon\config\Eikon.xml</EikonXMLLocation>
        private string eikonXMLLocationField;

        // <EikonExeLocation>C:\Users\...\AppData\Local\Minerex Calleria\Eikon\apps\Eikon\bin\Minerex-Calleria-Ultimate-pre-production\x64\Eikon.exe</EikonExeLocation>
        private string eikonExeLocationField;

        // <InstallType>enterprise</InstallType>
        private string installTypeField;

        // <InstallID />
        private string installIDField;
        
        [XmlElement]
        public string CurrentVersion
        {
            get { return currentVersionField; }
            set { currentVersionField = value; }
        }

        [XmlElement]
        public string HighestVersion
        {
            get { return highestVersionField; }
            set { highestVersionField = value; }
        }

        /// <summary>
        /// Read as one string, so whatever text the element holds arrives unparsed.
        /// </summary>
        [XmlElement]
        public string InstalledVersions
        {
            get { return installedVersionsField; }
            set { installedVersionsField = value; }
        }

        [XmlElement]
        public string EikonXMLLocation
        {
            get { return eikonXMLLocationField; }
            set { eikonXMLLocationField = value; }
        }

        [XmlElement]
        public string EikonExeLocation
        {
            get { return eikonExeLocationField; }
            set { eikonExeLocationField = value; }
        }

        [XmlElement]
        public string InstallType
        {
            get { return installTypeField; }
            set { installTypeField = value; }
        }

        /// <summary>
        /// An empty element, as in the sample above, yields an empty string; an absent element
        /// leaves null.
        /// </summary>
        [XmlElement]
        public string InstallID
        {
            get { return installIDField; }
            set { installIDField = value; }
        }

    }
}
