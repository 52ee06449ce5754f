using REDLib.Networking;

namespace REDLib.Local
{
    /// <summary>Another zone server of the world, and the connection to it.</summary>
    public class Zone
    {
        public byte Number { get; set; }
        public string IPAddress { get; set; }
        public int Port { get; set; }
        public Client Client { get; set; }
    }
}
