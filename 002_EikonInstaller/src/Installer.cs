/*
 * Holds the settings for one installer run as plain get/set properties: three mode flags (silent,
 * extract, help), several file and folder paths, the update proxy, platform config, region, office
 * target and proxy credentials. No property checks or transforms its value, so each getter returns
 * exactly what was last assigned. The constructor sets every flag to false and every string to
 * empty, so a fresh instance returns "" rather than null from its string properties. EikonDMparam
 * is the only collection and is handed out by reference.
 */
using System;
using System.Collections.Generic;

namespace EikonInstaller
{
    public class Installer
    {
        /// <summary>
        /// Repeats the empty-string values of the field initialisers. EikonDMparam is not touched
        /// here, so it keeps the empty list its initialiser created.
        /// </summary>
        public Installer()
        {
            isSilentMode = false;
			isExtractEik = false;
			isHelpPage = false;
			webstartPath = "";
			installWorkflowPath = "";
			extractEikPath  = "";
			extractTargetDir = "";
            logFilePath = "";
            customUpdateProxy = "";
            platformConfig = "";
            region = "";
            officeTarget = "";
            proxyServerURL = "";
            proxyUsername = "";
            proxyPasswd = "";
        }

        /// <summary>
        /// The flags start false, and nothing in this class ties one flag to another, so any
        /// combination can be set.
        /// </summary>
        private bool isSilentMode;
        public bool IsSilentMode
        {
            get { return isSilentMode;}
            set { isSilentMode = value; }
        }

		private bool isExtractEik;
        public bool IsExtractEik
        {
            get { return isExtractEik;}
			set { isExtractEik = value ;}
        }
		
		private bool isHelpPage;
        public bool IsHelpPage
        {
            get { return isHelpPage;}
			set { isHelpPage = value ;}
        }

        private string webstartPath = "";
        public string WebstartPath
        {
            get { return webstartPath;}
			set { webstartPath = value ;}
        }

        private string installWorkflowPath = "";
        public string InstallWorkflowPath
        {
			get { return installWorkflowPath;}
			set { installWorkflowPath = value ;}
        }

		private string extractEikPath = "";
        public string ExtractEikPath
        {
			get { return extractEikPath;}
			set { extractEikPath = value ;}
        }
		
		private string extractTargetDir = "";
        public string ExtractTargetDir
        {
			get { return  extractTargetDir;}
			set { extractTargetDir = value ;}
        }

        /// <summary>
        /// The getter returns the live list, not a copy, so items a caller adds are seen by every
        /// other reader of this instance. The setter accepts any list, including null.
        /// </summary>
        private List<String> eikonDMparam = new List<String>();
        public List<String> EikonDMparam
        {
            get { return eikonDMparam; }
            set { eikonDMparam = value; }
        }

        private string logFilePath = "";
        public string LogFilePath
        {
            set { logFilePath = value; }
            get { return logFilePath; }
        }

        private string customUpdateProxy = "";
        public string CustomUpdateProxy
        {
            get { return customUpdateProxy; }
            set { customUpdateProxy = value; }
        }

        private string platformConfig = "";
        public string PlatformConfig
        {
            get { return platformConfig; }
            set { platformConfig = value; }
        }

        private string region = "";
        public string Region
        {
            get { return region; }
            set { region = value; }
        }

        private string officeTarget = "";
        public string OfficeTarget
        {
            get { return officeTarget; }
            set { officeTarget = value; }
        }

        private string proxyServerURL = "";
        public string ProxyServerURL
        {
            get { return proxyServerURL; }
            set { proxyServerURL = value; }
        }

        private string proxyUsername = "";
        public string ProxyUsername
        {
            get { return proxyUsername; }
            set { proxyUsername = value; }
        }

        /// <summary>
        /// Stored and returned as given, with no encoding or transformation.
        /// </summary>
        private string proxyPasswd = "";
        public string ProxyPasswd
        {
            get { return proxyPasswd; }
            set { proxyPasswd = value; }
        }


    }
}
