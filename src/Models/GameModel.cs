/*
 * Holds one game's catalogue entry for JSON serialization with Newtonsoft.Json, alongside
 * runtime-only state for the UI. Image locations round-trip as strings under the keys icon, logo
 * and background. The loaded bitmaps, the feed data provider and the progress fields are marked
 * JsonIgnore, so they are neither written nor read.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;

namespace launcher.Models
{
    public class GameModel : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string AppName { get; set; }
        public string Description { get; set; }

        [JsonIgnore]
        public BitmapImage Icon { get; set; }
        [JsonProperty("icon")]
        public string IconPath { get; set; }
        [JsonIgnore]
        public BitmapImage Logo { get; set; }
        [JsonProperty("logo")]
        public string LogoPath { get; set; }
        [JsonIgnore]
        public BitmapImage Background { get; set; }
        [JsonProperty("background")]
        public string BackgroundPath { get; set; }

        /// <summary>
        /// Newtonsoft.Json converts Uri values to and from their string form.
        /// </summary>
        public Uri Feed { get; set; }
        public Uri Manifest { get; set; }
        public string Launch { get; set; }
        public string PreInstallTask { get; set; }

        [JsonIgnore]
        public XmlDataProvider FeedDataProvider { get; set; }

        /// <summary>
        /// Held in an ObservableCollection, so bound views see later additions and removals.
        /// </summary>
        public ObservableCollection<GameConfigModel> Configuration { get; set; }
        public string ConfigurationVersion { get; set; }

        [JsonIgnore]
        public long Progress { get; set; }
        [JsonIgnore]
        public long ProgressMax { get; set; } = 100;
        [JsonIgnore]
        public string MiniProgressVisibility { get; set; }
        [JsonIgnore]
        public string ProgressMessage { get; set; }

        [JsonIgnore]
        public bool IsStepIndeterminate { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
