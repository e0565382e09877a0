/*
 * Tests for assembly resolution and for the updater's choice of library assemblies, run against
 * temporary folders. The resolver tests build a fake configuration: a root XML file found through
 * XDG_DATA_HOME points at a product XML file, whose temp-folder template is expanded with
 * variables from vars.xml. That expansion decides where the resolver reads and writes its assembly
 * configuration. Helper assemblies with chosen file versions are emitted in a throwaway AppDomain,
 * and the resolver then picks between them. Each test gets its own GUID folder, deleted in Dispose
 * along with any environment variable the test changed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using EikonDM.Assemblies;
using EikonDM.Update;
using EikonDM.Utilities;
using Xunit;

namespace Tests.EikonDM
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another. That matters because these tests
    /// and the updater tests below change process-wide environment variables.
    /// </summary>
    [Collection("EikonConfig")]
    public class AssemblyResolverTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "edm-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The starting value, possibly null, is kept so Dispose can put it back.
        /// </summary>
        private readonly string _xdgDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly string _configPath;

        public AssemblyResolverTests()
        {
            // EikonRoot.xml under LocalApplicationData points at Eikon.xml, whose AppTempFolder uses two variables.
            var eikonData = Path.Combine(_folder, "data", "Minerex Calleria", "Eikon Data");
            Directory.CreateDirectory(eikonData);
            // On Mono, LocalApplicationData is taken from XDG_DATA_HOME. Pointing it at
            // _folder/data makes the resolver find the root XML file written below.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_folder, "data"));
            File.WriteAllText(Path.Combine(eikonData, "EikonRoot.xml"),
                "<Product><CurrentVersion>1.0</CurrentVersion><EikonXMLLocation>" + Path.Combine(_folder, "Eikon.xml") + "</EikonXMLLocation></Product>");
            // The template's names differ in case from those in vars.xml ("%BASE%" against "base",
            // "%Sub%" against "SUB"). Expansion must therefore match names ignoring case, giving
            // _folder/apptemp.
            File.WriteAllText(Path.Combine(_folder, "Eikon.xml"), "<Product><AppTempFolder>%BASE%/%Sub%</AppTempFolder></Product>");
            File.WriteAllText(Path.Combine(_folder, "vars.xml"),
                "<Root><Variable Name=\"base\" Value=\"" + _folder + "\"/><Variable Name=\"SUB\" Value=\"apptemp\"/></Root>");
            // This is where the resolver is expected to keep its configuration: the expanded temp
            // folder, then the EikonDM subfolder.
            _configPath = Path.Combine(_folder, "apptemp", "EikonDM", "EikonDMAssemblyConfiguration.xml");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _xdgDataHome);
            Directory.Delete(_folder, true);
        }

        private AssemblyResolver NewResolver()
        {
            // The string is parsed like a command line: the first token is the program and the
            // quoted switch names vars.xml.
            var parameters = new Parameters("EikonDM.exe _envVarFilePath=\"" + Path.Combine(_folder, "vars.xml") + "\"");
            return new AssemblyResolver(parameters, new AssemblyTools(), new XmlUtilities(), new FileUtilities());
        }

        /// <summary>
        /// This runs before NewResolver. The GetAssemblyPath test passes only if the resolver keeps
        /// and uses an existing file here rather than overwriting it with its embedded list.
        /// </summary>
        private void Configure(string name, string defaultPath, string cachePath)
        {
            var configs = new AssemblyConfigs();
            configs.AddConfig(new AssemblyConfig { Name = name, Filename = name + ".dll", DefaultPath = defaultPath, CachePath = cachePath });
            Directory.CreateDirectory(Path.GetDirectoryName(_configPath));
            new XmlUtilities().Serialize(_configPath, configs);
        }

        // Writes <folder>/<name>.dll with the given file version, emitted in another domain so this one never holds it.
        internal static string WriteAssembly(string folder, string name, string fileVersion)
        {
            // ApplicationBase is the test assembly's folder, so the new domain can load this
            // assembly to run Emit.
            var domain = AppDomain.CreateDomain("emit", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(AssemblyResolverTests).Assembly.Location) });
            // DoCallBack passes no arguments, so the folder, name and version travel as domain
            // data.
            domain.SetData("args", new[] { folder, name, fileVersion });
            domain.DoCallBack(Emit);
            AppDomain.Unload(domain);
            return Path.Combine(folder, name + ".dll");
        }

        /// <summary>
        /// Runs inside the other domain and reads its inputs from that domain's data. It must be
        /// static to be usable as the callback.
        /// </summary>
        private static void Emit()
        {
            var args = (string[])AppDomain.CurrentDomain.GetData("args");
            Directory.CreateDirectory(args[0]);
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(args[1]), AssemblyBuilderAccess.Save, args[0]);
            builder.SetCustomAttribute(new CustomAttributeBuilder(
                typeof(AssemblyFileVersionAttribute).GetConstructor(new[] { typeof(string) }), new object[] { args[2] }));
            // The module's file name equals the saved assembly's, so the result is a single file,
            // name.dll.
            builder.DefineDynamicModule(args[1], args[1] + ".dll");
            // Builds the unmanaged version resource from the assembly's attributes. This makes the
            // file version set above readable from the file itself, which is what the version
            // comparison sees.
            builder.DefineVersionInfoResource();
            builder.Save(args[1] + ".dll");
        }

        [Fact]
        public void SavesTheEmbeddedConfigurationUnderTheExpandedAppTempFolder()
        {
            // Construction alone, with no configuration file present, must write the embedded list
            // to _configPath.
            NewResolver();

            var saved = new XmlUtilities().Deserialize<AssemblyConfigs>(_configPath);
            Assert.Equal(new[] { "TR.EikonDM", "TR.SystemTest" }, saved.Select(c => c.Name));
            Assert.Equal("EikonDM", saved.GetConfig("TR.EikonDM").DefaultPath);
        }

        [Theory]
        [InlineData("2.0.0.0", "1.0.0.0", "cache")]
        [InlineData("1.0.0.0", "2.0.0.0", "default")]
        public void GetAssemblyPathTakesTheNewerOfCacheAndDefault(string cacheVersion, string defaultVersion, string expected)
        {
            WriteAssembly(Path.Combine(_folder, "cache"), "Probe", cacheVersion);
            WriteAssembly(Path.Combine(_folder, "default"), "Probe", defaultVersion);
            Configure("Probe", Path.Combine(_folder, "default"), Path.Combine(_folder, "cache"));

            Assert.Equal(Path.Combine(_folder, expected, "Probe.dll"), NewResolver().GetAssemblyPath("Probe"));
        }

        [Fact]
        public void OnAssemblyResolveEventLoadsAConfiguredAssemblyFromItsFolder()
        {
            // A unique name ensures no assembly of that name is already loaded in this domain.
            var name = "Resolve" + Guid.NewGuid().ToString("N");
            var path = WriteAssembly(Path.Combine(_folder, "default"), name, "1.0.0.0");
            Configure(name, Path.Combine(_folder, "default"), "");

            var loaded = NewResolver().OnAssemblyResolveEvent(AppDomain.CurrentDomain, new ResolveEventArgs(name + ", Version=0.0.0.0"));

            Assert.Equal(path, loaded.Location);
        }
    }

    [Collection("EikonConfig")]
    public class EikonDMUpdaterTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "edm-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Clears the library-folder variable so later tests see it unset.
            Environment.SetEnvironmentVariable("APPLIB_LIBRARY_FOLDER", null);
            Directory.Delete(_folder, true);
        }

        [Theory]
        [InlineData("2.0", new[] { "a", "b" })]
        [InlineData("1.0.0.0", new string[0])]
        public void GetAssemblyConfigTakesTheLibraryDllsOnlyWhenNewer(string libraryVersion, string[] expected)
        {
            var defaultPath = Path.Combine(_folder, "default");
            AssemblyResolverTests.WriteAssembly(defaultPath, "TR.EikonDM", "1.0.0.0");
            var component = Path.Combine(_folder, "library", "TR.EikonDM");
            // An older "0.5" sibling checks that the highest version folder is the one chosen.
            Directory.CreateDirectory(Path.Combine(component, "0.5"));
            var newest = Directory.CreateDirectory(Path.Combine(component, libraryVersion)).FullName;
            File.WriteAllText(Path.Combine(newest, "a.dll"), "");
            File.WriteAllText(Path.Combine(newest, "b.dll"), "");
            Environment.SetEnvironmentVariable("APPLIB_LIBRARY_FOLDER", Path.Combine(_folder, "library"));

            var configs = new EikonDMUpdater(new AssemblyTools(), new FileUtilities())
                .GetAssemblyConfig(EikonDMUpdater.EikonDmComponentName, defaultPath, EikonDMUpdater.EikonDmMainDll);

            Assert.Equal(expected, configs.Select(c => c.Name).OrderBy(n => n));
            Assert.All(configs, c => Assert.Equal(newest, c.CachePath));
        }
    }
}
