/*
 * Recomputes the derived combat stats of characters, item instances, mobs and active skills, and
 * tells a player's client which values changed. Character recalculation first refreshes each
 * equipped item through the item overload, then adds the item values into the character's bonus
 * fields. It then loads the parameter row for the character's class and level and combines row
 * values, free-point scaling and bonuses into the Current fields. Last, it lets every ab-state and
 * charged buff run. SendParameterUpdate and GetStat only read those Current fields and the free
 * points, so they show fresh values only after Calculate has run for the character.
 * SendParameterUpdate also lowers HP, SP and LP to any new maximum before sending.
 */
using REDLib.Collections;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Mobs;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Battle;
using REDLib.Networking.Messages.Structures.Characters;
using System;
using System.Linq;
using ZoneServer.Services;

namespace ZoneServer.Services
{
    internal static class StatService
    {

        #region Private

        /// <summary>
        /// Rebuilds every derived stat of a character from scratch. It follows this order: zero the
        /// accumulators, add up the equipment, set speeds and attack speed, load the class/level
        /// row, derive the base values from that row and the free points, apply the percentage
        /// scaling from free points, sum base and bonus, then run the ab-states. If the class or
        /// its level row cannot be found, the method returns after the speed step. In that case the
        /// bonus fields already hold the new equipment totals, but the Current attribute, HP/SP/LP
        /// and damage/defense fields keep their previous values.
        /// </summary>
        internal static void Calculate(Character Character)
        {
            // Every field zeroed here is then increased with +=, either in the equipment loop or
            // later. Without this reset, each call would add the same equipment a second time.
            Character.Stats.BonusMinDmg = 0;
            Character.Stats.BonusMaxDmg = 0;
            Character.Stats.CriticalMinDmg = 0;
            Character.Stats.CriticalMaxDmg = 0;
            Character.Stats.BonusDef = 0;
            Character.Stats.BonusEvasion = 0;
            Character.Stats.BonusAim = 0;
            Character.Stats.BonusMinMDmg = 0;
            Character.Stats.BonusMaxMDmg = 0;
            Character.Stats.CriticalMinMDmg = 0;
            Character.Stats.CriticalMaxMDmg = 0;
            Character.Stats.BonusMDef = 0;
            Character.Stats.BonusSTR = 0;
            Character.Stats.BonusEND = 0;
            Character.Stats.BonusDEX = 0;
            Character.Stats.BonusINT = 0;
            Character.Stats.BonusSPR = 0;
            Character.Stats.BonusMaxHP = 0;
            Character.Stats.BonusMaxSP = 0;
            Character.Stats.BonusMaxLP = 0;
            // Block and critical rate start from zero and receive only item values. The free-point
            // percentages further down scale that item total, so a character with no block-rate
            // gear keeps a block rate of 0 whatever its FreeEND.
            Character.Stats.BlockRate = 0;
            Character.Stats.CriticalRate = 0;
            Character.Stats.BonusIllnessResistance = 0;
            Character.Stats.BonusDiseaseResistance = 0;
            Character.Stats.BonusCurseResistance = 0;
            Character.Stats.BonusStunResistance = 0;
            Character.Stats.BonusWalkSpeed = 0;
            Character.Stats.BonusRunSpeed = 0;
            Character.Stats.CurrentMinHP = 0;

            Character.Stats.BonusDmgRate = 0;
            Character.Stats.BonusMDmgRate = 0;
            Character.Stats.BonusDefRate = 0;
            Character.Stats.BonusMDefRate = 0;

            // The item is recalculated before its values are read, so its upgrade bonus matches
            // its current upgrade count. Each stat adds the template value (Item.Item.Stats) plus
            // the instance bonus (Item.Stats). For example, a template BaseMinDmg of 20 with an
            // Offensive upgrade value of 6 adds 26 to BonusMinDmg.
            foreach (ItemInstance Item in Character.GetInventory(InventoryType.Equipped).Items)
            {
                Calculate(Item);
                Character.Stats.BonusMinDmg += Item.Item.Stats.BaseMinDmg + Item.Stats.BonusMinDmg;
                Character.Stats.BonusMaxDmg += Item.Item.Stats.BaseMaxDmg + Item.Stats.BonusMaxDmg;
                Character.Stats.CriticalMinDmg += Item.Item.Stats.CriticalMinDmg + Item.Stats.CriticalMinDmg;
                Character.Stats.CriticalMaxDmg += Item.Item.Stats.CriticalMaxDmg + Item.Stats.CriticalMaxDmg;
                Character.Stats.BonusDef += Item.Item.Stats.BaseDef + Item.Stats.BonusDef;
                Character.Stats.BonusEvasion += Item.Item.Stats.BaseEvasion + Item.Stats.BonusEvasion;
                Character.Stats.BonusAim += Item.Item.Stats.BaseAim + Item.Stats.BonusAim;
                Character.Stats.BonusMinMDmg += Item.Item.Stats.BaseMinMDmg + Item.Stats.BonusMinMDmg;
                Character.Stats.BonusMaxMDmg += Item.Item.Stats.BaseMaxMDmg + Item.Stats.BonusMaxMDmg;
                Character.Stats.CriticalMinMDmg += Item.Item.Stats.CriticalMinMDmg + Item.Stats.CriticalMinMDmg;
                Character.Stats.CriticalMaxMDmg += Item.Item.Stats.CriticalMaxMDmg + Item.Stats.CriticalMaxMDmg;
                Character.Stats.BonusMDef += Item.Item.Stats.BaseMDef + Item.Stats.BonusMDef;
                Character.Stats.BonusSTR += Item.Item.Stats.BaseSTR + Item.Stats.BonusSTR;
                Character.Stats.BonusEND += Item.Item.Stats.BaseEND + Item.Stats.BonusEND;
                Character.Stats.BonusDEX += Item.Item.Stats.BaseDEX + Item.Stats.BonusDEX;
                Character.Stats.BonusINT += Item.Item.Stats.BaseINT + Item.Stats.BonusINT;
                Character.Stats.BonusSPR += Item.Item.Stats.BaseSPR + Item.Stats.BonusSPR;
                Character.Stats.BonusMaxHP += Item.Item.Stats.BaseMaxHP + Item.Stats.BonusMaxHP;
                Character.Stats.BonusMaxSP += Item.Item.Stats.BaseMaxSP + Item.Stats.BonusMaxSP;
                Character.Stats.BonusMaxLP += Item.Item.Stats.BaseMaxLP + Item.Stats.BonusMaxLP;
                Character.Stats.CriticalRate += Item.Item.Stats.CriticalRate + Item.Stats.CriticalRate;
                Character.Stats.BlockRate += Item.Item.Stats.BlockRate + Item.Stats.BlockRate;
                Character.Stats.BonusIllnessResistance += Item.Item.Stats.BaseIllnessResistance + Item.Stats.BonusIllnessResistance;
                Character.Stats.BonusDiseaseResistance += Item.Item.Stats.BaseDiseaseResistance + Item.Stats.BonusDiseaseResistance;
                Character.Stats.BonusCurseResistance += Item.Item.Stats.BaseCurseResistance + Item.Stats.BonusCurseResistance;
                Character.Stats.BonusStunResistance += Item.Item.Stats.BaseStunResistance + Item.Stats.BonusStunResistance;
            }

            // The speed bonuses were just zeroed and nothing above adds to them, so here the
            // speeds equal the common character values.
            Character.Stats.CurrentWalkSpeed = Program.ChrCommon.WalkSpeed + Character.Stats.BonusWalkSpeed;
            Character.Stats.CurrentRunSpeed = Program.ChrCommon.RunSpeed + Character.Stats.BonusRunSpeed;

            if (Character.Mount != null)
            {
                // The mount's mover speed acts as a scale in thousandths of the rider's speed. For
                // example, a rider run speed of 100 with a mover RunSpeed of 1500 gives 150.
                // Dividing by 1000.0 keeps the fraction until the final int cast, which truncates.
                Character.Mount.Stats.CurrentRunSpeed = (int)(Character.Stats.CurrentRunSpeed * (Character.Mount.Mover.RunSpeed / 1000.0));
                Character.Mount.Stats.CurrentWalkSpeed = (int)(Character.Stats.CurrentWalkSpeed * (Character.Mount.Mover.WalkSpeed / 1000.0));
            }

            // This is the default when no matching weapon is equipped. Either branch below
            // replaces it with the weapon's own attack speed.
            Character.Stats.CurrentAttackSpeed = Program.ChrCommon.AttackSpeed + Character.Stats.BonusAttackSpeed;

            ItemInstance RHWeapon = Character.GetInventory(InventoryType.Equipped).GetItem((byte)EquippedPosition.RHWeapon);
            ItemInstance LHWeapon = Character.GetInventory(InventoryType.Equipped).GetItem((byte)EquippedPosition.LHWeapon);

            // Every class except Bullet takes its attack speed from the right-hand weapon slot.
            // Bullet takes it from the left-hand slot. A Bullet with only a right-hand weapon, or
            // any other class with only a left-hand one, keeps the default.
            if (RHWeapon != null && Character.BaseClass != CharacterClass.Bullet)
            {
                Character.Stats.CurrentAttackSpeed = RHWeapon.Item.Stats.BaseAttackSpeed + Character.Stats.BonusAttackSpeed;
            }
            else if (LHWeapon != null && Character.BaseClass == CharacterClass.Bullet)
            {
                Character.Stats.CurrentAttackSpeed = LHWeapon.Item.Stats.BaseAttackSpeed + Character.Stats.BonusAttackSpeed;
            }

            // Without a chart for the class, nothing below runs. See the method comment for which
            // fields stay stale in that case.
            if (!Program.ParamServer.TryGetValue(Character.Class, out var Chart))
            {
                return;
            }

            // A level that has no row of its own uses the row with the largest level key in the
            // chart. For example, a level above the chart's top row gets the stats of that top
            // row.
            if (!Chart.TryGetValue(Character.Level, out var Param))
            {
                if (!Chart.TryGetValue(Chart.Keys.Max(), out Param))
                {
                    return;
                }
            }

            // The chosen row is stored on the character, and every Current value below is built on
            // it.
            Character.Parameters = Param;

            // Every free END point and every equipment END point adds 5 max HP; SPR does the same
            // for SP. Example: MaxHP 500, item MaxHP 40, FreeEND 10, BonusEND 4 gives 500 + 40 +
            // 50 + 20 = 610.
            Character.Stats.CurrentMaxHP = Character.Parameters.MaxHP + Character.Stats.BonusMaxHP + Character.Stats.FreeEND * 5 + Character.Stats.BonusEND * 5;
            Character.Stats.CurrentMaxSP = Character.Parameters.MaxSP + Character.Stats.BonusMaxSP + Character.Stats.FreeSPR * 5 + Character.Stats.BonusSPR * 5;
            // LP and the stone counts get no attribute scaling, only the row value plus bonus.
            Character.Stats.CurrentMaxLP = Character.Parameters.MaxLP + Character.Stats.BonusMaxLP;
            Character.Stats.CurrentMaxHPStones = Character.Parameters.MaxHPStones + Character.Stats.BonusMaxHPStones;
            Character.Stats.CurrentMaxSPStones = Character.Parameters.MaxSPStones + Character.Stats.BonusMaxSPStones;
            // The displayed attributes are the row value plus equipment only. Free points do not
            // raise them; they act only through the derived stats below.
            Character.Stats.CurrentSTR = Character.Parameters.STR + Character.Stats.BonusSTR;
            Character.Stats.CurrentEND = Character.Parameters.END + Character.Stats.BonusEND;
            Character.Stats.CurrentDEX = Character.Parameters.DEX + Character.Stats.BonusDEX;
            Character.Stats.CurrentINT = Character.Parameters.INT + Character.Stats.BonusINT;
            Character.Stats.CurrentSPR = Character.Parameters.SPR + Character.Stats.BonusSPR;
            Character.Stats.CurrentIllnessResistance = Character.Parameters.IllnessResistance + Character.Stats.BonusIllnessResistance;
            Character.Stats.CurrentDiseaseResistance = Character.Parameters.DiseaseResistance + Character.Stats.BonusDiseaseResistance;
            Character.Stats.CurrentCurseResistance = Character.Parameters.CurseResistance + Character.Stats.BonusCurseResistance;
            Character.Stats.CurrentStunResistance = Character.Parameters.StunResistance + Character.Stats.BonusStunResistance;

            // Free STR adds 1.2 damage per point, rounded up. For example, row STR 30 with FreeSTR
            // 7 gives 30 + ceil(8.4) = 39 for both min and max. These free-point terms produce the
            // same numbers GetStat reports for FreeSTR, FreeEND, FreeINT and FreeSPR.
            Character.Stats.BaseMinDmg = (Character.Parameters.STR + (int)Math.Ceiling((Character.Stats.FreeSTR * 1.2)));
            Character.Stats.BaseMaxDmg = (Character.Parameters.STR + (int)Math.Ceiling((Character.Stats.FreeSTR * 1.2)));
            // END and SPR free points count half for defense, rounded up. For example, FreeEND 7
            // adds ceil(3.5) = 4.
            Character.Stats.BaseDef = (Character.Parameters.END + (int)Math.Ceiling((Character.Stats.FreeEND * 0.5)));
            // Evasion and aim start at raw DEX. Free DEX affects them only as the percentage
            // applied a few steps later.
            Character.Stats.BaseEvasion = Character.Parameters.DEX;
            Character.Stats.BaseAim = Character.Parameters.DEX;
            Character.Stats.BaseMinMDmg = (Character.Parameters.INT + (int)Math.Ceiling((Character.Stats.FreeINT * 1.2)));
            Character.Stats.BaseMaxMDmg = (Character.Parameters.INT + (int)Math.Ceiling((Character.Stats.FreeINT * 1.2)));
            Character.Stats.BaseMDef = (Character.Parameters.SPR + (int)Math.Ceiling((Character.Stats.FreeSPR * 0.5)));

            // Equipment attributes convert one to one into the matching bonus stat, on top of the
            // item's direct values summed earlier. For example, an item with +5 STR raises
            // CurrentSTR by 5 and both damage bounds by 5.
            Character.Stats.BonusMinDmg += Character.Stats.BonusSTR;
            Character.Stats.BonusMaxDmg += Character.Stats.BonusSTR;
            Character.Stats.BonusDef += Character.Stats.BonusEND;
            Character.Stats.BonusEvasion += Character.Stats.BonusDEX;
            Character.Stats.BonusAim += Character.Stats.BonusDEX;
            Character.Stats.BonusMinMDmg += Character.Stats.BonusINT;
            Character.Stats.BonusMaxMDmg += Character.Stats.BonusINT;
            Character.Stats.BonusMDef += Character.Stats.BonusSPR;

            // Block rate grows by 0.1% per free END point up to 50 points (5%), then by 0.05% per
            // point beyond that. The two branches agree at 50. For example, FreeEND 60 gives 0.05
            // + 10 × 0.0005 = 0.055, so an item block rate of 200 becomes 211. The factor is
            // computed as a double and converted to decimal before multiplying.
            if (Character.Stats.FreeEND <= 50)
            {
                decimal val1 = (decimal)(Character.Stats.FreeEND * 0.001);
                Character.Stats.BlockRate += val1 * Character.Stats.BlockRate;
            }
            else if (Character.Stats.FreeEND > 50)
            {
                double val1 = (Character.Stats.FreeEND - 50) * 0.0005;
                decimal pctop = (decimal)(0.05 + val1);
                Character.Stats.BlockRate += pctop * Character.Stats.BlockRate;
            }

            // Only the DEX-based BaseEvasion is scaled here, not the equipment bonus. The factor
            // is 0.2% per free DEX point up to 50 (10%), then 0.1% per point. The result is
            // rounded up. For example, BaseEvasion 40 with FreeDEX 20 gives ceil(0.04 × 40) = 2,
            // for 42. GetStat's WastingRate reports the same factor in thousandths.
            if (Character.Stats.FreeDEX <= 50)
            {
                double val1 = Character.Stats.FreeDEX * 0.002;
                Character.Stats.BaseEvasion += (int)(Math.Ceiling(val1 * Character.Stats.BaseEvasion));
            }
            else if (Character.Stats.FreeDEX > 50)
            {
                double val1 = (Character.Stats.FreeDEX - 50) * 0.001;
                double pctop = 0.1 + val1;
                Character.Stats.BaseEvasion += (int)(Math.Ceiling(pctop * Character.Stats.BaseEvasion));
            }
            // Aim scaling has three segments: 0.3% per point up to 33, then 9.9% plus 0.2% per
            // point up to 67, then 23.3% plus 0.1% per point. For example, FreeDEX 40 gives 0.099
            // + 7 × 0.002 = 0.113. GetStat's CalRate reports the same figure as 113.
            if (Character.Stats.FreeDEX <= 33)
            {
                double val1 = Character.Stats.FreeDEX * 0.003;
                Character.Stats.BaseAim += (int)Math.Ceiling(val1 * Character.Stats.BaseAim);
            }
            else if (Character.Stats.FreeDEX <= 67)
            {
                double val1 = (Character.Stats.FreeDEX - 33) * 0.002;
                double pctop = 0.099 + val1;
                Character.Stats.BaseAim += (int)Math.Ceiling(pctop * Character.Stats.BaseAim);
            }
            else if (Character.Stats.FreeDEX > 67)
            {
                double val1 = (Character.Stats.FreeDEX - 67) * 0.001;
                double pctop = 0.233 + val1;
                Character.Stats.BaseAim += (int)Math.Ceiling(pctop * Character.Stats.BaseAim);
            }

            // Critical rate scales in three segments: 0.2% per free SPR point up to 25 (5%), then
            // 5% plus 0.1% per point up to 61, then 11.1% plus 0.05% per point. For example,
            // FreeSPR 70 gives 0.111 + 9 × 0.0005 = 0.1155. GetStat's ScoreRate mirrors this in
            // thousandths.
            if (Character.Stats.FreeSPR <= 25)
            {
                decimal val1 = (decimal)(Character.Stats.FreeSPR * 0.002);
                Character.Stats.CriticalRate += val1 * Character.Stats.CriticalRate;
            }
            else if (Character.Stats.FreeSPR <= 61)
            {
                double val1 = (Character.Stats.FreeSPR - 25) * 0.001;
                decimal pctop = (decimal)(0.05 + val1);
                Character.Stats.CriticalRate += pctop * Character.Stats.CriticalRate;
            }
            else if (Character.Stats.FreeSPR > 61)
            {
                double val1 = (Character.Stats.FreeSPR - 61) * 0.0005;
                decimal pctop = (decimal)(0.111 + val1);
                Character.Stats.CriticalRate += pctop * Character.Stats.CriticalRate;
            }

            // Each final value is base plus bonus. Base holds the row value, the free-point terms
            // and, for evasion and aim, the DEX percentage. Bonus holds equipment values plus
            // equipment attributes.
            Character.Stats.CurrentMinDmg = Character.Stats.BaseMinDmg + Character.Stats.BonusMinDmg;
            Character.Stats.CurrentMaxDmg = Character.Stats.BaseMaxDmg + Character.Stats.BonusMaxDmg;
            Character.Stats.CurrentDef = Character.Stats.BaseDef + Character.Stats.BonusDef;
            Character.Stats.CurrentEvasion = Character.Stats.BaseEvasion + Character.Stats.BonusEvasion;
            Character.Stats.CurrentAim = Character.Stats.BaseAim + Character.Stats.BonusAim;
            Character.Stats.CurrentMinMDmg = Character.Stats.BaseMinMDmg + Character.Stats.BonusMinMDmg;
            Character.Stats.CurrentMaxMDmg = Character.Stats.BaseMaxMDmg + Character.Stats.BonusMaxMDmg;
            Character.Stats.CurrentMDef = Character.Stats.BaseMDef + Character.Stats.BonusMDef;

            // These run only after every Current value has been rebuilt, so nothing in the steps
            // above overwrites what they set. Walking from the upper bound down to 0 keeps the
            // indices still to be visited valid if a call removes the current entry.
            for (int i = Character.AbStates.GetUpperBound(); i >= 0; i--)
            {
                AbStateService.Calculate(Character.AbStates[i]);
            }

            // Charged buffs go through the same per-state calculation as ab-states, in the same
            // reverse order.
            for (int i = Character.ChargedBuffs.GetUpperBound(); i >= 0; i--)
            {
                AbStateService.Calculate(Character.ChargedBuffs[i]);
            }
        }

