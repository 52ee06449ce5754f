namespace ZoneServer.Services;

using REDLib.Collections;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Mobs;
using REDLib.GameObjects;
using REDLib.Mathematics;
using REDLib.Networking.Messages.Structures.Action;
using REDLib.Networking.Messages.Structures.BriefInfo;
using REDLib.Networking.Messages.Structures.Battle;
using REDLib.Networking.Messages.Structures.Map;
using REDLib.Networking.Messages;
using REDLib.Party;
using REDLib.World;
using REDLib;

using global::ZoneServer.Engines;

using System;



/// <summary>
/// Owns the global ActiveMobs list. RemoveFromMap only hides a mob, so it stays in this list and in
/// its regen's list until it respawns.
/// </summary>
internal static class MobService
{
    internal static FastList<MobInstance> ActiveMobs = [];

    /// <summary>
    /// Removes a mob from it's current map.
    /// </summary>
    /// <param name="Mob"></param>
    internal static void RemoveFromMap(MobInstance Mob)
    {
        // The logout is broadcast before the mob leaves ActiveObjects. The mob object itself stays
        // alive so its regen can respawn it later.
        _ = new PROTO_NC_MAP_LOGOUT_CMD(Mob).Broadcast(Mob.Position.Map);
        _ = Mob.Position.Map.ActiveObjects.Remove(Mob);
        Mob.IsVisible = false;
    }

    /// <summary>
    /// Generates a <see cref="Position"/> object for an appropriate respawn location.
    /// </summary>
    /// <param name="group"><see cref="MobRegenGroup"/> that contains spawn points</param>
    /// <param name="map"></param>
    /// <returns></returns>
    internal static Position RegenPositon(MobRegenGroup group, MapInstance map)
    {
        // Facing D is random in 0..359.
        Position pos = new()
        {
            Map = map,
            D = Mathd.Rnd.Next(360)
        };

        // A group with Height 0 uses its circular region. Any other group uses the rotated
        // rectangle.
        if (group.Height == 0)
        {
            Position cPos = Position.RandomInCircle(group.Center.X, group.Center.Y, group.RegenRegion.Circular.Radius);
            pos.X = cPos.X;
            pos.Y = cPos.Y;
        }
        else
        {
            var offsetX = 0;
            var offsetY = 0;

            if (group.RegenRegion.Rectangular.Width > 0)
            {
                // Each offset lands in [-size, size-1]; for Width 100 that is -100..99. With Width
                // 0 both offsets stay 0 and the mob sits on the group centre.
                offsetX = Mathd.Rnd.Next(int.MaxValue) % (2 * group.RegenRegion.Rectangular.Width) - group.RegenRegion.Rectangular.Width;
                offsetY = Mathd.Rnd.Next(int.MaxValue) % (2 * group.RegenRegion.Rectangular.Height) - group.RegenRegion.Rectangular.Height;
            }

            // Rotates the offset with sin and cos scaled by 1024. The result is still ×1024 here.
            long pnt = offsetY * group.RegenRegion.Rectangular.SinD1024 + offsetX * group.RegenRegion.Rectangular.CosD1024;
            // When pnt is negative its top bits are set, so this adds 1023 before the >>10. That
            // makes the shift truncate toward zero: pnt = -1 gives 1022 >> 10 = 0, not -1.
            long result = (ushort)(pnt >> 48 & 1023) + pnt;
            // The low 32 bits now hold y·cos − x·sin. The (int) cast below reads only those bits,
            // and X ends whole while Y keeps its fraction.
            pnt = pnt & unchecked((long)0xFFFFFFFF00000000) | offsetY * group.RegenRegion.Rectangular.CosD1024 - offsetX * group.RegenRegion.Rectangular.SinD1024 & 0x00000000FFFFFFFF;
            pos.X = (result >> 10) + group.Center.X;
            pos.Y = (int)pnt / 1024.00D + group.Center.Y;
        }

        return pos;
    }

    /// <summary>
    /// Respawns a mob.
    /// </summary>
    /// <param name="mob"></param>
    /// <param name="map"></param>
    /// <param name="rndPos"></param>
    /// <param name="newHandle"></param>
    internal static void Respawn(MobInstance mob, MapInstance map, MobRegen regen, bool rndPos = true, bool newHandle = false)
    {
        if (rndPos) { mob.Position = RegenPositon(regen.Group, map); }
        if (mob.SpawnPoint != null) { Vector2.Copy(mob.SpawnPoint, mob.Position); }

        // With rndPos false and no prior position, the mob falls back to a fresh Position.
        Position mobPosition = mob.Position ?? new Position();
        mobPosition.Map = map;

        mob.VisibleObjects = mobPosition.GetSurroundingObjects(mobPosition.Map.Map.Sight);
        // Moves the mob until its spot passes BlockCheck and no visible mob stands within 25. Each
        // pass takes the nearest candidate from GetPositionsInRadius, and the loop has no other
        // exit.
        while (!map.Map.BlockInfo.BlockCheck(mobPosition.X, mobPosition.Y) || mob.VisibleMobs.Filter(o => o.Position.DistanceTo(mobPosition) <= 25).Count > 0)
        {
            var positions = mobPosition.GetPositionsInRadius(1000, 50);
            positions.Sort((Position P1, Position P2) => { return P1.DistanceTo(mobPosition).CompareTo(P2.DistanceTo(mobPosition)); });
            mobPosition = positions[0];
            positions.Clear();
        }

        mob.Position = mobPosition;
        // Visibility is recomputed because the loop above may have moved the mob.
        mob.VisibleObjects = mob.Position.GetSurroundingObjects(mob.Position.Map.Map.Sight);
        mob.CanRegen = false;
        mob.IsDead = false;
        mob.Killer = null;
        mob.IsVisible = true;

        StatService.Calculate(mob);
        DropService.Refresh(mob);

        // Stats are calculated first, so HP and SP fill to the fresh maximums.
        mob.Stats.CurrentHP = mob.Stats.CurrentMaxHP;
        mob.Stats.CurrentSP = mob.Stats.CurrentMaxSP;

        // Only new or spawned mobs get a handle; respawned regen mobs keep theirs.
        if (newHandle)
            mob.Handle = GameObjectAllocator.Allocate(GameObjectType.Mob);

        AbStateService.Set(mob, mob, "StaImmortal", 1, mob.Position.Map.Map.Field.ImmortalSeconds);
        mob.SpawnPoint = new(mob.Position);
        mob.Regen = regen;

        AIService.InitAI(mob);
        // a mob of the regen that comes back is in its list already: twice there, it would be removed again as it comes back
        if (regen != null && !regen.Mobs.Contains(mob))
            regen.Mobs.Add(mob);
        mob.Position.Map.ActiveObjects.Add(mob);
        ActiveMobs.Add(mob);
        _ = new PROTO_NC_BRIEFINFO_REGENMOB_CMD(mob).Broadcast(mob);
        _ = new PROTO_NC_BRIEFINFO_ABSTATE_CHANGE_LIST_CMD(mob).Broadcast(mob);
    }

