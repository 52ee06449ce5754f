namespace REDLib.GameObjects.Characters
{
    /// <summary>The class a condition asks for (item actions, mystery vault rows): the number of a base class, or Any.</summary>
    public enum ChrClassType : uint
    {
        Any = 0
    }
}
