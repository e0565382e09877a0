/*
 * Downloads a batch of installer packages in parallel and reports the batch as one job, with
 * averaged progress and a single completed or stopped event. DownloadPackage and
 * DownloadUpgradePackage first probe which portal host to use, internet or intranet. They then
 * post a JSON description of the installed package and turn each returned PackageInfo into a
 * Download through Add, and Start launches them all. DownLoadAddon does the same for one add-on
 * against a configured update server. Each Download reports back through RequestCompleted or
 * RequestError, and both handlers advance a finished counter that Cleanup and Cancel reset. Proxy
 * credentials are kept only in encrypted form and can be replaced from a prompt after an HTTP 407,
 * unless silent mode is on.
 */
namespace QUADARIO.EikonUpdater
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.ComponentModel;
    using AdminPortal.ModelsClient;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Timers;
    using System.Net;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using QUADARIO.EikonUpdater.Interface;
    using QUADARIO.EikonUpdater.Security;
    using QUADARIO.EikonUpdater.Services;

    /// <summary>
    /// Handlers of the four public events may run on timer threads or on the threads of individual
    /// downloads, not on the thread that called Start. System.Timers.Timer raises Elapsed on the
    /// thread pool here, because no synchronizing object is set.
    /// </summary>
    public class DownloadManager
    {
        /// <summary>
        /// Selects what to ask the portal for. Platform and Region pick the host, Product picks x86
        /// or x64 from the digits in its name, and a non-empty FlexeraEikonVersion sends
        /// DownloadUpgradePackage to the add-on-only request.
        /// </summary>
        public class DownloadInfo
        {
            public string Product { get; set; }
            public string Platform { get; set; }
            public string Region { get; set; }
            public string FlexeraEikonVersion { get; set; }
        }

        /// <summary>
        /// Describes one file for Add. InternetUrl reaches the Download only while
        /// IsInternetUrlEnabled is true, but it is always used to match a saved resume item. The
        /// package requests in this class fill Url, FileName, PackageType, PathToSave, the checksum
        /// fields, UseSha256 and the proxy-header flag; the other members keep their defaults
        /// unless a caller sets them.
        /// </summary>
        public class FileDownloadInfo
        {
            public string FileName { get; set; }
            public string Url { get; set; }
            public string InternetUrl { get; set; }
            public bool IsInternetUrlEnabled { get; set; }
            public int? DownloadInfoTimeout { get; set; }
            public string PathToSave { get; set; }
            public string PackageType { get; set; }
            public string Checksum { get; set; }
            public string ChecksumSha256 { get; set; }
            public bool UseSha256 { get; set; }
            public string DownloadThrottle { get; set; }
            public string AdditionalInstallParameters { get; set; }
            public string StringId { get; set; }
            public bool IsDesktopProxyHeaderRequired { get; set; }
        }

        /// <summary>
        /// Settings for DownLoadAddon. UpdateServerURL must be non-empty or the call returns false
        /// at once, and the cookie name and value go onto its request. EnabledSha256 and
        /// EnabledHTTPS count as on only when they equal "true" ignoring case, so null or any other
        /// text means off.
        /// </summary>
        public class EikonInfo
        {
            public string EnabledSha256 { get; set; }
            public string EnabledHTTPS { get; set; }
            public string CookieName { get; set; }
            public string CookieValue { get; set; }
            public string UpdateServerURL { get; set; }
        }

        /// <summary>
        /// Counts the downloads of the current batch that have finished. Only the two request
        /// handlers raise it, through Interlocked.Increment, and Cleanup and Cancel reset it to
        /// zero.
        /// </summary>
        private int m_finishedCount = 0;
        /// <summary>
        /// The proxy password exactly as RSACryptographer.Encrypt returned it. GetPassword decrypts
        /// it each time a request or a new Download needs it.
        /// </summary>
        private byte[] _encryptedProxyPasswordInBytes;
        /// <summary>
        /// The current batch. Start, Cancel, OnTimer and AllCompleted take the lock on this list
        /// object while walking it; its Count is also the target the finish handlers compare
        /// against.
        /// </summary>
        private List<Download> m_downloadList = new List<Download>();
        /// <summary>
        /// Ticks every 1000 ms while a batch runs to publish averaged progress. FireDownloadStarted
        /// starts it and the completed and stopped paths stop it. Cancel reads its Enabled flag to
        /// tell whether a batch is running.
        /// </summary>
        private Timer m_timer = new Timer(1000);
        /// <summary>
        /// Set only by UseResume and never cleared. It controls whether Add applies saved
        /// positions, whether the metadata timer runs, and whether metadata is saved on completion
        /// and finalization.
        /// </summary>
        private bool m_useResumeMode;
        /// <summary>
        /// Ticks every 60 * 1000 ms, so once a minute, and writes the resume metadata. It runs only
        /// in resume mode, from FireDownloadStarted until the completed or stopped event.
        /// </summary>
        private Timer m_updateMetadatatimer = new Timer(60 * 1000);
        /// <summary>
        /// After SetProxy these hold empty strings rather than null. The server and username go to
        /// every request and to every Download created by Add.
        /// </summary>
        private string m_proxyServer = "";
        private string m_proxyUsername = "";
        private IWebProxy m_authenProxy = null;
        /// <summary>
        /// Saved items whose file still existed and whose URL was set when UseResume read them. Add
        /// only reads this list, matching entries by URL.
        /// </summary>
        private readonly List<Item> m_resumeItems = new List<Item>();
        /// <summary>
        /// Path of the resume JSON file. While it is empty, SaveMetadata writes nothing.
        /// </summary>
        private string m_downloadMetadataFile = "";
        public event EventHandler DownloadStarted;
        public event EventHandler DownloadCompleted;
        public event EventHandler DownloadStopped;
        public event EventHandler<ProgressChangedEventArgs> DownloadProgress;
        private readonly EikonUpdaterLogger _logger;

        /// <summary>
        /// One resume record. The DataMember names are the JSON keys, so a property can be renamed
        /// freely, but changing a Name makes files already on disk unreadable for that field.
        /// </summary>
        [DataContract]
        public class Item
        {
            [DataMember(Name = "url")]
            public string Url { get; set; }

            [DataMember(Name = "path")]
            public string FilePath { get; set; }

            [DataMember(Name = "sp")]
            public long StartPosition { get; set; }

            [DataMember(Name = "ep")]
            public long EndPosition { get; set; }

            [DataMember(Name = "checksum")]
            public string Checksum { get; set; }

            /// <summary>
            /// Time already spent on the file. Add passes it back to the Download as its starting
            /// TimeUsage.
            /// </summary>
            [DataMember(Name = "timeUsage")]
            public TimeSpan TimeUsage { get; set; }
        }

        /// <summary>
        /// Root object of the resume file, written by SaveMetadata. UseResume reads back only
        /// Items; Command and Datetime are written but never read here.
        /// </summary>
        [DataContract]
        private class DownloadMetadata
        {
            [DataMember(Name = "command")]
            public string Command { get; set; }

            [DataMember(Name = "datetime")]
            public string Datetime { get; set; }

            [DataMember(Name = "items")]
            public List<Item> Items { get; set; }
        }

        /// <summary>
        /// Only wires the two timers to their handlers; neither starts until FireDownloadStarted.
        /// The logger wrapper prefixes every message with the class tag.
        /// </summary>
        public DownloadManager(IUpdaterLogger a_logger = null)
        {
            SilentMode = false;
            _logger = new EikonUpdaterLogger(a_logger, "[DownloadManager]");

            m_timer.Elapsed += new ElapsedEventHandler(OnTimer);

            m_updateMetadatatimer.Elapsed += new ElapsedEventHandler(OnUpdateMetadataTimer);
        }

        /// <summary>
        /// In resume mode, the positions are written once more when the garbage collector finalizes
        /// the instance.
        /// </summary>
        ~DownloadManager()
        {
            if (m_useResumeMode)
            {
                SaveMetadata();
            }
        }

        /// <summary>
        /// Replaces the stored password. Only the encrypted bytes are kept in the field.
        /// </summary>
        private void SetPassword(string password)
        {
            _encryptedProxyPasswordInBytes = RSACryptographer.Encrypt(password);
        }

        /// <summary>
        /// Decrypts on every call. Each request attempt and each Add call it afresh, so a password
        /// replaced by SetPassword applies from the next request on.
        /// </summary>
        private string GetPassword()
        {
            return RSACryptographer.Decrypt(_encryptedProxyPasswordInBytes);
        }
        /// <summary>
        /// Reads a type-level value on Download, not m_proxyUsername, so it can differ from what
        /// SetProxy or a proxy prompt stored in this instance.
        /// </summary>
        public string CurrentProxyUsername
        {
            get { return Download.CurrentProxyUsername; }
        }
        public string CurrentProxyPassword
        {
            get { return Download.CurrentProxyPassword; }
        }

        public bool SilentMode { get; set; }

        /// <summary>
        /// Null and empty arguments both become empty strings. Downloads already in the list keep
        /// the settings they got from Add; only later Add calls pass on the new ones. The log masks
        /// the password with one asterisk per character, so a six-character password logs as six
        /// asterisks.
        /// </summary>
        public void SetProxy(string server, string username, string password)
        {
            this.m_proxyServer = string.IsNullOrEmpty(server) ? string.Empty : server;
            this.m_proxyUsername = string.IsNullOrEmpty(username) ? string.Empty : username;
            var passwordTemp = string.IsNullOrEmpty(password) ? string.Empty : password;
            SetPassword(passwordTemp);
            _logger.Debug("[SetProxy] server={0} username={1} password={2}", this.m_proxyServer, this.m_proxyUsername, new string('*', passwordTemp.Length));
        }

        /// <summary>
        /// Turns on resume mode and loads saved positions. Call it before Add, which looks these
        /// items up, and before Start, which starts the metadata timer only if resume mode is
        /// already on. A missing or unreadable file adds no items, but resume mode stays on and
        /// later saves still go to metadataFile.
        /// </summary>
        public void UseResume(string metadataFile)
        {
            _logger.Debug("[UseResume]");

            m_useResumeMode = true;

            m_downloadMetadataFile = metadataFile;

            if (File.Exists(metadataFile))
            {
                _logger.Debug("[UseResume] metadata found {0}", metadataFile);

                try
                {
                    using (var fs = new FileStream(metadataFile, FileMode.Open))
                    {
                        var jsonSerializer = new DataContractJsonSerializer(typeof(DownloadMetadata));

                        var downloadMetadata = (DownloadMetadata)jsonSerializer.ReadObject(fs);

                        if (downloadMetadata != null && downloadMetadata.Items != null)
                        {
                            foreach (var item in downloadMetadata.Items)
                            {
                                // Items are skipped when their file is gone or their URL is empty.
                                // Because of the empty-URL rule, a null InternetUrl in Add can
                                // never match an item.
                                if (File.Exists(item.FilePath) && !string.IsNullOrEmpty(item.Url))
                                {
                                    m_resumeItems.Add(item);

                                    _logger.Debug("[UseResume] url={0} file={1} sp={2} ep={3} checksum={4}",
                                        item.Url, item.FilePath, item.StartPosition, item.EndPosition, item.Checksum);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.Debug("[UseResume] unable to read resume file. Error={0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Reports the plain mean of every download's Progress, truncated to int. For example,
        /// three downloads at 100, 50 and 1 give 151 / 3 = 50.33, reported as 50.
        /// </summary>
        private void OnTimer(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            double progress = 0;

            lock (m_downloadList)
            {
                foreach (Download download in m_downloadList)
                {
                    progress += download.Progress;
                }

                progress /= m_downloadList.Count;
            }

            // report
            FireDownloadProgress((int)progress, "downloading");
        }

        /// <summary>
        /// Convenience overload. All other FileDownloadInfo members keep their defaults: no
        /// checksum, no internet URL and SHA-256 off.
        /// </summary>
        public void Add(string fileName, string url, string pathToSave)
        {
            FileDownloadInfo info = new FileDownloadInfo()
            {
                FileName = fileName,
                Url = url,
                PathToSave = pathToSave
            };

            Add(info);
        }

        /// <summary>
        /// Same as the three-argument overload, but also sets PackageType.
        /// </summary>
        public void Add(string fileName, string url, string packageType, string pathToSave)
        {
            FileDownloadInfo info = new FileDownloadInfo()
            {
                FileName = fileName,
                Url = url,
                PackageType = packageType,
                PathToSave = pathToSave
            };

            Add(info);
        }

        /// <summary>
        /// Builds and initializes one Download without starting it; Start later launches the whole
        /// list. Each Download gets the current proxy settings, both finish handlers and, in resume
        /// mode, the saved segment and elapsed time of a matching item.
        /// </summary>
        public void Add(FileDownloadInfo info)
        {
            var download = new Download(_logger);
            download.SetProxy(m_proxyServer, m_proxyUsername, GetPassword());
            download.RequestCompleted += download_RequestCompleted;
            download.RequestError += download_RequestError;
            download.SetAdditionalInstallParameters(info.AdditionalInstallParameters);
            var segmentInfo = new Download.SegmentInfo
            {
                EnableResume = m_useResumeMode,
                StartPosition = 0,
                EndPosition = 0
            };

            var timeUsage = new TimeSpan();

            if (m_useResumeMode)
            {
                // The first item whose URL equals either Url or InternetUrl wins. With no match,
                // the segment stays 0 to 0 and the elapsed time zero, but EnableResume remains set
                // because resume mode is on.
                var item = m_resumeItems.FirstOrDefault(x => x.Url == info.Url || x.Url == info.InternetUrl);
                if (item != null)
                {
                    segmentInfo.StartPosition = item.StartPosition;
                    segmentInfo.EndPosition = item.EndPosition;

                    timeUsage = item.TimeUsage;
                }
            }

            var data = new Download.ItemInfo
            {
                FileName = info.FileName,
                Url = info.Url,
                InternetUrl = info.IsInternetUrlEnabled ? info.InternetUrl : string.Empty,
                DownloadInfoTimeout = info.DownloadInfoTimeout,
                PackageType = info.PackageType,
                PathToSave = info.PathToSave,
                IsSilentMode = SilentMode,
                UseSha256 = info.UseSha256,
                Checksum = info.Checksum,
                ChecksumSha256 = info.ChecksumSha256,
                DownloadThrottle = info.DownloadThrottle,
                TimeUsage = timeUsage,
                Segment = segmentInfo,
                StringId = info.StringId,
                IsDesktopProxyHeaderRequired = info.IsDesktopProxyHeaderRequired
            };

            download.Init(data);

            _logger.Debug("[Add] (File={0}, Url={1}, Internet Url={2})", data.FileName, data.Url, data.InternetUrl);

            m_downloadList.Add(download);
        }

        /// <summary>
        /// Starts a new batch. It forgets all downloads without cancelling them and zeroes the
        /// finished count. DownloadPackage and DownloadUpgradePackage call it; DownLoadAddon and
        /// Add do not, so those append to the current batch.
        /// </summary>
        private void Cleanup()
        {
            m_downloadList.Clear();
            this.m_finishedCount = 0;
        }

        /// <summary>
        /// Asks the portal for the latest packages for info and starts downloading them. It returns
        /// true once the package list has arrived and Start has run; the outcome of the downloads
        /// arrives later through the events.
        /// </summary>
        public bool DownloadPackage(DownloadInfo info, bool requestForDiff, string a_downloadToPath = "")
        {
            _logger.Debug("[DownloadPackage]");

            Cleanup();

            // a_downloadToPath must not be null, because Length is read on it. Only the empty
            // string selects the default folder under the local application data directory.
            if (a_downloadToPath.Length == 0)
            {
                a_downloadToPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\EikonUpdater";
            }

            ConfigReader reader = new ConfigReader();
            // A non-empty product id in the configuration is the only test for an existing
            // installation. In that case platform, version and add-on list come from the
            // configuration; the id itself is not sent.
            bool isUpgradeMode = !string.IsNullOrEmpty(reader.GetProperty(ConfigReader.PropertyType.EIKON_XML_PRODUCT_ID));
            GetLatestPackagesInfo installPackageInfo = new GetLatestPackagesInfo();
            if (isUpgradeMode)
            {
                // Patchable follows requestForDiff only for an installed product; the
                // fresh-install branch always sends false.
                installPackageInfo.Patchable = requestForDiff;
                installPackageInfo.InstalledPackageInfo = new InstalledPackagesInfo
                {
                    PackagePlatform = reader.GetProperty(ConfigReader.PropertyType.EIKON_XML_EXCELTARGET),
                    ProductType = info.Product,
                    Version = reader.GetProperty(ConfigReader.PropertyType.MSI_PRODUCT_VERSION),
                    AddonStringIdList = reader.GetAddonList()
                };
            }
            else
            {
                installPackageInfo.Patchable = false;
                installPackageInfo.InstalledPackageInfo = new InstalledPackagesInfo
                {
                    PackagePlatform = info.Product.Contains("32") ? "x86" : "x64",
                    ProductType = info.Product,
                    Version = "",
                    AddonStringIdList = new List<string>()
                };
            }

            bool isInternetUrl;

            // When all three probe attempts fail, the internet host is used.
            if (!GetNetworkType(info.Platform, out isInternetUrl))
            {
                isInternetUrl = true;
            }
            // Cleanup has already emptied the batch, so if the request fails the list stays empty
            // and the method returns false.
            return DownLoadLatestUpdate(isInternetUrl, info, a_downloadToPath, installPackageInfo);
        }

        /// <summary>
        /// Posts the architecture to the portal and returns the raw response text from the first OK
        /// answer. It returns an empty string when info is null or all three attempts fail. An
        /// empty Product is replaced by "EIKON32" on the caller's own object.
        /// </summary>
        public string GetEikonXmlUrl(DownloadInfo info)
        {
            string xmlString = string.Empty;

            if (info == null)
            {
                _logger.Debug("[GetEikonXmlUrl] info is null");
                return xmlString;
            }

            bool isInternetUrl;
            if (!GetNetworkType(info.Platform, out isInternetUrl))
            {
                isInternetUrl = true;
            }

            string url = GetAdminPortalUrl(info.Platform, info.Region, isInternetUrl);

            url += "/Apps/DesktopDeployment/api/public/Package/GetLatestEikonDM";

            if (string.IsNullOrEmpty(info.Product))
            {
                info.Product = "EIKON32";
            }

            string proxyAddress = string.Empty;

            // try 3 times
            for (int i = 1; i <= 3; ++i)
            {
                try
                {
                    _logger.Debug("[GetEikonXmlUrl] createWebRequest attempt={0}", i);

                    _logger.Debug("[GetEikonXmlUrl] installPackageInfo: Platform={0} Region={1} Product={2} isInternetUrl={3}", info.Platform, info.Region, info.Product, isInternetUrl);

                    string password = GetPassword();
                    HttpWebRequest request = HttpWebRequestUtil.CreateWebRequestPostWithoutCookies(url, m_proxyServer, m_proxyUsername, password);
                    // The proxy that applies to this URL is kept so the 407 handler below can hand
                    // it to the password prompt.
                    proxyAddress = request.Proxy.GetProxy(new Uri(url)).ToString();

                    var jsonSerializer = new DataContractJsonSerializer(typeof(string));

                    var memoryStream = new MemoryStream();

                    // A Product containing "64" sends "x64", anything else "x86".
                    // DataContractJsonSerializer writes it as a JSON string, so the body is the
                    // word with its quotes.
                    jsonSerializer.WriteObject(memoryStream, info.Product.Contains("64") ? "x64" : "x86");

                    var postData = memoryStream.ToArray();

                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(postData, 0, postData.Length);
                    }

                    var response = (HttpWebResponse)request.GetResponse();

                    try
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            using (var stream = response.GetResponseStream())
                            {
                                if (stream == null)
                                {
                                    _logger.Error("[GetEikonXmlUrl] stream is null");
                                    // continue leaves the using, try and finally blocks, so the
                                    // stream and the response are disposed before the next
                                    // attempt.
                                    continue;
                                }

                                var textReader = new StreamReader(stream);

                                xmlString = textReader.ReadToEnd();

                                return xmlString;
                            }
                        }
                        else
                        {
                            // GetResponse throws WebException for error statuses, so this branch
                            // sees only other non-OK codes; the loop then tries again.
                            _logger.Error("[GetEikonXmlUrl] Unable to get response");
                        }
                    }
                    finally
                    {
                        if (response != null)
                        {
                            response.Dispose();
                        }
                    }
                }
                catch (WebException webException)
                {
                    _logger.Error("[GetEikonXmlUrl] WebException:{0} message:{1}", webException.GetType().Name, webException.Message);
                    // Only HTTP 407 leads to the prompt. Accepted credentials replace the username
                    // and the stored password, and the next attempt picks them up through
                    // GetPassword. A cancelled prompt, or silent mode, retries with the old
                    // credentials. A 407 on the third attempt ends the loop with no further
                    // request.
                    if (webException.Response != null && ((HttpWebResponse)webException.Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        _logger.Debug("[GetEikonXmlUrl] Authentication Proxy found");
                        if (!SilentMode)
                        {
                            string username;
                            string passwordTemp;
                            if (ProxyAuthentication.PromptForPassword(proxyAddress, out username, out passwordTemp))
                            {
                                m_proxyUsername = username;
                                SetPassword(passwordTemp);
                                _logger.Debug("[GetEikonXmlUrl] Authentication proxy dialog: username={0} password={1}",
                                         m_proxyUsername, new string('*', passwordTemp.Length));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("[GetEikonXmlUrl] Exception: request failed, Exception:{0} message:{1}", ex.GetType().Name, ex.Message);
                }
            }

            return xmlString;
        }

        /// <summary>
        /// Starts a new batch for an upgrade. Without FlexeraEikonVersion, it asks
        /// GetLatestPackages for a full set with the given add-ons and no version. With it, it asks
        /// GetLatestUpgradeAddons for add-ons that fit that installed version. It returns false for
        /// null info and otherwise the result of the chosen request.
        /// </summary>
        public bool DownloadUpgradePackage(DownloadInfo info, List<string> addonList, string a_downloadToPath = "")
        {
            if (info == null)
            {
                _logger.Debug("[DownloadUpgradePackage] info is null");
                return false;
            }

            _logger.Debug("[DownloadUpgradePackage]");

            Cleanup();

            if (a_downloadToPath.Length == 0)
            {
                a_downloadToPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\EikonUpdater";
            }

            bool isInternetUrl;

            if (!GetNetworkType(info.Platform, out isInternetUrl))
            {
                isInternetUrl = true;
            }

            if (string.IsNullOrEmpty(info.FlexeraEikonVersion))
            {
                GetLatestPackagesInfo installPackageInfo = new GetLatestPackagesInfo
                {
                    Patchable = false,
                    InstalledPackageInfo = new InstalledPackagesInfo
                    {
                        PackagePlatform = info.Product.Contains("32") ? "x86" : "x64",
                        ProductType = info.Product,
                        Version = "",
                        AddonStringIdList = addonList
                    }
                };

                return DownLoadLatestUpdate(isInternetUrl, info, a_downloadToPath, installPackageInfo);
            }
            else
            {
                InstalledPackagesInfo installPackageInfo = new InstalledPackagesInfo
                {
                    PackagePlatform = info.Product.Contains("32") ? "x86" : "x64",
                    ProductType = info.Product,
                    Version = info.FlexeraEikonVersion,
                    AddonStringIdList = addonList
                };

                return DownLoadAddonWithoutCore(isInternetUrl, info, a_downloadToPath, installPackageInfo, m_authenProxy);
            }
        }

        //Filter network type by using IS module Service
        private bool GetNetworkType(string platform, out bool isInternet)
        {
            // Returns true only when the probe answered OK; isInternet is then true exactly when
            // the network attribute of the Heartbeat element is "1". After three failed attempts,
            // it returns false with isInternet set to true.
            string url;
            // The platform is compared case-insensitively and null counts as empty, so anything
            // other than ALPHA or BETA uses the production probe.
            switch ((platform ?? string.Empty).ToUpper())
            {
                case "ALPHA":
                    url = "https://heartbeat.qa.ciam.example/network.xml";
                    break;
                case "BETA":
                    url = "https://heartbeat.ppe.ciam.example/network.xml";
                    break;
                default:
                    url = "https://heartbeat.ciam.example/network.xml";
                    break;
            }

            string proxyAddress = string.Empty;

            // try 3 times
            for (int i = 1; i <= 3; ++i)
            {
                try
                {
                    _logger.Debug("[GetNetworkType] createWebRequest attempt={0}", i);

                    _logger.Debug("[GetNetworkType] URL={0}", url);

                    string password = GetPassword();
                    // The password is decrypted once per attempt and reused for every redirect hop
                    // within that attempt.
                    HttpWebRequest request = HttpWebRequestUtil.CreateWebRequestPostWithoutCookies(url, m_proxyServer, m_proxyUsername, password);
                    proxyAddress = request.Proxy.GetProxy(new Uri(url)).ToString();
                    // Redirects are turned off here and followed in the loop below. There, each
                    // hop is a new request built by HttpWebRequestUtil with the same proxy
                    // settings.
                    request.AllowAutoRedirect = false;
                    var response = (HttpWebResponse)request.GetResponse();

                    // Only 302 and 301 are followed, each to its Location header. Any other non-OK
                    // status skips the OK branch, and the loop starts the next attempt.
                    while (response.StatusCode == HttpStatusCode.Found ||
                               response.StatusCode == HttpStatusCode.MovedPermanently)
                    {
                        request = HttpWebRequestUtil.CreateWebRequestPostWithoutCookies(response.Headers["Location"],
                                                                            m_proxyServer, m_proxyUsername, password);
                        proxyAddress = request.Proxy.GetProxy(new Uri(url)).ToString();
                        response = (HttpWebResponse) request.GetResponse();
                    }

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            // The first Heartbeat element anywhere in the document is read, and
                            // its network attribute decides the result.
                            XDocument location = XDocument.Load(stream);
                            XElement el = location.XPathSelectElement("//Heartbeat");
                            
                            // Any other attribute value, for example "0", gives isInternet false
                            // and so the intranet portal host.
                            if(el.Attribute("network").Value == "1")
                            {
                                isInternet = true;
                            }
                            else
                            {
                                isInternet = false;
                            }
                            
                            return true;
                        }
                    }
                }
                catch (WebException webException)
                {
                    _logger.Error("[GetNetworkType] WebException:{0} message:{1}", webException.GetType().Name, webException.Message);
                    if (webException.Response != null && ((HttpWebResponse)webException.Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        _logger.Debug("[GetNetworkType] Authentication Proxy found");
                        if (!SilentMode)
                        {
                            string username;
                            string passwordTemp;
                            if (ProxyAuthentication.PromptForPassword(proxyAddress, out username, out passwordTemp))
                            {
                                m_proxyUsername = username;
                                SetPassword(passwordTemp);
                                _logger.Debug("[GetNetworkType] Authentication proxy dialog: username={0} password={1}",
                                         m_proxyUsername, new string('*', passwordTemp.Length));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("[GetNetworkType] Exception:{0} message:{1}", ex.GetType().Name, ex.Message);
                }
            }

            // Reached only after all three attempts fail; the callers fall back to the internet
            // host in that case as well.
            isInternet = true;
            return false;
        }

        /// <summary>
        /// Posts a_installPackageInfo as JSON to GetLatestPackages, adds one Download per returned
        /// PackageInfo and starts them. It returns true as soon as the batch starts, even for an
        /// empty package list, where Start raises DownloadStopped at once. A null response stream
        /// returns false with no further attempt; a non-OK status or an exception moves on to the
        /// next of three attempts.
        /// </summary>
        private bool DownLoadLatestUpdate(bool isInternetUrl, DownloadInfo info, string a_downloadToPath, GetLatestPackagesInfo a_installPackageInfo)
        {
            if (a_installPackageInfo == null || a_installPackageInfo.InstalledPackageInfo == null)
            {
                _logger.Error("[DownLoadLatestUpdate] GetLatestPackagesInfo parameter is null");
                return false;
            }
            string url = GetAdminPortalUrl(info.Platform, info.Region, isInternetUrl);

            // GetAdminPortalUrl returns a host with no trailing slash, so the API path joins it
            // with a single slash.
            url += "/Apps/DesktopDeployment/api/public/package/GetLatestPackages";

            string proxyAddress = string.Empty;

            // try 3 times
            for (int i = 1; i <= 3; ++i)
            {
                try
                {
                    _logger.Debug("[DownLoadLatestUpdate] installPackageInfo: Diff={0} Version={1} Platform={2} ProductType={3} AddonList={4}", a_installPackageInfo.Patchable, a_installPackageInfo.InstalledPackageInfo.Version,
                        a_installPackageInfo.InstalledPackageInfo.PackagePlatform, a_installPackageInfo.InstalledPackageInfo.ProductType, a_installPackageInfo.InstalledPackageInfo.AddonStringIdList != null ? string.Join(",", a_installPackageInfo.InstalledPackageInfo.AddonStringIdList.ToArray()) : "");

                    HttpWebRequest request = HttpWebRequestUtil.CreateWebRequestPostWithoutCookies(url, m_proxyServer, m_proxyUsername, GetPassword());
                    proxyAddress = request.Proxy.GetProxy(new Uri(url)).ToString();
                    var jsonSerializer = new DataContractJsonSerializer(typeof(GetLatestPackagesInfo));

                    var memoryStream = new MemoryStream();

                    jsonSerializer.WriteObject(memoryStream, a_installPackageInfo);

                    var postData = memoryStream.ToArray();

                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(postData, 0, postData.Length);
                    }
                    var response = (HttpWebResponse)request.GetResponse();
                    
                    try
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            using (var stream = response.GetResponseStream())
                            {
                                if (stream == null)
                                {
                                    _logger.Error("[DownLoadLatestUpdate] stream is null");
                                    return false;
                                }

                                // The serializer variable is reused for the reply, which is a JSON
                                // array of PackageInfo.
                                jsonSerializer = new DataContractJsonSerializer(typeof(List<PackageInfo>));

                                var result = (List<PackageInfo>)jsonSerializer.ReadObject(stream);

                                foreach (var packageInfo in result)
                                {
                                    // Only the plain Checksum is taken from each package, not its
                                    // SHA-256 value, so UseSha256 stays false for these files.
                                    var file = new FileDownloadInfo
                                    {
                                        Url = packageInfo.Url,
                                        FileName = packageInfo.Name,
                                        PackageType = packageInfo.PackageType,
                                        PathToSave = a_downloadToPath,
                                        Checksum = packageInfo.Checksum,
                                        IsDesktopProxyHeaderRequired = false
                                    };
                                    Add(file);
                                }

                                Start();
                                return true;
                            }
                        }
                    }
                    finally
                    {
                        if (response != null)
                        {
                            response.Dispose();
                        }
                    }
                }
                catch (WebException webException)
                {
                    _logger.Error("[DownLoadLatestUpdate] WebException:{0} message:{1}", webException.GetType().Name, webException.Message);
                    if (webException.Response != null && ((HttpWebResponse)webException.Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        _logger.Debug("[DownLoadLatestUpdate] Authentication Proxy found");
                        if (!SilentMode)
                        {
                            string username;
                            string passwordTemp;
                            if (ProxyAuthentication.PromptForPassword(proxyAddress, out username, out passwordTemp))
                            {
                                m_proxyUsername = username;
                                SetPassword(passwordTemp);
                                _logger.Debug("[DownLoadLatestUpdate] Authentication proxy dialog: username={0} password={1}",
                                         m_proxyUsername, new string('*', passwordTemp.Length));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("[DownLoadLatestUpdate] Exception:{0} message:{1}", ex.GetType().Name, ex.Message);
                }
            }

            return false;
        }

        /// <summary>
        /// Posts only the installed package description to GetLatestUpgradeAddons, asking for
        /// add-ons that fit an existing core version, then adds and starts them. A null response
        /// stream or a non-OK status moves on to the next of three attempts instead of returning.
        /// </summary>
        private bool DownLoadAddonWithoutCore(bool isInternetUrl, DownloadInfo info, string a_downloadToPath, InstalledPackagesInfo a_installPackageInfo, System.Net.IWebProxy proxy)
        {
            if (a_installPackageInfo == null)
            {
                _logger.Error("[DownLoadAddonWithoutCore] InstalledPackagesInfo parameter is null");
                return false;
            }
            string url = GetAdminPortalUrl(info.Platform, info.Region, isInternetUrl);
            url += "/Apps/DesktopDeployment/api/public/package/GetLatestUpgradeAddons";
            string proxyAddress = string.Empty;
            
            // try 3 times
            for (int i = 1; i <= 3; ++i)
            {
                try
                {
                    _logger.Debug("[DownLoadAddonWithoutCore] createWebRequest attempt={0}", i);

                    _logger.Debug("[DownLoadAddonWithoutCore] installPackageInfo: Version={0} Platform={1} ProductType={2} AddonList={3}", a_installPackageInfo.Version,
                        a_installPackageInfo.PackagePlatform, a_installPackageInfo.ProductType, a_installPackageInfo.AddonStringIdList != null ? string.Join(",", a_installPackageInfo.AddonStringIdList.ToArray()) : "");

                    HttpWebRequest request = HttpWebRequestUtil.CreateWebRequestPostWithoutCookies(url, m_proxyServer, m_proxyUsername, GetPassword());
                    proxyAddress = request.Proxy.GetProxy(new Uri(url)).ToString();
                    var jsonSerializer = new DataContractJsonSerializer(typeof(InstalledPackagesInfo));

                    var memoryStream = new MemoryStream();

                    jsonSerializer.WriteObject(memoryStream, a_installPackageInfo);

                    var postData = memoryStream.ToArray();

                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(postData, 0, postData.Length);
                    }
                    var response = (HttpWebResponse)request.GetResponse();
                    try
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            using (var stream = response.GetResponseStream())
                            {
                                if (stream == null)
                                {
                                    _logger.Error("[DownLoadAddonWithoutCore] stream is null");
                                    continue;
                                }
                                jsonSerializer = new DataContractJsonSerializer(typeof(List<PackageInfo>));
                                var result = (List<PackageInfo>)jsonSerializer.ReadObject(stream);
                                foreach (var packageInfo in result)
                                {
                                    var file = new FileDownloadInfo
                                    {
                                        Url = packageInfo.Url,
                                        FileName = packageInfo.Name,
                                        PackageType = packageInfo.PackageType,
                                        PathToSave = a_downloadToPath,
                                        Checksum = packageInfo.Checksum,
                                        IsDesktopProxyHeaderRequired = false
                                    };
                                    Add(file);
                                }
                                Start();
                                return true;
                            }
                        }
                        else
                        {
                            _logger.Error("[DownLoadAddonWithoutCore] Unable to get response");
                        }
                    }
                    finally
                    {
                        if (response != null)
                        {
                            response.Dispose();
                        }
                    }
                }
                catch (WebException webException)
                {
                    _logger.Error("[DownLoadAddonWithoutCore] WebException:{0} message:{1}", webException.GetType().Name, webException.Message);
                    if (webException.Response != null && ((HttpWebResponse)webException.Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        _logger.Debug("[DownLoadAddonWithoutCore] Authentication Proxy found");
                        if (!SilentMode)
                        {
                            string username;
                            string passwordTemp;
                            if (ProxyAuthentication.PromptForPassword(proxyAddress, out username, out passwordTemp))
                            {
                                m_proxyUsername = username;
                                SetPassword(passwordTemp);
                                _logger.Debug("[DownLoadAddonWithoutCore] Authentication proxy dialog: username={0} password={1}",
                                         m_proxyUsername, new string('*', passwordTemp.Length));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("[DownLoadAddonWithoutCore] Exception: request failed, Exception:{0} message:{1}", ex.GetType().Name, ex.Message);
                }
            }

            return false;
        }
        /// <summary>
        /// Maps platform, region and network type to a portal base URL; callers append the API
        /// path. Platform and region are matched case-insensitively. A null or empty platform skips
        /// the switch and returns the initial internet host, even when a_isInternetUrl is false.
        /// </summary>
        private string GetAdminPortalUrl(string a_platform, string a_region, bool a_isInternetUrl)
        {
            string url = "https://amers1-views.platform.internet.example";

            if (!string.IsNullOrEmpty(a_platform))
            {
                switch (a_platform.ToUpper())
                {
                    case "PROD":
                        // For PROD, a_region must not be null, since ToUpper is called on it.
                        // AMERS2 and any unknown region use the AMERS1 hosts; for example, PROD
                        // with "apac1" on the internal network gives the APAC1 intranet host.
                        switch (a_region.ToUpper())
                        {
                            case "AMERS1":
                            case "AMERS2":
                                url = a_isInternetUrl == true ? "https://amers1-views.platform.internet.example" : "https://amers1-views.platform.intranet.example";
                                break;
                            case "EMEA1":
                                url = a_isInternetUrl == true ? "https://emea1-views.platform.internet.example" : "https://emea1-views.platform.intranet.example";
                                break;
                            case "APAC1":
                                url = a_isInternetUrl == true ? "https://apac1-views.platform.internet.example" : "https://apac1-views.platform.intranet.example";
                                break;
                            default: url = a_isInternetUrl == true ? "https://amers1-views.platform.internet.example" : "https://amers1-views.platform.intranet.example"; break;
                        }
                        break;
                    // BETA and ALPHA ignore the region entirely.
                    case "BETA":
                        url = a_isInternetUrl == true ? "https://amers1-views.ppe.platform.internet.example" : "https://amers1-views.ppe.platform.intranet.example";
                        break;
                    case "ALPHA":
                        url = a_isInternetUrl == true ? "https://amers1-views.qa.platform.internet.example" : "https://amers1-views.qa.platform.intranet.example";
                        break;
                    default: url = a_isInternetUrl == true ? "https://amers1-views.platform.internet.example" : "https://amers1-views.platform.intranet.example"; break;
                }
            }

            return url;
        }

        /// <summary>
        /// Asks the update server for the newest build of one add-on that fits the installed core
        /// and starts downloading it. It does not call Cleanup, so the add-on joins the current
        /// list. It returns false when UpdateServerURL is empty or all three attempts fail, and
        /// true once an OK answer with a package object arrives.
        /// </summary>
        public bool DownLoadAddon(EikonInfo a_info, string a_addonStringID, string a_downloadToPath)
        {
            if (string.IsNullOrEmpty(a_info.UpdateServerURL))
            {
                return false;
            }

            string proxyAddress = string.Empty;

            string url = a_info.UpdateServerURL + "/api/package/GetLatestAddOn";

            // try 3 times
            for (int i = 1; i <= 3; ++i)
            {
                try
                {
                    _logger.Debug("[DownLoadAddon] createWebRequest attempt={0}", i);

                    // This request also receives the cookie name and value from a_info, which the
                    // portal requests above do not send.
                    HttpWebRequest request = HttpWebRequestUtil.CreateWebRequest(url, a_info.CookieName, a_info.CookieValue, m_proxyServer, m_proxyUsername, GetPassword());

                    proxyAddress = request.Proxy.GetProxy(new Uri(url)).ToString();

                    // generate post data

                    ConfigReader configReader = new ConfigReader();

                    // The core platform and version come from the configuration on each attempt,
                    // not from a_info.
                    GetLatestAddOnInfo info = new GetLatestAddOnInfo
                    {
                        AddOnStringId = a_addonStringID,
                        CorePackagePlatform = configReader.GetProperty(ConfigReader.PropertyType.EIKON_XML_EXCELTARGET),
                        CorePackageVersion = configReader.GetProperty(ConfigReader.PropertyType.MSI_PRODUCT_VERSION)
                    };

                    _logger.Debug("[DownLoadAddon] GetLatestAddOnInfo: CorePackageVersion={0} CorePackagePlatform={1} AddOnStringId={2}",
                        info.CorePackageVersion, info.CorePackagePlatform, info.AddOnStringId);

                    var jsonSerializer = new DataContractJsonSerializer(typeof(GetLatestAddOnInfo));

                    var memoryStream = new MemoryStream();

                    jsonSerializer.WriteObject(memoryStream, info);

                    var postData = memoryStream.ToArray();

                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(postData, 0, postData.Length);
                    }

                    var response = (HttpWebResponse)request.GetResponse();

                    try
                    {
                        _logger.Debug("[DownLoadAddon] response={0}", response.StatusCode);

                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            using (var stream = response.GetResponseStream())
                            {
                                if (stream == null)
                                {
                                    _logger.Error("[DownLoadAddon] stream is null");
                                    continue;
                                }

                                var jsonSerializer2 = new DataContractJsonSerializer(typeof(PackageInfo));

                                var result = (PackageInfo)jsonSerializer2.ReadObject(stream);

                                // A non-null package returns true even when its name is empty, or
                                // both its URLs are empty. In that case nothing is added, and if
                                // the list is empty Start raises DownloadStopped.
                                if (result != null)
                                {
                                    if (result.Name.Length > 0)
                                    {
                                        if (result.Url.Length > 0 || result.SecureUrl.Length > 0)
                                        {
                                            if (string.IsNullOrWhiteSpace(a_downloadToPath))
                                            {
                                                // An empty or whitespace path falls back to the
                                                // configured setup cache folder plus \ToInstall.
                                                a_downloadToPath = configReader.GetProperty(ConfigReader.PropertyType.SETUP_CACHE_FOLDER) + "\\ToInstall";
                                            }

                                            _logger.Debug("[DownLoadAddon] PackageInfo: Name={0} Url={1} DownloadTo={2}", result.Name, result.Url, a_downloadToPath);

                                            var file = new FileDownloadInfo
                                            {
                                                Url = string.Equals(a_info.EnabledHTTPS, "true", StringComparison.OrdinalIgnoreCase) ? result.SecureUrl : result.Url,
                                                FileName = result.Name,
                                                PackageType = result.PackageType,
                                                PathToSave = a_downloadToPath,
                                                UseSha256 = string.Equals(a_info.EnabledSha256, "true", StringComparison.OrdinalIgnoreCase),
                                                Checksum = result.Checksum,
                                                ChecksumSha256 = result.Sha256,
                                                IsDesktopProxyHeaderRequired = false
                                            };
                                            Add(file);
                                        }
                                    }

                                    Start();

                                    return true;
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (response != null)
                        {
                            response.Dispose();
                        }
                    }
                }
                catch (WebException webException)
                {
                    _logger.Error("[DownLoadAddon] WebException:{0} message:{1}", webException.GetType().Name, webException.Message);
                    if (webException.Response != null && ((HttpWebResponse)webException.Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        _logger.Debug("[DownLoadAddon] Authentication Proxy found");
                        if (!SilentMode)
                        {
                            string username;
                            string passwordTemp;
                            if (ProxyAuthentication.PromptForPassword(proxyAddress, out username, out passwordTemp))
                            {
                                m_proxyUsername = username;
                                SetPassword(passwordTemp);
                                _logger.Debug("[DownLoadAddon] Authentication proxy dialog: username={0} password={1}",
                                         m_proxyUsername, new string('*', passwordTemp.Length));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("[DownLoadAddon] Exception:{0} message:{1}", ex.GetType().Name, ex.Message);
                }
            }

            return false;
        }

        /// <summary>
        /// Starts every download in the list while holding its lock. An empty list raises
        /// DownloadStopped at once and starts no timer. Otherwise DownloadStarted handlers run and
        /// the timers start before the first download is started.
        /// </summary>
        public void Start()
        {
            _logger.Debug("[Start]");

            lock (m_downloadList)
            {
                if (m_downloadList.Count == 0)
                {
                    FireDownloadStopped();
                    return;
                }

                FireDownloadStarted();

                foreach (Download download in m_downloadList)
                {
                    download.Start();
                }
            }
        }

        /// <summary>
        /// Cancels every download, then drops them and zeroes the count. After the clear, a late
        /// finish event from a cancelled download raises the count to 1 against a list size of 0,
        /// so it cannot raise another end event.
        /// </summary>
        public void Cancel()
        {
            _logger.Debug("[Cancel]");

            lock (m_downloadList)
            {
                foreach (Download download in m_downloadList)
                {
                    download.Cancel();
                }
            }

            // A running batch ends as Stopped, which also stops its timers.
            if (m_timer.Enabled)
            {
                FireDownloadStopped();
            }

            m_downloadList.Clear();
            m_finishedCount = 0;
        }

        /// <summary>
        /// Only downloads in the Completed state count. Read this before Cleanup or Cancel, which
        /// empty the list.
        /// </summary>
        public List<string> GetDownloadedStringIDs()
        {
            List<string> result = new List<string>();
            foreach (Download each in m_downloadList)
            {
                if (each.State == DownloadState.Completed)
                {
                    result.Add(each.StringId);
                }
            }

            return result;
        }

        /// <summary>
        /// Destination paths of the completed downloads, in the order they were added.
        /// </summary>
        public List<string> GetDownloadedFiles()
        {
            List<string> result = new List<string>();
            foreach (Download each in m_downloadList)
            {
                if (each.State == DownloadState.Completed)
                {
                    result.Add(each.DestinationFile);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the ErrorCode of the first download, in the order added, that did not complete.
        /// It returns 0 when all downloads completed or the list is empty.
        /// </summary>
        public int GetDownloadErrorCode()
        {
            foreach (Download each in m_downloadList)
            {
                if (each.State != DownloadState.Completed)
                {
                    return each.ErrorCode;
                }
            }

            return 0;
        }

        /// <summary>
        /// Lists every download, completed or not, together with its state. TimeUsage is formatted
        /// by XmlConvert as an XML duration, so 90 seconds becomes "PT1M30S".
        /// </summary>
        public List<DownloadedPackageInfo> GetDownloadedFilesWithResult()
        {
            return m_downloadList.Select(x => new DownloadedPackageInfo
            {
                FileName = x.FileName,
                DestinationFile = x.DestinationFile,
                PackageType = x.PackageType,
                Result = x.State,
                TimeUsage = XmlConvert.ToString(x.TimeUsage),
                AdditionalInstallParameters = x.AdditionalInstallParameters
            }).ToList();
        }

        /// <summary>
        /// Returns true for an empty list. It is called only from the completion handler, once the
        /// finished count has reached the list size.
        /// </summary>
        private bool AllCompleted()
        {
            lock (m_downloadList)
            {
                foreach (Download download in m_downloadList)
                {
                    if (download.State != DownloadState.Completed)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Handlers run before the progress timer starts, so the first progress report comes about
        /// one second later. The metadata timer starts only in resume mode.
        /// </summary>
        private void FireDownloadStarted()
        {
            _logger.Debug("[FireDownloadStarted]");

            if (DownloadStarted != null)
            {
                DownloadStarted(this, EventArgs.Empty);
            }

            m_timer.Start();

            if (m_useResumeMode)
            {
                m_updateMetadatatimer.Start();
            }
        }

        /// <summary>
        /// The metadata timer stops before the handlers run, but the progress timer stops only
        /// after they return, so a progress report can still arrive while DownloadCompleted is
        /// being handled.
        /// </summary>
        private void FireDownloadCompleted()
        {
            _logger.Debug("[FireDownloadCompleted]");

            StopUpdateMetadataTimer();

            if (DownloadCompleted != null)
            {
                DownloadCompleted(this, EventArgs.Empty);
            }

            m_timer.Stop();
        }

        /// <summary>
        /// Shared end path for an empty Start, a cancel while the progress timer runs, and a batch
        /// that finished with any download not completed. It stops the timers in the same order as
        /// the completed path.
        /// </summary>
        private void FireDownloadStopped()
        {
            _logger.Debug("[FireDownloadStopped]");

            StopUpdateMetadataTimer();

            if (DownloadStopped != null)
            {
                DownloadStopped(this, EventArgs.Empty);
            }

            m_timer.Stop();
        }

        /// <summary>
        /// The state text becomes the UserState of ProgressChangedEventArgs; OnTimer always passes
        /// "downloading".
        /// </summary>
        private void FireDownloadProgress(int progress, string state)
        {
            if (DownloadProgress != null)
            {
                DownloadProgress(this, new ProgressChangedEventArgs(progress, state));
            }
        }

        /// <summary>
        /// In resume mode, metadata is saved before the end check, so the file already holds this
        /// download's final positions when handlers of the end event run.
        /// </summary>
        private void download_RequestCompleted(object sender, EventArgs e)
        {
            // m_finishedCount counts finished downloads, both completed and failed, since the last Cleanup or Cancel.
            // The batch ends when it reaches the list size, so every Download must raise exactly
            // one of RequestCompleted or RequestError.
            // Each download raises it on its own thread, so the count is advanced atomically.
            int finishedCount = System.Threading.Interlocked.Increment(ref m_finishedCount);

            if (m_useResumeMode)
            {
                SaveMetadata();
            }

            // Reaching the count does not mean success. Errors also advance m_finishedCount, so
            // AllCompleted decides between the Completed and Stopped events.
            if (finishedCount == m_downloadList.Count)
            {
                if (AllCompleted())
                {
                    FireDownloadCompleted();
                }
                else
                {
                    FireDownloadStopped();
                }
            }
        }

        /// <summary>
        /// The end event from here is always DownloadStopped, because the download that raised it
        /// ended through the error path. This handler writes no metadata.
        /// </summary>
        private void download_RequestError(object sender, EventArgs e)
        {
            int finishedCount = System.Threading.Interlocked.Increment(ref m_finishedCount);

            if (finishedCount == m_downloadList.Count)
            {
                FireDownloadStopped();
            }
        }

        /// <summary>
        /// Rewrites the metadata file with one item per download in the current list, so the file
        /// describes only this batch. lock(this) keeps the minute timer, a finishing download and
        /// the finalizer from writing the file at the same time. Write errors are logged and
        /// otherwise ignored.
        /// </summary>
        public void SaveMetadata()
        {
            lock (this)
            {
                if (string.IsNullOrEmpty(m_downloadMetadataFile))
                {
                    _logger.Debug("[SaveMetadata] metadata file not found {0}", m_downloadMetadataFile);
                    return;
                }

                var list = new List<Item>();
                foreach (var download in m_downloadList)
                {
                    list.Add(new Item
                    {
                        Checksum = download.Checksum,
                        StartPosition = download.StartPosition,
                        EndPosition = download.EndPosition,
                        Url = download.URL,
                        FilePath = download.StartPosition == download.EndPosition ? download.DestinationFile : download.TempDestinationFile,
                        TimeUsage = download.TimeUsage
                    });
                }
                
                try
                {
                    // FileMode.Create truncates an existing file, so each save replaces the
                    // previous contents completely.
                    using (FileStream fs = new FileStream(m_downloadMetadataFile, FileMode.Create))
                    {
                        var metadata = new DownloadMetadata
                        {
                            Command = "checkupdate",
                            Datetime = DateTime.Now.ToString("s"),
                            Items = list
                        };

                        var jsonSerializer = new DataContractJsonSerializer(typeof(DownloadMetadata));

                        jsonSerializer.WriteObject(fs, metadata);
                    }
                }
                catch (Exception e)
                {
                    _logger.Debug("[SaveMetadata] unable to update metadata. Error={0}", e.Message);
                }
            }
        }

        private void OnUpdateMetadataTimer(object sender, ElapsedEventArgs e)
        {
            SaveMetadata();
        }

        /// <summary>
        /// The guard matches FireDownloadStarted, which starts this timer only in resume mode.
        /// </summary>
        private void StopUpdateMetadataTimer()
        {
            if (m_useResumeMode)
            {
                m_updateMetadatatimer.Stop();
            }
        }
    }
}
