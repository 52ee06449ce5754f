/*
 * Handles a player's session on this zone server, from the login handshake to logout, plus the
 * in-game requests a character makes. Login checks the client's data-file checksums, loads the
 * character and sends the initial state packets. FinishLogin then puts the character on its map,
 * shows it nearby objects, restores its states and registers it online. Logout reverses this: it
 * saves states and the character, takes it off the map and disposes it. Find/Found and
 * Summon/Summoned pair up across zones through local messages, and both pairs share the
 * character's FindResponseCount.
 */
using REDLib;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.Extensions;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Doors;
using REDLib.GameObjects.Effects;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Movers;
using REDLib.IO;
using REDLib.Mathematics;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Action;
using REDLib.Networking.Messages.Structures.Battle;
using REDLib.Networking.Messages.Structures.BriefInfo;
using REDLib.Networking.Messages.Structures.Characters;
using REDLib.Networking.Messages.Structures.KQ;
using REDLib.Networking.Messages.Structures.Local;
using REDLib.Networking.Messages.Structures.Log;
using REDLib.Networking.Messages.Structures.Map;
using REDLib.Networking.Messages.Structures.Quest;
using REDLib.Networking.Messages.Structures.Soulstone;
using REDLib.Platform;
using REDLib.World;
using System;
using System.Linq;
using ZoneServer.Services;

namespace ZoneServer.Logic
{
    /// <summary>
    /// Stateless entry points. Every method works on the Character or Client passed in and on the
    /// shared service and Program collections.
    /// </summary>
    internal static class CharacterLogic
    {
        /// <summary>
        /// Result codes compared against or sent to the client. Holy-promise failures send 0
        /// instead of a failure code.
        /// </summary>
        private const ushort ERROR_SERVER_SUCCESS = 0;
        private const ushort ERROR_SERVER_ACCESS_DENIED = 327;
        private const ushort ERROR_SERVER_HOLYPROMISE_GET_CEN_REWARD_SUCCEEDED = 7264;
        private const ushort ERROR_SERVER_HOLYPROMISE_WITHDRAW_CEN_REWARD_SUCCEEDED = 7272;

