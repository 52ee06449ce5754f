/*
 * Byte-backed move state of an object: 0 walking, 1 running.
 */
namespace REDLib.GameObjects
{
    public enum MoveState : byte
    {
        Walking = 0,
        Running = 1
    }
}
