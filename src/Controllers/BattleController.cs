/*
 * Runs one game object's combat over time: auto-attack swings, skill casts, item uses, delayed
 * blasts and their hit effects. A cast queues a SkillBlast with a due time. Each Main tick fires
 * the due blasts, which StoreEffect turns into one SkillEffect per hit, and then applies the due
 * effects. Applying an effect gathers targets, builds a SkillResult per target in Engage, and
 * settles HP, deaths and ability states in PostEffect. Weapon swings take a separate path: Swing
 * rolls flags and damage at once and schedules PostSwing through DelayedAction, which re-checks
 * the fight before applying anything. Cast saves the auto-attack flag in WasBashing and PostEffect
 * restores it, so a skill pauses auto-attack until its results land.
 */
using System;
using REDLib;
using REDLib.Collections;
using REDLib.Networking;
using REDLib.Skills;
using REDLib.Battle;
using REDLib.GameObjects;
using System.Collections.Generic;
using ZoneServer.Engines;
using ZoneServer.Logic;
using ZoneServer.Services;
using REDLib.Mathematics;
using REDLib.Platform;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Effects;
using REDLib.Extensions;
using REDLib.World;
using REDLib.Networking.Messages.Structures.BriefInfo;
using REDLib.Networking.Messages.Structures.Battle;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.GameObjects.Mobs;
using REDLib.Networking.Messages.Structures.Log;
using REDLib.Networking.Messages.Structures.Action;
using REDLib.Networking.Messages.Structures.Skill;
using REDLib.Debugging;

namespace ZoneServer.Controllers
{
    /// <summary>
    /// One instance serves the single game object given at construction, and every method acts for
    /// that object as attacker or caster.
    /// </summary>
    public class BattleController : IDisposable
    {
        /// <summary>
        /// The object this controller acts for; Dispose sets it back to null.
        /// </summary>
        protected volatile GameObject Object;
        /// <summary>
        /// The earliest time the next auto-attack swing may start. Main advances it by the attack
        /// speed, and PostEffect pushes it out after a skill lands.
        /// </summary>
        protected long NextSwingTime;

        /// <summary>
        /// Tells Main whether to keep swinging. Cast clears it and PostEffect restores it from
        /// WasBashing. PostSwing drops a character's swing if this was turned off while the hit was
        /// still waiting.
        /// </summary>
        protected volatile bool IsAutoAttacking;

        /// <summary>
        /// Casts waiting for their BlastTime; Main fires each one and removes it.
        /// </summary>
        protected volatile FastList<SkillBlast> PendingBlasts = new FastList<SkillBlast>();
        /// <summary>
        /// Per-hit effects waiting for their EffectTime, queued by StoreEffect.
        /// </summary>
        protected volatile FastList<SkillEffect> PendingEffects = new FastList<SkillEffect>();
        /// <summary>
        /// Scratch lists of entries fired this tick. They are removed from the pending lists only
        /// after both scans, so the index loops never remove an element from under themselves and
        /// skip the next one.
        /// </summary>
        protected volatile FastList<SkillBlast> RemovedBlasts = new FastList<SkillBlast>();
        protected volatile FastList<SkillEffect> RemovedEffects = new FastList<SkillEffect>();

        public BattleController(GameObject @object)
        {
            Object = @object;
            // Registers with the engine's controller list; Dispose removes it again.
            BattleEngine.BattleControllers.Add(this);
        }

        /// <summary>
        /// Runs one tick at time now. PostEffect stores NextSwingTime from Time.Milliseconds() and
        /// this method compares it with now, so now is read on that same millisecond clock. Only
        /// characters auto-swing here; mobs attack through Cast with an auto-attack MobSkill.
        /// </summary>
        public void Main(long now)
        {
            if (Object.Type == GameObjectType.Character && IsAutoAttacking && NextSwingTime <= now)
            {
                // The next swing is scheduled before this one runs; e.g. now 10000 and
                // CurrentAttackSpeed 1500 give NextSwingTime 11500.
                NextSwingTime = now + Object.Stats.CurrentAttackSpeed;
                Swing();
            }

            // A blast fired here calls StoreEffect, which appends to PendingEffects. An effect
            // already due at now is therefore applied by the next loop in this same tick.
            for (Int32 i = 0; i < PendingBlasts.Count; ++i)
            {
                var pendingBlast = PendingBlasts[i];

                if (pendingBlast.BlastTime <= now)
                {
                    Blast(pendingBlast);
                    RemovedBlasts.Add(pendingBlast);
                }
            }

            for (Int32 i = 0; i < PendingEffects.Count; ++i)
            {
                var pendingEffect = PendingEffects[i];

                if (pendingEffect.EffectTime <= now)
                {
                    ApplyEffect(pendingEffect);
                    RemovedEffects.Add(pendingEffect);
                }
            }

            // Walks the scratch lists from the upper bound down, removing each fired entry from
            // its pending list by value.
            for (Int32 i = RemovedBlasts.UpperBound; i >= 0; --i)
                PendingBlasts.Remove(RemovedBlasts[i]);

            for (Int32 i = RemovedEffects.UpperBound; i >= 0; --i)
                PendingEffects.Remove(RemovedEffects[i]);

            // Clearing the scratch lists stops the next tick from removing stale entries.
            RemovedBlasts.Clear();
            RemovedEffects.Clear();
        }

        public void SetSwingTime(long time)
            => NextSwingTime = time;

