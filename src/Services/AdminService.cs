/*
 * Runs an ampersand admin command typed by a character. The first word, with ampersands removed,
 * is looked up in Program.AdminLvSet and checked against the character's admin level. The callback
 * then receives every space-separated word.
 */
using REDLib;
using REDLib.GameObjects.Characters;
using REDLib.Threading;
using System;
using System.Collections.Generic;
using ZoneServer.AI;

namespace ZoneServer.Services {
    /*
     * Purpose: Executes admin commands through the ZoneServer
     */
	
	internal static class AdminService {

		internal static void ExecuteCommand(Character Character, string Content) {
			// Only the command word is logged, never its arguments, and &adminlevel commands are
			// not logged at all.
			if (!Content.StartsWith("&adminlevel"))
				REDLib.Debugging.Log.Print("AmpersandCommandLog", $"[{Character.Name}] {(Content.Contains(" ") ? Content.Remove(Content.IndexOf(' ')) : Content)}", false);

			var Params = Content.Split(' ');
			string CmdFrmServerName = Params[0].Replace("&", "");

			if (!Program.AdminLvSet.TryGetValue(CmdFrmServerName, out AdminCommand adminCommand)) {
				new REDLib.Networking.Messages.Structures.Action.PROTO_NC_ACT_NOTICE_CMD("Invalid command.").Send(Character);
				return;
			}

			if (Character.AdminLevel < adminCommand.AdminLevel) {
				new REDLib.Networking.Messages.Structures.Action.PROTO_NC_ACT_NOTICE_CMD("You do not have the priveleges for this command.").Send(Character);
				return;
			}

			// Any exception from the callback is caught and reported to the player as a generic
			// error notice.
			try {
				adminCommand.Callback(Character, Params);
			} catch {
				new REDLib.Networking.Messages.Structures.Action.PROTO_NC_ACT_NOTICE_CMD("There was an error executing the command.").Send(Character);
			}
		}
	}
}
