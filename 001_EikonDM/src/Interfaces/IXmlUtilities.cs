using System.IO;
using System.Xml;

namespace EikonDM.Interfaces
{
    /// <summary>
    /// Failures give false, an empty string or default(T), never exceptions.
    /// </summary>
    public interface IXmlUtilities
    {
        // Load the document
        bool LoadDocumentFromResource(string resourceName, out XmlDocument xmlDoc);
        /// <summary>
        /// A missing file returns false with xmlDoc null.
        /// </summary>
        bool LoadDocumentFromFile(string fileName, out XmlDocument xmlDoc);

        // Read a value from file
        string ReadFromXml(string fileName, string xPath);

        // Read a specific node attribute
        string GetNodeAttribute(XmlNode xmlNodeObj, string attributeName, string sDefault = "");

        // Read the variable data in xml file
        string GetEnvironmentVariableValue(string fileName, string variable);

        // Serialize and Deserialize
        T Deserialize<T>(string filePath);
        /// <summary>
        /// The caller keeps ownership of the stream.
        /// </summary>
        T Deserialize<T>(Stream stream);
        /// <summary>
        /// Returns false on failure; the target file may then be partly written.
        /// </summary>
        bool Serialize<T>(string filePath, T instance);
    }
}
