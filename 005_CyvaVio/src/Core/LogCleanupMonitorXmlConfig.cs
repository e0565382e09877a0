using System;
using System.Xml.Serialization;

namespace CyvaVio.Core
{
    /// <summary>
    /// The XML elements class used by the KPAK to configure the cleanup monitor.
    /// </summary>
    [XmlRoot("Cleanup")]
    public class LogCleanupMonitorXmlConfig
    {
        /// <summary>
        /// The path of the folder to cleanup (required).
        /// </summary>
        [XmlAttribute]
        public string Path;
        /// <summary>
        /// The maximum age of a file in the folder. Files of greater ages will be deleted.
        /// </summary>
        [XmlAttribute]
        public String MaxFileAge;
        /// <summary>
        /// The interval to trigger the cleanup scan of the folder.
        /// </summary>
        [XmlAttribute]
        public String Interval;
        /// <summary>
        /// The maximum total size of the folder. Once its size exceeds this value, the files of the folder 
        /// become candidate to deletion. The oldest files will be deleted first.
        /// </summary>
        [XmlAttribute]
        public int MaxTotalSizeMb;
    }
}