        /// <summary>
        /// Reads the client's checksums from msg before anything else, so msg must be positioned at
        /// the first 32-character checksum. The reply sequence ends with PROTO_NC_MAP_LOGIN_ACK.
        /// </summary>
        internal static void Login(Client Client, ushort WMHandle, string CharName, NetworkMessage msg)
        {
            //Verify Checksums
            for (byte i = 0; i < 50; ++i)
            {
                try
                {
                    // Read before the lookup so the reader moves past every one of the 50 slots,
                    // even those with no configured checksum.
                    var cs = msg.ReadString(32);
                    if (!Program.SHNChecksums.TryGetValue((SHN_DATA_FILE_INDEX)i, out var val))
                        continue;

                    // Compared case-insensitively by lowering both sides, so an upper-case hex
                    // digest matches a lower-case one.
                    if (string.Compare(cs.ToLower(), val.ToLower(), StringComparison.Ordinal) != 0)
                    {
                        Log.Warn($"Client tried to logon with manipulated files. Failed -> {(SHN_DATA_FILE_INDEX)i}");
                        // The failing file index i goes back to the client with the access-denied
                        // code.
                        new PROTO_NC_MAP_LOGINFAIL_ACK(ERROR_SERVER_ACCESS_DENIED, i).Send(Client);
                        return;
                    }
                }
                catch
                {
                    new PROTO_NC_MAP_LOGINFAIL_ACK(ERROR_SERVER_ACCESS_DENIED, i).Send(Client);
                    return;
                }
            }

            // Pinging starts before the character is loaded, so a failed load still leaves this
            // client registered with PingService.
            Client.LastPing = Time.Milliseconds();
            PingService.AddClientToPing(Client);

            if (!CharacterService.LoadCharacter(CharName, out var Character))
            {
                new PROTO_NC_CHAR_LOGINFAIL_ACK(CharLoginFailedErrorCode.CHAR_NOT_EXIST).Send(Client);
                return;
            }

            //check if position is valid
            if (!Character.Position.Map.Map.BlockInfo.BlockCheck(Character.Position.X, Character.Position.Y))
            {
                // If the map has no regen point, the method returns here without sending any
                // reply.
                if (!Program.MapRegens.TryGetValue(Character.MapIndx, out var regen))
                    return;

                Log.Warn($"{Character.Name}'s position was out of bounds");
                // The character is moved to the map's regen point and saved before any state is
                // sent, so the client receives the corrected coordinates.
                Character.Position.X = regen.X;
                Character.Position.Y = regen.Y;
                CharacterService.SaveLocation(Character);
            }

            // Links are set in both directions before the packets below, which build from
            // Client.Character.
            Character.Client = Client;
            Client.Handle = WMHandle;
            Client.Character = Character;


            new PROTO_NC_CHAR_CLIENT_BASE_CMD(Client.Character).Send(Client);
            new PROTO_NC_CHAR_CLIENT_SHAPE_CMD(Client.Character).Send(Client);
            new PROTO_NC_CHAR_CLIENT_QUEST_DOING_CMD(Client.Character).Send(Client);
            new PROTO_NC_CHAR_CLIENT_QUEST_DONE_CMD(Client.Character).Send(Client);
            new PROTO_NC_CHAR_CLIENT_QUEST_READ_CMD(Client.Character).Send(Client);
            new PROTO_NC_CHAR_CLIENT_SKILL_CMD(Client.Character).Send(Client);
            new PROTO_NC_CHAR_CLIENT_PASSIVE_CMD(Client.Character).Send(Client);

            // Each of the four inventory types is sent as its own item packet.
            new PROTO_NC_CHAR_CLIENT_ITEM_CMD(Client.Character, InventoryType.PlayerInventory).Send(Client);
            new PROTO_NC_CHAR_CLIENT_ITEM_CMD(Client.Character, InventoryType.PlayerEquipment).Send(Client);
            new PROTO_NC_CHAR_CLIENT_ITEM_CMD(Client.Character, InventoryType.PlayerHousingItems).Send(Client);
            new PROTO_NC_CHAR_CLIENT_ITEM_CMD(Client.Character, InventoryType.PlayerTeleportItems).Send(Client);

            new PROTO_NC_CHAR_CLIENT_CHARTITLE_CMD(Client.Character).Send(Client);
            new PROTO_NC_CHAR_CLIENT_CHARGEDBUFF_CMD(Client.Character).Send(Client);
            new PROTO_NC_CHAR_CLIENT_GAME_CMD().Send(Client);
            new PROTO_NC_CHAR_CLIENT_COININFO_CMD(Client.Character).Send(Client);

            new PROTO_NC_QUEST_RESET_TIME_CLIENT_CMD().Send(Client);

            new PROTO_NC_MAP_LOGIN_ACK(Client.Character, Program.ChrCommon).Send(Client);
        }