        /// <summary>
        /// Refreshes one item instance's upgrade bonuses and Current values. Only the six damage
        /// and defense bonuses are reset; evasion and aim bonuses keep whatever value the instance
        /// already holds. A factor not listed in the switch adds nothing.
        /// </summary>
        internal static void Calculate(ItemInstance Item)
        {
            Item.Stats.BonusMinDmg = 0;
            Item.Stats.BonusMaxDmg = 0;
            Item.Stats.BonusDef = 0;
            Item.Stats.BonusMinMDmg = 0;
            Item.Stats.BonusMaxMDmg = 0;
            Item.Stats.BonusMDef = 0;

            if (Item.Upgrades > 0)
            {
                // The upgrade table is indexed directly by the upgrade count. With 4 upgrades,
                // Values[4] is used. Because of the guard above, Values[0] is never read here.
                short Upgrade = Item.Item.UpgradeGroup.Values[Item.Upgrades];

                switch (Item.Item.UpgradeGroup.UpFactor)
                {
                    // Defensive and MagicDefense add the value once to a single defense stat.
                    // Offensive and MagicalOffense add it to both bounds of their damage range.
                    case UpFactor.Defensive:
                        Item.Stats.BonusDef += Upgrade;
                        break;
                    case UpFactor.Offensive:
                        Item.Stats.BonusMinDmg += Upgrade;
                        Item.Stats.BonusMaxDmg += Upgrade;
                        break;
                    case UpFactor.MagicDefense:
                        Item.Stats.BonusMDef += Upgrade;
                        break;
                    case UpFactor.MagicalOffense:
                        Item.Stats.BonusMinMDmg += Upgrade;
                        Item.Stats.BonusMaxMDmg += Upgrade;
                        break;
                    // OffDef adds the full value to both bounds of physical and of magical damage,
                    // and nothing to either defense.
                    case UpFactor.OffDef:
                        Item.Stats.BonusMinDmg += Upgrade;
                        Item.Stats.BonusMaxDmg += Upgrade;
                        Item.Stats.BonusMinMDmg += Upgrade;
                        Item.Stats.BonusMaxMDmg += Upgrade;
                        break;
                }
            }

            // Character Calculate sums the template base and the instance bonus itself and does
            // not read these Current fields. SendParameterUpdate does read them to decide which
            // stats to resend after an item change.
            Item.Stats.CurrentMinDmg = Item.Item.Stats.BaseMinDmg + Item.Stats.BonusMinDmg;
            Item.Stats.CurrentMaxDmg = Item.Item.Stats.BaseMaxDmg + Item.Stats.BonusMaxDmg;
            Item.Stats.CurrentDef = Item.Item.Stats.BaseDef + Item.Stats.BonusDef;
            Item.Stats.CurrentEvasion = Item.Item.Stats.BaseEvasion + Item.Stats.BonusEvasion;
            Item.Stats.CurrentAim = Item.Item.Stats.BaseAim + Item.Stats.BonusAim;
            Item.Stats.CurrentMinMDmg = Item.Item.Stats.BaseMinMDmg + Item.Stats.BonusMinMDmg;
            Item.Stats.CurrentMaxMDmg = Item.Item.Stats.BaseMaxMDmg + Item.Stats.BonusMaxMDmg;
            Item.Stats.CurrentMDef = Item.Item.Stats.BaseMDef + Item.Stats.BonusMDef;
        }