        /// <summary>
        /// Starts a skill cast. It computes the skill's stats, announces the start to the caster
        /// and to observers, and queues a blast due after the cast time. An auto-attack MobSkill
        /// skips the announcements and the queue and swings at once instead.
        /// </summary>
        public void Cast(ActiveSkillInstance skill, GameObject targetObject, Vector2 targetLocation, long timeCasted)
        {
            // StatService.Calculate runs on every cast, before the auto-attack check, so
            // auto-attack MobSkills go through it too.
            StatService.Calculate(skill);

            if (skill is MobSkill mobSkill && mobSkill.IsAutoAttack)
            {
                Swing(mobSkill);
                return;
            }

            // One index ties together this cast's start, blast and damage messages; it is also
            // kept on the object as LastCastedSkillIndex.
            ushort skillIndex = SkillEffectApplier.GetIndex();
            Object.LastCastedSkillIndex = skillIndex;
            // Remembers whether auto-attack was on so PostEffect can resume it, then switches
            // auto-attack off for the length of the cast.
            Object.WasBashing = IsAutoAttacking;

            SetAutoAttacking(false);

            // start message
            if (targetObject != null)
            {
                // A target object selects the object-targeted messages; without one, the field
                // variants carry the ground location instead. The caster gets its own message
                // through Send, and observers get theirs through Broadcast.
                new PROTO_NC_BAT_SKILLBASH_HIT_OBJ_START_CMD(skill, targetObject, skillIndex)
                    .Send(Object as Character);
                new PROTO_NC_BAT_SOMEONESKILLBASH_HIT_OBJ_START_CMD(Object, skill, targetObject, skillIndex)
                    .Broadcast(Object);
            }
            else
            {
                new PROTO_NC_BAT_SKILLBASH_HIT_FLD_START_CMD(skill, targetLocation, skillIndex)
                    .Send(Object as Character);
                new PROTO_NC_BAT_SOMEONESKILLBASH_HIT_FLD_START_CMD(Object, skill, targetLocation, skillIndex)
                    .Broadcast(Object);
            }

            new PROTO_NC_BAT_SKILLBASH_CAST_SUC_ACK().Send(Object as Character);

            // BlastTime adds the skill's cast time and the caster's BonusCastingTime; e.g. a cast
            // at 5000 with CastTime 1200 and bonus -200 blasts at 6000.
            SkillBlast skillBlast = new SkillBlast
            {
                Skill = skill,
                TimeCasted = timeCasted,
                BlastTime = timeCasted + skill.ActiveSkill.CastTime + Object.Stats.BonusCastingTime,
                SkillIndex = skillIndex,
                Caster = Object,
                Target = targetObject,
                TargetLocation = targetLocation
            };

            PendingBlasts.Add(skillBlast);
        }

        /// <summary>
        /// Starts an item use. A mover item used while unmounted gets a cast time reduced by the
        /// mount's upgrade grade; any other item uses its UseSkill's cast time. The queued blast
        /// carries UseItem, so Blast runs the item's function when it falls due.
        /// </summary>
        public void Cast(ItemInstance item, long timeCasted)
        {
            new PROTO_NC_ITEM_USE_ACK(0x700, item, (byte)item.Inventory.Type).Send(Object as Character);

            long castTime;

            if (item.Item.Mover != null && (Object as Character)?.Mount == null)
            {
                // Stops the character's movement at its current position before the mover cast
                // begins.
                new PROTO_NC_ACT_MOVEFAIL_CMD(Object.Position).Send(Object as Character);

                // CastingTimeMin is read as thousandths of the cast time to remove; e.g. CastTime
                // 3000 and CastingTimeMin 250 give 3000 - round(750) = 2250.
                castTime = item.Item.Mover.CastTime -
                           (long)Math.Round(
                               item.Item.Mover.CastTime *
                               Program.MoverUpgradeEffect[item.Mount.Grade]
                                   .CastingTimeMin / 1000d);
            }
            else
            {
                castTime = item.Item.UseSkill.ActiveSkill.CastTime;
            }

            // A zero cast time shows no cast bar and leaves any fight running. Otherwise the bar
            // is shown, with its length cast to ushort, and the object's fighting stops.
            if (castTime > 0)
            {
                new PROTO_NC_ACT_CREATECASTBAR((ushort)castTime).Send(Object as Character);
                BattleLogic.CeaseFire(Object);
            }

            // An item blast sets no SkillIndex, caster, target or location, and unlike a skill
            // cast it adds no BonusCastingTime. Blast returns through its UseItem branch before
            // reading any of those fields.
            SkillBlast skillBlast = new SkillBlast
            {
                Skill = item.Item.UseSkill,
                TimeCasted = timeCasted,
                BlastTime = timeCasted + castTime,
                UseItem = item
            };

            PendingBlasts.Add(skillBlast);
        }
        
        public void SetAutoAttacking(bool value)
        {
            IsAutoAttacking = value;
        }