        /// <summary>
        /// Second login stage. It needs Character.Position.Map to be set and returns silently if it
        /// is null.
        /// </summary>
        internal static void FinishLogin(Character Character)
        {
            if (Character.Position.Map == null)
                return;

            Character.Position.Map.ActiveObjects.Add(Character);
            // Visible objects are computed once the character is in ActiveObjects, using the map's
            // sight range.
            Character.VisibleObjects = Character.Position.GetSurroundingObjects(Character.Position.Map.Map.Sight);

            // A character logging in dead or at 0 HP comes back with half its HP and SP (max HP
            // 1000 gives 500) and full LP.
            if (Character.IsDead || Character.Stats.CurrentHP <= 0)
            {
                Character.Stats.CurrentHP = Character.Stats.CurrentMaxHP / 2;
                Character.Stats.CurrentSP = Character.Stats.CurrentMaxSP / 2;
                Character.Stats.CurrentLP = Character.Stats.CurrentMaxLP;
            }
            // Reset even when the character was alive, so no earlier death state carries over.
            Character.IsDead = false;
            Character.Killer = null;

            // Saved states are loaded before StatService.Calculate runs, so the calculation sees
            // them.
            AbStateService.LoadAll(Character);
            StatService.Calculate(Character);
            KQService.GetKQ(Character);

            new PROTO_NC_CHAR_CLIENT_CARDCOLLECT_CMD(Character).Send(Character);
            new PROTO_NC_CHAR_CLIENT_CARDCOLLECT_BOOKMARK_CMD(Character).Send(Character);
            new PROTO_NC_CHAR_CLIENT_CARDCOLLECT_REWARD_CMD(Character).Send(Character);

            // Sends an unequip for slots 1 through 29 (29 messages) before the real equipment is
            // sent below.
            for (byte i = 1; i < 30; i++)
            {
                new PROTO_NC_BRIEFINFO_UNEQUIP_CMD(Character, i).Send(Character);
            }

            foreach (var itemInstance in Character.GetInventory(InventoryType.PlayerEquipment).Items)
                itemInstance.GetEquipMessage(Character)?.Send(Character);

            new PROTO_NC_KQ_TEAM_TYPE_CMD(Character).Send(Character.Client);

            // Copies of the visibility lists. The character list is excluded from visibleObjects
            // because characters are sent through the character brief info instead.
            var visibleDrops = new FastList<DropItem>(Character.VisibleDrops);
            var visibleChars = new FastList<Character>(Character.VisibleCharacters);
            var visibleMounts = new FastList<MoverInstance>(Character.VisibleMounts);
            var visibleDoors = new FastList<Door>(Character.VisibleDoors);
            var visibleObjects = new FastList<GameObject>(Character.VisibleObjects).Filter(obj => obj.Type != GameObjectType.Character);

            // Each brief-info packet is sent only when its list is non-empty.
            if (visibleDrops.Count > 0)
                new PROTO_NC_BRIEFINFO_ITEMONFIELD_CMD(visibleDrops, Character).Send(Character);

            if (visibleChars.Count > 0)
                new PROTO_NC_BRIEFINFO_CHARACTER_CMD(visibleChars).Send(Character.Client);

            if (visibleMounts.Count > 0)
                new PROTO_NC_BRIEFINFO_MOVER_CMD(visibleMounts).Send(Character);

            if (visibleDoors.Count > 0)
                new PROTO_NC_BRIEFINFO_DOOR_CMD(visibleDoors).Send(Character);

            // Announces the newly logged-in character to the others who can see it.
            new PROTO_NC_BRIEFINFO_LOGINCHARACTER_CMD(Character).Broadcast(Character, Character.Client);

            VisibilityService.ShowMobs(Character);

            // Walks the snapshot backwards and sends the current states of each visible
            // non-character object that has any.
            for (var i = visibleObjects.GetUpperBound(); i >= 0; i--)
            {
                var obj = visibleObjects[i];
                if (obj.AbStates.Count > 0)
                    new PROTO_NC_BRIEFINFO_ABSTATE_CHANGE_LIST_CMD(obj).Send(Character);
            }

            // StaImmortal runs for the field's ImmortalSeconds. StaRestExp gets the milliseconds
            // elapsed since LastRestEXPExecuteTime, capped at 7,200,000 (two hours). For example,
            // 30 minutes offline gives 1,800,000, while 5 hours gives the cap.
            AbStateService.Set(Character, Character, "StaImmortal", 1, Character.Position.Map.Map.Field.ImmortalSeconds);
            AbStateService.Set(Character, Character, "StaRestExp", 1, Math.Min((long)(DateTime.Now - Character.LastRestEXPExecuteTime).TotalMilliseconds, 7200000L));
            // Sends the full state list after the two new states are set, then each state on its
            // own below: a no-effect inform to the character and a change broadcast to others.
            new PROTO_NC_BRIEFINFO_ABSTATE_CHANGE_LIST_CMD(Character).Broadcast(Character, Character.Client);

            for (var i = Character.AbStates.GetUpperBound(); i >= 0; i--)
            {
                var abState = Character.AbStates[i];
                new PROTO_NC_BAT_ABSTATEINFORM_NOEFFECT_CMD(abState).Send(Character);
                new PROTO_NC_BRIEFINFO_ABSTATE_CHANGE_CMD(abState).Broadcast(Character);
            }

            new PROTO_NC_CHAR_STAT_REMAINPOINT_CMD(Character).Send(Character.Client);
            // Speeds are cast to ushort for the packet, so only the low 16 bits of a larger value
            // survive.
            new PROTO_NC_ACT_MOVESPEED_CMD((ushort)Character.Stats.CurrentWalkSpeed, (ushort)Character.Stats.CurrentRunSpeed).Send(Character);

            if (Character.Position.Map.Map.Field.IsPartyBattle)
                new PROTO_NC_MAP_PARTYBATTLEZONE_ON_CMD().Send(Character);

            if (Character.Position.Map.KQ?.KQTeam?.IsTeamPVP == true)
                new PROTO_NC_MAP_KQTEAMBATTLEZONE_ON_CMD().Send(Character);

            // For a KQ map, the character is sent the remaining revival count, and the kill
            // counter when the quest demands mob kills.
            if (Character.Position.Map.KQ != null)
            {
                new PROTO_NC_KQ_RESTDEADNUM_CMD(Character.Position.Map.KQ.PlayerRevivalCount).Send(Character);
                if (Character.Position.Map.KQ.DemandMobKill > 0)
                    new PROTO_NC_KQ_MOBKILLNUMBER_CMD(Character.Position.Map.MobKillCount, (ushort)Character.Position.Map.KQ.DemandMobKill).Send(Character);
            }
            new PROTO_NC_MAP_CAN_USE_REVIVEITEM_CMD(true).Send(Character.Client);
            new PROTO_NC_MAP_FIELD_ATTRIBUTE_CMD(Character).Send(Character.Client);

            // Tells the world manager that the link to this map has finished, using the client's
            // handle and the map index.
            new PROTO_NC_LOCAL_ENDLINK_REQ(Character.Client.Handle, Character.MapIndx).SendLocal(Program.ServerInstance.WMServer);
            StatService.SendParameterUpdate(Character, null, 99);

            new PROTO_NC_BAT_HPCHANGE_CMD(Character).Send(Character.Client);
            new PROTO_NC_BAT_SPCHANGE_CMD(Character).Send(Character.Client);
            new PROTO_NC_BAT_LPCHANGE_CMD(Character).Send(Character.Client);

            // Cleared before mounting, which runs with the final argument true.
            Character.IsLinking = false;

            // A mount carried over from a link is remounted only on fields that allow riding.
            // Either way, LinkingMount is cleared afterwards.
            if (Character.LinkingMount != null && Character.Position.Map.Map.Field.CanRide)
                MoverService.Mount(Character, Character.LinkingMount, Character.LinkingMount.InventorySlot, true);

            Character.LinkingMount = null;

            // A mount saved by name is looked up as an inventory slot. The entry is removed only
            // when the field allows riding; otherwise it stays for a later login.
            if (MoverService.LinkingMountsByName.TryGetValue(Character.Name, out var mSlot) && Character.Position.Map.Map.Field.CanRide)
            {
                MoverService.LinkingMountsByName.Remove(Character.Name);

                var inventory = Character.GetInventory(InventoryType.PlayerInventory);
                var item = inventory.GetItem(mSlot);
                if (item != null)
                {
                    // The item in the slot must be of class Mover. Any other item, or an empty
                    // slot, is only logged.
                    if (item.Item.Class != ItemClass.Mover)
                        Log.Warn($"{Character.Name}'s linked mount is not a mount. -> {item.Item.IndxName}");
                    else
                        MoverService.Mount(Character, item.Mount, mSlot, true);
                }
                else
                    Log.Warn($"{Character.Name}'s linked mount item does not exist in slot. -> {mSlot}");
            }

            AIService.InitAI(Character);
            // after a link within the zone the character is online already
            if (!CharacterService.CharactersOnline.Contains(Character))
                CharacterService.CharactersOnline.Add(Character);

            // These run after the character is in CharactersOnline, so guild, party and the
            // MapLogin scripts find it online.
            GuildService.Login(Character);
            PartyService.Login(Character);

            ScriptService.CallLuaFunction(Character, "MapLogin");
            ScriptService.CallCSFunction(Character, "MapLogin");

            // Writes a CREATE_CHAR game-log entry with the map name, coordinates and direction
            // byte.
            new PROTO_NC_LOG_GAME_DATA_TYPE_1(GameLogType.CREATE_CHAR, Character.CharNo, Character.Position.Map.Map.IndxName, Character.Position.X, Character.Position.Y, Character.Position.D.ToDirectionByte()).SendLocal(Program.ServerInstance.GameLogServer);
        }

