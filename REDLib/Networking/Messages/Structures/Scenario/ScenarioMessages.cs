using System;
using REDLib.GameObjects;
using REDLib.Scenario;
using REDLib.Mathematics;

namespace REDLib.Networking.Messages.Structures.Scenario
{
    /// <summary>Texts of variable length: their UTF-8 bytes after their length.</summary>
    internal static class ScenarioText
    {
        /// <summary>
        /// Writes a one-byte length, so the text holds at most 255 bytes; null goes out as an empty
        /// text with length 0.
        /// </summary>
        public static void WriteShort(NetworkMessage message, string text)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text ?? "");
            // Longer text is cut to its first 255 bytes, so the length byte always matches the
            // bytes that follow.
            if (bytes.Length > byte.MaxValue)
                Array.Resize(ref bytes, byte.MaxValue);
            message.Write((byte)bytes.Length);
            message.Write(bytes);
        }

        /// <summary>
        /// Same as WriteShort but with a two-byte length: up to 65535 bytes, with longer text cut
        /// to that.
        /// </summary>
        public static void WriteLong(NetworkMessage message, string text)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text ?? "");
            if (bytes.Length > ushort.MaxValue)
                Array.Resize(ref bytes, ushort.MaxValue);
            message.Write((ushort)bytes.Length);
            message.Write(bytes);
        }
    }

    /// <summary>A script message for the client to show: its index in the client's script table, then its arguments.</summary>
    public class PROTO_NC_SCENARIO_SCRIPTMESSAGE_CMD : NetworkMessage
    {
        public PROTO_NC_SCENARIO_SCRIPTMESSAGE_CMD() : base(NETCOMMAND.NC_SCENARIO_SCRIPTMESSAGE_CMD) { }

        /// <summary>
        /// The script index takes a fixed 32-byte field. Each argument has its own one-byte length,
        /// and a null argument list is sent as a count of 0.
        /// </summary>
        public PROTO_NC_SCENARIO_SCRIPTMESSAGE_CMD(string scriptIndex, params string[] args) : this()
        {
            args = args ?? new string[0];
            Write(scriptIndex, 32);
            Write((byte)args.Length);
            foreach (var arg in args)
                ScenarioText.WriteShort(this, arg);
        }
    }

    /// <summary>A dialog box: the face shown (32 bytes) and the text.</summary>
    public class PROTO_NC_SCENARIO_DIALOG_CMD : NetworkMessage
    {
        public PROTO_NC_SCENARIO_DIALOG_CMD() : base(NETCOMMAND.NC_SCENARIO_DIALOG_CMD) { }

        public PROTO_NC_SCENARIO_DIALOG_CMD(string faceCut, string dialog) : this()
        {
            // The face takes a fixed 32-byte field. The dialog has a two-byte length, so it can be
            // far longer than a script argument.
            Write(faceCut, 32);
            ScenarioText.WriteLong(this, dialog);
        }
    }

    /// <summary>Points an arrow at a location.</summary>
    public class PROTO_NC_SCENARIO_DIRECTIONAL_ARROW_CMD : NetworkMessage
    {
        public PROTO_NC_SCENARIO_DIRECTIONAL_ARROW_CMD() : base(NETCOMMAND.NC_SCENARIO_DIRECTIONAL_ARROW_CMD) { }

        public PROTO_NC_SCENARIO_DIRECTIONAL_ARROW_CMD(Vector2 location) : this()
        {
            Write(location.X);
            Write(location.Y);
        }
    }

    /// <summary>
    /// No body: the command alone is the whole message.
    /// </summary>
    public class PROTO_NC_SCENARIO_DEL_DIRECTIONAL_ARROW_CMD : NetworkMessage
    {
        public PROTO_NC_SCENARIO_DEL_DIRECTIONAL_ARROW_CMD() : base(NETCOMMAND.NC_SCENARIO_DEL_DIRECTIONAL_ARROW_CMD) { }
    }

    /// <summary>Shows a timer counting down the given seconds.</summary>
    public class PROTO_NC_SCENARIO_TIMER_CMD : NetworkMessage
    {
        public PROTO_NC_SCENARIO_TIMER_CMD() : base(NETCOMMAND.NC_SCENARIO_TIMER_CMD) { }

        public PROTO_NC_SCENARIO_TIMER_CMD(int seconds) : this()
        {
            // Negative seconds go out as 0. Cast straight to uint, -1 would become 4294967295.
            Write((uint)Math.Max(seconds, 0));
        }
    }

    /// <summary>Marks on the mini map: their number, then each mark's group, location, time to keep and icon.</summary>
    public class PROTO_NC_SCENARIO_MAPMARK_CMD : NetworkMessage
    {
        public PROTO_NC_SCENARIO_MAPMARK_CMD() : base(NETCOMMAND.NC_SCENARIO_MAPMARK_CMD) { }

        public PROTO_NC_SCENARIO_MAPMARK_CMD(MMIconInfo[] icons) : this()
        {
            // A null icon list is sent as a count of 0, with no marks after it.
            icons = icons ?? new MMIconInfo[0];
            Write((byte)icons.Length);
            foreach (var icon in icons)
            {
                Write(icon.Group);
                Write(icon.Location.X);
                Write(icon.Location.Y);
                Write(icon.KeepTime);
                Write(icon.MapIcon);
            }
        }
    }

    /// <summary>An object turns into another kind of object: its handle and its new type.</summary>
    public class PROTO_NC_SCENARIO_OBJTYPECHANGE_CMD : NetworkMessage
    {
        public PROTO_NC_SCENARIO_OBJTYPECHANGE_CMD() : base(NETCOMMAND.NC_SCENARIO_OBJTYPECHANGE_CMD) { }

        public PROTO_NC_SCENARIO_OBJTYPECHANGE_CMD(GameObject obj, GameObjectType type) : this()
        {
            // The handle goes out in 16 bits and the type in one byte.
            Write((ushort)obj.Handle);
            Write((byte)type);
        }
    }
}
