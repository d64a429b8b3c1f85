/*
 * Runs GameUpdater end to end against an HttpListener on loopback. Each test builds a manifest
 * whose files it serves. It then checks the status sequence, the progress counts, the bytes on
 * disk and which files are listed as out of date. GameUpdater's paths are relative, so the
 * constructor moves the working directory into a new temp folder, and Dispose moves it back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using launcher.Core;
using Newtonsoft.Json;
using Xunit;

namespace launcher.Tests
{
    /// <summary>
    /// Each test installs into a fresh working directory, from files served on this machine.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        private readonly HttpListener server = new HttpListener();
        private readonly Dictionary<string, byte[]> served = new Dictionary<string, byte[]>();
        private readonly string baseUrl;
        private readonly string previousDirectory = Directory.GetCurrentDirectory();

        public UpdaterTests()
        {
            var directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(directory);
            Directory.SetCurrentDirectory(directory);

            // Binding port 0 lets the system pick a free loopback port. The listener is then
            // stopped so HttpListener can claim that port under its prefix.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            // HttpListener prefixes must end in a slash, and Manifest builds each file URL by
            // appending to this.
            baseUrl = $"http://127.0.0.1:{((IPEndPoint) port.LocalEndpoint).Port}/";
            port.Stop();
            server.Prefixes.Add(baseUrl);
            server.Start();
            // Serve runs in the background for the life of the fixture and is not awaited.
            Task.Run(Serve);
        }

        public void Dispose()
        {
            server.Close();
            Directory.SetCurrentDirectory(previousDirectory);
        }

        private async Task Serve()
        {
            // Closing the listener in Dispose ends this loop.
            while (server.IsListening)
            {
                var context = await server.GetContextAsync();
                // A request for /1/data/a.txt maps back to the key "1/data/a.txt" that Manifest
                // stored.
                var body = served[context.Request.Url.AbsolutePath.TrimStart('/')];
                await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Serves the files and returns a manifest that lists them with their sizes and hashes.
        /// </summary>
        private UpdaterManifest Manifest(string version, params (string Path, string Text)[] files)
        {
            // Select is lazy, but SerializeObject enumerates it below, so every file is in served
            // before the manifest is built.
            var entries = files.Select(f =>
            {
                var bytes = Encoding.UTF8.GetBytes(f.Text);
                served[version + "/" + f.Path] = bytes;
                // Json.NET matches these lower-case names to the manifest's properties without
                // regard to case. The upper-case hex from Convert.ToHexString passes because
                // HashMatches ignores case.
                return new
                {
                    path = f.Path,
                    bytes = bytes.Length,
                    hash = Convert.ToHexString(SHA256.HashData(bytes)),
                    url = baseUrl + version + "/" + f.Path
                };
            });
            return new UpdaterManifest(JsonConvert.SerializeObject(new { version, files = entries }));
        }

        private static List<UpdaterStatus> RecordStatuses(Updater updater)
        {
            var statuses = new List<UpdaterStatus>();
            updater.OnUpdaterStatusChanged += (u, e) => statuses.Add(u.Status);
            return statuses;
        }

        [Fact]
        public async Task FreshInstallDownloadsEveryFileAndEndsReady()
        {
            var updater = new GameUpdater(Manifest("1", ("game.cmd", "@echo %*"), ("data/a.txt", "alpha")), "game");

            Assert.True(updater.CheckForUpdate());
            Assert.Equal(UpdaterStatus.NeedsInstall, updater.Status);

            var list = await updater.GetUpdateList();
            // "@echo %*" is 8 UTF-8 bytes and "alpha" is 5, and the list keeps manifest order.
            Assert.Equal(new[] { ("game.cmd", 8L), ("data/a.txt", 5L) }, list.Select(f => (f.Path, f.Bytes)));

            // Recording starts after CheckForUpdate, so its NeedsInstall is not in the expected
            // list.
            var statuses = RecordStatuses(updater);
            long progress = 0;
            updater.OnUpdaterProgressChanged += (u, e) => progress = u.BytesReceived;
            await updater.StartUpdate(false, list);

            Assert.Equal(new[] { UpdaterStatus.Updating, UpdaterStatus.Ready }, statuses);
            // 13 = 8 + 5, the sum of Bytes over the list.
            Assert.Equal(13, updater.BytesTotal);
            // The last progress event saw every byte received.
            Assert.Equal(updater.BytesTotal, progress);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(updater.GetOutputDirectory(), "data/a.txt")));
            // Games/game.version now holds "1", matching the manifest, so the status is Ready.
            Assert.False(updater.CheckForUpdate());
        }

        [Fact]
        public async Task NewVersionListsOnlyTheChangedFile()
        {
            var updater = new GameUpdater(Manifest("1", ("game.cmd", "@echo %*"), ("data/a.txt", "alpha")), "game");
            // Installs version 1 first, so the version file and the files on disk exist.
            await updater.StartUpdate(false, await updater.GetUpdateList());

            // Same size, other content: only the hash tells them apart.
            updater.Manifest = Manifest("2", ("game.cmd", "@echo %*"), ("data/a.txt", "gamma"));

            Assert.True(updater.CheckForUpdate());
            Assert.Equal(UpdaterStatus.NeedsUpdate, updater.Status);
            // game.cmd keeps its size and hash, so only data/a.txt is out of date.
            Assert.Equal(new[] { "data/a.txt" }, (await updater.GetUpdateList()).Select(f => f.Path));
        }

        [Fact]
        public async Task VerifyInstallationDownloadsOnlyTheCorruptFileAgain()
        {
            var updater = new GameUpdater(Manifest("1", ("game.cmd", "@echo %*"), ("data/a.txt", "alpha")), "game");
            await updater.StartUpdate(false, await updater.GetUpdateList());
            var file = Path.Combine(updater.GetOutputDirectory(), "data/a.txt");
            // Same length as "alpha", so only the hash check in OutOfDate catches the change.
            File.WriteAllText(file, "alpxa");

            var statuses = RecordStatuses(updater);
            await updater.VerifyInstallation();

            // VerifyInstallation sets its own status before StartUpdate sets Updating and then
            // Ready.
            Assert.Equal(new[] { UpdaterStatus.VerifyingInstallation, UpdaterStatus.Updating, UpdaterStatus.Ready },
                statuses);
            // Only the 5-byte corrupted file is counted, so game.cmd is not downloaded again.
            Assert.Equal(5, updater.BytesTotal);
            Assert.Equal("alpha", File.ReadAllText(file));
        }

        [Fact]
        public async Task DownloadThatDoesNotMatchItsHashThrowsAndInstallsNothing()
        {
            var updater = new GameUpdater(Manifest("1", ("game.cmd", "@echo %*")), "game");
            // Replaces what the URL serves after the manifest took its hash from the first text,
            // so the download fails its hash check.
            served["1/game.cmd"] = Encoding.UTF8.GetBytes("@del *.*");

            await Assert.ThrowsAsync<InvalidDataException>(async () =>
                await updater.StartUpdate(false, await updater.GetUpdateList()));
            // The exception comes before the version file is written, so an install is still
            // needed.
            Assert.True(updater.CheckForUpdate());
        }

        [Fact]
        public void ByteSuffixGivesTheValueInTheUnit()
        {
            // The invariant culture formats with "." so the expected "1.50" holds on any machine:
            // 1572864 / 1024² = 1.5.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal("1.50", ByteSuffix.ToSize(1572864L, ByteSuffix.SizeUnits.MB));
        }
    }
}
