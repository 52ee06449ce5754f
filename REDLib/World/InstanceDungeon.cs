/*
 * Holds one instance dungeon mode as plain settings: its map, script and level mode, whether it is
 * for a guild or for one player, and the quest and item it needs.
 */
namespace REDLib.World
{
    /// <summary>A row of World/Field.txt (InstanceDungeon): one mode of an instanced map.</summary>
    public class InstanceDungeon
    {
        public byte ID { get; set; }
        public string MapIndx { get; set; }
        public string ScriptName { get; set; }
        public byte ModeIDLv { get; set; }
        public bool IsGuild { get; set; }
        public bool IsIndividual { get; set; }
        public ushort NeedQuest { get; set; }
        public string NeedItem { get; set; }
        public bool ConsumeItem { get; set; }
        public bool LimitTime { get; set; }
    }
}
