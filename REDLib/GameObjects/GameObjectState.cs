namespace REDLib.GameObjects
{
    /// <summary>What a character or mob is doing (the mode the client shows).</summary>
    public enum GameObjectState : byte
    {
        Idle = 1,
        NORMAL = Idle,
        Active = Idle,
        Battle = 2,
        IN_BATTLE = Battle,
        Dead = 3,
        Dead_2 = 4,
        Riding = 5,
        Trading = 6,
        Warping = 7
    }
}
