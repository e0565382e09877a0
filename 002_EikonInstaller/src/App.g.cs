#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;

namespace EikonInstaller {
    
    
    /// <summary>
    /// App
    /// </summary>
    public class App : System.Windows.Application {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string commandLineSplitSymbol = ";";
            string pattern = @"[ ]+(?=([^""]*""[^""]*"")*[^""]*$)";
            string[] arrCommandLines = null;
            var commands = System.Text.RegularExpressions.Regex.Replace(Environment.CommandLine, pattern, commandLineSplitSymbol, System.Text.RegularExpressions.RegexOptions.Compiled).Split(new[] { commandLineSplitSymbol }, StringSplitOptions.RemoveEmptyEntries).ToList();

            if (commands.Count > 1)
            {
                if (commands.First().IndexOf("EikonInstaller", StringComparison.OrdinalIgnoreCase) >= 0)
                    commands.RemoveAt(0);
                arrCommandLines = commands.ToArray();
            }
            var theEI = new Installer();
            int exitCode = 0;
            List<string> paramforEikonDM = new List<string>();
            if (arrCommandLines != null)
            {
                try
                {
                    AnalyseParameters(arrCommandLines, theEI, ref paramforEikonDM);
                }
                catch (Exception)
                {
                    // A switch that cannot be handled ends the run with the installer's Error code.
                    Terminate(-2);
                    return;
                }
                theEI.EikonDMparam = paramforEikonDM;
                if (theEI.IsHelpPage)
                {
                    HelpWindow hw = new HelpWindow();
                    hw.ShowDialog();
                }
                else
                {
                    InstallCommand iCmd = new InstallCommand(theEI);

                    if (!theEI.IsExtractEik)
                    {                        
                        if (!theEI.IsSilentMode && string.IsNullOrWhiteSpace(theEI.InstallWorkflowPath))
                        {
                            MainWindow iWin = new MainWindow();
                            iWin.Initialize(iCmd);
                            iWin.display();
                            exitCode = iWin.getExitCode();                            
                        }
                        else
                        {
                           exitCode =  iCmd.Execute(new MainWindow());
                        }
                    }
                    else
                    {
                        if (theEI.IsSilentMode)
                        {
                            exitCode = iCmd.ExtractFile(new MainWindow());
                        }
                        else
                        {
                            MainWindow iWin = new MainWindow();
                            iWin.Initialize(iCmd);
                            iWin.displayExtraction();
                            exitCode = iWin.getExitCode();
                        }
                    }
                }
            }
            Terminate(exitCode);

        }

