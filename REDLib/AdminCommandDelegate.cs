/*
 * Signature of an admin command's handler: the issuing character and its arguments.
 */
using REDLib.GameObjects.Characters;

namespace REDLib
{
    public delegate void AdminCommandDelegate(Character character, string[] args);
}
