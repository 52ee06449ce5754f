/*
 * Builds the messages that tell clients a character got on or off a mount, and the mount's hunger.
 * Both ride-on messages write the mount through RideInfo, so they carry the same fields; the
 * messages about someone else put the rider's handle first.
 */
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Movers;

namespace REDLib.Networking.Messages.Structures.Mover
{
    /// <summary>A mount as the ride messages carry it: its handle, its item ID, its grade, and whether one rides as passenger.</summary>
    internal static class RideInfo
    {
        /// <summary>
        /// Writes handle, item ID, grade and passenger flag in that order, which both ride-on
        /// messages share.
        /// </summary>
        public static void Write(NetworkMessage message, MoverInstance mount, bool isPassenger)
        {
            // The cast keeps only the low 16 bits, so a handle of 70000 goes out as 4464.
            message.Write((ushort)mount.Handle);
            message.Write(mount.Mover.Item.ID);
            message.Write(mount.Grade);
            message.Write(isPassenger);
        }
    }

    public class PROTO_NC_MOVER_RIDE_ON_CMD : NetworkMessage
    {
        public PROTO_NC_MOVER_RIDE_ON_CMD() : base(NETCOMMAND.NC_MOVER_RIDE_ON_CMD) { }

        public PROTO_NC_MOVER_RIDE_ON_CMD(MoverInstance mount, bool isPassenger) : this()
        {
            RideInfo.Write(this, mount, isPassenger);
        }
    }

    public class PROTO_NC_MOVER_SOMEONE_RIDE_ON_CMD : NetworkMessage
    {
        public PROTO_NC_MOVER_SOMEONE_RIDE_ON_CMD() : base(NETCOMMAND.NC_MOVER_SOMEONE_RIDE_ON_CMD) { }

        public PROTO_NC_MOVER_SOMEONE_RIDE_ON_CMD(Character character, MoverInstance mount, bool isPassenger) : this()
        {
            // The rider's handle comes before the RideInfo fields; after it the layout matches
            // NC_MOVER_RIDE_ON_CMD.
            Write((ushort)character.Handle);
            RideInfo.Write(this, mount, isPassenger);
        }
    }

    public class PROTO_NC_MOVER_RIDE_OFF_CMD : NetworkMessage
    {
        /// <summary>
        /// The rider's own dismount has no body, while the someone variant carries a handle.
        /// </summary>
        public PROTO_NC_MOVER_RIDE_OFF_CMD() : base(NETCOMMAND.NC_MOVER_RIDE_OFF_CMD) { }
    }

    public class PROTO_NC_MOVER_SOMEONE_RIDE_OFF_CMD : NetworkMessage
    {
        public PROTO_NC_MOVER_SOMEONE_RIDE_OFF_CMD() : base(NETCOMMAND.NC_MOVER_SOMEONE_RIDE_OFF_CMD) { }

        public PROTO_NC_MOVER_SOMEONE_RIDE_OFF_CMD(Character character) : this()
        {
            Write((ushort)character.Handle);
        }
    }

    /// <summary>The mount's hunger (its HP).</summary>
    public class PROTO_NC_MOVER_HUNGRY_CMD : NetworkMessage
    {
        public PROTO_NC_MOVER_HUNGRY_CMD() : base(NETCOMMAND.NC_MOVER_HUNGRY_CMD) { }

        public PROTO_NC_MOVER_HUNGRY_CMD(ushort hunger) : this()
        {
            Write(hunger);
        }
    }
}
