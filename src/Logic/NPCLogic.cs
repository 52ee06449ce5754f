/*
 * Handles a character talking to or trading with an NPC. Interact finds the NPC by handle on the
 * character's map and lets an available quest take over first. Otherwise it acts on the NPC's
 * role: it opens a menu, opens the guild or random-option menu, or offers a field link after
 * field, party and level checks. BeginTrade stores a TradeController in Character.Controller, and
 * EndTrade and TradeLogic later reach the shop trade through that field.
 */
using ZoneServer.Services;
using ZoneServer.Controllers;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.NPC;
using REDLib.GameObjects.Mobs;
using REDLib.Quests;
using REDLib.World;
using REDLib.Networking.Messages.Structures.Action;
using REDLib.Networking.Messages.Structures.Menu;
using REDLib.Extensions;
using REDLib;
using REDLib.Debugging;

namespace ZoneServer.Logic
{
    internal static class NPCLogic
    {
        /// <summary>
        /// Returns silently when the handle is not found on the character's current map, or names
        /// an object that is not an NPCInstance.
        /// </summary>
        internal static void Interact(Character Character, ushort Handle)
        {
            // Find the NPC object
            if (!(MapService.FindObject(Character.Position.Map, Handle) is NPCInstance Npc)) return;

            // Check for available NPC-related quests
            if (QuestService.CheckForQuest(Character, Npc, out QuestInstance Quest))
            {
                // Run Quest Script
                QuestService.RunScript(Quest, Character, Npc.Mob.ID);
                // A quest available from this NPC wins over its role, so menus and field links are
                // never offered while such a quest exists.
                return;
            }

            // Serve the NPC role
            switch (Npc.Role)
            {
                case NPCRole.Shop:
                case NPCRole.Storage:
                case NPCRole.Seal:
                case NPCRole.WTExchanger:
                case NPCRole.Nativity:
                case NPCRole.Papitto:
                    {
                        // These six roles share one response: the client is told to open this
                        // NPC's menu, and nothing else is decided here.
                        new PROTO_NC_ACT_NPCMENUOPEN_REQ(Npc).Send(Character);
                        return;
                    }

                // RoleArg picks the menu and is lowered before matching, so "Guild" and "GUILD"
                // both open the guild menu. Any other value sends nothing.
                case NPCRole.OptionRngNpc:
                    {
                        // Check for options
                        if (Npc.RoleArg.ToLower() is string option)
                        {
                            // Process options
                            switch (option)
                            {
                                case "guild":
                                    new PROTO_NC_MENU_GUILDMENUOPEN_CMD().Send(Character);
                                    return;

                                case "randomoption":
                                    new PROTO_NC_MENU_RANDOMOPTION_CMD().Send(Character);
                                    return;

                                default:
                                    return;
                            }
                        }
                        break;
                    }

                // Gate roles offer a move to the field found through Npc.Gate.MapIndx. Each check
                // below ends the interaction with a notice when it fails.
                case NPCRole.PartyFieldGate:
                case NPCRole.SoloFieldGate:
                case NPCRole.GreenWhaleBuilding:
                case NPCRole.FieldGateWithQuest:
                    {
                        // Reject links if the field could not be found
                        if (!Program.Field.TryGetValue(Npc.Gate.MapIndx, out Field fieldInfo))
                        {
                            new PROTO_NC_ACT_NOTICE_CMD("Field error.").Send(Character);
                            return;
                        }

                        // Check for field instances
                        if (Program.InstanceDungeon.TryGetValue(fieldInfo.MapIDClient, out var instances) &&
                            instances.TryGetValue(1, out var instance))
                        {
                            // Only the instance stored under key 1 is checked. A field with no
                            // instance entry skips the party rule entirely.
                            if (instance.IsIndividual && Character.Party != null)
                            {
                                // Can't join individual instances with a party
                                new PROTO_NC_ACT_NOTICE_CMD(Program.Script["PartyLimitedField"]).Send(Character);
                                return;
                            }
                            else if (!instance.IsIndividual && Character.Party == null)
                            {
                                // Can't join group instances without a party
                                new PROTO_NC_ACT_NOTICE_CMD(Program.Script["NeedPartyOrQuest"]).Send(Character);
                                return;
                            }
                        }

                        // Reject links if the character does not meet the level demands of the field
                        if (Program.FieldLvCondition.ContainsKey(fieldInfo.MapIDClient) &&
                            Program.FieldLvCondition[fieldInfo.MapIDClient].TryGetValue(fieldInfo.ModeIDLv, out var levelRange))
                        {
                            // Example: with Min 20 and Max 30, a level 35 character gets the
                            // LevelLimit text formatted with 20 and 30. A field with no entry for
                            // its MapIDClient or ModeIDLv has no level rule.
                            if (!Character.Level.IsBetween(levelRange.Min, levelRange.Max))
                            {
                                // Character is out of level demands
                                new PROTO_NC_ACT_NOTICE_CMD(Program.Script["LevelLimit"].StdFormat(levelRange.Min, levelRange.Max)).Send(Character);
                                return;
                            }
                        }

                        // Request to enter
                        RequestService.AddRequest(new Request
                            (Program.Script["LinkTitle"].StdFormat(fieldInfo.MapName.Replace("#", " ")),
                            fieldInfo.MapIDClient, // Object to pass along (Direct Link String)
                            Npc, // Target object reference
                            Character,
                            "Link",
                            1000,
                            Program.Script["Yes"], // Yes option
                            Program.Script["No"] // No option
                            ));

                        // The move is not made here. The request asks the character Yes or No,
                        // carrying MapIDClient as its payload, the NPC as target and "Link" as its
                        // type.
                        return;
                    }

                default:
                    {
                        // Unhandled NPC role
                        return;
                    }
            }
        }

        /// <summary>
        /// Starts an NPC shop trade. A character already trading, or with personal or guild storage
        /// open, is ignored without any message.
        /// </summary>
        internal static void BeginTrade(Character Character, NPCInstance NPC)
        {
            if(NPC == null)
            {
                Log.Warn($"'{Character.Name}' tried to trade with a null {nameof(NPCInstance)} object");
                return;
            }

            if (Character.IsTrading || Character.IsStorageOpen || Character.IsGuildStorageOpen) return;

            TradeController Trade = new TradeController(Character, NPC);
            // The controller is stored on the character before BeginTrade runs, so later buy, sell
            // and repurchase requests in TradeLogic can find it through Character.Controller.
            Character.Controller = Trade;

            Trade.BeginTrade();
        }

        internal static void EndTrade(Character Character)
        {
            // Only a TradeController is closed. If the controller is null or of another type,
            // nothing happens.
            if (!(Character.Controller is TradeController Trade)) return;

            Trade.EndTrade();
        }
    }
}
