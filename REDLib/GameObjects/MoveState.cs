namespace REDLib.GameObjects
{
    public enum MoveState : byte
    {
        Walking = 0
    }
}