        /// <summary>
        /// Heals by the character's HPStoneHealth, capped at max HP. With HP 700, stone 500 and max
        /// 1000, HP becomes 1000.
        /// </summary>
        internal static void UseHPStone(Client Client)
        {
            try
            {
                // At full HP it returns without a stone being used and without any reply.
                if (Client.Character.Stats.CurrentHP == Client.Character.Stats.CurrentMaxHP)
                    return;

                CharacterService.ChangeHP(Client.Character, Math.Min(Client.Character.Stats.CurrentHP + Client.Character.Parameters.HPStoneHealth, Client.Character.Stats.CurrentMaxHP));
                // The stone count drops only after the HP change has been applied.
                Client.Character.Stats.CurrentHPStones--;

                new PROTO_NC_SOULSTONE_HP_USESUC_ACK().Send(Client);
                new PROTO_NC_SOULSTONE_HP_SOMEONEUSE_CMD(Client.Character).Broadcast(Client.Character);
            }
            catch
            {
                new PROTO_NC_SOULSTONE_USEFAIL_ACK(0).Send(Client);
            }
        }

        /// <summary>
        /// Same flow as UseHPStone, using SPStoneSpirit, max SP and the SP stone count.
        /// </summary>
        internal static void UseSPStone(Client Client)
        {
            try
            {
                if (Client.Character.Stats.CurrentSP == Client.Character.Stats.CurrentMaxSP)
                    return;

                CharacterService.ChangeSP(Client.Character, Math.Min(Client.Character.Stats.CurrentSP + Client.Character.Parameters.SPStoneSpirit, Client.Character.Stats.CurrentMaxSP));
                Client.Character.Stats.CurrentSPStones--;

                new PROTO_NC_SOULSTONE_SP_USESUC_ACK().Send(Client);
                new PROTO_NC_SOULSTONE_SP_SOMEONEUSE_CMD(Client.Character).Broadcast(Client.Character);
            }
            catch
            {
                new PROTO_NC_SOULSTONE_USEFAIL_ACK(0).Send(Client);
            }
        }

