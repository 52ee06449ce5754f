/*
 * Loads a character from the database at login, writes its state back, and changes single values
 * such as money, fame, HP, SP and LP while telling the client and other players. LoadCharacter
 * runs a fixed chain of stored procedures on the server's ODBC connection and fills a new
 * Character step by step. It returns false when the data rows, the shape rows or the minihouse
 * item are missing, and only after all of these load does it allocate a handle and run stat, guild
 * and party setup. SaveCharacter calls the narrow Save methods one after another, then passes
 * items, skills and quests to their services. CharactersOnline is the shared list that
 * TryGetCharacter searches by name.
 */
using REDLib.Collections;
using REDLib.CollectCard;
using REDLib.CharacterTitles;
using REDLib.Debugging;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Effects;
using REDLib.GameObjects.Items;
using REDLib.MiniHouse;
using REDLib.Networking.Messages.Structures.Battle;
using REDLib.Networking.Messages.Structures.Characters;
using REDLib.Networking.Messages.Structures.Party;
using REDLib.Party;
using REDLib.Platform;
using REDLib.Quests;
using REDLib.Skills;
using REDLib.SQL;
using REDLib.World;
using REDLib.Extensions;
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using ZoneServer.Engines;

namespace ZoneServer.Services
{
    /// <summary>
    /// Holds no state of its own except CharactersOnline. Every method works on the Character it is
    /// given and reads or writes the database through Program.ServerInstance.ODBCConnection.
    /// </summary>
    internal static class CharacterService
    {
        /// <summary>
        /// Process-wide list of characters in the zone, which TryGetCharacter searches by name.
        /// Nothing in this class adds entries to it or removes them.
        /// </summary>
        public static FastList<Character> CharactersOnline = new FastList<Character>();

