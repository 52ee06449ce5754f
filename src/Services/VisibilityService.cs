/*
 * Keeps an object's VisibleObjects set in step with the map and tells characters what entered or
 * left their sight. ShowMobs sends a character the map's NPCs and its visible non-boss mobs in
 * batched packets, then the per-object extras through ObjectService.Spawn. Update drops entries
 * that left sight range, turned invisible or left the map, then adds visible ones now in range.
 * Only character observers receive the matching delete or appear packets.
 */
using REDLib.Collections;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Doors;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Mobs;
using REDLib.GameObjects.Movers;
using REDLib.GameObjects.NPC;
using REDLib.Mathematics;
using REDLib.Networking;
using REDLib.Networking.Messages.Structures.BriefInfo;
using System;
using System.Linq;

namespace ZoneServer.Services
{
    internal static class VisibilityService
    {
        internal static void ShowMobs(Character Character)
        {
            var activeMobs = new FastList<GameObject>();

            // NPCs come from the whole map's active objects, not only from those in sight.
            activeMobs.AddRange(Character.Position.Map.ActiveObjects.Where(Object => Object is NPCInstance));
            activeMobs.AddRange(Character.VisibleObjects.Where(Object =>
            {
                var Mob = Object as MobInstance;
                // Boss-flagged mobs are left out of this batch.
                return Mob != null && Mob.Flag != MobFlag.Boss && Object.Type != GameObjectType.NPC;
            }));

            if (activeMobs.Count <= 0)
                return;

            // Copied first because the send loop consumes activeMobs.
            var shown = new FastList<GameObject>(activeMobs);
            do
            {
                // 600 objects go out as packets of 255, 255 and 90.
                new PROTO_NC_BRIEFINFO_MOB_CMD(activeMobs.Take(255).Cast<MobInstance>().ToList()).Send(Character);
                activeMobs = new FastList<GameObject>(activeMobs.Skip(255));
            } while (activeMobs.Any());

            // the mobs' levels, the NPCs' events, the abstates and where each is heading
            foreach (var mob in shown)
                ObjectService.Spawn(Character.Client, mob);
        }

        internal static void Update(GameObject obj)
        {
            // Items and NPCs keep no visibility set.
            if (obj.Type == GameObjectType.Item || obj.Type == GameObjectType.NPC )
                return;

            var RemoveList = obj.VisibleObjects.Filter(Obj =>
            {
                // Sight comes from the map. An object exactly at Sight distance stays visible, and
                // only a greater distance removes it.
                if (Vector2.Distance(obj.Position, Obj.Position) > obj.Position.Map.Map.Sight || !Obj.IsVisible || !obj.Position.Map.ActiveObjects.Contains(Obj))
                    return true;
                return false;
            });
            var AddList = obj.Position.Map.ActiveObjects.Filter(Obj =>
            {
                // Skips the observer itself and anything already visible, so the same object is
                // never added twice.
                if (Obj == obj || !Obj.IsVisible || obj.VisibleObjects.Contains(Obj) || Vector2.Distance(obj.Position, Obj.Position) > obj.Position.Map.Map.Sight)
                    return false;
                return true;
            });

            for (var i = RemoveList.GetUpperBound(); i >= 0; i--)
            {
                var FoundObj = RemoveList[i];

                obj.VisibleObjects.Remove(FoundObj);

                // NPCs leaving sight get no delete packet, and non-character observers only update
                // their set.
                if (FoundObj.Type != GameObjectType.NPC && obj.Type == GameObjectType.Character)
                    new PROTO_NC_BRIEFINFO_BRIEFINFODELETE_CMD(FoundObj).Send(obj as Character);
            }

            for (var i = AddList.GetUpperBound(); i >= 0; i--)
            {
                var FoundObj = AddList[i];
                obj.VisibleObjects.Add(FoundObj);

                // Non-character observers record the new object but receive no packets.
                if (obj.Type != GameObjectType.Character)
                    continue;

                switch (FoundObj.Type)
                {
                    case GameObjectType.Character:
                        new PROTO_NC_BRIEFINFO_LOGINCHARACTER_CMD(FoundObj as Character).Send(obj as Character);
                        break;
                    case GameObjectType.Mob:
                    case GameObjectType.NPC:
                        new PROTO_NC_BRIEFINFO_REGENMOB_CMD(FoundObj as MobInstance).Send(obj as Character);
                        // the mob's level, the NPC's event, the abstates and where it is heading
                        ObjectService.Spawn((obj as Character).Client, FoundObj);
                        // continue skips the abstate change list below, because
                        // ObjectService.Spawn already sends abstate info for mobs and NPCs.
                        continue;
                    case GameObjectType.Item:
                        var state = DropState.Dropped;
                        var item = FoundObj as DropItem;
                        // A lootable item, or one whose CanLoot holds this character's number, is
                        // shown as Looting. Any other item is shown as Dropped.
                        if (item.IsLootable || item.CanLoot.Contains((obj as Character).CharNo))
                            state = DropState.Looting;
                        new PROTO_NC_BRIEFINFO_DROPEDITEM_CMD(item, state).Send(obj as Character);
                        break;
                    case GameObjectType.Mover:
                        new PROTO_NC_BRIEFINFO_REGENMOVER_CMD(FoundObj as MoverInstance).Send(obj as Character);
                        break;
                    case GameObjectType.Door:
                        DoorService.AppearDoor((obj as Character).Client, FoundObj as Door);
                        break;
                }
                // Reached for characters, items, movers and doors that carry abstates.
                if (FoundObj.AbStates.Count > 0)
                {
                    new PROTO_NC_BRIEFINFO_ABSTATE_CHANGE_LIST_CMD(FoundObj).Send(obj as Character);
                }
            }
        }
    }
}