        /// <summary>
        /// Only sets the IsLoggingOut flag. A null character is ignored.
        /// </summary>
        internal static void PrepareLogout(Character Character)
        {
            if (Character == null) return;
            Character.IsLoggingOut = true;
        }

        /// <summary>
        /// Clears the flag set by PrepareLogout. A null character is ignored.
        /// </summary>
        internal static void CancelLogout(Character Character)
        {
            if (Character == null) return;
            Character.IsLoggingOut = false;
        }

        /// <summary>
        /// IsLoggedOut makes repeat calls return at once, so the save, disconnect and dispose below
        /// run at most once per character.
        /// </summary>
        internal static void Logout(Character Character, bool softLogout = false)
        {
            if (Character == null || Character.IsLoggedOut)
                return;

            if (TransferService.InstanceLinks.ContainsKey(Character.Name))
                TransferService.InstanceLinks.Remove(Character.Name);

            // The direction is fixed to 180 before the USER_AT_FIELD log entry, which records it
            // as a direction byte.
            Character.Position.D = 180;

            new PROTO_NC_LOG_GAME_DATA_TYPE_1(GameLogType.USER_AT_FIELD, Character.CharNo, Character.Position.Map.Map.IndxName, Character.Position.X, Character.Position.Y, Character.Position.D.ToDirectionByte()).SendLocal(Program.ServerInstance.GameLogServer);

            // Only states saved at login begin or field move are written to the database; other
            // states are not saved here.
            var toRemove = Character.AbStates.Filter(a => a.AbState.SaveType == AbStateSaveType.LoginBegin || a.AbState.SaveType == AbStateSaveType.FieldMove);
            for (var i = toRemove.UpperBound; i >= 0; i--)
                AbStateService.DBSave(Character, toRemove[i]);

            // Records the rest-EXP time that the next FinishLogin uses to size StaRestExp.
            CharacterService.SetRestExpLastExecuteTime(Character);

            // Owners are cleared on every state and charged buff so they no longer point at the
            // character being disposed.
            for (var i = Character.AbStates.UpperBound; i >= 0; i--)
                Character.AbStates[i].Owner = null;

            for (var i = Character.ChargedBuffs.UpperBound; i >= 0; i--)
                Character.ChargedBuffs[i].Owner = null;

            // Removes the character from the OnTheWay collection of whatever it was heading to, if
            // anything.
            Character.OnTheWayTo?.OnTheWay.Remove(Character);

            MapService.Leave(Character);
            CharacterService.CharactersOnline.Remove(Character);
            // The save and the IsLoggedOut flag are set together under a lock on the character.
            lock (Character)
            {
                CharacterService.SaveCharacter(Character);
                Character.IsLoggedOut = true;
            }
            // Disconnect and Dispose come last, after the character has left the map and been
            // saved.
            Character.Client.Disconnect();
            Character.Dispose();
        }

