/*
 * Declares helpers for full assembly paths, the current process directory, file and assembly
 * versions, assembly names, and adding the assembly path to the environment path.
 */
using System;

namespace EikonDM.Interfaces
{
    public interface IAssemblyTools
    {
        string GetFullAssemblyPath(string path, string assemblyFilename);
        string GetCurrentProcessDirectory();
        Version GetAssemblyFileVersion(string path, string fileName);
        void AddAssemblyPathToEnvironmentPath();
        string GetFileVersion(string filePath);
        string GetAssemblyName(string cachePath);
    }
}