        /// <summary>
        /// Builds a Character for the given name and fills it from the database, returning true
        /// only when every required part was found. It logs and returns false when
        /// p_Char_GetAllData or p_Char_GetShape yields no rows, or when slot 0 of the minihouse
        /// inventory is empty. In those cases the out parameter still holds the partly filled
        /// object. Later queries that return no rows are skipped without failing the load.
        /// </summary>
        internal static bool LoadCharacter(string CharName, out Character character)
        {
            InstanceLink instanceLink;
            ItemInstance mhItem;
            // The object is created before any query so the out parameter is set on every return
            // path, including the failing ones.
            character = new Character { Name = CharName };
            // The character number is looked up by name first, because every later character-level
            // query is keyed by it.
            using (var stored = new StoredProcedure("p_Char_GetCharNo", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("sID", CharName, 40);
                stored.AddOutput<int>("nCharNo", -1);
                var result = stored.Run();
                character.CharNo = result.GetOutput<int>("nCharNo");
            }
            // The user number keys the account storage and user money queries below, and
            // SaveUserMoney writes it back.
            using (var stored = new StoredProcedure("p_Char_GetUserNo", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", character.CharNo);
                stored.AddOutput<int>("nUserNo", -1);
                var result = stored.Run();
                character.UserNo = result.GetOutput<int>("nUserNo");
            }
            using (var stored = new StoredProcedure("p_Char_GetAllData", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", character.CharNo);
                using (var reader = stored.RunReader())
                {
                    // No rows here ends the load before the instance link is read, so this name's
                    // transfer entry stays in TransferService.InstanceLinks.
                    if (!reader.HasRows)
                    {
                        Log.Warn($"No character data found for {CharName}");
                        return false;
                    }
                    // The transfer's instance link is read by name and then removed, so it applies
                    // to a single load. The removal uses character.Name, which holds the same
                    // string as CharName.
                    instanceLink = TransferService.InstanceLinks[CharName];
                    TransferService.InstanceLinks.Remove(character.Name);
                    // If the procedure returns several rows, each row overwrites the fields, so
                    // the last row wins. Columns are read by fixed ordinal, and columns 0, 2, 8,
                    // 11, 12, 15 and 23 are not read at all.
                    while (reader.Read())
                    {
                        character.Slot = reader.GetByte(1);
                        // The level arrives as a 32-bit value and the cast to byte keeps only its
                        // low 8 bits, so 300 would become 44.
                        character.Level = (byte)reader.GetInt32(3);
                        character.Stats.CurrentEXP = reader.GetInt64(4);
                        character.Stats.CurrentHP = reader.GetInt16(5);
                        character.Stats.CurrentSP = reader.GetInt16(6);
                        character.Stats.CurrentLP = reader.GetInt16(7);
                        character.Stats.CurrentHPStones = reader.GetInt16(9);
                        character.Stats.CurrentSPStones = reader.GetInt16(10);
                        character.Cen = reader.GetInt64(13);
                        character.Fame = reader.GetInt32(14);
                        character.AdminLevel = reader.GetByte(16);
                        // The map is resolved with the instance link's handle and mode when the
                        // character arrived through a transfer. Without a link, the call uses
                        // handle 0 and mode 0x01.
                        character.Position = new Position
                        {
                            Map = MapService.Find(reader.GetString(17), instanceLink?.Handle ?? 0, instanceLink?.Mode ?? 0x01),
                            X = reader.GetInt32(18),
                            Y = reader.GetInt32(19),
                            D = reader.GetDouble(20),
                        };
                        // The 16-bit column is reinterpreted as unsigned, so a stored -1 reads as
                        // 65535 minutes.
                        character.PrisonMins = (ushort)reader.GetInt16(21);
                        character.Stats.KillPoints = reader.GetInt32(22);
                        character.Stats.FreeSTR = reader.GetByte(24);
                        character.Stats.FreeEND = reader.GetByte(25);
                        character.Stats.FreeDEX = reader.GetByte(26);
                        character.Stats.FreeINT = reader.GetByte(27);
                        character.Stats.FreeSPR = reader.GetByte(28);
                        character.FreeStatPoints = reader.GetByte(29);
                    }
                }
            }
            // Shape rows are required as well. Class, gender, hair, hair color and face are set
            // only here, and an empty result fails the whole load.
            using (var procedure = new StoredProcedure("p_Char_GetShape", Program.ServerInstance.ODBCConnection))
            {
                procedure.AddParameter("nCharNo", character.CharNo);
                using (var reader = procedure.RunReader())
                {
                    if (!reader.HasRows)
                    {
                        Log.Warn($"Couldn't load character shape for {CharName}");
                        return false;
                    }

                    while (reader.Read())
                    {
                        character.Class = (CharacterClass)reader.GetByte(1);
                        character.Gender = (Gender)reader.GetByte(2);
                        character.Hair = reader.GetByte(3);
                        character.HairColor = reader.GetByte(4);
                        character.Face = reader.GetByte(5);
                    }
                }
            }

            // Load Quests
            QuestService.LoadAll(character);

            // Character items are loaded here by inventory type. Rows whose item ID is not in
            // Program.ItemInfo are dropped. Rows tagged Account or SkillDecks are also skipped,
            // because account items are read separately below.
            using (var stored = new StoredProcedure("p_Item_GetList", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", character.CharNo);
                using (var reader = stored.RunReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // The inventory type is the byte in column 1, and GetInventory maps it
                            // to the character's matching container.
                            var invType = (InventoryType)reader.GetByte(1);
                            // In this result set the item ID is in column 3, while the account
                            // list below keeps it in column 2. Convert.ToUInt16 accepts whatever
                            // numeric type the driver returns and throws if the value is outside 0
                            // to 65535.
                            if (Program.ItemInfo.TryGetValue(Convert.ToUInt16(reader.GetValue(3)), out Item item) && invType != InventoryType.Account && invType != InventoryType.SkillDecks)
                            {
                                var itemInstance = new ItemInstance(item)
                                {
                                    Key = reader.GetInt64(0),
                                    Inventory = character.GetInventory(invType),
                                    InventoryNo = reader.GetByte(2),
                                    Owner = character,
                                };

                                // Card items are also added to the global CardService.Cards list,
                                // so that list grows with every character loaded.
                                if (itemInstance.IsCard)
                                    CardService.Cards.Add(itemInstance);

                                // The item is placed in the inventory that GetInventory returned
                                // for its type, at the slot given by InventoryNo.
                                itemInstance.Inventory.AddItem(itemInstance);
                            }
                        }
                    }
                }
            }

            // Account storage is requested by user number, passed under the nCharNo parameter,
            // with the storage type fixed to Account. Every returned row goes into the character's
            // Account inventory without a type column being checked.
            using (var stored = new StoredProcedure("p_Item_GetListType", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", character.UserNo);
                stored.AddParameter("nStorageType", (byte)InventoryType.Account);
                using (var reader = stored.RunReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            if (Program.ItemInfo.TryGetValue(Convert.ToUInt16(reader.GetValue(2)), out Item item))
                            {
                                var itemInstance = new ItemInstance(item)
                                {
                                    Key = reader.GetInt64(0),
                                    Inventory = character.GetInventory(InventoryType.Account),
                                    InventoryNo = reader.GetByte(1),
                                    Owner = character,
                                };

                                if (itemInstance.IsCard)
                                    CardService.Cards.Add(itemInstance);

                                itemInstance.Inventory.AddItem(itemInstance);
                            }
                        }
                    }
                }
            }

            // This loop runs after both item queries, so account items get their options too.
            // Weapons also get licence mob lists, a licence title and socket enchantments. The
            // loop makes one p_Item_GetOptionAll call per item, so a character holding 200 items
            // makes 200 round trips.
            foreach (var inventory in character.Inventories)
            {
                foreach (var itemInstance in inventory.Items)
                {
                    // Load Mob list for Licences
                    if (itemInstance.Item.Class == ItemClass.Weapon)
                    {
                        LicenseService.GetMobList(itemInstance);
                        LicenseService.GetTitle(itemInstance);
                        SocketService.GetEnchantments(itemInstance);
                    }
                    using (var stored = new StoredProcedure("p_Item_GetOptionAll", Program.ServerInstance.ODBCConnection))
                    {
                        stored.AddParameter("nItemKey", itemInstance.Key);
                        using (var reader = stored.RunReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    var eType = (ItemOptionType)reader.GetInt16(0);
                                    var optValue = reader.GetInt64(1);

                                    // Option rows are applied in the order returned. The option
                                    // type is the 16-bit first column and the value is the 64-bit
                                    // second column.
                                    itemInstance.SetOption(eType, optValue);
                                }
                            }
                        }
                    }
                }
            }