        /// <summary>
        /// Text starting with "&amp;" and not "&amp; " is an admin command. "&amp;tp" is a command,
        /// while "&amp; hi" is normal chat.
        /// </summary>
        internal static void Chat(Character Character, byte ItemLinkDataCount, byte Length, string Content, byte[] ItemContent)
        {
            if (Content.StartsWith("&") && !Content.StartsWith("& "))
            {
                // A non-admin's command text is dropped, not broadcast as chat.
                if (Character.AdminLevel <= 0)
                    return;

                AdminService.ExecuteCommand(Character, Content);
                return;
            }

            if (!Character.Position.Map.Map.Field.CanChat)
                return;

            // Broadcast around the character, unlike Shout, which sends to the whole map.
            new PROTO_NC_ACT_SOMEONECHAT_CMD(Character, ItemLinkDataCount, Length, Character.ChatFontColor, Character.ChatBalloonColor, Content, ItemContent).Broadcast(Character);
        }

        /// <summary>
        /// Needs a field that allows shouting and a level of at least ChrCommon.ShoutLevel;
        /// otherwise the shout is dropped silently.
        /// </summary>
        internal static void Shout(Character Character, byte ItemLinkDataCount, byte Length, string Content, byte[] ItemContent)
        {
            if (!Character.Position.Map.Map.Field.CanShout ||
                 Character.Level < Program.ChrCommon.ShoutLevel)
                return;

            CharacterTitleService.Broadcast(Character);

            new PROTO_NC_ACT_SOMEONESHOUT_CMD(Character, ItemLinkDataCount, Length, Content, ItemContent). Broadcast(Character.Position.Map);
        }

