/*
 * Provides the file and path helpers the resolver and updater rely on. Relative folders are rooted
 * at the entry assembly's directory, file versions are read from version resources, and that
 * directory can be added to the process PATH. Failures are returned as empty strings or zero
 * versions instead of being thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using EikonDM.Interfaces;

namespace EikonDM.Assemblies
{
    internal class AssemblyTools : IAssemblyTools
    {
        /// <summary>
        /// A blank path is returned unchanged. A relative path is rooted at the process folder. The
        /// file name is appended unless the path already contains it anywhere as a substring. For
        /// example, "EikonDM" with "TR.EikonDM.dll" becomes "&lt;process
        /// folder&gt;\EikonDM\TR.EikonDM.dll".
        /// </summary>
        public virtual string GetFullAssemblyPath(string path, string assemblyFilename)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return path;
            }

            try
            {
                if (!Path.IsPathRooted(path))
                {
                    path = Path.GetFullPath(Path.Combine(GetCurrentProcessDirectory(), path));
                }

                if (!path.Contains(assemblyFilename))
                {
                    path = Path.Combine(path, assemblyFilename);
                }

                return path;
            }
            catch
            {
                return path;
            }
        }

        public string GetCurrentProcessDirectory()
        {
            // There is no entry assembly in some hosts, such as code called from unmanaged code,
            // and then an empty string is returned.
            var entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly == null)
            {
                return string.Empty;
            }
            try
            {
                return Path.GetDirectoryName(entryAssembly.Location);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A missing or unparseable file gives version 0.0, so any real installed version compares
        /// as newer.
        /// </summary>
        public Version GetAssemblyFileVersion(string path, string fileName)
        {
            var filePath = GetFullAssemblyPath(path, fileName);
            if (!File.Exists(filePath))
            {
                return new Version();
            }

            try
            {
                return new Version(GetFileVersion(filePath));
            }
            catch
            {
                return new Version();
            }
        }

        /// <summary>
        /// Changes only this process's environment. The folder is appended once, checked by exact
        /// match against the semicolon-separated entries, and nothing happens if PATH or the folder
        /// is empty.
        /// </summary>
        public void AddAssemblyPathToEnvironmentPath()
        {
            var path = Environment.GetEnvironmentVariable("path");
            var deployPath = GetCurrentProcessDirectory();
            if (!string.IsNullOrEmpty(deployPath) && !string.IsNullOrEmpty(path) &&
                Array.IndexOf(path.Split(';'), deployPath) < 0)
            {
                Environment.SetEnvironmentVariable("path", path + ";" + deployPath);
            }
        }

        /// <summary>
        /// Reads the Win32 file version resource, not the assembly version. A missing file or a
        /// failure gives an empty string.
        /// </summary>
        public virtual string GetFileVersion(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return string.Empty;
            }

            try
            {
                return FileVersionInfo.GetVersionInfo(filePath).FileVersion;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns an empty string when the file is not a loadable managed assembly. The resolver
        /// uses this to reject cache copies.
        /// </summary>
        public virtual string GetAssemblyName(string cachePath)
        {
            try
            {
                return AssemblyName.GetAssemblyName(cachePath).Name;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
