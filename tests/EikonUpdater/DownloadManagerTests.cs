/*
 * Tests for the download manager and a single Download, run against a loopback HTTP server that
 * serves in-memory files. The server's behaviour comes from the file name prefix: byte ranges,
 * delays, no range support, or failing ranged requests. Every Range header is recorded, so tests
 * can tell whether a resume fetched anything again. Batches are driven to their end event through
 * RunBatch, while the cancel tests call Start and Cancel directly and watch the events with sleeps
 * sized to the server's delay. Files go to a per-test GUID folder removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using QUADARIO.EikonUpdater;
using Xunit;

namespace Tests.EikonUpdater
{
    public class DownloadManagerTests : IDisposable
    {
        /// <summary>
        /// Maps the URL path name to the body served for it.
        /// </summary>
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        /// <summary>
        /// Every Range header received, locked because requests may be served concurrently.
        /// </summary>
        private readonly List<string> _ranges = new List<string>();
        private readonly LoopbackServer _server;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dm-" + Guid.NewGuid().ToString("N"));

        public DownloadManagerTests()
        {
            _server = new LoopbackServer(ServeFile);
        }

        public void Dispose()
        {
            _server.Dispose();
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        // Serves the named file, honouring a "bytes=from-to" range; "slow" files wait a moment first,
        // "plain" files advertise no ranges and "broken" files fail each ranged request.
        private void ServeFile(HttpListenerContext context)
        {
            // The name is the URL path without slashes, so "/a.bin" becomes "a.bin".
            string name = context.Request.Url.AbsolutePath.Trim('/');
            byte[] body;
            if (!_files.TryGetValue(name, out body))
            {
                context.Response.StatusCode = 404;
                return;
            }
            // The 1.5 second wait happens before any header is sent, giving the cancel tests a
            // window in which no response has started.
            if (name.StartsWith("slow")) Thread.Sleep(1500);
            long from = 0, to = body.Length - 1;
            string range = context.Request.Headers["Range"];
            if (range != null)
            {
                // The range is recorded before the broken check, so refused requests are counted
                // too.
                lock (_ranges) _ranges.Add(range);
                if (name.StartsWith("broken"))
                {
                    context.Response.StatusCode = 500;
                    return;
                }
                // For example "bytes=1000-4999" on a 5000-byte body gives from 1000 and to 4999,
                // sending 4000 bytes. A larger end such as 9999 is clamped to the last byte, 4999.
                var parts = range.Substring("bytes=".Length).Split('-');
                from = long.Parse(parts[0]);
                to = Math.Min(to, long.Parse(parts[1]));
                context.Response.StatusCode = 206;
            }
            // "plain" files still honour a Range header, but never advertise range support.
            if (!name.StartsWith("plain")) context.Response.AddHeader("Accept-Ranges", "bytes");
            context.Response.ContentLength64 = to - from + 1;
            context.Response.OutputStream.Write(body, (int)from, (int)(to - from + 1));
        }

        private byte[] AddFile(string name, int size)
        {
            var body = new byte[size];
            // Seeding with the size makes the content repeatable: files of equal size get equal
            // bytes.
            new Random(size).NextBytes(body);
            _files[name] = body;
            return body;
        }

        private static string Hex(HashAlgorithm algorithm, byte[] data)
        {
            // The hash is rendered as lowercase hex, the form these tests pass as a checksum.
            return string.Concat(algorithm.ComputeHash(data).Select(b => b.ToString("x2")));
        }

        // Runs the batch, recording Started and Progress, and returns which end event came.
        private static string Run(DownloadManager manager, List<string> events)
        {
            // Handlers are attached before Start, so the first Started event is not missed. The
            // list is locked because events may arrive on other threads.
            manager.DownloadStarted += (s, e) => { lock (events) events.Add("Started"); };
            manager.DownloadProgress += (s, e) => { lock (events) events.Add("Progress"); };
            return StandInTests.RunBatch(manager, () => { manager.Start(); return true; });
        }

        [Fact]
        public void DownloadsSeveralFilesAndRaisesStartedProgressAndCompleted()
        {
            var a = AddFile("a.bin", 1000);
            // The larger, delayed second file keeps the batch running long enough for progress to
            // be reported.
            var b = AddFile("slow.bin", 300000);
            var manager = new DownloadManager();
            manager.Add("a.bin", _server.Url + "a.bin", _folder);
            manager.Add("b.bin", _server.Url + "slow.bin", _folder);
            var events = new List<string>();

            Assert.Equal("Completed", Run(manager, events));

            Assert.Equal("Started", events.First());
            Assert.Contains("Progress", events);
            Assert.Equal(a, File.ReadAllBytes(Path.Combine(_folder, "a.bin")));
            Assert.Equal(b, File.ReadAllBytes(Path.Combine(_folder, "b.bin")));
            Assert.Equal(2, manager.GetDownloadedFiles().Count);
            Assert.Equal(0, manager.GetDownloadErrorCode());
        }

        /// <summary>
        /// UseSha256 picks which of the two checksums is checked. A mismatch must stop the batch
        /// with code 3 for MD5 or 6 for SHA-256.
        /// </summary>
        [Theory]
        [InlineData(false, 3)]
        [InlineData(true, 6)]
        public void AChecksumMismatchStopsTheBatchAndLeavesNoFile(bool useSha256, int errorCode)
        {
            AddFile("c.bin", 5000);
            var manager = new DownloadManager();
            manager.Add(new DownloadManager.FileDownloadInfo
            {
                FileName = "c.bin",
                Url = _server.Url + "c.bin",
                PathToSave = _folder,
                UseSha256 = useSha256,
                Checksum = new string('0', 32),
                ChecksumSha256 = new string('0', 64)
            });

            Assert.Equal("Stopped", Run(manager, new List<string>()));

            Assert.Equal(errorCode, manager.GetDownloadErrorCode());
            // Not even a temporary file is left behind.
            Assert.Empty(Directory.GetFiles(_folder));
        }

        [Fact]
        public void ANewManagerResumesFromTheMetadataFile()
        {
            var body = AddFile("r.bin", 20000);
            string metadata = Path.Combine(_folder, "checkupdate_metadata.json");
            var first = new DownloadManager();
            // UseResume names the metadata file that records each item's progress.
            first.UseResume(metadata);
            first.Add(new DownloadManager.FileDownloadInfo { FileName = "r.bin", Url = _server.Url + "r.bin", PathToSave = _folder, Checksum = Hex(MD5.Create(), body) });
            Assert.Equal("Completed", Run(first, new List<string>()));
            // After completion the metadata holds a start position of 20000, the full file length.
            Assert.Contains("\"sp\":20000", File.ReadAllText(metadata));
            // Clearing the ranges leaves only the second manager's requests to be counted.
            _ranges.Clear();

            var second = new DownloadManager();
            second.UseResume(metadata);
            second.Add(new DownloadManager.FileDownloadInfo { FileName = "r.bin", Url = _server.Url + "r.bin", PathToSave = _folder, Checksum = Hex(MD5.Create(), body) });
            Assert.Equal("Completed", Run(second, new List<string>()));

            // The finished file named in the metadata is taken as it is; no byte range is fetched again.
            Assert.Empty(_ranges);
            Assert.Equal(body, File.ReadAllBytes(Path.Combine(_folder, "r.bin")));
        }

        [Fact]
        public void ASavedResumePositionIsNotUsedWhenTheServerHasNoRanges()
        {
            var body = AddFile("plain.bin", 5000);
            // The temporary file sits next to the target under the manager's temp suffix and holds
            // the first 1000 bytes.
            string temp = Path.Combine(_folder, "p.bin.EikonUpdater");
            string metadata = Path.Combine(_folder, "checkupdate_metadata.json");
            Directory.CreateDirectory(_folder);
            File.WriteAllBytes(temp, body.Take(1000).ToArray());
            // The metadata claims bytes 1000 of 5000 are done for this URL.
            File.WriteAllText(metadata, "{\"items\":[{\"url\":\"" + _server.Url + "plain.bin\",\"path\":\"" + temp + "\",\"sp\":1000,\"ep\":5000}]}");
            var manager = new DownloadManager();
            manager.UseResume(metadata);
            manager.Add(new DownloadManager.FileDownloadInfo { FileName = "p.bin", Url = _server.Url + "plain.bin", PathToSave = _folder, Checksum = Hex(MD5.Create(), body) });

            // Since ranges are not advertised, the file must be fetched whole. Keeping the saved
            // 1000 bytes and appending the full body would give 6000 bytes and fail the
            // comparison.
            Assert.Equal("Completed", Run(manager, new List<string>()));

            Assert.Equal(body, File.ReadAllBytes(Path.Combine(_folder, "p.bin")));
        }

        [Fact]
        public void AFailedRangedRequestStopsTheBatchAndReleasesTheTempFile()
        {
            AddFile("broken.bin", 5000);
            var manager = new DownloadManager();
            manager.UseResume(Path.Combine(_folder, "checkupdate_metadata.json"));
            manager.Add("b.bin", _server.Url + "broken.bin", _folder);

            Assert.Equal("Stopped", Run(manager, new List<string>()));

            // Opening with FileShare.None throws IOException if any handle to the temporary file
            // is still open, which would fail the test.
            using (new FileStream(Path.Combine(_folder, "b.bin.EikonUpdater"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }
        }

        [Fact]
        public void AThrottledDownloadTakesAtLeastSizeOverRate()
        {
            var body = AddFile("t.bin", 60000);
            var manager = new DownloadManager();
            // 0.2 Mbit/s is 26214 bytes a second.
            manager.Add(new DownloadManager.FileDownloadInfo { FileName = "t.bin", Url = _server.Url + "t.bin", PathToSave = _folder, DownloadThrottle = "0.2" });
            var watch = Stopwatch.StartNew();

            Assert.Equal("Completed", Run(manager, new List<string>()));

            // 60000 bytes at 26214.4 bytes a second takes at least about 2.29 seconds.
            Assert.True(watch.Elapsed.TotalSeconds >= 60000 / 26214.4, "took only " + watch.Elapsed);
            Assert.Equal(body, File.ReadAllBytes(Path.Combine(_folder, "t.bin")));
        }

        [Fact]
        public void ABatchAfterCancelStillEnds()
        {
            AddFile("d.bin", 100);
            var manager = new DownloadManager();
            manager.Add("d.bin", _server.Url + "d.bin", _folder);
            Assert.Equal("Completed", Run(manager, new List<string>()));

            // Cancel comes after the batch has already ended. A later batch must still run to
            // Completed rather than hang.
            manager.Cancel();
            manager.Add("e.bin", _server.Url + "d.bin", _folder);

            Assert.Equal("Completed", Run(manager, new List<string>()));
        }

        [Fact]
        public void CancelWhileABatchRunsEndsItAsStoppedAndStopsItsProgress()
        {
            AddFile("slow.bin", 1000);
            var manager = new DownloadManager();
            manager.Add("s.bin", _server.Url + "slow.bin", _folder);
            var events = new List<string>();
            manager.DownloadStopped += (s, e) => { lock (events) events.Add("Stopped"); };
            manager.DownloadProgress += (s, e) => { lock (events) events.Add("Progress"); };
            // Start is called directly instead of through Run, so only Stopped and Progress are
            // captured.
            manager.Start();
            // After 300 ms the request is still inside the server's 1.5 second delay.
            Thread.Sleep(300);

            manager.Cancel();
            // The wait outlasts the server's delay, so any late progress or second end event would
            // show up.
            Thread.Sleep(1500);

            lock (events) Assert.Equal(new[] { "Stopped" }, events);
        }

        [Fact]
        public void ADownloadWithoutALoggerCompletes()
        {
            var body = AddFile("f.bin", 1000);
            // Download is used on its own, with no logger set, through Init and then Start.
            var download = new Download();
            download.Init(new Download.ItemInfo { FileName = "f.bin", Url = _server.Url + "f.bin", PathToSave = _folder });
            var ended = new ManualResetEvent(false);
            download.RequestCompleted += (s, e) => ended.Set();

            download.Start();

            // Thirty seconds bounds the wait so a hung download fails the test instead of blocking
            // it.
            Assert.True(ended.WaitOne(30000), "the download never completed");
            Assert.Equal(body, File.ReadAllBytes(Path.Combine(_folder, "f.bin")));
        }

        [Fact]
        public void ACancelledDownloadStaysCancelledAndRaisesNoEvent()
        {
            AddFile("slow.bin", 1000);
            var download = new Download();
            download.Init(new Download.ItemInfo { FileName = "s.bin", Url = _server.Url + "slow.bin", PathToSave = _folder });
            var ended = new ManualResetEvent(false);
            download.RequestCompleted += (s, e) => ended.Set();
            download.RequestError += (s, e) => ended.Set();
            download.Start();
            Thread.Sleep(300);

            download.Cancel();

            // Cancel falls within the 1.5 second delay. The 2.5 second wait covers it, and neither
            // RequestCompleted nor RequestError may fire.
            Assert.False(ended.WaitOne(2500), "the cancelled download raised an end event");
            Assert.Equal(DownloadState.Cancelled, download.State);
        }
    }
}
