using System.Collections.Generic;
using System.IO;
using System.Linq;
using launcher.Models;
using Newtonsoft.Json;

namespace launcher.Core
{
    /// <summary>
    /// Saves each game's chosen options between runs.
    /// </summary>
    public static class GameSettings
    {
        /// <summary>
        /// This is relative, beside the Assets folder.
        /// </summary>
        private const string SettingsFile = "settings.json";

        private class SavedGame
        {
            public string ConfigurationVersion { get; set; }
            public Dictionary<string, bool> Enabled { get; set; }
        }

        /// <summary>
        /// Restores the saved Enabled values, matched by game Name and option Name. Choices saved
        /// under another ConfigurationVersion are dropped, so the catalogue's defaults stand.
        /// </summary>
        public static void DeserializeSettings(IEnumerable<GameModel> games)
        {
            if (!File.Exists(SettingsFile))
                return;

            var saved = JsonConvert.DeserializeObject<Dictionary<string, SavedGame>>(File.ReadAllText(SettingsFile));

            foreach (var game in games)
            {
                if (!saved.TryGetValue(game.Name, out var entry) || entry.ConfigurationVersion != game.ConfigurationVersion)
                    continue;

                foreach (var option in game.Configuration)
                    if (entry.Enabled.TryGetValue(option.Name, out var enabled))
                        option.Enabled = enabled;
            }
        }

        public static void SerializeSettings(IEnumerable<GameModel> games)
        {
            var saved = games.ToDictionary(g => g.Name, g => new SavedGame
            {
                ConfigurationVersion = g.ConfigurationVersion,
                Enabled = g.Configuration.ToDictionary(o => o.Name, o => o.Enabled)
            });

            File.WriteAllText(SettingsFile, JsonConvert.SerializeObject(saved, Formatting.Indented));
        }
    }
}
