/*
 * Tracks one owned item: the shared Item data, its place (box and cell), its stack size and its
 * own changes, such as upgrades, bonus stats, sockets, licences, a mount and card data. SetOption
 * and GetOptions turn these values into typed option rows and back, so loading and saving use the
 * same option types and the same tenths scale for critical rate. GenerateRandomOptions clears the
 * bonus stats, then rolls new ones from the item's random option group, using RollOptionCount to
 * decide how many and weighted draws to decide which. GetEquipMessage builds what others see of a
 * worn item, chosen by its cell and upgrade limit.
 */
using System;
using System.Collections.Generic;
using REDLib.Collections;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Movers;
using REDLib.Mathematics;
using REDLib.Networking.Messages;

namespace REDLib.GameObjects.Items
{
    /// <summary>An owned item: which item it is, where it lies (inventory and cell), how many, and what was done to it.</summary>
    public class ItemInstance
    {
        /// <summary>
        /// Socket indexes run from 0 to 2, and TryGetSocketIndex searches only these.
        /// </summary>
        private const int MaxSockets = 3;

        /// <summary>
        /// New instances start at lot 1. A mount is made only for items with a Mover, and
        /// SetOption's mount rows need it.
        /// </summary>
        public ItemInstance(Item item)
        {
            Item = item;
            Lot = 1;
            if (item?.Mover != null)
                Mount = new MoverInstance(item.Mover);
        }

        public Item Item { get; set; }
        /// <summary>
        /// Duplicate keeps it, and Inventory.AddItem sets it to 0 on the extra copies it creates.
        /// </summary>
        public long Key { get; set; }
        public Inventory Inventory { get; set; }
        /// <summary>
        /// Cell within Inventory; cells 10 and 12 are the weapon cells GetEquipMessage checks.
        /// </summary>
        public byte InventoryNo { get; set; }
        public GameObject Owner { get; set; }
        /// <summary>
        /// Stack size as a byte, from 0 to 255; Inventory.AddItem sets it to 0 when all pieces
        /// merged into other stacks.
        /// </summary>
        public byte Lot { get; set; }
        public byte Upgrades { get; set; }
        public byte RerollCount { get; set; }
        public ItemStats Stats { get; set; } = new ItemStats();
        public FastList<Socket> Sockets { get; private set; } = new FastList<Socket>();
        public FastList<WeaponLicense> Licenses { get; private set; } = new FastList<WeaponLicense>();
        public MoverInstance Mount { get; set; }

        /// <summary>The title a weapon bears (from its licences).</summary>
        public string Title { get; set; } = string.Empty;

        /// <summary>Unix time (seconds) at which a timed item vanishes; 0 if it lasts.</summary>
        public int RealDeleteTime { get; set; }
        /// <summary>
        /// A value of 0 or below means the item never expires. Otherwise it counts as expired from
        /// that second on: a RealDeleteTime of 1000 is expired at second 1000 and later.
        /// </summary>
        public bool IsExpired => RealDeleteTime > 0 && DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= RealDeleteTime;

        /// <summary>
        /// Only cards get CardID, Serial and StarCount rows in GetOptions.
        /// </summary>
        public bool IsCard => Item != null && (Item.Class == ItemClass.ClosedCard || Item.Class == ItemClass.OpenCard);
        public ushort CardID { get; set; }
        public int Serial { get; set; }
        public byte StarCount { get; set; }

        /// <summary>The state byte (inventory type in its high bits) of the cell this item lies in.</summary>
        public ItemState GetState() => Inventory == null ? ItemState.Item : (ItemState)((byte)Inventory.Type << 2);

