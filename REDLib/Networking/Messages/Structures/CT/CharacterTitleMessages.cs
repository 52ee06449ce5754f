/*
 * Builds the character title messages. Each constructor writes its arguments in order after the
 * command header.
 */
using REDLib.CharacterTitles;

namespace REDLib.Networking.Messages.Structures.CT
{
    public class PROTO_NC_CT_SET_CMD : NetworkMessage
    {
        /// <summary>A title given to the character (CT_INFO: type, element, state).</summary>
        public PROTO_NC_CT_SET_CMD(CharacterTitleInstance title) : base(NETCOMMAND.NC_CT_SET_CMD)
        {
            Write((byte)title.Title.Type);
            Write(title.ElementNo);
            // ElementValue is cut to one byte, after the title type and element number.
            Write((byte)title.ElementValue);
        }
    }

    public class PROTO_NC_CT_SET_CURRENT_ACK : NetworkMessage
    {
        public PROTO_NC_CT_SET_CURRENT_ACK(byte title, byte element, ushort mobID, ushort error) : base(NETCOMMAND.NC_CT_SET_CURRENT_ACK)
        {
            // Field order is title, element, mob ID, then the error code last.
            Write(title);
            Write(element);
            Write(mobID);
            Write(error);
        }
    }

    public class PROTO_NC_CT_SET_SOMEONECHANGE_CMD : NetworkMessage
    {
        public PROTO_NC_CT_SET_SOMEONECHANGE_CMD(int handle, byte title, byte element, ushort mobID) : base(NETCOMMAND.NC_CT_SET_SOMEONECHANGE_CMD)
        {
            // Carries the same title fields as SET_CURRENT_ACK, but with the changed character's
            // handle first and no error code.
            Write((ushort)handle);
            Write(title);
            Write(element);
            Write(mobID);
        }
    }
}