        /// <summary>
        /// Starts one auto-attack from a character against its current target. It moves the action
        /// code on, faces the target, broadcasts the swing start, and schedules PostSwing to apply
        /// the rolled result after a delay. With no target the fight stops; a non-character returns
        /// at once.
        /// </summary>
        private void Swing()
        {
            var me = Object as Character;
            if (me == null) return;
            var target = Object.Target;
            if (target == null)
            {
                BattleLogic.CeaseFire(Object);
                return;
            }

            // The current action code moves to LastActionCode, and BattleService draws a new one
            // for this swing, which the start message carries.
            Object.LastActionCode = Object.NextActionCode;
            Object.NextActionCode = BattleService.GetActionCode(me);
            Object.Position.D = Vector2.Fangle(Object.Position, Object.Target.Position);

            new PROTO_NC_BAT_SWING_START_CMD(
                Object,
                Object.Target,
                Object.NextActionCode,
                (ushort)Object.Stats.CurrentAttackSpeed,
                0,
                0)
            .Broadcast(Object);

            // An unarmed swing lands once, after a delay of 500 in the same units DelayedAction
            // takes for skill hit times.
            if (me.Weapon == null)
            {
                BashDamageFlags flags;
                int damage;
                GetSwingInfo(target, out flags, out damage);

                DelayedAction.Add(() => PostSwing(target, (ushort)flags, (ushort)damage), 500);
                return;
            }

            // A weapon lands once per HitRate entry, each at that entry's delay, with the rolled
            // damage split evenly; e.g. two entries and a rolled 101 give (int)(101 * 0.5) = 50
            // per hit. Each hit rolls its own flags and damage. A dead target ends the loop and
            // the fight.
            for (int j = 0; j < me.Weapon.Item.WeaponAttribute.HitRate.Count; ++j)
            {
                BashDamageFlags flags;
                int damage;


                if (Object.Target.IsDead || Object.Target.Stats.CurrentHP <= 0)
                {
                    BattleLogic.CeaseFire(Object);
                    return;
                }

                GetSwingInfo(target, out flags, out damage);
                damage = (int)(damage * (1d / me.Weapon.Item.WeaponAttribute.HitRate.Count));

                // The lambda captures this iteration's flags and damage. They are declared inside
                // the loop, so each scheduled hit keeps its own values.
                DelayedAction.Add(() => PostSwing(target, (ushort)flags, (ushort)damage), (int)me.Weapon.Item.WeaponAttribute.HitRate[j]);
            }
        }

        /// <summary>
        /// Performs a mob's auto-attack skill as a swing. It uses action code 0, faces the target
        /// and puts the skill's AttackSpeed in the start message. PostSwing runs after the skill's
        /// HitTime and receives the skill, so the range and ability-state rules there apply.
        /// </summary>
        private void Swing(MobSkill skill)
        {
            BashDamageFlags flags;
            int damage;

            Object.NextActionCode = 0;
            Object.Position.D = Vector2.Fangle(Object.Position, Object.Target.Position);

            new PROTO_NC_BAT_SWING_START_CMD(
                Object,
                Object.Target,
                Object.NextActionCode,
                skill.AttackSpeed,
                0,
                0)
            .Broadcast(Object);

            var target = Object.Target;
            GetSwingInfo(target, out flags, out damage, skill);
            DelayedAction.Add(() => PostSwing(target, (ushort)flags, (ushort)damage, skill), skill.HitTime);
        }

        /// <summary>
        /// Rolls one physical hit: critical, block and miss are drawn independently, then turned
        /// into flags and a damage value. A StaticDamage above zero cancels the miss and block and
        /// replaces the damage. Otherwise a miss, a block or an admin-immortal target deals 0. A
        /// MobSkill uses the skill damage formula with its own hit type; a plain swing uses the
        /// bash formula.
        /// </summary>
        private void GetSwingInfo(GameObject target, out BashDamageFlags flags, out int damage, MobSkill mobSkill = null)
        {
            flags = BashDamageFlags.None;

            bool critical = Mathd.Odds(Object.Stats.CriticalRate);
            bool blocked = Mathd.Odds(target.Stats.BlockRate);
            bool missed = !BattleService.HitRate(Object, target, HitType.Physical, null);

            if (Object.StaticDamage > 0)
            {
                missed = false;
                blocked = false;
            }

            // Only a critical that was neither blocked nor missed sets the Critical flag. That is
            // also the only case where a true critical reaches the damage formula.
            if (critical && !blocked && !missed)
                flags |= BashDamageFlags.Critical;

            if (blocked)
                flags |= BashDamageFlags.ShieldBlock;

            if (missed)
                flags |= BashDamageFlags.Miss;

            if (Object.StaticDamage > 0)
            {
                damage = Object.StaticDamage;
                return;
            }

            if (missed | blocked || target.IsAdminImmortal)
            {
                damage = 0;
                return;
            }

            damage = mobSkill != null ?
                       BattleService.CalculateSkillDamage(Object, target, mobSkill, mobSkill.HitType, critical) :
                       BattleService.CalculateBashDamage(Object, target, critical);
        }

