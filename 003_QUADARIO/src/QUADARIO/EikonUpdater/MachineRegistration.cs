/*
 * Registers this machine with an update server, asks it which packages to install, and hands the
 * offered packages to a DownloadManager. RegisterFreshInstall, CheckForUpdate and
 * GetCoreUpdateVersion each build a request from the caller's EikonInfo and from values read
 * through ConfigReader and MachineUtil. Each posts that request to a path appended to
 * UpdateServerURL and tries up to three times; when the server answers 407 and the user enters new
 * credentials in a prompt, later attempts use those credentials. CheckForUpdate compares the
 * offered package ids with the pending, current and backup id sets in EikonInfo. It then either
 * reports its outcome at once through CheckUpdateCompleted, or queues the packages and starts the
 * download manager, whose completion, stop and progress events are raised again as this class's
 * own events. Callers read the last error code and the download results afterwards through the
 * getter methods at the end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Net;
using AdminPortal.ModelsClient;
using QUADARIO.EikonUpdater.Interface;
using QUADARIO.EikonUpdater.Security;
using QUADARIO.EikonUpdater.Services;
using QUADARIO.EikonUpdater.Utilities;

namespace QUADARIO.EikonUpdater
{
    /// <summary>
    /// One instance owns one DownloadManager for its whole life, so a later CheckForUpdate cancels
    /// and reuses the same queue instead of creating a new one.
    /// </summary>
    public class MachineRegistration
    {
        /// <summary>
        /// Created and subscribed in the constructor. Every download query and the download error
        /// code are passed on to it.
        /// </summary>
        private DownloadManager _downloadMgr = null;
        private readonly EikonUpdaterLogger _logger;
        /// <summary>
        /// Starts at 0 and is only overwritten by CheckForUpdate, so it keeps the value from the
        /// last branch that set it. That value is either a CheckUpdateErrorCode constant or, after
        /// a WebException with a response, the raw HTTP status number (for example 407 or 500).
        /// </summary>
        private int _checkUpdateErrorCode = 0;

        /// <summary>
        /// Carries the outcome of a check. The combinations this class raises are: no update
        /// (isNoUpdate only); a matching backup while the rollback flag is set (isNoUpdate and
        /// IsBackup); a backup to roll back to (canRollback only); and a finished download (all
        /// false).
        /// </summary>
        public class CheckUpdateEventArgs : EventArgs
        {
            public bool canRollback { get; set; }
            public bool isNoUpdate { get; set; }
            public bool IsBackup { get; set; }
        }

        /// <summary>
        /// Describes a version as the set of package string ids it contains. The constructor makes
        /// sure the set is never null, so callers can compare with SetEquals without checking for
        /// null first.
        /// </summary>
        public class InstalledVersionInfo
        {
            public InstalledVersionInfo()
            {
                StringIdSet = new HashSet<string>();
            }
            public HashSet<string> StringIdSet { get; set; }
        }

        public class EikonInfo
        {
            public enum InstallationModeEnum
            {
                NON_CITRIX = 0,
                CITRIX_XENAPP = 1,
                CITRIX_XENDESKTOP = 2
            }

            public string CookieName { get; set; }
            public string CookieValue { get; set; }
            public string UUID { get; set; }
            public string ProxyServer { get; set; }
            public string ProxyUsername { get; set; }
            /// <summary>
            /// No plain-text field backs this property. The setter stores only the bytes returned
            /// by RSACryptographer.Encrypt, and every read decrypts them again.
            /// </summary>
            public string ProxyPassword
            {
                get
                {
                    return RSACryptographer.Decrypt(_encryptedPassword);
                }
                set
                {
                    _encryptedPassword = RSACryptographer.Encrypt(value);
                }
            }
            public string UpdateServerURL { get; set; }
            public string DeploymentMode { get; set; }
            public string DownloadThrottle { get; set; }
            public List<InstalledVersionInfo> BackupInstalledVersionList { get; set; }
            public InstalledVersionInfo PendingInstallVersion { get; set; }
            public InstalledVersionInfo CurrentInstalledVersion { get; set; }
            public bool IsSilentMode { get; set; }
            public bool RollbackFlag { get; set; }
            public InstallationModeEnum InstallationMode { get; set; }
            public bool IsUpdateServiceEnable { get; set; }
            public string EikondmVersion { get; set; }
            public bool IsDownloadResumeEnabled { get; set; }
            public short InstallationMethod { get; set; }
            public bool IsInternetUrlEnabled { get; set; }
            public bool UseSha256 { get; set; }
            public bool UseHttps { get; set; }
            public int? DownloadInfoTimeout { get; set; }
            public bool? UseMSI { get; set; }
            /// <summary>
            /// Written only by the ProxyPassword setter.
            /// </summary>
            private byte[] _encryptedPassword;
            
        }
        /// <summary>
        /// Raised either inside CheckForUpdate, when no download is needed, or later from the
        /// download manager's completion handler, so subscribers must handle both timings.
        /// </summary>
        public event EventHandler<CheckUpdateEventArgs> CheckUpdateCompleted;
        public event EventHandler<ProgressChangedEventArgs> CheckUpdateProgress;
        public event EventHandler CheckUpdateStopped;
        /// <summary>
        /// These paths are concatenated straight onto UpdateServerURL, so a base URL that ends in a
        /// slash produces a double slash.
        /// </summary>
        string REGISTER_FRESH_SERVER_ENCRYPTED = "/api/write/installation/register";
        string CHECK_UPDATE_SERVER_EX = "/api/installation/checkupdateex";

        /// <summary>
        /// Used only by RegisterFreshInstall, to turn the registration object into bytes before it
        /// is serialized.
        /// </summary>
        private SymmetricEncryption _encryption = new SymmetricEncryption();

        /// <summary>
        /// The logger argument may be null; it is handed to both EikonUpdaterLogger and
        /// DownloadManager unchanged. The event hookups here are what let download progress, stop
        /// and completion reach this class's subscribers.
        /// </summary>
        public MachineRegistration(IUpdaterLogger a_logger = null)
        {
            _logger = new EikonUpdaterLogger(a_logger, "[MachineRegistration]");
            _downloadMgr = new DownloadManager(a_logger);
            _downloadMgr.DownloadCompleted += _downloadMgr_DownloadCompleted;
            _downloadMgr.DownloadStopped += _downloadMgr_DownloadStopped;
            _downloadMgr.DownloadProgress += _downloadMgr_DownloadProgress;
        }

        /// <summary>
        /// Raises CheckUpdateStopped again with this object as sender, so subscribers never see the
        /// DownloadManager.
        /// </summary>
        private void _downloadMgr_DownloadStopped(object sender, EventArgs e)
        {
            if (CheckUpdateStopped != null)
            {
                CheckUpdateStopped(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A finished download is reported as a completed check with all three flags false, meaning
        /// there was an update, it is not a backup, and no rollback is offered.
        /// </summary>
        private void _downloadMgr_DownloadCompleted(object sender, EventArgs e)
        {
            if (CheckUpdateCompleted != null)
            {
                var args = new CheckUpdateEventArgs();
                args.canRollback = false;
                args.isNoUpdate = false;
                args.IsBackup = false;
                CheckUpdateCompleted(this, args);
            }
        }

        /// <summary>
        /// Passes the download manager's progress arguments through unchanged; only the sender is
        /// replaced.
        /// </summary>
        private void _downloadMgr_DownloadProgress(object sender, ProgressChangedEventArgs e)
        {
            if (CheckUpdateProgress != null)
            {
                CheckUpdateProgress(this, e);
            }
        }

        /// <summary>
        /// Returns true only when the server answers 200 and the body deserializes as a JSON Guid;
        /// the Guid itself is not used. A missing URL returns false without any request. Any other
        /// result, including a failure to read INSTALL_ID or the machine UUID as a Guid, is logged
        /// and retried, up to three attempts in all.
        /// </summary>
        public bool RegisterFreshInstall(EikonInfo eikonInfo)
        {
            if (string.IsNullOrEmpty(eikonInfo.UpdateServerURL))
            {
                return false;
            }

            // The proxy settings are copied into locals because the 407 handler below may replace
            // the username and password for the remaining attempts without changing eikonInfo.
            var url = eikonInfo.UpdateServerURL + REGISTER_FRESH_SERVER_ENCRYPTED;
            var proxyServer = eikonInfo.ProxyServer;
            var proxyUsername = eikonInfo.ProxyUsername;
            var proxyPassword = eikonInfo.ProxyPassword;
        var proxyUri = string.Empty;

            // A new request and a fresh registration object are built on every attempt, so
            // credentials entered after a 407 take effect on the next attempt.
            for (int i = 1; i <= 3; i++)
            {
                try
                {
                    _logger.Debug("[Register] createWebRequest attempt={0}", i);
                    HttpWebRequest request = HttpWebRequestUtil.CreateWebRequest(url, eikonInfo.CookieName, eikonInfo.CookieValue, proxyServer, proxyUsername, proxyPassword);  
                    // Resolves which proxy the request would use for this URL. The result is kept
                    // only as the address shown in the credential prompt if a 407 follows.
                    proxyUri = request.Proxy.GetProxy(new Uri(url)).ToString();

                    ConfigReader config = new ConfigReader();

                    var reg = new SerializableRegistrationInfo(); 

                    reg.InstallationGuid = new Guid(config.GetProperty(ConfigReader.PropertyType.INSTALL_ID));
                    reg.MachineName = config.GetProperty(ConfigReader.PropertyType.MACHINE_HOSTNAME);
                    reg.MachineUUID = new Guid(MachineUtil.GetMachineUUID());
                    reg.Version = config.GetProperty(ConfigReader.PropertyType.MSI_PRODUCT_VERSION);
                    reg.WindowsLogin = MachineUtil.GetMachineUserName();
                    reg.MacAddress = MachineUtil.GetMacAddress();
                    reg.Type = RegistrationInfo.ProductType.Eikon;
                    reg.Architecture = config.GetProperty(ConfigReader.PropertyType.EIKON_XML_EXCELTARGET);
                    reg.AddonList = config.GetAddonList();
                    reg.UUID = eikonInfo.UUID;
                    reg.InstallType = config.GetProperty(ConfigReader.PropertyType.INSTALL_TYPE);
                    reg.UpdateServiceEnable = eikonInfo.IsUpdateServiceEnable;
                    reg.EikondmVersion = eikonInfo.EikondmVersion;
                    reg.UpdaterVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    reg.TRCertificateExists = MachineUtil.HasTRCertificate();
                    reg.ProxyName = PacProxyUtils.GetIEAutoConfigURL();
                    reg.DnsSuffix = MachineUtil.GetDnsSuffix();
                    reg.DomainName = MachineUtil.GetDomainName();
                    reg.InstallationMethod = eikonInfo.InstallationMethod;
                    reg.UseMSI = eikonInfo.UseMSI;
                    // Both Citrix modes are sent under their enum names. Every other mode,
                    // including NON_CITRIX, sends the caller's DeploymentMode string as it stands.
                    switch (eikonInfo.InstallationMode)
                    {
                        case EikonInfo.InstallationModeEnum.CITRIX_XENAPP:
                            reg.DeploymentMode = "CITRIX_XENAPP";
                            break;
                        case EikonInfo.InstallationModeEnum.CITRIX_XENDESKTOP:
                            reg.DeploymentMode = "CITRIX_XENDESKTOP";
                            break;
                        default:
                            reg.DeploymentMode = eikonInfo.DeploymentMode;
                            break;
                    }

                    // The registration is encrypted first. The resulting bytes are then written as
                    // a JSON array of byte values, because DataContractJsonSerializer serializes a
                    // byte[] as an array of numbers.
                    byte[] bytes = _encryption.Encrypt(reg);

                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(byte[])); 

                    MemoryStream mStream = new MemoryStream();
                    serializer.WriteObject(mStream, bytes);
                    
                    byte[] serializedReg = mStream.ToArray();

                    using (var outputStream = request.GetRequestStream())
                    {
                        outputStream.Write(serializedReg, 0, serializedReg.Length);
                    }

                    using (var webResponse = (HttpWebResponse)request.GetResponse())
                    {
                        // HttpWebRequest normally throws WebException for error statuses, so this
                        // else branch only sees other non-error codes. In that case it logs and
                        // falls through to the next attempt.
                        if (webResponse.StatusCode == HttpStatusCode.OK)
                        {
                            using (var responseStream = webResponse.GetResponseStream ())
                            {
                                if (responseStream == null)
                                {
                                    _logger.Error("[Register] Unable to read the stream");
                                    continue;
                                }

                                // The body must be a JSON Guid. If it is not, ReadObject throws,
                                // the general catch logs the error and the loop retries.
                                serializer = new DataContractJsonSerializer(typeof(Guid));
                                var parsed = (Guid)serializer.ReadObject(responseStream);

                                _logger.Debug("[Register] Succeeded");
                                return true;
                            }
                        }
                        else
                        {
                            _logger.Debug("[Register] Cannot read response");
                        }
                    }
                }
                catch (WebException e)
                {
                    _logger.Error("[Register] WebException:{0}", e.Message);
                    // Only a 407 answer leads to a prompt. Other web errors are logged and simply
                    // retried with the same credentials.
                    if (e.Response != null &&
                        ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        _logger.Debug("[Register] Authentication proxy found");
                        string username;
                        string password;

                        // In silent mode, or when the user cancels the prompt, the earlier
                        // credentials stay in place for the next attempt.
                        if(!eikonInfo.IsSilentMode && ProxyAuthentication.PromptForPassword(proxyUri, out username, out password))
                        {
                            proxyUsername = username;
                            proxyPassword = password;
                            _logger.Debug("[Register] Authentication proxy dialog: username={0}", proxyUsername);
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("[Register] Unexpected error:{0}", e.Message);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when the check produced a result: no update, packages already pending, a
        /// matching backup, or a download that has been started. Returns false when the URL is
        /// empty or all three attempts fail. The outcome itself is delivered through
        /// CheckUpdateCompleted or the download events, and the reason for a failure through
        /// GetCheckupdateReturnCode. With requestForDiff, Patchable asks the server for patches; an
        /// empty downloadPath means the default cache folder.
        /// </summary>
        public bool CheckForUpdate(EikonInfo eikonInfo, bool requestForDiff = true, string downloadPath = "")
        {
            string dateString = DateTime.Now.ToString("F");
            _logger.Info("[CheckUpdate] Last check update is {0}", dateString);

            // Returns before any network call, so no event is raised in this case.
            if (string.IsNullOrEmpty(eikonInfo.UpdateServerURL))
            {
                _checkUpdateErrorCode = CheckUpdateErrorCode.UpdateServerUrlIsEmpty;
                return false;
            }

            var proxyServer = eikonInfo.ProxyServer;
            var proxyUsername = eikonInfo.ProxyUsername;
            var proxyPassword = eikonInfo.ProxyPassword;

            var url = eikonInfo.UpdateServerURL + CHECK_UPDATE_SERVER_EX;
            var proxyUri = string.Empty;

            // Each attempt rebuilds the request and the payload. A 200 answer whose list
            // deserializes as null runs through every block without returning and moves on to the
            // next attempt.
            for (int i = 1; i <= 3; i++)
            {
                try
                {
                    _logger.Debug("[CheckUpdate] createWebRequest attempt={0}", i);
                    HttpWebRequest request = HttpWebRequestUtil.CreateWebRequest(url, eikonInfo.CookieName, eikonInfo.CookieValue, proxyServer, proxyUsername, proxyPassword);
                    proxyUri = request.Proxy.GetProxy(new Uri(url)).ToString();

                    ConfigReader config = new ConfigReader();

                    CheckUpdateInfoEx checkUpdateInfo = new CheckUpdateInfoEx();

                    checkUpdateInfo.InstallationGuid = new Guid(config.GetProperty(ConfigReader.PropertyType.INSTALL_ID));
                    checkUpdateInfo.MachineUUID = new Guid(MachineUtil.GetMachineUUID());
                    // Describes the installed product through its platform, version and add-on
                    // ids, which is what the server compares against when it decides what to
                    // offer.
                    checkUpdateInfo.InstalledPackageInfo = new InstalledPackagesInfo();
                    checkUpdateInfo.InstalledPackageInfo.PackagePlatform = config.GetProperty(ConfigReader.PropertyType.EIKON_XML_EXCELTARGET);
                    checkUpdateInfo.InstalledPackageInfo.ProductType = RegistrationInfo.ProductType.Eikon.ToString();
                    checkUpdateInfo.Patchable = requestForDiff;
                    checkUpdateInfo.InstalledPackageInfo.Version = config.GetProperty(ConfigReader.PropertyType.MSI_PRODUCT_VERSION);
                    checkUpdateInfo.InstalledPackageInfo.AddonStringIdList = config.GetAddonList();

                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(CheckUpdateInfoEx));
                    MemoryStream mStream = new MemoryStream();
                    serializer.WriteObject(mStream, checkUpdateInfo);
                    byte[] serializedInfo = mStream.ToArray();
                    using (var outputStream = request.GetRequestStream())
                    {
                        outputStream.Write(serializedInfo, 0, serializedInfo.Length);
                    }

                    using (var webResponse = (HttpWebResponse)request.GetResponse())
                    {
                        // 204 means the server has nothing to offer. Completion is raised here
                        // with isNoUpdate set and the other flags at their default false.
                        if (webResponse.StatusCode == HttpStatusCode.NoContent)
                        {
                            _logger.Debug("[CheckUpdate] No update");

                            if (CheckUpdateCompleted != null)
                            {
                                var args = new CheckUpdateEventArgs();
                                args.isNoUpdate = true;
                                CheckUpdateCompleted(this, args);
                            }
                            return true;
                        }
                        else if (webResponse.StatusCode == HttpStatusCode.OK)
                        {
                            using (var responseStream = webResponse.GetResponseStream())
                            {
                                // A null stream records CannotReadStream and tries again. The
                                // using blocks still dispose the stream and the response on
                                // continue.
                                if (responseStream == null)
                                {
                                    _logger.Debug("[CheckUpdate] Cannot read the stream");
                                    _checkUpdateErrorCode = CheckUpdateErrorCode.CannotReadStream;
                                    continue;
                                }
                                // The body is read as a JSON list of PackageInfo. The StringId
                                // values form the set that is compared with the version sets in
                                // eikonInfo.
                                serializer = new DataContractJsonSerializer(typeof(List<PackageInfo>));
                                var updateList = (List<PackageInfo>)serializer.ReadObject(responseStream);

                                if (updateList != null)
                                {
                                    var updateListStringId = new HashSet<string>(updateList.Select(y => y.StringId));
                                    DisplaySet(updateListStringId, "updateListStringId");
                                    DisplaySet(eikonInfo.PendingInstallVersion.StringIdSet, "PendingInstallVersion");

                                    // This compares the raw offered set, before any merging, with
                                    // the set of the version that is already downloaded and
                                    // waiting. For example, offered {A1, B2} and pending {B2, A1}
                                    // match, so the check ends with PendingSwitch and isNoUpdate
                                    // and nothing is downloaded. PendingInstallVersion,
                                    // CurrentInstalledVersion and BackupInstalledVersionList must
                                    // all be non-null, or a NullReferenceException is caught below
                                    // as UnknownException.
                                    if (eikonInfo.PendingInstallVersion.StringIdSet.SetEquals(updateListStringId))
                                    {
                                        _logger.Debug("These packages are already downloaded and pre-installed.");
                                        _checkUpdateErrorCode = CheckUpdateErrorCode.PendingSwitch;
                                        if (CheckUpdateCompleted != null)
                                        {
                                            var args = new CheckUpdateEventArgs();
                                            args.canRollback = false;
                                            args.isNoUpdate = true;
                                            args.IsBackup = false;
                                            CheckUpdateCompleted(this, args);
                                        }
                                        return true;
                                    }

                                    DisplaySet(eikonInfo.CurrentInstalledVersion.StringIdSet, "CurrentInstalledVersion");
                                    //EIKON patch, pp not updated in patch
                                    if (updateListStringId.All(x => !x.StartsWith("EIKON")))
                                    {
                                        // This runs only when no offered id starts with "EIKON".
                                        // Installed packages whose type the server did not offer
                                        // are then added to the set, so that it describes the full
                                        // resulting installation rather than only the patch.
                                        foreach (var packageStringId in eikonInfo.CurrentInstalledVersion.StringIdSet)
                                        {
                                            // The type is the prefix before the first digit. For
                                            // example, installed "CORE4.1" and "PP2.0" with
                                            // offered {"CORE4.2"} give types "CORE" and "PP". Only
                                            // "PP2.0" is added, giving {"CORE4.2", "PP2.0"}. An id
                                            // that starts with a digit has an empty prefix, which
                                            // every offered id starts with, so it is never added
                                            // while the offered list is not empty.
                                            var packageType = new string(packageStringId.TakeWhile(x => !char.IsDigit(x)).ToArray());
                                            if (updateListStringId.All(x => !x.StartsWith(packageType)))
                                            {
                                                updateListStringId.Add(packageStringId);
                                            }
                                        }
                                    }

                                    //check rollback version
                                    foreach (var installedInfo in eikonInfo.BackupInstalledVersionList)
                                    {
                                        DisplaySet(installedInfo.StringIdSet, "BackupInstalledVersionList");
                                    }

                                    // The merged set is compared with each backup version. A match
                                    // means the target version is already stored locally, so
                                    // nothing is downloaded.
                                    if (eikonInfo.BackupInstalledVersionList.Any(x => x.StringIdSet.SetEquals(updateListStringId)))
                                    {
                                        _logger.Debug("These packages already exist as backup versions.");
                                        if (CheckUpdateCompleted != null)
                                        {
                                            // With RollbackFlag set, the match is reported as no
                                            // update from a backup. Otherwise the caller is told
                                            // it can roll back to that backup.
                                            var args = eikonInfo.RollbackFlag ? new CheckUpdateEventArgs { canRollback = false, isNoUpdate = true, IsBackup = true } : new CheckUpdateEventArgs { canRollback = true, isNoUpdate = false, IsBackup = false };
                                            CheckUpdateCompleted(this, args);
                                        }
                                        return true;
                                    }

                                    // Success is recorded before the download starts. Download
                                    // failures are reported separately through
                                    // GetDownloadReturnCode.
                                    _checkUpdateErrorCode = CheckUpdateErrorCode.Success;
                                    // Cancel runs first so that a download still running from an
                                    // earlier check stops before the proxy, mode, resume file and
                                    // queue are changed.
                                    _downloadMgr.Cancel();
                                    // Uses the credentials from the last prompt when one was
                                    // accepted, not the values stored in eikonInfo.
                                    _downloadMgr.SetProxy(proxyServer, proxyUsername, proxyPassword);
                                    _downloadMgr.SilentMode = eikonInfo.IsSilentMode;
                                    // When no path is given, files go to a ToInstall folder under
                                    // the configured setup cache folder.
                                    if (string.IsNullOrWhiteSpace(downloadPath))
                                    {
                                        downloadPath = config.GetProperty(ConfigReader.PropertyType.SETUP_CACHE_FOLDER) + "\\ToInstall";
                                    }

                                    // Resume state is kept in a metadata file inside the download
                                    // folder, so a check that uses a different path does not share
                                    // it.
                                    if (eikonInfo.IsDownloadResumeEnabled)
                                    {
                                        _downloadMgr.UseResume(Path.Combine(downloadPath, "checkupdate_metadata.json"));
                                    }
                              
                                    _logger.Debug("[CheckUpdate][AAASetting] Internet url: {0}", eikonInfo.IsInternetUrlEnabled ? "enabled" : "disabled");
                                    _logger.Debug("[CheckUpdate][AAASetting] Secure url: {0}", eikonInfo.UseHttps ? "enabled" : "disabled");
                                    _logger.Debug("[CheckUpdate][AAASetting] Download info timeout: {0}", eikonInfo.DownloadInfoTimeout);
                                    // A package is queued only when it has a name and at least one
                                    // of its two URLs is set. UseHttps picks SecureUrl and
                                    // SecureInternetUrl over the plain pair.
                                    foreach (var package in updateList)
                                    {
                                        if (package.Name.Length > 0)
                                        {
                                            if (package.Url.Length > 0 || package.SecureUrl.Length > 0)
                                            {
                                                string downloadUrl = eikonInfo.UseHttps ? package.SecureUrl : package.Url; 
                                                string internetUrl = eikonInfo.UseHttps ? package.SecureInternetUrl : package.InternetUrl;
                                                _logger.Debug("[CheckUpdate] Add to download FILENAME:{0} URL:{1} INTERNET URL:{2} PATH:{3}",
                                                        package.Name, downloadUrl, internetUrl, downloadPath);
                                                var fileInfo = new DownloadManager.FileDownloadInfo()
                                                {
                                                    FileName = package.Name,
                                                    Url = downloadUrl,
                                                    InternetUrl = internetUrl,                              
                                                    IsInternetUrlEnabled = eikonInfo.IsInternetUrlEnabled,
                                                    UseSha256 = eikonInfo.UseSha256,
                                                    DownloadInfoTimeout = eikonInfo.DownloadInfoTimeout,
                                                    PackageType = package.PackageType,
                                                    PathToSave = downloadPath,
                                                    Checksum = package.Checksum,
                                                    ChecksumSha256 = package.Sha256,
                                                    DownloadThrottle = eikonInfo.DownloadThrottle,
                                                    AdditionalInstallParameters = package.AdditionalInstallParameters,
                                                    StringId = package.StringId,
                                                    IsDesktopProxyHeaderRequired = true,
                                                };

                                                _downloadMgr.Add(fileInfo);
                                            }
                                        }
                                    }
                                    // Starts the queued downloads and returns without waiting; the
                                    // outcome arrives through the forwarded download events.
                                    _downloadMgr.Start();
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (WebException e)
                {
                    _logger.Error("[CheckUpdate] WebException:{0}", e.Message);
                    // A WebException without a response, such as a timeout or a DNS failure,
                    // leaves the error code unchanged from its earlier value.
                    if (e.Response != null)
                    {
                        if (((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                        {
                            _logger.Debug("[CheckUpdate] Authentication proxy found");
                            string username;
                            string password;

                            if (!eikonInfo.IsSilentMode && ProxyAuthentication.PromptForPassword(proxyUri, out username, out password))
                            {
                                proxyUsername = username;
                                proxyPassword = password;
                                _logger.Debug("[CheckUpdate] Authentication proxy dialog: username={0}", proxyUsername);
                            }
                        }

                        // Records the HTTP status itself as the error code, even after a
                        // successful prompt, so a 407 on the last attempt leaves 407 behind.
                        _checkUpdateErrorCode = (int)((HttpWebResponse)e.Response).StatusCode;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("[CheckUpdate] Unexpected error:{0}", e.Message);
                    // Any other failure, such as a bad Guid in the config, a null field in a
                    // package or a deserialization error, is recorded as UnknownException and
                    // retried.
                    _checkUpdateErrorCode = CheckUpdateErrorCode.UnknownException;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the string id of the CORE package offered by the update server.
        /// </summary>
        /// <param name="eikonInfo">Eikon version</param>
        /// <returns>
        /// The string id of the first CORE package, if one needs to be updated.
        /// Empty string, if no CORE package needs to be updated.
        /// </returns>
        public string GetCoreUpdateVersion(EikonInfo eikonInfo)
        {
            // An empty string is returned for a missing URL, for no update, for no CORE package
            // and for three failed attempts alike, so callers cannot tell a failure from having
            // nothing to update.
            if (string.IsNullOrEmpty(eikonInfo.UpdateServerURL))
            {
                return "";
            }

            var proxyServer = eikonInfo.ProxyServer;
            var proxyUsername = eikonInfo.ProxyUsername;
            var proxyPassword = eikonInfo.ProxyPassword;

            var url = eikonInfo.UpdateServerURL + CHECK_UPDATE_SERVER_EX;
            var proxyUri = string.Empty;

            for (int i = 1; i <= 3; i++)
            {
                try
                {
                    _logger.Debug("[GetCoreUpdateVersion] createWebRequest attempt={0}", i);
                    HttpWebRequest request = HttpWebRequestUtil.CreateWebRequest(url, eikonInfo.CookieName, eikonInfo.CookieValue, proxyServer, proxyUsername, proxyPassword);
                    proxyUri = request.Proxy.GetProxy(new Uri(url)).ToString();

                    ConfigReader config = new ConfigReader();

                    CheckUpdateInfoEx checkUpdateInfo = new CheckUpdateInfoEx();

                    checkUpdateInfo.InstallationGuid = new Guid(config.GetProperty(ConfigReader.PropertyType.INSTALL_ID));
                    checkUpdateInfo.MachineUUID = new Guid(MachineUtil.GetMachineUUID());
                    checkUpdateInfo.InstalledPackageInfo = new InstalledPackagesInfo();
                    checkUpdateInfo.InstalledPackageInfo.PackagePlatform = config.GetProperty(ConfigReader.PropertyType.EIKON_XML_EXCELTARGET);
                    checkUpdateInfo.InstalledPackageInfo.ProductType = RegistrationInfo.ProductType.Eikon.ToString();
                    // Patchable is always false here, so the server is asked for full packages and
                    // not patches.
                    checkUpdateInfo.Patchable = false;
                    checkUpdateInfo.InstalledPackageInfo.Version = config.GetProperty(ConfigReader.PropertyType.MSI_PRODUCT_VERSION);
                    checkUpdateInfo.InstalledPackageInfo.AddonStringIdList = config.GetAddonList();

                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(CheckUpdateInfoEx));
                    MemoryStream mStream = new MemoryStream();
                    serializer.WriteObject(mStream, checkUpdateInfo);
                    byte[] serializedInfo = mStream.ToArray();
                    using (var outputStream = request.GetRequestStream())
                    {
                        outputStream.Write(serializedInfo, 0, serializedInfo.Length);
                    }

                    using (var webResponse = (HttpWebResponse)request.GetResponse())
                    {
                        // The same request as CheckForUpdate, but no events are raised, no error
                        // code is recorded and nothing is downloaded.
                        if (webResponse.StatusCode == HttpStatusCode.NoContent)
                        {
                            _logger.Debug("[GetCoreUpdateVersion] No update");
                            return "";

                        }
                        else if (webResponse.StatusCode == HttpStatusCode.OK)
                        {
                            using (var responseStream = webResponse.GetResponseStream())
                            {
                                if (responseStream == null)
                                {
                                    _logger.Debug("[GetCoreUpdateVersion] Cannot read the stream");
                                    continue;
                                }
                                serializer = new DataContractJsonSerializer(typeof(List<PackageInfo>));
                                var updateList = (List<PackageInfo>)serializer.ReadObject(responseStream);

                                // An empty list skips the search and falls through to the "not
                                // found" empty return.
                                if ((updateList != null) && (updateList.Count > 0))
                                {

                                    foreach (var package in updateList)
                                    {
                                        // The type is compared case-insensitively after ToUpper,
                                        // so "core" and "Core" both match. Only the first CORE
                                        // package in server order is returned, and a null or empty
                                        // StringId becomes an empty string.
                                        if ((!string.IsNullOrEmpty(package.PackageType)) &&
                                            (package.PackageType.ToUpper() == "CORE"))
                                        {
                                            _logger.Debug("[GetCoreUpdateVersion] Core package found = {0}", package.StringId);
                                            return (string.IsNullOrEmpty(package.StringId) ? "" : package.StringId);
                                        }

                                    }

                                }
                                _logger.Debug("[GetCoreUpdateVersion] Core package not found");
                                return "";
                            }
                        }
                    }
                }
                catch (WebException e)
                {
                    _logger.Error("[GetCoreUpdateVersion] WebException:{0}", e.Message);
                    if (e.Response != null &&
                        ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        _logger.Debug("[GetCoreUpdateVersion] Authentication proxy found");
                        string username;
                        string password;

                        if (!eikonInfo.IsSilentMode && ProxyAuthentication.PromptForPassword(proxyUri, out username, out password))
                        {
                            proxyUsername = username;
                            proxyPassword = password;
                            _logger.Debug("[GetCoreUpdateVersion] Authentication proxy dialog: username={0}", proxyUsername);
                        }
                    }

                }
                catch (Exception e)
                {
                    _logger.Error("[GetCoreUpdateVersion] Unexpected error:{0}", e.Message);
                }

            }

            // Reached only when every attempt either threw or received a status other than 200 or
            // 204.
            return "";
        }

        /// <summary>
        /// Writes the set's name and then each id on its own debug line. Set order is not defined,
        /// so the logged order can differ from the server's order.
        /// </summary>
        public void DisplaySet(HashSet<string> set, string setName)
        {
            _logger.Debug("Displaying value of {0}:", setName);
            foreach (var packageStringID in set)
            {
                _logger.Debug(" {0}", packageStringID);
            }
        }

        /// <summary>
        /// Passes the request to the download manager; the result depends on the downloads started
        /// by the last CheckForUpdate.
        /// </summary>
        public List<string> GetDownloadFiles()
        {
            return _downloadMgr.GetDownloadedFiles();
        }

        /// <summary>
        /// Same as GetDownloadFiles, but each entry is returned with its result as a
        /// DownloadedPackageInfo.
        /// </summary>
        public List<DownloadedPackageInfo> GetDownloadFilesWithResult()
        {
            return _downloadMgr.GetDownloadedFilesWithResult();
        }

        /// <summary>
        /// Returns the package string ids, not file names, so they can be compared with the
        /// StringIdSet of an InstalledVersionInfo.
        /// </summary>
        public List<string> GetDownloadedStringIDs()
        {
            return _downloadMgr.GetDownloadedStringIDs();
        }

        /// <summary>
        /// Returns the value described for the error code field above. It starts at 0 and holds
        /// whatever the most recent CheckForUpdate branch last set.
        /// </summary>
        public int GetCheckupdateReturnCode()
        {
            return _checkUpdateErrorCode;
        }
        
        /// <summary>
        /// Error state of the download phase, kept by the download manager apart from the check
        /// result above.
        /// </summary>
        public int GetDownloadReturnCode()
        {
            return _downloadMgr.GetDownloadErrorCode();
        }
    }
}