        /// <summary>
        /// Stat codes 0 to 4 are STR, END, DEX, INT and SPR. An unknown code returns before a point
        /// is spent.
        /// </summary>
        internal static void IncreaseFreeStat(Character Character, byte Stat)
        {
            if (Character.FreeStatPoints < 1) return;
            switch (Stat)
            {
                case 0:
                    Character.Stats.FreeSTR++;
                    break;
                case 1:
                    Character.Stats.FreeEND++;
                    break;
                case 2:
                    Character.Stats.FreeDEX++;
                    break;
                case 3:
                    Character.Stats.FreeINT++;
                    break;
                case 4:
                    Character.Stats.FreeSPR++;
                    break;
                default:
                    return;
            }

            // After the point moves, it is saved, acknowledged, and the stats are recalculated
            // before the parameter update is sent.
            Character.FreeStatPoints--;
            CharacterService.IncreaseStatPoint(Character, Stat);
            CharacterService.SaveRedistributePoints(Character);
            new PROTO_NC_CHAR_STAT_INCPOINTSUC_ACK(Stat).Send(Character);
            StatService.Calculate(Character);
            StatService.SendParameterUpdate(Character, null, Stat);
        }

        /// <summary>
        /// Reverse of IncreaseFreeStat. Each stat must have at least one free point in it, and the
        /// point goes back to FreeStatPoints.
        /// </summary>
        internal static void DecreaseFreeStat(Character Character, byte Stat)
        {
            switch (Stat)
            {
                case 0:
                    if (Character.Stats.FreeSTR < 1) return;
                    Character.Stats.FreeSTR--;
                    break;
                case 1:
                    if (Character.Stats.FreeEND < 1) return;
                    Character.Stats.FreeEND--;
                    break;
                case 2:
                    if (Character.Stats.FreeDEX < 1) return;
                    Character.Stats.FreeDEX--;
                    break;
                case 3:
                    if (Character.Stats.FreeINT < 1) return;
                    Character.Stats.FreeINT--;
                    break;
                case 4:
                    if (Character.Stats.FreeSPR < 1) return;
                    Character.Stats.FreeSPR--;
                    break;
                default:
                    return;
            }

            Character.FreeStatPoints++;
            CharacterService.DecreaseStatPoint(Character, Stat);
            CharacterService.SaveRedistributePoints(Character);
            new PROTO_NC_CHAR_STAT_DECPOINTSUC_ACK(Stat).Send(Character);
            StatService.Calculate(Character);
            StatService.SendParameterUpdate(Character, null, Stat);
        }

        internal static void StartEmoticon(Character character, byte emoticonID)
        {
            // Resets any current emoticon before the new ID is stored and broadcast.
            character.ResetEmoticon();
            character.EmoticonID = emoticonID;

            (new PROTO_NC_ACT_SOMEONEEMOTICON_CMD(character, emoticonID)).Broadcast(character);
        }

        /// <summary>
        /// Stores the ID and the frame where the emoticon stopped, then broadcasts both.
        /// </summary>
        internal static void StopEmoticon(Character character, byte emoticonID, ushort emoticonFrame)
        {
            character.EmoticonID = emoticonID;
            character.EmoticonFrame = emoticonFrame;

            (new PROTO_NC_ACT_SOMEONEEMOTICONSTOP_CMD(character, emoticonID, emoticonFrame)).Broadcast(character);
        }

        /// <summary>
        /// Answers another zone's player search. When the player is not here, it replies not-found
        /// with an empty map and zero coordinates.
        /// </summary>
        internal static void Find(Client zoneClient, string characterName, string playerName)
        {
            if (!CharacterService.TryGetCharacter(playerName, out var player))
            {
                new PROTO_NC_LOCAL_PLAYERFIND_ACK(false, characterName, playerName, "", 0, 0).SendLocal(zoneClient);
                return;
            }

            new PROTO_NC_LOCAL_PLAYERFIND_ACK(true, characterName, playerName, player.MapIndx, player.Position.X, player.Position.Y).SendLocal(zoneClient);
        }

