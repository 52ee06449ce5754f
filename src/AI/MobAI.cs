/*
 * Drives one mob from a per-tick Main call that takes the current millisecond time. In battle it
 * picks a target, closes distance, then casts a weighted random skill. At peace it recovers HP,
 * returns to spawn, detects enemies, chats and roams. Aggro, Damage and LastDamage are the shared
 * state: DetectEnemies and OnAttacked fill Aggro, a non-empty Aggro moves the mob into battle, and
 * SelectTarget prunes it until an empty result returns the mob to peace. Each periodic action is
 * gated by a Next* timestamp that EnableAggro and DisableAggro reset or park. Init must run first,
 * since every other member reads the fields it creates.
 */
namespace ZoneServer.AI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using REDLib;
    using REDLib.Collections;
    using REDLib.Extensions;
    using REDLib.GameObjects;
    using REDLib.GameObjects.Characters;
    using REDLib.GameObjects.Effects;
    using REDLib.GameObjects.Items;
    using REDLib.GameObjects.Mobs;
    using REDLib.Mathematics;
    using REDLib.Skills;
    using REDLib.Networking.Messages.Structures.Action;
    using REDLib.Networking.Messages.Structures.Battle;

    using global::ZoneServer.Controllers;
    using global::ZoneServer.Engines;
    using global::ZoneServer.Scripting;
    using global::ZoneServer.Services;

    using Time = REDLib.Platform.Time;

    internal class MobAI : IAI, IDisposable
    {
        protected volatile MobInstance Mob;
        protected BattleController BattleController;
        protected MoveController MoveController;

        /// <summary>
        /// Next* fields are absolute times on the same millisecond clock as Main's now; an action
        /// fires once now reaches its value, and long.MaxValue keeps it from firing.
        /// </summary>
        protected long NextPeaceRecovery;
        protected long NextRoamTime;
        protected long NextChatTime;
        protected long NextReturnCheck;
        protected long NextChaseTime;
        protected long NextAttackTime;

        /// <summary>
        /// Threat per attacker; the highest value becomes Mob.Target in SelectTarget. Entries start
        /// at 1 from detection and grow through OnAttacked.
        /// </summary>
        protected volatile FastDictionary<GameObject, int> Aggro;
        /// <summary>
        /// Damage dealt by each attacker's own hits, excluding aggro shared from family members.
        /// </summary>
        protected volatile FastDictionary<GameObject, int> Damage;
        /// <summary>
        /// Time of each attacker's last direct hit; SelectTarget keeps a far-away attacker until
        /// 10000 ms have passed since it.
        /// </summary>
        protected volatile FastDictionary<GameObject, long> LastDamage;

        public void Init(GameObject gameObject)
        {
            Mob = gameObject as MobInstance;
            BattleController = new BattleController(gameObject);
            MoveController = new MoveController(gameObject);
            Aggro = new FastDictionary<GameObject, int>();
            Damage = new FastDictionary<GameObject, int>();
            LastDamage = new FastDictionary<GameObject, long>();
        }

        public void Main(long now)
        {
            // A dead or feigning-death mob does nothing this tick.
            if (Mob.IsDead || Mob.IsAbStateSet(ABSTATEINDEX.FAKE_DEAD))
            {
                return;
            }

            if (Mob.IsReturningToRegen)
            {
                // Within 30 units of spawn the return trip counts as finished, which lets
                // detection and roaming run again below.
                if (Math.Abs(Vector2.Distance(Mob.Position, Mob.SpawnPoint)) <= 30)
                {
                    Mob.IsReturningToRegen = false;
                }
            }

            if (Mob.State != GameObjectState.IN_BATTLE)
            {
                // Aggro gained while peaceful, from detection or a hit, switches the mob into
                // battle on this same tick.
                if (Aggro.Count > 0)
                {
                    Mob.State = GameObjectState.IN_BATTLE;
                }
            }

            if (Mob.VisibleCharacters.Count > 0)
            {
                if (NextChatTime <= now)
                {
                    NextChatTime = now + Mathd.Rnd.Next(5000, 15000);
                    Chat();
                }
            }

            // Combat returns early, so peaceful recovery, the spawn check, detection and roaming
            // are all skipped while in battle.
            if (Mob.State == GameObjectState.IN_BATTLE)
            {
                Mob.MobState = MobState.COMBAT;

                SelectTarget();
                NextAttack(now);
                return;
            }

            if (Mob.MobState == MobState.PEACEFUL)
            {
                if (!Mob.IsHPFull && NextPeaceRecovery <= now)
                {
                    NextPeaceRecovery = now + Mob.Mob.PeaceHPRecoveryDelay;
                    // Adds the recovery amount but clamps to max HP, e.g. 950 of 1000 HP with an
                    // amount of 100 gives 1000, not 1050.
                    BattleService.ChangeHP(Mob, Math.Min(Mob.Stats.CurrentMaxHP, Mob.Stats.CurrentHP + Mob.Mob.PeaceHPRecoveryAmount));
                }
            }

            if (Mob.Mob.ReturnToRegen && !Mob.IsReturningToRegen && !Mob.IsMoving && NextReturnCheck <= now)
            {
                // The distance check runs at most once every 15000 ms, whatever its outcome.
                NextReturnCheck = now + 15000;

                if (Vector2.Distance(Mob.Position, Mob.SpawnPoint) >= Mob.DetectRange)
                {
                    // Runs rather than walks back; IsReturningToRegen blocks detection and roaming
                    // until Main sees the mob within 30 units of spawn.
                    SetIsWalking(false);
                    Mob.IsReturningToRegen = true;

                    MoveTo(Mob.SpawnPoint);
                }
            }

            if (!Mob.IsReturningToRegen)
            {
                // Mobs with DETECT_NONE or DETECT_PASSIVE, and mobs with IsPlayerSide 2, gain
                // aggro only through OnAttacked.
                if (Mob.Mob.DetectType != EnemyDetectType.DETECT_NONE && Mob.Mob.DetectType != EnemyDetectType.DETECT_PASSIVE && Mob.Mob.IsPlayerSide != 2)
                {
                    DetectEnemies();
                }
            }

            if (Mob.VisibleCharacters.Count > 0)
            {
                if (!Mob.IsMoving && !Mob.IsReturningToRegen)
                {
                    // Mobs with neither walk nor run speed never roam.
                    if (Mob.Mob.Stats.BaseWalkSpeed > 0 || Mob.Mob.Stats.BaseRunSpeed > 0)
                    {
                        if (NextRoamTime <= now)
                        {
                            NextRoamTime = now + Mathd.Rnd.Next(5000, 15000);
                            Roam();
                        }
                    }
                }
            }
        }

        private void DetectEnemies()
        {
            // Candidates must be alive, not yet in Aggro, within DetectRange, not feigning death,
            // and at most 10 levels above the mob, so a level 30 mob ignores level 41 and up.
            var enemies = Mob.VisibleCharacters.Filter(
                c =>
                    !c.IsDead
                    && !Aggro.ContainsKey(c)
                    && Mob.Position.DistanceTo(c.Position) <= Mob.DetectRange
                    && c.Level - Mob.Level <= 10
                    && !c.IsAbStateSet(ABSTATEINDEX.FAKE_DEAD)
            );

            if (enemies.Count <= 0)
            {
                return;
            }

            for (int i = enemies.GetUpperBound(); i >= 0; i--)
            {
                Character enemy = enemies[i];

                // Characters that IsBehind reports as behind are noticed only after a delay of
                // TurnSpeed * 10; TurnTo re-checks range then, so one that has left range
                // meanwhile gains no aggro.
                if (enemy.Position.IsBehind(Mob.Position))
                {
                    DelayedAction.Add(() =>
                    {
                        TurnTo(enemy);
                    }, Mob.Mob.TurnSpeed * 10);
                }
                else
                {
                    TurnTo(enemy);
                }
            }
        }

        private void TurnTo(GameObject gameObject)
        {
            if (Vector2.Distance(Mob.Position, gameObject.Position) <= Mob.DetectRange)
            {
                // This check keeps a delayed TurnTo from resetting threat that an attacker has
                // built up since.
                if (!Aggro.ContainsKey(gameObject))
                {
                    Aggro.Add(gameObject, 1);
                }
            }
        }

        private void SelectTarget()
        {
            GameObject target = null;
            var topAggro = int.MinValue;
            // Iterates a copy so entries can be removed from Aggro inside the loop.
            foreach (var kvp in new FastList<KeyValuePair<GameObject, int>>(Aggro))
            {
                // An entry is dropped if the mob or target is dead, or they are on different maps.
                // It is also dropped if the target or the mob's spawn is at least FollowDistance
                // away and the target hasn't hit for 10000 ms.
                if (
                    Mob.IsDead
                    || kvp.Key.Position.Map != Mob.Position.Map
                    || kvp.Key.IsDead
                    || (
                        (Vector2.Distance(Mob.Position, kvp.Key.Position) >= Mob.Mob.FollowDistance
                        || Vector2.Distance(Mob.Position, Mob.SpawnPoint) >= Mob.Mob.FollowDistance)
                        && (Time.Milliseconds() - LastDamage[kvp.Key]) >= 10000
                    )
                )
                {
                    Damage.Remove(kvp.Key);
                    Aggro.Remove(kvp.Key);
                }
                else if (kvp.Value >= topAggro)
                {
                    target = kvp.Key;
                    topAggro = kvp.Value;
                }
            }

            // Characters that have this mob selected are told about its target only when it
            // changes.
            if (target != null && target != Mob.Target)
            {
                Mob.ToSelectedBy(
                    (obj) =>
                    {
                        new PROTO_NC_BAT_TARGETINFO_CMD(1, target).Send((Character)obj, true);
                    }, true
                );
            }

            Mob.Target = target;

            // With no valid target left, selecting characters see the target cleared. The mob
            // drops back to peace and runs home if it is at least DetectRange from spawn.
            if(Mob.Target == null)
            {
                Mob.ToSelectedBy(
                    (obj) =>
                    {
                        new PROTO_NC_BAT_TARGETINFO_CMD(1, (GameObject)null).Send((Character)obj, true);
                    }, true
                );

                Mob.State = GameObjectState.NORMAL;
                Mob.MobState = MobState.PEACEFUL;

                if (Vector2.Distance(Mob.Position, Mob.SpawnPoint) >= Mob.DetectRange)
                {
                    SetIsWalking(false);
                    Mob.IsReturningToRegen = true;

                    MoveTo(Mob.SpawnPoint);
                }
            }
        }

        private void NextAttack(long now)
        {
            var nextSkill = GetNextSkill();

            if(nextSkill == null)
            {
                return;
            }

            // Auto attacks and skills whose first target type is ENEMY or SELF aim at Mob.Target;
            // any other skill aims at the mob itself.
            var target = Mob as GameObject;

            if (nextSkill.IsAutoAttack || (nextSkill.ActiveSkill?.First == TargetType.ENEMY || nextSkill.ActiveSkill?.First == TargetType.SELF))
            {
                target = Mob.Target;
            }

            if (target == null || target.IsDead)
            {
                return;
            }

            var distance = Vector2.Distance(Mob.Position, target.Position);
            var range = Mob.AttackRange(nextSkill);

            // 30 units of slack: with attack range 50 the mob approaches only when 80 or more
            // away.
            if (distance >= (range + 30))
            {
                if (!Mob.IsEngageAborted)
                {
                    Mob.IsEngageAborted = true;
                }

                // Immobile mobs just wait for the target to come into range.
                if (Mob.Mob.Stats.BaseRunSpeed <= 0 && Mob.Mob.Stats.BaseWalkSpeed <= 0)
                {
                    return;
                }

                // Each out-of-range tick pushes the next attack 500 ms ahead, so the mob attacks
                // no sooner than 500 ms after last being out of range.
                NextAttackTime = now + 500;

                if (!target.IsMoving)
                {
                    // A stationary target gets one run-to move; IsRunningToTarget stops it being
                    // reissued every tick.
                    if (Mob.IsRunningToTarget)
                    {
                        return;
                    }

                    SetIsWalking(false);
                    Mob.IsRunningToTarget = true;

                    // Passing range as breathe stops the mob range units short of the target
                    // rather than on top of it.
                    MoveTo(target.Position, range);
                }
                else
                {
                    Mob.IsRunningToTarget = false;

                    // A moving target is chased again at most every 500 ms toward its latest
                    // position.
                    if (NextChaseTime <= now)
                    {
                        NextChaseTime = now + 500;
                        SetIsWalking(false);
                        Mob.IsChasing = true;

                        MoveTo(target.Position, range);
                    }
                }

                return;
            }
            else
            {
                Mob.IsRunningToTarget = false;
                Mob.IsChasing = false;
            }

            if (NextAttackTime > now)
            {
                return;
            }

            // The cooldown covers the chosen skill's swing plus its post-attack delay.
            NextAttackTime = now + nextSkill.SwingTime + nextSkill.AttackDelay;

            Cast(nextSkill, target, target.Position);
        }

        private MobSkill GetNextSkill()
        {
            // Weighted random pick. With rates [10, 30] the sum is 40; scanning from the end, a
            // draw below 30 picks the 30-rate skill (30 of 40 draws), otherwise the draw minus 30
            // is below 10 and picks the first.
            var sumAtkR = Mob.Mob.Skills.Sum(S => S.BlastRate);
            var atkR = Mathd.Rnd.Next(sumAtkR);
            MobSkill nextSkill = null;

            for (int i = Mob.Mob.Skills.GetUpperBound(); i >= 0; i--)
            {
                var skill = Mob.Mob.Skills[i];

                if (atkR < skill.BlastRate)
                {
                    nextSkill = skill;
                    break;
                }

                atkR -= skill.BlastRate;
            }

            // An empty skill list leaves this null, which NextAttack treats as nothing to do this
            // tick.
            return nextSkill;
        }

        private void Chat()
        {
            // On top of Main's 5000 to 15000 ms timer, a line is spoken only after this roll and
            // then the chosen message's own Rate roll both pass.
            if(!Mathd.Odds(15))
            {
                return;
            }

            // Any exception from the lookups or the send is swallowed, so a chat failure never
            // leaves Main.
            try
            {
                if (Mob.Mob.ChatMessages.Count <= 0)
                {
                    return;
                }

                // Messages are keyed by the current MobState, so each state draws from its own
                // list.
                var message = Mob.Mob.ChatMessages[Mob.MobState][Mathd.Rnd.Next(Mob.Mob.ChatMessages[Mob.MobState].Count)];

                if (!Mathd.Odds(message.Rate))
                {
                    return;
                }

                // Lines equal to "-" are never spoken; if only those remain, nothing is said.
                var scripts = message.Scripts.Filter(s => s != "-");

                if (scripts.Count <= 0)
                {
                    return;
                }

                var line = scripts[Mathd.Rnd.Next(scripts.Count)];

                new PROTO_NC_ACT_SOMEONECHAT_CMD(Mob, 0, (byte)line.Length, 0, 0, line).Broadcast(Mob);
            }
            catch
            {
            }
        }

        private void Roam()
        {
            if (!Mathd.Odds(50))
            {
                return;
            }

            // Walks 75 percent of the time, or always when the mob has no run speed; no walk speed
            // forces running.
            bool isWalking = Mathd.Odds(75) || Mob.Mob.Stats.BaseRunSpeed == 0;

            if(Mob.Mob.Stats.BaseWalkSpeed == 0)
            {
                isWalking = false;
            }

            SetIsWalking(isWalking);

            // Picks a random angle from 0 to 360 and a distance of the radius times 0.5 to 1. The
            // radius is DetectRange/2 when walking and DetectRange when running, so DetectRange
            // 200 walking gives 50 to 100 units.
            var point = Vector2.Point(Mob.Position, (isWalking ? Mob.DetectRange / 2 : Mob.DetectRange) * Mathd.Next(Mathd.Rnd, 0.5, 1), Mathd.Rnd.Next(0, 360));
            
            // Draws new points while BlockCheck returns false; after 10 rejected points the mob
            // stays put this time.
            for (int tries = 1; !Mob.Position.Map.Map.BlockInfo.BlockCheck(point.X, point.Y); tries++)
            {
                if (tries >= 10)
                    return;

                point = Vector2.Point(Mob.Position, (isWalking ? Mob.DetectRange / 2 : Mob.DetectRange) * Mathd.Next(Mathd.Rnd, 0.5, 1), Mathd.Rnd.Next(0, 360));
            }

            MoveTo(point);
        }

        public void SetIsWalking(bool value)
        {
            MoveController.SetWalk(value);
        }

        public void OnAttacked(GameObject gameObject, int aggro, int dmg, bool fromFamily = false)
        {
            if(Mob.IsDead || Mob.Stats.CurrentHP <= 0)
            {
                return;
            }

            // Aggro is added even for family-shared hits; the return below keeps those from adding
            // damage or refreshing LastDamage.
            Aggro[gameObject] += aggro;

            if (fromFamily)
            {
                return;
            }

            Damage[gameObject] += dmg;

            LastDamage[gameObject] = Time.Milliseconds();

            // Any hit ends feigned death.
            if(Mob.IsAbStateSet(ABSTATEINDEX.FAKE_DEAD))
            {
                var abState = Mob.AbStates.First(a => a.AbState.Index == ABSTATEINDEX.FAKE_DEAD);

                if(abState != null)
                {
                    AbStateEngine.Remove(abState, true);
                }
            }

            // In a family group each living mob in each of the group's regens gains the same
            // aggro. Passing fromFamily true stops those calls from spreading it again.
            if (Mob.Regen?.Group.IsFamily == true)
            {
                for (int i = 0; i < Mob.Regen.Group.Regens.Count; i++)
                {
                    var regen = Mob.Regen.Group.Regens[i];
                    for (int j = 0; j < regen.Mobs.Count; j++)
                    {
                        var mob = regen.Mobs[j];

                        if (!mob.IsDead && mob.Stats.CurrentHP > 0)
                        {
                            mob.AI.OnAttacked(gameObject, aggro, dmg, true);
                        }
                    }
                }
            }
        }

        public void OnDead(GameObject killer)
        {
            Mob.Target = null;
            Mob.State = GameObjectState.NORMAL;
            Mob.MobState = MobState.DEAD;

            Aggro.Clear();
            Damage.Clear();

            if (killer == null)
            {
                return;
            }

            // Quest kill credit goes to the killer and to each visible party member within
            // EXPRange of the killer.
            if (killer is Character character)
            {
                QuestService.MobKill(character, Mob);

                if (character.Party != null)
                {
                    var members = character.VisiblePartyMembers.Filter(m => m.Position.DistanceTo(character.Position) <= Mob.Mob.EXPRange);
                    for(int i = 0; i < members.Count; i++)
                    {
                        QuestService.MobKill(members[i], Mob);
                    }
                }
            }

            // Drops need a drop table, a character killer, and a killer level that passes
            // IsBetween against the table's MinLevel and MaxLevel.
            if (Mob.Mob.ItemDropTable == null || killer.Type != GameObjectType.CHARACTER)
            {
                return;
            }

            if (killer.Level.IsBetween(Mob.Mob.ItemDropTable.MinLevel, Mob.Mob.ItemDropTable.MaxLevel) == false)
            {
                return;
            }

            // A drop rate above 1 refreshes ItemsToDrop with that rate before anything drops.
            if(killer.Stats.DropRate > 1)
            {
                DropService.Refresh(Mob, killer.Stats.DropRate);
            }

            for(int i = Mob.ItemsToDrop.GetUpperBound(); i >= 0; i--)
            {
                // Each item is dropped at the mob's position, with the killer passed as the
                // character.
                DropService.Drop(Mob, new DropItem(Mob.ItemsToDrop[i]), Mob.Position.Map, Mob.Position.X, Mob.Position.Y, (Character)killer);
            }
        }

        public void SetIsAutoAttacking(bool value)
        {
            BattleController.SetAutoAttacking(value);
        }

        public void Cast(ActiveSkillInstance skill, GameObject targetObject, Vector2 targetLocation)
        {
            BattleController.Cast(skill, targetObject, targetLocation, Time.Milliseconds());
        }

        public void Cast(ItemInstance item)
        {

        }

        public void MoveTo(Vector2 from, Vector2 to, double breathe = 0, bool isReinforce = false)
        {
            // Pulls the destination breathe units back toward the mob, e.g. target at (100,0), mob
            // at (0,0), breathe 50 gives about (50,0). The angle uses Mob.Position, not from.
            to = Vector2.Point(to, breathe, Vector2.Angle(to, Mob.Position, true));

            MoveController.MoveTo(from, to, isReinforce);
        }

        public void MoveTo(Vector2 to, double breathe = 0)
        {
            MoveTo(Mob.Position, to, breathe);
        }

        public void ReinforceMove(Vector2 to)
        {
            MoveTo(Mob.Position, to, isReinforce: true);
        }

        public void StopMovement(Vector2 at)
        {
            MoveController.Stop(at, true, false);
        }

        public void ReinforceStop(Vector2 at)
        {
            // Same as StopMovement but with the last flag set, marking the stop as reinforced.
            MoveController.Stop(at, true, true);
        }

        public void EnableAggro()
        {
            // Setting the timers to now makes the return check, chat, chase and roaming eligible
            // on the next tick; NextAttackTime and NextPeaceRecovery are untouched.
            NextReturnCheck = Time.Milliseconds();
            NextChatTime = Time.Milliseconds();
            NextChaseTime = Time.Milliseconds();
            NextRoamTime = Time.Milliseconds();
        }

        public void DisableAggro()
        {
            Aggro.Clear();
            // long.MaxValue parks each timer, so those actions never fire until EnableAggro resets
            // them.
            NextReturnCheck = long.MaxValue;
            NextChatTime = long.MaxValue;
            NextChaseTime = long.MaxValue;
            NextRoamTime = long.MaxValue;
        }

        public void Dispose()
        {
            // Once the references are nulled, Main and OnAttacked can no longer run on this
            // instance.
            Mob = null;
            MoveController = null;
            BattleController = null;
            Aggro.Clear();
            Damage.Clear();
            Aggro = null;
            Damage = null;
        }
    }
}
