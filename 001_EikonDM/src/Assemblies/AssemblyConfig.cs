/*
 * Describes one assembly that can be resolved at runtime, by its simple name, its file name, a
 * default folder and a cache folder. It is serialized as an "Assembly" XML element.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace EikonDM.Assemblies
{
    [Serializable]
    [XmlType(TypeName = "Assembly")]
    public class AssemblyConfig
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor; every field starts as an empty
        /// string rather than null.
        /// </summary>
        public AssemblyConfig()
        {
            Name = string.Empty;
            Filename = string.Empty;
            DefaultPath = string.Empty;
            CachePath = string.Empty;
        }

        /// <summary>
        /// Builds an entry from a located DLL. For example, C:\x\TR.EikonDM.dll gives Name
        /// "TR.EikonDM", Filename "TR.EikonDM.dll" and CachePath "C:\x".
        /// </summary>
        public AssemblyConfig(FileInfo assemblyFile, string defaultPath)
        {
            Name = Path.GetFileNameWithoutExtension(assemblyFile.FullName);
            Filename = assemblyFile.Name;
            DefaultPath = defaultPath;
            CachePath = assemblyFile.DirectoryName;
        }

        [XmlElement]
        public string Name { get; set; }

        [XmlElement]
        public string Filename { get; set; }

        [XmlElement]
        public string DefaultPath { get; set; }

        [XmlElement]
        public string CachePath { get; set; }
    }
}