        /// <summary>
        /// Same shape as the character calculation, but with no equipment, free points or parameter
        /// chart. Every base comes from the mob template's attributes. Because the bonus attributes
        /// are zeroed at the top, their additions below contribute nothing at this point, so each
        /// Current value equals the value derived from the template. The mob's ab-states then run
        /// last, in reverse order, as for characters.
        /// </summary>
        internal static void Calculate(MobInstance Mob)
        {
            Mob.Stats.BonusMinDmg = 0;
            Mob.Stats.BonusMaxDmg = 0;
            Mob.Stats.BonusDef = 0;
            Mob.Stats.BonusEvasion = 0;
            Mob.Stats.BonusAim = 0;
            Mob.Stats.BonusMinMDmg = 0;
            Mob.Stats.BonusMaxMDmg = 0;
            Mob.Stats.BonusMDef = 0;
            Mob.Stats.BonusMaxHP = 0;
            Mob.Stats.BonusMaxSP = 0;
            Mob.Stats.BonusSTR = 0;
            Mob.Stats.BonusEND = 0;
            Mob.Stats.BonusDEX = 0;
            Mob.Stats.BonusINT = 0;
            Mob.Stats.BonusSPR = 0;
            Mob.Stats.CriticalRate = 0;
            Mob.Stats.BonusWalkSpeed = 0;
            Mob.Stats.BonusRunSpeed = 0;

            Mob.Stats.CurrentMaxHP = Mob.Mob.Stats.BaseMaxHP + Mob.Stats.BonusMaxHP;
            Mob.Stats.CurrentMaxSP = Mob.Mob.Stats.BaseMaxSP + Mob.Stats.BonusMaxSP;
            Mob.Stats.CurrentWalkSpeed = Mob.Mob.Stats.BaseWalkSpeed + Mob.Stats.BonusWalkSpeed;
            Mob.Stats.CurrentRunSpeed = Mob.Mob.Stats.BaseRunSpeed + Mob.Stats.BonusRunSpeed;

            // Both damage bounds come from the same attribute, so before any ab-state runs, a
            // mob's minimum and maximum damage are equal. The same holds for magical damage from
            // INT.
            Mob.Stats.BaseMinDmg = Mob.Mob.Stats.BaseSTR;
            Mob.Stats.BaseMaxDmg = Mob.Mob.Stats.BaseSTR;
            Mob.Stats.BaseDef = Mob.Mob.Stats.BaseEND;
            Mob.Stats.BaseEvasion = Mob.Mob.Stats.BaseDEX;
            Mob.Stats.BaseAim = Mob.Mob.Stats.BaseDEX;
            Mob.Stats.BaseMinMDmg = Mob.Mob.Stats.BaseINT;
            Mob.Stats.BaseMaxMDmg = Mob.Mob.Stats.BaseINT;
            Mob.Stats.BaseMDef = Mob.Mob.Stats.BaseSPR;

            Mob.Stats.BonusMinDmg += Mob.Stats.BonusSTR;
            Mob.Stats.BonusMaxDmg += Mob.Stats.BonusSTR;
            Mob.Stats.BonusDef += Mob.Stats.BonusEND;
            Mob.Stats.BonusEvasion += Mob.Stats.BonusDEX;
            Mob.Stats.BonusAim += Mob.Stats.BonusDEX;
            Mob.Stats.BonusMinMDmg += Mob.Stats.BonusINT;
            Mob.Stats.BonusMaxMDmg += Mob.Stats.BonusINT;
            Mob.Stats.BonusMDef += Mob.Stats.BonusSPR;

            Mob.Stats.CurrentMinDmg = Mob.Stats.BaseMinDmg + Mob.Stats.BonusMinDmg;
            Mob.Stats.CurrentMaxDmg = Mob.Stats.BaseMaxDmg + Mob.Stats.BonusMaxDmg;
            Mob.Stats.CurrentDef = Mob.Stats.BaseDef + Mob.Stats.BonusDef;
            Mob.Stats.CurrentEvasion = Mob.Stats.BaseEvasion + Mob.Stats.BonusEvasion;
            Mob.Stats.CurrentAim = Mob.Stats.BaseAim + Mob.Stats.BonusAim;
            Mob.Stats.CurrentMinMDmg = Mob.Stats.BaseMinMDmg + Mob.Stats.BonusMinMDmg;
            Mob.Stats.CurrentMaxMDmg = Mob.Stats.BaseMaxMDmg + Mob.Stats.BonusMaxMDmg;
            Mob.Stats.CurrentMDef = Mob.Stats.BaseMDef + Mob.Stats.BonusMDef;

            for (int i = Mob.AbStates.GetUpperBound(); i >= 0; i--)
            {
                AbStateService.Calculate(Mob.AbStates[i]);
            }
        }