        /// <summary>
        /// Applies a swing scheduled earlier, after re-checking the fight. If either side is dead,
        /// the fight stops. A changed target drops the hit silently, and so does auto-attack turned
        /// off during a character's swing. A mob also drops the hit when the target has moved out
        /// of range.
        /// </summary>
        private void PostSwing(GameObject target, ushort flags, ushort damage, MobSkill mobSkill = null)
        {
            if (Object.IsDead || target.IsDead)
            {
                BattleLogic.CeaseFire(Object);
                return;
            }

            // && binds tighter than ||. A character swing (no mobSkill) returns when auto-attack
            // is off, and any swing returns when the object has switched targets.
            if (mobSkill == null && !IsAutoAttacking || Object.Target != target || target.IsDead)
                return;

            if (Object is MobInstance mob)
            {
                var dist = Vector2.Distance(mob.Position, target.Position);
                var range = mob.AttackRange(mobSkill);

                // Allows 30 units of slack past the attack range; e.g. with range 100, hits land
                // only while the distance is under 130.
                if (dist >= range + 30)
                    return;
            }

            // The attacker and target characters both get the damage message, misses and blocks
            // included. Observers around the target get it only when the hit neither missed nor
            // was blocked.
            new PROTO_NC_BAT_SWING_DAMAGE_CMD(
                Object,
                target,
                damage,
                0,
                0,
                flags
            )
            .Send(Object as Character, target as Character);

            if ((flags & (ushort)BashDamageFlags.ShieldBlock) == 0 && (flags & (ushort)BashDamageFlags.Miss) == 0)
            {
                new PROTO_NC_BAT_SOMEONESWING_DAMAGE_CMD(
                    Object,
                    target,
                    damage,
                    0,
                    0,
                    flags
                )
                .Broadcast(target, (target as Character)?.Client, (Object as Character)?.Client);
            }

            // Passes CurrentHP minus the damage to ChangeHP with no floor applied here; a result
            // at or below zero leads to Die at the end of this method.
            BattleService.ChangeHP(target, target.Stats.CurrentHP - damage);

            // SuccessRate is divided by ten before the roll; e.g. a stored 250 is passed to
            // Mathd.Odds as 25.0.
            if (mobSkill?.AbState != null && Mathd.Odds(mobSkill.AbState.SuccessRate / 10.0))
                AbStateService.Set(Object, target, mobSkill.AbState.IndxName, mobSkill.AbState.Strength);

            // Only a mob target that survived is told about the attack, with aggro 100 and the
            // damage dealt.
            if (target.Stats.CurrentHP > 0 && target.Type == GameObjectType.Mob)
                target.AI?.OnAttacked(Object, 100, damage);

            // A character's swing is reported to ItemActionService as Physical and Normal, plus
            // Miss, Critical or Block for each flag that is set.
            var hitResult = new HitResult
            {
                Attacker = Object,
                Defender = target,
                AttackType = AttackType.Physical
            };

            if (Object.Type == GameObjectType.Character)
            {
                hitResult.AttackType |= AttackType.Normal;

                if ((flags & (ushort)BashDamageFlags.Miss) != 0)
                    hitResult.AttackType |= AttackType.Miss;

                if ((flags & (ushort)BashDamageFlags.Critical) != 0)
                    hitResult.AttackType |= AttackType.Critical;

                if ((flags & (ushort)BashDamageFlags.ShieldBlock) != 0)
                    hitResult.AttackType |= AttackType.Block;

                ItemActionService.TryExecuteAll(Object, hitResult);
            }

            // A target at zero HP or below dies with this object as killer, and the fight stops.
            if (target.Stats.CurrentHP <= 0)
            {
                BattleService.Die(target, Object);
                BattleLogic.CeaseFire(Object);
            }
        }

        /// <summary>
        /// Fires a cast once its blast time arrives. It pays the skill's HP, SP and LP costs, then
        /// runs the item's function, spreads a magic field, or passes the skill to the object or
        /// location overload. An aborted cast is consumed here: the flag is reset and nothing else
        /// happens, costs included.
        /// </summary>
        private void Blast(SkillBlast skillBlast)
        {
            if (Object.IsCastAborted)
            {
                Object.IsCastAborted = false;
                return;
            }

            if (Object == null ||
                skillBlast.Skill.ActiveSkill == null)
            {
                return;
            }

            var skill = skillBlast.Skill.ActiveSkill;

            // The HP cost cannot take HP below CurrentMinHP. SP and LP costs stop at zero and
            // apply only to characters.
            BattleService.ChangeHP(Object, Math.Max(Object.Stats.CurrentHP - skill.UseHP, Object.Stats.CurrentMinHP));

            if (Object.Type == GameObjectType.Character)
            {
                CharacterService.ChangeSP((Character)Object, Math.Max(Object.Stats.CurrentSP - skill.UseSP, 0));
                CharacterService.ChangeLP((Character)Object, Math.Max(Object.Stats.CurrentLP - skill.UseLP, 0));
            }

            // An item use ends here. Its function runs, the use is acknowledged again and a log
            // record goes to the game log server; item blasts never reach targeting or effects.
            if (skillBlast.UseItem != null)
            {
                var me = (Character)Object;

                // The handler is looked up by the item's SkillIndx and invoked with no instance,
                // passing the character and the item as arguments.
                Program
                    .ItemFunction[skillBlast.UseItem.Item.SkillIndx]
                    .Invoke(null, new object[] { me, skillBlast.UseItem });

                new PROTO_NC_ITEM_USE_ACK(0x0700, skillBlast.UseItem, (byte)skillBlast.UseItem.Inventory.Type).Send(me);

                new PROTO_NC_LOG_GAME_DATA_TYPE_9(GameLogType.ItemUse, me.CharNo, me.MapIndx, me.Position.X, me.Position.Y,
                    me.Position.D.ToDirectionByte(),
                    skillBlast.UseItem.Key, (int)skillBlast.UseItem.Item.ID, (int)skillBlast.UseItem.Lot)
                    .SendLocal(Program.ServerInstance.GameLogServer);

                return;
            }

            // Throw and pull skills stop once their costs are paid; this method produces no blast
            // message or effects for them.
            if (skill.EffectType == SkillEffectType.ThrowPc ||
                skill.EffectType == SkillEffectType.PullMe)
            {
                return;
            }

            // A skill with a magic-field tick becomes a lasting field, with its tick and keep
            // times taken from the skill.
            if (skill.MAGICFIELD_TICK.Exists)
            {
                SpreadMagicField(skillBlast, skill.MAGICFIELD_TICK.Value, skill.MAGICFIELD_KEEP.Value);
                return;
            }

            // SummonMate pays its costs but gets no blast message or effects from this method.
            if (skill.ID != SpecialSkills.SummonMate)
            {
                if (skillBlast.Target != null)
                {
                    Blast(skillBlast, skillBlast.Target);
                }
                else
                {
                    Blast(skillBlast, skillBlast.TargetLocation);
                }
            }
        }