            // The minihouse item must be in slot 0 of the MiniHouse inventory. Only the item lists
            // above fill that inventory, so this check has to come after them.
            if (!character.GetInventory(InventoryType.MiniHouse).TryGetItem(0, out mhItem))
            {
                Log.Error($"Failed to load any minihouse for character -> {character.CharNo}");
                return false;
            }
            // The first minihouse definition whose item ID matches the slot 0 item is used. If
            // none matches, the entry under key 0 in Program.MiniHouse is taken instead.
            character.MiniHouse = new MiniHouseInstance(Program.MiniHouse.Values.FirstOrDefault(mh => mh.Item.ID == mhItem.Item.ID) ?? Program.MiniHouse[0]);

            // Load Gambles coin
            using (var stored = new StoredProcedure("usp_Gamble_getCoin", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", character.CharNo);
                // nRet is registered as an output, but the coin count itself is read from column 0
                // of the result rows.
                stored.AddOutput<int>("nRet", -1);
                using (var reader = stored.RunReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // If several rows come back, each one overwrites GambleCoin and the
                            // last wins. With no rows, the value is left unchanged.
                            character.GambleCoin = reader.GetInt64(0);
                        }
                    }
                }
            }
            // The exchanged-coin total is requested with a fixed dDate argument and stored the
            // same way, with the last row winning.
            using (var stored = new StoredProcedure("usp_Gamble_getExchangedCoin", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", character.CharNo);
                stored.AddParameter("dDate", new DateTime(1970,1,1,0,0,0));
                stored.AddOutput<int>("nRet", -1);
                using (var reader = stored.RunReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            character.ExchangedGambleCoin = reader.GetInt64(0);
                        }
                    }
                }
            }

            // Load Skills and Buffers
            using (var stored = new StoredProcedure("p_Skill_GetAll", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", character.CharNo);
                using (var reader = stored.RunReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // Skill IDs from 30000 up are tried as passive skills and lower IDs as
                            // active ones. For ID 30005 the passive index key is 5. For ID 100 the
                            // subtraction wraps to 35636 as a ushort, but the && stops before
                            // PassiveSkillIndxs is indexed, so that value is never used.
                            var skillID = Convert.ToUInt16(reader.GetValue(0));
                            var id = (ushort)(skillID - 30000);
                            // When the ID is 30000 or more but Program.PassiveSkill has no
                            // matching entry, the condition is false and the row is tried as an
                            // active skill in the else branch.
                            if (skillID >= 30000 && Program.PassiveSkill.TryGetValue(Program.PassiveSkillIndxs[id], out var skillInfo))
                            {
                                // If the same passive skill appears in more than one row, only the
                                // first is kept.
                                if (!character.PassiveSkills.ContainsKey(skillInfo.ID))
                                    character.PassiveSkills.Add(skillInfo.ID, skillInfo);
                            }
                            else
                            {
                                // Active skills need two lookups: the raw ID maps to an index in
                                // ActiveSkillIndxs, then the index maps to the definition. A miss
                                // at either step drops the row.
                                if (Program.ActiveSkillIndxs.TryGetValue(skillID, out var skillIndx) && Program.ActiveSkill.TryGetValue(skillIndx, out var activeSkillinfo))
                                {
                                    var skill = new ActiveSkillInstance(activeSkillinfo)
                                    {
                                        Level = reader.GetByte(1),
                                        EXP = reader.GetInt32(2),
                                        WriteTime = reader.GetInt64(3),
                                        RemainingCoolTime = reader.GetInt32(4),
                                        EmpowerPower = reader.GetByte(5),
                                        EmpowerSP = reader.GetByte(6),
                                        EmpowerKeepTime = reader.GetByte(7),
                                        EmpowerCoolTime = reader.GetByte(8),
                                    };
                                    // As with passives, a second row for the same skill ID is
                                    // ignored, so the first row's level, EXP and cooldown stay.
                                    if (!character.ActiveSkills.ContainsKey(skill.ActiveSkill.ID))
                                        character.ActiveSkills.Add(skill.ActiveSkill.ID, skill);
                                }
                            }
                        }
                    }
                }
            }

            using (var stored = new StoredProcedure("p_Char_GetChargedBufferAll", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", character.CharNo);
                using (var reader = stored.RunReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // Charged buffs whose effect ID is unknown to Program.ChargedEffect
                            // are dropped. Known ones go to AbStateEngine with their stored use
                            // and end times and this character as owner.
                            if (Program.ChargedEffect.TryGetValue((ushort)reader.GetInt16(1), out var effect))
                            {
                                AbStateEngine.Add(new ChargedBuff
                                {
                                    Key = reader.GetInt32(0),
                                    ID = (ushort)reader.GetInt16(1),
                                    UseDate = reader.GetDateTime(2),
                                    EndDate = reader.GetDateTime(3),
                                    Effect = effect,
                                    Owner = character,
                                }, false);
                            }
                        }
                    }
                }
            }

            // Only columns 2, 6 and 7 of the option row are used: the last rest EXP time and the
            // two chat colors that SetChatColor later writes back.
            using (var stored = new StoredProcedure("usp_Character_getSingleOption", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", character.CharNo);
                stored.AddOutput<int>("nRet", -1);
                using (var reader = stored.RunReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            character.LastRestEXPExecuteTime = reader.GetDateTime(2);
                            character.ChatFontColor = reader.GetByte(6);
                            character.ChatBalloonColor = reader.GetByte(7);
                        }
                    }
                }
            }


            // User money belongs to the user number, like account storage. Its output is read from
            // the procedure object after Run.
            using (var stored = new StoredProcedure("p_User_MoneyGet", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nUserNo", character.UserNo);
                stored.AddOutput<long>("nUserMoney", -1);
                stored.AddOutput<byte>("nRet", -1);
                stored.Run();
                character.UserCen = stored.GetOutput<long>("nUserMoney");
            }

            // Collection cards must be loaded before favorites, because the favorites step looks
            // them up in character.Cards. Card IDs missing from Program.CollectCardByID are
            // dropped.
            using (var stored = new StoredProcedure("usp_Collection_getCardList", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", character.CharNo);
                stored.AddOutput<int>("nRet", -1);
                using (var reader = stored.RunReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var cardID = Convert.ToUInt16(reader.GetValue(0));
                            if (Program.CollectCardByID.TryGetValue(cardID, out Card card))
                            {
                                var cardInstance = new CardInstance(card)
                                {
                                    Serial = reader.GetInt64(1),
                                    StarCount = reader.GetByte(2),
                                    RegisterDate = reader.GetDateTime(3),
                                };
                                character.Cards.Add(cardInstance);
                            }
                        }
                    }
                }
            }
            using (var stored = new StoredProcedure("usp_Collection_getFavoritesList", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", character.CharNo);
                stored.AddOutput<int>("nRet", -1);
                using (var reader = stored.RunReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // Here the card ID is in column 1 and the bookmark slot in column 0.
                            // FirstOrDefault takes the first owned card with that ID, and a
                            // favorite whose card is not in character.Cards is skipped.
                            var cardID = Convert.ToUInt16(reader.GetValue(1));
                            var card = character.Cards.FirstOrDefault(c => c.Card.ID == cardID);
                            if (card != null)
                            {
                                card.BookmarkSlot = reader.GetByte(0);
                                character.FavoriteCards.Add(card);
                            }
                        }
                    }
                }
            }
            using (var stored = new StoredProcedure("usp_Collection_getRewardList", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", character.CharNo);
                stored.AddOutput<int>("nRet", -1);
                using (var reader = stored.RunReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var rewardID = Convert.ToUInt16(reader.GetValue(0));
                            // Reward IDs with no entry in Program.CollectCardReward are skipped.
                            if (Program.CollectCardReward.TryGetValue(rewardID, out CardReward reward))
                            {
                                character.Rewards.Add(reward);
                            }
                        }
                    }
                }
            }

            using (var stored = new StoredProcedure("p_Char_GetTitleAll", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", character.CharNo);
                using (var reader = stored.RunReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // A row with index 255 carries progress values for a title type, while
                            // any other index names one earned title of that type.
                            var Type = (CHARACTER_TITLE_TYPE)reader.GetByte(0);
                            var Index = reader.GetByte(1);
                            CharacterTitleInstance Instance = null;
                            // Because && binds tighter than ||, the test reads as "type and index
                            // both found, or index is 255". A type T row with index 255 stores
                            // four values in TitleValues[T] even when T has no title data. If 255
                            // is also a defined title index, both branches run.
                            if (Program.CharacterTitleData.TryGetValue(Type, out var Title) && Title.Titles.TryGetValue(Index, out Instance) || Index == 255)
                            {
                                if (Index == 255)
                                {
                                    character.TitleValues[Type] = new CharacterTitleValues(reader.GetInt64(3), reader.GetInt64(4), reader.GetInt64(5), reader.GetInt64(6));
                                }
                                if (Instance != null)
                                {
                                    // ElementValue is set on the result of Duplicate, not on the
                                    // instance held in Program.CharacterTitleData.
                                    Instance = Instance.Duplicate();
                                    Instance.ElementValue = (CT_ELEMENT_VALUE)reader.GetInt64(2);
                                    character.Titles.Add(Instance);
                                }
                            }
                        }
                    }
                }
            }

            // A handle is allocated only after every required part has loaded. All the false
            // returns come before this point, so a failed load never takes a handle.
            character.Handle = GameObjectAllocator.Allocate(GameObjectType.PC);

            // Stats are calculated only once items, skills, buffs and titles are attached, and
            // guild and party setup follow.
            StatService.Calculate(character);
            GuildService.SetGuild(character);
            PartyService.GetParty(character);

            return true;
        }

        /// <summary>Runs a save off the server's loop, unless the character has logged out by then: the logout saved it.</summary>
        internal static void QueueSave(Character character, Action<Character> save) =>
            REDLib.Threading.ThreadPool.Instance.QueueWorkItem(() => { lock (character) if (!character.IsLoggedOut) save(character); });

        /// <summary>
        /// Writes the character back with one procedure call per part: level, EXP and fame;
        /// character money; user money; location; kill points; current stats; and free points. Each
        /// item, active skill and quest is then saved through its own service. Every call runs on
        /// its own, one after another.
        /// </summary>
        internal static void SaveCharacter(Character Character)
        {
            SaveLevelEXPFame(Character);

            SaveMoney(Character);
            SaveUserMoney(Character);
            SaveLocation(Character);
            SavePKCount(Character);
            SaveStats(Character);
            SaveRedistributePoints(Character);

            // Every item in every inventory is saved, including the Account inventory that was
            // loaded by user number.
            foreach (var inventory in Character.Inventories.ToFastList())
            {
                foreach (var item in inventory.Items.ToFastList())
                {
                    ItemService.Save(item);
                }
            }

            // Only active skills are saved here; passive skills are not written by this method.
            foreach (var skill in Character.ActiveSkills.Values)
            {
                SkillService.Save(Character, skill);
            }

            foreach (var qInstance in Character.Quests)
            {
                QuestService.Save(qInstance);
            }
        }
        internal static void SaveLevelEXPFame(Character Character)
        {
            // Level, EXP and fame are written in one call. Fame is also saved on its own by
            // SaveFame when ChangeFame runs.
            using (var stored = new StoredProcedure("p_Char_SaveLevelExpFrame", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", Character.CharNo);
                stored.AddParameter("nLevel", Character.Level);
                stored.AddParameter("nExp", Character.Stats.CurrentEXP);
                stored.AddParameter("nFame", Character.Fame);
                stored.Run();
            }
        }
        internal static void SaveMoney(Character Character)
        {
            // Cen is written as an absolute amount rather than a change, so the value in memory
            // must already be final.
            using (var stored = new StoredProcedure("p_Char_MoneySet", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", Character.CharNo);
                stored.AddParameter("nSetMoney", Character.Cen);
                stored.AddOutput<byte>("nRet", -1);
                stored.Run();
            }
        }
        internal static void SaveUserMoney(Character character)
        {
            // User-level money is written the same absolute way, keyed by UserNo.
            using (var stored = new StoredProcedure("p_User_MoneySet", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nUserNo", character.UserNo);
                stored.AddParameter("nSetMoney", character.UserCen);
                stored.AddOutput<byte>("nRet", -1);
                stored.Run();
            }
        }
        internal static void SaveFame(Character Character)
        {
            using (var stored = new StoredProcedure("p_Char_FameSet", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", Character.CharNo);
                stored.AddParameter("nSetFame", Character.Fame);
                stored.AddOutput<byte>("nRet", -1);
                stored.Run();
            }
        }
        internal static void SaveLocation(Character Character)
        {
            // The login zone is written from MapIndx with a size of 16, together with X, Y and
            // direction. The nKQ and sKQ parameters are always sent as 0 and an empty string.
            using (var stored = new StoredProcedure("p_Char_SaveLocation", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", Character.CharNo);
                stored.AddParameter("sLoginZone", Character.MapIndx, 16);
                stored.AddParameter("nLoginZoneX", Character.Position.X);
                stored.AddParameter("nLoginZoneY", Character.Position.Y);
                stored.AddParameter("nLoginZoneD", Character.Position.D);
                stored.AddParameter("nKQHandle", 0);
                stored.AddParameter("sKQMap", "", 16);
                stored.AddParameter("nKQX", 0);
                stored.AddParameter("nKQY", 0);
                stored.Run();
            }
        }
        internal static void SavePKCount(Character Character)
        {
            using (var stored = new StoredProcedure("p_Char_SavePKCount", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", Character.CharNo);
                // KillPoints is stored as the PK count.
                stored.AddParameter("nPKCount", Character.Stats.KillPoints);
                stored.Run();
            }
        }
        internal static void SaveStats(Character Character)
        {
            // Writes only current HP, SP, LP and stone counts. Unspent points go through
            // SaveRedistributePoints, and single stat points through IncreaseStatPoint and
            // DecreaseStatPoint.
            using (var stored = new StoredProcedure("p_Char_SaveStat", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", Character.CharNo);
                stored.AddParameter("nHPS", Character.Stats.CurrentHPStones);
                stored.AddParameter("nSPS", Character.Stats.CurrentSPStones);
                stored.AddParameter("nHP", Character.Stats.CurrentHP);
                stored.AddParameter("nSP", Character.Stats.CurrentSP);
                stored.AddParameter("nLP", Character.Stats.CurrentLP);
                stored.Run();
            }
        }
        internal static void SaveRedistributePoints(Character Character)
        {
            using (var stored = new StoredProcedure("p_Char_RedistributePointSet", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", Character.CharNo);
                // FreeStatPoints is written as an absolute value.
                stored.AddParameter("nSetPoint", Character.FreeStatPoints);
                stored.AddOutput<byte>("nRet", -1);
                stored.Run();
            }
        }

        /// <summary>
        /// Sets money to an absolute amount that never goes below zero, so ChangeCen(c, -50) stores
        /// 0. The value is saved before the client is told, and a null character is ignored.
        /// </summary>
        internal static void ChangeCen(Character Character, long Money)
        {
            if (Character == null)
                return;

            Character.Cen = Math.Max(Money, 0);
            SaveMoney(Character);

            new PROTO_NC_CHAR_CENCHANGE_CMD(Character.Cen).Send(Character, true);
        }

        /// <summary>
        /// Fame is saved first, then CharacterTitleService.Fame runs with the new value already
        /// set, and the client is sent the fame passed in.
        /// </summary>
        internal static void ChangeFame(Character Character, int Fame)
        {
            Character.Fame = Fame;
            SaveFame(Character);
            CharacterTitleService.Fame(Character);

            new PROTO_NC_CHAR_FAMECHANGE_CMD(Fame).Send(Character, true);
        }

        /// <summary>
        /// The procedure adds a difference while this method takes a target. With GambleCoin at
        /// 100, Coin 120 sends 20 and Coin 80 sends -20. GambleCoin must therefore match the stored
        /// total before the call, and it is updated only after Run returns.
        /// </summary>
        internal static void ChangeGambleCoin(Character Character, long Coin)
        {
            using (var stored = new StoredProcedure("usp_Gamble_addCoin", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", Character.CharNo);
                stored.AddParameter("nCoin", Coin - Character.GambleCoin);
                stored.Run();
            }
            Character.GambleCoin = Coin;

            new REDLib.Networking.Messages.Structures.Gamble.PROTO_NC_GAMBLE_EXCHANGECOIN_CHANGE_CMD(Coin).Send(Character);
        }

        /// <summary>
        /// HP is clamped between CurrentMinHP and CurrentMaxHP: with a maximum of 3000, HP 5000
        /// becomes 3000, and a value below the minimum is raised to it. The minihouse HP tick is
        /// pushed back a full HPTick from now.
        /// </summary>
        internal static void ChangeHP(Character Character, int HP)
        {
            Character.Stats.CurrentHP = Math.Max(HP, Character.Stats.CurrentMinHP);
            Character.Stats.CurrentHP = Math.Min(Character.Stats.CurrentHP, Character.Stats.CurrentMaxHP);
            Character.NextMHHPTick = Time.Milliseconds() + Character.MiniHouse.MiniHouse.HPTick;

            // The owner gets the HP change, every character that has this one selected gets
            // refreshed target info, and the party gets a member update carrying the character's
            // map and party entry.
            new PROTO_NC_BAT_HPCHANGE_CMD(Character).Send(Character, true);

            Character.ToSelectedBy(C => new PROTO_NC_BAT_TARGETINFO_CMD(0, Character).Send((Character)C, true), true);

            if(Character.PartyMember != null)
            {
                Character.PartyMember.CurrentHP = Character.Stats.CurrentHP;
                new PROTO_NC_PARTY_MEMBERINFORM_CMD(1, Character.PartyMember).Broadcast(Character.Party, true, Character.Position.Map, Character.PartyMember);
            }
        }

        /// <summary>
        /// SP is capped only at CurrentMaxSP, with no lower bound applied here. The minihouse SP
        /// tick is pushed back a full SPTick from now.
        /// </summary>
        internal static void ChangeSP(Character Character, int SP)
        {
            Character.Stats.CurrentSP = SP;
            Character.Stats.CurrentSP = Math.Min(SP, Character.Stats.CurrentMaxSP);
            Character.NextMHSPTick = Time.Milliseconds() + Character.MiniHouse.MiniHouse.SPTick;

            new PROTO_NC_BAT_SPCHANGE_CMD(Character).Send(Character, true);

            Character.ToSelectedBy(C => new PROTO_NC_BAT_TARGETINFO_CMD(0, Character).Send((Character)C, true), true);

            if (Character.PartyMember != null)
            {
                Character.PartyMember.CurrentSP = Character.Stats.CurrentSP;
                new PROTO_NC_PARTY_MEMBERINFORM_CMD(1, Character.PartyMember).Broadcast(Character.Party, true, Character.Position.Map, Character.PartyMember);
            }
        }

        /// <summary>
        /// LP is stored as given with no bounds, and LastLPUpdate is set to the current millisecond
        /// time before the same three notifications go out.
        /// </summary>
        internal static void ChangeLP(Character Character, int LP)
        {
            Character.Stats.CurrentLP = LP;
            Character.LastLPUpdate = Time.Milliseconds();

            new PROTO_NC_BAT_LPCHANGE_CMD(Character).Send(Character, true);

            Character.ToSelectedBy(C => new PROTO_NC_BAT_TARGETINFO_CMD(0, Character).Send((Character)C, true), true);

            if (Character.PartyMember != null)
            {
                Character.PartyMember.CurrentLP = Character.Stats.CurrentLP;
                new PROTO_NC_PARTY_MEMBERINFORM_CMD(1, Character.PartyMember).Broadcast(Character.Party, true, Character.Position.Map, Character.PartyMember);
            }
        }

        /// <summary>
        /// Changes one stored stat point in the database only; the in-memory Character is left as
        /// it is.
        /// </summary>
        internal static void IncreaseStatPoint(Character Character, byte Stat)
        {
            using (var stored = new StoredProcedure("p_Char_StatPoint_Inc", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", Character.CharNo);
                stored.AddParameter("nStatPointType", Stat);
                stored.AddOutput<int>("nRet", -1);
                stored.Run();
            }
        }
        internal static void DecreaseStatPoint(Character Character, byte Stat)
        {
            using (var stored = new StoredProcedure("p_Char_StatPoint_Dec", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", Character.CharNo);
                stored.AddParameter("nStatPointType", Stat);
                stored.AddOutput<int>("nRet", -1);
                stored.Run();
            }
        }

        /// <summary>
        /// The procedure sets the time on its side. A negative nRet is only logged, and
        /// LastRestEXPExecuteTime in memory is not changed here.
        /// </summary>
        internal static void SetRestExpLastExecuteTime(Character Character)
        {
            using (var stored = new StoredProcedure("usp_Character_setRestExpExecTime", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", Character.CharNo);
                stored.AddOutput<int>("nRet", -1);
                if (stored.Run().GetOutput<int>("nRet") < 0)
                {
                    Log.Warn($"Warning while setting character's rest EXP time. {Character.Name}");
                }
            }
        }

        /// <summary>
        /// The colors are set in memory before the save, so they stay applied for the session even
        /// when the procedure returns a negative nRet and only a warning is logged.
        /// </summary>
        internal static void SetChatColor(Character character, byte fontColor, byte balloonColor)
        {
            character.ChatFontColor = fontColor;
            character.ChatBalloonColor = balloonColor;
            using (var stored = new StoredProcedure("usp_Character_setChatColor", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", character.CharNo);
                stored.AddParameter("nFontColor", character.ChatFontColor);
                stored.AddParameter("nBalloonColor", character.ChatBalloonColor);
                stored.AddOutput<int>("nRet", -1);
                if (stored.Run().GetOutput<int>("nRet") < 0)
                {
                    Log.Warn($"Failed to save a character's chat colors. {character.Name}");
                }
            }
        }

        /// <summary>
        /// Searches CharactersOnline by exact, case-sensitive name. When several entries share a
        /// name, the first match is returned.
        /// </summary>
        internal static bool TryGetCharacter(string charName, out Character character)
        {
            character = null;
            if (!CharactersOnline.Exists(c => c.Name == charName))
                return false;
            character = CharactersOnline.Filter(c => c.Name == charName)[0];
            return true;
        }

        /// <summary>
        /// Returns the procedure's nRet, and fills amount only when nRet is 0; otherwise amount
        /// stays 0. masterNo is passed as the character number.
        /// </summary>
        internal static int WithdrawHolyPromiseReward(int masterNo, out long amount)
        {
            amount = 0;
            using (var stored = new StoredProcedure("usp_HolyPromise_withDrawRemainMoney", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", masterNo);
                stored.AddOutput<int>("nRet", -1);
                stored.AddOutput<long>("nAmount", -1);
                stored.Run();
                var ret = stored.GetOutput<int>("nRet");
                if (ret != 0) return ret;
                amount = stored.GetOutput<long>("nAmount");
            }

            return 0;
        }

        /// <summary>
        /// Follows the same return contract as WithdrawHolyPromiseReward, but runs
        /// usp_HolyPromise_getRemainMoney instead.
        /// </summary>
        internal static int GetHolyPromiseReward(int masterNo, out long amount)
        {
            amount = 0;
            using (var stored = new StoredProcedure("usp_HolyPromise_getRemainMoney", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nCharNo", masterNo);
                stored.AddOutput<int>("nRet", -1);
                stored.AddOutput<long>("nAmount", -1);
                stored.Run();
                var ret = stored.GetOutput<int>("nRet");
                if (ret != 0) return ret;
                amount = stored.GetOutput<long>("nAmount");
            }
            return 0;
        }
    }
}