        /// <summary>
        /// The bonuses are zeroed and nothing adds to them here, so each Current value equals the
        /// chosen base. The base comes from the skill template when ActiveSkill is set. Otherwise
        /// it comes from the instance's own Base fields.
        /// </summary>
        internal static void Calculate(REDLib.Skills.ActiveSkillInstance Skill)
        {
            Skill.Stats.BonusMinDmg = 0;
            Skill.Stats.BonusMaxDmg = 0;
            Skill.Stats.BonusDef = 0;
            Skill.Stats.BonusEvasion = 0;
            Skill.Stats.BonusAim = 0;
            Skill.Stats.BonusMinMDmg = 0;
            Skill.Stats.BonusMaxMDmg = 0;
            Skill.Stats.BonusMDef = 0;

            if (Skill.ActiveSkill == null)
            {
                Skill.Stats.CurrentMinDmg = Skill.Stats.BaseMinDmg + Skill.Stats.BonusMinDmg;
                Skill.Stats.CurrentMaxDmg = Skill.Stats.BaseMaxDmg + Skill.Stats.BonusMaxDmg;
                Skill.Stats.CurrentDef = Skill.Stats.BaseDef + Skill.Stats.BonusDef;
                Skill.Stats.CurrentEvasion = Skill.Stats.BaseEvasion + Skill.Stats.BonusEvasion;
                Skill.Stats.CurrentAim = Skill.Stats.BaseAim + Skill.Stats.BonusAim;
                Skill.Stats.CurrentMinMDmg = Skill.Stats.BaseMinMDmg + Skill.Stats.BonusMinMDmg;
                Skill.Stats.CurrentMaxMDmg = Skill.Stats.BaseMaxMDmg + Skill.Stats.BonusMaxMDmg;
                Skill.Stats.CurrentMDef = Skill.Stats.BaseMDef + Skill.Stats.BonusMDef;
            }
            else
            {
                Skill.Stats.CurrentMinDmg = Skill.ActiveSkill.Stats.BaseMinDmg + Skill.Stats.BonusMinDmg;
                Skill.Stats.CurrentMaxDmg = Skill.ActiveSkill.Stats.BaseMaxDmg + Skill.Stats.BonusMaxDmg;
                Skill.Stats.CurrentDef = Skill.ActiveSkill.Stats.BaseDef + Skill.Stats.BonusDef;
                Skill.Stats.CurrentEvasion = Skill.ActiveSkill.Stats.BaseEvasion + Skill.Stats.BonusEvasion;
                Skill.Stats.CurrentAim = Skill.ActiveSkill.Stats.BaseAim + Skill.Stats.BonusAim;
                Skill.Stats.CurrentMinMDmg = Skill.ActiveSkill.Stats.BaseMinMDmg + Skill.Stats.BonusMinMDmg;
                Skill.Stats.CurrentMaxMDmg = Skill.ActiveSkill.Stats.BaseMaxMDmg + Skill.Stats.BonusMaxMDmg;
                Skill.Stats.CurrentMDef = Skill.ActiveSkill.Stats.BaseMDef + Skill.Stats.BonusMDef;
            }
        }