        /// <summary>
        /// Announces the blast and queues its hit effects. The target object itself is read later
        /// from the SkillBlast, not from this parameter.
        /// </summary>
        private void Blast(SkillBlast skillBlast, GameObject targetObject)
        {
            var skillInstance = skillBlast.Skill;

            new PROTO_NC_BAT_SKILLBASH_HIT_BLAST_CMD(Object, skillInstance, skillBlast.SkillIndex).Broadcast(Object);

            StoreEffect(skillBlast);
        }

        /// <summary>
        /// When the skill has WARPING, the caster is warped first. Its position becomes the target
        /// location, its facing points from the old position toward it, and the warp is broadcast
        /// before the blast message.
        /// </summary>
        private void Blast(SkillBlast skillBlast, Vector2 targetLocation)
        {
            var skillInstance = skillBlast.Skill;
            var skill = skillInstance.ActiveSkill;

            if (skill.WARPING.Exists)
            {
                // The old position is copied first so the facing and the warp message still have
                // the origin after Object.Position is overwritten.
                var origin = new Vector2(Object.Position);

                Vector2.Copy(targetLocation, Object.Position);
                Object.Position.D = Vector2.Fangle(origin, targetLocation);

                new PROTO_NC_SKILL_WARP_CMD(Object, origin, targetLocation, skill.ID).Broadcast(Object);
            }

            new PROTO_NC_BAT_SKILLBASH_HIT_BLAST_CMD(Object, skillInstance, skillBlast.SkillIndex).Broadcast(Object);

            StoreEffect(skillBlast);
        }

        /// <summary>
        /// Creates a magic field at the blast's target location on the caster's map, registers it
        /// in BattleEngine.MagicFields, announces it, and still queues the blast's hit effects.
        /// Radius is half the skill area; e.g. Area 300 gives 150. LastTick and AddTime both start
        /// at the current time, and the blast keeps a link to the field.
        /// </summary>
        private void SpreadMagicField(SkillBlast skillBlast, long tick, long keepTime)
        {
            var skillInstance = skillBlast.Skill;
            var skill = skillInstance.ActiveSkill;

            MagicField magicField = new MagicField
            {
                Caster = Object,
                Skill = skillBlast.Skill,
                Index = skillBlast.SkillIndex,
                Position = new Position(Object.Position.Map, skillBlast.TargetLocation.X, skillBlast.TargetLocation.Y, 180),
                Tick = tick,
                KeepTime = keepTime,
                Handle = GameObjectAllocator.Allocate(GameObjectType.Magicfield),
                LastTick = Time.Milliseconds(),
                AddTime = Time.Milliseconds(),
                Radius = skill.Area >> 1,
                Blast = skillBlast
            };

            BattleEngine.MagicFields.Add(magicField);
            new PROTO_NC_BRIEFINFO_MAGICFIELDSPREAD_CMD(Object, magicField).Broadcast(Object);
            new PROTO_NC_BAT_SKILLBASH_HIT_BLAST_CMD(Object, skillInstance, skillBlast.SkillIndex).Broadcast(Object);

            skillBlast.MagicField = magicField;

            StoreEffect(skillBlast);
        }

        /// <summary>
        /// Turns a fired blast into SkillEffects with due times. A skill with HitID 0 or no hit
        /// entries gets a single effect with HitStep -1. Otherwise each hit entry gets its own
        /// effect, numbered from 1, with its own damage rate and hit time. Every due time counts
        /// from the cast: TimeCasted plus CastTime plus BonusCastingTime plus the hit time.
        /// </summary>
        private void StoreEffect(SkillBlast skillBlast)
        {
            var skill = skillBlast.Skill.ActiveSkill;
            var mobSkill = skillBlast.Skill as MobSkill;

            // A blast with no target location falls back to the caster's position, so later area
            // scans have a centre.
            if (skillBlast.TargetLocation == null)
                skillBlast.TargetLocation = Object.Position;

            if (skill.HitID == 0 || skill.Hits.Count == 0)
            {
                SkillEffect skillEffect = new SkillEffect
                {
                    Blast = skillBlast,
                    DamageRate = 1
                };

                skillBlast.Effect = skillEffect;

                skillEffect.HitStep = -1;

                // Skills that demand souls scale damage by the rate for the caster's soul count on
                // the target, read as thousandths; e.g. 1500 gives 1.5.
                if (skill.DemandSoul != 0)
                {
                    var soulNum = Object.Souls[skillBlast.Target];
                    var damageRate = skill.DamageRateBySoul[soulNum];
                    skillEffect.DamageRate = damageRate / 1000.0;
                }

                // A MobSkill's own HitTime takes the place of the skill's; e.g. a cast at 5000
                // with CastTime 1200, bonus 0 and HitTime 300 is due at 6500.
                skillEffect.EffectTime =
                    skillBlast.TimeCasted +
                    skillBlast.Skill.ActiveSkill.CastTime +
                    Object.Stats.BonusCastingTime +
                    (mobSkill?.HitTime ?? skill.HitTime);

                PendingEffects.Add(skillEffect);
            }
            else
            {
                for (int i = 0; i < skill.Hits.Count; ++i)
                {
                    var hit = skill.Hits[i];

                    SkillEffect skillEffect = new SkillEffect
                    {
                        Blast = skillBlast,
                        DamageRate = 1,
                        MultiHit = hit,
                        HitStep = i + 1,
                        MaxHitStep = skill.Hits.Count
                    };

                    // Blast.Effect is overwritten on each pass, so it ends up holding the last
                    // hit's effect.
                    skillBlast.Effect = skillEffect;

                    if (skill.DemandSoul != 0)
                    {
                        var soulNum = Object.Souls[skillBlast.Target];
                        var damageRate = skill.DamageRateBySoul[soulNum];
                        skillEffect.DamageRate = damageRate / 1000.0;
                    }

                    // Each hit's rate multiplies in as thousandths; e.g. a soul rate of 1.5 and a
                    // hit rate of 500 give 0.75.
                    skillEffect.DamageRate *= hit.DamageRate / 1000.0;
                    skillEffect.EffectTime = skillBlast.TimeCasted + skillBlast.Skill.ActiveSkill.CastTime + Object.Stats.BonusCastingTime + hit.HitTime;
                    PendingEffects.Add(skillEffect);
                }
            }
        }

