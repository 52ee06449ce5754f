/*
 * Runs the quest lifecycle for a character on the zone server. It decides which quest an NPC
 * offers or continues, steps through quest scripts, tracks kill and item progress, pays rewards
 * and stores progress through stored procedures. Packet handlers find or create a QuestInstance in
 * character.Quests, then RunScript picks the start, doing or end script from the status, and Next
 * runs rows until a WAIT_CAPTION pauses it; Result resumes after the client answers. MobKill and
 * PerformAction feed the NPCMobCount counters that CheckStatus reads to promote DOING to
 * SUCCESSED. Save writes a blob whose field order LoadAll reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Odbc;

using REDLib.Collections;
using REDLib.Extensions;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Mobs;
using REDLib.GameObjects.NPC;
using REDLib.Mathematics;
using REDLib.Networking.Messages.Structures.Quest;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.Quests;
using REDLib.SQL;

namespace ZoneServer.Services
{
    /// <summary>
    /// Holds no state of its own. All progress lives on Character (Quests, QuestsDoing, QuestsDone,
    /// inventories) and on each QuestInstance (Status, ScriptParser, WaitResult, NPCMobCount,
    /// SelectedReward).
    /// </summary>
    internal static class QuestService
    {
        /// <summary>
        /// Picks the quest this NPC should offer next. A quest is kept when the character has no
        /// DONE, DOING, FAILED or SUCCESSED instance of it, so GIVEN_UP, AVAILABLE and READ entries
        /// can still be offered. The quest's start NPC must also be this NPC, and every requirement
        /// the quest switches on must pass. The survivors are ordered by how far MinLevel is from
        /// the character's level, and the first one is returned.
        /// </summary>
        internal static Quest GetNewQuest(Character character, NPCInstance npc)
        {
            FastList<Quest> availableQuests = npc.Quests.Filter(quest =>
            {
                if (!character.Quests.Exists(q => q.Quest.ID == quest.ID && (q.Status == QuestStatus.DONE || q.Status == QuestStatus.DOING || q.Status == QuestStatus.FAILED || q.Status == QuestStatus.SUCCESSED)))
                {
                    if (quest.StartCondition.NPCID == npc.Mob.ID)
                    {
                        // Each Requires flag works as a switch. When the flag is off, that check
                        // is skipped entirely. When it is on, the level must fall in the
                        // MinLevel..MaxLevel range according to IsBetween.
                        if (!quest.StartCondition.RequiresLevel || quest.StartCondition.RequiresLevel && character.Level.IsBetween(quest.StartCondition.MinLevel, quest.StartCondition.MaxLevel))
                        {
                            if (!quest.StartCondition.RequiresGender || quest.StartCondition.RequiresGender && character.Gender == quest.StartCondition.Gender)
                            {
                                // The prerequisite is looked up in QuestsDone, not in Quests, so
                                // an instance that still sits in Quests does not satisfy it.
                                if (!quest.StartCondition.RequiresQuest || quest.StartCondition.RequiresQuest && character.QuestsDone.Exists(qd => qd.Quest.ID == quest.StartCondition.QuestID))
                                {
                                    return !quest.StartCondition.RequiresClass || quest.StartCondition.RequiresClass && character.Class == quest.StartCondition.Class;
                                }
                            }
                        }
                    }
                }

                return false;
            });

            // Sorts by the absolute gap to MinLevel. For example, a level 20 character with
            // candidates of MinLevel 15 and 22 has gaps of 5 and 2, so the MinLevel 22 quest comes
            // first.
            availableQuests.Sort((a, b) =>
            {
                return (Math.Abs(character.Level - a.StartCondition.MinLevel)).CompareTo(
                       Math.Abs(character.Level - b.StartCondition.MinLevel));
            });

            // CheckForQuest compares this result with null to mean that no new quest is on offer.
            return availableQuests[0];
        }

        /// <summary>
        /// Chooses the single quest instance an NPC conversation should use and returns whether
        /// there is one. The three candidates are a new quest from GetNewQuest, an in-progress
        /// quest that involves this NPC, and a SUCCESSED quest that this NPC can hand in.
        /// </summary>
        internal static bool CheckForQuest(Character character, NPCInstance npc, out QuestInstance quest)
        {
            // Set first so the false return leaves the out value null.
            quest = null;

            //Get newly avaliable quests
            Quest startQuest = GetNewQuest(character, npc);

            //Get quest in progress
            QuestInstance doingQuest = character.Quests.Filter(q => (q.Status == QuestStatus.DOING || q.Status == QuestStatus.FAILED || q.Status == QuestStatus.SUCCESSED) && IsNPCInQuest(npc.Mob.ID, q))[0];
            //Get end quest
            QuestInstance endQuest = character.Quests.Filter(q => q.Status == QuestStatus.SUCCESSED && IsNPCInQuest(npc.Mob.ID, q))[0];

            //No quest avaliable
            if (startQuest == null && doingQuest == null && endQuest == null)
                return false;
            else if (startQuest != null && doingQuest == null && endQuest == null)
                character.Quests.RemoveAll(q => q.Quest.ID == startQuest.ID);

            // Priority order is: a SUCCESSED quest for this NPC, then any DOING, FAILED or
            // SUCCESSED quest involving it, then a fresh AVAILABLE instance of the new quest. Old
            // entries with the same quest ID (such as GIVEN_UP or READ) are removed beforehand
            // only when the new quest is the sole candidate.
            quest = endQuest ?? doingQuest ?? new QuestInstance(startQuest, character) { Status = QuestStatus.AVAILABLE };
            // Goes through AddSafe on every branch, including when the chosen instance was taken
            // from character.Quests itself.
            character.Quests.AddSafe(quest);
            return true;
        }

        /// <summary>
        /// Decides whether an NPC takes part in a quest, based on the instance's status. DONE and
        /// any status not listed fall through to false.
        /// </summary>
        internal static bool IsNPCInQuest(ushort npc, QuestInstance quest)
        {
            switch (quest.Status)
            {
                case QuestStatus.DOING:
                case QuestStatus.FAILED:
                    // While the quest is running, the NPC qualifies in two ways. It can be the
                    // start NPC, but only when RequiresNPC is set. It can also be a required
                    // end-condition NPC that is not the SpawnAndDelete hand-in entry.
                    return ((quest.Quest.StartCondition.RequiresNPC && quest.Quest.StartCondition.NPCID == npc) || (quest.Quest.EndCondition.NPCMobs.ToFastList().Exists(m => m.IsRequired && m.ID == npc && m.Action != QuestNPCMobAction.SpawnAndDelete)));
                case QuestStatus.SUCCESSED:
                    // Once the quest has succeeded, the start NPC qualifies whether or not
                    // RequiresNPC is set. So does a required SpawnAndDelete entry, which is where
                    // the quest is handed in.
                    return (quest.Quest.StartCondition.NPCID == npc || (quest.Quest.EndCondition.NPCMobs.ToFastList().Exists(m => m.IsRequired && m.ID == npc && m.Action == QuestNPCMobAction.SpawnAndDelete)));
                case QuestStatus.GIVEN_UP:
                case QuestStatus.AVAILABLE:
                case QuestStatus.READ:
                    {
                        // A quest that has not started matches only its start NPC, and only when
                        // RequiresNPC is set.
                        if (quest.Quest.StartCondition.RequiresNPC)
                            return quest.Quest.StartCondition.NPCID == npc;
                        break;
                    }
            }

            return false;
        }

        /// <summary>
        /// Builds a fresh script parser for the quest and starts executing it. Any earlier parser
        /// position is discarded.
        /// </summary>
        internal static void RunScript(QuestInstance quest, Character me, ushort npc)
        {
            // Runs first so that a DOING quest whose requirements are already met turns SUCCESSED
            // here and receives the end script below.
            CheckStatus(quest);

            // Cleared so that Next does not stop at once because of a caption left unanswered
            // earlier.
            quest.WaitResult = false;

            switch (quest.Status)
            {
                case QuestStatus.GIVEN_UP:
                case QuestStatus.AVAILABLE:
                case QuestStatus.READ:
                    {
                        quest.ScriptParser = new QuestScriptParser(new QuestScript(quest, quest.Quest.StartScript));
                        break;
                    }
                case QuestStatus.DOING:
                case QuestStatus.FAILED:
                    {
                        quest.ScriptParser = new QuestScriptParser(new QuestScript(quest, quest.Quest.DoingScript));
                        break;
                    }
                case QuestStatus.SUCCESSED:
                    {
                        // The hand-in NPC is the first SpawnAndDelete entry in the end condition,
                        // or the start NPC if there is none. Talking to any other NPC while the
                        // quest is SUCCESSED replays the doing script.
                        ushort pNPC = quest.Quest.EndCondition.NPCMobs.FirstOrDefault(m => m.Action == QuestNPCMobAction.SpawnAndDelete)?.ID ?? quest.Quest.StartCondition.NPCID;
                        if (npc != pNPC)
                        {
                            quest.ScriptParser = new QuestScriptParser(new QuestScript(quest, quest.Quest.DoingScript));
                        }
                        else
                        {
                            quest.ScriptParser = new QuestScriptParser(new QuestScript(quest, quest.Quest.EndScript));
                        }
                        break;
                    }
            }

            Next(quest, me, npc);
        }

        /// <summary>
        /// Executes script rows until the rows run out, an END, NONE or 0 command appears, or a
        /// command sets WaitResult. An inner loop lets RunCommand consume IF and GOTO rows. Each
        /// regular command then goes to the switch, and `continue` sends control back to the outer
        /// condition.
        /// </summary>
        internal static void Next(QuestInstance quest, Character me, ushort npc)
        {
            while (quest.ScriptParser.HasRows && !quest.WaitResult)
            {
                QuestScriptCommand command = quest.ScriptParser.Read();
                if (command == QuestScriptCommand.NONE)
                    return;

                //Run flow control commands until a regular command is reached
                while (true)
                {
                    // Command value 0 also ends execution, alongside END.
                    if (command == QuestScriptCommand.END || command == 0)
                        return;

                    // A true result means a flow-control row was consumed, so the next row is
                    // read. A false result means cmd now holds a regular command for the switch.
                    // After a failing IF, that command is the row after the guarded one.
                    if (!RunCommand(quest, ref command, me, npc))
                        break;

                    command = quest.ScriptParser.Read();
                    if (command == QuestScriptCommand.NONE)
                        return;
                }

                switch (command)
                {
                    case QuestScriptCommand.WAIT_CAPTION:
                        {
                            // Sets WaitResult so the outer loop exits after this row. The client
                            // receives the caption number from argument 1 and the talker type from
                            // argument 2. Result later stores the player's answer in QSV_RESULT
                            // and resumes.
                            quest.WaitResult = true;
                            new PROTO_NC_QUEST_SCRIPT_CMD_REQ(quest.Quest.ID, command, false, quest.ScriptParser.GetInt32(1), quest.ScriptParser.GetTalkerType(2), npc).Send(me);
                            continue;
                        }
                    //Start quest
                    case QuestScriptCommand.START:
                        {
                            // A character may have at most 40 quests in QuestsDoing. At the limit
                            // the client gets an error packet and the script carries on without
                            // starting the quest.
                            if (me.QuestsDoing.Count >= 40)
                            {
                                new PROTO_NC_QUEST_SCRIPT_CMD_REQ(quest.Quest.ID, 0, false, command, 0, 3087).Send(me);
                                continue;
                            }

                            quest.Status = QuestStatus.DOING;
                            quest.StartTime = REDLib.Platform.Time.Milliseconds();
                            new PROTO_NC_QUEST_SCRIPT_CMD_REQ(quest.Quest.ID, QuestScriptCommand.START, false, quest.Quest.ID).Send(me);
                            // Checked right after starting, so a quest whose required items are
                            // already in the quest inventory becomes SUCCESSED at once. Save then
                            // stores whichever status results.
                            CheckStatus(quest);
                            Save(quest);
                            continue;
                        }
                    //End quest
                    case QuestScriptCommand.FINISH:
                        {
                            // Checked again so that progress made since the last check counts.
                            // Only a SUCCESSED quest is paid. Otherwise an error packet is sent
                            // and the script keeps running.
                            CheckStatus(quest);

                            if (quest.Status != QuestStatus.SUCCESSED)
                            {
                                new PROTO_NC_QUEST_SCRIPT_CMD_REQ(quest.Quest.ID, 0, false, command, 0, 3080).Send(me);
                                continue;
                            }

                            // Rewards are paid before the status becomes DONE. Save therefore runs
                            // only after the rewards and the title update.
                            Reward(quest, me);

                            quest.Status = QuestStatus.DONE;
                            quest.EndTime = REDLib.Platform.Time.Milliseconds();
                            new PROTO_NC_QUEST_SCRIPT_CMD_REQ(quest.Quest.ID, QuestScriptCommand.FINISH, false, quest.Quest.ID).Send(me);
                            CharacterTitleService.QuestSuccess(me);
                            Save(quest);
                            continue;
                        }
                    case QuestScriptCommand.SET_EMPTY_TOTAL_COUNT:
                        {
                            // The argument is a variable name without its QSV_ prefix. For
                            // example, "RESULT" resolves to QSV_RESULT. A name with no matching
                            // enum member skips the row silently.
                            string varName = quest.ScriptParser.GetString(1);
                            QuestScriptVariable varID;
                            if (!Enum.TryParse($"QSV_{varName}", out varID))
                                continue;

                            // Stores the number of empty cells in the quest inventory.
                            quest.ScriptParser.Variables[varID] = me.GetInventory(InventoryType.Quest).EmptyCellCount;
                            continue;
                        }
                    //Take item from player's quest inventory & remove from world
                    case QuestScriptCommand.DEL_QUEST_ITEM:
                        {
                            // Argument 1 is the item ID. Argument 2 is either "ALL" or a count,
                            // and "ALL" is kept as -1.
                            ushort itemID = quest.ScriptParser.GetUInt16(1);
                            ItemInstance itm = me.GetInventory(InventoryType.Quest)
                                .Items.First(i => i.Item.ID == itemID);
                            if (itm == null)
                                continue;

                            int lot = -1;
                            if (quest.ScriptParser.GetString(2) != "ALL")
                                lot = quest.ScriptParser.GetInt32(2);

                            // The stack is always taken out of the inventory first, then either
                            // deleted or put back with a smaller lot. For example, lot 5 minus 3
                            // leaves 2, which is re-added and saved. Removing 5 or more, or ALL,
                            // deletes the item and tells the client the cell is gone.
                            itm.Inventory.RemoveItem(itm);

                            if (lot == -1 || itm.Lot - lot <= 0)
                            {
                                new PROTO_NC_ITEM_CELLCHANGE_CMD(itm.InventoryNo, ItemState.DELETE, itm.InventoryNo, ItemState.DELETE).Send(me);
                                ItemService.Delete(itm);
                            }
                            else
                            {
                                itm.Lot -= (byte)lot;
                                me.GetInventory(InventoryType.Quest).Items.Add(itm);
                                new PROTO_NC_ITEM_CELLCHANGE_CMD(itm.InventoryNo, ItemState.DELETE, itm.InventoryNo, ItemState.DELETE, itm).Send(me);
                                ItemService.Save(itm);
                            }
                            continue;
                        }
                    case QuestScriptCommand.LINKED_QUEST:
                        {
                            // Starts the linked quest at its own start NPC without sending the
                            // select-start packet. Its script runs inside this call before the
                            // current script goes on.
                            ushort linkedID = quest.ScriptParser.GetUInt16(1);

                            if (!Program.QuestData.TryGetValue(linkedID, out Quest linkedQuest))
                            {
                                REDLib.Debugging.Log.Error($"QuestService::Next : Linked quest does not exist -> {linkedID}");
                                continue;
                            }

                            SelectStart(me, linkedQuest.StartCondition.NPCID, linkedID, false);
                            continue;
                        }
                    case QuestScriptCommand.GET_TOTAL_COUNT:
                        {
                            // Adds up the lots of every stack with the ID in argument 1. For
                            // example, stacks of 3 and 4 store 7 in QSV_RESULT.
                            quest.ScriptParser.Variables[QuestScriptVariable.QSV_RESULT] = me.GetInventory(InventoryType.Quest)
                                .Items.Filter(i => i.Item.ID == quest.ScriptParser.GetUInt16(1)).Sum(i => i.Lot);
                            continue;
                        }
                    //Give player item from given item ID
                    case QuestScriptCommand.GIVE_ITEM:
                        {
                            // Argument 1 is the item ID and argument 2 the count. An unknown ID,
                            // or an AddItem call that fails, skips the row.
                            if (!Program.ItemInfo.TryGetValue(quest.ScriptParser.GetUInt16(1), out Item info))
                                continue;

                            ItemInstance itm = ItemService.Instantiate(info, false, false, null);
                            itm.Owner = me;

                            if (!me.GetInventory(InventoryType.Quest).AddItem(itm, quest.ScriptParser.GetByte(2), out FastList<ItemInstance> modified))
                                continue;

                            // AddItem reports every stack it touched. Each one is saved and sent
                            // to the client.
                            for (int x = 0; x < modified.Count; x++)
                            {
                                ItemInstance modItem = modified[x];

                                ItemService.Save(modItem);
                                new PROTO_NC_ITEM_CELLCHANGE_CMD(modItem.InventoryNo, modItem.GetState(), modItem.InventoryNo, modItem.GetState(), modItem).Send(me);
                            }
                            continue;
                        }
                    // No action is taken here. A WAIT_FLAG result arriving in Result resumes the
                    // script through Next.
                    case QuestScriptCommand.WAIT_FLAG:
                        continue;
                }

                //INCOMPLETE HANDLING
                REDLib.Debugging.Log.Warn("QSCommandLog", $"Unhandled QuestScriptCommand -> {command}");
            }
        }

        /// <summary>
        /// This checks for a completed quest for all required params
        /// </summary>
        internal static void CheckStatus(QuestInstance quest)
        {
            // Only DOING quests can be promoted. FAILED and all other statuses are left unchanged.
            if (quest.Status != QuestStatus.DOING)
                return;

            //This checks for any unfinished requirements
            var reqItems = quest.Quest.EndCondition.Items.ToFastList().Filter(i => i.IsRequired);
            // For each required end-condition item, the lots of all matching stacks in the owner's
            // quest inventory must add up to at least item.Lot. The first shortfall returns
            // without changing anything.
            for (int x = reqItems.UpperBound; x >= 0; x--)
            {
                QuestItem item = reqItems[x];
                if (quest.Character.GetInventory(InventoryType.Quest).Items.Filter(exItem => exItem.Item.ID == item.ID).Sum(itm => itm?.Lot ?? 0) < item.Lot)
                    return;
            }
            // SpawnAndDelete entries are left out because they mark the hand-in NPC, not progress
            // to count.
            var reqMobs = quest.Quest.EndCondition.NPCMobs.ToFastList().Filter(m => m.IsRequired && m.Action != QuestNPCMobAction.SpawnAndDelete);
            for (int x = reqMobs.UpperBound; x >= 0; x--)
            {
                QuestNPCMob mob = reqMobs[x];
                // Counters are indexed by the entry's position in the full NPCMobs list, not in
                // the filtered list. For example, with NPCMobs [A, B] and B requiring 10 kills,
                // B's counter is NPCMobCount[1].
                if (quest.NPCMobCount[quest.Quest.EndCondition.NPCMobs.ToFastList().IndexOf(mob)] < mob.Count)
                    return;
            }

            //All good
            quest.Status = QuestStatus.SUCCESSED;
            // Saved only on promotion. An unmet requirement returns earlier without saving.
            Save(quest);
        }

        /// <summary>
        /// Raises the counter of every end-condition entry whose mob ID and action both match, with
        /// no cap at the entry's Count. It then re-checks completion and saves.
        /// </summary>
        internal static void PerformAction(QuestInstance quest, MobInstance mob, QuestNPCMobAction action)
        {
            var questActMobs = quest.Quest.EndCondition.NPCMobs.ToFastList().Filter(m => m.ID == mob.Mob.ID && m.Action == action);

            for (int x = questActMobs.UpperBound; x >= 0; x--)
            {
                quest.NPCMobCount[quest.Quest.EndCondition.NPCMobs.ToFastList().IndexOf(questActMobs[x])]++;
            }

            CheckStatus(quest);
            Save(quest);
        }

        /// <summary>
        /// Pays every ALWAYS_REWARD entry, then the single SELECTED_REWARD entry whose position in
        /// the full Rewards list equals SelectedReward. Positions count the fixed rewards too. For
        /// example, with [EXP always, sword selected, shield selected] and SelectedReward 2, the
        /// shield is paid.
        /// </summary>
        internal static void Reward(QuestInstance quest, Character me)
        {
            FastList<QuestReward> rewards = quest.Quest.Rewards.ToFastList();

            //Give all doValues
            FastList<QuestReward> fixedRewards = rewards.Filter(r => r.Use == QuestRewardUse.ALWAYS_REWARD);
            for (int x = 0; x < fixedRewards.Count; x++)
            {
                Reward(fixedRewards[x], me);
            }

            //Give selected value
            Reward(rewards.First(r => r.Use == QuestRewardUse.SELECTED_REWARD && rewards.IndexOf(r) == quest.SelectedReward), me);
        }

        /// <summary>
        /// Applies one reward to the character. A null reward or an unlisted type does nothing.
        /// </summary>
        internal static void Reward(QuestReward reward, Character me)
        {
            if (reward == null)
                return;

            switch (reward.Type)
            {
                case QuestRewardType.ABSTATE:
                    // The effect is looked up by AbStateID in Program.AbStateIndxs and applied
                    // with the character as both source and target.
                    AbStateService.Set(me, me, Program.AbStateIndxs[reward.Value.AbStateID], reward.Value.AbStateStrength, reward.Value.AbStateKeepTime);
                    break;
                case QuestRewardType.EXP:
                    BattleService.GainEXP(me, reward.Value.EXP, null);
                    break;
                case QuestRewardType.MONEY:
                    // The new absolute total (current plus reward) is passed, not the difference.
                    // Fame uses the same pattern.
                    CharacterService.ChangeCen(me, me.Cen + reward.Value.Money);
                    break;
                case QuestRewardType.FAME:
                    CharacterService.ChangeFame(me, me.Fame + reward.Value.Fame);
                    break;
                case QuestRewardType.ITEM:
                    if (Program.ItemInfo.TryGetValue(reward.Value.ItemID, out Item info))
                    {
                        ItemInstance itm = ItemService.Instantiate(info, false, false, null);
                        itm.Owner = me;
                        // ItemLot is cast to byte before the item is added with that lot as its
                        // count.
                        itm.Lot = (byte)reward.Value.ItemLot;

                        if (me.GetInventory(InventoryType.Quest).AddItem(itm, itm.Lot, out FastList<ItemInstance> modified))
                        {
                            for (int x = 0; x < modified.Count; x++)
                            {
                                ItemInstance modItem = modified[x];
                                new PROTO_NC_ITEM_CELLCHANGE_CMD(modItem.InventoryNo, modItem.GetState(), modItem.InventoryNo, modItem.GetState(), modItem).Send(me);
                                ItemService.Save(modItem);
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handles a kill in two passes. The first pass advances required MustKill counters of
        /// DOING quests and notifies the client. The second pass rolls any IF_KILLED_NPCMOB item
        /// drops for this mob.
        /// </summary>
        internal static void MobKill(Character character, MobInstance mob)
        {
            //Check if mob is a required mob
            FastList<QuestInstance> requiredQuests = character.QuestsDoing.Filter(q => q.Quest.EndCondition.NPCMobs.ToFastList().Exists(m => m.IsRequired && m.Action == QuestNPCMobAction.MustKill && m.ID == mob.Mob.ID));
            for (int x = 0; x < requiredQuests.Count; x++)
            {
                QuestInstance quest = requiredQuests[x];
                FastList<QuestNPCMob> reqMobs = quest.Quest.EndCondition.NPCMobs.ToFastList().Filter(m => m.IsRequired && m.Action == QuestNPCMobAction.MustKill && m.ID == mob.Mob.ID);
                // PerformAction runs once for each matching entry still below its Count, and each
                // run raises every matching entry. For example, two matching entries both below
                // target each go up by two.
                for (int reqID = 0; reqID < reqMobs.Count; reqID++)
                {
                    int reqIndx = quest.Quest.EndCondition.NPCMobs.ToFastList().IndexOf(reqMobs[reqID]);
                    if (quest.NPCMobCount[reqIndx] < quest.Quest.EndCondition.NPCMobs[reqIndx].Count)
                        PerformAction(quest, mob, QuestNPCMobAction.MustKill);
                }
            }

            // Sent once per kill and lists every quest that had a matching required entry, whether
            // or not any counter moved.
            if (requiredQuests.Count > 0)
                new PROTO_NC_QUEST_NOTIFY_MOB_KILL_CMD(requiredQuests, mob.Mob.ID).Send(character);

            //Check item drop chances
            FastList<QuestInstance> actionQuests = character.QuestsDoing.Filter(q => q.Quest.Actions.ToFastList().Exists(a => a.IfType == QuestActionIfType.IF_KILLED_NPCMOB && a.IfTarget == mob.Mob.ID));
            for (int x = 0; x < actionQuests.Count; x++)
            {
                var quest = actionQuests[x];
                var actions = quest.Quest.Actions.ToFastList().Filter(a => a.IfType == QuestActionIfType.IF_KILLED_NPCMOB && a.IfTarget == mob.Mob.ID);
                for (int aID = 0; aID < actions.Count; aID++)
                {
                    var action = actions[aID];

                    // ThenPercent is a percentage turned into a fraction. DropRate scales it only
                    // when above 1.0. For example, 40 with DropRate 1.5 gives a 0.6 chance.
                    double chance = action.ThenPercent / 100.0;
                    if (character.Stats.DropRate > 1.0)
                    {
                        chance *= character.Stats.DropRate;
                    }
                    if (Mathd.Odds(chance))
                    {
                        if (action.ThenType == QuestActionThenType.DROP_ITEMTOPCINVEN)
                        {
                            //Confirm item not already in inventory
                            Quest realQuest = quest.Quest;
                            // Skips the drop when the quest inventory already holds a stack at or
                            // above the end-condition lot for that item. If that lookup yields
                            // null, the fallback threshold is 255.
                            if (character.GetInventory(InventoryType.Quest).Items.Filter(itm => itm.Item.ID == action.ThenTarget && itm.Lot >= ((realQuest.EndCondition.Items.ToFastList().First(qi => qi.ID == action.ThenTarget))?.Lot ?? 255)).Count > 0)
                                continue;

                            if (!Program.ItemInfo.TryGetValue((ushort)action.ThenTarget, out Item info))
                                continue;

                            // Random.Next excludes its upper bound, so adding 1 makes ThenMaxCount
                            // possible. For example, a range of 1..3 yields 1, 2 or 3.
                            byte lot = (byte)Mathd.Rnd.Next(action.ThenMinCount, action.ThenMaxCount + 1);
                            ItemInstance itm = ItemService.Instantiate(info, false, false, null);
                            // The mob owns the item while it lies on the map at the mob's
                            // position, dropped for this character.
                            itm.Owner = mob;
                            itm.Lot = lot;

                            DropService.Drop(mob, new DropItem(itm), mob.Position.Map, mob.Position.X, mob.Position.Y, character);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs IF and GOTO rows. It returns true when the row was consumed and the caller should
        /// read on. It returns false for any other command, leaving cmd unchanged, or for a failing
        /// IF, where cmd has been advanced.
        /// </summary>
        internal static bool RunCommand(QuestInstance quest, ref QuestScriptCommand cmd, Character me, ushort npc)
        {
            switch (cmd)
            {
                case QuestScriptCommand.IF:
                    {
                        // Each operand is either a variable name without the QSV_ prefix or an
                        // integer literal. A literal goes into the QSV_NUM1 slot and is passed as
                        // the default value. For example, "IF RESULT == 2" compares QSV_RESULT
                        // with 2. A token that is neither makes int.Parse throw.
                        int v1 = -1, v2 = -1;
                        if (!Enum.TryParse($"QSV_{quest.ScriptParser.GetString(1)}", out QuestScriptVariable firstVar))
                        {
                            firstVar = QuestScriptVariable.QSV_NUM1;
                            v1 = int.Parse(quest.ScriptParser.GetString(1));
                        }
                        if (!Enum.TryParse($"QSV_{quest.ScriptParser.GetString(3)}", out QuestScriptVariable secondVar))
                        {
                            secondVar = QuestScriptVariable.QSV_NUM1;
                            v2 = int.Parse(quest.ScriptParser.GetString(3));
                        }

                        // If either value cannot be resolved, the method returns false without
                        // reading further, so the caller's switch receives IF itself.
                        if (!quest.ScriptParser.GetVariableValue(firstVar, out int val1, v1) ||
                            !quest.ScriptParser.GetVariableValue(secondVar, out int val2, v2))
                            return false;

                        QuestScriptArithmeticExpression expressionID = GetExpressionID(quest.ScriptParser.GetString(2));
                        bool canRun;
                        switch (expressionID)
                        {
                            case QuestScriptArithmeticExpression.NOT_EQUAL:
                                {
                                    canRun = (val1 != val2); break;
                                }
                            case QuestScriptArithmeticExpression.EQUAL:
                                {
                                    canRun = (val1 == val2); break;
                                }
                            case QuestScriptArithmeticExpression.LESS:
                                {
                                    canRun = (val1 < val2); break;
                                }
                            case QuestScriptArithmeticExpression.MORE:
                                {
                                    canRun = (val1 > val2); break;
                                }
                            case QuestScriptArithmeticExpression.LESS_EQUAL:
                                {
                                    canRun = (val1 <= val2); break;
                                }
                            case QuestScriptArithmeticExpression.MORE_EQUAL:
                                {
                                    canRun = (val1 >= val2); break;
                                }
                            // An unrecognised operator reads one extra row and returns true. Next
                            // then reads again, so execution resumes two rows past the IF.
                            default: { quest.ScriptParser.Read(); canRun = true; break; }
                        }
                        // A false condition reads two rows. The first is the guarded row, which is
                        // skipped, and the second comes back in cmd for the caller to run.
                        if (!canRun)
                        {
                            cmd = quest.ScriptParser.Read();
                            cmd = quest.ScriptParser.Read();
                        }
                        return canRun;
                    }
                case QuestScriptCommand.GOTO:
                    {
                        string jumpPoint = quest.ScriptParser.GetString(1);
                        // The search moves forward only. It stops at the first row whose column 0
                        // is the label with a leading colon, such as ":DONE" for "GOTO DONE". A
                        // label above the GOTO is never found, and the scan runs out of rows.
                        while (quest.ScriptParser.Read() != QuestScriptCommand.NONE && quest.ScriptParser.GetString(0) != $":{jumpPoint}")
                        {
                            //Read until :<jumpPoint>
                        }

                        //the caller reads on from the label (or finds no rows left)
                        return true;
                    }
            }

            return false;
        }

        /// <summary>
        /// Turns an operator token from an IF row into its enum value. Any other token maps to
        /// NULL, which RunCommand handles through its default case.
        /// </summary>
        internal static QuestScriptArithmeticExpression GetExpressionID(string expression)
        {
            switch (expression)
            {
                case "==":
                    return QuestScriptArithmeticExpression.EQUAL;
                case ">":
                    return QuestScriptArithmeticExpression.MORE;
                case ">=":
                    return QuestScriptArithmeticExpression.MORE_EQUAL;
                case "<":
                    return QuestScriptArithmeticExpression.LESS;
                case "<=":
                    return QuestScriptArithmeticExpression.LESS_EQUAL;
                case "!=":
                    return QuestScriptArithmeticExpression.NOT_EQUAL;
                default:
                    return QuestScriptArithmeticExpression.NULL;
            }
        }

        /// <summary>
        /// Takes the client's answer to a paused command. WaitResult is cleared first, so every
        /// branch leaves the quest ready to run again.
        /// </summary>
        internal static void Result(QuestInstance quest, QuestScriptCommand cmd, int value, Character me, ushort npc)
        {
            quest.WaitResult = false;

            switch (cmd)
            {
                case QuestScriptCommand.WAIT_CAPTION:
                    // Stores the player's choice where IF rows can test it, then falls through to
                    // Next below.
                    quest.ScriptParser.Variables[QuestScriptVariable.QSV_RESULT] = value; break;
                case QuestScriptCommand.LINKED_QUEST:
                    //Go back to start script
                    quest.ScriptParser = new QuestScriptParser(new QuestScript(quest, quest.Quest.StartScript));
                    // Swaps in a new start-script parser without resuming it. Execution waits for
                    // the next RunScript or Next call.
                    return;
                case QuestScriptCommand.WAIT_FLAG:
                    Next(quest, me, npc);
                    return;
                default:
                    {
                        // Any other command returns an error packet and leaves the script stopped.
                        new PROTO_NC_QUEST_SCRIPT_CMD_REQ(quest.Quest.ID, 0, false, cmd, 0, 3085).Send(me);
                        return;
                    }
            }
            Next(quest, me, npc);
        }

        #region Database

        /// <summary>
        /// Rebuilds the character's quest list from p_Quest_GetAll. Each row holds the quest ID,
        /// status byte and progress blob in columns 0 to 2.
        /// </summary>
        internal static void LoadAll(Character character)
        {
            using (StoredProcedure sp = new StoredProcedure("p_Quest_GetAll", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nCharNo", character.CharNo);
                using (OdbcDataReader odr = sp.RunReader())
                {
                    if (odr.HasRows)
                    {
                        while (odr.Read())
                        {
                            int questID = odr.GetInt32(0);
                            
                            // The stored ID is looked up in Program.QuestData after being cast to
                            // ushort.
                            QuestInstance quest = new QuestInstance(Program.QuestData[(ushort)questID], character)
                            {
                                Status = (QuestStatus)odr.GetByte(1)
                            };
                            
                            // Up to 100 bytes are copied from the blob. Fields are read in the
                            // exact order Save writes them: 8+8+4+1+5+2, so 28 bytes, and the rest
                            // is padding.
                            byte[] bytes = new byte[100];
                            odr.GetBytes(2, 0, bytes, 0, 100);
                            using (System.IO.MemoryStream mem = new System.IO.MemoryStream(bytes))
                            {
                                using (System.IO.BinaryReader reader = new System.IO.BinaryReader(mem))
                                {
                                    quest.StartTime = reader.ReadInt64();
                                    quest.EndTime = reader.ReadInt64();
                                    quest.RepeatCount = reader.ReadInt32();
                                    quest.Step = reader.ReadByte();
                                    // There are exactly five counters, matched to entries by their
                                    // position in NPCMobs.
                                    quest.NPCMobCount = reader.ReadBytes(5);
                                    quest.RunningTime = reader.ReadUInt16();
                                }
                            }

                            // Added directly with Add, not AddSafe.
                            character.Quests.Add(quest);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes status and progress through p_Quest_Set, keyed by character number and quest ID.
        /// Any change to the field order here must match LoadAll.
        /// </summary>
        internal static void Save(QuestInstance quest)
        {
            using (StoredProcedure sp = new StoredProcedure("p_Quest_Set", Program.ServerInstance.ODBCConnection))
            {
                using (System.IO.MemoryStream mem = new System.IO.MemoryStream())
                {
                    using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(mem))
                    {
                        writer.Write(quest.StartTime);
                        writer.Write(quest.EndTime);
                        writer.Write(quest.RepeatCount);
                        writer.Write(quest.Step);
                        // A byte array is written without a length prefix. LoadAll's ReadBytes(5)
                        // lines up only while the array holds five entries.
                        writer.Write(quest.NPCMobCount);
                        writer.Write(quest.RunningTime);

                        sp.AddParameter("nCharNo", quest.Character.CharNo);
                        sp.AddParameter("nQuestNo", (int)quest.Quest.ID);
                        sp.AddParameter("nStatus", (byte)quest.Status);
                        // Passed with a declared size of 100, the same width LoadAll reads back.
                        sp.AddParameter("sData", mem.ToArray(), 100);
                        sp.AddOutput<int>("nRet");

                        // A non-zero nRet is only logged, and the in-memory instance keeps its
                        // state.
                        int ret = sp.Run().GetOutput<int>("nRet");
                        if (ret != 0)
                        {
                            REDLib.Debugging.Log.Error("Quest save failed -> @ dbo.p_Quest_Set");
                        }
                    }
                }
            }
        }

        #endregion
        #region Packets

        /// <summary>
        /// Marks a quest as read. A new READ instance is saved first, then added to the character
        /// and acknowledged with code 0.
        /// </summary>
        internal static void Read(Character character, ushort questID)
        {
            if (!Program.QuestData.TryGetValue(questID, out Quest info))
            {
                REDLib.Debugging.Log.Error($"QuestService::Read : Quest not found in QuestData -> {questID}");
                return;
            }

            QuestInstance quest = new QuestInstance(info, character) { Status = QuestStatus.READ };
            Save(quest);

            character.Quests.Add(quest);

            new PROTO_NC_QUEST_READ_ACK(0, questID).Send(character);
        }

        internal static void Start(Character character, ushort questID)
        {
            // Reuses the character's first instance of this quest ID, whatever its status.
            // Otherwise it creates an AVAILABLE one.
            QuestInstance quest = character.Quests.First(q => q.Quest.ID == questID);
            if (quest == null)
            {
                if (!Program.QuestData.TryGetValue(questID, out Quest info))
                {
                    REDLib.Debugging.Log.Error($"QuestService::Start : Quest not found in QuestData -> {questID}");
                    return;
                }

                quest = new QuestInstance(info, character) { Status = QuestStatus.AVAILABLE };
                character.Quests.AddSafe(quest);
            }

            ushort npcID = quest.Quest.StartCondition.NPCID;
            // For a SUCCESSED quest the script runs as if at the hand-in NPC, so RunScript selects
            // the end script.
            if (quest.Status == QuestStatus.SUCCESSED)
            {
                npcID = (quest.Quest.EndCondition.NPCMobs.ToFastList().Filter(m => m.Action == QuestNPCMobAction.SpawnAndDelete)[0])?.ID ?? quest.Quest.StartCondition.NPCID;
            }

            RunScript(quest, character, npcID);

            // The acknowledgement is sent after the script has run.
            new PROTO_NC_QUEST_START_ACK(2896).Send(character);
        }

        /// <summary>
        /// Like Start, but the NPC comes from the caller. LINKED_QUEST passes withPacket false so
        /// no select-start acknowledgement is sent.
        /// </summary>
        internal static void SelectStart(Character character, ushort npcID, ushort questID, bool withPacket = true)
        {
            QuestInstance quest = character.Quests.First(q => q.Quest.ID == questID);
            if (quest == null)
            {
                if (!Program.QuestData.TryGetValue(questID, out Quest info))
                {
                    REDLib.Debugging.Log.Error($"QuestService::SelectStart : Quest not found in QuestData -> {questID}");
                    return;
                }

                quest = new QuestInstance(info, character) { Status = QuestStatus.AVAILABLE };
                character.Quests.AddSafe(quest);
            }

            RunScript(quest, character, npcID);

            if (withPacket)
            {
                new PROTO_NC_QUEST_SELECT_START_ACK(npcID, questID, 0).Send(character);
            }
        }

        internal static void Abort(Character character, ushort questID)
        {
            // Only an instance that is not DONE can be given up.
            QuestInstance quest = character.Quests.First(q => q.Quest.ID == questID && q.Status != QuestStatus.DONE);

            if (quest == null)
            {
                REDLib.Debugging.Log.Error($"QuestService::Abort : Quest not found in player quests -> {questID}");
                new PROTO_NC_QUEST_GIVE_UP_ACK(questID, 2885).Send(character);
                return;
            }

            // Removed from memory and then from the database. The two acknowledgement codes tell
            // the client apart the missing and successful cases.
            character.Quests.Remove(quest);
            Delete(character, questID);

            new PROTO_NC_QUEST_GIVE_UP_ACK(questID, 2881).Send(character);
        }

        /// <summary>
        /// Deletes the stored row through p_Quest_Del. A non-zero nRet is only logged.
        /// </summary>
        internal static void Delete(Character character, ushort quest)
        {
            using (StoredProcedure sp = new StoredProcedure("p_Quest_Del", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nCharNo", character.CharNo);
                sp.AddParameter("nQuestNo", (int)quest);
                sp.AddOutput<int>("nRet");

                int ret = sp.Run().GetOutput<int>("nRet");
                if (ret != 0)
                {
                    REDLib.Debugging.Log.Error($"QuestService::Delete : p_Quest_Del failed with return={ret}");
                }
            }
        }

        internal static void SelectReward(Character character, ushort questID, int itemIndx)
        {
            QuestInstance quest = character.Quests.First(q => q.Quest.ID == questID);
            if (quest == null)
            {
                REDLib.Debugging.Log.Error($"QuestService::SelectReward : Quest not found in player quests -> {questID}");
                return;
            }

            // Stored on the instance until FINISH, where Reward compares it with positions in the
            // quest's full Rewards list.
            quest.SelectedReward = itemIndx;
        }
        #endregion
    }
}