    /// <summary>
    /// Ensures the given regen has the proper amount of mobs and that they are all in the world
    /// </summary>
    /// <param name="Regen">The regeneration entity to check on.</param>
    /// <param name="Map">Map that this regen group is on.</param>
    internal static void RegenMobs(MobRegen Regen, MapInstance Map)
    {
        // Fills only the shortfall: with 3 listed and MobCount 5, two new mobs are made. Dead mobs
        // stay listed and still count.
        for (int i = Regen.Mobs.Count; i < Regen.MobCount; i++)
        {
            Respawn(new MobInstance(Regen.Mob), Map, Regen, true, true);
        }
    }

    /// <summary>
    /// Changes mob's current health to a new value, only allowing greater than 0. Handles informing mobs targeting the updated mob.
    /// </summary>
    /// <param name="Mob">Target mob instance</param>
    /// <param name="HP">New current HP</param>
    internal static void ChangeHP(MobInstance Mob, int HP)
    {
        // HP never drops below CurrentMinHP.
        Mob.Stats.CurrentHP = Math.Max(Mob.Stats.CurrentMinHP, HP);
        Mob.ToSelectedBy(C => { _ = new PROTO_NC_BAT_TARGETINFO_CMD(0, Mob).Send((Character)C); });
    }

    /// <summary>
    /// Manages dead and living mob counts and calls reggens or clears dead state data from mobs as necessary.
    /// </summary>
    /// <param name="Regen">Regen to check</param>
    /// <param name="Now">Current time in milliseconds</param>
    /// <param name="Map">Map where the regen lives.</param>
    internal static void UpdateMobRegen(MobRegen Regen, long Now, MapInstance Map)
    {
        var deadRegenMobs = Regen.Mobs.Filter(mob => mob.IsDead);
        for (var i = 0; i < deadRegenMobs.Count; i++)
        {
            MobInstance mob = deadRegenMobs[i];
            // Death runs in two phases. The corpse stays 10 s after KillTime and then leaves the
            // map with CanRegen set. Respawn follows once a random Min..Max-1 seconds have passed
            // since removal, and that delay is redrawn on each check.
            if (mob.Position.Map.GetActiveMobs().Contains(mob) && Now - mob.KillTime >= 10000)
            {
                RemoveFromMap(mob);
                mob.TimeOfRemoval = Now;
                mob.CanRegen = true;
            }
            else if (Regen.Mobs.Contains(mob) && Regen.ShouldRespawn && mob.CanRegen && Now - mob.TimeOfRemoval >= (Mathd.Rnd.Next(Regen.MinRegenTime, Regen.MaxRegenTime) * 1000))
            {
                Respawn(mob, Map, Regen, true);
            }
        }

        // Dispose of the regen at the proper times.
        FastList<MobInstance> mobList = Regen.Mobs;
        // The regen is disposed only after it has spawned, respawn is off, and every mob is dead
        // and already off the map.
        if (mobList.Filter(mob => !mob.IsDead).Count <= 0 && Regen.HasSpawned && !Regen.ShouldRespawn)
        {
            mobList = Regen.Mobs;
            if (mobList.Filter(mob => !mob.CanRegen).Count <= 0)
            {
                Regen.Dispose();
                return;
            }
        }

        // The first update always spawns, even when respawn is off.
        if (Regen.ShouldRespawn || !Regen.HasSpawned)
        {
            Regen.HasSpawned = true;
            RegenMobs(Regen, Map);
        }
    }

    /// <summary>
    /// Spawns a new mob instance on the given map instance.
    /// </summary>
    /// <param name="map"></param>
    /// <param name="indxName"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="d"></param>
    /// <param name="ai"></param>
    internal static MobInstance Spawn(MapInstance map, string indxName, double x, double y, double d, bool ai = true)
    {
        Mob mob;
        // An unknown index name yields null.
        if (!Program.MobInfo.TryGetValue(indxName, out mob)) { return null; }
        MobInstance mobIns = new(mob) { Position = new(map, x, y, d), IsAIEnabled = ai };
        // With no regen the mob is in no regen list, and rndPos false keeps the given coordinates.
        Respawn(mobIns, map, null, false, true);
        return mobIns;
    }
}
