/*
 * Tests for the core library: a duration parser, a try-lookup over a property provider, directory
 * emptying, the logger's trace output, proxy setup from stored registry credentials, and the
 * lacutil tool. Tests that change process-wide state restore it in finally blocks, so other tests
 * never see it: the Trace listeners, the default web proxy and the user registry key. The last
 * test runs lacutil.exe as a child process under mono, with a fresh HOME, and checks what it
 * prints and its exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using CyvaVio.Core;
using CyvaVio.Core.Logs;
using CyvaVio.Core.Network;
using CyvaVio.Lac;
using KobraProviderManager;
using Microsoft.Win32;
using Xunit;

namespace Tests.CyvaVio
{
    public class CoreTests
    {
        /// <summary>
        /// The expected value adds each unit in seconds: for example 2d is 172800 and 4m is 240.
        /// Empty text parses to zero rather than throwing.
        /// </summary>
        [Theory]
        [InlineData("1w 2d 3h 4m 5s", 604800 + 172800 + 10800 + 240 + 5)]
        [InlineData("", 0)]
        public void JiraDurationSumsEveryUnit(string text, long seconds)
        {
            Assert.Equal(TimeSpan.FromSeconds(seconds), JiraDuration.Parse(text));
        }

        /// <summary>
        /// "3x" has a unit letter the parser does not know. "1h 30" ends in a number with no unit.
        /// Both must throw FormatException instead of being skipped.
        /// </summary>
        [Theory]
        [InlineData("3x")]
        [InlineData("1h 30")]
        public void JiraDurationRejectsUnknownUnitsAndTrailingDigits(string text)
        {
            Assert.Throws<FormatException>(() => JiraDuration.Parse(text));
        }

        // A provider double: the dictionary's lookup throws for a missing key, as the server does.
        private class DictionaryProvider : IKobraPropertyProvider
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            public string GetPropertyValue(string key) { return Values[key]; }
            /// <summary>
            /// The expand flag is ignored, so both lookups fail the same way for an unknown key.
            /// </summary>
            public string GetPropertyValueEx(bool expand, string key) { return Values[key]; }
        }

        /// <summary>
        /// TryGetPropertyValue is called on the provider. It must hand back a present value
        /// unchanged, and turn the dictionary's KeyNotFoundException into false with value set to
        /// null.
        /// </summary>
        [Fact]
        public void TryGetPropertyValueTurnsAFailedLookupIntoFalse()
        {
            var provider = new DictionaryProvider();
            provider.Values["COMMON.APPSERVER.ENABLED"] = "true";
            string value;

            Assert.True(provider.TryGetPropertyValue("COMMON.APPSERVER.ENABLED", out value));
            Assert.Equal("true", value);
            Assert.False(provider.TryGetPropertyValue("MISSING", out value));
            Assert.Null(value);
        }

        [Fact]
        public void EmptyDirectoryRemovesEverythingButTheRoot()
        {
            // A fresh GUID folder name keeps runs from colliding with each other or with
            // leftovers.
            string root = Path.Combine(Path.GetTempPath(), "lac-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "a", "b"));
            File.WriteAllText(Path.Combine(root, "top.txt"), "x");
            File.WriteAllText(Path.Combine(root, "a", "b", "deep.txt"), "x");
            try
            {
                // The file two levels down checks that removal recurses. The root itself must
                // still exist afterwards. A timeout of 250 lies inside the accepted range.
                IOHelper.EmptyDirectory(root, 250);

                Assert.True(Directory.Exists(root));
                Assert.Empty(Directory.GetFileSystemEntries(root));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// -1 and 1001 each sit one past an end of the range 0 to 1000, and both must be refused
        /// with ArgumentException.
        /// </summary>
        [Theory]
        [InlineData(-1)]
        [InlineData(1001)]
        public void EmptyDirectoryRejectsTimeoutsOutsideOneSecond(double timeout)
        {
            Assert.Throws<ArgumentException>(() => IOHelper.EmptyDirectory(Path.GetTempPath(), timeout));
        }

        [Fact]
        public void LoggerWritesSeveritySourceAndTextToTrace()
        {
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            // Trace.Listeners is shared by the whole process, so the listener is removed in
            // finally to stop later tests writing into this writer.
            Trace.Listeners.Add(listener);
            try
            {
                ISimpleLog log = Logger.InfrastructureLogger;
                // The text holds "{0}" and "{x}", and the assert expects both verbatim. Passing
                // the text through string.Format with no arguments would throw on them, so the
                // logger must not do that.
                log.Log(LogSeverity.Warning, "Probe", "value {0} and {x}");
                // Flush pushes anything the listener still holds into the StringWriter before its
                // contents are read.
                listener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            Assert.Contains("[Warning] Probe: value {0} and {x}", writer.ToString());
        }

        [Fact]
        public void DefaultProxyTakesTheStoredFdm6Credentials()
        {
            // Mono keeps the current user's registry under $HOME/.mono/registry; the key is removed after.
            const string key = @"Software\Minerex Calleria\FDM6";
            // Init replaces WebRequest.DefaultWebProxy for the whole process, so the previous
            // proxy is kept here and put back in finally.
            IWebProxy previous = WebRequest.DefaultWebProxy;
            using (var k = Registry.CurrentUser.CreateSubKey(key))
            {
                k.SetValue("ProxyUser", "fdm-user");
                k.SetValue("ProxyPassword", "fdm-secret");
            }
            try
            {
                // Init must report success, and the default proxy's credentials must carry the two
                // stored registry values.
                Assert.True(DefaultProxySettings.Init());

                var credentials = (NetworkCredential)WebRequest.DefaultWebProxy.Credentials;
                Assert.Equal("fdm-user", credentials.UserName);
                Assert.Equal("fdm-secret", credentials.Password);
            }
            finally
            {
                // DeleteSubKeyTree removes the key together with any subkeys.
                Registry.CurrentUser.DeleteSubKeyTree(key);
                WebRequest.DefaultWebProxy = previous;
            }
        }

        [Fact]
        public void LacutilReportsTheMissingProviderAndExitsWithMinusOne()
        {
            string home = Path.Combine(Path.GetTempPath(), "lacutil-" + Guid.NewGuid().ToString("N"));
            // Runs lacutil.exe from the test output folder under mono. The path is quoted so
            // spaces survive. Redirecting output requires UseShellExecute to be false.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lacutil.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // HOME points at a folder that does not exist yet. The tool therefore finds no
            // per-user registry or settings and has to report that it cannot get a provider.
            start.EnvironmentVariables["HOME"] = home;
            using (var process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so a full output pipe cannot block
                // the child while the test waits for it.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                // On Unix an exit code of -1 reaches the parent as 255. The sbyte cast turns 255
                // back into -1.
                Assert.Equal(-1, (sbyte)process.ExitCode);
                Assert.Contains("Error obtaining configuration provider", output);
            }
            // The tool may have created HOME, so the folder is removed only if it exists.
            if (Directory.Exists(home)) Directory.Delete(home, true);
        }
    }
}
