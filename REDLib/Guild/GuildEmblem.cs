/*
 * A guild emblem stored as two byte numbers: a file and an icon.
 */
namespace REDLib.Guild
{
    public class GuildEmblem
    {
        public byte FileNo { get; set; }
        public byte IconNo { get; set; }
    }
}
