namespace launcher.Models
{
    /// <summary>
    /// One game option from the catalogue: Code is passed at launch while it is enabled,
    /// DisabledCode while it is not.
    /// </summary>
    public class GameConfigModel
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string DisabledCode { get; set; }
        public bool OnByDefault { get; set; }

        /// <summary>
        /// Not in the catalogue: set from OnByDefault when the catalogue loads, then from the saved
        /// settings.
        /// </summary>
        public bool Enabled { get; set; }
    }
}
