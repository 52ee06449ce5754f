/*
 * Object kind that subclasses pass to GameObject and that GameObjectAllocator records for each
 * handle; aliases share values.
 */
namespace REDLib.GameObjects
{
    public enum GameObjectType : byte
    {
        Character = 0,
        PC = Character,
        Player = Character,
        CHARACTER = Character,
        Mob = 1,
        NPC = 2,
        Item = 3,
        Door = 4,
        Mover = 5,
        Effect = 6,
        Magicfield = 7
    }
}
