/*
 * Gathers installation and machine details into one map keyed by PropertyType, filled once when
 * the object is constructed. Init runs three readers in a fixed order. The root file comes first
 * because it supplies the path of the product file; the product file comes second and also
 * supplies the Version list; machine details from Environment come last, whatever happened before.
 * Callers then read values through GetProperty and add-on names through GetAddonList, and neither
 * reads the disk again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

namespace QUADARIO.EikonUpdater
{
    public class ConfigReader
    {
        /// <summary>
        /// Each of the sixteen keys is filled by one reader: five from the root file, seven from
        /// the product file and four from ReadSystemInfo.
        /// </summary>
        public enum PropertyType{
            EIKON_ROOT_XML=0,
            PRODUCT_NAME=1,
            CURRENT_EIKON_VERSION=2,
            CONFIG_MACHINE_FOLDER=3,
            INSTALL_TYPE=4,
            INSTALL_ID=5,
            MACHINE_HOSTNAME=6,
            MACHINE_OS=7,
            MACHINE_WINDOW_DOMAIN=8,
            MACHINE_WINDOW_LOGIN_NAME=9,
            EIKON_XML_LOCATION =10,
            EIKON_XML_EXCELTARGET=11,
            EIKON_XML_PRODUCT_ID=12,
            SETUP_CACHE_FOLDER=13,
            LOG_FOLDER=14,
            MSI_PRODUCT_VERSION=15,
        };
  
        /// <summary>
        /// Every entry is written with Dictionary.Add, so a key can be set only once per load;
        /// ReloadConfiguration therefore clears the map before running Init again.
        /// </summary>
        private Dictionary<PropertyType, String> m_configMap = new Dictionary<PropertyType, string>();
        /// <summary>
        /// Starts empty, so GetAddonList returns an empty list when the product file is missing or
        /// fails to parse; a successful read replaces it with the deserialized list.
        /// </summary>
        private List<ProductVersion> m_version = new List<ProductVersion>();
        
        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigReader()
        {
            Init();
        }
        
        /// <summary>
        /// Load the config data
        /// </summary>
        private void Init(){
            // Order matters: ReadEikonXML returns at once unless ReadEikonRootXML has stored
            // EIKON_XML_LOCATION.
            ReadEikonRootXML();
            ReadEikonXML();
            ReadSystemInfo();
        }

        /// <summary>
        /// To retrieve config property by using the PropertyType enum
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public String GetProperty(PropertyType key)
        {
            // A key missing because a file was absent or unreadable gives an empty string, but a
            // key stored for an element absent from the file gives null.
            if (m_configMap.ContainsKey(key))
            {
                return m_configMap[key];
            }
            return string.Empty;
        }

        /// <summary>
        /// Retrieve the add-on products list
        /// </summary>
        /// <returns></returns>
        public List<string> GetAddonList()
        {
            List<string> addonList = new List<string>();
            foreach (ProductVersion p in m_version)
            {
                // A Version with no Add-ons element may leave Addons null; it lists nothing. Names
                // are listed in file order with duplicates kept.
                foreach (ProductVersionAddonsAddon addon in p.Addons ?? new List<ProductVersionAddonsAddon>())
                {
                    addonList.Add(addon.Value);
                }
            }
            return addonList;
        }
        
        private void ReloadConfiguration(){
            // Both stores are emptied first; otherwise the Add calls in the readers would throw on
            // keys already present.
            m_configMap.Clear();
            m_version.Clear();
            Init();
        }
        
        /// <summary>
        /// Read EikonRoot.xml
        /// </summary>
        private void ReadEikonRootXML(){
            string strRelativeEikonRoot = @"\Minerex Calleria\Eikon Data\EikonRoot.xml";
            // First we search the EikonRoot.xml from Machine folder
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + strRelativeEikonRoot;
            // if Machine folder not found, we then look for the user's folder
            if(!File.Exists(path)){
                path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + strRelativeEikonRoot;
                if(!File.Exists(path)){
                    return;
                }
            }
            // The path is stored before parsing, so a file that exists but fails to parse still
            // sets EIKON_ROOT_XML while the other four keys from this file stay absent.
            m_configMap.Add(PropertyType.EIKON_ROOT_XML, path);
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(EikonRootXML));
                EikonRootXML eikonRootXml;
                using (StreamReader reader = new StreamReader(path))
                {
                    eikonRootXml = (EikonRootXML)serializer.Deserialize(reader);
                }
                // These Adds run only after a successful parse; an exception skips the rest, and
                // the empty catch lets construction continue.
                m_configMap.Add(PropertyType.CURRENT_EIKON_VERSION, eikonRootXml.CurrentVersion);
                m_configMap.Add(PropertyType.INSTALL_TYPE, eikonRootXml.InstallType);
                m_configMap.Add(PropertyType.INSTALL_ID, eikonRootXml.InstallID);
                // This is the full path that ReadEikonXML opens; without it that step does
                // nothing.
                m_configMap.Add(PropertyType.EIKON_XML_LOCATION, eikonRootXml.EikonXMLLocation);

            }catch(Exception){
                
            }
        }

        /// <summary>
        /// read Eikon.xml
        /// </summary>
        private void ReadEikonXML()
        {   
            if(!m_configMap.ContainsKey(PropertyType.EIKON_XML_LOCATION)){
                return;
            }
            try
            {
                // The path is used exactly as written in the root file; a missing or unreadable
                // file throws inside the try and leaves only the root-file and machine keys.
                string filePath = m_configMap[PropertyType.EIKON_XML_LOCATION];
                XmlSerializer serializer = new XmlSerializer(typeof(EikonXML));
                EikonXML eikonXml;
                using (StreamReader reader = new StreamReader(filePath))
                {
                    eikonXml = (EikonXML)serializer.Deserialize(reader);
                }
                m_configMap.Add(PropertyType.PRODUCT_NAME, eikonXml.Name);
                m_configMap.Add(PropertyType.CONFIG_MACHINE_FOLDER, eikonXml.ConfigMachineFolder);
                m_configMap.Add(PropertyType.SETUP_CACHE_FOLDER, eikonXml.SetupCacheFolder);
                m_configMap.Add(PropertyType.LOG_FOLDER, eikonXml.LogFolder);
                m_configMap.Add(PropertyType.EIKON_XML_PRODUCT_ID, eikonXml.ProductID);
                m_configMap.Add(PropertyType.EIKON_XML_EXCELTARGET, eikonXml.ExcelTarget);
                m_configMap.Add(PropertyType.MSI_PRODUCT_VERSION, eikonXml.MSIProductVersion);
                // Replaces the initial empty list with the list built from the file's Version
                // elements.
                m_version = eikonXml.Version;
            }catch(Exception){
            }
        }

        /// <summary>
        /// read the system properties
        /// </summary>
        private void ReadSystemInfo()
        {
            // No try surrounds these calls, so an exception from Environment here propagates out
            // of the constructor.
            m_configMap.Add(PropertyType.MACHINE_HOSTNAME, Environment.MachineName);
            m_configMap.Add(PropertyType.MACHINE_OS, Environment.OSVersion.ToString());
            m_configMap.Add(PropertyType.MACHINE_WINDOW_DOMAIN, Environment.UserDomainName);
            m_configMap.Add(PropertyType.MACHINE_WINDOW_LOGIN_NAME, Environment.UserName);
        }
    }
}
