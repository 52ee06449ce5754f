/*
 * Keeps abnormal states and charged buffs on game objects from start to end. Set finds the abstate
 * data by index name, picks the sub state for the strength, and either refreshes an existing
 * instance or hands a new one to AbStateEngine. Init and Release keep each instance's tick time in
 * NextTicks and have the owner's stats counted again. Update applies the HP and SP ticks that are
 * due, so an instance ticks only after Init. Charged buffs end on wall-clock dates and are kept by
 * a database key that DBSave fills in.
 */
using System;
using System.Reflection;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Effects;
using REDLib.GameObjects.Mobs;
using REDLib.Platform;
using REDLib.SQL;
using ZoneServer.Engines;

namespace ZoneServer.Services
{
    /// <summary>Sets abnormal states (buffs, debuffs) and charged buffs on objects, applies their effects to stats and ticks,
    /// and keeps a character's lasting ones in the database.</summary>
    internal static class AbStateService
    {
        /// <summary>
        /// The time in milliseconds (Time.Milliseconds) when each instance's next tick is due. Init
        /// and Update write it, Release removes it, and Update does nothing for an instance that
        /// has no entry.
        /// </summary>
        private static readonly FastConcurrentDictionary<AbStateInstance, long> NextTicks = new FastConcurrentDictionary<AbStateInstance, long>();

        /// <summary>Sets the abstate of that index name and strength on the target; keepTime (ms) of 0 takes the data's.</summary>
        internal static AbStateInstance Set(GameObject caster, GameObject target, string indxName, long strength, long keepTime = 0)
        {
            if (target == null || target.IsDead || string.IsNullOrEmpty(indxName))
            {
                return null;
            }

            if (!Program.AbState.TryGetValue(indxName, out var abState))
            {
                Log.Warn($"AbStateService::Set -> unknown abstate '{indxName}'");
                return null;
            }

            // The strength is cast to int here and below. The sub state it selects gives the
            // default keep time; GetSubAbState shows how a strength with no exact sub state is
            // matched.
            var subAbState = GetSubAbState(abState, (int)strength);
            if (keepTime <= 0)
            {
                keepTime = subAbState?.KeepTime ?? 0;
            }

            if (keepTime <= 0)
            {
                return null;
            }

            var existing = target.AbStates.Find(a => a.AbState.Index == abState.Index);
            if (existing != null)
            {
                // A weaker state does not replace a stronger one. With strength 3 on the target, a
                // set of strength 2 returns the old instance untouched, its time included.
                // Strength 3 or more replaces the caster, strength and time.
                if (existing.Strength > strength)
                {
                    return existing;
                }

                existing.Caster = caster;
                existing.Strength = (int)strength;
                existing.KeepTime = keepTime;
                // Init restarts the tick timer and has the stats counted again with the new
                // strength before AbStateEngine.Update is called.
                Init(existing);
                AbStateEngine.Update(existing);
                return existing;
            }

            // The new instance is built with its owner and caster set and passed to
            // AbStateEngine.Add; nothing here puts it in target.AbStates.
            var instance = new AbStateInstance
            {
                AbState = abState,
                Strength = (int)strength,
                KeepTime = keepTime,
                Caster = caster,
                Owner = target,
                LastUpdateTime = Time.Milliseconds()
            };

            AbStateEngine.Add(instance);
            return instance;
        }

        /// <summary>Takes every abstate of that index off the target.</summary>
        internal static void Reset(GameObject target, ABSTATEINDEX index)
        {
            if (target == null)
            {
                return;
            }

            // Every instance of that index is removed, not only the first, going from the last one
            // found down to the first.
            var states = target.AbStates.Filter(a => a.AbState.Index == index);
            for (int i = states.GetUpperBound(); i >= 0; i--)
            {
                AbStateEngine.Remove(states[i]);
            }
        }

