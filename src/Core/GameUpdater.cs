using System.IO;

namespace launcher.Core
{
    public class GameUpdater : Updater
    {
        /// <summary>
        /// This is relative, so it resolves against the current working directory, as the Assets
        /// folder does.
        /// </summary>
        private const string AppDirectory = "Games";

        public string AppName { get; }

        public GameUpdater(UpdaterManifest manifest, string appName) : base(manifest)
        {
            AppName = appName;
        }

        /// <summary>
        /// The folder that every game installs under.
        /// </summary>
        public string GetAppDirectory() => AppDirectory;

        public override string GetOutputDirectory() => Path.Combine(GetAppDirectory(), AppName);
    }
}
