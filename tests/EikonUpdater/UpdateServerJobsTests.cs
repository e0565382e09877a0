/*
 * Exercises MachineRegistration, ManualUpdate and DownloadManager over HTTP against the server
 * held by the base class. Each test first writes the installed version and add-ons with
 * WriteConfig, then publishes packages with AddPackage. Requests are built by Info, so every call
 * carries the same server URL, session cookie and silent mode. Check-update outcomes arrive
 * through the CheckUpdateCompleted event, so handlers are attached before CheckForUpdate and the
 * return-code getters are read afterwards. The Collection attribute keeps these tests from running
 * in parallel with the rest of the EikonConfig collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using QUADARIO.EikonUpdater;
using Xunit;

namespace Tests.EikonUpdater
{
    /// <summary>
    /// Registration, check-update, the manual update list and the add-on download against the
    /// stand-in update server, with the configuration read by ConfigReader.
    /// </summary>
    [Collection("EikonConfig")]
    public class UpdateServerJobsTests : StandInTests
    {
        /// <summary>
        /// The StringIds passed in become the pending install version. The current version and the
        /// backup list are empty objects rather than null.
        /// </summary>
        private MachineRegistration.EikonInfo Info(params string[] pending)
        {
            return new MachineRegistration.EikonInfo
            {
                UpdateServerURL = Server.Url,
                CookieName = "session",
                CookieValue = "1",
                IsSilentMode = true,
                PendingInstallVersion = new MachineRegistration.InstalledVersionInfo { StringIdSet = new HashSet<string>(pending) },
                CurrentInstalledVersion = new MachineRegistration.InstalledVersionInfo(),
                BackupInstalledVersionList = new List<MachineRegistration.InstalledVersionInfo>()
            };
        }

        [Fact]
        public void RegisterFreshInstallSendsTheRegistrationEncrypted()
        {
            WriteConfig("4.0.0");

            Assert.True(new MachineRegistration().RegisterFreshInstall(Info()));

            // Single fails on zero or several registrations, so exactly one registration must
            // reach the server.
            Assert.Equal(Environment.MachineName, Server.Registrations.Single().MachineName);
        }

        [Fact]
        public void CheckForUpdateDownloadsTheNewerPackageIntoToInstallAndASecondCheckCompletesToo()
        {
            WriteConfig("4.0.0");
            // EIKON4.1 at 4.1.0 is newer than the 4.0.0 written above, so it is offered. The
            // returned bytes are later compared with the downloaded file.
            var core = AddPackage("core.eik", "CORE", "EIKON4.1", "4.1.0", "x64");
            var registration = new MachineRegistration();
            // AutoResetEvent resets after each successful WaitOne, so the same event times both
            // checks in turn.
            var completed = new AutoResetEvent(false);
            MachineRegistration.CheckUpdateEventArgs result = null;
            registration.CheckUpdateCompleted += (s, e) => { result = e; completed.Set(); };

            // A true result only means the check started; completion is known from the event,
            // waited for up to 30 seconds.
            Assert.True(registration.CheckForUpdate(Info()));
            Assert.True(completed.WaitOne(30000), "the check never completed");

            Assert.False(result.isNoUpdate);
            Assert.Equal(core, File.ReadAllBytes(Path.Combine(Root, "cache", "ToInstall", "core.eik")));
            Assert.Equal(0, registration.GetDownloadReturnCode());

            // The package is already in ToInstall by now, and the check must still raise
            // CheckUpdateCompleted.
            Assert.True(registration.CheckForUpdate(Info()));
            Assert.True(completed.WaitOne(30000), "the second check never completed");
        }

        [Theory]
        [InlineData("4.1.0", new string[0], 0)]        // the server answers 204
        [InlineData("4.0.0", new[] { "EIKON4.1" }, 5)] // the offer is already pending
        public void CheckForUpdateWithNothingToFetchReportsNoUpdate(string installed, string[] pending, int code)
        {
            WriteConfig(installed);
            AddPackage("core.eik", "CORE", "EIKON4.1", "4.1.0", "x64");
            var registration = new MachineRegistration();
            MachineRegistration.CheckUpdateEventArgs result = null;
            // Unlike the download case there is no wait, so the event must already have fired when
            // CheckForUpdate returns.
            registration.CheckUpdateCompleted += (s, e) => result = e;

            Assert.True(registration.CheckForUpdate(Info(pending)));

            Assert.True(result.isNoUpdate);
            Assert.Equal(code, registration.GetCheckupdateReturnCode());
            // Nothing was fetched, so no cache folder may have been created.
            Assert.False(Directory.Exists(Path.Combine(Root, "cache")));
        }

        [Fact]
        public void CheckForUpdateWithoutAServerUrlGivesCode2()
        {
            var registration = new MachineRegistration();
            var info = Info();
            info.UpdateServerURL = "";

            // An empty server URL makes CheckForUpdate return false with return code 2, with no
            // configuration written by this test.
            Assert.False(registration.CheckForUpdate(info));

            Assert.Equal(2, registration.GetCheckupdateReturnCode());
        }

        [Theory]
        [InlineData("4.0.0", "EIKON4.1")] // the add-on and the CORE package are offered
        [InlineData("4.1.0", "")]         // only the add-on is offered
        [InlineData("4.2.0", "")]         // the server answers 204
        public void GetCoreUpdateVersionGivesTheStringIdOfTheOfferedCorePackage(string installed, string expected)
        {
            // PP is written as installed, so the PP 4.2.0 package is offered as an add-on update
            // below 4.2.0. Expected is empty whenever no CORE package comes back: at 4.1.0 the
            // core is not newer.
            WriteConfig(installed, "PP");
            AddPackage("pp.eik", "ADDON", "PP", "4.2.0", "x64");
            AddPackage("core.eik", "CORE", "EIKON4.1", "4.1.0", "x64");

            Assert.Equal(expected, new MachineRegistration().GetCoreUpdateVersion(Info()));
        }

        [Fact]
        public void GetManualUpdateListListsTheAddOnsNotInstalled()
        {
            // PP is recorded as installed, so of the two add-ons only NEWS should be listed;
            // Single also proves PP is left out.
            WriteConfig("4.0.0", "PP");
            AddPackage("pp.eik", "ADDON", "PP", "4.0.0", "x64");
            AddPackage("news.eik", "ADDON", "NEWS", "4.0.0", "x64");

            var list = new ManualUpdate().GetManualUpdateList(new ManualUpdate.ManualUpdateInfo
            {
                UpdateServerURL = Server.Url,
                CookieName = "session",
                CookieValue = "1",
                IsSilentMode = true
            });

            Assert.Equal("NEWS", list.Single().StringID);
        }

        [Fact]
        public void DownLoadAddonDownloadsTheAddOnTheServerNames()
        {
            WriteConfig("4.0.0");
            var addOn = AddPackage("news.eik", "ADDON", "NEWS", "4.0.0", "x64");
            var manager = new DownloadManager { SilentMode = true };
            var info = new DownloadManager.EikonInfo { UpdateServerURL = Server.Url, CookieName = "session", CookieValue = "1" };
            string folder = Path.Combine(Root, "addons");

            // RunBatch around DownLoadAddon must give Completed, and the file keeps the server's
            // name news.eik inside the target folder.
            Assert.Equal("Completed", RunBatch(manager, () => manager.DownLoadAddon(info, "NEWS", folder)));

            Assert.Equal(addOn, File.ReadAllBytes(Path.Combine(folder, "news.eik")));
        }
    }
}
