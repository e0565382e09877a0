/*
 * Loads, queries, serializes and deserializes XML, reporting failure through false, empty strings
 * or default values instead of exceptions. Both loaders clear XmlResolver so that external
 * resources are not resolved during parsing. ReadFromXml and GetEnvironmentVariableValue build on
 * LoadDocumentFromFile, and the latter reads its value through GetNodeAttribute. Most members are
 * virtual, so a subclass override also changes the methods that call them.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using EikonDM.Interfaces;

namespace EikonDM.Utilities
{
    internal class XmlUtilities : IXmlUtilities
    {
        public virtual bool LoadDocumentFromResource(string resourceName, out XmlDocument xmlDoc)
        {
            xmlDoc = null;
            try
            {
                // Looks up the resource by its full manifest name in this assembly; a missing
                // resource gives false and a null document.
                var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                if (resourceStream == null)
                {
                    return false;
                }

                xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities are not resolved.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(resourceStream);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public virtual bool LoadDocumentFromFile(string fileName, out XmlDocument xmlDoc)
        {
            xmlDoc = null;
            try
            {
                if (!File.Exists(fileName))
                {
                    return false;
                }

                // A missing file gives false with xmlDoc null. A load failure also gives false but
                // leaves xmlDoc as this new, unloaded document.
                xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(fileName);
                return true;
            }
            // ReSharper disable once CatchAllClause
            catch
            {
                return false;
            }
        }

        public virtual string ReadFromXml(string fileName, string xPath)
        {
            var valueRead = String.Empty;
            try
            {
                XmlDocument loadedDocument;
                if (LoadDocumentFromFile(fileName, out loadedDocument))
                {
                    // Takes the inner text of the first node that matches. A missing file, a parse
                    // error, an invalid xPath or no match all give an empty string.
                    var node = loadedDocument.SelectSingleNode(xPath);
                    if (node != null)
                    {
                        valueRead = node.InnerText;
                    }
                }
            }
            // ReSharper disable once CatchAllClause
            catch
            {
            }

            return valueRead;
        }

        /// <summary>
        /// Unlike the interface, sDefault has no default value here, so calls made through the
        /// class type must pass it.
        /// </summary>
        public virtual string GetNodeAttribute(XmlNode xmlNodeObj, string attributeName, string sDefault)
        {
            if (xmlNodeObj == null)
            {
                return sDefault;
            }

            try
            {
                // Empty or whitespace values fall back to sDefault.
                if (xmlNodeObj.Attributes != null && xmlNodeObj.Attributes[attributeName] != null && !String.IsNullOrWhiteSpace(xmlNodeObj.Attributes[attributeName].InnerText))
                {
                    return xmlNodeObj.Attributes[attributeName].InnerText;
                }
            }
            catch (Exception)
            {
            }

            return sDefault;
        }

        public string GetEnvironmentVariableValue(string fileName, string variable)
        {
            try
            {
                XmlDocument loadedDocument;
                // Format : variables.xml has a xml balise <Root> </Root> which contains one or more balise with format <Variable Name="??????" Value="?????"/>
                var xPath = "//Root/Variable[translate(@Name, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')='" + variable.ToLowerInvariant() + "']";
                // The XPath lowercases the ASCII letters of Name and compares them with
                // variable.ToLowerInvariant(), so "Path" matches Name="PATH". A null variable, or
                // one containing an apostrophe, throws and yields an empty string. The first match
                // wins. Unlike the other members, this method is not virtual.
                if (LoadDocumentFromFile(fileName, out loadedDocument))
                {
                    var node = loadedDocument.SelectSingleNode(xPath);
                    if (node != null)
                    {
                        // A blank or missing Value attribute also gives an empty string.
                        return GetNodeAttribute(node, "Value", "");
                    }
                }
            }
            catch (Exception)
            {
            }

            return String.Empty;
        }

        public virtual T Deserialize<T>(string filePath)
        {
            try
            {
                var xmlDes = new XmlSerializer(typeof(T));
                // The reader gets no resolver and is disposed after reading. Any failure,
                // including a missing file, gives default(T), which is null for reference types.
                using (var xmlR = new XmlTextReader(filePath))
                {
                    xmlR.XmlResolver = null;
                    return (T)xmlDes.Deserialize(xmlR);
                }
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        public virtual T Deserialize<T>(Stream stream)
        {
            try
            {
                var xmlDes = new XmlSerializer(typeof(T));
                // The stream is read from its current position and is not disposed here; the
                // caller owns it.
                return (T)xmlDes.Deserialize(stream);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        public virtual bool Serialize<T>(string filePath, T instance)
        {
            try
            {
                // An unwritable path makes Create throw, which returns false.
                var documentToWriteTo = XmlWriter.Create(filePath, new XmlWriterSettings { OmitXmlDeclaration = false });

                try
                {
                    // ReSharper disable once PossibleNullReferenceException
                    documentToWriteTo.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");

                    // The empty prefix-namespace pair stops the serializer from adding xsi and xsd
                    // namespace declarations to the root element.
                    var emptyNamespaces = new XmlSerializerNamespaces();
                    emptyNamespaces.Add(string.Empty, string.Empty);

                    var serializer = new XmlSerializer(typeof(T));
                    serializer.Serialize(documentToWriteTo, instance, emptyNamespaces);
                }
                finally
                {
                    // Disposing flushes the writer to the file. It also runs when serialization
                    // throws, after which the method returns false.
                    documentToWriteTo?.Dispose();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
