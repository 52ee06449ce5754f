/*
 * Runs item actions, the conditional effects carried by worn items and weapon socket items.
 * TryExecuteAll gathers those items for a character and hands each action to Check. Check fills an
 * ItemActionArgs with subject and object from the action's condition and rejects it when target,
 * attack type or skill group fail to match. It then rolls the activity rate and checks range.
 * ApplyEffect picks the effect's target from those args and changes HP, SP or an abnormal state on
 * it.
 */
using System;
using REDLib.Battle;
using REDLib.Debugging;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Effects;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Mobs;
using REDLib.Mathematics;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Battle;
using REDLib.Skills;


namespace ZoneServer.Services
{
    internal static class ItemActionService
    {
        /// <summary>
        /// Dispatches on the effect target: Me gets args.Me, Target and OtherPlayer get
        /// args.Object, and other values apply nothing.
        /// </summary>
        internal static void ApplyEffect(ItemActionArgs args)
        {
            if (args.Effect.EffectTarget != ActionTargetType.TargetType)
            {
                Log.Error("EffectTargetType should always be TargetType");
                return;
            }

            switch ((TargetType) args.Effect.EffectTargetValue)
            {
                case TargetType.Me:
                    ApplyEffect(args, args.Me);
                    break;
                case TargetType.Target:
                case TargetType.OtherPlayer:
                    ApplyEffect(args, args.Object);
                    break;
            }
        }

        /// <summary>
        /// HP and SP changes are skipped when the new value equals the current one, so a full or
        /// unchanged pool sends no packet.
        /// </summary>
        internal static void ApplyEffect(ItemActionArgs args, GameObject target)
        {
            switch (args.Effect.EffectActivity)
            {
                case ActionActivityType.HpChange:
                {
                    var character = target as Character;
                    switch ((RecoverType) args.Effect.EffectActivityValue)// hp up
                    {
                        case RecoverType.PercentMaxHpUp:
                        case RecoverType.HpUp:
                            {
                                // Percent variants are in tenths of a percent: Value 150 on a max
                                // HP of 2000 gives 0.15 * 2000 = 300, and the result is capped at
                                // max HP.
                                var val = args.Effect.Value;
                                if (args.Effect.EffectActivityValue == (int) RecoverType.PercentMaxHpUp)
                                    val = (int) ((args.Effect.Value / 1000.0) * target.Stats.CurrentMaxHP);

                                var newHP = Math.Min(target.Stats.CurrentHP + val, target.Stats.CurrentMaxHP);
                                if (Math.Abs(target.Stats.CurrentHP - newHP) != 0)
                                {
                                    // The broadcast carries the amount actually restored: 1900 of
                                    // 2000 HP healed by 300 reports 100.
                                    new PROTO_NC_BAT_SKILLBASH_HIT_DAMAGE_CMD(args.Subject, target, SkillFlag.DamageRecovery, Math.Abs(target.Stats.CurrentHP - newHP), newHP)
                                    .Broadcast(target);
                                    BattleService.ChangeHP(target, newHP);
                                }
                                break;
                            }
                        case RecoverType.PercentMaxHpDown:// hp down
                        case RecoverType.HpDown:
                            {
                                var val = args.Effect.Value;
                                if (args.Effect.EffectActivityValue == (int) RecoverType.PercentMaxHpDown)
                                    val = (int) ((args.Effect.Value / 1000.0) * target.Stats.CurrentMaxHP);

                                // HP loss stops at 1, so this effect cannot kill: 100 HP hit for
                                // 300 becomes 1 and reports 99.
                                var newHP = Math.Max(target.Stats.CurrentHP - val, 1);
                                if (Math.Abs(target.Stats.CurrentHP - newHP) != 0)
                                {
                                    new PROTO_NC_BAT_SKILLBASH_HIT_DAMAGE_CMD(args.Subject, target, SkillFlag.ClientDeath, Math.Abs(target.Stats.CurrentHP - newHP), newHP)
                                    .Broadcast(target);
                                    BattleService.ChangeHP(target, newHP);
                                }
                                break;
                            }
                        case RecoverType.PercentMaxSpUp:// sp up
                        case RecoverType.SpUp:
                            {
                                var val = args.Effect.Value;
                                // SP changes apply only to characters whose base class is not
                                // Crusader; other targets are ignored.
                                if (character != null && character.BaseClass != CharacterClass.Crusader)
                                {
                                    if (args.Effect.EffectActivityValue == (int) RecoverType.PercentMaxSpUp)
                                        val = (int) ((args.Effect.Value / 1000.0) * target.Stats.CurrentMaxSP);

                                    var newSp = Math.Min(target.Stats.CurrentSP + val, target.Stats.CurrentMaxSP);
                                    if (Math.Abs(target.Stats.CurrentSP - newSp) != 0)
                                        CharacterService.ChangeSP(character, newSp);
                                }
                                break;
                            }
                        case RecoverType.PercentMaxSpDown:// sp down
                        case RecoverType.SpDown:
                            {
                                var val = args.Effect.Value;
                                if (character != null && character.BaseClass != CharacterClass.Crusader)
                                {
                                    if (args.Effect.EffectActivityValue == (int) RecoverType.PercentMaxSpDown)
                                        val = (int) ((args.Effect.Value / 1000.0) * target.Stats.CurrentMaxSP);

                                    // SP loss stops at 0.
                                    var newSp = Math.Max(target.Stats.CurrentSP - val, 0);
                                    if (Math.Abs(target.Stats.CurrentSP - newSp) != 0)
                                        CharacterService.ChangeSP(character, newSp);
                                }
                                break;
                            }
                    }

                    break;
                }

                case ActionActivityType.StateChange:
                 // The abnormal state is looked up by the activity value and applied with args.Me
                 // as its source and Value passed along.
                 AbStateService.Set(args.Me, target, Program.AbStateByIndx[args.Effect.EffectActivityValue]?.IndxName, args.Effect.Value);
                 break;
            }
        }

