using REDLib.Collections;

namespace REDLib.GameObjects.Items
{
    /// <summary>An item lying on a map: who dropped it, when, and who may pick it up.</summary>
    public class DropItem : GameObject
    {
        public DropItem(ItemInstance itemInstance) : base(GameObjectType.Item)
        {
            ItemInstance = itemInstance;
        }

        public ItemInstance ItemInstance { get; set; }
        public GameObject DroppedBy { get; set; }

        /// <summary>Time.Milliseconds() when it was dropped.</summary>
        public long DropTime { get; set; }

        /// <summary>Everyone may pick it up (its loot time has passed).</summary>
        public bool IsLootable { get; set; }

        /// <summary>CharNos of those who may pick it up before it becomes lootable.</summary>
        public FastList<int> CanLoot { get; set; } = new FastList<int>();
    }
}
