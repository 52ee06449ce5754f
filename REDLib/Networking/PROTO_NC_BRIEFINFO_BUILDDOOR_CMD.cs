/*
 * Builds the message for a door placed on a map and lets the door's direction byte be changed in
 * the payload after it has been written.
 */
using REDLib.GameObjects.Doors;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.BriefInfo;

namespace REDLib.Networking
{
    /// <summary>A door built on the map; its direction may be changed until it is sent.</summary>
    public class PROTO_NC_BRIEFINFO_BUILDDOOR_CMD : NetworkMessage
    {
        private const int DirectionOffset = 12;
        private byte direction;

        public PROTO_NC_BRIEFINFO_BUILDDOOR_CMD(Door door) : base(NETCOMMAND.NC_BRIEFINFO_BUILDDOOR_CMD)
        {
            BriefInfoWriter.WriteDoor(this, door);
            // GetBody puts the 2-byte command first, so payload byte 12 is body index 14; keeping
            // the value in a field spares the getter from rebuilding the body.
            direction = GetBody()[2 + DirectionOffset];
        }

        public byte Direction
        {
            get => direction;
            set
            {
                direction = value;
                // Overwrite changes the payload itself, so bodies taken by GetBody after this
                // carry the new direction, while copies taken earlier do not.
                Overwrite(DirectionOffset, value);
            }
        }
    }
}