        /// <summary>
        /// Terminate the setup
        /// </summary>
        /// <param name="errorCode"></param>
        private void Terminate(int errorCode)
        {
            if (Current != null)
            {
                Current.Shutdown(errorCode);
            }
        }
        /// <summary>
        /// Analysing the input parameters
        /// </summary>
        /// <param name="cmdLines"></param>
        /// <param name="theEI"></param>
        /// <returns></returns>
        private bool AnalyseParameters(string[] cmdLines, Installer theEI, ref List<string> paramforEikonDM)
        {
            
            bool isInstallWorkflow = false;
            bool containInstallWorkflow = false;
            for (int i = 0; i < cmdLines.Length; i++)
            {
                if (cmdLines[i].StartsWith("/COMMAND", StringComparison.OrdinalIgnoreCase))
                {
                    cmdLines[i] = System.Text.RegularExpressions.Regex.Replace(cmdLines[i], "/COMMAND=", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }
                var currentParam = cmdLines[i].Trim();
                if (currentParam.Equals("/help", StringComparison.OrdinalIgnoreCase) || currentParam.Equals("/?", StringComparison.OrdinalIgnoreCase) || currentParam.Equals("/h", StringComparison.OrdinalIgnoreCase) || currentParam.Equals("-help", StringComparison.OrdinalIgnoreCase) || currentParam.Equals("-?", StringComparison.OrdinalIgnoreCase) || currentParam.Equals("-h", StringComparison.OrdinalIgnoreCase))
                {
                    theEI.IsHelpPage = true;
                    return true;
                }
                else if (currentParam.Equals("/silent", StringComparison.OrdinalIgnoreCase) || currentParam.Equals("_silentmode=1", StringComparison.OrdinalIgnoreCase) || currentParam.Equals("/s", StringComparison.OrdinalIgnoreCase) || currentParam.Equals("/silent=1", StringComparison.OrdinalIgnoreCase))
                {
                    theEI.IsSilentMode = true;
                    paramforEikonDM.Add("_silentMode=1");
                }
                else if (currentParam.Equals("/noinstall", StringComparison.OrdinalIgnoreCase) || currentParam.Equals("/noinstall=1", StringComparison.OrdinalIgnoreCase) || currentParam.StartsWith("/extract", StringComparison.OrdinalIgnoreCase))
                {
                    theEI.IsExtractEik = true;
                    if (currentParam.StartsWith("/extract=", StringComparison.OrdinalIgnoreCase))
                    {
                        string[] words = cmdLines[i].Split('=');
                        string lastValue = words[words.Length - 1].Trim(new Char[] { '\"' });
                        Utilities.ExpandEnvVariable(lastValue, ref lastValue);
                        try
                        {
                            if (lastValue.EndsWith(".eik"))
                            {
                                theEI.ExtractEikPath = lastValue;
                            }
                            else
                            {
                                theEI.ExtractTargetDir = lastValue;
                            }
                        }
                        catch (Exception)
                        {
                            theEI.ExtractTargetDir = "";
                            theEI.ExtractEikPath = "";
                        }
                    }
                }
                else if (currentParam.StartsWith("@", StringComparison.OrdinalIgnoreCase))
                {
                    string[] arrs = null;
                    if (!loadConfigini(currentParam, ref arrs, theEI, ref paramforEikonDM))
                    {
                        throw new IOException("Could not read the switches from " + currentParam);
                    }

                }
                else if (currentParam.StartsWith("_webStartPath", StringComparison.OrdinalIgnoreCase))
                {
                    if (String.IsNullOrEmpty(theEI.WebstartPath))
                    {
                        string[] words = currentParam.Split('=');
                        theEI.WebstartPath = words[words.Length - 1].Trim(new Char[] { '\"' });
                        try
                        {
                            string[] direct_workflowpath = Directory.GetFiles(theEI.WebstartPath, "DirectWorkflow.xml", SearchOption.TopDirectoryOnly);
                            if (direct_workflowpath.Length > 0 && string.IsNullOrEmpty(theEI.InstallWorkflowPath))
                            {
                                theEI.InstallWorkflowPath = direct_workflowpath[0];
                            }
                        }
                        catch (Exception)
                        {
                            theEI.InstallWorkflowPath = "";
                        }
                    }
                    paramforEikonDM.Add(cmdLines[i]);
                }

                else if (currentParam.StartsWith("_InstallWorkflow", StringComparison.OrdinalIgnoreCase))
                {
                    isInstallWorkflow = true;
                    if (currentParam.StartsWith("_InstallWorkflow", StringComparison.CurrentCulture))
                    {
                        containInstallWorkflow = true;
                    }
                    string[] words = currentParam.Split('=');
                    theEI.InstallWorkflowPath = words[words.Length - 1].Trim(new Char[] { '\"' });
                    string envvar = "";
                    Utilities.ExpandEnvVariable(theEI.InstallWorkflowPath, ref envvar);
                    theEI.InstallWorkflowPath = envvar;
                    if (!(theEI.InstallWorkflowPath.StartsWith("http", StringComparison.OrdinalIgnoreCase)))
                    {
                        try
                        {
                            if (File.GetAttributes(theEI.InstallWorkflowPath).HasFlag(FileAttributes.Directory))
                            {
                                theEI.WebstartPath = theEI.InstallWorkflowPath;
                                string[] direct_workflowpath = Directory.GetFiles(theEI.WebstartPath, "DirectWorkflow.xml", SearchOption.TopDirectoryOnly);
                                if (direct_workflowpath.Length > 0)
                                {
                                    theEI.InstallWorkflowPath = direct_workflowpath[0];
                                }
                                else
                                {
                                    theEI.InstallWorkflowPath = "";
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }


                }

                else if (currentParam.StartsWith("/d=", StringComparison.OrdinalIgnoreCase) || currentParam.StartsWith("/to=", StringComparison.OrdinalIgnoreCase))
                {
                    string[] words = currentParam.Split('=');
                    theEI.ExtractTargetDir = words[words.Length - 1].Trim(new Char[] { '\"' });
                    string envvar = "";
                    Utilities.ExpandEnvVariable(theEI.ExtractTargetDir, ref envvar);
                    theEI.ExtractTargetDir = envvar;
                }
                else if (currentParam.StartsWith("_logfilepath=", StringComparison.OrdinalIgnoreCase))
                {
                    string logfilepath = "";
                    string[] words = currentParam.Split('=');
                    logfilepath = words[words.Length - 1].Trim(new Char[] { '\"' });
                    Utilities.ExpandEnvVariable(logfilepath, ref logfilepath);
                    theEI.LogFilePath = logfilepath;

                    if (!Directory.Exists(theEI.LogFilePath))
                    {
                        Directory.CreateDirectory(theEI.LogFilePath);
                    }
                    paramforEikonDM.Add(cmdLines[i]);
                }
                else if (currentParam.StartsWith("_useupdateproxy=", StringComparison.OrdinalIgnoreCase))
                {
                    string[] words = currentParam.Split('=');
                    theEI.CustomUpdateProxy = words[words.Length - 1].Trim(new Char[] { '\"' });
                    theEI.CustomUpdateProxy = theEI.CustomUpdateProxy.Replace(":8080", "");
                    paramforEikonDM.Add(cmdLines[i]);
                }
                else if (currentParam.StartsWith("_platformconfig=", StringComparison.OrdinalIgnoreCase))
                {
                    string[] words = currentParam.Split('=');
                    theEI.PlatformConfig = words[words.Length - 1].Trim(new Char[] { '\"' }).ToLowerInvariant();
                    paramforEikonDM.Add(cmdLines[i]);
                }

                else if (currentParam.StartsWith("_exceltarget=", StringComparison.OrdinalIgnoreCase))
                {
                    string[] words = currentParam.Split('=');
                    theEI.OfficeTarget = words[words.Length - 1].Trim(new Char[] { '\"' }).ToLowerInvariant();
                    paramforEikonDM.Add(cmdLines[i]);
                }
                else if (currentParam.StartsWith("_region=", StringComparison.OrdinalIgnoreCase))
                {
                    string[] words = currentParam.Split('=');
                    theEI.Region = words[words.Length - 1].Trim(new Char[] { '\"' }).ToLowerInvariant();
                    paramforEikonDM.Add(cmdLines[i]);
                }
                else if (currentParam.StartsWith("_proxyserver=", StringComparison.OrdinalIgnoreCase))
                {
                    string[] words = currentParam.Split('=');
                    theEI.ProxyServerURL = words[words.Length - 1].Trim(new Char[] { '\"' });
                }
                else if (currentParam.StartsWith("_proxyusername=", StringComparison.OrdinalIgnoreCase))
                {
                    string[] words = currentParam.Split('=');
                    theEI.ProxyUsername = words[words.Length - 1].Trim(new Char[] { '\"' });
                }
                else if (currentParam.StartsWith("_proxypassword=", StringComparison.OrdinalIgnoreCase))
                {
                    string[] words = currentParam.Split('=');
                    theEI.ProxyPasswd = words[words.Length - 1].Trim(new Char[] { '\"' });
                }
                else
                {
                    paramforEikonDM.Add(cmdLines[i]);
                }
            }
            try
            {
                if (paramforEikonDM.Count(cmd => { return cmd.StartsWith("_execute"); }) == 0 && !theEI.IsExtractEik)
                {
                    paramforEikonDM.Add("_execute=INSTALL");
                }
            }
            catch (Exception)
            {
            }

            if (isInstallWorkflow)
            {
                // Take care of relative path
                if (!(theEI.InstallWorkflowPath.StartsWith("http", StringComparison.OrdinalIgnoreCase)) && !Path.IsPathRooted(theEI.InstallWorkflowPath))
                {
                    theEI.InstallWorkflowPath = Path.Combine(theEI.WebstartPath, theEI.InstallWorkflowPath);
                    theEI.InstallWorkflowPath = Path.GetFullPath(theEI.InstallWorkflowPath);
                }

                if (containInstallWorkflow)
                {
                    paramforEikonDM.Add("_InstallWorkflow=\"" + theEI.InstallWorkflowPath + "\"");
                }
                else
                {
                    paramforEikonDM.Add("_installWorkflow=\"" + theEI.InstallWorkflowPath + "\"");
                }


            }
            return true;


        }

        private bool loadConfigini(string filepath, ref string[] cmdLines, Installer theEI, ref List<string> paramforEikonDM)
        {
            if (filepath.StartsWith("@", StringComparison.OrdinalIgnoreCase))
            {
                filepath = filepath.Substring(1);
                filepath = filepath.Trim(new Char[] { '\"' });
            }
            string istype = "file";
            if (!File.Exists(filepath))
            {
                if (Utilities.URLExists(filepath))
                {
                    istype = "url";
                }
                else
                {
                    return false;
                }
            }
            try
            {
                string[] arr;
                if (istype == "url")
                {
                    WebClient wc = new WebClient();
                    string result = wc.DownloadString(filepath);

                    arr = result.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                }
                else
                {
                    arr = File.ReadAllLines(filepath);
                }
                if (arr.Length > 0 && AnalyseParameters(arr, theEI, ref paramforEikonDM))
                {
                    return true;
                }
                return false;

            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            
            #line 5 "..\..\App.xaml"
            this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main() {
            EikonInstaller.App app = new EikonInstaller.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

#pragma warning restore 1591