        /// <summary>
        /// Sends a due effect to the location overload when the blast has no target object, and to
        /// the object overload otherwise.
        /// </summary>
        private void ApplyEffect(SkillEffect skillEffect)
        {
            // each hit of a skill reports and applies its own results
            skillEffect.Blast.Results.Clear();

            if (skillEffect.Blast.Target == null)
            {
                ApplyEffect(skillEffect, skillEffect.Blast.TargetLocation);
                return;
            }

            ApplyEffect(skillEffect, skillEffect.Blast.Target);
        }

        /// <summary>
        /// Applies one effect around a target object. A skill with TargetNumber 1 engages only that
        /// object. Otherwise the skill's Last target type picks a scan flag; an unknown type logs a
        /// warning and applies nothing. Every target on the blast's list is then engaged, and the
        /// results are posted once.
        /// </summary>
        private void ApplyEffect(SkillEffect skillEffect, GameObject targetObject)
        {
            var skillBlast = skillEffect.Blast;
            var skill = skillBlast.Skill.ActiveSkill;

            if (skill.TargetNumber == 1)
            {
                skillBlast.Targets.Add(targetObject);
                Engage(skillEffect, targetObject);
                PostEffect(skillEffect);

                return;
            }

            ScanFlag scanFlag;
            GameObjectType type = Object.Type;
            Character meChar = Object as Character;

            // Only the Last target type decides the scan; First appears only in the warning text.
            switch (skill.Last)
            {
                case TargetType.ME:
                    scanFlag = ScanFlag.Everyone;
                    break;

                case TargetType.ONLYONE:
                case TargetType.ALLPARTY:
                    scanFlag = ScanFlag.PartyMemberOnly;
                    break;

                case TargetType.ENEMY:
                case TargetType.OTHER:
                    scanFlag = ScanFlag.EnemyOnly;
                    break;

                default:
                    Log.Warn($"Invalid TargetType : {skill.First}, {skill.Last}");
                    return;
            }

            // Only 360-degree skills rebuild the target list, from living objects within half the
            // area around the blast's target location. For any other degree, the list already on
            // the blast is engaged as it stands.
            if (skill.SkillDegree == 360)
            {
                skillBlast.Targets = Position.AllInRange(Object.Position.Map, skillBlast.TargetLocation, skill.Area >> 1).Filter(obj => !obj.IsDead);

                // With Everyone, a mob caster keeps only characters. A character caster keeps
                // mobs, plus characters outside its party when the map field is a party battle and
                // it has a party.
                if (scanFlag == ScanFlag.Everyone)
                {
                    if (type == GameObjectType.Mob)
                    {
                        skillBlast.Targets =
                            skillBlast.Targets
                                      .Filter(obj => obj.Type == GameObjectType.Character)
                                      .Take(skill.TargetNumber);
                    }

                    if (type == GameObjectType.Character)
                    {
                        skillBlast.Targets =
                            skillBlast.Targets
                                .Filter(obj =>
                                    obj.Type == GameObjectType.Mob ||
                                    (meChar != null &&
                                     obj is Character targetChar &&
                                     obj.Position.Map.Map.Field.IsPartyBattle &&
                                     meChar.Party != null &&
                                     !meChar.Party.Members.Contains(targetChar.PartyMember)))
                                .Take(skill.TargetNumber);
                    }
                }

                // With PartyMemberOnly, each caster keeps only objects of its own type. EnemyOnly
                // adds no type filter or TargetNumber cap beyond the range and dead checks.
                if (scanFlag == ScanFlag.PartyMemberOnly)
                {
                    if (type == GameObjectType.Mob)
                    {
                        skillBlast.Targets =
                            skillBlast.Targets
                                .Filter(obj => obj.Type == GameObjectType.Mob)
                                .Take(skill.TargetNumber);
                    }

                    if (type == GameObjectType.Character)
                    {
                        skillBlast.Targets =
                            skillBlast.Targets
                                .Filter(obj => obj.Type == GameObjectType.Character)
                                .Take(skill.TargetNumber);
                    }
                }
            }

            for (int i = 0; i < skillBlast.Targets.Count; ++i)
                Engage(skillEffect, skillBlast.Targets[i]);

            PostEffect(skillEffect);
        }

