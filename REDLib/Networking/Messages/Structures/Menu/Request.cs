using REDLib.GameObjects.Characters;

namespace REDLib.Networking.Messages.Structures.Menu
{
    /// <summary>A question the server puts to a character as a server menu, answered by choosing one of its replies.</summary>
    public class Request
    {
        /// <summary>The text shown above the replies.</summary>
        public string Title { get; set; }

        /// <summary>What the callback works on (a map name to link to, a dropped item ...).</summary>
        public object Argument { get; set; }

        /// <summary>The object the menu belongs to (an NPC), or null.</summary>
        public object Target { get; set; }

        public Character Owner { get; set; }

        /// <summary>The name of the method in ZoneServer.Callbacks.RequestCallbacks that handles the answer.</summary>
        public string Callback { get; set; }

        /// <summary>How far the owner may move from the target before the menu closes.</summary>
        public ushort Range { get; set; }

        public string[] Replies { get; set; }

        public Request(string title, object argument, object target, Character owner, string callback, ushort range, params string[] replies)
        {
            Title = title;
            Argument = argument;
            Target = target;
            Owner = owner;
            Callback = callback;
            Range = range;
            Replies = replies ?? new string[0];
        }
    }
}
