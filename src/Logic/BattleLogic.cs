/*
 * Handles a character's battle and gathering requests: picking and clearing a target, starting and
 * stopping auto-attack, casting targeted and ground skills, and the timed gather cycle. Target
 * always clears the old selection through UnTarget before setting the new one, and both tell the
 * characters who have selected the actor what it now targets. Skill casts pass a chain of silent
 * checks and then hand off to the character's AI. Gather schedules a delayed CompleteGather
 * guarded by a per-character counter, while CancelGather sets a flag that the next CompleteGather
 * consumes.
 */
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Mobs;
using REDLib.Mathematics;
using REDLib.Networking.Messages.Structures.Action;
using REDLib.Networking.Messages.Structures.Battle;
using System;
using System.Collections.Generic;
using ZoneServer.Engines;
using ZoneServer.Scripting;
using ZoneServer.Services;
using GameObject = REDLib.GameObjects.GameObject;

namespace ZoneServer.Logic
{
    internal static class BattleLogic
    {
        /// <summary>
        /// Looks the handle up on the targeting character's own map; an unknown handle returns
        /// early and leaves the current target untouched.
        /// </summary>
        internal static void Target(Character Targetting, ushort Targetted)
        {
            var Target = MapService.FindObject(Targetting.Position.Map, Targetted);

            if (Target == null)
                return;

            // Clearing first removes the character from the old target's SelectedBy list and tells
            // its selectors the target is gone, before the new one is set.
            UnTarget(Targetting);

            Targetting.Target = Target;

            // Only non-character script objects get an NPCClick call, with the target handle, the
            // clicker's handle and its character number.
            if (ScriptEngine.ScriptObjects.TryGetValue(Target, out ScriptObject script) && Target.Type != REDLib.GameObjects.GameObjectType.Character)
                script.Perform("NPCClick", (int)Targetted, (int)Targetting.Handle, Targetting.CharNo);

            // Flag 0 carries the direct target to the actor.
            new PROTO_NC_BAT_TARGETINFO_CMD(0, Target).Send(Targetting);
            // Broadcasts a cease-fire without touching the AI auto-attack flag, unlike CeaseFire.
            new PROTO_NC_BAT_CEASE_FIRE_CMD(Targetting).Broadcast(Targetting);

            // If the new target has a target of its own, that object is sent with flag 1 as the
            // target's target.
            if (Target.Target != null)
                new PROTO_NC_BAT_TARGETINFO_CMD(1, Target.Target).Send(Targetting);

            // Everyone who has selected this character gets its new target with flag 1, so their
            // target-of-target view follows.
            Targetting.ToSelectedBy(Object => new PROTO_NC_BAT_TARGETINFO_CMD(1, Target).Send((Character)Object));
        }

        internal static void UnTarget(Character UnTargetting)
        {
            // The null-conditional lets a character with no target still run the selector notice
            // below, which sends a null target.
            UnTargetting.Target?.SelectedBy.Remove(UnTargetting);
            UnTargetting.Target = null;

            UnTargetting.ToSelectedBy(Object => new PROTO_NC_BAT_TARGETINFO_CMD(1, null).Send((Character)Object));
        }

        internal static void StartAutoAttack(Character character)
        {
            // Returns silently if the character can't attack, has no target, or targets a mob that
            // a character is not allowed to kill.
            if (!character.CanAttack || character.Target == null || character.Target is MobInstance target && !target.Killable(MobKillerIdentity.Character))
                return;

            // && binds tighter than ||, so this is true when the attacker has CantCast, or when a
            // non-mob target has CantCast; either case stops attacking instead of entering battle.
            if (character.IsAbStateSet(REDLib.GameObjects.Effects.ABSTATEINDEX.CantCast) || character.Target.Type != REDLib.GameObjects.GameObjectType.Mob && character.Target.IsAbStateSet(REDLib.GameObjects.Effects.ABSTATEINDEX.CantCast))
            {
                new PROTO_NC_BAT_CEASE_FIRE_CMD(character).Broadcast(character);

                CeaseFire(character);
            }
            else
            {
                character.State = REDLib.GameObjects.GameObjectState.Battle;
                character.AI.SetIsAutoAttacking(true);
            }
        }

        /// <summary>
        /// Accepts any game object; the AI may be null, and only characters get the cease-fire
        /// broadcast.
        /// </summary>
        internal static void CeaseFire(GameObject obj)
        {
            obj.AI?.SetIsAutoAttacking(false);

            if (obj.Type == REDLib.GameObjects.GameObjectType.Character)
                new PROTO_NC_BAT_CEASE_FIRE_CMD(obj).Broadcast(obj);
        }

        /// <summary>
        /// The emoticon is reset before any check, so it is cleared even when the cast is refused.
        /// </summary>
        internal static void CastSkill(Character character, ushort skillID, ushort targetHandle)
        {
            character.ResetEmoticon();

            if (!character.CanAttack)
                return;

            var target = MapService.FindObject(character.Position.Map, targetHandle);

            var field = character.Position.Map.Map.Field;

            // The skill slot must hold an ActiveSkillInstance whose ActiveSkill is set; otherwise
            // the request is dropped with no reply.
            if (!(character.ActiveSkills[skillID] is REDLib.Skills.ActiveSkillInstance activeSkillInst) || !(activeSkillInst.ActiveSkill is REDLib.Skills.ActiveSkill activeSkill))
                return;

            // A map with no field, a field that forbids skills, or a missing target also drops the
            // request silently.
            if (field == null || !field.CanUseSkill || target == null)
                return;

            // Only a caster under CantCast gets an explicit refusal, code 4033.
            if (character.IsAbStateSet(REDLib.GameObjects.Effects.ABSTATEINDEX.CantCast))
            {
                new PROTO_NC_BAT_SKILLBASH_CAST_FAIL_ACK(4033).Send(character);

                return;
            }

            // A non-mob target under CantCast refuses the cast with code 4034.
            if (target.Type != REDLib.GameObjects.GameObjectType.Mob && target.IsAbStateSet(REDLib.GameObjects.Effects.ABSTATEINDEX.CantCast, out long duration))
            {
                if (target.Type != REDLib.GameObjects.GameObjectType.Mob || duration > 3600)
                {
                    new PROTO_NC_BAT_SKILLBASH_CAST_FAIL_ACK(4034).Send(character);

                    return;
                }

                AbStateService.Reset(target, REDLib.GameObjects.Effects.ABSTATEINDEX.CantCast);
            }

            // The AI receives the caster's current position as the cast origin.
            character.AI.Cast(activeSkillInst, target, (Vector2)character.Position);
        }

