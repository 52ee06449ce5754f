namespace REDLib.Networking.Messages
{
    public partial class NetworkMessage
    {
        /// <summary>Changes one byte already written into the payload (a field set after construction).</summary>
        protected void Overwrite(int offset, byte value)
        {
            Writer.Flush();
            if (offset < 0 || offset >= Stream.Length)
                throw new global::System.ArgumentOutOfRangeException(nameof(offset));
            Stream.GetBuffer()[offset] = value;
        }
    }
}
