namespace REDLib.Networking.Messages.Structures.Friend
{
    public class PROTO_NC_FRIEND_UES_FRIEND_POINT_ACK : NetworkMessage
    {
        /// <summary>Friend points spent: the error, the points left, and the item and lot given for them.</summary>
        public PROTO_NC_FRIEND_UES_FRIEND_POINT_ACK(ushort error, ushort friendPoints, ushort itemID, byte lot) : base(NETCOMMAND.NC_FRIEND_UES_FRIEND_POINT_ACK)
        {
            Write(error);
            Write(friendPoints);
            Write(itemID);
            Write(lot);
        }
    }
}
