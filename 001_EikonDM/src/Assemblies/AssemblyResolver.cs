/*
 * Locates and loads the application's dependent assemblies from a list of AssemblyConfig entries
 * keyed by name. The constructor finds the root XML file and derives where the configuration file
 * lives. It then builds the list in layers, each replacing same-named entries: embedded defaults
 * first, then the file on disk, then component-library entries in silent SSO update runs. The
 * merged list is written back only when something changed, and stale version folders are pruned
 * afterwards. At runtime, OnAssemblyResolveEvent looks up a requested assembly by its simple name,
 * and GetAssemblyPath chooses between its cache copy and its default copy.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using EikonDM.Interfaces;
using EikonDM.Update;
using EikonDM.Utilities;

namespace EikonDM.Assemblies
{
    internal class AssemblyResolver
    {
        public static readonly string AssemblyConfigFileName = "EikonDMAssemblyConfiguration.xml";
        /// <summary>
        /// Name of the embedded resource that holds the built-in default entries, which are always
        /// loaded first.
        /// </summary>
        private const string AssemblyConfigResourceName = "EikonDM.Configuration.ResourcesXML.EikonDMAssemblyConfiguration.xml";
        private const string CyvaVioStr = "Minerex Calleria";
        private const string EikonrootXMLName = "EikonRoot.xml";
        private const string EikonDMFolder = "EikonDM";
        private const string EikonDataStr = "Eikon Data";
        /// <summary>
        /// Set when the configuration file is missing or when the library update added entries.
        /// SaveConfiguration writes only while it is true.
        /// </summary>
        private bool _isModified;
        /// <summary>
        /// Full path of the configuration file, or empty when no root XML file was found.
        /// </summary>
        private readonly string _assemblyConfigurationPath;
        private AssemblyConfigs _assemblyConfigurationList;
        private readonly IXmlUtilities _xmlUtilities;
        private readonly IFileUtilities _fileUtilities;
        private readonly IAssemblyTools _assemblyTools;
        private readonly IParameters _parameters;

        /// <summary>
        /// When there is no configuration path, or the run is an uninstall, only the embedded
        /// defaults are used and the file on disk is ignored.
        /// </summary>
        private bool UseFromDefault
        {
            get
            {
                return string.IsNullOrEmpty(_assemblyConfigurationPath) || _parameters.Contains(ParameterKey.Execute, ParameterValue.Uninstall);
            }
        }

        /// <summary>
        /// True only when SSO and silent mode are both enabled and Execute includes CheckUpdate but
        /// not CheckUpdateManual. All other combinations return false.
        /// </summary>
        internal bool RequireCheckUpdateWithEikonLibrary
        {
            get
            {   
                var silentMode = _parameters.Contains(ParameterKey.SilentMode, ParameterValue.Enable);
                var sso = _parameters.Contains(ParameterKey.SSO, ParameterValue.Enable);
                var execute = _parameters.Contains(ParameterKey.Execute, ParameterValue.CheckUpdate) &&
                              !_parameters.Contains(ParameterKey.Execute, ParameterValue.CheckUpdateManual);
                if (sso)
                {
                    if (silentMode)
                    {
                        return execute;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The dependencies must be assigned before the path lookups, and the path must be resolved
        /// before LoadAssemblyResolverConfig reads or writes it.
        /// </summary>
        public AssemblyResolver(IParameters parameters, IAssemblyTools assemblyTools,IXmlUtilities xmlUtilities, IFileUtilities fileUtilities)
        {
            _assemblyConfigurationList = new AssemblyConfigs();
            _parameters = parameters;
            _assemblyTools = assemblyTools;
            _xmlUtilities = xmlUtilities;
            _fileUtilities = fileUtilities;

            var eikonRootXmlPath = GetEikonRootXmlPath();
            _assemblyConfigurationPath = GetAssemblyConfigFilePath(eikonRootXmlPath);
            // A relative configuration path is rooted at the entry assembly's folder, so it does
            // not depend on the current working directory.
            if (!string.IsNullOrEmpty(_assemblyConfigurationPath) && !Path.IsPathRooted(_assemblyConfigurationPath))
            {
                _assemblyConfigurationPath = Path.GetFullPath(Path.Combine(_assemblyTools.GetCurrentProcessDirectory(), _assemblyConfigurationPath));    
            }
            LoadAssemblyResolverConfig();
        }

        /// <summary>
        /// Layers are applied in a fixed order so that later sources override earlier ones by name:
        /// resource, then file, then library.
        /// </summary>
        private void LoadAssemblyResolverConfig()
        {
            var exist = _fileUtilities.FileExist(_assemblyConfigurationPath);
            // A missing file marks the list as modified, so the defaults get written out on the
            // first run.
            _isModified = !exist;
            _assemblyConfigurationList.AddConfigs(
                _xmlUtilities.Deserialize<AssemblyConfigs>(
                    Assembly.GetExecutingAssembly().GetManifestResourceStream(AssemblyConfigResourceName)));
            if (exist && !UseFromDefault)
            {
                _assemblyConfigurationList.AddConfigs(_xmlUtilities.Deserialize<AssemblyConfigs>(_assemblyConfigurationPath));
            }

            if (RequireCheckUpdateWithEikonLibrary)
            {
                // UpdateFromEikonLibrary is placed before the || so that it always runs, and an
                // earlier modified flag is never lost.
                _isModified = UpdateFromEikonLibrary() || _isModified;
            }

            SaveConfiguration();
        }

        /// <summary>
        /// Returns true only when the updater produced at least one entry. Those entries then
        /// replace same-named entries in the list.
        /// </summary>
        private bool UpdateFromEikonLibrary()
        {
            var eikonDMUpdater = new EikonDMUpdater(_assemblyTools, _fileUtilities);
            var assemblyConfigs = eikonDMUpdater.GetUpdateFromEikonLibrary();
            if (assemblyConfigs == null || assemblyConfigs.Count <= 0)
            {
                return false;
            }

            _assemblyConfigurationList.AddConfigs(assemblyConfigs);
            return true;
        }

        /// <summary>
        /// Use EikonRoot.xml to get the Eikon path or APPDATA
        /// EikonRoot.xml in %ProgramData% is preferable than the one in %LocalAppdata%
        /// </summary>
        public string GetAssemblyConfigFilePath(string eikonRootXmlPath)
        {
            var assemblyConfigFilePath = string.Empty;
            var environmentVariableFilePath = _parameters.GetValue(ParameterKey.EnvVarFilePath);
            // Surrounding double quotes are stripped, so a quoted parameter value such as
            // "C:\env.txt" can be used as a path.
            environmentVariableFilePath = environmentVariableFilePath.Trim(new[]{'"'});
            var eikonXmlFolder = string.Empty;
            var currentVersionFolder = string.Empty;

            // No root XML file means an empty path, which later makes UseFromDefault true.
            if (string.IsNullOrEmpty(eikonRootXmlPath))
            {
                return assemblyConfigFilePath;
            }

            if (!string.IsNullOrWhiteSpace(eikonRootXmlPath))
            {
                var eikonXmlPath = _xmlUtilities.ReadFromXml(eikonRootXmlPath, "Product/EikonXMLLocation");
                var currentVersion = _xmlUtilities.ReadFromXml(eikonRootXmlPath, "Product/CurrentVersion");
                try
                {
                    // External entity and DTD resolution is switched off before the root file is
                    // loaded.
                    var xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(eikonRootXmlPath);
                    if (xmlDocument.DocumentElement != null)
                    {
                        // Maps the current version to its folder name through the Folder element
                        // whose Version attribute matches. Any load or lookup failure is
                        // swallowed, and the name stays empty.
                        currentVersionFolder =
                            _xmlUtilities.GetNodeAttribute(
                                xmlDocument.DocumentElement.SelectSingleNode("/Product/Folders/Folder[@Version='" + currentVersion + "']"),
                                "Name");
                    }
                }
                catch (Exception)
                {
                }

                if (_fileUtilities.FileExist(eikonXmlPath))
                {
                    // The temp folder path comes from the second XML file named by the root file,
                    // and only when that file exists. Otherwise the folder stays empty.
                    eikonXmlFolder = _xmlUtilities.ReadFromXml(eikonXmlPath, "Product/AppTempFolder");
                }
            }

            // With an environment-variable file, each %TOKEN% in the folder is replaced by the
            // value that file gives. Tokens without a nonblank value are left as they are. Without
            // the file, the process environment expands them.
            if (!string.IsNullOrWhiteSpace(environmentVariableFilePath))
            {
                try
                {
                    var regex = new Regex("\\%([^%]*)\\%");
                    // Line breaks are removed before matching. For example, "%A%\Temp" yields the
                    // single token "A".
                    var tokenList = regex.Matches(eikonXmlFolder.Replace(Environment.NewLine,"")).Cast<Match>().Select(x => x.Groups[1].Value).ToList();

                    foreach (var token in tokenList)
                    {
                        var value = _xmlUtilities.GetEnvironmentVariableValue(environmentVariableFilePath, token);
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            eikonXmlFolder = eikonXmlFolder.Replace("%" + token + "%", value);
                        }
                    }
                }
                catch (Exception)
                {
                    // If the file lookup throws, the whole folder falls back to ordinary
                    // environment expansion.
                    eikonXmlFolder = Environment.ExpandEnvironmentVariables(eikonXmlFolder);
                }
            }
            else
            {
                eikonXmlFolder = Environment.ExpandEnvironmentVariables(eikonXmlFolder);
            }

            try
            {
                // The configuration file always lives in an EikonDM subfolder, which is created if
                // it is missing. Any I/O failure leaves the returned path as computed so far.
                eikonXmlFolder = Path.Combine(eikonXmlFolder, EikonDMFolder);
                if (!Directory.Exists(eikonXmlFolder))
                {
                    Directory.CreateDirectory(eikonXmlFolder);
                }
                assemblyConfigFilePath = Path.Combine(eikonXmlFolder, AssemblyConfigFileName);

                // An older copy stored under the current version's folder is copied up once, but
                // only when the new location has no file yet. If the version folder name is empty,
                // both paths are the same and nothing is copied.
                var legacyAssemblyConfigFilePath = Path.Combine(eikonXmlFolder, currentVersionFolder, AssemblyConfigFileName);
                if (!File.Exists(assemblyConfigFilePath) && File.Exists(legacyAssemblyConfigFilePath))
                {
                    File.Copy(legacyAssemblyConfigFilePath, assemblyConfigFilePath);
                }
            }
            catch (Exception)
            {
            }
            return assemblyConfigFilePath;
        }

        /// <summary>
        /// The root file under the common application data folder takes precedence over the one
        /// under local application data. If neither exists, the result is empty.
        /// </summary>
        public string GetEikonRootXmlPath()
        {
            var eikonRootFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CyvaVioStr);
            eikonRootFilePath = Path.Combine(eikonRootFilePath, EikonDataStr);
            var filePath = Path.Combine(eikonRootFilePath, EikonrootXMLName);
            if (_fileUtilities.FileExist(filePath))
            {
                return filePath;
            }

            var eikonLocalRootFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CyvaVioStr);
            eikonLocalRootFilePath = Path.Combine(eikonLocalRootFilePath, EikonDataStr);
            var filePathInLocalAppData = Path.Combine(eikonLocalRootFilePath, EikonrootXMLName);
            if (!_fileUtilities.FileExist(filePathInLocalAppData))
            {
                return string.Empty;
            }

            return filePathInLocalAppData;
        }

        internal void SaveConfiguration()
        {
            // Nothing is written when the list is empty or unchanged, so the cleanup below also
            // runs only after a real save.
            if (_assemblyConfigurationList.Count <= 0 || !_isModified)
            {
                return;
            }

            try
            {
                _xmlUtilities.Serialize(_assemblyConfigurationPath, _assemblyConfigurationList);

                var eikonRootXmlPath = GetEikonRootXmlPath();

                // Pruning happens only after a successful write. Any failure in writing or pruning
                // is swallowed.
                CleanupLegacyAssemblyConfiguration(eikonRootXmlPath);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes subfolders of the configuration file's folder that belong to no installed
        /// version. InstalledVersions is split on commas, and each version is mapped to a folder
        /// name through the matching Folder element. For example, with versions "1,2" mapping to
        /// names "A" and "B", a subfolder "C" is deleted recursively. If no version maps to a name,
        /// every subfolder is removed.
        /// </summary>
        internal void CleanupLegacyAssemblyConfiguration(string eikonRootXmlPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(eikonRootXmlPath) || !File.Exists(eikonRootXmlPath))
                {
                    return;
                }

                var installedVersions = _xmlUtilities.ReadFromXml(eikonRootXmlPath, "Product/InstalledVersions");
                string[] listInstalledVersions = installedVersions.Split(new[]{','});
                XmlDocument eikonRootXml;
                _xmlUtilities.LoadDocumentFromFile(eikonRootXmlPath, out eikonRootXml);

                var eikonDmFolderPath = _assemblyConfigurationPath.TrimEnd(new[] {'\\'});

                // Despite its name, this variable holds the configuration file path. Cleanup stops
                // unless that file now exists.
                if (string.IsNullOrEmpty(eikonDmFolderPath) || !_fileUtilities.FileExist(eikonDmFolderPath))
                {
                    return;
                }

                // The parent directory of the configuration file is the folder whose immediate
                // subfolders are checked.
                var eikonDmRootFolderPath = Path.GetDirectoryName(eikonDmFolderPath);
                if (eikonDmRootFolderPath != null)
                {
                    var directoryList = Directory.EnumerateDirectories(eikonDmRootFolderPath, "*",
                        SearchOption.TopDirectoryOnly);
                    var directoryListName = directoryList.Select(Path.GetFileName);

                    var eikonDmFolderListToBeRemoved = directoryListName.Where(
                        directoryName => !Array.Exists(listInstalledVersions, 
                            element => eikonRootXml.DocumentElement != null 
                            && _xmlUtilities.GetNodeAttribute(eikonRootXml.DocumentElement.SelectSingleNode("/Product/Folders/Folder[@Version='" + element + "']"), "Name") == directoryName));
                    foreach (var folder in eikonDmFolderListToBeRemoved)
                    {
                        try
                        {
                            // Each deletion is attempted on its own, so one locked folder does not
                            // stop the others from being removed.
                            if (folder != null) Directory.Delete(Path.Combine(eikonDmRootFolderPath, folder), true);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resolves a failed assembly load using the configured list. It returns null, which leaves
        /// the load failed, when the name is not configured, the sender is not an AppDomain, or
        /// loading throws.
        /// </summary>
        internal Assembly OnAssemblyResolveEvent(object sender, ResolveEventArgs args)
        {
            var assemblyName = new AssemblyName(args.Name);
            var name = assemblyName.Name;
            var path = GetAssemblyPath(name);

            var currentDomain = sender as AppDomain;

            if (string.IsNullOrWhiteSpace(path) || currentDomain == null)
            {
                return null;
            }

            // An assembly with the same simple name that is already in the domain is returned as
            // is, so no second copy is loaded.
            var loadedAssembly = currentDomain.GetAssemblies().FirstOrDefault(asm => asm.GetName().Name.Equals(name));
            if (null != loadedAssembly)
            {
                return loadedAssembly;
            }

            try
            {
                // Adds the process folder to the process PATH before loading, so lookups that go
                // through PATH also search that folder.
                _assemblyTools.AddAssemblyPathToEnvironmentPath();

                return Assembly.LoadFile(path);
            }
            catch
            {
                return null;
            }
        }

        internal string GetAssemblyPath(string name)
        {
            try
            {
                var config = _assemblyConfigurationList.GetConfig(name);
                if (config == null)
                {
                    return string.Empty;
                }

                var localPath = _assemblyTools.GetFullAssemblyPath(config.CachePath, config.Filename);
                var defaultPath = _assemblyTools.GetFullAssemblyPath(config.DefaultPath, config.Filename);

                var path = defaultPath;
                if (!_fileUtilities.FileExist(localPath))
                {
                    // When the cache copy is missing, the default path is returned even if that
                    // file does not exist either.
                    return defaultPath;
                }

                if (!_fileUtilities.FileExist(defaultPath))
                {
                    return localPath;
                }

                try
                {
                    var localVersion = _assemblyTools.GetFileVersion(localPath);
                    var defaultVersion = _assemblyTools.GetFileVersion(defaultPath);

                    var localVal = new Version(localVersion);
                    var defaultVal = new Version(defaultVersion);
                    if (localVal > defaultVal)
                    {
                        var localAssemblyName = _assemblyTools.GetAssemblyName(localPath);

                        if (!string.IsNullOrEmpty(localAssemblyName))
                        {
                            path = localPath;
                        }
                    }
                }
                catch (Exception)
                {
                }
                return path;
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }
    }
}
