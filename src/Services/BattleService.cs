/*
 * Resolves combat outcomes for characters and mobs. The damage and hit checks are rolls on the two
 * objects' stats. Die is the entry point on a kill: it marks the dead object, notifies clients and
 * clears its ab-states. It then applies the death EXP penalty to a character, or shares a mob's
 * EXP with the killer's nearby party. GainEXP scales EXP and calls LevelUp repeatedly while the
 * next threshold is met. LevelUp recalculates stats, refreshes the client, party and world server,
 * refills HP and SP or LP, and queues a save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Mobs;
using REDLib.Mathematics;
using REDLib.Networking.Messages.Structures.Battle;
using REDLib.Networking.Messages.Structures.Characters;
using REDLib.Networking.Messages.Structures.Local;
using REDLib.Platform;
using REDLib.Skills;
using REDLib.Threading;
using ZoneServer.Engines;

namespace ZoneServer.Services {
    /*
     * Purpose: Handles death, EXP gain and loss, level ups, bash damage, skill damage and hit rates.
     */
    internal static class BattleService {
        /// <summary>
        /// Picks the next basic-attack action code from a per-class list keyed by LastActionCode,
        /// chosen uniformly with Mathd.Rnd. It only reads LastActionCode and never stores the
        /// result. Where a table has codes 3 and 4, they lead to 4 and 5 with no random choice.
        /// Pathfinder always gets 0. An unlisted class, or a last code outside a class's table (for
        /// Psykeeper anything above 2), falls through to the final return 0.
        /// </summary>
        internal static byte GetActionCode(Character Character) {
            switch (Character.BaseClass) {
                case CharacterClass.Acrobat:
                    switch (Character.LastActionCode) {
                        case 0:
                            return new byte[] { 1, 2, 3 }[Mathd.Rnd.Next(3)];
                        case 1:
                            return new byte[] { 0, 2, 3 }[Mathd.Rnd.Next(3)];
                        case 2:
                            return new byte[] { 0, 1, 2, 3 }[Mathd.Rnd.Next(4)];
                        case 3:
                            return new byte[] { 4 }[Mathd.Rnd.Next(1)];
                        case 4:
                            return new byte[] { 5 }[Mathd.Rnd.Next(1)];
                        case 5:
                            return new byte[] { 0, 1, 2, 3 }[Mathd.Rnd.Next(4)];
                    }

                    break;
                case CharacterClass.Fury:
                    switch (Character.LastActionCode) {
                        case 0:
                            return new byte[] { 1, 2, 3 }[Mathd.Rnd.Next(3)];
                        case 1:
                            return new byte[] { 0, 2, 3 }[Mathd.Rnd.Next(3)];
                        case 2:
                            return new byte[] { 0, 1, 3 }[Mathd.Rnd.Next(3)];
                        case 3:
                            return new byte[] { 4 }[Mathd.Rnd.Next(1)];
                        case 4:
                            return new byte[] { 5 }[Mathd.Rnd.Next(1)];
                        case 5:
                            return new byte[] { 0, 1, 2, 3 }[Mathd.Rnd.Next(4)];
                    }

                    break;
                case CharacterClass.Mechanic:
                    switch (Character.LastActionCode) {
                        case 0:
                            return new byte[] { 1, 2, 3 }[Mathd.Rnd.Next(3)];
                        case 1:
                            return new byte[] { 0, 1, 2, 3 }[Mathd.Rnd.Next(4)];
                        case 2:
                            return new byte[] { 0, 1, 2, 3 }[Mathd.Rnd.Next(4)];
                        case 3:
                            return new byte[] { 4 }[Mathd.Rnd.Next(1)];
                        case 4:
                            return new byte[] { 5 }[Mathd.Rnd.Next(1)];
                        case 5:
                            return new byte[] { 0, 1, 2, 3 }[Mathd.Rnd.Next(4)];
                    }

                    break;
                case CharacterClass.Pathfinder: return 0;
                case CharacterClass.Psykeeper:
                    switch (Character.LastActionCode) {
                        case 0:
                            return new byte[] { 1, 2 }[Mathd.Rnd.Next(2)];
                        case 1:
                            return new byte[] { 0, 2 }[Mathd.Rnd.Next(2)];
                        case 2:
                            return new byte[] { 0, 1 }[Mathd.Rnd.Next(2)];
                    }

                    break;
                case CharacterClass.Runemaster:
                    switch (Character.LastActionCode) {
                        case 0:
                            return new byte[] { 0, 1, 2, 3, 5 }[Mathd.Rnd.Next(5)];
                        case 1:
                            return new byte[] { 0, 2, 3 }[Mathd.Rnd.Next(3)];
                        case 2:
                            return new byte[] { 0, 1, 3 }[Mathd.Rnd.Next(3)];
                        case 3:
                            return new byte[] { 4 }[Mathd.Rnd.Next(1)];
                        case 4:
                            return new byte[] { 5 }[Mathd.Rnd.Next(1)];
                        case 5:
                            return new byte[] { 0, 1, 2, 3 }[Mathd.Rnd.Next(4)];
                    }

                    break;
            }

            return 0;
        }

        /// <summary>
        /// Rolls a base hit between the attacker's min and max damage, with the critical bonuses
        /// added to both ends when isCrit. It scales that roll by (attacker level + 1) divided by
        /// the target's defence, END and shield combined. The division is done in double, so the
        /// ratio is not truncated.
        /// </summary>
        internal static int CalculateBashDamage(GameObject attacker, GameObject target,
            bool isCrit = false) {
            var attMin = (double) attacker.Stats.CurrentMinDmg
                                  + (isCrit ? attacker.Stats.CriticalMinDmg : 0);
            double attMax = attacker.Stats.CurrentMaxDmg
                            + (isCrit ? attacker.Stats.CriticalMaxDmg : 0);

            double attMinBst = attMin;
            var attMaxBst = attMax;

           
            // Example: min 100 and max 150 give Next(50) + 100, so a roll of 20 yields a base of
            // 120.
            var baseDmg = Mathd.Rnd.Next((int) (attMaxBst - attMinBst)) + attMinBst;

            double targFullDef = target.Stats.CurrentDef + target.Stats.CurrentEND
                                                         + target.Stats.CurrentShield;
            // The clamp keeps zero or negative defence from dividing by zero or flipping the
            // damage sign.
            if (targFullDef < 1) targFullDef = 1;

            // Example: level 49 against defence 50 gives a ratio of 1.0, so the damage equals the
            // base of 120; against defence 25 it doubles to 240. The int cast truncates the
            // result.
            return (int) (((attacker.Level + 1) / targFullDef) * baseDmg);
        }

        /// <summary>
        /// Uses the bash formula, but adds the skill's own min and max to the caster's. Physical
        /// hits use Def plus END with no shield; magical hits use the magical damage stats against
        /// MDef plus SPR. Any other hit type returns 0.
        /// </summary>
        internal static int CalculateSkillDamage(GameObject caster, GameObject target, ActiveSkillInstance skill,
            HitType hitType, bool isCrit = false) {
            double totalDamage = 0;

            if (hitType == HitType.Physical) {
                var minDmg = (double) caster.Stats.CurrentMinDmg + skill.Stats.CurrentMinDmg
                                                                 + (isCrit ? caster.Stats.CriticalMinDmg : 0);
                double maxDmg = caster.Stats.CurrentMaxDmg + skill.Stats.CurrentMaxDmg
                                + (isCrit ? caster.Stats.CriticalMaxDmg : 0);

                double minBst = 0;
                var maxBstCaster = 0;
                double minMin = minDmg + minBst;
                double maxMax = maxDmg + maxBstCaster;

                // Example: caster 100–150 plus skill 40–60 gives 140–210, so the roll is 140 plus
                // Next(70).
                var baseDmg = Mathd.Rnd.Next((int) (maxMax - minMin)) + minMin;

                var targFullDef = (double) target.Stats.CurrentDef + target.Stats.CurrentEND;
                if (targFullDef < 1) targFullDef = 1;

                return (int) (totalDamage = ((caster.Level + 1) / targFullDef) * baseDmg);
            }

            if (hitType == HitType.Magical) {
                var minMDmg = (double) caster.Stats.CurrentMinMDmg + skill.Stats.CurrentMinMDmg
                                                                   + (isCrit ? caster.Stats.CriticalMinMDmg : 0);
                double maxMDmg = caster.Stats.CurrentMaxMDmg + skill.Stats.CurrentMaxMDmg
                                 + (isCrit ? caster.Stats.CriticalMaxMDmg : 0);

                double minMBst = 0;
                var maxMBstCaster = 0;
                double minMMin = minMDmg + minMBst;
                double maxMMax = maxMDmg + maxMBstCaster;

                var baseMDmg = Mathd.Rnd.Next((int) (maxMMax - minMMin)) + minMMin;

                var targFullMDef = (double) target.Stats.CurrentMDef + target.Stats.CurrentSPR;
                if (targFullMDef < 1) targFullMDef = 1;

                return (int) (totalDamage = ((caster.Level + 1) / targFullMDef) * baseMDmg);
            }

            return (int) totalDamage;
        }

        /// <summary>
        /// Without a skill, the value passed to Mathd.Odds is aim over evasion times 85; aim 120
        /// against evasion 100 gives 102. With a skill, the caster-to-target level ratio scales
        /// PyHitRate or MaHitRate over 10; level 50 against 50 with a rate of 900 gives 90. Hit
        /// types other than physical or magical never hit.
        /// </summary>
        internal static bool HitRate(GameObject caster, GameObject target, HitType hitType, ActiveSkill activeSkill = null) {
            if (activeSkill == null)
                return Mathd.Odds((double) caster.Stats.CurrentAim
                    / target.Stats.CurrentEvasion * 850 / 10);
            if (hitType == HitType.Physical)
                return Mathd.Odds(caster.Level / (double) target.Level * activeSkill.PyHitRate / 10);
            return hitType == HitType.Magical &&
                   Mathd.Odds(((double) caster.Level) / target.Level * activeSkill.MaHitRate / 10);
        }

        /// <summary>
        /// Records the kill time and killer, then notifies everyone and applies the type-specific
        /// handling. The dead object's AI is told last, after any EXP and rewards.
        /// </summary>
        internal static void Die(GameObject Dead, GameObject Killer) {
            Dead.IsDead = true;
            Dead.KillTime = Time.Milliseconds();
            Dead.Killer = Killer;

            // Each selector is cast to Character, so only characters are expected to hold a
            // target. Each one gets an empty target info.
            Dead.ToSelectedBy(Object => {
                Object.Target = null;
                new PROTO_NC_BAT_TARGETINFO_CMD(0, null).Send((Character) Object);
            });

            new PROTO_NC_BAT_REALLYKILL_CMD(Dead, Killer).Broadcast(Dead);

            // Walks from the highest index down, so removals from AbStates during the loop cannot
            // shift entries still to visit.
            for (var i = Dead.AbStates.GetUpperBound(); i >= 0; i--)
                AbStateEngine.Remove(Dead.AbStates[i]);

            switch (Dead.Type) {
                case GameObjectType.Character:
                    // Empties the dead character's soul table and resets the killer's entry for it
                    // to 0, if the killer has one.
                    Dead.Souls.Clear();

                    if (Killer != null)
                        if (Killer.Souls.ContainsKey(Dead))
                            Killer.Souls[Dead] = 0;

                    new PROTO_NC_CHAR_DEADMENU_CMD(180, 50, REDLib.Battle.DeadMenuType.DeathOptions).Send((Character) Dead);

                    LoseEXPOnDeath((Character) Dead);
                    break;
                case GameObjectType.Mob:
                    // Only kills made by a character give EXP, license updates, titles and
                    // announcements.
                    if (Killer is Character) {
                        Character c = (Character) Killer;
                        // A party member counts only if visible and inside the mob's EXPRange
                        // circle around the corpse.
                        var partyMembers = c.VisiblePartyMembers?.Filter(x => {
                            if (x.Position.IsInCircle(Dead.Position.X, Dead.Position.Y, ((MobInstance) Dead).Mob.EXPRange))
                                return true;
                            return false;
                        });

                        if (partyMembers != null && partyMembers.Count > 0) {
                            double rate = 1;
                            // The bonus is in thousandths, keyed by member count. For example, two
                            // members in range with a value of 1200 give a rate of 1.2, so a 500
                            // EXP mob gives 600 to the killer and 600 to each member. Without an
                            // entry the rate stays 1.
                            if (Program.PartyBonusByMember.TryGetValue((byte) partyMembers.Count, out var percent))
                                rate = percent / 1000d;

                            LicenseService.Update(Killer as Character, (MobInstance) Dead);

                            // GainEXP still applies its own range check and level-difference
                            // scaling to each receiver.
                            GainEXP(Killer as Character, (long) (((MobInstance) Dead).Mob.EXP * rate), Dead);
                            for (var x = 0; x < partyMembers.Count; x++) {
                                LicenseService.Update(partyMembers[x], (MobInstance) Dead);

                                GainEXP(partyMembers[x], (long) (((MobInstance) Dead).Mob.EXP * rate), Dead);
                            }
                        } else {
                            LicenseService.Update(Killer as Character, (MobInstance) Dead);

                            GainEXP(Killer as Character, ((MobInstance) Dead).Mob.EXP, Dead);
                        }

                        CharacterTitleService.MobKill(Killer as Character, (MobInstance) Dead);

                        // Mobs listed in MobKillAnnounce send their notice ID to the world server.
                        if (Program.MobKillAnnounce.TryGetValue(((MobInstance) Dead).Mob.ID, out ushort noticeID))
                            new PROTO_NC_LOCAL_MOB_KILL_ANNOUNCE_CMD(noticeID).SendLocal(Program.ServerInstance.WMServer);
                    }

                    break;
            }

            Dead.AI?.OnDead(Killer);
        }

    

        /// <summary>
        /// A null Killed skips both the range check and the level-difference scaling. Once past the
        /// early exits, at least 1 EXP is always granted.
        /// </summary>
        internal static void GainEXP(Character Character, long EXP, GameObject Killed) {
            MobInstance mobInstance = Killed as MobInstance;


            if (mobInstance != null && Character.Position.DistanceTo(Killed.Position) > mobInstance.Mob.EXPRange) return;

            // A zero or negative EXP rate blocks gain entirely, even at the level limit.
            if (Character.Stats.EXPRate <= 0) return;

            // Characters at the level limit only gain 1 (one) EXP for any enemy defeated
            if (Character.Level >= Program.ChrCommon.LevelLimit) EXP = 1;

            var recalcVal = 1000;
            if (Killed != null) {
                var levelDiff = Character.Level - Killed.Level;
                // A level difference missing from the table is clamped to its smallest key when
                // negative and to its largest otherwise. For example, with keys −10 to 10, a
                // difference of 15 uses 10.
                if (!Program.EXPRecalculationByLevelDiff.ContainsKey(levelDiff))
                    levelDiff = levelDiff < 0
                        ? Program.EXPRecalculationByLevelDiff.OrderBy(x => x.Key).First().Key
                        : Program.EXPRecalculationByLevelDiff.OrderBy(x => x.Key).Last().Key;

                if (!Program.EXPRecalculationByLevelDiff.TryGetValue(levelDiff, out recalcVal))
                    recalcVal = 1000;
         }
            // Table values are thousandths. A value of 800 gives 0.8, so 500 EXP becomes 400, and
            // an EXPRate of 1.5 then makes it 600. Each step truncates and is floored at 1.
            var recalc = recalcVal / 1000d;
            EXP = Math.Max((long) (EXP * recalc), 1);

            EXP = (int) (EXP * Character.Stats.EXPRate);
            EXP = Math.Max(EXP, 1);

            Character.Stats.CurrentEXP += EXP;
            new PROTO_NC_BAT_EXPGAIN_CMD((int) EXP, Killed).Send(Character);

            // One large gain can raise several levels, up to LevelLimit. EXP is never reset, so
            // GetNextEXP values act as cumulative totals.
            while (Character.Level < Program.ChrCommon.LevelLimit && Character.Stats.CurrentEXP >= Program.ChrCommon.GetNextEXP(Character.Level))
                LevelUp(Character, Character.Level + 1, Killed);

            CharacterService.SaveLevelEXPFame(Character);
        }

        /// <summary>
        /// Characters with NoEXPLoss, or at or below LostExpLevel, lose nothing.
        /// </summary>
        internal static void LoseEXPOnDeath(Character Character) {
            if (Character.NoEXPLoss) return;

            if (Character.Level <= Program.ChrCommon.LostExpLevel) return;

            // GetNextEXP(level − 1) is the total at which the current level began, so the loss is
            // a tenth of the progress within this level and never drops the character a level.
            // Example: threshold 10000 and current 12345 give 234.5, which Math.Round's default
            // to-even rounding makes 234.
            var prevLvlEXP = Program.ChrCommon.GetNextEXP(Character.Level - 1);
            var lostEXP = (int) Math.Round((double) (Character.Stats.CurrentEXP - prevLvlEXP) * 0.1);
            // The clamp stops EXP below the threshold from turning into a gain; a zero loss sends
            // and saves nothing.
            lostEXP = Math.Max(lostEXP, 0);

            if (lostEXP == 0) return;

            Character.Stats.CurrentEXP -= lostEXP;
            new PROTO_NC_BAT_EXPLOST_CMD(lostEXP).Send(Character);

            CharacterService.SaveLevelEXPFame(Character);
        }

        /// <summary>
        /// Sets the level directly, cast to byte, so a command can jump or lower it. FromCommand
        /// bypasses the level-limit check, the free stat point, and the 100 fame with its gain
        /// notice.
        /// </summary>
        internal static void LevelUp(Character Character, int Level, GameObject Killed, bool FromCommand = false) {
            if (Character.Level >= Program.ChrCommon.LevelLimit && !FromCommand) return;

            Character.Level = (byte) Level;
            if (!FromCommand) Character.FreeStatPoints++;
            if (!FromCommand) Character.Fame += 100;

            // Stats are recalculated before any packet is sent, so every message carries the new
            // maxima.
            StatService.Calculate(Character);

            new PROTO_NC_LOCAL_CHAR_LEVELUP_CMD(Character.Name, Character.Level).SendLocal(Program.ServerInstance.WMServer);
            new PROTO_NC_BAT_LEVELUP_CMD(Character, Killed, Program.ChrCommon).Send(Character);
            new PROTO_NC_CHAR_STAT_REMAINPOINT_CMD(Character).Send(Character);
            if (!FromCommand) new PROTO_NC_BAT_FAMEGAIN_CMD(100).Send(Character);
            new PROTO_NC_CHAR_FAMECHANGE_CMD(Character.Fame).Send(Character);
            new REDLib.Networking.Messages.Structures.Gamble.PROTO_NC_GAMBLE_EXCHANGECOIN_CHANGE_CMD(Character.GambleCoin).Send(Character);

            new PROTO_NC_BAT_SUMEONELEVELUP_CMD(Character, Killed).Broadcast(Character, Character.Client);

            // The party member record is updated and sent to the party on the same map.
            if (Character.PartyMember != null) {
                Character.PartyMember.Level = (byte) Level;
                Character.PartyMember.CurrentMaxHP = Character.Stats.CurrentMaxHP;
                Character.PartyMember.CurrentMaxSP = Character.Stats.CurrentMaxSP;
                Character.PartyMember.CurrentMaxLP = Character.Stats.CurrentMaxLP;

                new REDLib.Networking.Messages.Structures.Party.PROTO_NC_PARTY_MEMBERINFORM_CMD(1,
                        Character.PartyMember)
                    .Broadcast(Character.Party, true, Character.Position.Map, Character.PartyMember);
                new REDLib.Networking.Messages.Structures.Party.PROTO_NC_PARTY_MEMBERCLASS_CMD(1, Character.PartyMember, true)
                    .Broadcast(Character.Party, true, Character.Position.Map, Character.PartyMember);
            }

            CharacterTitleService.LevelUp(Character);

            StatService.SendParameterUpdate(Character, null, 99, REDLib.GameObjects.StatType.HP, REDLib.GameObjects.StatType.SP, REDLib.GameObjects.StatType.LP, REDLib.GameObjects.StatType.STR, REDLib.GameObjects.StatType.END, REDLib.GameObjects.StatType.DEX,
                REDLib.GameObjects.StatType.INT, REDLib.GameObjects.StatType.SPR, REDLib.GameObjects.StatType.MinDmg, REDLib.GameObjects.StatType.MaxDmg, REDLib.GameObjects.StatType.Def, REDLib.GameObjects.StatType.Aim, REDLib.GameObjects.StatType.MinMDmg, REDLib.GameObjects.StatType.MaxMDmg, REDLib.GameObjects.StatType.MDef);

            // HP is refilled to the new maximum, and Runemasters refill LP instead of SP.
            CharacterService.ChangeHP(Character, Character.Stats.CurrentMaxHP);
            if (Character.BaseClass == CharacterClass.Runemaster)
                CharacterService.ChangeLP(Character, Character.Stats.CurrentMaxLP);
            else
                CharacterService.ChangeSP(Character, Character.Stats.CurrentMaxSP);

            // Defer this
            CharacterService.QueueSave(Character, CharacterService.SaveCharacter);
        }

        /// <summary>
        /// Routes an HP change to the character or mob service; other object types are ignored.
        /// </summary>
        internal static void ChangeHP(GameObject Object, int Value) {
            switch (Object.Type) {
                case GameObjectType.Character:
                    CharacterService.ChangeHP(Object as Character, Value);
                    break;
                case GameObjectType.Mob:
                    MobService.ChangeHP(Object as MobInstance, Value);
                    break;
            }
        }
    }
}
