/*
 * Manages a character's mount. Mount makes the character the owner of a mover: it allocates a
 * handle, places the mover on the map, derives its speeds, registers the rider with MoverEngine,
 * recalculates stats and announces the ride. JoinMount adds a passenger to an existing mover.
 * Unmount removes that passenger through LeaveMount before freeing the mover's handle and map
 * entry. The state these methods share is character.Mount, mount.Passenger and character.State.
 * LinkingMountsByName maps a character name to an inventory slot.
 */
namespace ZoneServer.Services;

using System;

using REDLib.Collections;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Movers;
using REDLib.Networking;
using REDLib.Networking.Messages.Structures.Action;
using REDLib.Networking.Messages.Structures.Mover;

using global::ZoneServer.Engines;
using REDLib.Networking.Messages.Structures.BriefInfo;
using REDLib.Networking.Messages.Structures.Skill;
using REDLib.Networking.Messages.Structures.Map;

internal static class MoverService
{
    public static FastDictionary<string, byte> LinkingMountsByName = new();

    /// <summary>
    /// Adds a mover to the corresponding character, spawns a new mover in the map, and calculates applicable stats.
    /// </summary>
    /// <param name="character"></param>
    /// <param name="mount"></param>
    internal static void Mount(Character character, MoverInstance mount, byte invSlot, bool fromMapChange = false)
    {
        // Replacing a mount goes through Unmount first, so the old mover's handle, map entry and
        // passenger are released before the new mover takes over character.Mount.
        if (character.Mount != null) { Unmount(character); }
        
        mount.InventorySlot = invSlot;
        mount.Owner = character;
        mount.Position = character.Position;
        mount.Handle = GameObjectAllocator.Allocate(GameObjectType.Mover);
        mount.Position.Map.ActiveObjects.Add(mount);
        // Only the run speed gets the upgrade bonus. For example, a character run speed of 100,
        // Mover.RunSpeed 150 and RunSpeedPlus 10 give 100 * (1.5 + 0.1) = 160. The cast truncates
        // any fraction.
        mount.Stats.CurrentRunSpeed = (int)(character.Stats.CurrentRunSpeed * ((mount.Mover.RunSpeed / 100.0D) + (Program.MoverUpgradeEffect[mount.Grade].RunSpeedPlus / 100.0D)));
        mount.Stats.CurrentWalkSpeed = (int)(character.Stats.CurrentWalkSpeed * (mount.Mover.WalkSpeed / 100.0D));
        character.Mount = mount;
        
        
        character.State = GameObjectState.Riding;

        MoverEngine.Add(character);
        // Stats are recalculated only after Mount and State are set, so the calculation sees the
        // character as riding.
        StatService.Calculate(character);

        _ = new PROTO_NC_BRIEFINFO_REGENMOVER_CMD(mount).Broadcast(character);
        // The cooldown is reduced by CoolTimeMin parts per thousand. For example, CoolTime 60000
        // with CoolTimeMin 100 gives 60000 - 6000 = 54000. This message and the cast-bar cancel
        // are skipped when remounting on a map change.
        if(!fromMapChange) { _ = new PROTO_NC_SKILL_COOLTIME_CMD(mount.Mover.Item.UseSkill, mount.Mover.CoolTime - (int)Math.Round(mount.Mover.CoolTime * Program.MoverUpgradeEffect[mount.Grade].CoolTimeMin / 1000.0D)).Send(character); }
        if (!fromMapChange) { _ = new PROTO_NC_ACT_CANCELCASTBAR().Send(character); }
        _ = new PROTO_NC_MOVER_RIDE_ON_CMD(mount, false).Send(character);
        _ = new PROTO_NC_MOVER_SOMEONE_RIDE_ON_CMD(character, mount, false).Broadcast(character, character.Client);
        _ = new PROTO_NC_MOVER_HUNGRY_CMD((ushort)mount.CurrentHP).Send(character);
    }

    /// <summary>
    /// Joins passenger to owner's mount.
    /// </summary>
    /// <param name="character"></param>
    /// <param name="mount"></param>
    internal static void JoinMount(Character character, MoverInstance mount)
    {
        mount.Passenger = character;
        character.Mount = mount;
        character.State = GameObjectState.Riding;

        StatService.Calculate(character);

        _ = new PROTO_NC_MOVER_RIDE_ON_CMD(mount, true).Send(character);
        _ = new PROTO_NC_MOVER_SOMEONE_RIDE_ON_CMD(character, mount, true).Broadcast(character, character.Client);
        _ = new PROTO_NC_MOVER_HUNGRY_CMD((ushort)mount.CurrentHP).Send(character);
    }

    /// <summary>
    /// Removes a mover from the corresponding character, despawns the mover in the map, and recalculates applicable stats.
    /// </summary>
    /// <param name="character"></param>
    internal static void Unmount(Character character)
    {
        if (character.Mount == null) { return; }
        // The passenger leaves first because LeaveMount goes through the passenger's own Mount
        // reference, which still points at this mover.
        if (character.Mount.Passenger != null) { LeaveMount(character.Mount.Passenger); }
        MoverInstance mount = character.Mount;
        mount.Position.Map.ActiveObjects.Remove(mount);
        // The mover leaves the map's object list before its handle returns to the allocator.
        _ = GameObjectAllocator.Free(GameObjectType.Mover, mount.Handle);

        MoverEngine.Remove(character);
        character.Mount = null;
        character.HasUpdatedMountSpeed = false;
        
        character.State = GameObjectState.Idle;
        StatService.Calculate(character);

        _ = new PROTO_NC_ACT_MOVESPEED_CMD((ushort)character.Stats.CurrentWalkSpeed, (ushort)character.Stats.CurrentRunSpeed).Send(character);
        _ = new PROTO_NC_MOVER_RIDE_OFF_CMD().Send(character);
        _ = new PROTO_NC_ACT_SOMEONERIDE_OFF_CMD(character).Broadcast(character, character.Client);
        // The logout is broadcast to the rider's map so that other clients drop the mover object.
        _ = new PROTO_NC_MAP_LOGOUT_CMD(mount).Broadcast(character.Position.Map);
    }

    /// <summary>
    /// Removes passenger from current mount.
    /// </summary>
    /// <param name="character"></param>
    internal static void LeaveMount(Character character)
    {
        // This needs character.Mount to be non-null. It clears both sides of the passenger link,
        // but the mover itself stays on the map with its owner.
        character.Mount.Passenger = null;
        character.Mount = null;
        character.HasUpdatedMountSpeed = false;
        character.State = GameObjectState.Idle;
        StatService.Calculate(character);

        _ = new PROTO_NC_MOVER_RIDE_OFF_CMD().Send(character);
        _ = new PROTO_NC_MOVER_SOMEONE_RIDE_OFF_CMD(character).Broadcast(character, character.Client);
    }

    internal static void AddMountLink(string charName, byte invSlot)
    {
        // The first slot recorded for a name is kept, and later calls for that name are ignored.
        if (LinkingMountsByName.ContainsKey(charName)) { return; }
        LinkingMountsByName.Add(charName, invSlot);
    }
}
