/*
 * Defines the kinds of interruption named in the scripting namespace, as a plain enum.
 */
namespace ZoneServer.Scripting
{
    public enum InterruptType
    {
        HPLow,
        PlayerEliminate,
        TimeOut,
        DeadIndex
    }
}
