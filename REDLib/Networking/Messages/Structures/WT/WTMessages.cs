namespace REDLib.Networking.Messages.Structures.WT
{
    /// <summary>The answer to putting a weapon title license on a weapon: both cells, the set, and the result.</summary>
    public class PROTO_NC_WT_LICENSE_ACK : NetworkMessage
    {
        public PROTO_NC_WT_LICENSE_ACK() : base(NETCOMMAND.NC_WT_LICENSE_ACK) { }

        public PROTO_NC_WT_LICENSE_ACK(byte licenseSlot, byte licenseState, byte weaponSlot, byte weaponState, byte set, ushort result) : this()
        {
            Write(licenseSlot);
            Write(licenseState);
            Write(weaponSlot);
            Write(weaponState);
            Write(set);
            Write(result);
        }
    }
}
