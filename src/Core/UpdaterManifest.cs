using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace launcher.Core
{
    /// <summary>
    /// A game's update manifest: the version it installs and the files that make it up.
    /// </summary>
    public class UpdaterManifest
    {
        public string Version { get; set; }
        public List<ManifestFile> Files { get; set; } = new List<ManifestFile>();

        public UpdaterManifest(string raw)
        {
            JsonConvert.PopulateObject(raw, this);
        }
    }

    public class ManifestFile
    {
        /// <summary>
        /// The file's path inside the game's folder.
        /// </summary>
        public string Path { get; set; }
        public long Bytes { get; set; }
        /// <summary>
        /// SHA-256 of the file, as hex.
        /// </summary>
        public string Hash { get; set; }
        public Uri Url { get; set; }
    }
}
