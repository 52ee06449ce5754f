/*
 * Kinds of field map, stored in one byte: city, field, instance dungeon.
 */
namespace REDLib.World
{
    public enum FieldMapType : byte
    {
        City = 0,
        Field = 1,
        InstanceDungeon = 2
    }
}