        /// <summary>
        /// Runs on the requester's zone once per zone response. Not-found is reported only after
        /// FindResponseCount reaches the number of other zones; with 3 zones, the third false
        /// answer triggers the notice. The count resets only then.
        /// </summary>
        internal static void Found(bool isFound, string characterName, string playerName, string mapIndx, int x, int y)
        {
            if (!CharacterService.TryGetCharacter(characterName, out var character))
                return;

            character.FindResponseCount++;
            if (character.FindResponseCount >= ZoneService.OtherZones.Count && !isFound)
            {
                new PROTO_NC_ACT_NOTICE_CMD($"{playerName} is not online").Send(character);
                character.FindResponseCount = 0;
                return;
            }

            if (!isFound)
                return;

            new PROTO_NC_ACT_NOTICE_CMD($"{playerName} is at {mapIndx}/{x}/{y}").Send(character);
            // On a hit, the requester is told the location and linked to it facing 180.
            // FindResponseCount is not reset on this path.
            LinkService.LinkTo(character, mapIndx, x, y, 180);
        }

        /// <summary>
        /// Replies to the requesting zone only when the player is not here. Otherwise the player is
        /// linked to the given map and coordinates.
        /// </summary>
        internal static void Summon(Client zoneClient, string characterName, string playerName, string mapIndx, int x, int y)
        {
            if (!CharacterService.TryGetCharacter(playerName, out var player))
            {
                new PROTO_NC_LOCAL_PLAYERSUMMON_ACK(characterName, playerName, false).SendLocal(zoneClient);
                return;
            }

            LinkService.LinkTo(player, mapIndx, x, y, 180);
        }

        /// <summary>
        /// Counts summon answers in the same FindResponseCount as Found and reports not-online only
        /// after every other zone has answered negatively.
        /// </summary>
        internal static void Summoned(bool isFound, string characterName, string playerName)
        {
            if (!CharacterService.TryGetCharacter(characterName, out var character))
                return;

            character.FindResponseCount++;
            if (character.FindResponseCount >= ZoneService.OtherZones.Count && !isFound)
            {
                new PROTO_NC_ACT_NOTICE_CMD($"{playerName} is not online").Send(character);
                character.FindResponseCount = 0;
            }
        }

        /// <summary>
        /// Relinks the character to its map's regen point. It does nothing if the character or a
        /// regen entry is missing.
        /// </summary>
        internal static void BlockInfoError(string characterName)
        {
            if (!CharacterService.TryGetCharacter(characterName, out var character) || !Program.MapRegens.TryGetValue(character.MapIndx, out var regen))
                return;

            Log.Warn($"{character.Name}'s block data was wrong");
            LinkService.LinkTo(character, character.MapIndx, regen.X, regen.Y);
        }

        /// <summary>
        /// A non-success result from the service sends (0, 0); success sends the success code with
        /// the reward amount.
        /// </summary>
        internal static void GetHolyPromiseReward(Character character)
        {
            var result = CharacterService.GetHolyPromiseReward(character.CharNo, out var reward);
            if (result != ERROR_SERVER_SUCCESS)
            {
                new PROTO_NC_HOLY_PROMISE_GET_CEN_REWARD_ACK(0, 0).Send(character);
                return;
            }

            new PROTO_NC_HOLY_PROMISE_GET_CEN_REWARD_ACK(ERROR_SERVER_HOLYPROMISE_GET_CEN_REWARD_SUCCEEDED, reward).Send(character);
        }

        /// <summary>
        /// Only on success is the reward added to Cen and saved, and both the ack and the new Cen
        /// total sent.
        /// </summary>
        internal static void WithdrawHolyPromiseReward(Character character)
        {
            var result = CharacterService.WithdrawHolyPromiseReward(character.CharNo, out var reward);
            if (result != ERROR_SERVER_SUCCESS)
            {
                new PROTO_NC_HOLY_PROMISE_WITHDRAW_CEN_REWARD_ACK(0, 0).Send(character);
                return;
            }

            character.Cen += reward;
            CharacterService.SaveMoney(character);

            new PROTO_NC_HOLY_PROMISE_WITHDRAW_CEN_REWARD_ACK(ERROR_SERVER_HOLYPROMISE_WITHDRAW_CEN_REWARD_SUCCEEDED, reward).Send(character);
            new PROTO_NC_CHAR_CENCHANGE_CMD(character.Cen).Send(character);
        }
    }
}