        /// <summary>A copy of this item in the same place, with its own stats, sockets and licences.</summary>
        public ItemInstance Duplicate()
        {
            // MemberwiseClone shares Item, Inventory and Owner and keeps Key, cell and lot, so the
            // copy starts in the same place. Stats, sockets, licences and the mount are rebuilt
            // below so the copy gets its own objects.
            var copy = (ItemInstance)MemberwiseClone();
            copy.Stats = Stats.Copy();
            copy.Sockets = new FastList<Socket>();
            foreach (var s in Sockets)
                copy.Sockets.Add(new Socket(s.ID, s.Index, s.RestCount, s.Item));
            copy.Licenses = new FastList<WeaponLicense>();
            foreach (var l in Licenses)
                copy.Licenses.Add(new WeaponLicense(l.Level, l.MobID, l.KillCount));
            // The copied mount keeps only grade and current HP.
            if (Mount != null)
                copy.Mount = new MoverInstance(Mount.Mover) { Grade = Mount.Grade, CurrentHP = Mount.CurrentHP };
            return copy;
        }

        /// <summary>The lowest socket index (0..2) that holds no gem.</summary>
        public bool TryGetSocketIndex(out byte socketIndex)
        {
            // Example: sockets at indexes 0 and 2 give 1. With all three taken, it returns false
            // with 0.
            for (byte i = 0; i < MaxSockets; i++)
            {
                if (!Sockets.Exists(s => s.Index == i))
                {
                    socketIndex = i;
                    return true;
                }
            }

            socketIndex = 0;
            return false;
        }

        /// <summary>Sets one attribute from its option row (as stored in the database).</summary>
        public void SetOption(ItemOptionType type, long value)
        {
            // Option types not listed are ignored. Critical rate rows hold tenths: a row of 25
            // becomes 2.5.
            switch (type)
            {
                case ItemOptionType.Strength: Stats.BonusSTR = (int)value; break;
                case ItemOptionType.Endurance: Stats.BonusEND = (int)value; break;
                case ItemOptionType.Dexterity: Stats.BonusDEX = (int)value; break;
                case ItemOptionType.Intelligence: Stats.BonusINT = (int)value; break;
                case ItemOptionType.Spirit: Stats.BonusSPR = (int)value; break;
                case ItemOptionType.Aim: Stats.BonusAim = (int)value; break;
                case ItemOptionType.Evasion: Stats.BonusEvasion = (int)value; break;
                case ItemOptionType.CriticalRate: Stats.CriticalRate = value / 10m; break;
                case ItemOptionType.MaxHP: Stats.BonusMaxHP = (int)value; break;
                case ItemOptionType.Lot: Lot = (byte)value; break;
                case ItemOptionType.Upgrade: Upgrades = (byte)value; break;
                case ItemOptionType.RerollCount: RerollCount = (byte)value; break;
                case ItemOptionType.DeleteTime: RealDeleteTime = (int)value; break;
                // Ignored when there is no Mount, so mount rows apply only to items whose Item has
                // a Mover.
                case ItemOptionType.MountGrade:
                    if (Mount != null)
                        Mount.Grade = (byte)value;
                    break;
                case ItemOptionType.MountHP:
                    if (Mount != null)
                        Mount.CurrentHP = (int)value;
                    break;
                case ItemOptionType.CardID: CardID = (ushort)value; break;
                case ItemOptionType.CardSerial: Serial = (int)value; break;
                case ItemOptionType.CardStars: StarCount = (byte)value; break;
            }
        }

