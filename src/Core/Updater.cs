using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace launcher.Core
{
    /// <summary>
    /// Installs, updates and verifies the files of one manifest in GetOutputDirectory().
    /// </summary>
    public abstract class Updater
    {
        private static readonly HttpClient Client = new HttpClient();

        private UpdaterStatus status;

        public event Action<Updater, UpdaterStatusEventArgs> OnUpdaterStatusChanged;
        public event Action<Updater, EventArgs> OnUpdaterProgressChanged;

        public UpdaterManifest Manifest { get; set; }

        public UpdaterStatus Status
        {
            get => status;
            set
            {
                status = value;
                OnUpdaterStatusChanged?.Invoke(this, new UpdaterStatusEventArgs());
            }
        }

        #region Download Progress
        public long BytesTotal { get; private set; }
        public long BytesReceived { get; private set; }
        public Stopwatch Timer { get; private set; }
        #endregion

        protected Updater(UpdaterManifest manifest)
        {
            Manifest = manifest;
        }

        public abstract string GetOutputDirectory();

        /// <summary>
        /// The installed version is kept beside the game's folder, so the folder holds only the
        /// manifest's files.
        /// </summary>
        private string VersionFile => GetOutputDirectory() + ".version";

        /// <summary>
        /// Decides from local state alone, without hashing any file.
        /// </summary>
        /// <returns>True when an install or update is needed.</returns>
        public bool CheckForUpdate()
        {
            if (!File.Exists(VersionFile))
                Status = UpdaterStatus.NeedsInstall;
            else if (File.ReadAllText(VersionFile) != Manifest.Version)
                Status = UpdaterStatus.NeedsUpdate;
            else
                Status = UpdaterStatus.Ready;

            return Status != UpdaterStatus.Ready;
        }

        /// <summary>
        /// The manifest's files that are missing or differ on disk.
        /// </summary>
        public Task<List<ManifestFile>> GetUpdateList() => OutOfDate(Manifest.Files);

        /// <summary>
        /// Downloads the files and records the manifest's version.
        /// </summary>
        /// <param name="verify">When true, the files that are already on disk and match the
        /// manifest are left out first, so only missing or corrupt ones are downloaded.</param>
        /// <param name="files">The files to download.</param>
        public async Task StartUpdate(bool verify, IEnumerable<ManifestFile> files)
        {
            var list = verify ? await OutOfDate(files) : files.ToList();

            Status = UpdaterStatus.Updating;
            BytesTotal = list.Sum(f => f.Bytes);
            BytesReceived = 0;
            Timer = Stopwatch.StartNew();

            foreach (var file in list)
                await Download(file);

            File.WriteAllText(VersionFile, Manifest.Version);
            Status = UpdaterStatus.Ready;
        }

        public async Task VerifyInstallation()
        {
            Status = UpdaterStatus.VerifyingInstallation;
            await StartUpdate(true, Manifest.Files);
        }

        private string LocalPath(ManifestFile file) => Path.Combine(GetOutputDirectory(), file.Path);

        private Task<List<ManifestFile>> OutOfDate(IEnumerable<ManifestFile> files)
        {
            // Hashing reads every file, so it runs off the caller's thread.
            return Task.Run(() => files.Where(f =>
            {
                var path = LocalPath(f);
                return !File.Exists(path) || new FileInfo(path).Length != f.Bytes || !HashMatches(path, f);
            }).ToList());
        }

        private async Task Download(ManifestFile file)
        {
            var path = LocalPath(file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            using (var response = await Client.GetAsync(file.Url, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                using (var source = await response.Content.ReadAsStreamAsync())
                using (var target = File.Create(path))
                {
                    var buffer = new byte[81920];
                    int read;
                    while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await target.WriteAsync(buffer, 0, read);
                        BytesReceived += read;
                        OnUpdaterProgressChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }

            if (!HashMatches(path, file))
                throw new InvalidDataException($"The download of {file.Path} does not match the manifest.");
        }

        private static bool HashMatches(string path, ManifestFile file)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(path))
            {
                var hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
                return string.Equals(hash, file.Hash, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
