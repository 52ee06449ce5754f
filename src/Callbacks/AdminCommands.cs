/*
 * Admin chat commands, each called with the issuing Character and the split command line, where
 * Args[0] is the command word and parameters start at Args[1]. Each method parses its parameters,
 * either changes state directly or hands off to a service (LinkService, ItemService,
 * BattleService, CharacterService, MobService and others), and usually reports back to the caller
 * with a PROTO_NC_ACT_NOTICE_CMD notice. Slow or bulk work, such as item saves, mass kills and mob
 * spawns, is queued on ThreadPool.Instance so the command returns at once. Most numeric arguments
 * go through int.Parse or byte.Parse without a guard, so text that is not a number throws out of
 * the command. Only makeitem catches the parse.
 */
using System.Linq;

using REDLib;
using REDLib.Collections;
using REDLib.Extensions;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Mobs;
using REDLib.Mathematics;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Action;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.Networking.Messages.Structures.Local;
using REDLib.Threading;

using ZoneServer.Engines;
using ZoneServer.Services;

namespace ZoneServer.Callbacks
{
    public static class AdminCommands
    {
        /// <summary>
        /// <para>Check your own admin level.</para>
        /// </summary>
        public static void adminlevel(Character Character, string[] Args)
        {
            // Shows the configured NET -> RemoteListenIP value.
            new PROTO_NC_ACT_NOTICE_CMD(string.Format("From {0}", Program.ServerInstance.Config.GetString("NET", "RemoteListenIP"))).Send(Character);
            // Reports the caller's own AdminLevel as stored on the Character.
            new PROTO_NC_ACT_NOTICE_CMD(string.Format("Admin level is {0}", Character.AdminLevel)).Send(Character);
        }

        /// <summary>
        /// <para>Send a zone chat message.</para>
        /// </summary>
        public static void z(Character Character, string[] Args)
        {
            // Rejoins every word after the command, so Args {"z","hello","all"} gives "hello all".
            // The result is broadcast to everyone on the caller's map. With no words after the
            // command, the count is 0 and an empty notice is sent.
            new PROTO_NC_ACT_NOTICE_CMD(string.Join(" ", Args, 1, Args.Length - 1)).Broadcast(Character.Position.Map);
        }

        /// <summary>
        /// <para>Find the map name and position coordinates of the player.</para>
        /// </summary>
        public static void coord(Character Character, string[] Args)
        {
            // Prints the raw facing angle D and, next to it, the byte that ToDirectionByte
            // converts it to, so both forms can be compared.
            new PROTO_NC_ACT_NOTICE_CMD(string.Format("Position: {0} / {1} / {2} / True: {3} Byte: {4}", Character.Position.Map.Map.IndxName, Character.Position.X, Character.Position.Y, Character.Position.D, Character.Position.D.ToDirectionByte())).Send(Character);
        }

        /// <summary>
        /// <para>Warp the Player to the Regen tag of the specified map.</para>
        /// </summary>
        public static void linkto(Character Character, string[] Args)
        {
            // Args[1] is required; with no argument the index throws.
            string IndxName = Args[1];

            // MapRegens is keyed by map IndxName and holds that map's regen point; an unknown name
            // only produces a notice.
            if (!Program.MapRegens.TryGetValue(IndxName, out Vector2 Coordinates))
            {
                new PROTO_NC_ACT_NOTICE_CMD("Regen position error.").Send(Character);
                return;
            }

            LinkService.LinkTo(Character, IndxName, Coordinates.X, Coordinates.Y);
        }