        /// <summary>Every attribute of this item as option rows, for the database.</summary>
        public FastDictionary<ItemOptionType, long> GetOptions()
        {
            // Lot, upgrade, reroll count, delete time and the nine bonus stats are always written,
            // even when 0, and SetOption reads each back to the same place. Critical rate is
            // written in tenths and truncated, so 2.55 becomes 25.
            var options = new FastDictionary<ItemOptionType, long>
            {
                { ItemOptionType.Lot, Lot },
                { ItemOptionType.Upgrade, Upgrades },
                { ItemOptionType.RerollCount, RerollCount },
                { ItemOptionType.DeleteTime, RealDeleteTime },
                { ItemOptionType.Strength, Stats.BonusSTR },
                { ItemOptionType.Endurance, Stats.BonusEND },
                { ItemOptionType.Dexterity, Stats.BonusDEX },
                { ItemOptionType.Intelligence, Stats.BonusINT },
                { ItemOptionType.Spirit, Stats.BonusSPR },
                { ItemOptionType.Aim, Stats.BonusAim },
                { ItemOptionType.Evasion, Stats.BonusEvasion },
                { ItemOptionType.CriticalRate, (long)(Stats.CriticalRate * 10m) },
                { ItemOptionType.MaxHP, Stats.BonusMaxHP }
            };

            // Mount and card rows are added only when present; an item loaded without them keeps
            // the defaults for those values.
            if (Mount != null)
            {
                options.Add(ItemOptionType.MountGrade, Mount.Grade);
                options.Add(ItemOptionType.MountHP, Mount.CurrentHP);
            }

            if (IsCard)
            {
                options.Add(ItemOptionType.CardID, CardID);
                options.Add(ItemOptionType.CardSerial, Serial);
                options.Add(ItemOptionType.CardStars, StarCount);
            }

            return options;
        }

        /// <summary>Rolls this item's random options anew from its item's random option group.</summary>
        public void GenerateRandomOptions()
        {
            // ApplyRandomOption adds to the bonus stats, so clearing them first makes a reroll
            // replace the old options instead of adding to them.
            Stats.BonusSTR = 0;
            Stats.BonusEND = 0;
            Stats.BonusDEX = 0;
            Stats.BonusINT = 0;
            Stats.BonusSPR = 0;
            Stats.BonusAim = 0;
            Stats.BonusEvasion = 0;
            Stats.CriticalRate = 0;
            Stats.BonusMaxHP = 0;

            var group = Item?.RandomOptionGroup;
            // Without a group, or with an empty one, the item is left with no bonus stats.
            if (group == null || group.Options.Count == 0)
                return;

            var candidates = new FastList<KeyValuePair<RandomOptionType, RandomOption>>();
            foreach (var option in group.Options)
            {
                // Keys not defined in RandomOptionType are dropped before counting, so they cannot
                // use up a pick.
                if (Enum.IsDefined(typeof(RandomOptionType), option.Key))
                    candidates.Add(option);
            }

            // count may be larger than the number of candidates left; the loop also stops when
            // candidates run out.
            int count = RollOptionCount(group, candidates.Count);
            for (int n = 0; n < count && candidates.Count > 0; n++)
            {
                // Weighted pick, where negative drop rates count as 0. Example: rates 10, 30 and
                // 60 give a total of 100. A roll of 35 goes 35 − 10 = 25, then 25 − 30 = −5, so
                // the second candidate wins.
                int total = 0;
                foreach (var c in candidates)
                    total += Math.Max(0, c.Value.DropRate);

                int pick = 0;
                if (total > 0)
                {
                    int roll = Mathd.Rnd.Next(total);
                    for (pick = 0; pick < candidates.Count; pick++)
                    {
                        roll -= Math.Max(0, candidates[pick].Value.DropRate);
                        if (roll < 0)
                            break;
                    }
                }
                else
                {
                    // When every weight is 0, each candidate is equally likely.
                    pick = Mathd.Rnd.Next(candidates.Count);
                }

                var chosen = candidates[pick];
                // Removing the pick means no option type is chosen twice in one roll.
                candidates.RemoveAt(pick);

                var range = chosen.Value.Values;
                // The range's bounds may come in either order; they are put in order before
                // rolling.
                int min = Math.Min(range.Min, range.Max), max = Math.Max(range.Min, range.Max);
                ApplyRandomOption(chosen.Key, Mathd.Rnd.Next(min, max + 1));
            }
        }