        /// <summary>
        /// Evaluates one action for a character, optionally after a hit; each failed condition
        /// returns with no effect.
        /// </summary>
        internal static void Check(ItemAction action, Character character, HitResult hit = null)
        {
            if (action.Condition.SubjectTarget != ActionTargetType.TargetType)
            {
                Log.Error("SubjectTargetType should always be TargetType");
                return;
            }

            var args = new ItemActionArgs
            {
                Me = character,
                Condition = action.Condition,
                Effect = action.Effect,
                Hit = hit
            };


            // SUBJECT
            switch ((TargetType)action.Condition.SubjectTargetValue)
            {
                // The subject is set only when the condition names Me.
                case TargetType.Me:
                    args.Subject = character;
                    break;
            }

            // OBJECT
            switch (action.Condition.ObjectTarget)
            {
                case ActionTargetType.TargetType:
                    // A TargetType object needs the subject to have a current target, even when
                    // the object is Me.
                    if (args.Subject.Target == null)
                        return;
                    switch ((TargetType)action.Condition.ObjectTargetValue)
                    {
                        case TargetType.Me:
                            args.Object = args.Me;
                            break;
                        case TargetType.Enemy:
                            // The hit's defender is preferred; without a hit the subject's current
                            // target is used.
                            args.Object = hit?.Defender ?? args.Subject.Target;
                            break;
                    }

                    break;
                case ActionTargetType.PlayerType:
                    // Matches a player object by class type, with Any accepting each character; a
                    // non-character ends the check.
                    if ((hit?.Defender ?? args.Subject.Target) is Character chr)
                    {
                        if ((ChrClassType)action.Condition.ObjectTargetValue == ChrClassType.Any)
                            args.Object = chr;
                        else if ((uint)chr.ClassType == action.Condition.ObjectTargetValue)
                            args.Object = chr;
                        else
                            return;
                    }
                    else
                        return;

                    break;
                case ActionTargetType.MonsterType:
                    if (args.Subject.Target != null && args.Subject?.Target is MobInstance mi)
                    {
                        // The mob's type is compared with the low byte of the condition value.
                        if ((int)mi.Mob.Type == (byte)action.Condition.ObjectTargetValue)
                            args.Object = args.Subject.Target;
                        else
                            return;
                    }
                    else
                        return;

                    break;
            }

            switch (action.Condition.ConditionActivity)
            {
                case ActionActivityType.AttackType:
                    // Attack types are flags: the hit's type must share at least one bit with the
                    // condition value, so with no hit this check always fails.
                    if (((hit?.AttackType ?? 0) & (AttackType)action.Condition.ConditionActivityValue) == 0)
                        return;
                    break;
                case ActionActivityType.SkillGroupType:
                    // With no hit the left side is null, which never equals the group value, so
                    // the action is rejected.
                    if (hit?.Skill.ActiveSkill.Group != action.Condition.ConditionActivityValue)
                        return;
                    break;
            }

            // ActivityRate is divided by 10 before the roll, so 250 is passed to Mathd.Odds as
            // 25.0; the object must also lie within Range of the subject. An object left null
            // applies nothing.
            if (args.Object != null && Mathd.Odds(action.Condition.ActivityRate / 10.0) && args.Subject.Position.DistanceTo(args.Object.Position) <=  action.Condition.Range)
                ApplyEffect(args);
        }

        /// <summary>
        /// Runs the actions of a character's worn items, then those of its weapon's socket items;
        /// non-characters do nothing and a character without a weapon skips the sockets.
        /// </summary>
        internal static void TryExecuteAll(GameObject obj, HitResult hit = null)
        {
            if (!(obj is Character character))
                return;

            var items = character.GetInventory(InventoryType.Wear).Items.Filter(i => i.Item.Actions.Count > 0);
            // Items are walked from UpperBound down to 0, and each item's actions in list order.
            for (var k = items.UpperBound; k >= 0; k--)
            {
                var i = items[k];
                for (var j = 0; j < i.Item.Actions.Count; j++)
                    Check(i.Item.Actions[j], character, hit);
            }

            if (character.Weapon == null)
                return;
            var sockets = character.Weapon.Sockets.Filter(i => i.Item.Actions.Count > 0);
            for (var k = sockets.UpperBound; k >= 0; k--)
            {
                var i = sockets[k];
                for (var j = 0; j < i.Item.Actions.Count; j++)
                    Check(i.Item.Actions[j], character, hit);
            }
        }
    }
}
