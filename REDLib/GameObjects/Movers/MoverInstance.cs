using REDLib.GameObjects.Characters;

namespace REDLib.GameObjects.Movers
{
    /// <summary>An owned mount: its grade and feed (hunger points), and on the map the object its rider sits on.</summary>
    public class MoverInstance : GameObject
    {
        public MoverInstance(Mover mover) : base(GameObjectType.Mover)
        {
            Mover = mover;
            CurrentHP = mover?.Hunger?.CreateHunger ?? 0;
        }

        public Mover Mover { get; set; }
        public Character Owner { get; set; }
        public Character Passenger { get; set; }
        public byte Grade { get; set; }
        public int CurrentHP { get; set; }
        public byte InventorySlot { get; set; }
        public long LastTick { get; set; }
    }
}
