using System;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.Networking.Messages.Structures.Soulstone;
using ZoneServer.Services;

namespace ZoneServer.Callbacks
{
    /// <summary>The use-item functions: Program.LoadData maps each by name, and an item's SkillIndx (World/ItemUseFunction.txt)
    /// names the one that runs when the item is used (after its use skill is cast, where it has one).</summary>
    public static class ItemFunctions
    {
        /// <summary>
        /// Both potions share Potion; the item's use effects decide what is recovered.
        /// </summary>
        public static void HPPotion(Character me, ItemInstance item) => Potion(me, item);

        public static void SPPotion(Character me, ItemInstance item) => Potion(me, item);

        /// <summary>An HP stone item: one more HP soul stone, up to the most the character can carry.</summary>
        public static void HPStone(Character me, ItemInstance item)
        {
            // At the maximum nothing is sent and the stone is not used up.
            if (me.Stats.CurrentHPStones >= me.Stats.CurrentMaxHPStones)
            {
                return;
            }

            // Raises the count, tells the client, queues the save, then uses one stone.
            me.Stats.CurrentHPStones++;
            new PROTO_NC_SOULSTONE_HP_BUY_ACK(me.Stats.CurrentHPStones).Send(me);
            CharacterService.QueueSave(me, CharacterService.SaveStats);
            ItemService.DecreaseLot(me, item);
        }

        /// <summary>An SP stone item: one more SP soul stone, up to the most the character can carry.</summary>
        public static void SPStone(Character me, ItemInstance item)
        {
            if (me.Stats.CurrentSPStones >= me.Stats.CurrentMaxSPStones)
            {
                return;
            }

            me.Stats.CurrentSPStones++;
            new PROTO_NC_SOULSTONE_SP_BUY_ACK(me.Stats.CurrentSPStones).Send(me);
            CharacterService.QueueSave(me, CharacterService.SaveStats);
            ItemService.DecreaseLot(me, item);
        }

        /// <summary>A mount's item: rides the mount, or gets off it when already on it.</summary>
        public static void UseRide(Character me, ItemInstance item)
        {
            // An item without a mount does nothing and is not used up.
            if (item.Mount == null)
            {
                return;
            }

            // Using the item of the mount already being ridden gets off it.
            if (me.Mount == item.Mount)
            {
                MoverService.Unmount(me);
                return;
            }

            MoverService.Mount(me, item.Mount, item.InventoryNo);
        }

        // recovers what the item's use effects give (absolute, or per mille of the maximum), then uses one up
        private static void Potion(Character me, ItemInstance item)
        {
            int hp = 0, sp = 0;

            foreach (var effect in item.Item.UseEffects)
            {
                switch (effect.Type)
                {
                    case UseEffectType.HpUp:
                        hp += effect.Value;
                        break;
                    case UseEffectType.PercentMaxHpUp:
                        // Per mille of the maximum, cut toward zero: 250 with max HP 4000 gives
                        // 1000.
                        hp += (int)(effect.Value / 1000.0 * me.Stats.CurrentMaxHP);
                        break;
                    case UseEffectType.SpUp:
                        sp += effect.Value;
                        break;
                    case UseEffectType.PercentMaxSpUp:
                        sp += (int)(effect.Value / 1000.0 * me.Stats.CurrentMaxSP);
                        break;
                }
            }

            // No change is sent when nothing is to be added; clamped so the maximum is never
            // passed.
            if (hp > 0)
            {
                CharacterService.ChangeHP(me, Math.Min(me.Stats.CurrentMaxHP, me.Stats.CurrentHP + hp));
            }

            if (sp > 0)
            {
                CharacterService.ChangeSP(me, Math.Min(me.Stats.CurrentMaxSP, me.Stats.CurrentSP + sp));
            }

            // One is used up even when nothing was recovered, as at full HP and SP.
            ItemService.DecreaseLot(me, item);
        }
    }
}
