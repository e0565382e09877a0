// Stand-in for the App Library agent's COM interop (AppLibAgentClient): a managed replacement that
// does the agent's work on a library folder, named by the environment variable APPLIB_LIBRARY_FOLDER,
// holding one sub-folder per component and, under it, one per version.
using System;
using System.IO;
using System.Linq;

namespace AppLibAgentClient
{
    public enum ResultType
    {
        RT_OK,
        RT_FAIL
    }

    public enum ComponentType
    {
        CT_All
    }

    public class CoComponent
    {
        public CoComponent(string name, string version, string path)
        {
            Name = name;
            Version = version;
            Path = path;
        }

        public string Name { get; private set; }
        public string Version { get; private set; }
        public string Path { get; private set; }
    }

    public interface CoAppLibAgentClient
    {
        ResultType GetComponentSync(string componentName, out CoComponent component);
        ResultType GetComponentListSync(ComponentType componentType, out CoComponent[] components);
    }

    public class CoAppLibAgentClientClass : CoAppLibAgentClient
    {
        public const string LibraryFolderSetting = "APPLIB_LIBRARY_FOLDER";

        private readonly string _libraryFolder = Environment.GetEnvironmentVariable(LibraryFolderSetting);

        public ResultType GetComponentSync(string componentName, out CoComponent component)
        {
            CoComponent[] components;
            GetComponentListSync(ComponentType.CT_All, out components);
            component = components.FirstOrDefault(c => c.Name == componentName);
            return component != null ? ResultType.RT_OK : ResultType.RT_FAIL;
        }

        // Reports the newest version folder of each component folder.
        public ResultType GetComponentListSync(ComponentType componentType, out CoComponent[] components)
        {
            components = new CoComponent[0];
            if (string.IsNullOrEmpty(_libraryFolder) || !Directory.Exists(_libraryFolder))
            {
                return ResultType.RT_FAIL;
            }

            components = Directory.GetDirectories(_libraryFolder)
                .Select(NewestVersion)
                .Where(c => c != null)
                .ToArray();
            return ResultType.RT_OK;
        }

        private static CoComponent NewestVersion(string componentFolder)
        {
            Version version = null;
            string newest = null;
            foreach (var folder in Directory.GetDirectories(componentFolder))
            {
                Version candidate;
                if (Version.TryParse(Path.GetFileName(folder), out candidate) && (version == null || candidate > version))
                {
                    version = candidate;
                    newest = folder;
                }
            }

            return newest == null ? null : new CoComponent(Path.GetFileName(componentFolder), Path.GetFileName(newest), newest);
        }
    }
}
