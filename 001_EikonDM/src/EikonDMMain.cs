/*
 * Runs the application's startup sequence. It initializes CpDumpWrapper, parses the command line
 * into Parameters and builds the helper utilities. It connects the library helper and attaches an
 * assembly resolver to the current AppDomain before running EikonDMStarter. A
 * FileNotFoundException from the starter is written to a log file and becomes error code -2.
 * Afterwards the helper is disconnected, CpDumpWrapper is terminated and the WPF application shuts
 * down with the resulting code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Xml;
using EikonDM.Interfaces;
using EikonDM.Utilities;
using EikonDM.Assemblies;
using TR.EikonDM;

namespace EikonDM
{
  internal class EikonDMMain
  {
    /// <summary>
    /// Created on first access to Instance and reused afterwards; the private constructor leaves
    /// Instance as the only way to obtain it.
    /// </summary>
    private static EikonDMMain _instance;
    public static EikonDMMain Instance
    {
      get
      {
        return _instance ?? (_instance = new EikonDMMain());
      }
    }

    private EikonDMMain()
    {
    }

    private int StartEikonDMStarter()
    {
      var eikonDMStarter = new EikonDMStarter();
      return eikonDMStarter.Start();
    }

    private void Terminate(int errorCode)
    {            
      // Without a running WPF Application the error code is simply dropped and nothing shuts down
      // here.
      if (Application.Current != null)
      {
        Application.Current.Shutdown(errorCode);
      }
    }

    public void Start()
    {
      CpDumpWrapper.Init(Assembly.GetEntryAssembly().Location, Environment.CommandLine);

      var parameters = new Parameters(Environment.CommandLine);
      var assemblyTools = new AssemblyTools();
      var xmlUtilities = new XmlUtilities();
      var fileUtilities = new FileUtilities();

      var eikonLibraryHelper = new Update.EikonLibraryHelper(parameters);
      if (eikonLibraryHelper.NeedUpdate)
      {
        // Registered with ObjectManager only when an update is needed, but Connect below runs in
        // every case.
        ObjectManager.Instance.AssociateTypeWithObject(typeof(IEikonLibraryHelper), eikonLibraryHelper);        
      }
      eikonLibraryHelper.Connect();
      
      var assemblyResolver = new AssemblyResolver(parameters, assemblyTools, xmlUtilities, fileUtilities);      
      // Attached before the starter runs, so assemblies it fails to load normally are offered to
      // OnAssemblyResolveEvent.
      AppDomain.CurrentDomain.AssemblyResolve += assemblyResolver.OnAssemblyResolveEvent;
      
      int errorCode;
      try
      {
        // Only FileNotFoundException is handled; any other exception leaves Start before
        // Disconnect, Term and Terminate run.
        errorCode = StartEikonDMStarter();
      }
      catch (FileNotFoundException fex)
      {
        WriteLog(fex);
        errorCode = -2;
      }           
      
      eikonLibraryHelper.Disconnect();
      CpDumpWrapper.Term();
      Terminate(errorCode);     
    }

    protected virtual void WriteLog( object information )
    {
      try
      {
        string folder = GetLogFolder();
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
        {          
          return;
        }

        string fileName = GetLogFileName();
        if (string.IsNullOrWhiteSpace(fileName))
        {
          return;
        }

        string log = string.Empty;
        // An exact type comparison, so a subclass of FileNotFoundException or any other object
        // leaves the log empty and nothing is written.
        if (information.GetType() == typeof(FileNotFoundException))
        {
          var ex = information as FileNotFoundException;
          if (null == ex)
            return;

          log += Environment.CommandLine;

          log += Environment.NewLine;
          log += Environment.NewLine;

          log += "FileName:";
          log += Environment.NewLine;
          log += ex.FileName;

          log += Environment.NewLine;
          log += Environment.NewLine;

          log += "Message:";
          log += Environment.NewLine;
          log += ex.Message;

          log += Environment.NewLine;
          log += Environment.NewLine;

          log += "Source:";
          log += Environment.NewLine;
          log += ex.Source;

          log += Environment.NewLine;
          log += Environment.NewLine;

          log += "StackTrace:";
          log += Environment.NewLine;
          // GetBaseException returns the innermost exception, so this is the trace of the original
          // failure rather than a wrapper's.
          log += ex.GetBaseException().StackTrace;

          log += Environment.NewLine;
          log += Environment.NewLine;

          log += "FusionLog:";
          log += Environment.NewLine;
          log += ex.FusionLog;         
        }

        if ( !string.IsNullOrWhiteSpace( log ) )
          File.WriteAllText(Path.Combine(folder, fileName), log);
      }
      catch (Exception)
      {
        // eat it
      }
    }

    private static string GetLogFileName()
    {
      try
      {
        var now = DateTime.Now.ToLocalTime();
        var processId = Process.GetCurrentProcess().Id;
        // For process 4242 this gives EikonDM.<yyyyMMdd>.<HHmmss>.p4242.txt; two writes from one
        // process within the same second reuse a name and overwrite the file.
        return string.Format("EikonDM.{0}.p{1}.txt", now.ToString("yyyyMMdd.HHmmss"), processId);
      }
      catch (Exception )
      {        
        // eat it
        return string.Empty;
      }               
    }

    protected string GetLogFolder()
    {
      try
      {
        var entryFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        if ( string.IsNullOrWhiteSpace(entryFolder) )
        {
          return string.Empty;
        }

        var applicationConfiguration = Path.Combine(entryFolder, "Eikon.xml");
        if (!File.Exists(applicationConfiguration))
        {
          return string.Empty;
        }

        // A null resolver keeps Load from fetching external DTDs or entities referenced by the
        // configuration file.
        var xmlDocument = new XmlDocument {XmlResolver = null};
        xmlDocument.Load(applicationConfiguration);

        var logFolderNode = xmlDocument.SelectSingleNode("//LogFolder");
        // The first LogFolder element anywhere in Eikon.xml is used, with variables such as %TEMP%
        // expanded.
        return logFolderNode == null ? string.Empty : Environment.ExpandEnvironmentVariables(logFolderNode.InnerText);
      }
      catch (Exception)
      {
        // An empty result tells WriteLog to skip logging, so any configuration or I/O failure
        // silently disables it.
        return string.Empty;
      }
    }
  }
}