        /// <summary>The brief info message that shows this equipped item on its wearer to the others.</summary>
        public NetworkMessage GetEquipMessage(Character wearer)
        {
            NetworkMessage msg;
            // Only the cell number is checked, not the box.
            if (InventoryNo == (byte)EquippedPosition.RHWeapon || InventoryNo == (byte)EquippedPosition.LHWeapon)
            {
                msg = new NetworkMessage(NETCOMMAND.NC_BRIEFINFO_CHANGEWEAPON_CMD);
                WriteUpgradeInfo(msg, wearer);
                // Without a licence, the mob ID and level are sent as the largest values of their
                // types.
                var license = Licenses.Count > 0 ? Licenses[0] : null;
                msg.Write(license?.MobID ?? ushort.MaxValue);
                msg.Write(license?.Level ?? byte.MaxValue);
            }
            else if (Item.UpLimit > 0)
            {
                // Upgradeable items outside the weapon cells send the same fields as weapons,
                // without licence data.
                msg = new NetworkMessage(NETCOMMAND.NC_BRIEFINFO_CHANGEUPGRADE_CMD);
                WriteUpgradeInfo(msg, wearer);
            }
            else
            {
                // Decoration items send handle, item ID and cell, with no upgrade count.
                msg = new NetworkMessage(NETCOMMAND.NC_BRIEFINFO_CHANGEDECORATE_CMD);
                msg.Write((ushort)wearer.Handle);
                msg.Write(Item.ID);
                msg.Write(InventoryNo);
            }

            return msg;
        }

        /// <summary>
        /// Field order shared by the weapon and upgrade messages: handle cut to 16 bits, item ID,
        /// upgrade count, then cell.
        /// </summary>
        private void WriteUpgradeInfo(NetworkMessage msg, Character wearer)
        {
            msg.Write((ushort)wearer.Handle);
            msg.Write(Item.ID);
            msg.Write(Upgrades);
            msg.Write(InventoryNo);
        }

        /// <summary>
        /// Picks how many options to roll. With no count rows it rolls all candidates; when the
        /// limit rates sum to 0 or less, it uses the first row's count; otherwise it makes a
        /// weighted pick. Each result is capped at available. Example: rows (count 1, rate 70) and
        /// (count 2, rate 30) with a roll of 75 give 75 − 70 = 5, then 5 − 30 &lt; 0, so 2 options.
        /// </summary>
        private static int RollOptionCount(RandomOptionGroup group, int available)
        {
            if (group.OptionCount.Count == 0)
                return available;

            int total = 0;
            foreach (var c in group.OptionCount)
                total += c.LimitDropRate;

            if (total <= 0)
                return Math.Min(available, group.OptionCount[0].LimitCount);

            int roll = Mathd.Rnd.Next(total);
            foreach (var c in group.OptionCount)
            {
                roll -= c.LimitDropRate;
                if (roll < 0)
                    return Math.Min(available, c.LimitCount);
            }

            return 0;
        }

        /// <summary>
        /// Adds to the current bonus. Critical uses tenths as SetOption does, so 15 adds 1.5; types
        /// not listed change nothing.
        /// </summary>
        private void ApplyRandomOption(RandomOptionType type, int value)
        {
            switch (type)
            {
                case RandomOptionType.STR: Stats.BonusSTR += value; break;
                case RandomOptionType.END: Stats.BonusEND += value; break;
                case RandomOptionType.DEX: Stats.BonusDEX += value; break;
                case RandomOptionType.INT: Stats.BonusINT += value; break;
                case RandomOptionType.SPR: Stats.BonusSPR += value; break;
                case RandomOptionType.Aim: Stats.BonusAim += value; break;
                case RandomOptionType.Critical: Stats.CriticalRate += value / 10m; break;
                case RandomOptionType.Evasion: Stats.BonusEvasion += value; break;
                case RandomOptionType.MaxHP: Stats.BonusMaxHP += value; break;
            }
        }
    }
}