        /// <summary>
        /// Starts an instance's ticking one interval from now, not at once: 1000 ms after Init when
        /// the sub state has no TickInterval. It also has the owner's stats counted again so the
        /// instance's stat changes count.
        /// </summary>
        internal static void Init(AbStateInstance abState)
        {
            var sub = GetSubAbState(abState.AbState, abState.Strength);
            NextTicks[abState] = Time.Milliseconds() + TickInterval(sub);
            Recalculate(abState.Owner);
        }

        /// <summary>
        /// Charged buffs do not tick here; starting one only has the owner's stats counted again.
        /// </summary>
        internal static void Init(ChargedBuff chargedBuff)
        {
            Recalculate(chargedBuff.Owner);
        }

        /// <summary>Ends an abstate's effects: it leaves its owner's list and the owner's stats are counted again without it.</summary>
        internal static void Release(AbStateInstance abState)
        {
            NextTicks.Remove(abState);
            var owner = abState.Owner;
            if (owner == null)
            {
                return;
            }

            // The abstate leaves the list before the recount, so the recount runs without it.
            owner.AbStates.Remove(abState);
            Recalculate(owner);
        }

        internal static void Release(ChargedBuff chargedBuff)
        {
            var owner = chargedBuff.Owner;
            if (owner == null)
            {
                return;
            }

            owner.ChargedBuffs.Remove(chargedBuff);
            Recalculate(owner);
        }

        /// <summary>Runs an abstate's ticks that are due: the HP and SP its sub state gives or takes each tick.</summary>
        internal static void Update(AbStateInstance abState, long now)
        {
            var owner = abState.Owner;
            // Nothing happens when there is no owner, when the owner is dead, when the instance
            // has no tick entry (never through Init, or released), or before the due time.
            if (owner == null || owner.IsDead || !NextTicks.TryGetValue(abState, out var nextTick) || now < nextTick)
            {
                return;
            }

            var sub = GetSubAbState(abState.AbState, abState.Strength);
            // The next tick is counted from now, not from the old due time, so a late call runs
            // one tick only. With interval 1000, due at 5000 and called at 5300, the next is due
            // at 6300.
            NextTicks[abState] = now + TickInterval(sub);

            // Positive values give HP or SP and negative ones take it. An action that is missing
            // or not set counts as 0 and is skipped.
            long hp = ActionValue(sub, "TickHP");
            long sp = ActionValue(sub, "TickSP");

            if (hp != 0)
            {
                // HP is held between 0 and CurrentMaxHP. With max 100 and HP 90, +30 gives 100;
                // with HP 50, -80 gives 0.
                int newHP = (int)Math.Max(0, Math.Min(owner.Stats.CurrentMaxHP, owner.Stats.CurrentHP + hp));
                if (owner is Character character)
                {
                    CharacterService.ChangeHP(character, newHP);
                }
                else
                {
                    BattleService.ChangeHP(owner, newHP);
                }

                // A tick that brings HP to 0 kills the owner with the caster as killer, and the SP
                // part of this tick is skipped.
                if (owner.Stats.CurrentHP <= 0 && !owner.IsDead)
                {
                    BattleService.Die(owner, abState.Caster);
                    return;
                }
            }

            if (sp != 0 && owner is Character player)
            {
                CharacterService.ChangeSP(player, (int)Math.Max(0, Math.Min(player.Stats.CurrentMaxSP, player.Stats.CurrentSP + sp)));
            }
        }

        /// <summary>Adds an abstate's stat changes to its owner's current stats (called while the stats are counted).</summary>
        internal static void Calculate(AbStateInstance abState)
        {
            if (abState?.Owner == null)
            {
                return;
            }

            var sub = GetSubAbState(abState.AbState, abState.Strength);
            if (sub == null)
            {
                return;
            }

            // Every public instance property of the sub state is tried as an action. Plain values
            // that are not actions give 0 through ActionValue and are skipped, and Tick actions
            // are left to Update.
            foreach (var property in sub.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                long value = ActionValue(sub, property.Name);
                if (value != 0 && !property.Name.StartsWith("Tick"))
                {
                    AddStat(abState.Owner.Stats, property.Name, value);
                }
            }
        }

