/*
 * Tests for package-list lookup and package downloads, with every request routed through a local
 * test server set as the manager's proxy. The base class supplies the server, a root folder,
 * AddPackage for publishing packages and RunBatch for driving a batch to its end event. Each test
 * publishes packages that differ by architecture or type, then checks which files land in the
 * download folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using QUADARIO.EikonUpdater;
using Xunit;

namespace Tests.EikonUpdater
{
    /// <summary>
    /// The heartbeat and admin-portal calls, reaching the stand-in through the code's own proxy
    /// setting. The stand-in's certificate is trusted here, by the test, for the length of each test.
    /// </summary>
    [Collection("EikonConfig")]
    public class AdminPortalProxyTests : StandInTests
    {
        private readonly string _folder;

        public AdminPortalProxyTests()
        {
            _folder = Path.Combine(Root, "download");
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
        }

        public override void Dispose()
        {
            // ServerCertificateValidationCallback is static and applies to every request in the
            // process. It is reset to null here before the base class cleans up.
            ServicePointManager.ServerCertificateValidationCallback = null;
            base.Dispose();
        }

        private DownloadManager Manager(string proxy)
        {
            // SilentMode is set and the proxy takes empty user and password, so every request goes
            // through the test server.
            var manager = new DownloadManager { SilentMode = true };
            manager.SetProxy(proxy, "", "");
            return manager;
        }

        private string[] Downloaded()
        {
            // Only sorted file names are compared, so the download order does not matter.
            return Directory.GetFiles(_folder).Select(Path.GetFileName).OrderBy(f => f).ToArray();
        }

        [Fact]
        public void GetEikonXmlUrlGivesTheX86EikonDMUrlThatTheFileDownloadsFrom()
        {
            // The two packages differ only in architecture. The EIKON32 product must pick the x86
            // one, whose bytes AddPackage returns for the final comparison.
            var eikonDM = AddPackage("EikonDM-x86.eik", "EIKONDM", "EIKONDM2.0", "2.0.0", "x86");
            AddPackage("EikonDM-x64.eik", "EIKONDM", "EIKONDM2.0", "2.0.0", "x64");
            var manager = Manager(Server.Url);

            string url = manager.GetEikonXmlUrl(new DownloadManager.DownloadInfo { Platform = "PROD", Region = "AMERS2", Product = "EIKON32" });

            Assert.StartsWith(Server.Url, url);
            manager.Add("EikonDM.eik", url, _folder);
            // The URL is then downloaded like any other file, and the saved bytes must equal the
            // x86 package.
            Assert.Equal("Completed", RunBatch(manager, () => { manager.Start(); return true; }));
            Assert.Equal(eikonDM, File.ReadAllBytes(Path.Combine(_folder, "EikonDM.eik")));
        }

        [Theory]
        [InlineData("PROD", "EMEA1")]
        [InlineData(null, null)]   // the default hosts
        public void DownloadPackageDownloadsTheListedPackagesIntoTheFolder(string platform, string region)
        {
            AddPackage("core32.eik", "CORE", "EIKON4.1", "4.1.0", "x86");
            AddPackage("core64.eik", "CORE", "EIKON4.1", "4.1.0", "x64");
            var manager = Manager(Server.Url);
            var info = new DownloadManager.DownloadInfo { Platform = platform, Region = region, Product = "EIKON32" };

            Assert.Equal("Completed", RunBatch(manager, () => manager.DownloadPackage(info, false, _folder)));

            // Only the x86 core package is fetched for EIKON32. The x64 one is left alone.
            Assert.Equal(new[] { "core32.eik" }, Downloaded());
        }

        [Fact]
        public void DownloadUpgradePackageWithAFlexeraVersionFetchesOnlyTheAddOns()
        {
            AddPackage("core64.eik", "CORE", "EIKON4.1", "4.1.0", "x64");
            AddPackage("pp64.eik", "ADDON", "PP", "4.1.0", "x64");
            var manager = Manager(Server.Url);
            // The product version given matches the core package's 4.1.0. The core package is
            // therefore skipped and only the requested PP add-on for x64 is fetched.
            var info = new DownloadManager.DownloadInfo { Platform = "BETA", Product = "EIKON64", FlexeraEikonVersion = "4.1.0" };

            Assert.Equal("Completed", RunBatch(manager, () => manager.DownloadUpgradePackage(info, new List<string> { "PP" }, _folder)));

            Assert.Equal(new[] { "pp64.eik" }, Downloaded());
        }

        [Fact]
        public void GetEikonXmlUrlThroughAClosedProxyGivesEmpty()
        {
            // FreePort gives a port with nothing listening, so the connection fails. The lookup
            // must answer with an empty string rather than throw.
            var manager = Manager("http://127.0.0.1:" + LoopbackServer.FreePort());

            Assert.Equal("", manager.GetEikonXmlUrl(new DownloadManager.DownloadInfo { Platform = "PROD", Region = "AMERS2", Product = "EIKON32" }));
        }
    }
}