        #endregion

        #region Internal

        /// <summary>
        /// Builds one parameter-change message for the character. It always holds the four scaled
        /// free points and the six point-derived rates. Then come any extra StatTypes passed in,
        /// then the pair picked by Stat, then entries for whatever ChangedItem affects. The list is
        /// not deduplicated, so one StatType can appear more than once, for example MinDmg from
        /// both Stat 0 and a damage item. Values are read as they are, so Calculate should run
        /// first.
        /// </summary>
        internal static void SendParameterUpdate(Character Character, ItemInstance ChangedItem = null, byte Stat = 99, params StatType[] Stats)
        {
            FastList<ParameterChange> ParamChanges = new FastList<ParameterChange>()
            {
                new ParameterChange(StatType.FreeSTR, GetStat(Character, StatType.FreeSTR)),
                new ParameterChange(StatType.FreeEND, GetStat(Character, StatType.FreeEND)),
                new ParameterChange(StatType.FreeINT, GetStat(Character, StatType.FreeINT)),
                new ParameterChange(StatType.FreeSPR, GetStat(Character, StatType.FreeSPR)),
                new ParameterChange(StatType.CalRate, GetStat(Character, StatType.CalRate)),
                new ParameterChange(StatType.WastingRate, GetStat(Character, StatType.WastingRate)),
                new ParameterChange(StatType.ScoreRate, GetStat(Character, StatType.ScoreRate)),
                new ParameterChange(StatType.JPRate, GetStat(Character, StatType.JPRate)),
                new ParameterChange(StatType.ItemLevel, GetStat(Character, StatType.ItemLevel)),
                new ParameterChange(StatType.CriticalRate, GetStat(Character, StatType.CriticalRate)),
            };

            // With no extra arguments, the params array is empty rather than null. The check
            // matters only when a caller passes null explicitly.
            if (Stats != null)
            {
                foreach (StatType Type in Stats)
                {
                    ParamChanges.Add(new ParameterChange(Type, GetStat(Character, Type)));
                }
            }

            // Codes 0 to 4 each add a fixed pair: damage, defense with max HP, evasion with aim,
            // magical damage, or magical defense with max SP. Any other value, including the
            // default 99, adds nothing.
            switch (Stat)
            {
                case 0: //DMG
                    ParamChanges.Add(new ParameterChange(StatType.MinDmg, Character.Stats.CurrentMinDmg));
                    ParamChanges.Add(new ParameterChange(StatType.MaxDmg, Character.Stats.CurrentMaxDmg));
                    break;
                case 1:
                    ParamChanges.Add(new ParameterChange(StatType.Def, Character.Stats.CurrentDef));
                    ParamChanges.Add(new ParameterChange(StatType.HP, Character.Stats.CurrentMaxHP));
                    break;
                case 2:
                    ParamChanges.Add(new ParameterChange(StatType.Evasion, Character.Stats.CurrentEvasion));
                    ParamChanges.Add(new ParameterChange(StatType.Aim, Character.Stats.CurrentAim));
                    break;
                case 3: //MDMG
                    ParamChanges.Add(new ParameterChange(StatType.MinMDmg, Character.Stats.CurrentMinMDmg));
                    ParamChanges.Add(new ParameterChange(StatType.MaxMDmg, Character.Stats.CurrentMaxMDmg));
                    break;
                case 4:
                    ParamChanges.Add(new ParameterChange(StatType.MDef, Character.Stats.CurrentMDef));
                    ParamChanges.Add(new ParameterChange(StatType.SP, Character.Stats.CurrentMaxSP));
                    break;
            }

            // Each check uses > 0, so an item whose relevant values are all zero or negative adds
            // no entries. The instance and template Current fields are both checked. For example,
            // an item with only BaseEND 3 adds END, Def and HP.
            if (ChangedItem != null)
            {
                if (ChangedItem.Stats.BonusSTR > 0 || ChangedItem.Item.Stats.BaseSTR > 0)
                {
                    ParamChanges.Add(new ParameterChange(StatType.STR, Character.Stats.CurrentSTR));
                }

                if (ChangedItem.Stats.BonusEND > 0 || ChangedItem.Item.Stats.BaseEND > 0)
                {
                    ParamChanges.Add(new ParameterChange(StatType.END, Character.Stats.CurrentEND));
                }

                if (ChangedItem.Stats.BonusDEX > 0 || ChangedItem.Item.Stats.BaseDEX > 0)
                {
                    ParamChanges.Add(new ParameterChange(StatType.DEX, Character.Stats.CurrentDEX));
                }

                if (ChangedItem.Stats.BonusINT > 0 || ChangedItem.Item.Stats.BaseINT > 0)
                {
                    ParamChanges.Add(new ParameterChange(StatType.INT, Character.Stats.CurrentINT));
                }

                if (ChangedItem.Stats.BonusSPR > 0 || ChangedItem.Item.Stats.BaseSPR > 0)
                {
                    ParamChanges.Add(new ParameterChange(StatType.SPR, Character.Stats.CurrentSPR));
                }

                if (ChangedItem.Stats.BonusSTR > 0 || ChangedItem.Item.Stats.BaseSTR > 0 ||
                        ChangedItem.Stats.CurrentMinDmg > 0 || ChangedItem.Item.Stats.CurrentMinDmg > 0 ||
                        ChangedItem.Stats.CurrentMaxDmg > 0 || ChangedItem.Item.Stats.CurrentMaxDmg > 0)
                {
                    ParamChanges.Add(new ParameterChange(StatType.MinDmg, Character.Stats.CurrentMinDmg));
                    ParamChanges.Add(new ParameterChange(StatType.MaxDmg, Character.Stats.CurrentMaxDmg));
                }

                if (ChangedItem.Stats.BonusEND > 0 || ChangedItem.Item.Stats.BaseEND > 0 ||
                        ChangedItem.Stats.CurrentDef > 0 || ChangedItem.Item.Stats.CurrentDef > 0)
                {
                    ParamChanges.Add(new ParameterChange(StatType.Def, Character.Stats.CurrentDef));
                }

                if (ChangedItem.Stats.BonusDEX > 0 || ChangedItem.Item.Stats.BaseDEX > 0 ||
                        ChangedItem.Stats.CurrentEvasion > 0 || ChangedItem.Item.Stats.CurrentEvasion > 0 ||
                        ChangedItem.Stats.CurrentAim > 0 || ChangedItem.Item.Stats.CurrentAim > 0)
                {
                    ParamChanges.Add(new ParameterChange(StatType.Evasion, Character.Stats.CurrentEvasion));
                    ParamChanges.Add(new ParameterChange(StatType.Aim, Character.Stats.CurrentAim));
                }

                if (ChangedItem.Stats.BonusINT > 0 || ChangedItem.Item.Stats.BaseINT > 0 ||
                        ChangedItem.Stats.CurrentMinMDmg > 0 || ChangedItem.Item.Stats.CurrentMinMDmg > 0 ||
                        ChangedItem.Stats.CurrentMaxMDmg > 0 || ChangedItem.Item.Stats.CurrentMaxMDmg > 0)
                {
                    ParamChanges.Add(new ParameterChange(StatType.MinMDmg, Character.Stats.CurrentMinMDmg));
                    ParamChanges.Add(new ParameterChange(StatType.MaxMDmg, Character.Stats.CurrentMaxMDmg));
                }

                if (ChangedItem.Stats.BonusSPR > 0 || ChangedItem.Item.Stats.BaseSPR > 0 ||
                        ChangedItem.Stats.CurrentMDef > 0 || ChangedItem.Item.Stats.CurrentMDef > 0)
                {
                    ParamChanges.Add(new ParameterChange(StatType.MDef, Character.Stats.CurrentMDef));
                }

                if (ChangedItem.Stats.BonusEND > 0 || ChangedItem.Item.Stats.BaseEND > 0 ||
                        ChangedItem.Stats.CurrentMaxHP > 0 || ChangedItem.Item.Stats.CurrentMaxHP > 0)
                {
                    ParamChanges.Add(new ParameterChange(StatType.HP, Character.Stats.CurrentMaxHP));
                }

                if (ChangedItem.Stats.BonusSPR > 0 || ChangedItem.Item.Stats.BaseSPR > 0 ||
                        ChangedItem.Stats.CurrentMaxSP > 0 || ChangedItem.Item.Stats.CurrentMaxSP > 0)
                {
                    ParamChanges.Add(new ParameterChange(StatType.SP, Character.Stats.CurrentMaxSP));
                }
            }

            // A recalculation can lower a maximum, for example after HP gear is removed. If
            // CurrentHP is 700 and the new max is 610, HP is cut to 610. These go through
            // CharacterService rather than setting the fields directly.
            if (Character.Stats.CurrentHP > Character.Stats.CurrentMaxHP)
            {
                CharacterService.ChangeHP(Character, Character.Stats.CurrentMaxHP);
            }
            if (Character.Stats.CurrentSP > Character.Stats.CurrentMaxSP)
            {
                CharacterService.ChangeSP(Character, Character.Stats.CurrentMaxSP);
            }
            if (Character.Stats.CurrentLP > Character.Stats.CurrentMaxLP)
            {
                CharacterService.ChangeLP(Character, Character.Stats.CurrentMaxLP);
            }

            // Every character who has this one selected gets a fresh target-info message, then the
            // character itself gets the change list.
            Character.ToSelectedBy(C => new PROTO_NC_BAT_TARGETINFO_CMD(0, Character).Send((Character)C));
            new PROTO_NC_CHAR_CHANGEPARAMCHANGE_CMD(ParamChanges).Send(Character);
        }

