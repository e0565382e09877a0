/*
 * Builds assembly entries from newer component versions that the agent reports for the main DLL
 * and for the system-test DLL. A named mutex allows only the first caller to do this. It also
 * requires a signed-on library helper, and the whole fetch is retried up to three times on
 * exceptions. An empty list means there is nothing to update.
 */
using System.Linq;
using System.Threading;
using EikonDM.Assemblies;
using EikonDM.Interfaces;
using EikonDM.Utilities;

namespace EikonDM.Update
{
    internal class EikonDMUpdater
    {
        private const int MaxRetryCount = 3;
        private const string UpdateMutex = @"{0EE80458-63BF-4583-9175-B2DD189CE1E7}";

        public const string EikonDmComponentName = "TR.EikonDM";
        public const string EikonDmMainDll = "TR.EikonDM.dll";
        public const string EikonDmDefaultPath = "EikonDM";

        public const string SystemTestComponentName = "TR.SystemTest";
        public const string SystemTestMainDll = "TR.SystemTest.dll";
        public const string SystemTestDefaultPath = "SystemTest";
        /// <summary>
        /// Counts attempts within a single GetUpdateFromEikonLibrary call and is reset at its
        /// start.
        /// </summary>
        private int _retryCount;
        private readonly IAppLibAgentClientWrapper _appLibClient;
        private readonly IAssemblyTools _assemblyTools;
        private readonly IFileUtilities _fileUtilities;

        public EikonDMUpdater(IAssemblyTools assemblyTools, IFileUtilities fileUtilities)
        {
            _appLibClient = new AppLibAgentClientWrapper();
            _assemblyTools = assemblyTools;
            _fileUtilities = fileUtilities;
        }

        /// <summary>
        /// Compares the component's installed version with the file version of its main DLL under
        /// the default path. For example, local 1.2 against installed 1.3 produces entries, while
        /// 1.3 against 1.3 produces none. Every DLL in the component's folder becomes an entry
        /// whose cache path is that folder and whose default path is the given one.
        /// </summary>
        public AssemblyConfigs GetAssemblyConfig(string componentName, string defaultPath, string mainDll)
        {
            var assemblyConfigs = new AssemblyConfigs();

            var fileVersion = _assemblyTools.GetAssemblyFileVersion(defaultPath, mainDll);
            var installedVersion = _appLibClient.GetComponentVersion(componentName);

            if (installedVersion <= fileVersion)
            {
                return assemblyConfigs;
            }

            ComponentData componentData;
            if (!_appLibClient.TryGetComponentSync(componentName, out componentData))
            {
                return assemblyConfigs;
            }

            var componentList = _fileUtilities.GetFileList("*.dll", componentData.AssemblyPath);

            assemblyConfigs.AddRange(
                componentList.Select(assembly => new AssemblyConfig(assembly, defaultPath)).ToList());

            return assemblyConfigs;
        }

        public AssemblyConfigs GetUpdateFromEikonLibrary()
        {
            var assemblyConfigList = new AssemblyConfigs();
            bool success;

            // The mutex is requested with initial ownership. If another holder already created it,
            // success is false and an empty list is returned.
            using (var mutex = new Mutex(true, UpdateMutex, out success))
            {
                if (!success)
                {
                    return assemblyConfigList;
                }

                var eikonLibraryHelper =
                    ObjectManager.Instance.GetInstanceFromInterface(typeof (IEikonLibraryHelper)) as IEikonLibraryHelper;
                if (eikonLibraryHelper == null || !eikonLibraryHelper.IsSignedOn)
                {
                    return assemblyConfigList;
                }

                _retryCount = 0;
                // Retries the pair of lookups up to MaxRetryCount times, stopping at the first
                // pass that does not throw.
                while (_retryCount++ < MaxRetryCount)
                {
                    try
                    {
                        var eikonDMCfg = GetAssemblyConfig(EikonDmComponentName, EikonDmDefaultPath, EikonDmMainDll);
                        var testCfg = GetAssemblyConfig(SystemTestComponentName, SystemTestDefaultPath, SystemTestMainDll);
                        // System-test entries are added before the main entries, so the main
                        // component's entry wins whenever both define the same name.
                        assemblyConfigList.AddConfigs(testCfg);
                        assemblyConfigList.AddConfigs(eikonDMCfg);
                        break;
                    }
                    catch
                    {
                    }
                }
            }

            return assemblyConfigList;
        }
    }
}