        /// <summary>Adds a charged buff's effect to its owner's stats: the stat named as the effect type grows by the effect value.</summary>
        internal static void Calculate(ChargedBuff chargedBuff)
        {
            if (chargedBuff?.Owner == null || chargedBuff.Effect == null)
            {
                return;
            }

            // The stat name is EffectType as text, so AddStat looks for Current plus that name
            // first, then the name itself.
            AddStat(chargedBuff.Owner.Stats, chargedBuff.Effect.EffectType.ToString(), chargedBuff.Effect.EffectValue);
        }

        /// <summary>Starts (or lengthens) the charged buff of an effect on a character and stores it.</summary>
        internal static void StartChargedBuff(Character character, ChargedEffect effect)
        {
            var now = DateTime.Now;
            var existing = character.ChargedBuffs.Find(b => b.Effect == effect);
            if (existing != null)
            {
                // Time is added to the later of the old end and now. A buff ending in 2 hours,
                // given KeepTimeHour 24, ends in 26 hours; one that has already ended ends 24
                // hours from now.
                existing.EndDate = (existing.EndDate > now ? existing.EndDate : now).AddHours(effect.KeepTimeHour);
                DBSave(character, existing);
                return;
            }

            var chargedBuff = new ChargedBuff
            {
                ID = effect.Handle,
                UseDate = now,
                EndDate = now.AddHours(effect.KeepTimeHour),
                Effect = effect,
                Owner = character,
            };

            // DBSave runs before the engine gets the buff, so the buff already holds the key the
            // database returned.
            DBSave(character, chargedBuff);
            AbStateEngine.Add(chargedBuff);
        }

