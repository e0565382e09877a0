/*
 * Checks a LAC folder. It first brings a PakServer marker file in line with the
 * COMMON.APPSERVER.ENABLED setting, then locates the folder (given, or the newest matching one in
 * the local cache) and reads products.xml. For each installed and pending KPAK it verifies the
 * path, the log file and the output files that log lists. Results go into static lists that the
 * final summary reads. Check returns 0 on success, 1 when no LAC folder is found, -1 without a
 * config provider, -2 when products.xml is missing, -3 when any KPAK is incorrect and -10 on an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Runtime.InteropServices;
using KobraProviderManager;
using CyvaVio.Core.Logs;
using CyvaVio.Core;
using System.Reflection;

namespace CyvaVio.Lac
{
    /// <summary>
    /// Instances are created only by Check, so CheckImpl always runs with the possibly
    /// console-wrapped log.
    /// </summary>
    class LacChecker
    {
        private readonly ISimpleLog _log;

        private const string SourceName = "LacChecker";

        /// <summary>
        /// Static and overwritten on every CheckImpl run, so concurrent checks would share them.
        /// </summary>
        private static string g_lacDirectory;
        private static string g_cacheDirectory;

        /// <summary>
        /// Used as an existence test for files and directories; the Win32 call returns
        /// INVALID_FILE_ATTRIBUTES, seen here as -1, when the path cannot be found or read.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        internal static extern int GetFileAttributes(string lpFileName);

        private LacChecker(ISimpleLog log)
        {
            _log = log;
        }

        internal static int Check(string lacDirectory, ISimpleLog log)
        {
            // lacutil.exe console only
            var entryAssm = Assembly.GetEntryAssembly();
            // The entry assembly can be null, for example when hosted from unmanaged code, so
            // console mode then stays off.
            if (entryAssm != null && entryAssm.GetName().FullName.IndexOf("lacutil", StringComparison.InvariantCultureIgnoreCase) >=0)
                g_consoleOutput = true;

            // Console mode is settled above, so a lacutil host also gets every log line on the
            // console through a ConsoleLogger.
            var theLog = ConsoleOutput ? new ConsoleLogger(log) : log;

            // The instance exists only for this call; results also live in the static lists.
            return new LacChecker(theLog).CheckImpl(lacDirectory);
            
        }

        /// <summary>
        /// Keys have the form "name-version". Both lists are cleared at the start of each CheckImpl
        /// and read by its summary.
        /// </summary>
        static private readonly List<string> g_failingKpaks = new List<string>();
        static private readonly List<string> g_correctKpaks = new List<string>();
        /// <summary>
        /// Its presence in the LAC folder marks content prepared while PakServer was enabled.
        /// </summary>
        static private string g_pakServerMagicFile = "pakserver.dat";
        /// <summary>
        /// Only ever set to true, so once a lacutil host is detected console mode stays on for the
        /// process.
        /// </summary>
        static private bool g_consoleOutput = false;

        /// <summary>
        /// Returns false when logFilePath is absent, the log file is missing, or any checked output
        /// file is missing. A missing or nonexistent KPAK path only logs. A missing name, version,
        /// clrVersion or url throws a NullReferenceException, which CheckImpl turns into -10.
        /// </summary>
        private bool ShowKpak(XElement kpakElt)
        {
            // remember whether this KPAK is correctly installed
            bool correct = true;

            // KPAK is in dark gray
            if (ConsoleOutput) 
                Console.ForegroundColor = ConsoleColor.DarkGray;

            // get and log the KPAK key
            string key = string.Format("{0}-{1}", kpakElt.Attribute("name").Value, kpakElt.Attribute("version").Value);
            // Color is set before each log call because ConsoleLogger writes the line to the
            // console during that call.
            _log.Log(LogSeverity.Debug, SourceName, string.Format("    KPAK : {0}", key));

            // get and log the CLR version
            _log.Log(LogSeverity.Debug, SourceName, string.Format("     CLR : {0}", kpakElt.Attribute("clrVersion").Value));

            // get and log the URL
            _log.Log(LogSeverity.Debug, SourceName, string.Format("     URL : {0}", kpakElt.XPathSelectElement("url").Value));

            // get and log installation data
            _log.Log(LogSeverity.Debug, SourceName, string.Format("     downloaded at {0}", kpakElt.Attribute("downloadTime")));
            _log.Log(LogSeverity.Debug, SourceName, string.Format("     installed at {0}", kpakElt.Attribute("installTime")));

            // get KPAK path - if any
            XElement pathElt = kpakElt.XPathSelectElement("path");
            // A KPAK without a path element is logged in red but not counted as incorrect.
            if (pathElt == null)
            {
                if (ConsoleOutput) Console.ForegroundColor = ConsoleColor.Red;
                _log.Log(LogSeverity.Debug, SourceName, string.Format("     path : NULL"));
                if (ConsoleOutput) Console.ForegroundColor = ConsoleColor.DarkGray;
            }
            else
            {
                // log the path and check its existence
                string kpakPath = pathElt.Value;
                if ( -1 == GetFileAttributes(kpakPath))
                {
                    if (ConsoleOutput) Console.ForegroundColor = ConsoleColor.Magenta;
                    _log.Log(LogSeverity.Warning, SourceName, string.Format("     path : '{0}' DOES NOT EXIST", kpakPath));
                    if (ConsoleOutput) Console.ForegroundColor = ConsoleColor.DarkGray;
                }
                else
                    _log.Log(LogSeverity.Info, SourceName, string.Format("     path : '{0}'", kpakPath));
            }

            // get KPAK log file - if any
            var logElt = kpakElt.XPathSelectElement("logFilePath");

            // Unlike a missing path, a missing log file entry marks the KPAK as incorrect.
            if (logElt == null)
            {
                if (ConsoleOutput) Console.ForegroundColor = ConsoleColor.Red;
                _log.Log(LogSeverity.Warning, SourceName, string.Format("     logFile : NULL"));
                correct = false;
                if (ConsoleOutput) Console.ForegroundColor = ConsoleColor.DarkGray;
            }
            else
            {
                // log the path and check its existence
                var logPath = logElt.Value;
                if (-1 == GetFileAttributes(logPath))
                {
                    if (ConsoleOutput) Console.ForegroundColor = ConsoleColor.Magenta;
                    _log.Log(LogSeverity.Warning, SourceName, string.Format("     logFile : '{0}' DOES NOT EXIST", logPath));
                    correct = false;
                    if (ConsoleOutput) Console.ForegroundColor = ConsoleColor.DarkGray;
                }
                else
                {
                    // The \\?\ long-path prefix is stripped before the file is logged and loaded;
                    // GetFileAttributes above accepted the prefixed form.
                    if (logPath.StartsWith("\\\\?\\"))
                        logPath = logPath.Substring(4);
                    _log.Log(LogSeverity.Debug, SourceName, string.Format("     logFile : '{0}'", logPath));
                    // A log file that cannot be parsed throws out of ShowKpak and ends the whole
                    // check with -10.
                    var logDoc = System.Xml.Linq.XDocument.Load(logPath);

                    // remember the current color
                    ConsoleColor logColor = ConsoleOutput ? Console.ForegroundColor : ConsoleColor.White;

                    // check the existence of every file listed in the log file
                    foreach (System.Xml.Linq.XElement fileElt in logDoc.XPathSelectElements("//outputFiles/file"))
                    {
                        // reference file path
                        string refPath = fileElt.Attribute("path").Value;

                        // do not check DLLs unless explicitly asked. Notably in order to not fail on missing pdb
                        if (ConsoleOutput || !refPath.EndsWith(".dll", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // check existence
                            if (-1 != GetFileAttributes(refPath))
                            {
                                if (ConsoleOutput) Console.ForegroundColor = ConsoleColor.Green;
                                // Outside console mode only non-DLL files reach this check, so a
                                // missing .dll or its pdb never fails a service-side check.
                                _log.Log(LogSeverity.Debug, SourceName, string.Format("      OK '{0}'", refPath));
                            }
                            else
                            {
                                if (ConsoleOutput) Console.ForegroundColor = ConsoleColor.Red;
                                _log.Log(LogSeverity.Warning, SourceName, string.Format("      MISSING '{0}'", refPath));
                                correct = false;
                            }
                        }
                    }

                    // Restores the color captured before the loop, which each file check overwrote
                    // with green or red.
                    if (ConsoleOutput) Console.ForegroundColor = logColor;
                }
            }
            // Each call adds the key to exactly one list. A KPAK listed both as installed and
            // pending is counted twice.
            if (correct)
            {
                g_correctKpaks.Add(key);
            }
            else
            {
                g_failingKpaks.Add(key);
            }
            return correct;
        }

        /// <summary>
        /// Uses &amp;= rather than &amp;&amp;, so every KPAK is still shown and listed after the
        /// first failure. A product with no KPAKs counts as correct.
        /// </summary>
        private bool ShowProduct(XElement productElt)
        {
            bool correct = true;

            // Product is in dark yellow
            if (ConsoleOutput) 
                Console.ForegroundColor = ConsoleColor.DarkYellow;

            // log the product id
            _log.Log(LogSeverity.Debug, SourceName, string.Format("  Product : {0}", productElt.Attribute("id").Value));

            // get installed and pending KPAKs
            var installed = productElt.XPathSelectElements("kpaks/installed/kpak");
            // Count() runs the XPath query once for the count, and the foreach below runs it
            // again.
            _log.Log(LogSeverity.Debug, SourceName, string.Format("  Installed KPAKs : {0}", installed.Count()));

            // go through installed KPAK
            foreach (XElement kpakElt in installed)
                correct &= ShowKpak(kpakElt);

            // get KPAKs
            var pending = productElt.XPathSelectElements("kpaks/pending/kpak");

            // product is in dark yellow
            if (ConsoleOutput) 
                Console.ForegroundColor = ConsoleColor.DarkYellow;

            // Color is reset to dark yellow because the installed KPAKs left it dark gray or
            // another status color.
            _log.Log(LogSeverity.Debug, SourceName, string.Format("  Pending KPAKs : {0}", pending.Count()));

            // go through pending KPAKs
            foreach (XElement kpakElt in pending)
                correct &= ShowKpak(kpakElt);

            return correct;
        }

        public static bool ConsoleOutput
        {
            get
            {
                return g_consoleOutput;
            }
        }

        /// <summary>
        /// Timing starts here so every result message reports the total check duration, including
        /// the PakServer cleanup.
        /// </summary>
        private int CheckImpl(string lacDirectory)
        {
            var timeRef = DateTime.Now;

            // get config provider
            IKobraPropertyProvider provider = new KobraConfigProvider(_log).GetConfigProvider();
            // Without configuration nothing is checked; the provider lookup has already logged
            // why.
            if (null == provider)
            {
                return -1;
            }

            //--------------------

            bool hasAppserver = false, isAppserverEnabled = false;
            string enabledValue;
            // The setting only needs to exist for the PakServer logic to run. An unparseable value
            // such as "1" leaves isAppserverEnabled false, because bool.TryParse accepts only true
            // or false in any case.
            if (provider != null && provider.TryGetPropertyValue("COMMON.APPSERVER.ENABLED", out enabledValue))
            {
                hasAppserver = true;
                bool.TryParse(enabledValue, out isAppserverEnabled);
            }

            _log.Log(LogSeverity.Info, SourceName, "LAC Checker is starting...");

            if (hasAppserver)
            {
                try
                {
                    _log.Log(LogSeverity.Debug, SourceName, "PakServer is " + (isAppserverEnabled ? "enabled" : "disabled"));

                    string magicFilePath = Path.Combine(lacDirectory, g_pakServerMagicFile);

                    // Enabled: an existing folder without the marker is emptied and gets a new
                    // marker. A missing folder is created with a marker. A folder that already has
                    // the marker is left alone.
                    if (isAppserverEnabled)
                    {
                        bool doRefresh = false;
                        if (Directory.Exists(lacDirectory))
                        {
                            bool isFreshLac = false;
                            if (!File.Exists(magicFilePath))
                            {
                                _log.Log(LogSeverity.Info, SourceName, "PakServer is enabled, cleaning previous LAC content.");
                                // 250 ms stays within IOHelper's 1 s limit. The LAC root itself is
                                // kept, so the marker can be written into it.
                                IOHelper.EmptyDirectory(lacDirectory, 250);
                                isFreshLac = true;
                            }
                            if (isFreshLac)
                                doRefresh = true;
                        }
                        else
                            doRefresh = true;
                        if (doRefresh)//Refresh LAC - Fresh one.
                        {
                            _log.Log(LogSeverity.Debug, SourceName, "Creating PakServer magic file.");
                            if (!Directory.Exists(lacDirectory))
                                Directory.CreateDirectory(lacDirectory);

                            // File.CreateText overwrites any existing file at that path.
                            using (var sw = File.CreateText(magicFilePath))
                            {
                                sw.WriteLine("Enabled on {0}", DateTime.Now);
                                sw.WriteLine("Do not remove this file !");
                                sw.Flush();
                                sw.Close();
                            }
                        }
                    }
                    else
                    {
                        // Disabled: the marker's presence shows the content came from PakServer.
                        // Emptying the folder also deletes the marker, because all files in the
                        // root are removed.
                        if (Directory.Exists(lacDirectory) && File.Exists(magicFilePath))
                        {
                            _log.Log(LogSeverity.Debug, SourceName, "Deleting PakServer magic file.");
                            //If there is no Directory, this is a fresh deploy - has to be installed.
                            _log.Log(LogSeverity.Info, SourceName, "PakServer is disabled, cleaning previous LAC content.");
                            IOHelper.EmptyDirectory(lacDirectory, 250);
                        }
                    }
                }
                catch (Exception e)
                {
                    // The failure is only logged and the check continues with whatever content
                    // remains.
                    _log.Log(LogSeverity.Error, SourceName, string.Format("PakServer operation has failed. LAC folder \"{0}\" is compromised. Exception details: {1} {2}.", lacDirectory, e.GetType().Name, e.Message));
                }
            }
            else
            {
                _log.Log(LogSeverity.Debug, SourceName, "PakServer setting is ignored.");
            }

            //--------------------

            // clear KPAK lists
            g_failingKpaks.Clear();
            // Required because the lists are static and would otherwise carry keys from a previous
            // check.
            g_correctKpaks.Clear();

            // Console output is dark green
            if (ConsoleOutput) 
                Console.ForegroundColor = ConsoleColor.DarkGreen;

            // LAC path given?
            if (!string.IsNullOrEmpty(lacDirectory))
            {
                // The cache directory is taken two levels above the given folder. For example,
                // C:\a\b\KLIC gives C:\a; at a drive root it stops early.
                g_lacDirectory = lacDirectory;
                DirectoryInfo lacInfo = new DirectoryInfo(g_lacDirectory);
                if (null != lacInfo.Parent)
                    lacInfo = lacInfo.Parent;
                if (null != lacInfo.Parent)
                    lacInfo = lacInfo.Parent;
                g_cacheDirectory = lacInfo.FullName;
                _log.Log(LogSeverity.Info, SourceName, string.Format("LAC folder is '{0}'.", lacDirectory));
            }
            else
            {
                // get cache directory
                g_cacheDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CyvaVio");
                // The base is the user's LocalApplicationData\CyvaVio folder, refined below to a
                // TRD7 or TRD 6 Cache subfolder.
                _log.Log(LogSeverity.Info, SourceName, string.Format("Looking for cache folder in '{0}'.", g_cacheDirectory));

                // Prefers the "TRD7" cache and falls back to "TRD 6"; when that does not exist
                // either, no LAC folder is found.
                if (Directory.Exists(Path.Combine(g_cacheDirectory, "TRD7")))
                {
                    g_cacheDirectory = Path.Combine(Path.Combine(g_cacheDirectory, "TRD7"), "Cache");
                }
                else
                {
                    g_cacheDirectory = Path.Combine(Path.Combine(g_cacheDirectory, "TRD 6"), "Cache");
                }

                // find the most recent LAC
                Func<string, bool> checkUserFolder = name =>
                {
                    // Matching is on the uppercased last path segment, so "paxtra01" and "SL1x"
                    // both qualify.
                    var folderName = Path.GetFileName(name).ToUpper();
                    return folderName.StartsWith("PAXTRA") || folderName.StartsWith("SL1");
                };
                // Newest last write time comes first. A missing cache folder yields an empty
                // sequence instead of an exception.
                var lacs = (Directory.Exists(g_cacheDirectory) ? Directory.GetDirectories(g_cacheDirectory) : new string[0]).Where(checkUserFolder).OrderByDescending(e => Directory.GetLastWriteTime(e));

                //check and log for no lac directory
                if (lacs.Count() == 0)
                {
                    // Returns early, so the finally block below does not run and the color is
                    // reset here.
                    _log.Log(LogSeverity.Error, SourceName, string.Format("No LAC folder found (check duration is {0} ms).", (DateTime.Now - timeRef).TotalMilliseconds));
                    if (ConsoleOutput)
                        Console.ResetColor();
                    return 1;
                }

                // The LAC is the KLIC subfolder of the newest matching folder, whether or not KLIC
                // exists; that is checked next.
                g_lacDirectory = Path.Combine(lacs.First(), "KLIC");
                _log.Log(LogSeverity.Info, SourceName, string.Format("LAC folder is '{0}'.", g_lacDirectory));
            }

            // get concatenated products file
            string productsPath = Path.Combine(g_lacDirectory, "products.xml");
            // A LAC folder that does not exist counts as no LAC folder.
            if (!File.Exists(productsPath))
            {
                // A missing products.xml leads to one of three outcomes: 1 when the folder is
                // absent, 0 when it has no subfolders, or -2 otherwise.
                if (!Directory.Exists(g_lacDirectory))
                {
                    _log.Log(LogSeverity.Error, SourceName, string.Format("No LAC folder found (check duration is {0} ms).", (DateTime.Now - timeRef).TotalMilliseconds));
                    if (ConsoleOutput)
                        Console.ResetColor();
                    return 1;
                }

                // valid if there were no product (maybe bootstrap cleared before to write anything)
                if (Directory.GetDirectories(g_lacDirectory).Count() == 0)
                {
                    // Only subdirectories are counted, so loose files such as the PakServer marker
                    // still count as an empty LAC, reported as a success at Warning level.
                    if (ConsoleOutput)
                        Console.ForegroundColor = ConsoleColor.Green;
                    _log.Log(LogSeverity.Warning, SourceName, string.Format("Check succeeded  (duration is {0} ms). LAC is empty.", (DateTime.Now - timeRef).TotalMilliseconds));
                    if (ConsoleOutput) 
                        Console.ResetColor();
                    return 0;
                }
                
                if (ConsoleOutput) 
                    Console.ForegroundColor = ConsoleColor.Red;
                _log.Log(LogSeverity.Error, SourceName, string.Format("file 'products.xml' not found (check duration is {0} ms).", (DateTime.Now - timeRef).TotalMilliseconds));
                if (ConsoleOutput) 
                    Console.ResetColor();
                // Subfolders exist, so products were written but their index is missing.
                return -2;
            }

            try
            {
                // load products
                var productsDoc = System.Xml.Linq.XDocument.Load(productsPath);
                _log.Log(LogSeverity.Info, SourceName, string.Format("Loading file '{0}'.", productsPath));
                // The path is relative to the document, so only product elements under a root
                // element named products are found.
                var products = productsDoc.XPathSelectElements("products/product");

                _log.Log(LogSeverity.Info, SourceName, string.Format(" Products : {0}", products.Count()));

                // Uses &= so every product is shown even after one fails.
                bool correct = true;

                // browse products
                foreach (XElement productElt in products)
                    correct &= ShowProduct(productElt);

                if (ConsoleOutput)
                    Console.WriteLine();
                if (correct)
                {
                    if (ConsoleOutput)
                        Console.ForegroundColor = ConsoleColor.Green;
                    var sb = new StringBuilder("Check succeeded (duration is ");
                    sb.Append((DateTime.Now - timeRef).TotalMilliseconds);
                    sb.Append(" ms). ");
                    // Success lists every correctly deployed KPAK, or "No KPAK found." when there
                    // were none.
                    sb.Append(KpakInfoMessage(g_correctKpaks.ToArray(), "correctly"));
                    _log.Log(LogSeverity.Info, SourceName, sb.ToString());
                    return 0;
                }

                if (ConsoleOutput)
                    Console.ForegroundColor = ConsoleColor.Red;
                var logsb = new StringBuilder("Check failed (duration is ");
                logsb.Append((DateTime.Now - timeRef).TotalMilliseconds);
                logsb.Append(" ms). ");
                logsb.Append(KpakInfoMessage(g_failingKpaks.ToArray(), "incorrectly"));
                // On failure, the correct KPAKs are added after the failing ones only when there
                // are any.
                if (g_correctKpaks.Count > 0)
                {
                    logsb.Append(" ");
                    logsb.Append(KpakInfoMessage(g_correctKpaks.ToArray(), "correctly"));
                }
                _log.Log(LogSeverity.Error, SourceName, logsb.ToString());
                // Like the success path, this return still runs the finally block that resets the
                // console color.
                return -3;
            }
            catch (Exception exc)
            {
                if (ConsoleOutput)
                {
                    Console.WriteLine();
                    Console.ForegroundColor = ConsoleColor.Red;
                }
                _log.Log(LogSeverity.Error, SourceName, string.Format("Check failed (duration is {2} ms). {0} {1}.", exc.GetType().Name, exc.Message, (DateTime.Now - timeRef).TotalMilliseconds));
                // Any parse or NullReferenceException from the nested Show methods lands here with
                // the exception type and message.
                return -10;
            }
            finally
            {
                if (ConsoleOutput)
                    Console.ResetColor();
            }
        }

        /// <summary>
        /// Example: ["A-1","B-2"] with "correctly" gives "2 KPAKs [A-1;B-2] have been correctly
        /// deployed."; a single key uses "KPAK" and "has been", and an empty array gives "No KPAK
        /// found."
        /// </summary>
        private static string KpakInfoMessage(string[] kpaks, string qualifier)
        {
            var sb = new StringBuilder();

            if (kpaks.Length == 0)
                sb.Append("No KPAK found.");
            else
            {
                sb.Append(kpaks.Length);
                sb.Append(" KPAK");
                if (kpaks.Length > 1)
                    sb.Append("s [");
                else
                    sb.Append(" [");
                sb.Append(string.Join(";", kpaks));
                sb.Append("] ");
                if (kpaks.Length > 1)
                    sb.Append("have been ");
                else
                    sb.Append("has been ");
                sb.Append(qualifier);
                sb.Append(" deployed.");
            }

            return sb.ToString();
        }



        #region Internal Classes

        // Console override for LacChecker
        private class ConsoleLogger : ISimpleLog
        {
            /// <summary>
            /// The wrapped log receives every message first; the console copy follows.
            /// </summary>
            private readonly ISimpleLog _source;

            public ConsoleLogger(ISimpleLog source)
            {
                _source = source;
            }

            public void Log(LogSeverity severity, string sourceName, object message)
            {
                _source.Log(severity, sourceName, message);
                // Writes every message regardless of severity, in the console color the caller set
                // just before logging.
                Console.WriteLine(message);
            }
        }

        #endregion

    }
}
