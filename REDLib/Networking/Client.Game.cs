using REDLib.GameObjects.Characters;

namespace REDLib.Networking
{
    public partial class Client
    {
        /// <summary>The character a game client plays, once it has logged in to this zone.</summary>
        public Character Character { get; set; }
    }
}