        /// <summary>
        /// Selects targets the same way as the object overload, but centred on the given location
        /// and with no single-target shortcut.
        /// </summary>
        private void ApplyEffect(SkillEffect skillEffect, Vector2 targetLocation)
        {
            var skillBlast = skillEffect.Blast;
            var skill = skillBlast.Skill.ActiveSkill;

            ScanFlag scanFlag;
            GameObjectType type = Object.Type;
            Character meChar = Object as Character;

            switch (skill.Last)
            {
                case TargetType.ME:
                    scanFlag = ScanFlag.Everyone;
                    break;

                case TargetType.ONLYONE:
                case TargetType.ALLPARTY:
                    scanFlag = ScanFlag.PartyMemberOnly;
                    break;

                case TargetType.ENEMY:
                case TargetType.OTHER:
                    scanFlag = ScanFlag.EnemyOnly;
                    break;

                default:
                    Log.Warn($"Invalid TargetType : {skill.First}, {skill.Last}");
                    return;
            }

            if (skill.SkillDegree == 360)
            {
                skillBlast.Targets = Position.AllInRange(Object.Position.Map, targetLocation, skill.Area >> 1).Filter(obj => !obj.IsDead);

                if (scanFlag == ScanFlag.Everyone)
                {
                    if (type == GameObjectType.Mob)
                    {
                        skillBlast.Targets =
                            skillBlast.Targets
                                .Filter(obj => obj.Type == GameObjectType.Character)
                                .Take(skill.TargetNumber);
                    }

                    if (type == GameObjectType.Character)
                    {
                        skillBlast.Targets =
                            skillBlast.Targets
                                .Filter(obj =>
                                    obj.Type == GameObjectType.Mob ||
                                    (meChar != null &&
                                     obj is Character targetChar &&
                                     obj.Position.Map.Map.Field.IsPartyBattle &&
                                     meChar.Party != null &&
                                     !meChar.Party.Members.Contains(targetChar.PartyMember)))
                                .Take(skill.TargetNumber);
                    }
                }

                if (scanFlag == ScanFlag.PartyMemberOnly)
                {
                    if (type == GameObjectType.Mob)
                    {
                        skillBlast.Targets =
                            skillBlast.Targets
                                .Filter(obj => obj.Type == GameObjectType.Mob)
                                .Take(skill.TargetNumber);
                    }

                    if (type == GameObjectType.Character)
                    {
                        skillBlast.Targets =
                            skillBlast.Targets
                                .Filter(obj => obj.Type == GameObjectType.Character)
                                .Take(skill.TargetNumber);
                    }
                }
            }

            for (int i = 0; i < skillBlast.Targets.Count; ++i)
                Engage(skillEffect, skillBlast.Targets[i]);

            PostEffect(skillBlast.Effect);
        }

        /// <summary>
        /// Works out one target's SkillResult for an effect and adds it to the blast's results. HP
        /// itself changes later, in PostEffect, from RestHP. A null or dead target, a dead caster
        /// or a revival skill produces no result. A heal sets RestHP to HP plus the amount, capped
        /// at max HP; a damage skill then overwrites those fields with its own rolls.
        /// </summary>
        private void Engage(SkillEffect skillEffect, GameObject targetObject)
        {
            if (targetObject == null ||
                Object.IsDead || targetObject.IsDead)
            {
                return;
            }

            var skillBlast = skillEffect.Blast;
            var skill = skillBlast.Skill.ActiveSkill;
            var result = new SkillResult(targetObject)
            {
                Skill = skillBlast.Skill,
            };

            if (skill.REVIVAL.Exists)
            {
                return;
            }

            if (skill.HEALAMOUNT.Value <= 0)
            {
                result.RestHP = targetObject.Stats.CurrentHP;
            }
            else
            {
                result.IsHeal = true;
                result.IsDamage = false;
                result.IsShieldBlock = false;
                result.IsMiss = false;
                result.IsEnchant = false;
                result.IsResist = false;
                result.HPChange = skill.HEALAMOUNT.Value;
                result.RestHP = Math.Min(targetObject.Stats.CurrentHP + skill.HEALAMOUNT.Value,
                                         targetObject.Stats.CurrentMaxHP);
            }

            if (skill.IsDamageSkill)
            {
                result.IsDamage = true;
                result.IsCritical = Mathd.Odds(Object.Stats.CriticalRate);
                result.IsShieldBlock = Mathd.Odds(targetObject.Stats.BlockRate);
                result.IsMiss = !BattleService.HitRate(Object, targetObject, skill.HitType, skillBlast.Skill.ActiveSkill);

                // Damage is the skill formula times the effect's DamageRate, truncated to int.
                int damage = (int)(
                    BattleService.CalculateSkillDamage(
                        Object,
                        targetObject,
                        skillBlast.Skill,
                        skill.HitType,
                        result.IsCritical
                    ) * skillEffect.DamageRate);

                // damage >> 31 is -1 for a negative value and 0 otherwise, and the next check
                // raises anything at or below zero to 1. A rolled hit therefore deals at least 1;
                // e.g. -5 becomes -6 and then 1.
                damage += damage >> 31;

                if (damage <= 0)
                    damage = 1;

                // StaticDamage replaces the rolled damage and clears the miss and block flags. Of
                // the zeroing cases below, only an admin-immortal target still applies.
                if (Object.StaticDamage > 0)
                {
                    result.IsDamage = true;
                    result.IsMiss = false;
                    result.IsShieldBlock = false;
                    damage = Object.StaticDamage;
                }

                if (result.IsMiss ||
                    result.IsShieldBlock ||
                    result.Target.IsAdminImmortal)
                {
                    result.IsDamage = false;
                    damage = 0;
                }

                result.HPChange = damage;
                // RestHP is floored at CurrentMinHP; e.g. HP 80, damage 120 and a minimum of 0
                // give 0, which PostEffect treats as a kill.
                result.RestHP = Math.Max(targetObject.Stats.CurrentHP - damage, targetObject.Stats.CurrentMinHP);
            }

            skillBlast.Results.Add(result);

            // Unlike HP, SP changes apply at once to character targets: HPCONVERTSP adds SP up to
            // the maximum, and MANABURN removes it down to zero.
            if (skill.HPCONVERTSP.Exists && targetObject.Type == GameObjectType.Character)
                CharacterService.ChangeSP(targetObject as Character, Math.Min(targetObject.Stats.CurrentSP + skill.HPCONVERTSP.Value, targetObject.Stats.CurrentMaxSP));

            if (skill.MANABURN.Exists && targetObject.Type == GameObjectType.Character)
                CharacterService.ChangeSP(targetObject as Character, Math.Max(targetObject.Stats.CurrentSP - skill.MANABURN.Value, 0));

            if (skill.FIRETIMEADD.Exists)
                targetObject.AddKeepTime(SubStateType.Fire, skill.FIRETIMEADD.Value);

            // The curse adds the same keep time to all eight enchant substates of the target.
            if (skill.CURSETIMEADD.Exists)
            {
                var time = skill.CURSETIMEADD.Value;

                targetObject.AddKeepTime(SubStateType.EnchantDexterity, time);
                targetObject.AddKeepTime(SubStateType.EnchantStrength, time);
                targetObject.AddKeepTime(SubStateType.EnchantIntell, time);
                targetObject.AddKeepTime(SubStateType.EnchantConstitution, time);
                targetObject.AddKeepTime(SubStateType.EnchantSpirit, time);
                targetObject.AddKeepTime(SubStateType.EnchantLuck, time);
                targetObject.AddKeepTime(SubStateType.EnchantPhysicalAttack, time);
                targetObject.AddKeepTime(SubStateType.EnchantMagicalAttack, time);
            }

            if (skill.POSIONTIMEADD.Exists)
                targetObject.AddKeepTime(SubStateType.Poison, skill.POSIONTIMEADD.Value);

            // A character caster reports each engaged target to ItemActionService as Skill, then
            // Magic or Normal by hit type, plus Miss, Critical or Block from the result. This
            // happens before any HP change.
            if (Object.Type == GameObjectType.Character)
            {
                var hitResult = new HitResult
                {
                    Attacker = Object,
                    Defender = result.Target,
                    Skill = result.Skill,
                    AttackType = AttackType.Skill
                };

                if (skill.HitType == HitType.Magic)
                {
                    hitResult.AttackType |= AttackType.Magic;
                }
                else
                {
                    hitResult.AttackType |= AttackType.Normal;
                }

                if (result.IsMiss)
                    hitResult.AttackType |= AttackType.Miss;

                if (result.IsCritical)
                    hitResult.AttackType |= AttackType.Critical;

                if (result.IsShieldBlock)
                    hitResult.AttackType |= AttackType.Block;

                ItemActionService.TryExecuteAll(Object, hitResult);
            }
        }

