/*
 * Handles guild changes, opening guild storage and moving money in or out, and relays storage
 * events to a guild's members. Deposits and withdrawals change the character's Cen and the guild's
 * Money together, save both, confirm to the actor, notify every member and send a notice to the
 * other zones. The Broadcast methods resend already-encoded message bytes to members and refresh
 * the master's storage view first.
 */
using REDLib.Networking.Messages.Structures.Characters;
using REDLib.Networking.Messages.Structures.GuildAcademy;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.Networking.Messages.Structures.Local;
using System;
using System.Linq;
using ZoneServer.Services;

namespace ZoneServer.Logic
{
    internal static class GuildLogic
    {
        internal static void Change(string charName)
        {
            if (!CharacterService.TryGetCharacter(charName, out var character))
                return;

            // Reloads the character's guild, then broadcasts the academy or the guild variant
            // according to IsAcademyMember.
            GuildService.SetGuild(character);

            if (character.IsAcademyMember)
                new PROTO_NC_CHAR_SOMEONEGUILDACADEMYCHANGE_CMD(character).Broadcast(character);
            else
                new PROTO_NC_CHAR_SOMEONEGUILDCHANGE_CMD(character).Broadcast(character);
        }

        internal static void OpenStorage(REDLib.GameObjects.Characters.Character character)
        {
            if (character.Guild == null)
                return;

            GuildService.UpdateGuildStorage(character);
            // IsGuildStorageOpen decides who receives moved-item updates in BroadcastMovedItem.
            character.IsGuildStorageOpen = true;

            new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_OPEN_ACK(character).Send(character);
        }

        internal static void BroadcastMovedItem(int guildNo, byte[] cellChangeBytes)
        {
            if (!GuildService.GetGuild(guildNo, out var guild))
                return;

            guild.ToMembers(guildMember =>
            {
                // Members with storage closed are skipped, the master included, so a closed
                // master's storage is not refreshed here.
                if (!guildMember.Character.IsGuildStorageOpen)
                    return;

                if (ReferenceEquals(guildMember, guild.Master))
                    GuildService.UpdateGuildStorage(guildMember.Character);

                new PROTO_NC_ITEM_CELLCHANGE_CMD(cellChangeBytes).Send(guildMember.Character);
            });
        }

        internal static void DepositMoney(REDLib.GameObjects.Characters.Character character, long amount)
        {
            if (character.Guild == null)
                return;

            // Clamps to the cash on hand: with 500 Cen a request of 800 deposits 500; zero or
            // negative amounts return.
            amount = Math.Min(character.Cen, amount);

            if (amount > character.Cen || amount <= 0)
                return;

            // Both balances change before either save, and the broadcasts below report the guild
            // total after the deposit.
            character.Guild.Money += amount;
            character.Cen -= amount;

            CharacterService.SaveMoney(character);
            GuildService.SaveMoney(character.Guild);

            new PROTO_NC_CHAR_CENCHANGE_CMD(character.Cen).Send(character);
            new PROTO_NC_ITEM_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_ACK(amount).Send(character);

            character.Guild.ToMembers(guildMember => new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_CMD(2, character.Name, ushort.MaxValue, 0, amount, character.Guild.Money).Send(guildMember.Character));
            // Other zones get the guild number and the same values so they can notify their own
            // members.
            new PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_DEPOSIT(character.GuildNo, 2, character.Name, ushort.MaxValue, 0, amount, character.Guild.Money).Broadcast(ZoneService.OtherZones);
        }

        internal static void BroadcastDepositItem(int guildNo, byte[] depositBytes)
        {
            if (!GuildService.GetGuild(guildNo, out var guild))
                return;

            guild.ToMembers(guildMember =>
            {
                // Unlike moved items, deposit and withdraw notices reach every member whether or
                // not their storage is open.
                if (ReferenceEquals(guildMember, guild.Master))
                    GuildService.UpdateGuildStorage(guildMember.Character);

                new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_CMD(depositBytes).Send(guildMember.Character);
            });
        }

        internal static void WithdrawMoney(REDLib.GameObjects.Characters.Character character, long amount)
        {
            if (character.Guild == null)
                return;

            // Clamps to the guild balance: with 300 in the guild a request of 1000 withdraws 300.
            amount = Math.Min(character.Guild.Money, amount);

            if (amount > character.Guild.Money || amount <= 0)
                return;

            character.Guild.Money -= amount;
            character.Cen += amount;

            CharacterService.SaveMoney(character);
            GuildService.SaveMoney(character.Guild);

            new PROTO_NC_CHAR_CENCHANGE_CMD(character.Cen).Send(character);
            new PROTO_NC_ITEM_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_ACK(amount).Send(character);

            character.Guild.ToMembers(guildMember => new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_CMD(2, character.Name, ushort.MaxValue, 0, amount, character.Guild.Money).Send(guildMember.Character));
            new PROTO_NC_LOCAL_GUILD_STORAGE_NOTIFY_WITHDRAW(character.GuildNo, 2, character.Name, ushort.MaxValue, 0, amount, character.Guild.Money).Broadcast(ZoneService.OtherZones);
        }

        internal static void BroadcastWithdrawItem(int guildNo, byte[] withdrawBytes)
        {
            if (!GuildService.GetGuild(guildNo, out var guild))
                return;

            guild.ToMembers(guildMember =>
            {
                if (ReferenceEquals(guildMember, guild.Master))
                    GuildService.UpdateGuildStorage(guildMember.Character);

                new PROTO_NC_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_CMD(withdrawBytes).Send(guildMember.Character);
            });
        }
    }
}
