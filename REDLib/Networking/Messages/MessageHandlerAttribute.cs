using System;

namespace REDLib.Networking.Messages
{
    /// <summary>Marks a static method(NetworkMessage) as the handler of a command.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class MessageHandlerAttribute : Attribute
    {
        public NETCOMMAND Command { get; }

        public MessageHandlerAttribute(NETCOMMAND command)
        {
            Command = command;
        }
    }
}