        /// <summary>
        /// Settles one effect's batch of results. It broadcasts them, delays the next swing by 70
        /// percent of the attack speed and restores auto-attack from WasBashing. Targets whose
        /// RestHP is zero or below die; the rest get their HP, ability states and aggro. If the
        /// caster is dead, nothing is posted.
        /// </summary>
        void PostEffect(SkillEffect skillEffect)
        {
            var skillBlast = skillEffect.Blast;
            var skill = skillBlast.Skill.ActiveSkill;
            var mobSkill = skillBlast.Skill as MobSkill;

            if (Object.IsDead)
                return;

            new PROTO_NC_BAT_SKILLBASH_HIT_DAMAGE_CMD(skillBlast, skillBlast.Results).Broadcast(Object);

            // e.g. a CurrentAttackSpeed of 2000 puts the next swing 1400 after the current time.
            NextSwingTime = Time.Milliseconds() + (long)(Object.Stats.CurrentAttackSpeed * 0.7);
            // WasBashing is cleared once it is read, so any further PostEffect before the next
            // cast turns auto-attack off.
            SetAutoAttacking(Object.WasBashing);
            Object.WasBashing = false;

            for (int i = 0; i < skillBlast.Results.Count; ++i)
            {
                var result = skillBlast.Results[i];

                // A kill turns auto-attack off, zeroes the target's HP directly and calls Die with
                // this object as killer.
                if (result.RestHP <= 0)
                {
                    SetAutoAttacking(false);
                    result.Target.Stats.CurrentHP = 0;
                    BattleService.Die(result.Target, Object);
                }

                if (result.RestHP > 0)
                {
                    BattleService.ChangeHP(result.Target, result.RestHP);

                    if (mobSkill?.AbState != null && Mathd.Odds(mobSkill.AbState.SuccessRate / 10.0))
                        AbStateService.Set(Object, result.Target, mobSkill.AbState.IndxName, mobSkill.AbState.Strength);

                    // Each of the skill's own ability states rolls separately, with SuccessRate
                    // read in tenths.
                    for (int j = 0; j < skill.AbStates.Count; ++j)
                    {
                        var abState = skill.AbStates[j];

                        if (Mathd.Odds(abState.SuccessRate / 10.0))
                            AbStateService.Set(Object, result.Target, abState.IndxName, abState.Strength);
                    }

                    // A mob that survived gets aggro from the skill's AggroPerDamage and the
                    // result's HP change.
                    if (result.Target.Stats.CurrentHP > 0 && result.Target.Type == GameObjectType.Mob)
                        result.Target.AI?.OnAttacked(Object, skill.AggroPerDamage, result.HPChange);
                }
            }
        }

        /// <summary>
        /// Removes the controller from the engine's list with RemoveSafe and drops the object
        /// reference.
        /// </summary>
        public void Dispose()
        {
            Object = null;
            BattleEngine.BattleControllers.RemoveSafe(this);
        }
    }
}