        /// <summary>
        /// <para>Spawn a full stack of the desired item in the player inventory.</para>
        /// </summary>
        public static void makeitem(Character Character, string[] Args)
        {
            string IndxName = Args[1];
            byte   Upgrades = 0;

            if (Args.Length > 2)
            {
                try
                {
                    // The upgrade argument is optional and may carry a "-u" prefix, so "-u7"
                    // becomes "7" and then 7. Non-numeric text or values above 255 land in the
                    // catch.
                    Upgrades = byte.Parse(Args[2].Replace("-u", ""));
                }
                catch
                {
                    new PROTO_NC_ACT_NOTICE_CMD("Invalid parameters.").Send(Character);
                    return;
                }
            }

            // Two lookups are chained: IndxName to ushort ID through ItemIDs, then ID to the Item
            // definition through ItemInfo. A miss in either gives the same notice.
            if (!Program.ItemIDs.TryGetValue(IndxName, out ushort ID) || !Program.ItemInfo.TryGetValue(ID, out Item Item))
            {
                new PROTO_NC_ACT_NOTICE_CMD("The item was not found.").Send(Character);
                return;
            }

            // Clamps the request to the item's UpLimit, e.g. UpLimit 9 with "-u12" gives 9.
            Upgrades       = Item.UpLimit < Upgrades ? Item.UpLimit : Upgrades;
            ItemInstance Instance = ItemService.Instantiate(Item, true, true);
            Instance.Owner        = Character;
            Instance.Upgrades     = Upgrades;
            // Lot is set to MaxLot, which makes this a full stack.
            Instance.Lot          = Item.MaxLot;

            // The inventory entries returned in Items are the ones the client must be told about.
            // If the add fails, nothing is sent or saved.
            if (!Character.GetInventory(InventoryType.INVEN).AddItem(Instance, Instance.Lot, out FastList<ItemInstance> Items))
            {
                new PROTO_NC_ACT_NOTICE_CMD("Could not add the item.").Send(Character);
                return;
            }

            foreach (ItemInstance TItem in Items)
            {
                // Passing the same slot and state as both source and destination makes the client
                // refresh that one cell with TItem.
                new PROTO_NC_ITEM_CELLCHANGE_CMD(TItem.InventoryNo, TItem.GetState(), TItem.InventoryNo, TItem.GetState(), TItem)
                    .Send(Character);

                // foreach gives each iteration its own TItem, so each queued save writes a
                // different item even though the lambdas run later.
                ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(TItem));
            }
        }

        /// <summary>
        /// <para>Display the mob count in the map the player is currently in.</para>
        /// </summary>
        public static void mobcount(Character Character, string[] Args)
        {
            // Counts only the mobs GetActiveMobs returns for the caller's current map.
            new PROTO_NC_ACT_NOTICE_CMD(string.Format("Mob count: {0}", Character.Position.Map.GetActiveMobs().Count)).Send(Character);
        }

        /// <summary>
        /// <para>Stop all mobs moving and attacking. Good for checking their attackrange and if they are ignoring buffs.</para>
        /// </summary>
        public static void togglemobai(Character Character, string[] Args)
        {
            // IsAIEnabled is a static flag, so the toggle is shared by every caller and is not
            // scoped to this character or map.
            if (AIEngine.IsAIEnabled)
            {
                AIEngine.IsAIEnabled = false;
            }
            else
            {
                AIEngine.IsAIEnabled = true;
            }

            new PROTO_NC_ACT_NOTICE_CMD(string.Format("IsAIEnabled = {0}", AIEngine.IsAIEnabled)).Send(Character);

        }

        /// <summary>
        /// <para>Add the specified number of levels to the players level.</para>
        /// </summary>
        public static void levelup(Character Character, string[] Args)
        {
            int Levels = int.Parse(Args[1]);
            // The argument is added to the current level rather than replacing it; e.g. level 250
            // with "10" gives 260, which is capped to 255 below.
            int Level  = Character.Level + Levels;

            if (Level > 255)
            {
                Level = 255;
            }

            BattleService.LevelUp(Character, Level, null, true);
        }

        /// <summary>
        /// <para>Change the players HP to the set amount.</para>
        /// </summary>
        public static void sethp(Character Character, string[] Args)
        {
            // The parsed number is passed as the new HP value, in the same way that other callers
            // pass a computed total to the Change methods.
            CharacterService.ChangeHP(Character, int.Parse(Args[1]));
        }

        /// <summary>
        /// <para>Change the players SP to the set amount.</para>
        /// </summary>
        public static void setsp(Character Character, string[] Args)
        {
            CharacterService.ChangeSP(Character, int.Parse(Args[1]));
        }

        /// <summary>
        /// <para>Change the players LP to the set amount.</para>
        /// </summary>
        public static void setlp(Character Character, string[] Args)
        {
            CharacterService.ChangeLP(Character, int.Parse(Args[1]));
        }

