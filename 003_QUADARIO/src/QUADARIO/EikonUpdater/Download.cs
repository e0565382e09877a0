/*
 * Downloads one package file over HTTP on a background thread, writing into a temporary file
 * beside the destination and then moving it over the destination. Init must be called before
 * Start; it copies an ItemInfo into fields, creates the folder and works out the throttle rate.
 * DownloadThreadProc tries the internet URL and then the universal URL, and picks ranged resume
 * when the server accepts byte ranges and resume is enabled. Otherwise it downloads the whole
 * file. It then checks an MD5 or SHA256 checksum and ends by raising RequestCompleted or
 * RequestError. Proxy credentials live in static fields shared by every instance, so a password
 * entered at a prompt during one download is used by all later requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using QUADARIO.EikonUpdater;
using QUADARIO.EikonUpdater.Services;
using QUADARIO.EikonUpdater.Security;
using QUADARIO.EikonUpdater.Utilities;

namespace QUADARIO.EikonUpdater
{
    /// <summary>
    /// Progress, State, StartPosition and ErrorCode are written by the worker thread and can be
    /// polled from another thread while the download runs.
    /// </summary>
    public class Download
    {
        /// <summary>
        /// Resume window passed in through ItemInfo. StartPosition is the next byte to fetch and
        /// EndPosition the file size recorded when the window was saved.
        /// </summary>
        public class SegmentInfo
        {
            public bool EnableResume { get; set; }

            public long StartPosition { get; set; }

            public long EndPosition { get; set; }
        }

        /// <summary>
        /// Input bundle consumed once by Init; nothing reads it after that call.
        /// </summary>
        public class ItemInfo
        {
            public string FileName { get; set; }
            
            public string Url { get; set; }

            public string InternetUrl { get; set; }

            /// <summary>
            /// Null means the default of 30 * 1000 set in Init.
            /// </summary>
            public Nullable<int> DownloadInfoTimeout { get; set; }

            public string PathToSave { get; set; }

            public string PackageType { get; set; }

            public SegmentInfo Segment { get; set; }

            public string Checksum { get; set; }

            public string ChecksumSha256 { get; set; }

            public bool IsSilentMode { get; set; }

            public bool UseSha256 { get; set; }

            /// <summary>
            /// Parsed as a number in Init; text that is empty or not a number turns throttling off.
            /// </summary>
            public string DownloadThrottle { get; set; }

            /// <summary>
            /// Time already spent in earlier sessions; UpdateTimeUsage adds to it.
            /// </summary>
            public TimeSpan TimeUsage { get; set; }

            public string StringId { get; set; }

            public bool IsDesktopProxyHeaderRequired {  get; set; }
        }

        private string m_proxyServer = "";
        private string m_proxyUsername = "";
        private string m_fileName;
        private string m_universalUrl;
        private string m_internetUrl;
        private int m_downloadInfoTimeout;
        private string m_packageType;
        private string m_destinationFolder;
        private string m_destinationFile;
        private string m_tempDestinationFile;
        private long m_fileSize;
        private double m_progress;
        private FileStream m_outputStream;
        private bool m_isSilentMode = false;
        private bool m_useSha256 = false;
        private string m_checksum;
        private string m_checksumSha256;
        private string m_additionalInstallParameters;

        private string m_stringid;

        private byte[] _encryptedProxyPassword;

        /// <summary>
        /// Static, so these credentials are shared across all Download instances and are what every
        /// request actually sends.
        /// </summary>
        private static string m_currentProxyUsername = ""; // username always in plain text
        /// <summary>
        /// Only set and read through SetCurrentProxyPassword and GetCurrentProxyPassword.
        /// </summary>
        private static byte[] m_encryptedCurrentProxyPassword;

        private DownloadState m_state = DownloadState.NotStarted;

        private Thread mainThread;

        public event EventHandler RequestCompleted;

        public event EventHandler RequestError;

        public DownloadState State
        {
            get
            {
                return m_state;
            }
        }

        public string FileName
        {
            get
            {
                return m_fileName;
            }
        }

        public string PackageType
        {
            get
            {
                return m_packageType;
            }
        }

        public string DestinationFile
        {
            get
            {
                return m_destinationFile;
            }
        }

        public double Progress
        {
            get
            {
                return m_progress;
            }
        }

        public string AdditionalInstallParameters
        {
            get
            {
                return m_additionalInstallParameters;
            }
        }

        /// <summary>
        /// Set by the worker to whichever of the two URLs answered, so after a fallback it holds
        /// the universal URL.
        /// </summary>
        public string URL { get; private set; }

        public long StartPosition
        {
            get
            {
                // In resume mode the copy loop advances this after every read, so a caller can
                // save it as the point to restart from.
                return m_startPosition;
            }
        }

        public long EndPosition
        {
            get
            {
                return m_endPosition;
            }
        }

        public string Checksum
        {
            get
            {
                return m_checksum;
            }
        }

        public string TempDestinationFile
        {
            get
            {
                return m_tempDestinationFile;
            }
        }

        public static string CurrentProxyUsername
        {
            get
            {
                return m_currentProxyUsername;
            }
        }

        public static string CurrentProxyPassword
        {
            get
            {
                // Decrypted on each read; nothing is cached in plain text.
                return GetCurrentProxyPassword();
            }
        }

        /// <summary>
        /// Bytes per second; 0 means the response stream is not wrapped in ThrottledStream.
        /// </summary>
        private double _bandwidthBps = 0;
        /// <summary>
        /// True only when the last GetFileInfo response carried "Accept-Ranges: bytes".
        /// </summary>
        private bool m_acceptRanges = false;
        private long m_startPosition = 0;
        private bool m_enableResume = false;
        private long m_endPosition = 0;
        /// <summary>
        /// MinValue means the copy loop has not started, which UpdateTimeUsage treats as nothing to
        /// add.
        /// </summary>
        private DateTime m_downloadStartTime = DateTime.MinValue;
        private TimeSpan m_timeUsage = TimeSpan.Zero;
        private readonly EikonUpdaterLogger _logger;
        private int m_errorCode = 0;

        public TimeSpan TimeUsage
        {
            get
            {
                // Folds in the time since the last mark, so the value grows while the download is
                // running.
                UpdateTimeUsage();//for update time usage realtime
                return m_timeUsage;
            }
        }

        public string StringId
        {
            get
            {
                return m_stringid;
            }
        }

        public int ErrorCode
        {
            get
            {
                return m_errorCode;
            }
        }

        public Download(EikonUpdaterLogger a_logger = null)
        {
            // A default logger is built when none is given, so _logger is never null inside the
            // class.
            this._logger = a_logger ?? new EikonUpdaterLogger(null);
        }

        public void Init(ItemInfo info)
        {
            m_isSilentMode = info.IsSilentMode;

            m_fileName = info.FileName;
            m_universalUrl = info.Url;
            m_internetUrl = info.InternetUrl;
            // With no timeout given the value is 30000, which is passed to every request this
            // instance creates.
            m_downloadInfoTimeout = info.DownloadInfoTimeout ?? 30 * 1000;
            m_destinationFolder = info.PathToSave;

            m_destinationFile = Path.Combine(info.PathToSave, info.FileName);

            // The same suffix is rebuilt in DownloadThreadProc and RemoveDownloadFile, so all
            // three must stay in step.
            m_tempDestinationFile = m_destinationFile + ".EikonUpdater";
            m_packageType = info.PackageType;
            m_timeUsage = info.TimeUsage;
            m_stringid = info.StringId;

            if (Directory.Exists(m_destinationFolder) == false)
            {
                Directory.CreateDirectory(m_destinationFolder);
            }

            // Without a Segment the resume fields keep their earlier values, which on a new
            // instance are false and 0.
            if (info.Segment != null)
            {
                m_enableResume = info.Segment.EnableResume;
                m_startPosition = info.Segment.StartPosition;
                m_endPosition = info.Segment.EndPosition;
            }

            m_progress = 0;
            m_useSha256 = info.UseSha256;
            m_checksum = info.Checksum;
            m_checksumSha256 = info.ChecksumSha256;

            // Asking for SHA256 with no SHA256 value falls back to MD5 instead of failing.
            if (string.IsNullOrEmpty(m_checksumSha256) && m_useSha256)
            {
                m_useSha256 = false;
            }

            double bandwidthMbps = 0d;
            if (!string.IsNullOrEmpty(info.DownloadThrottle) && !double.TryParse(info.DownloadThrottle, out bandwidthMbps))
            {
                bandwidthMbps = 0d;
            }

            _bandwidthBps = 0d;
            // The throttle is read as megabits per second. For example, "2" gives 2 * 1024 * 1024
            // / 8 = 262144 bytes per second.
            if (bandwidthMbps > 0d)
                _bandwidthBps = (bandwidthMbps * 1024 * 1024) / 8;

            m_isDesktopProxyHeaderRequired = info.IsDesktopProxyHeaderRequired;

            SetState(DownloadState.NotStarted);
        }

        public void SetProxy(string server, string username, string password)
        {
            m_proxyServer = string.IsNullOrEmpty(server) ? string.Empty : server;
            m_proxyUsername = string.IsNullOrEmpty(username) ? string.Empty : username;

            string proxyPassword = string.IsNullOrEmpty(password) ? string.Empty : password;

            // The instance copy and the shared static copy are both replaced, so every other
            // instance also switches to these credentials.
            SetProxyPassword(proxyPassword);
            m_currentProxyUsername = m_proxyUsername;
            SetCurrentProxyPassword(proxyPassword);
        }

        public void SetAdditionalInstallParameters(string additionalInstallParameters)
        {
            m_additionalInstallParameters = additionalInstallParameters;
        }

        private void SetState(DownloadState a_state)
        {
            m_state = a_state;
        }

        public void Start()
        {
            // Init must have run first; otherwise the URLs and paths are null and the worker fails
            // on its first request.
            mainThread = new Thread(new ThreadStart(DownloadThreadProc));
            // State becomes Working before the thread starts, so Cancel and UpdateTimeUsage see
            // Working from the first moment.
            SetState(DownloadState.Working);
            mainThread.Start();
        }

        public void Cancel()
        {
            if (m_state == DownloadState.Working && mainThread != null)
            {
                // The state is set before Abort, so when the abort exception reaches the worker's
                // catch block, that block already sees Cancelled.
                SetState(DownloadState.Cancelled);
                mainThread.Abort();
            }
        }

        private void DownloadThreadProc()
        {
            try
            {
                Stream stream = null;

                URL = m_internetUrl;
                // The internet URL wins when it answers within GetFileInfo's three attempts; only
                // after that does the universal URL get its own three attempts.
                if (string.IsNullOrEmpty(URL) || !GetFileInfo(URL, out stream) || stream == null)
                {
                    URL = m_universalUrl;
                    if (string.IsNullOrEmpty(URL) || !GetFileInfo(URL, out stream) || stream == null)
                    {
                        // Set here directly instead of through CheckDownloadErrorCode.
                        m_errorCode = 2;
                        FireRequestError();
                        return;
                    }
                }

                _logger.Debug(String.Format("[Download] Use {0} : {1}", 
                    ((URL == m_internetUrl) ? "internet url" : "universal url"), URL));
                _logger.Debug(String.Format("[Download] File Size : {0}", m_fileSize));

                // When the size is unknown (ContentLength of -1) or 0, there is nothing to resume
                // against, so the whole body is copied.
                bool resume = m_enableResume && (m_fileSize > 0);

                string tempFile = m_destinationFile + ".EikonUpdater";

                if (m_acceptRanges && resume)
                {
                    _logger.Debug(String.Format("[Download] resume mode, sp={0} ep={1} url={2}", 
                        m_startPosition, m_endPosition, URL));

                    // The full-body response is not used in this branch; a ranged request opens a
                    // new stream below.
                    stream.Close();

                    // The saved window says every byte was already written. For example, sp = ep =
                    // fileSize = 5000 means the earlier session finished and only the checksum is
                    // left to check.
                    if ((m_startPosition > 0) && (m_endPosition > 0) && (m_startPosition == m_endPosition) && (m_endPosition==m_fileSize))
                    {
                        //resume finished and no input from network
                        //Resume: If the process is closed or PC shutdown as download complete, ".EikonUpdater" will be move but not deleted
                        if (File.Exists(m_destinationFile))
                        {
                            _logger.Debug(String.Format("[Download] Resume file found : {0}", m_destinationFile));
                            bool isChecksumOk = false;
                            string checksum= "";
                            if (m_useSha256)
                            {
                                // An empty expected hash counts as a pass, so a finished file with
                                // no checksum is accepted as is.
                                if (string.IsNullOrEmpty(m_checksumSha256) || VerifySha256Hash(m_destinationFile, m_checksumSha256))
                                {
                                    isChecksumOk = true;
                                    checksum = m_checksumSha256;
                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(m_checksum) || VerifyMD5Hash(m_destinationFile, m_checksum))
                                {
                                    isChecksumOk = true;
                                    checksum = m_checksum;
                                }
                            }

                            if (isChecksumOk)
                            {
                                _logger.Debug(String.Format("[Download] Succeed, file={0} checksum={1} ", m_fileName, checksum));
                                m_progress = 100;
                                m_errorCode = CheckDownloadErrorCode.Success;
                                FireRequestCompleted();
                                return;
                            }
                            else
                            {
                                _logger.Debug(String.Format("[Download] checksum failed, delete invalid resume file :{0}", m_destinationFile));
                                // Both files are removed, so the code below finds no temp file and
                                // starts again from byte 0.
                                File.Delete(m_destinationFile);

                                if (File.Exists(tempFile))
                                {
                                    _logger.Debug(String.Format("[Download] checksum failed, delete invalid temp file :{0}", tempFile));
                                    File.Delete(tempFile);
                                }
                            }
                        }
                        _logger.Debug(String.Format("[Download] Resume file is failed : {0}", m_destinationFile));
                    }
                    else if (m_startPosition > m_endPosition || m_startPosition < 0 || m_endPosition < 0 || m_endPosition != m_fileSize)
                    {
                        _logger.Debug(String.Format("[Download] invalid resume info"));
                        if (File.Exists(m_destinationFile))
                        {
                            _logger.Debug(String.Format("[Download] delete resume file :{0}", m_destinationFile));
                            File.Delete(m_destinationFile);
                        }
                        if(File.Exists(tempFile))
                        {
                            _logger.Debug(String.Format("[Download] delete temp file :{0}", tempFile));
                            File.Delete(tempFile);
                        }
                    }

                    FileInfo fileInfo = new FileInfo(tempFile);

                    if (Directory.Exists(fileInfo.DirectoryName) == false)
                    {
                        Directory.CreateDirectory(fileInfo.DirectoryName);
                    }

                    //Issue: ResumeandCheckSum: When resume have no partial data.
                    if (!fileInfo.Exists)
                    {
                        //create new temp file because no resume info
                        m_outputStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write);
                        // Preallocated to the full size because resumed writes seek to absolute
                        // offsets.
                        m_outputStream.SetLength(Math.Max(m_fileSize, 0));

                        m_startPosition = 0;
                        m_endPosition = m_fileSize;

                        _logger.Debug(String.Format("[Download] No resume file :{0}", tempFile));
                    }
                    else
                    {
                        // Open rather than Create, so bytes written by the earlier session before
                        // StartPosition are kept.
                        m_outputStream = new FileStream(tempFile, FileMode.Open, FileAccess.Write);
                        _logger.Debug(String.Format("[Download] Use resume file : {0}", tempFile));
                    }

                    // A failed ranged request leaves m_errorCode set inside GetFileInfoWithRanges;
                    // the temp file stays on disk when resume is enabled.
                    if (!GetFileInfoWithRanges(URL, m_startPosition, m_endPosition, out stream))
                    {
                        m_outputStream.Close();
                        FireRequestError();
                        return;
                    }
                }
                else
                {
                    _logger.Debug(String.Format("[Download] no resume mode"));
                    FileInfo fileInfo = new FileInfo(tempFile);
                    if (Directory.Exists(fileInfo.DirectoryName) == false)
                    {
                        Directory.CreateDirectory(fileInfo.DirectoryName);
                    }

                    if (File.Exists(tempFile))
                    {
                        // Left-over partial data is dropped because this path rewrites from byte
                        // 0.
                        File.Delete(tempFile);
                    }

                    m_outputStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write);
                    // The whole body is written to a new file, so a saved resume position no longer applies.
                    m_startPosition = 0;

                    // Preallocation is skipped when ContentLength is -1, so the file just grows as
                    // bytes arrive.
                    if (m_fileSize > 0)
                    {
                        m_outputStream.SetLength(Math.Max(m_fileSize, 0));
                    }
                }

                // RemoveDownloadFile takes the same lock, so it cannot delete the temp file in the
                // middle of the copy. The lock is re-entrant for FireRequestError calls made
                // inside it on this thread.
                lock (this)
                {
                    long totalBytesCopiedForProgress = 0, bytesRead = 0;
                    int bufferSize = 8192;
                    byte[] buffer = new byte[bufferSize];

                    if (resume)
                    {
                        // Progress counts bytes already on disk. For example, resuming at 1000 of
                        // 5000 starts at 20 and reaches 100 after 4000 more bytes.
                        totalBytesCopiedForProgress = m_startPosition;
                    }

                    if (_bandwidthBps > 0)
                    {
                        // The wrapper goes around whichever response stream is in use, full or
                        // ranged.
                        stream = new ThrottledStream(stream, (long)_bandwidthBps);
                    }

                    m_downloadStartTime = DateTime.Now;
                    do
                    {
                        bytesRead = stream.Read(buffer, 0, bufferSize);

                        if (resume)
                        {
                            // Each chunk is placed at its absolute offset in the preallocated
                            // file, and the position is advanced, so StartPosition always marks
                            // the first unwritten byte.
                            m_outputStream.Position = m_startPosition;
                            m_startPosition += bytesRead;
                        }

                        // The last pass reads 0 bytes and writes nothing, which ends the loop.
                        m_outputStream.Write(buffer, 0, (int)bytesRead);
                        totalBytesCopiedForProgress += bytesRead;

                        if (m_fileSize > 0)
                        {
                            // Rounded to a whole percent. For example, 50000 of 200000 bytes gives
                            // 25.
                            m_progress = Math.Round(((double)totalBytesCopiedForProgress / m_fileSize) * 100);
                        }
                    } while (bytesRead > 0);

                    if (m_fileSize <= 0)
                    {
                        // With an unknown size, progress jumps from 0 straight to 100 at the end.
                        m_progress = 100;
                    }

                    // Called while the state is still Working, so the final interval is counted
                    // before the completion event changes the state.
                    UpdateTimeUsage();
                    m_outputStream.Close();
                    stream.Close();

                    if (File.Exists(tempFile))
                    {
                        // The old destination is deleted first because File.Move does not
                        // overwrite an existing file.
                        if (File.Exists(m_destinationFile))
                        {
                            File.Delete(m_destinationFile);
                        }
                        File.Move(tempFile, m_destinationFile);
                    }

                    // To verify MD5 hash for each segment
                    bool isChecksumFailed = false;
                    string checksumType = "";
                    // The checksum is taken from the moved destination file, and an empty expected
                    // value skips the check.
                    if (m_useSha256)
                    {
                        if (!string.IsNullOrEmpty(m_checksumSha256) &&
                            !VerifySha256Hash(m_destinationFile, m_checksumSha256))
                        {
                            checksumType = "SHA256";
                            m_errorCode = CheckDownloadErrorCode.SHA256ChecksumFailed;
                            isChecksumFailed = true;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(m_checksum) &&
                            !VerifyMD5Hash(m_destinationFile, m_checksum))
                        {
                            checksumType = "MD5";
                            m_errorCode = CheckDownloadErrorCode.MD5ChecksumFailed;
                            isChecksumFailed = true;
                        }
                    }

                    if (isChecksumFailed)
                    {
                        _logger.Debug(String.Format("[Download] {0} checksum failed :{1}", checksumType,m_fileName));
                        // The bad file is deleted; because the state becomes Error,
                        // FireRequestError then targets the temp name, which no longer exists.
                        File.Delete(m_destinationFile);
                        FireRequestError();
                        return;
                    }
                }

                m_errorCode = CheckDownloadErrorCode.Success;

                FireRequestCompleted();
            }
            catch (Exception e)
            {
                // Progress resets on every exception, including a cancel.
                m_progress = 0;

                if (m_outputStream != null)
                {
                    m_outputStream.Close();
                }

                // Cancel aborts the thread; the download stays Cancelled and raises no event.
                if (m_state == DownloadState.Cancelled)
                {
                    return;
                }

                // Any other failure after the start, such as disk or stream errors during the
                // copy, is reported as UnknownException.
                _logger.Debug(String.Format("[Download] Exception :{0}", e.Message));
                m_errorCode = CheckDownloadErrorCode.UnknownException;
                FireRequestError();
            }
        }

        private void UpdateTimeUsage()
        {
            // Does nothing before the copy loop starts or after the state leaves Working, so
            // totals stop growing once the download ends.
            if (m_downloadStartTime == DateTime.MinValue || this.State != DownloadState.Working) return;

            m_timeUsage = m_timeUsage + (DateTime.Now - m_downloadStartTime);
            // Moves the mark forward so the next call adds only the new interval and never counts
            // time twice.
            m_downloadStartTime = DateTime.Now;
        }

        private bool VerifyMD5Hash(string fileName, string expectedMd5)
        {
            _logger.Debug(String.Format("[Download] Verifying by MD5 "));
            // Empty inputs give false, but the callers check for an empty expected hash before
            // calling, so that case never reaches a mismatch.
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(expectedMd5))
            {
                return false;
            }
            try
            {
                using (MD5 md5 = MD5.Create())
                {
                    using (FileStream stream = File.OpenRead(fileName))
                    {
                        byte[] HashValueInByte = md5.ComputeHash(stream);
                        StringBuilder ComputedHashString = new StringBuilder();

                        for (int i = 0; i < HashValueInByte.Length; ++i)
                        {
                            // Builds lowercase hex; the compare below ignores case, so an
                            // uppercase expected value also matches.
                            ComputedHashString.Append(HashValueInByte[i].ToString("x2"));
                        }

                        string computedMd5 = ComputedHashString.ToString();
                        return string.Compare(computedMd5, expectedMd5, StringComparison.OrdinalIgnoreCase) == 0;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Reached after any exception, such as a missing or locked file, which therefore
            // counts as a mismatch.
            return false;
        }


        private bool VerifySha256Hash(string fileName, string expectedSha256)
        {
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(expectedSha256))
            {
                return false;
            }

            try
            {
                using (SHA256 sha256Managed = SHA256.Create())
                {
                    using (FileStream stream = File.OpenRead(fileName))
                    {
                        byte[] HashValueInByte = sha256Managed.ComputeHash(stream);
                        StringBuilder ComputedHashString = new StringBuilder();

                        for (int i = 0; i < HashValueInByte.Length; ++i)
                        {
                            ComputedHashString.Append(HashValueInByte[i].ToString("x2"));
                        }

                        string computedSha256 = ComputedHashString.ToString();
                        // Same hex-and-compare rule as VerifyMD5Hash, applied to the SHA256
                        // digest.
                        return string.Compare(computedSha256, expectedSha256, StringComparison.OrdinalIgnoreCase) == 0;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Opens a full GET and records the size and range support in fields. On success the caller
        /// owns the open stream and must close it.
        /// </summary>
        private bool GetFileInfo(string url, out Stream stream)
        {
            string serviceProxy = string.Empty;
            // Three attempts. A failure of any kind just moves on to the next one, and after the
            // third the method returns false with a null stream.
            for (int k = 1; k <= 3; k++)
            {
                try
                {
                    HttpWebRequest httpWebRequest = HttpWebRequestUtil.CreateWebRequestForDownload(url, m_proxyServer, m_currentProxyUsername,
                        GetCurrentProxyPassword(), m_downloadInfoTimeout, m_isDesktopProxyHeaderRequired);
                    // The proxy address is resolved before sending, so a 407 reply can name it in
                    // the prompt.
                    serviceProxy = httpWebRequest.Proxy.GetProxy(new Uri(url)).ToString();
                    HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    m_fileSize = httpWebResponse.ContentLength;
                    m_acceptRanges = string.Compare(httpWebResponse.Headers["Accept-Ranges"], "bytes",
                        StringComparison.OrdinalIgnoreCase) == 0;
                    stream = httpWebResponse.GetResponseStream();
                    return true;
                }
                catch (WebException wex)
                {
                    // Only a 407 reply in interactive mode leads to a prompt. Other web errors are
                    // retried quietly without being logged.
                    if (wex.Response != null && ((HttpWebResponse)(wex.Response)).StatusCode == HttpStatusCode.ProxyAuthenticationRequired &&
                        this.m_isSilentMode == false)
                    {
                        string uname, password;
                        if (ProxyAuthentication.PromptForPassword(serviceProxy, out uname, out password))
                        {
                            //Save it in current memory so next service request will use new credentials
                            m_currentProxyUsername = uname;
                            // The next loop attempt reads the static credentials again, so a retry
                            // after the prompt uses the new password.
                            SetCurrentProxyPassword(password);
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.Debug(String.Format("[GetFileInfo] unexpected error : {0}", e.Message));
                }
            }
            stream = null;
            return false;
        }

        /// <summary>
        /// Same retry and proxy-prompt pattern as GetFileInfo, but asks only for the given byte
        /// window and does not touch m_fileSize or m_acceptRanges.
        /// </summary>
        private bool GetFileInfoWithRanges(string url, long startPosition, long endPosition, out Stream stream)
        {
            string serviceProxy = string.Empty;
            for (int i = 1; i <= 3; i++)
            {
                try
                {
                    _logger.Debug(String.Format("[GetFileInfoWithRanges] sp={0} ep={1} url={2}", startPosition, endPosition, url));
                    HttpWebRequest httpwebRequest = HttpWebRequestUtil.CreateWebRequestForDownload(url, m_proxyServer, m_currentProxyUsername,
                        GetCurrentProxyPassword(), m_downloadInfoTimeout, m_isDesktopProxyHeaderRequired);
                    serviceProxy = httpwebRequest.Proxy.GetProxy(new Uri(url)).ToString();
                    // HttpWebRequest.AddRange sends a Range header from startPosition to
                    // endPosition.
                    httpwebRequest.AddRange(startPosition, endPosition);
                    HttpWebResponse httpWebResponse = (HttpWebResponse)httpwebRequest.GetResponse();
                    stream = httpWebResponse.GetResponseStream();
                    return true;
                }
                catch (WebException wex)
                {
                    if (wex.Response != null)
                    {
                        if (((HttpWebResponse)(wex.Response)).StatusCode == HttpStatusCode.ProxyAuthenticationRequired &&
                            this.m_isSilentMode == false)
                        {
                            string uname, password;
                            if (ProxyAuthentication.PromptForPassword(serviceProxy, out uname, out password))
                            {
                                //Save it in current memory so next service request will use new credentials
                                m_currentProxyUsername = uname;
                                SetCurrentProxyPassword(password);
                            }
                        }
                        // A failure with a response leaves the HTTP status number as the error
                        // code; later attempts overwrite it.
                        m_errorCode = (int)((HttpWebResponse)(wex.Response)).StatusCode;
                    }
                }
                catch (Exception e)
                {
                    _logger.Debug(String.Format("[GetFileInfoWithRanges] unexpected error : {0}", e.Message));
                    m_errorCode = CheckDownloadErrorCode.UnknownException;
                }
            }
            stream = null;
            return false;
        }

        private void RemoveDownloadFile()
        {
            string file = m_destinationFile;
            // The finished file is deleted only after completion; in any other state the partial
            // temp file is the target.
            if (m_state != DownloadState.Completed)
                file = file + ".EikonUpdater";

            lock (this)
            {
                try
                {
                    if (File.Exists(file))
                        File.Delete(file);
                }
                catch (Exception e)
                {
                    _logger.Debug(String.Format("[RemoveDownloadFile] unexpected error : {0}", e.Message));
                }
            }
        }

        // Passwords are kept encrypted in memory
        private void SetProxyPassword(string password)
        {
            _encryptedProxyPassword = RSACryptographer.Encrypt(password);
        }

        private static void SetCurrentProxyPassword(string password)
        {
            m_encryptedCurrentProxyPassword = RSACryptographer.Encrypt(password);
        }

        private static string GetCurrentProxyPassword()
        {
            return RSACryptographer.Decrypt(m_encryptedCurrentProxyPassword);
        }

        /// <summary>
        /// The state is set before handlers run, so a handler reading State sees Completed.
        /// </summary>
        private void FireRequestCompleted()
        {
            SetState(DownloadState.Completed);
            if (RequestCompleted != null)
                RequestCompleted(this, EventArgs.Empty);
        }

        private void FireRequestError()
        {
            SetState(DownloadState.Error);
            // With resume enabled, the partial temp file is kept so a later run can continue from
            // StartPosition.
            if (m_enableResume == false)
                RemoveDownloadFile();
            if (RequestError != null)
                RequestError(this, EventArgs.Empty);
        }

        /// <summary>
        /// Passed to HttpWebRequestUtil on every request this instance builds.
        /// </summary>
        private bool m_isDesktopProxyHeaderRequired = false;
    }
}
