/*
 * Decides whether a character can gather from a resource mob and which tool goes with it.
 * CanGather maps the mob's type to digging, harvesting or fishing. CheckGather then takes the
 * first entry in Program.Gather of that kind whose tools, as tested by HasAllItems, are all in the
 * character's quest inventory. The return value is a status code, and the tool is passed back
 * through an out parameter.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Net.Sockets;

using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Mobs;
using REDLib.GameObjects.Items;
using REDLib.Collections;
using REDLib.Platform;
using REDLib.GameObjects.Doors;
using REDLib.Networking.Messages.Structures.BriefInfo;

using ZoneServer.Engines;

using REDLib;
using REDLib.Mathematics;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Guild;
using REDLib.Networking.Messages.Structures.Quest;
using REDLib.Networking.Messages.Structures.KQ;
using REDLib.Networking.Messages.Structures.Mover;
using REDLib.World;

namespace ZoneServer.Services
{
    static class GatherService
    {
        #region Methods

        internal static ushort CanGather(MobInstance mob, Character character, out ushort tool)
        {
            // The tool stays ushort.MaxValue on every path that finds no matching entry.
            tool = ushort.MaxValue;

            switch (mob.Mob.Type)
            {
                case MobType.MINING_DATA:
                case MobType.MINING_DATA_B:
                    {
                        return CheckGather(character, GatherType.Digging, out tool);
                    }
                case MobType.GATHER_DATA:
                case MobType.GATHER_DATA_B:
                    {
                        return CheckGather(character, GatherType.Harvesting, out tool);
                    }
                case MobType.FISHING_DATA:
                    {
                        return CheckGather(character, GatherType.Fishing, out tool);
                    }
            }

            return (ushort)GatherType.NoGatherable;
        }

        internal static ushort CheckGather(Character character, GatherType type, out ushort tool)
        {
            tool = ushort.MaxValue;
            // Entries are tried in Program.Gather order, so when several of the same kind qualify,
            // the earliest wins.
            Gather gather = Program.Gather.First(g => g.Type == type && HasAllItems(character, g));

            if (gather == null)
                return 2828; // GATHER_ACK_FAIL_LACK_GATHER_ITEM

            // The last listed tool is reported; an entry with no tools reports ushort.MaxValue.
            tool = (gather.Tools.Count <= 0 ? ushort.MaxValue : gather.Tools.Last());

            return (ushort)GatherType.Gatherable; // GATHER_ACK_SUCC
        }

        internal static bool HasAllItems(Character character, Gather gather)
        {
            // Each tool must be in the quest inventory, not another inventory; a single missing
            // one fails the whole entry.
            for (int i = gather.Tools.UpperBound; i >= 0; i--)
            {
                if (!character.GetInventory(InventoryType.Quest).HasItem(gather.Tools[i]))
                    return false;
            }

            return true;
        }

        #endregion
    }
}