        /// <summary>
        /// Maps a StatType to the value the client is shown. Attribute and combat types return the
        /// Current fields, and HP, SP and LP return their maximums. Free-point types return the
        /// scaled amount the points add. Rate types return the free-point percentages of Calculate
        /// in thousandths. Any type not listed returns 0.
        /// </summary>
        internal static int GetStat(Character Character, StatType Type)
        {
            switch (Type)
            {
                case StatType.STR:
                    return Character.Stats.CurrentSTR;
                case StatType.END:
                    return Character.Stats.CurrentEND;
                case StatType.DEX:
                    return Character.Stats.CurrentDEX;
                case StatType.INT:
                    return Character.Stats.CurrentINT;
                case StatType.SPR:
                    return Character.Stats.CurrentSPR;
                case StatType.MinDmg:
                    return Character.Stats.CurrentMinDmg;
                case StatType.MaxDmg:
                    return Character.Stats.CurrentMaxDmg;
                case StatType.Def:
                    return Character.Stats.CurrentDef;
                case StatType.Aim:
                    return Character.Stats.CurrentAim;
                case StatType.Evasion:
                    return Character.Stats.CurrentEvasion;
                case StatType.MinMDmg:
                    return Character.Stats.CurrentMinMDmg;
                case StatType.MaxMDmg:
                    return Character.Stats.CurrentMaxMDmg;
                case StatType.MDef:
                    return Character.Stats.CurrentMDef;
                case StatType.HP:
                    return Character.Stats.CurrentMaxHP;
                case StatType.SP:
                    return Character.Stats.CurrentMaxSP;
                // These equal the free-point terms Calculate adds to base damage and defense. For
                // example, FreeSTR 7 reports ceil(8.4) = 9.
                case StatType.FreeSTR:
                    return (int)Math.Ceiling(Character.Stats.FreeSTR * 1.2);
                case StatType.FreeEND:
                    return (int)Math.Ceiling(Character.Stats.FreeEND * 0.5);
                case StatType.FreeINT:
                    return (int)Math.Ceiling(Character.Stats.FreeINT * 1.2);
                case StatType.FreeSPR:
                    return (int)Math.Ceiling(Character.Stats.FreeSPR * 0.5);
                // This mirrors the aim percentage in Calculate, in thousandths and without
                // rounding. For example, FreeDEX 40 gives 99 + 14 = 113, matching a factor of
                // 0.113.
                case StatType.CalRate:
                    if (Character.Stats.FreeDEX <= 33)
                    {
                        return Character.Stats.FreeDEX * 3;
                    }
                    else if (Character.Stats.FreeDEX <= 67)
                    {
                        int val = ((Character.Stats.FreeDEX - 33) * 2);
                        return 99 + val;
                    }
                    else if (Character.Stats.FreeDEX > 67)
                    {
                        int val = (Character.Stats.FreeDEX - 67);
                        return 233 + val;
                    }
                    break;
                // This mirrors the evasion percentage. For example, FreeDEX 60 gives 100 + 10 =
                // 110, matching 0.1 + 0.01 = 0.11.
                case StatType.WastingRate:
                    if (Character.Stats.FreeDEX <= 50)
                    {
                        return Character.Stats.FreeDEX * 2;
                    }
                    else if (Character.Stats.FreeDEX > 50)
                    {
                        int val = (Character.Stats.FreeDEX - 50);
                        return 100 + val;
                    }
                    break;
                // This mirrors the critical-rate percentage. Above 61 points the half-point step
                // is truncated: FreeSPR 70 gives 111 + 4.5, reported as 115, while Calculate uses
                // 0.1155.
                case StatType.ScoreRate:
                    if (Character.Stats.FreeSPR <= 25)
                    {
                        return Character.Stats.FreeSPR * 2;
                    }
                    else if (Character.Stats.FreeSPR <= 61)
                    {
                        int val = (Character.Stats.FreeSPR - 25);
                        return 50 + val;
                    }
                    else if (Character.Stats.FreeSPR > 61)
                    {
                        double val = (Character.Stats.FreeSPR - 61) * 0.5;
                        return (int)(111 + val);
                    }
                    break;
                // This mirrors the block-rate percentage with the same truncation. For example,
                // FreeEND 61 gives 50 + 5.5, reported as 55, while Calculate uses 0.0555.
                case StatType.JPRate:
                    if (Character.Stats.FreeEND <= 50)
                    {
                        return Character.Stats.FreeEND;
                    }
                    else if (Character.Stats.FreeEND > 50)
                    {
                        double val = (Character.Stats.FreeEND - 50) * 0.5;
                        return (int)(50 + val);
                    }
                    break;
                // These equal the max HP and max SP that Calculate adds from free END and free
                // SPR, 5 per point. For example, FreeEND 10 reports 50.
                case StatType.ItemLevel:
                    return Character.Stats.FreeEND * 5;
                case StatType.CriticalRate:
                    return Character.Stats.FreeSPR * 5;
                case StatType.LP:
                    return Character.Stats.CurrentMaxLP;
            }
            return 0;
        }

        #endregion

    }
}
