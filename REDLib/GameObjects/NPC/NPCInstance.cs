using REDLib.Collections;
using REDLib.GameObjects.Mobs;
using REDLib.World;

namespace REDLib.GameObjects.NPC
{
    /// <summary>An NPC (World/NPC.txt): a mob kind with a role, the quests it starts, the items it sells or the gate it opens.</summary>
    public class NPCInstance : MobInstance
    {
        public NPCInstance(Mob mob) : base(mob, GameObjectType.NPC)
        {
            IsAIEnabled = false;
        }

        public NPCRole Role { get; set; }
        public string RoleArg { get; set; }
        public MapLinkGate Gate { get; set; }
        public FastList<REDLib.Quests.Quest> Quests { get; set; } = new FastList<REDLib.Quests.Quest>();
        public FastList<MenuItem> ShopItems { get; } = new FastList<MenuItem>();
    }
}
