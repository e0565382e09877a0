/*
 * Calls entry points of the native RDMC.dll through P/Invoke, passing this module's instance
 * handle, a zero previous handle, the stored command line and a show value of 0. Each public
 * method first checks that RDMC.dll exists beside the entry assembly, and any exception inside its
 * try block becomes ErrorCodeError. Execute returns EikonMain's code unchanged, while the connect
 * and disconnect methods turn any nonzero code into 1. Because the native calls are static, an
 * instance carries only the joined command line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using EikonDM.Interfaces;

namespace EikonDM.Utilities
{
    public class RDMC : IRDMC
    {
        private const string RdmcDllName = "RDMC.dll";
        /// <summary>
        /// The connect and disconnect methods return only these two codes, and EikonLibraryHelper
        /// compares against ErrorCodeNoError.
        /// </summary>
        public const int ErrorCodeNoError = 0;
        public const int ErrorCodeError = 1;
        private readonly string _commandLine;

        // This is the main method related: RdmcDll.
        // It must be invoked through P/Invokes because there is no .lib and no module definition.
        [DllImport(RdmcDllName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        private static extern int EikonMain(IntPtr inst, IntPtr prev,
            [MarshalAs(UnmanagedType.LPWStr)] string cmdline, int show);

        // This is the ConnectToPlatform method related: RdmcDll.
        // It must be invoked through P/Invokes because there is no .lib and no module definition.
        [DllImport(RdmcDllName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        private static extern int ConnectToPlatform(IntPtr inst, IntPtr prev,
            [MarshalAs(UnmanagedType.LPWStr)] string cmdline, int show);

        // This is the DisconnectFromPlatform method related: RdmcDll.
        // It must be invoked through P/Invokes because there is no .lib and no module definition.
        [DllImport(RdmcDllName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        private static extern int DisconnectFromPlatform(IntPtr inst, IntPtr prev,
            [MarshalAs(UnmanagedType.LPWStr)] string cmdline, int show);

        public RDMC(IEnumerable<string> commandArgs)
        {
            // Tokens are rejoined with single spaces; the quotes that Parameters keeps hold quoted
            // values together.
            _commandLine = String.Join(" ", commandArgs);
        }

        public int Execute()
        {
            // The existence check probes only the entry assembly's folder. These two lines run
            // outside the try, so an exception here reaches the caller.
            var rdmcFullPath = Assembly.GetEntryAssembly().Location;
            rdmcFullPath = Path.Combine(Path.GetDirectoryName(rdmcFullPath), RdmcDllName);
            if (!File.Exists(rdmcFullPath))
            {
                // We are only in Execute case when we understand that RDMC.dll is supposed to exist
                return ErrorCodeError;
            }

            // BadImageFormatException comes from a DLL of the wrong bitness or an invalid image,
            // and EntryPointNotFoundException from a missing export; these and all other
            // exceptions give ErrorCodeError.
            try
            {
                // Handle of the managed module that holds RDMC, passed as the instance argument.
                var hInst = Marshal.GetHINSTANCE(typeof(RDMC).Module);
                // The native result passes through unchanged, so Execute can return codes other
                // than 0 and 1.
                return EikonMain(hInst, IntPtr.Zero, _commandLine, 0);
            }
            catch (BadImageFormatException)
            {
                return ErrorCodeError;
            }
            catch (EntryPointNotFoundException)
            {
                return ErrorCodeError;
            }
            catch (Exception)
            {
                return ErrorCodeError;
            }
        }

        public int ConnectToPlatform()
        {
            var rdmcFullPath = Assembly.GetEntryAssembly().Location;
            rdmcFullPath = Path.Combine(Path.GetDirectoryName(rdmcFullPath), RdmcDllName);
            if (!File.Exists(rdmcFullPath))
            {
                return ErrorCodeError;
            }

            try
            {
                var hInst = Marshal.GetHINSTANCE(typeof(RDMC).Module);
                // The four-argument call resolves to the extern declaration, not to this
                // parameterless method.
                var returnCode = ConnectToPlatform(hInst, IntPtr.Zero, _commandLine, 0);
                // Example: a native return of 5 becomes ErrorCodeError, that is, 1.
                return returnCode == ErrorCodeNoError ? ErrorCodeNoError : ErrorCodeError;
            }
            catch (BadImageFormatException)
            {
                return ErrorCodeError;
            }
            catch (EntryPointNotFoundException)
            {
                return ErrorCodeError;
            }
            catch (Exception)
            {
                return ErrorCodeError;
            }
        }

        public int DisconnectFromPlatform()
        {
            var rdmcFullPath = Assembly.GetEntryAssembly().Location;
            rdmcFullPath = Path.Combine(Path.GetDirectoryName(rdmcFullPath), RdmcDllName);
            if (!File.Exists(rdmcFullPath))
            {
                return ErrorCodeError;
            }

            try
            {
                var hInst = Marshal.GetHINSTANCE(typeof(RDMC).Module);
                // Same path check and error mapping as ConnectToPlatform, calling the native
                // disconnect export.
                var returnCode = DisconnectFromPlatform(hInst, IntPtr.Zero, _commandLine, 0);
                return returnCode == ErrorCodeNoError ? ErrorCodeNoError : ErrorCodeError;
            }
            catch (BadImageFormatException)
            {
                return ErrorCodeError;
            }
            catch (EntryPointNotFoundException)
            {
                return ErrorCodeError;
            }
            catch (Exception)
            {
                return ErrorCodeError;
            }
        }
    }
}