        /// <summary>Sets again the abstates a character had kept in the database, with the time they had left.</summary>
        internal static void LoadAll(Character character)
        {
            // Rows hold abstate ID, strength and keep time. All rows are read and the reader
            // closed before any abstate is set.
            var saved = new FastList<Tuple<ushort, int, long>>();

            using (var stored = new StoredProcedure("p_Char_GetAbStateAll", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", character.CharNo);
                using (var reader = stored.RunReader())
                {
                    while (reader.Read())
                    {
                        saved.Add(Tuple.Create(Convert.ToUInt16(reader.GetValue(0)), Convert.ToInt32(reader.GetValue(1)), Convert.ToInt64(reader.GetValue(2))));
                    }
                }
            }

            for (int i = 0; i < saved.Count; i++)
            {
                // after a link within the zone the character still has its abstates: only those it lacks are set
                if (Program.AbStateIndxs.TryGetValue(saved[i].Item1, out var indxName) &&
                    !character.AbStates.Exists(a => a.AbState.IndxName == indxName))
                {
                    // The character is its own caster. A saved keep time of 0 or less makes Set
                    // fall back to the data's time.
                    Set(character, character, indxName, saved[i].Item2, saved[i].Item3);
                }
            }
        }

        /// <summary>Keeps an abstate of a character, with the time it has left, for its next login.</summary>
        internal static void DBSave(Character character, AbStateInstance abState)
        {
            using (var stored = new StoredProcedure("p_Char_SetAbState", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", character.CharNo);
                stored.AddParameter("nAbStateID", (int)abState.AbState.ID);
                stored.AddParameter("nStrength", abState.Strength);
                stored.AddParameter("nKeepTime", abState.KeepTime);
                stored.Run();
            }
        }

        /// <summary>
        /// Passes the buff's current key and reads the nKey output back into it, so a new buff gets
        /// the key that DBDelete later uses.
        /// </summary>
        internal static void DBSave(Character character, ChargedBuff chargedBuff)
        {
            using (var stored = new StoredProcedure("p_Char_SetChargedBuff", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", character.CharNo);
                stored.AddParameter("nChargedBuffKey", chargedBuff.Key);
                stored.AddParameter("nChargedBuffID", (int)chargedBuff.ID);
                stored.AddParameter("dUseTime", chargedBuff.UseDate);
                stored.AddParameter("dEndTime", chargedBuff.EndDate);
                stored.AddOutput<int>("nKey", chargedBuff.Key);
                stored.Run();
                chargedBuff.Key = stored.GetOutput<int>("nKey");
            }
        }

        internal static void DBDelete(Character character, AbStateInstance abState)
        {
            if (character == null)
            {
                return;
            }

            using (var stored = new StoredProcedure("p_Char_DeleteAbState", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", character.CharNo);
                stored.AddParameter("nAbStateID", (int)abState.AbState.ID);
                stored.Run();
            }
        }

        /// <summary>
        /// Removes the buff by the key DBSave gave it; a null character is ignored.
        /// </summary>
        internal static void DBDelete(Character character, ChargedBuff chargedBuff)
        {
            if (character == null)
            {
                return;
            }

            using (var stored = new StoredProcedure("p_Char_DeleteChargedBuff", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", character.CharNo);
                stored.AddParameter("nChargedBuffKey", chargedBuff.Key);
                stored.Run();
            }
        }

        // the sub state of the strength asked for, else the strongest one below it, else the weakest there is
        private static SubAbState GetSubAbState(AbState abState, int strength)
        {
            var subs = abState?.SubAbStates;
            if (subs == null || subs.Count == 0)
            {
                return null;
            }

            if (subs.TryGetValue(strength, out var sub))
            {
                return sub;
            }

            // With sub states of strength 1, 3 and 5, asking for 4 gives 3 and asking for 0 gives
            // 1. Null comes back only when the abstate is null or has no sub states.
            SubAbState below = null, lowest = null;
            foreach (var candidate in subs.Values)
            {
                if (candidate.Strength <= strength && (below == null || candidate.Strength > below.Strength))
                {
                    below = candidate;
                }

                if (lowest == null || candidate.Strength < lowest.Strength)
                {
                    lowest = candidate;
                }
            }

            return below ?? lowest;
        }

        /// <summary>
        /// Ticks come every TickInterval milliseconds, or every 1000 when that action is missing or
        /// not above 0.
        /// </summary>
        private static long TickInterval(SubAbState sub)
        {
            long interval = ActionValue(sub, "TickInterval");
            return interval > 0 ? interval : 1000;
        }

        // the value of a sub state's action (a property with Exists and Value), 0 where it has none
        private static long ActionValue(SubAbState sub, string action)
        {
            var property = sub?.GetType().GetProperty(action);
            var value = property?.GetValue(sub);
            if (value == null)
            {
                return 0;
            }

            var type = value.GetType();
            // An action that does not exist gives 0 even if it holds a value; a value with no
            // Exists property also gives 0.
            if (!(type.GetProperty("Exists")?.GetValue(value) is bool exists) || !exists)
            {
                return 0;
            }

            return Convert.ToInt64(type.GetProperty("Value")?.GetValue(value) ?? 0);
        }

        // adds to the current value of a stat (Current + name, else the name itself) where the stats have it
        private static void AddStat(object stats, string name, long value)
        {
            if (stats == null)
            {
                return;
            }

            // For a name such as MaxHP this tries CurrentMaxHP first, so the Current version wins
            // where both exist.
            var property = stats.GetType().GetProperty("Current" + name) ?? stats.GetType().GetProperty(name);
            if (property == null || !property.CanWrite || !property.CanRead)
            {
                return;
            }

            try
            {
                // The sum is made in decimal, so any numeric stat and a long add without overflow.
                // Converting back can fail, for example 250 + 10 on a byte stat; the failure is
                // logged and the stat stays as it was.
                decimal sum = Convert.ToDecimal(property.GetValue(stats)) + value;
                property.SetValue(stats, Convert.ChangeType(sum, property.PropertyType));
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is OverflowException)
            {
                Log.Warn($"AbStateService::AddStat -> cannot add {value} to {property.Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// Characters are counted again and sent their new parameters, mobs are only counted again,
        /// and other objects are left as they are.
        /// </summary>
        private static void Recalculate(GameObject owner)
        {
            if (owner is Character character)
            {
                StatService.Calculate(character);
                StatService.SendParameterUpdate(character);
            }
            else if (owner is MobInstance mob)
            {
                StatService.Calculate(mob);
            }
        }
    }
}