        /// <summary>
        /// <para>Give the player an ABState of the specified level.</para>
        /// <para>Command line example: /setabstate abwindwalk 30</para>
        /// </summary>
        public static void setabstate(Character Character, string[] Args)
        {
            // The character is both source and target of the AbState. Args[1] is the state name
            // and Args[2] its level.
            AbStateService.Set(Character, Character, Args[1], int.Parse(Args[2]));
        }

        /// <summary>
        /// <para>Calculate and display the distance between the player and their target.</para>
        /// </summary>
        public static void dist(Character Character, string[] Args)
        {
            // Without a selected target the command does nothing and sends no notice.
            if (Character.Target == null)
            {
                return;
            }

            new PROTO_NC_ACT_NOTICE_CMD(string.Format("Distance To {0} / {1} = {2}", Character.Target.Position.X, Character.Target.Position.Y, Character.Position.DistanceTo(Character.Target.Position))).Send(Character);
        }
        
        /// <summary>
        /// <para>Calculate the direction the player will be facing when looking at their target.</para>
        /// </summary>
        public static void dirto(Character Character, string[] Args)
        {
            if (Character.Target == null)
            {
                return;
            }

            // Sends the raw angle from AngleTo, not the byte form that coord also shows.
            new PROTO_NC_ACT_NOTICE_CMD(string.Format("Direction = {0}", Character.Position.AngleTo(Character.Target.Position))).Send(Character);
        }

        /// <summary>
        /// <para>Toggle the player's debug movement.</para>
        /// </summary>
        public static void debugmove(Character Character, string[] Args)
        {
            // DebugMove is a per-character flag, so only the caller is affected.
            Character.DebugMove = !Character.DebugMove;
            new PROTO_NC_ACT_NOTICE_CMD(string.Format("IsDebugMove = {0}", Character.DebugMove)).Send(Character);
        }

        /// <summary>
        /// <para>Kill every mob in the map the player is currently in.</para>
        /// </summary>
        public static void killallmob(Character Character, string[] Args)
        {
            // The mob list is fetched on the command thread, but the kills happen later on the
            // pool thread.
            FastList<MobInstance> Mobs = Character.Position.Map.GetActiveMobs();

            ThreadPool.Instance.QueueWorkItem(() =>
            {
                // what the kills give the admin is saved before a logout saves the admin
                lock (Character)
                {
                    // Walks from the last index down to 0, so the indices still to visit stay
                    // valid if Die removes mobs from this same list.
                    for (int i = Mobs.GetUpperBound(); i >= 0; i--)
                    {
                        BattleService.Die(Mobs[i], Character);
                    }
                }
            });
        }

        /// <summary>
        /// <para>Toggle player immortality.</para>
        /// </summary>
        public static void immortal(Character Character, string[] Args)
        {
            // When immortality is switched on, HP is also refilled to CurrentMaxHP through
            // BattleService. Switching it off leaves HP as it is.
            Character.IsAdminImmortal = !Character.IsAdminImmortal;

            if (Character.IsAdminImmortal)
            {
                BattleService.ChangeHP(Character, Character.Stats.CurrentMaxHP);
            }

            new PROTO_NC_ACT_NOTICE_CMD(string.Format("IsImmortal = {0}", Character.IsAdminImmortal)).Send(Character);
        }

        /// <summary>
        /// <para>Spawn the specified number of mobs by their IndxName.</para>
        /// </summary>
        public static void mobbreed(Character character, string[] args)
        {
            // Needs at least four entries (command, mob IndxName, amount, AI flag). Anything
            // shorter returns without a notice.
            if (args.Length <= 3)
            {
                return;
            }

            string MobIndx      = args[1];
            byte   Amount       = byte.Parse(args[2]);
                   // Caps the spawn count at 50, so "200" spawns 50. "300" never gets here because
                   // byte.Parse throws above 255.
                   Amount       = (byte)System.Math.Min((int)Amount, 50);
            // AI is on only when the argument is exactly 1; any other number turns it off.
            bool   AI           = int.Parse(args[3]) == 1;

            if (!Program.MobInfo.TryGetValue(MobIndx, out Mob Mob))
            {
                return;
            }

            // The position is read inside the queued work, so if the caller moves before it runs,
            // the mobs appear at the new spot. Each mob gets a random facing from 0 to 359.
            ThreadPool.Instance.QueueWorkItem(() =>
            {
                for (int i = 0; i < Amount; i++)
                {
                    MobService.Spawn(character.Position.Map, MobIndx, character.Position.X, character.Position.Y,
                                                    Mathd.Rnd.Next(360), AI);
                }
            });

            // Sent right away, before the queued spawns have necessarily run; it shows the ID from
            // the mob definition.
            new PROTO_NC_ACT_NOTICE_CMD(string.Format("Mob: {0}", Mob.ID)).Send(character);
        }

