/*
 * Describes the per-product XML file that ConfigReader deserializes with XmlSerializer. The root
 * Product element has plain child elements, each read into a string property, plus repeated
 * Version and Features elements, each read into a list of nested objects. ConfigReader reads the
 * file in one pass, copies several of the strings into its property map and keeps the Version list
 * for add-on lookup. Every class only holds fields behind get/set pairs and does no validation, so
 * an element absent from the file leaves its property null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;

namespace QUADARIO.EikonUpdater
{
    [Serializable()]
    [XmlRoot("Product")]
    [XmlType("Product")]
    public class EikonXML
    {
        // <Name>Ultimate</Name>
        private string nameField;
        
        // <ProductID>{25F23544-D0E3-11E6-BC86-B8CAF14A49D0}</ProductID>
        private string productIDField;

        // <FriendlyVersionName>Eikon version</FriendlyVersionName>
        private string friendlyVersionNameField;

        // <FolderName>Eikon-version</FolderName>
        private string folderNameField;

        // <UserFolderName>EikonPreProd</UserFolderName>
        private string userFolderNameField;

        // <InstallFolder>apps/Eikon/bin/Minerex-Calleria-Ultimate-pre-production</InstallFolder>
        private string installFolderField;

        // <BinFolder>x64</BinFolder>
        private string binFolderField;

        // <ConfigFolder>config</ConfigFolder>
        private string configFolderField;

        // <ExcelTarget>none</ExcelTarget>
        private string excelTargetField;

        // <MSIProductCode>{FC6A2900-AB99-466A-9871-D9A880CA8DDD}</MSIProductCode> 
        private string mSIProductCodeField;

        // <MSIProductVersion>10.1.60.15037</MSIProductVersion>
        private string mSIProductVersionField;

        // <ProgramFolder>x64</ProgramFolder>
        private string programFolderField;

        // <ConfigMachineFolder>C:\ProgramData\Minerex Calleria\Eikon</ConfigMachineFolder>
        private string configMachineFolderField;

        // <SetupCacheFolder>C:\ProgramData\Minerex Calleria\Eikon\SetupCache-pre-production</SetupCacheFolder>
        private string setupCacheFolderField;

        // <LogFolder>C:\ProgramData\Minerex Calleria\Eikon\LogFiles\ultimate\version</LogFolder>
        private string logFolderField;

        // <Version>
        private List<ProductVersion> versionField;

        /// <summary>
        /// Filled from the Features elements under Product, one entry per element, and each entry
        /// holds its own Feature list.
        /// </summary>
        private List<ProductFeatures> featuresField;

        /// <summary>
        /// An XmlElement with no name takes the property name as the element name, so renaming this
        /// or any sibling property changes which tag is read, and matching is case-sensitive.
        /// </summary>
        [XmlElement]
        public string Name
        {
            get { return nameField; }
            set { nameField = value; }
        }

        [XmlElement]
        public string ProductID
        {
            get { return productIDField; }
            set { productIDField = value; }
        }

        [XmlElement]
        public string FriendlyVersionName
        {
            get { return friendlyVersionNameField; }
            set { friendlyVersionNameField = value; }
        }

        [XmlElement]
        public string FolderName
        {
            get { return folderNameField; }
            set { folderNameField = value; }
        }

        [XmlElement]
        public string UserFolderName
        {
            get { return userFolderNameField; }
            set { userFolderNameField = value; }
        }

        [XmlElement]
        public string InstallFolder
        {
            get { return installFolderField; }
            set { installFolderField = value; }
        }

        [XmlElement]
        public string BinFolder
        {
            get { return binFolderField; }
            set { binFolderField = value; }
        }

        [XmlElement]
        public string ConfigFolder
        {
            get { return configFolderField; }
            set { configFolderField = value; }
        }

        /// <summary>
        /// Kept as raw text; ConfigReader copies it unchanged under EIKON_XML_EXCELTARGET.
        /// </summary>
        [XmlElement]
        public string ExcelTarget
        {
            get { return excelTargetField; }
            set { excelTargetField = value; }
        }

        [XmlElement]
        public string MSIProductCode
        {
            get { return mSIProductCodeField; }
            set { mSIProductCodeField = value; }
        }

        /// <summary>
        /// Kept as text, not parsed into a version type; ConfigReader stores it as read under
        /// MSI_PRODUCT_VERSION.
        /// </summary>
        [XmlElement]
        public string MSIProductVersion
        {
            get { return mSIProductVersionField; }
            set { mSIProductVersionField = value; }
        }

        [XmlElement]
        public string ProgramFolder
        {
            get { return programFolderField; }
            set { programFolderField = value; }
        }

        [XmlElement]
        public string ConfigMachineFolder
        {
            get { return configMachineFolderField; }
            set { configMachineFolderField = value; }
        }

        [XmlElement]
        public string SetupCacheFolder
        {
            get { return setupCacheFolderField; }
            set { setupCacheFolderField = value; }
        }

        [XmlElement]
        public string LogFolder
        {
            get { return logFolderField; }
            set { logFolderField = value; }
        }

        /// <summary>
        /// An XmlElement on a list means the Version elements sit directly under Product with no
        /// wrapper; each becomes one ProductVersion in document order, so two Version elements give
        /// two entries.
        /// </summary>
        [XmlElement("Version")]
        public List<ProductVersion> Version
        {
            get { return versionField; }
            set { versionField = value; }
        }

        /// <summary>
        /// Same flat mapping as Version: every Features element directly under Product adds one
        /// ProductFeatures entry.
        /// </summary>
        [XmlElement("Features")]
        public List<ProductFeatures> Features
        {
            get { return featuresField; }
            set { featuresField = value; }
        }

    }

    /// <summary>
    /// One Version element: a Desktop version string and its add-on names; GetAddonList flattens
    /// the Addons of every entry into one list.
    /// </summary>
    [Serializable()]
    [XmlType()]
    public class ProductVersion
    {

        // <Desktop>1.0.258.06</Desktop>
        private string desktopField;

        // <Add-ons>
        private List<ProductVersionAddonsAddon> addonsField;

        [XmlElement]
        public string Desktop
        {
            get { return desktopField; }
            set { desktopField = value; }
        }

        /// <summary>
        /// Unlike Version, add-ons use a wrapper element, for example
        /// &lt;Add-ons&gt;&lt;Add-on&gt;X&lt;/Add-on&gt;&lt;Add-on&gt;Y&lt;/Add-on&gt;&lt;/Add-ons&gt;
        /// gives two items whose Value is X and Y.
        /// </summary>
        [XmlArrayItem("Add-on", typeof(ProductVersionAddonsAddon))]
        [XmlArray("Add-ons")]
        public List<ProductVersionAddonsAddon> Addons
        {
            get { return addonsField; }
            set { addonsField = value; }
        }

    }
    
    [Serializable()]
    [XmlType()]
    public class ProductVersionAddonsAddon
    {

        private string valueField;
        
        /// <summary>
        /// XmlText maps the element's inner text, so an Add-on holds only its text content.
        /// </summary>
        [XmlText()]
        public string Value
        {
            get { return valueField; }
            set { valueField = value; }
        }
    }
    
    /// <summary>
    /// One Features element; the Feature children inside it are collected in order into its list.
    /// </summary>
    [Serializable()]
    [XmlType()]
    public class ProductFeatures
    {
        

        // <Feature>
        private List<ProductFeaturesFeature> FeaturesField;
        
        [XmlElement("Feature")]
        public List<ProductFeaturesFeature> Feature
        {
            get { return FeaturesField; }
            set { FeaturesField = value; }
        }
    }
    
    [Serializable()]
    [XmlType()]
    public class ProductFeaturesFeature
    {

        private string nameField;

        private string valueField;

        /// <summary>
        /// Name and Value are read from child elements of Feature, not from attributes.
        /// </summary>
        [XmlElement]
        public string Name
        {
            get { return nameField; }
            set { nameField = value; }
        }

        [XmlElement]
        public string Value
        {
            get { return valueField; }
            set { valueField = value; }
        }
    }
}
