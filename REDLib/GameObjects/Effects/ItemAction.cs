namespace REDLib.GameObjects.Effects
{
    /// <summary>An action of an item (ItemAction.shn): when its condition holds, its effect is applied.</summary>
    public class ItemAction
    {
        public ItemActionCondition Condition { get; set; }
        public ItemActionEffect Effect { get; set; }
        public uint CoolTime { get; set; }
        public ushort CoolGroupActionID { get; set; }
    }
}
