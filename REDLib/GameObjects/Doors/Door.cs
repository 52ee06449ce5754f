using REDLib.GameObjects.Mobs;
using REDLib.Networking.Messages.Structures.BriefInfo;

namespace REDLib.GameObjects.Doors
{
    /// <summary>A door a map script builds: its mob kind or static object, its scale, and the block area it opens or closes.</summary>
    public class Door : GameObject
    {
        public Door() : base(GameObjectType.Door)
        {
        }

        public Mob Mob { get; set; }
        public string Block { get; set; } = "";
        public ushort Scale { get; set; }
        public bool IsOpen { get; private set; }

        public void Open() => SetOpen(true);

        public void Close() => SetOpen(false);

        /// <summary>Changes the door's state and shows the door as it is now to the characters that see it.</summary>
        private void SetOpen(bool open)
        {
            IsOpen = open;
            new PROTO_NC_BRIEFINFO_DOOR_CMD(new[] { this }).Broadcast(this);
        }
    }
}
