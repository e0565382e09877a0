/*
 * Runs an installer session. Execute picks one of two paths: a direct install driven by a workflow
 * XML file, or a web install whose download address DownloadManager resolves. Both paths end by
 * locating or downloading an .eik archive and handing it to callEikonDM. callEikonDM unpacks the
 * archive into a fresh temp folder, runs the EikonDM.exe found there with the options collected in
 * theEI.EikonDMparam, and returns that process's exit code. ExtractFile is a separate entry point
 * that only unpacks an archive into a target folder. All paths share one append-mode log writer,
 * which beginLog must open before any logging, and one AutoResetEvent that the download handlers
 * set to release the waiting thread.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using QUADARIO.EikonUpdater;
using QUADARIO.EikonUpdater.Interface;

namespace EikonInstaller
{
    public class InstallCommand
    {
        /// <summary>
        /// Holds the run's settings. The constructor reads it, and later steps both read and
        /// overwrite its properties (InstallWorkflowPath, proxy credentials, EikonDMparam).
        /// </summary>
        private Installer theEI = null;
        /// <summary>
        /// Set in the constructor, but beginLog may replace it with the temp-folder path when the
        /// configured location cannot be opened.
        /// </summary>
        private string logFilePath = "";
        /// <summary>
        /// Opened by beginLog at the start of Execute or ExtractFile and disposed on the return
        /// paths of those two methods. Every other method writes to it, so they must only run in
        /// between.
        /// </summary>
        private StreamWriter logFileWriter = null;
        /// <summary>
        /// Local or downloaded path of the archive that callEikonDM unpacks. It is a field so
        /// callEikonDM can read what the install routines resolved.
        /// </summary>
        private string eikonDMeikPath = "";
        private MainWindow installPage = null;

        /// <summary>
        /// Return codes: zero or the child process exit code means the installer itself did not
        /// fail, and the negative values name the failing step. DownloadFailed is -301, while the
        /// others run from -1 to -4.
        /// </summary>
        private readonly int NoError = 0;
        private readonly int FileNotFound = -1;
        private readonly int Error = -2;
        private readonly int SyntaxError = -3;
        private readonly int ExtractEIKError = -4;
        private readonly int DownloadFailed = -301;

        /// <summary>
        /// Cleared by DownloadStopped. Each download checks it after the wait to tell a stopped
        /// transfer from a completed one.
        /// </summary>
        bool shouldContinue = true;
        string dateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// dlManager carries the workflow download in the direct install and the whole web install.
        /// dlManager2 carries the archive download of the direct install, so the two transfers keep
        /// separate queues and settings.
        /// </summary>
        DownloadManager dlManager = new DownloadManager(null);
        DownloadManager dlManager2 = new DownloadManager(null);

        /// <summary>
        /// Starts unsignalled. A download calls Reset, starts the transfer, then blocks on WaitOne
        /// until DownloadCompleted or DownloadStopped calls Set.
        /// </summary>
        private AutoResetEvent autoEvent = new AutoResetEvent(false);
        /// <summary>
        /// Last progress text, such as "42%", used only to say where a stopped download ended.
        /// </summary>
        string progressPercent = "";

        public InstallCommand(Installer theEI)
        {
            this.theEI = theEI;
            // Example: a LogFilePath of "D:\logs" gives "D:\logs\EikonInstaller.log". A blank or
            // whitespace value falls back to the user's temp folder. The file is only opened
            // later, in beginLog.
            if (string.IsNullOrWhiteSpace(theEI.LogFilePath))
            {
                logFilePath = Path.Combine(Path.GetTempPath(), "EikonInstaller.log");
            }
            else
            {
                logFilePath = Path.Combine(theEI.LogFilePath, "EikonInstaller.log");
            }
        }

        // Execute normal installation
        public int Execute(MainWindow installPage)
        {
            int retVal = NoError;
            this.installPage = installPage;

            // beginLog must run first, because every step below writes to logFileWriter.
            beginLog();
            logFileWriter.WriteLine("{0}\tEikon Installer starts", DateTime.Now.ToString(dateTimeFormat));

            // A non-blank InstallWorkflowPath selects the direct install; otherwise the download
            // address is resolved online.
            if (!string.IsNullOrWhiteSpace(theEI.InstallWorkflowPath))
            {
                logFileWriter.WriteLine("{0}\tMethod: Direct Install", DateTime.Now.ToString(dateTimeFormat));
                try
                {
                    retVal = executeDirectInstall();
                }
                catch (Exception e)
                {
                    // Any exception not handled inside the chosen path ends the run here with
                    // Error (-2). The writer is disposed before returning so the log file is
                    // released.
                    logFileWriter.WriteLine("{0}\tError: {1}", DateTime.Now.ToString(dateTimeFormat), e.Message);
                    logFileWriter.Dispose();
                    return Error;
                }
            }
            else
            {
                logFileWriter.WriteLine("{0}\tMethod: Web Install", DateTime.Now.ToString(dateTimeFormat));
                try
                {
                    retVal = executeWebInstall();
                }
                catch (Exception e)
                {
                    logFileWriter.WriteLine("{0}\tError: {1}", DateTime.Now.ToString(dateTimeFormat), e.Message);
                    logFileWriter.Dispose();

                    // The page is told about the failure only when one was supplied.
                    if (installPage != null)
                    {
                        installPage.SetProgressText("Download failed.");
                        installPage.FinishExecution(Error);
                    }

                    return Error;
                }
            }

            logFileWriter.WriteLine("{0}\tEikon Installer ends", DateTime.Now.ToString(dateTimeFormat));
            logFileWriter.Dispose();

            // retVal is either a negative installer code or the exit code of the deployment
            // process, passed up from callEikonDM.
            return retVal;
        }

        /// <summary>
        /// Direct install. Optionally downloads the workflow XML, then reads the archive name from
        /// its first check element. It then finds or downloads that archive, runs callEikonDM and
        /// deletes the downloaded temp files. Returns FileNotFound, SyntaxError, DownloadFailed or
        /// the callEikonDM result.
        /// </summary>
        private int executeDirectInstall()
        {
            int retVal = NoError;

            // BEGIN - STEP 1 - Download, extract EikonDM.eik

            // 1. Parse DirectWorkflow.xml (when parameter InstallWorkflowPath is passed)

            string DMfilename = "";
            // DMfileDir is set only when the workflow comes over http. That is also the only case
            // (isEikonDMdownloaded) in which it is read later, so the archive download lands in
            // the temp folder beside the workflow.
            string DMfileDir = "";
            bool isEikonDMdownloaded = false;

            installPage.StartProcessing(1, 1);

            // The prefix test ignores case and also matches "https"; anything else is treated as a
            // local file path.
            if (theEI.InstallWorkflowPath.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                // Download DirectWorkflow first
                logFileWriter.WriteLine("{0}\tDownload from http server: {1}", DateTime.Now.ToString(dateTimeFormat), theEI.InstallWorkflowPath);
                DMfilename = Path.GetFileName(theEI.InstallWorkflowPath);        
                DMfileDir = Path.GetTempPath();
                isEikonDMdownloaded = true;
                try
                {
                    // Only credentials are passed here, with an empty server argument.
                    if (!string.IsNullOrWhiteSpace(theEI.ProxyUsername) || !string.IsNullOrWhiteSpace(theEI.ProxyPasswd))
                    {
                        dlManager.SetProxy("", theEI.ProxyUsername, theEI.ProxyPasswd);
                    }
                    // Cancel runs before the handlers are wired and the file is queued, so the
                    // manager starts from an idle state.
                    dlManager.Cancel();
                    dlManager.DownloadStarted += DownloadStarted;
                    dlManager.DownloadCompleted += DownloadCompleted;
                    dlManager.DownloadStopped += DownloadStopped;
                    dlManager.DownloadProgress += DownloadProgress;
                    if (theEI.IsSilentMode)
                    {
                        dlManager.SilentMode = true;
                    }

                    dlManager.Add(DMfilename, theEI.InstallWorkflowPath, DMfileDir);

                    // Reset comes before Start so that a signal left from an earlier transfer
                    // cannot release WaitOne early. WaitOne has no timeout, so the thread waits
                    // until a completed or stopped event arrives.
                    autoEvent.Reset();
                    dlManager.Start();
                    autoEvent.WaitOne();
                }
                catch (Exception ex)
                {
                    logFileWriter.WriteLine("{0}\tDownload failed {1}", DateTime.Now.ToString(dateTimeFormat), ex.Message);
                    return DownloadFailed;
                }
                // A stopped download still signals the event, so this flag is what separates it
                // from success.
                if (shouldContinue == false)
                {
                    logFileWriter.WriteLine("{0}\tDownload failed", DateTime.Now.ToString(dateTimeFormat));
                    return DownloadFailed;
                }
                // From here on, InstallWorkflowPath points to the local copy, which the XML load
                // reads and the cleanup at the end deletes.
                theEI.InstallWorkflowPath = Path.Combine(DMfileDir, DMfilename);
            }

            XmlDocument doc = new XmlDocument();
            // A file that cannot be loaded or parsed ends the run with SyntaxError (-3).
            if (Utilities.loadXmlDoc(ref doc, theEI.InstallWorkflowPath) == false)
            {
                logFileWriter.WriteLine("{0}\tError: Eikon Installer could not load {1}", DateTime.Now.ToString(dateTimeFormat), theEI.InstallWorkflowPath);
                return SyntaxError;
            }

            // Only direct children of the /install root are scanned, and the first element named
            // check (any case) wins. Its filename attribute may be absolute, relative or empty.
            XmlNodeList rootInstallNodes = doc.DocumentElement.SelectSingleNode("/install").ChildNodes;
            for (int i = 0; i < rootInstallNodes.Count; i++)
            {
                if (String.Compare(rootInstallNodes[i].Name, "check", true) == 0)
                {
                    eikonDMeikPath = Utilities.getNodeAttribute(rootInstallNodes[i], "filename");
                    logFileWriter.WriteLine("{0}\tRead DirectWorkflow.xml: {1}", DateTime.Now.ToString(dateTimeFormat), theEI.InstallWorkflowPath);
                    break;
                }
            }

            // 2. Copy and Extract EikonDM.eik download 

            // 2.1 Not downloading
            if (!isEikonDMdownloaded)
            {
                // Find in EikonInstaller.exe directory
                if (eikonDMeikPath == "")
                {
                    // With no filename in the workflow, the webstart folder and all its subfolders
                    // are searched. The first match, in the order the file system returns them, is
                    // used.
                    string[] results = Directory.GetFiles(theEI.WebstartPath, "EikonDM*.eik", System.IO.SearchOption.AllDirectories);
                    if (results.Length > 0)
                    {
                        eikonDMeikPath = results[0];
                        logFileWriter.WriteLine("{0}\tLocate EikonDM.eik from EikonInstaller directory and sub directories: {1}", DateTime.Now.ToString(dateTimeFormat), eikonDMeikPath);
                    }
                    else
                    {
                        logFileWriter.WriteLine("{0}\tError: Eikon Installer could not find EikonDM.eik", DateTime.Now.ToString(dateTimeFormat));
                        return FileNotFound;
                    }
                }

                // File is not exist, check whether it's path relative to EikonDM.eik file or not
                if (File.Exists(eikonDMeikPath) == false)
                {
                    // Path.Combine returns the second part unchanged when it is already absolute,
                    // so only relative names are re-rooted. Example: "pkg\EikonDM.eik" under a
                    // WebstartPath of "C:\ws" becomes "C:\ws\pkg\EikonDM.eik".
                    eikonDMeikPath = Path.Combine(theEI.WebstartPath, eikonDMeikPath);
                    
                    if (File.Exists(eikonDMeikPath) == false)
                    {
                        logFileWriter.WriteLine("{0}\tError file not found: {1}", DateTime.Now.ToString(dateTimeFormat), eikonDMeikPath);
                        return FileNotFound;
                    }
                }
            }
            // 2.2 Downloading
            else
            {
                // Not specify EikonDM.eik
                if (eikonDMeikPath == "")
                {
                    DMfilename = "EikonDM.eik";
                    string fullPath = Path.Combine(theEI.WebstartPath, DMfilename);
                    logFileWriter.WriteLine("{0}\tLocate EikonDM.eik from http server {1}", DateTime.Now.ToString(dateTimeFormat), fullPath);

                    try
                    {
                        if (!string.IsNullOrWhiteSpace(theEI.ProxyUsername) || !string.IsNullOrWhiteSpace(theEI.ProxyPasswd))
                        {
                            dlManager2.SetProxy("", theEI.ProxyUsername, theEI.ProxyPasswd);
                        }
                        dlManager2.Cancel();
                        dlManager2.DownloadStarted += DownloadStarted;
                        dlManager2.DownloadCompleted += DownloadCompleted;
                        dlManager2.DownloadStopped += DownloadStopped;
                        dlManager2.DownloadProgress += DownloadProgress;
                        if (theEI.IsSilentMode)
                        {
                            dlManager2.SilentMode = true;
                        }

                        // The file is saved under the temp folder with the fixed name, so the
                        // local path can be rebuilt afterwards from DMfileDir and DMfilename.
                        dlManager2.Add(DMfilename, fullPath, DMfileDir);

                        autoEvent.Reset();
                        dlManager2.Start();
                        autoEvent.WaitOne();
                    }
                    catch (Exception ex)
                    {
                        logFileWriter.WriteLine("{0}\tDownload failed {1}", DateTime.Now.ToString(dateTimeFormat), ex.Message);
                        return DownloadFailed;
                    }
                }
                // Specify EikonDM.eik path, download to temp directory
                else
                {
                    // The download target keeps the file name from the given address; the address
                    // itself is the workflow's filename attribute.
                    DMfilename = Path.GetFileName(eikonDMeikPath);
                    logFileWriter.WriteLine("{0}\tDownload EikonDM.eik from http server: {1}",DateTime.Now.ToString(dateTimeFormat), eikonDMeikPath);

                    try
                    {
                        dlManager2.Cancel();
                        dlManager2.DownloadStarted += DownloadStarted;
                        dlManager2.DownloadCompleted += DownloadCompleted;
                        dlManager2.DownloadStopped += DownloadStopped;
                        dlManager2.DownloadProgress += DownloadProgress;
                        if (theEI.IsSilentMode)
                        {
                            dlManager2.SilentMode = true;
                        }

                        dlManager2.Add(DMfilename, eikonDMeikPath, DMfileDir);

                        autoEvent.Reset();
                        dlManager2.Start();
                        autoEvent.WaitOne();

                    }
                    catch (Exception ex)
                    {
                        logFileWriter.WriteLine("{0}\tDownload failed {1}", DateTime.Now.ToString(dateTimeFormat), ex.Message);
                        return DownloadFailed;
                    }
                }
                // Checked once after either branch, since both share the same stop flag.
                if (shouldContinue == false)
                {
                    logFileWriter.WriteLine("{0}\tDownload failed", DateTime.Now.ToString(dateTimeFormat));
                    return DownloadFailed;
                }
                // Replaces the remote address with the local copy that callEikonDM will unpack and
                // the cleanup will delete.
                eikonDMeikPath = Path.Combine(DMfileDir, DMfilename);
            }

            // Turns a relative path into an absolute one before it is logged and extracted.
            eikonDMeikPath = Path.GetFullPath(eikonDMeikPath);
            logFileWriter.WriteLine("{0}\tEikonDM path: {1}", DateTime.Now.ToString(dateTimeFormat), eikonDMeikPath);

            // END - STEP 1 - Download, extract EikonDM.eik

            // BEGIN - STEP 2 - Call EikonDM
            retVal = callEikonDM();
            // END - STEP 2 - Call EikonDM

            if (isEikonDMdownloaded)
            {
                // Temp copies are removed only when they were downloaded; a local workflow or
                // archive is left alone. A failed delete is logged as a warning and does not
                // change retVal.
                try
                {
                    File.Delete(eikonDMeikPath);
                    File.Delete(theEI.InstallWorkflowPath);
                }
                catch (Exception)
                {
                    logFileWriter.WriteLine("{0}\tWarning: Could not delete temp file.", DateTime.Now.ToString(dateTimeFormat));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Web install. Asks dlManager for the archive address based on platform, region and
        /// product, downloads the archive to the temp folder, forwards proxy and platform settings
        /// as EikonDM options and runs callEikonDM. Unlike the direct path, it reports each failure
        /// to installPage itself.
        /// </summary>
        private int executeWebInstall()
        {
            installPage.SetProgressText("Solneto Eikon is being installed...");

            installPage.StartProcessing(1, 1);

            string eikonDMurl = "";
            string eikonDMfilename = "";
            var folderPath = Path.GetTempPath();

            // 1. Get download url
            try
            {
                // Any one of server, user name or password is enough to configure the proxy.
                if (!string.IsNullOrWhiteSpace(theEI.ProxyUsername) || !string.IsNullOrWhiteSpace(theEI.ProxyPasswd) || !string.IsNullOrWhiteSpace(theEI.ProxyServerURL))
                {
                    dlManager.SetProxy(theEI.ProxyServerURL, theEI.ProxyUsername, theEI.ProxyPasswd);
                }
                // Blank settings default to PROD and AMERS2. Product is EIKON64 when OfficeTarget
                // contains "x64" (a case-sensitive Contains) and EIKON32 otherwise.
                DownloadManager.DownloadInfo info = new DownloadManager.DownloadInfo()
                {
                    Platform = string.IsNullOrWhiteSpace(theEI.PlatformConfig) ? "PROD" : theEI.PlatformConfig,
                    Region = string.IsNullOrWhiteSpace(theEI.Region) ? "AMERS2" : theEI.Region,
                    Product = theEI.OfficeTarget.Contains("x64") ? "EIKON64" : "EIKON32"
                };
                if (theEI.IsSilentMode)
                {
                    dlManager.SilentMode = true;
                }
                eikonDMurl = dlManager.GetEikonXmlUrl(info);
                // A blank address is handled like an exception: Error (-2), with the page marked
                // finished.
                if (String.IsNullOrWhiteSpace(eikonDMurl))
                {
                    logFileWriter.WriteLine("{0}\tError: could not get download URL for EikonDM.eik.", DateTime.Now.ToString(dateTimeFormat));
                    installPage.SetProgressText("Download failed.");
                    installPage.FinishExecution(Error);
                    return Error;
                }
                logFileWriter.WriteLine("{0}\tDownload URL: {1}", DateTime.Now.ToString(dateTimeFormat), eikonDMurl);
            }
            catch (Exception ex)
            {
                logFileWriter.WriteLine("{0}\tError: could not get download URL for EikonDM.eik.", DateTime.Now.ToString(dateTimeFormat));
                logFileWriter.WriteLine("{0}\tError: {1}", DateTime.Now.ToString(dateTimeFormat), ex.Message);
                installPage.SetProgressText("Download failed.");
                installPage.FinishExecution(Error);
                return Error;
            }

            // Download
            try
            {
                // The proxy is set again after Cancel, so the same settings apply to the transfer
                // itself.
                dlManager.Cancel();
                if (!string.IsNullOrWhiteSpace(theEI.ProxyUsername) || !string.IsNullOrWhiteSpace(theEI.ProxyPasswd) || !string.IsNullOrWhiteSpace(theEI.ProxyServerURL))
                {
                    dlManager.SetProxy(theEI.ProxyServerURL, theEI.ProxyUsername, theEI.ProxyPasswd);
                }
                dlManager.DownloadStarted += DownloadStarted;
                dlManager.DownloadCompleted += DownloadCompleted;
                dlManager.DownloadStopped += DownloadStopped;
                dlManager.DownloadProgress += DownloadProgress;
                if (theEI.IsSilentMode)
                {
                    dlManager.SilentMode = true;
                }

                // The local name is the last segment of the address. The archive therefore lands
                // at the temp folder plus that name, which is rebuilt below for extraction.
                eikonDMfilename = Path.GetFileName(eikonDMurl);
                dlManager.Add(eikonDMfilename, eikonDMurl, folderPath);


                autoEvent.Reset();
                dlManager.Start();
                autoEvent.WaitOne();
            }
            catch (Exception ex)
            {
                logFileWriter.WriteLine("{0}\tDownload failed {1}", DateTime.Now.ToString(dateTimeFormat), ex.Message);
                installPage.SetProgressText("Download failed.");
                installPage.FinishExecution(DownloadFailed);
                return DownloadFailed;
            }
            // Same stop check as the direct path, but here the page also receives DownloadFailed.
            if (shouldContinue == false)
            {
                logFileWriter.WriteLine("{0}\tDownload failed", DateTime.Now.ToString(dateTimeFormat));
                installPage.SetProgressText("Download failed.");
                installPage.FinishExecution(DownloadFailed);
                return DownloadFailed;
            }

            // Non-blank credentials that the download manager ended up using replace the
            // configured ones. This way the values forwarded to EikonDM below match those of the
            // download that worked.
            var username = dlManager.CurrentProxyUsername;
            var passwd = dlManager.CurrentProxyPassword;
            if (!string.IsNullOrWhiteSpace(username))
            {
                theEI.ProxyUsername = username;
            }
            if (!string.IsNullOrWhiteSpace(passwd))
            {
                theEI.ProxyPasswd = passwd;
            }

            // Each option is appended to EikonDMparam, which callEikonDM turns into the command
            // line. The password reaches the process but is masked in the log.
            if (!string.IsNullOrWhiteSpace(theEI.ProxyServerURL))
            {
                theEI.EikonDMparam.Add("_proxyServer=" + theEI.ProxyServerURL);
            }
            if (!string.IsNullOrWhiteSpace(theEI.ProxyUsername))
            {
                theEI.EikonDMparam.Add("_proxyUsername=" + theEI.ProxyUsername);
            }
            if (!string.IsNullOrWhiteSpace(theEI.ProxyPasswd))
            {
                theEI.EikonDMparam.Add("_proxyPassword=" + theEI.ProxyPasswd);
            }
            // Defaults are forwarded only when PlatformConfig is blank, and the region default
            // only within that case. Example: a blank PlatformConfig with Region "EMEA" adds only
            // _platformConfig=PROD; a set PlatformConfig adds neither.
            if (string.IsNullOrWhiteSpace(theEI.PlatformConfig))
            {
                theEI.EikonDMparam.Add("_platformConfig=PROD");
                if (string.IsNullOrWhiteSpace(theEI.Region))
                {
                    theEI.EikonDMparam.Add("_region=AMERS2");
                }
            }

            eikonDMeikPath = Path.Combine(folderPath, eikonDMfilename);

            // The archive is deleted after the run whatever the result; a failed delete only logs
            // a warning.
            int retVal = callEikonDM();
            try
            {
                File.Delete(eikonDMeikPath);
            }
            catch (Exception)
            {
                logFileWriter.WriteLine("{0}\tWarning: Could not delete temp file.", DateTime.Now.ToString(dateTimeFormat));
            }

            return retVal;
        }

        /// <summary>
        /// Download event handlers shared by both managers; they are attached just before each
        /// Start.
        /// </summary>
        private void DownloadStarted(object sender, EventArgs e)
        {
            logFileWriter.WriteLine("{0}\tDownload start", DateTime.Now.ToString(dateTimeFormat));
        }
        /// <summary>
        /// Releases the thread blocked in WaitOne without touching shouldContinue.
        /// </summary>
        private void DownloadCompleted(object sender, EventArgs e)
        {
            logFileWriter.WriteLine("{0}\tDownload complete", DateTime.Now.ToString(dateTimeFormat));
            autoEvent.Set();
        }
        /// <summary>
        /// Clears the flag before releasing the waiting thread, so the caller already sees it
        /// cleared when WaitOne returns.
        /// </summary>
        private void DownloadStopped(object sender, EventArgs e)
        {
            shouldContinue = false;
            if (progressPercent == "")
                logFileWriter.WriteLine("{0}\tDownload stop at 0%", DateTime.Now.ToString(dateTimeFormat));
            else
                logFileWriter.WriteLine("{0}\tDownload stop at {1}", DateTime.Now.ToString(dateTimeFormat), progressPercent);

            autoEvent.Set();
        }
        /// <summary>
        /// Forwards the percentage to the page as a sub-step out of 100 and keeps a text copy for
        /// the stop message. A null argument resets the text to "0%".
        /// </summary>
        private void DownloadProgress(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (e != null)
            {
                installPage.SetProgressValueSubStep(e.ProgressPercentage, 100);
                progressPercent = e.ProgressPercentage.ToString() + "%";
            }
            else
                progressPercent = "0%";
        }

        /// <summary>
        /// Unpacks eikonDMeikPath into a fresh folder, runs EikonDM.exe from it with the collected
        /// options and waits for it to exit. Returns ExtractEIKError, Error or the process exit
        /// code. The folder is removed once the process has ended or failed to start.
        /// </summary>
        private int callEikonDM()
        {
            int retVal = NoError;
            string EDMcalledByInstaller = "_calledByInstaller=1";
            string EDMcmdParam = "";
            string EDMlogParam = "";
            string ExtractedEikonDM = "";
            string ExtractedPath = "";
            string randomName = Path.GetRandomFileName();
            // GetRandomFileName gives a fresh random name, so each run unpacks into its own
            // EikonDM_ folder and does not collide with earlier ones.
            ExtractedPath = Path.Combine(Path.GetTempPath(), "EikonDM_" + randomName + "\\");
            if (Utilities.uncompress7zip(eikonDMeikPath, ExtractedPath) == false)
            {
                logFileWriter.WriteLine("{0}\tError while extracting EikonDM.eik", DateTime.Now.ToString(dateTimeFormat));
                installPage.SetProgressText("Extraction failed.");
                installPage.FinishExecution(ExtractEIKError);
                return ExtractEIKError;
            }

            logFileWriter.WriteLine("{0}\tThe extraction of EikonDM.eik is completed.", DateTime.Now.ToString(dateTimeFormat));

            // EikonDM.exe is looked for at the top level of the extracted folder. If it is absent,
            // Process.Start throws and the catch returns Error.
            ExtractedEikonDM = Path.Combine(ExtractedPath , "EikonDM.exe");

            // Eikon Deployment Manager
            if (theEI.EikonDMparam != null)
            {
                for (int i = 0; i < theEI.EikonDMparam.Count; i++)
                {
                    // Options are trimmed and joined by single spaces, with _calledByInstaller=1
                    // always last. Example: ["_proxyServer=p:8080", " _proxyPassword=x "] gives
                    // "_proxyServer=p:8080 _proxyPassword=x _calledByInstaller=1", while the log
                    // copy shows "_proxyPassword=****".
                    string EDMcmdOption = theEI.EikonDMparam[i].Trim();
                    EDMcmdParam = EDMcmdParam + EDMcmdOption + " ";
                    // The prefix match ignores case, so the password option is masked in the log
                    // whatever its capitalisation.
                    if (EDMcmdOption.StartsWith("_proxyPassword=", StringComparison.OrdinalIgnoreCase))
                        EDMlogParam = EDMlogParam + "_proxyPassword=**** ";
                    else
                        EDMlogParam = EDMlogParam + EDMcmdOption + " ";
                }
            }
            EDMcmdParam += EDMcalledByInstaller;
            EDMlogParam += EDMcalledByInstaller;
            logFileWriter.WriteLine("{0}\tCall Eikon Deployment Manager from: {1}", DateTime.Now.ToString(dateTimeFormat), ExtractedPath);
            logFileWriter.WriteLine("{0}\tParameter: {1}", DateTime.Now.ToString(dateTimeFormat), EDMlogParam);

            // The page is told the run finished with NoError before the process starts, whatever
            // the process later returns.
            installPage.FinishExecution(NoError);

            Process EDMprocess;
            try // Starting EIKon Deployment Manager
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = ExtractedEikonDM;
                // EikonDMparam
                startInfo.Arguments = EDMcmdParam;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Both streams are redirected and read asynchronously. No line handlers are
                // attached, so the text is discarded, but reading drains the pipes so the child
                // does not block on a full buffer.
                startInfo.RedirectStandardError = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                EDMprocess = Process.Start(startInfo);
                EDMprocess.BeginOutputReadLine();
                EDMprocess.BeginErrorReadLine();
                // WaitForExit has no timeout, so this call blocks until EikonDM ends. Its exit
                // code becomes the return value of the whole install.
                EDMprocess.WaitForExit();
                retVal = EDMprocess.ExitCode;
                EDMprocess.Dispose();
                logFileWriter.WriteLine("{0}\tEikon Deployment Manager return code {1}", DateTime.Now.ToString(dateTimeFormat), retVal);
            }
            catch (Exception e)
            {
                // The extracted folder is removed on both paths. If Delete itself throws here, the
                // exception leaves callEikonDM and is caught by Execute.
                Directory.Delete(ExtractedPath, true);
                logFileWriter.WriteLine("{0}\tError when calling EDM: {1}", DateTime.Now.ToString(dateTimeFormat), e.Message);
                return Error;
            }
            Directory.Delete(ExtractedPath, true);
            return retVal;
        }

        /// <summary>
        /// Separate entry point that only unpacks an .eik archive. The source comes from
        /// ExtractEikPath or, failing that, locateEikFile; the target comes from ExtractTargetDir
        /// or WebstartPath. Both have environment variables expanded. The method opens and closes
        /// the log itself and marks the page finished on every path.
        /// </summary>
        public int ExtractFile(MainWindow installPage)
        {
            int retVal = NoError;

            this.installPage = installPage;
            installPage.StartProcessing(1,1);

            beginLog();
            logFileWriter.WriteLine("{0}\tExtracting file", DateTime.Now.ToString(dateTimeFormat));

            string targetDirectory = theEI.ExtractTargetDir;
            string targetEik = theEI.ExtractEikPath;
            if (string.IsNullOrEmpty(targetEik))
            {
                targetEik = locateEikFile();
            }
            // Expansion comes before the existence check, so a value such as "%TEMP%\core.eik" is
            // resolved first.
            Utilities.ExpandEnvVariable(targetEik, ref targetEik);
            if (File.Exists(targetEik) == false)
            {
                // Check path relative to EikonInstaller install directory
                targetEik = Path.Combine(theEI.WebstartPath, targetEik);
                // A missing file is retried relative to WebstartPath. If that also fails, the page
                // gets ExtractEIKError while the method returns Error (-2).
                if (File.Exists(targetEik) == false)
                {
                    logFileWriter.WriteLine("{0}\tExtracting failed. File not found.", DateTime.Now.ToString(dateTimeFormat));
                    this.installPage.SetProgressText("Extraction failed.");
                    this.installPage.FinishExecution(ExtractEIKError);
                    logFileWriter.Dispose();
                    return Error;
                }
            }

            // 2. Extract EIK
            if (string.IsNullOrEmpty(targetDirectory))
            {
                targetDirectory = theEI.WebstartPath;
            }
            Utilities.ExpandEnvVariable(targetDirectory, ref targetDirectory);

            // locateEikFile returns an empty string when nothing is found; in that case the run
            // ends here before any extraction starts.
            if (string.IsNullOrWhiteSpace(targetEik))
            {
                this.installPage.SetProgressText("Extraction failed.");
                this.installPage.FinishExecution(ExtractEIKError);
                logFileWriter.Dispose();
                return Error;
            }

            try
            {
                if (string.IsNullOrEmpty(targetDirectory))
                {
                    targetDirectory = theEI.WebstartPath;
                }
                var filename = Path.GetFileName(targetEik);
                this.installPage.SetProgressText("Extracting file " + filename);

                logFileWriter.WriteLine("{0}\tFile path: {1}", DateTime.Now.ToString(dateTimeFormat), targetEik);
                logFileWriter.WriteLine("{0}\tTarget directory: {1}", DateTime.Now.ToString(dateTimeFormat), targetDirectory);

                var file = new FileInfo(targetEik);
                // Size in megabytes, used only to pace the progress bar.
                var size = file.Length / (1024f * 1024f);
                bool isextractcompleted = false;

                // Extraction runs on a pool task while this thread animates the bar. The flag
                // written by the task is read only after WaitAll, which guarantees the task has
                // finished.
                var extractingTask = Task.Factory.StartNew(() =>
                {
                    isextractcompleted = Utilities.uncompress7zip(targetEik, targetDirectory);
                });

                // Hack for progress bar
                var loopEstimate = (int)size;
                for (int i = 0; i < loopEstimate; i++)
                {
                    this.installPage.SetProgressValueSubStep(i, loopEstimate);
                    Thread.Sleep(800);
                    if (extractingTask.IsCompleted)
                        i += loopEstimate;
                }

                // Waits for extraction to actually finish, which may take longer than the loop. An
                // exception inside the task surfaces here as an AggregateException and goes to the
                // catch below.
                Task.WaitAll(extractingTask);

                if (!isextractcompleted)
                {
                    logFileWriter.WriteLine("{0}\tEikon Installer could not extract file.", DateTime.Now.ToString(dateTimeFormat));
                    this.installPage.SetProgressText("Extraction failed.");
                    this.installPage.FinishExecution(ExtractEIKError);
                    logFileWriter.Dispose();
                    return ExtractEIKError;
                }
            }
            catch (Exception e)
            {
                logFileWriter.WriteLine("{0}\tError: {1}", DateTime.Now.ToString(dateTimeFormat), e.Message);
                this.installPage.SetProgressText("Extraction failed.");
                this.installPage.FinishExecution(ExtractEIKError);
                logFileWriter.Dispose();
                return ExtractEIKError;
            }

            logFileWriter.WriteLine("{0}\tCompleted", DateTime.Now.ToString(dateTimeFormat));
            logFileWriter.Dispose();

            this.installPage.FinishExecution(NoError);
            return retVal;
        }

        /// <summary>
        /// Prefers archives whose names contain "core", then falls back to any .eik, searching
        /// WebstartPath and all its subfolders. Results are sorted so the pick does not depend on
        /// file-system order. Returns an empty string when nothing is found.
        /// </summary>
        private string locateEikFile()
        {
            string path = "";

            string[] results = Directory.GetFiles(theEI.WebstartPath, "*core*.eik", System.IO.SearchOption.AllDirectories);
            if (results.Length > 0)
            {
                Array.Sort(results);
                path = results[0];
            }
            else
            {
                // find .eik in all sub directories
                results = Directory.GetFiles(theEI.WebstartPath, "*.eik", System.IO.SearchOption.AllDirectories);
                if (results.Length > 0)
                {
                    Array.Sort(results); 
                    path = results[0];
                }
                else
                {
                    logFileWriter.WriteLine("{0}\tEikon Installer could not find an eik file to be extracted", DateTime.Now.ToString(dateTimeFormat));
                }
            }
            return path;
        }

        /// <summary>
        /// Opens logFilePath for appending in UTF-16 (Encoding.Unicode). If that fails, it switches
        /// to the temp-folder log and writes the original error there. It returns false only when
        /// the fallback also fails, in which case no new writer is opened.
        /// </summary>
        private bool beginLog()
        {
            bool isFileExisted = false;
            bool exception = false;
            string exceptionMessage = "";
            try
            {
                // Checked before opening, because the writer creates a missing file. The flag
                // decides whether a blank separator line is written.
                if (File.Exists(logFilePath))
                {
                    isFileExisted = true;
                }

                logFileWriter = new StreamWriter(logFilePath, true, Encoding.Unicode);
            }
            catch (UnauthorizedAccessException ue)
            {
                exception = true;
                exceptionMessage = ue.Message;
            }
            catch (Exception e)
            {
                exception = true;
                exceptionMessage = e.Message;
            }

            // The fallback path replaces the field, so later calls on this instance also log to
            // the temp folder.
            if (exception)
            {
                isFileExisted = false;

                logFilePath = Path.Combine(Path.GetTempPath(), "EikonInstaller.log");
                if (File.Exists(logFilePath))
                {
                    isFileExisted = true;
                }
                try
                {
                    logFileWriter = new StreamWriter(logFilePath, true, Encoding.Unicode);
                    // The error is flushed at once, so the reason for the switch reaches the file
                    // right away.
                    logFileWriter.WriteLine();
                    logFileWriter.WriteLine("Error: " + exceptionMessage);
                    logFileWriter.WriteLine("Change log file path to the default path : " + logFilePath);
                    logFileWriter.WriteLine();
                    logFileWriter.Flush();
                }
                catch (Exception)
                {
                    return false;
                }
            }

            // AutoFlush makes each log line reach the file as it is written rather than when the
            // writer is disposed.
            logFileWriter.AutoFlush = true;


            // A blank line separates this run from earlier entries in an existing file.
            if (isFileExisted)
            {
                logFileWriter.WriteLine();
            }
            return true;
        }
    }
}
