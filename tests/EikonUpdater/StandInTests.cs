using System;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using QUADARIO.EikonUpdater;
using UpdateServer;
using Xunit;

namespace Tests.EikonUpdater
{
    /// <summary>
    /// The tests that read the product configuration share one process-wide LocalApplicationData,
    /// so they run one at a time.
    /// </summary>
    [CollectionDefinition("EikonConfig")]
    public class EikonConfigCollection
    {
    }

    /// <summary>
    /// Starts the stand-in update server on a package folder of its own, and points
    /// LocalApplicationData (XDG_DATA_HOME under Mono) at a temporary folder, where WriteConfig
    /// puts the EikonRoot.xml that ConfigReader reads.
    /// </summary>
    public abstract class StandInTests : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
        protected readonly Server Server;
        private readonly string _packages;
        private readonly XElement _index = new XElement("Packages");
        private readonly string _dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        protected StandInTests()
        {
            _packages = Path.Combine(Root, "packages");
            Directory.CreateDirectory(_packages);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Server = new Server(_packages, 0);
        }

        public virtual void Dispose()
        {
            Server.Dispose();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// Puts a package file in the stand-in's folder and names it in its index; returns the content.
        /// </summary>
        protected byte[] AddPackage(string file, string type, string stringId, string version, string platform)
        {
            var content = new byte[2000];
            new Random(file.GetHashCode()).NextBytes(content);
            File.WriteAllBytes(Path.Combine(_packages, file), content);
            _index.Add(new XElement("Package", new XAttribute("file", file), new XAttribute("name", file + " package"),
                new XAttribute("type", type), new XAttribute("id", stringId), new XAttribute("version", version), new XAttribute("platform", platform)));
            _index.Save(Path.Combine(_packages, "packages.xml"));
            return content;
        }

        /// <summary>
        /// Writes an x64 installation of the given version and add-ons, with its setup cache under Root.
        /// </summary>
        protected void WriteConfig(string version, params string[] addOns)
        {
            string eikonXml = Path.Combine(Root, "Eikon.xml");
            new XElement("Product",
                new XElement("ExcelTarget", "x64"),
                new XElement("MSIProductVersion", version),
                new XElement("SetupCacheFolder", Path.Combine(Root, "cache")),
                new XElement("Version", new XElement("Add-ons", Array.ConvertAll(addOns, a => new XElement("Add-on", a))))).Save(eikonXml);
            string eikonRoot = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Minerex Calleria\Eikon Data\EikonRoot.xml";
            Directory.CreateDirectory(Path.GetDirectoryName(eikonRoot));
            new XElement("Product",
                new XElement("InstallID", Guid.NewGuid()),
                new XElement("EikonXMLLocation", eikonXml)).Save(eikonRoot);
        }

        /// <summary>
        /// Waits for the manager's batch, started by the call, to end; returns which end came.
        /// </summary>
        internal static string RunBatch(DownloadManager manager, Func<bool> start)
        {
            var done = new ManualResetEvent(false);
            string end = null;
            manager.DownloadCompleted += (s, e) => { end = "Completed"; done.Set(); };
            manager.DownloadStopped += (s, e) => { end = "Stopped"; done.Set(); };
            Assert.True(start());
            Assert.True(done.WaitOne(30000), "the batch never ended");
            return end;
        }
    }
}
