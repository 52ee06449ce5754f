/*
 * Byte-backed enum with no named members; any byte value casts to it.
 */
namespace REDLib
{
    public enum LogoutType : byte
    {
    }
}
