namespace REDLib.GameObjects.Characters
{
    /// <summary>A character's class, its number that of ClassName.shn (1-25 the five jobs of the first five lines, 26 on Crusader); the names are those of the base classes (first job of a line).</summary>
    public enum CharacterClass : byte
    {
        Warrior = 1,
        Fury = 1,
        Monk = 6,
        Mechanic = 6,
        Hint = 11,
        Pathfinder = 11,
        Bullet = 11,
        Gunner = 11,
        Magician = 16,
        Psykeeper = 16,
        Thief = 21,
        Acrobat = 21,
        Cora = 26,
        Runemaster = 26,
        Crusader = 26
    }
}
