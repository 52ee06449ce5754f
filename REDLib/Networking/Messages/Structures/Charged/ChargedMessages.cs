/*
 * Builds the messages that start and end a charged buff: the start writes the buff as
 * MessageWriter.WriteChargedBuff lays it out, and the end sends only the buff's key.
 */
using REDLib.GameObjects.Effects;
using REDLib.Networking.Messages.Structures.Item;

namespace REDLib.Networking.Messages.Structures.Charged
{
    public class PROTO_NC_CHARGED_BUFFSTART_CMD : NetworkMessage
    {
        public PROTO_NC_CHARGED_BUFFSTART_CMD(ChargedBuff buff) : base(NETCOMMAND.NC_CHARGED_BUFFSTART_CMD)
        {
            MessageWriter.WriteChargedBuff(this, buff);
        }
    }

    public class PROTO_NC_CHARGED_BUFFTERMINATE_CMD : NetworkMessage
    {
        public PROTO_NC_CHARGED_BUFFTERMINATE_CMD(int buffKey) : base(NETCOMMAND.NC_CHARGED_BUFFTERMINATE_CMD)
        {
            // The key goes out as an unsigned 32-bit value with the same bits as the int.
            Write((uint)buffKey);
        }
    }
}