        /// <summary>
        /// Same checks as CastSkill minus the target lookup; the AI casts at the given location
        /// with a null target.
        /// </summary>
        internal static void CastFieldSkill(Character character, ushort skillID, Vector2 location)
        {
            character.ResetEmoticon();

            if (!character.CanAttack)
                return;

            var field = character.Position.Map.Map.Field;

            if (!(character.ActiveSkills[skillID] is REDLib.Skills.ActiveSkillInstance activeSkillInst) || !(activeSkillInst.ActiveSkill is REDLib.Skills.ActiveSkill activeSkill))
                return;

            if (field == null || !field.CanUseSkill)
                return;

            if (character.IsAbStateSet(REDLib.GameObjects.Effects.ABSTATEINDEX.CantCast))
            {
                new PROTO_NC_BAT_SKILLBASH_CAST_FAIL_ACK(4033).Send(character);

                return;
            }

            character.AI.Cast(activeSkillInst, null, location);
        }

        internal static void Gather(Character character, ushort objHandle)
        {
            // While a gather is active, a second request is refused at once with max time and code
            // 0xb05, without looking up the object.
            if (character.Gathering != null)
            {
                new PROTO_NC_ACT_GATHERSTART_ACK(ushort.MaxValue, objHandle, (ushort)0xb05).Send(character);

                return;
            }
            else
            {
                GameObject obj = MapService.FindObject(character.Position.Map, objHandle);

                if (obj != null)
                {
                    ushort newGatherTime;
                    // Non-mob objects reach CanGather as null through the as cast.
                    var canGather = GatherService.CanGather(obj as MobInstance, character, out newGatherTime);

                    switch (canGather)
                    {
                        // Only Gatherable starts gathering; any other result is reported as
                        // NoGatherable, whatever code CanGather returned.
                        case (ushort)REDLib.GameObjects.GatherType.Gatherable:
                            character.Gathering = obj as MobInstance;
                            // Clears a cancel flag left by an earlier cancel, so this gather's
                            // completion is not swallowed.
                            character.CancelledGather = false;
                            new PROTO_NC_ACT_GATHERSTART_ACK(newGatherTime, objHandle, canGather).Send(character);
                            new PROTO_NC_ACT_SOMEONEGATHERSTART_CMD(character.Handle, objHandle, newGatherTime).Broadcast(character, character.Client);
                            // Example: counter 4 becomes 5 and the callback keeps 5; if the player
                            // cancels and gathers again, the counter is 6 and the old callback
                            // does nothing. The delay is 3500 with IsLightningPick, otherwise
                            // 7000.
                            int gatherNo = ++character.GatherNo;
                            REDLib.DelayedAction.Add(() => { if (character.GatherNo == gatherNo) CompleteGather(character); }, character.IsLightningPick ? 3500 : 7000);
                            break;
                        default:
                            new PROTO_NC_ACT_GATHERSTART_ACK(ushort.MaxValue, objHandle, (ushort)REDLib.GameObjects.GatherType.NoGatherable).Send(character);
                            break;
                    }
                }
                else
                    new PROTO_NC_ACT_GATHERSTART_ACK(ushort.MaxValue, objHandle, (ushort)REDLib.GameObjects.GatherType.NoGatherable).Send(character);
            }
        }

        /// <summary>
        /// Runs from the delayed callback; a pending cancel is consumed here once and nothing is
        /// sent.
        /// </summary>
        internal static void CompleteGather(Character character)
        {
            if (character.CancelledGather)
            {
                character.CancelledGather = false;

                return;
            }

            if (character.Gathering != null)
            {
                new PROTO_NC_ACT_GATHERCOMPLETE_ACK((ushort)REDLib.GameObjects.GatherType.Gatherable, character.Gathering.Handle).Send(character);
                new PROTO_NC_ACT_SOMEONEGATHERCOMPLETE_CMD(character.Handle, character.Gathering.Handle).Broadcast(character, character.Client);

                // The gatherer is passed as killer; Gathering is cleared only afterwards because
                // the messages above read its handle.
                BattleService.Die(character.Gathering, character);
                character.Gathering = null;
            }
            else
                new PROTO_NC_ACT_GATHERCOMPLETE_ACK((ushort)REDLib.GameObjects.GatherType.NoGatherable, ushort.MaxValue).Send(character);
        }

        /// <summary>
        /// A no-op when not gathering, so the cancel flag is set only for an active gather.
        /// </summary>
        internal static void CancelGather(Character character)
        {
            if (character.Gathering == null)
                return;

            new PROTO_NC_ACT_SOMEONEGATHERCANCEL_CMD(character.Handle, character.Gathering.Handle).Broadcast(character, character.Client);

            character.Gathering = null;

            character.CancelledGather = true;
        }
    }
}