        /// <summary>
        /// Looks up a player by name and warps the caller to them. The search is local first; if
        /// other zones are known, it falls back to asking them. FindResponseCount is reset to 0 at
        /// the start of every search.
        /// </summary>
        public static void pfind(Character character, string[] args)
        {
            string                        CharName  = args[1];
            character.FindResponseCount             = 0;
            
            if (CharacterService.TryGetCharacter(CharName, out Character player))
            {
                new PROTO_NC_ACT_NOTICE_CMD(string.Format("{0} is at {1}/{2}/{3}", CharName, player.Position.Map.Map.IndxName, player.Position.X, player.Position.Y)).Send(character);
                // A local match both reports the location and moves the caller onto the player's
                // exact map and coordinates.
                LinkService.LinkTo(character, player.Position.Map.Map.IndxName, player.Position.X, player.Position.Y);
            }
            else if (ZoneService.OtherZones.Count <= 0)
            {
                new PROTO_NC_ACT_NOTICE_CMD(string.Format("{0} is not online", CharName)).Send(character);
                character.FindResponseCount = 0;
            }
            else
            {
                // The request carries the caller's name and the name searched for, and goes to
                // every zone in OtherZones.
                new PROTO_NC_LOCAL_PLAYERFIND_REQ(character.Name, CharName).Broadcast(ZoneService.OtherZones);
            }
        }

        /// <summary>
        /// The reverse of pfind: moves the named player to the caller's map and coordinates. If the
        /// player is not on this zone, the request goes to the other zones, carrying the caller's
        /// Character.
        /// </summary>
        public static void psummon(Character character, string[] args)
        {
            string CharName                         = args[1];
            character.FindResponseCount             = 0;

            if (CharacterService.TryGetCharacter(CharName, out Character player))
            {
                LinkService.LinkTo(player, character.Position.Map.Map.IndxName, character.Position.X, character.Position.Y);
            }
            else if (ZoneService.OtherZones.Count <= 0)
            {
                new PROTO_NC_ACT_NOTICE_CMD(string.Format("{0} is not online", CharName)).Send(character);
                character.FindResponseCount = 0;
            }
            else
            {
                new PROTO_NC_LOCAL_PLAYERSUMMON_REQ(CharName, character).Broadcast(ZoneService.OtherZones);
            }
        }

        public static void staticdamage(Character character, string[] args)
        {
            // The value is stored on the caller's Character and echoed back; it stays there until
            // the command is used again.
            character.StaticDamage = int.Parse(args[1]);
            new PROTO_NC_ACT_NOTICE_CMD(string.Format("staticdamage: {0}", character.StaticDamage)).Send(character);
        }

        public static void doorbuild(Character character, string[] args)
        {
            // Places a door named by args[1] at the caller's map and position. args[2] is parsed
            // as a double and args[3] as a ushort, and both are passed through unchanged.
            DoorService.Build(args[1], character.Position.Map, character.Position.X, character.Position.Y, double.Parse(args[2]), ushort.Parse(args[3]));
        }

        public static void chartitle(Character character, string[] args)
        {
            // Casting an int to an enum always succeeds in C#, so any number becomes a title type,
            // whether or not it names a defined member.
            REDLib.CharacterTitles.CHARACTER_TITLE_TYPE Type = (REDLib.CharacterTitles.CHARACTER_TITLE_TYPE)int.Parse(args[1]);
            byte                                 Kills = byte.Parse(args[2]);

            CharacterTitleService.Give(Type, Kills, character);
        }
    }
}
