/*
 * Hooks a native crash-dump module into the process. Init enables it only when CPDump.dll is in
 * the hosted executable's folder and the module reports an uploader; it then subscribes handlers
 * for unhandled app-domain exceptions and unhandled WPF dispatcher exceptions. On an exception, a
 * handler picks a log path in the temp folder, passes that path to the native module, and writes
 * the loaded assemblies and the exception text there. Term removes the subscriptions and shuts the
 * module down, and it acts only while the availability flag is set. The flag and the two handler
 * fields are static state shared by Init, Term and the handlers.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;

namespace EikonDM.Utilities
{
    static internal class CpDumpWrapper
    {
        #region API
        [DllImport( "CPDump.dll", CharSet=CharSet.Auto, CallingConvention=CallingConvention.Cdecl )]
        private static extern void CPDump_Init();

        [DllImport( "CPDump.dll", CharSet=CharSet.Auto, CallingConvention=CallingConvention.Cdecl )]
        private static extern void CPDump_Term();

        [DllImport( "CPDump.dll", CharSet=CharSet.Auto, CallingConvention=CallingConvention.Cdecl )]
        private static extern void CPDump_SetProcessCommandLine( [MarshalAs( UnmanagedType.LPWStr )] string commandline );

        [DllImport( "CPDump.dll", CharSet=CharSet.Auto, CallingConvention=CallingConvention.Cdecl )]
        private static extern void CPDump_SetDumpManagedFilePath( string sLogFilePath );

        [DllImport( "CPDump.dll", CharSet=CharSet.Auto, CallingConvention=CallingConvention.Cdecl )]
        private static extern uint CPDump_GetMainProcessID();

        [DllImport( "CPDump.dll", CharSet=CharSet.Auto, CallingConvention=CallingConvention.Cdecl )]
        [return: MarshalAs( UnmanagedType.Bool )]
        private static extern bool CPDump_DumpUploaderExists();
        #endregion

        #region Private data
        /// <summary>
        /// Kept so that Term can unsubscribe the same delegate instances that Init added.
        /// </summary>
        private static UnhandledExceptionEventHandler _adHandler;
        private static DispatcherUnhandledExceptionEventHandler _duHandler;
        /// <summary>
        /// Set when the DLL file is found and cleared again if no uploader is reported; Term checks
        /// it before undoing anything.
        /// </summary>
        private static bool _theCpDumpModuleAvailable;
        #endregion

        internal static void Init( string theHostedExePath, string commandline )
        {
            // An empty path, or a path with no folder part, leaves the module unused and the flag
            // false.
            if( string.IsNullOrEmpty(theHostedExePath) )
                return;

            var theHostedExeFolder = Path.GetDirectoryName(theHostedExePath);
            if( string.IsNullOrEmpty(theHostedExeFolder) )
                return;

            // Only this folder is probed; the DllImport calls themselves load CPDump.dll through
            // the usual library search.
            var thePath = Path.Combine( theHostedExeFolder, "CPDump.dll" );
            _theCpDumpModuleAvailable = File.Exists( thePath );
            if( !_theCpDumpModuleAvailable )
                return;

            // First native call. With no uploader, the module is not initialized and no handlers
            // are hooked.
            if( CPDump_DumpUploaderExists() == false )
            {
                _theCpDumpModuleAvailable = false;
                return;
            }

            CPDump_Init();
            if( !string.IsNullOrEmpty(commandline) )
                CPDump_SetProcessCommandLine( commandline );

            // Application.Current is dereferenced without a check, so Init needs a running WPF
            // Application.
            _adHandler = CurrentDomain_UnhandledException;
            _duHandler = Current_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += _adHandler;
            Application.Current.DispatcherUnhandledException += _duHandler;
        }

        #region Private methods
        /// <summary>
        /// Builds a temp-folder path from the current year, month, day, hour, minute and second,
        /// appended as plain integers, then the process name and the native main process id, ending
        /// in .log.dmp.
        /// </summary>
        private static string NewLogFileName()
        {
            var theNow = DateTime.Now;
            var name = "Dump-"
                       + theNow.Year  + theNow.Month + theNow.Day + "-" +     // date  - YYYYMMDD
                       + theNow.Hour + theNow.Minute + theNow.Second + "-" +  // time  - HHMMSS
                       Process.GetCurrentProcess().ProcessName + "-" +        // pname
                       CPDump_GetMainProcessID().ToString(CultureInfo.InvariantCulture) + ".log" + ".dmp";           // pid .log .dmp
            return Path.Combine( Path.GetTempPath(), name );
        }

        /// <summary>
        /// Writes one line per assembly loaded in the app domain. Dynamic assemblies have no file
        /// location, so their path is left empty. The clrVersion column is the runtime version,
        /// which is the same on every line.
        /// </summary>
        private static void PrintLoadedAssemblies( StreamWriter stream )
        {
            stream.WriteLine( "Loaded assembly(ies):" );
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach( var asm in assemblies )
            {
                var asmName = asm.GetName();
                stream.Write( "\t" );
                stream.WriteLine( "name '{0}', version '{1}', culture '{2}', processor '{3}', clrVersion '{4}', path '{5}'.",
                    asmName.Name, asmName.Version, asmName.CultureInfo.Name, asmName.ProcessorArchitecture, Environment.Version, asm.IsDynamic ? string.Empty : asm.Location );
            }
            stream.WriteLine( "" );
            stream.WriteLine( "------------------------------------------------------------------------------" );
            stream.WriteLine( "" );
        }

        /// <summary>
        /// Does not set e.Handled, so the dispatcher exception still propagates after it has been
        /// logged.
        /// </summary>
        static void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Any failure while logging is swallowed, so the handler does not raise a second
            // exception during a crash.
            try
            {
                var sError = "An error occurred: " + e.Exception;

                var sLogFile = NewLogFileName();
                // The native module is told the managed log path before the file is written.
                CPDump_SetDumpManagedFilePath(sLogFile);
                using( var stream = new StreamWriter( sLogFile ) )
                {
                    PrintLoadedAssemblies(stream);
                    stream.WriteLine( sError );
                }
            }
            catch {}
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // The message notes whether the runtime is terminating; the text is only written
                // to the log file, never shown.
                string sErrorMsg = e.ExceptionObject + Environment.NewLine + Environment.NewLine +
                    (e.IsTerminating ? "The application is terminating." : "Yes to continue, No to exit.");

                var sLogFile = NewLogFileName();
                CPDump_SetDumpManagedFilePath(sLogFile);
                using (var stream = new StreamWriter(sLogFile))
                {
                    PrintLoadedAssemblies(stream);
                    stream.WriteLine( sErrorMsg );
                }
            }
            catch {}
        }
        #endregion

        static internal void Term()
        {
            // Nothing to undo when Init returned before finding the DLL or the uploader.
            if( !_theCpDumpModuleAvailable )
                return;

            // The handlers are removed before CPDump_Term, so no handler calls into a module that
            // has already shut down.
            AppDomain.CurrentDomain.UnhandledException -= _adHandler;
            // Application.Current may already be null at shutdown, unlike during Init.
            if( Application.Current != null )
                Application.Current.DispatcherUnhandledException -= _duHandler;
            CPDump_Term();
        }
    }
}
