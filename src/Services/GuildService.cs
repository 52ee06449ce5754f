/*
 * Keeps in-memory caches of guilds, guild academies and their members, filling them from stored
 * procedures over the server's ODBC connection and linking characters to them. Load and
 * LoadAllGuilds read a guild first and its academy second, because academy loading looks the guild
 * up in Guilds. Each member loader adds every row both to its owner's Members list and to a static
 * lookup by character number. SetGuild asks the database for a character's guild and academy
 * numbers, loads them on demand through GetGuild and refreshes the member records from the live
 * character.
 */
using System;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.Guild;
using REDLib.Networking;
using REDLib.SQL;
using REDLib.Threading;

namespace ZoneServer.Services
{
    internal static class GuildService
    {
        /// <summary>
        /// Guilds keyed by guild ID. A guild is added here before its enemy guild is loaded, which
        /// keeps two guilds that name each other as enemies from loading each other forever.
        /// </summary>
        public static FastDictionary<int, Guild> Guilds              = new FastDictionary<int, Guild>();
        /// <summary>
        /// Academies keyed by the ID of the guild that owns them, so an academy number and its
        /// guild number are the same key.
        /// </summary>
        public static FastDictionary<int, GuildAcademy> GuildAcademies = new FastDictionary<int, GuildAcademy>();
        /// <summary>
        /// Guild members keyed by character number, filled from each loaded guild's member rows and
        /// updated by SetGuild.
        /// </summary>
        public static FastDictionary<int, GuildMember> GuildMembers    = new FastDictionary<int, GuildMember>();
        /// <summary>
        /// Academy members keyed by character number, filled by LoadGuildAcademyMembers and by
        /// SetGuild.
        /// </summary>
        public static FastDictionary<int, GuildAcademyMember> GuildAcademyMembers    = new FastDictionary<int, GuildAcademyMember>();

        #region Loading
        /// <summary>
        /// Loads the guild and then its academy, each loader skipping what is already cached, and
        /// returns the cached guild. The order matters because LoadGuildAcademy returns early
        /// unless the guild is already in Guilds.
        /// </summary>
        internal static Guild Load(int nNo)
        {
            LoadGuild(nNo);
            LoadGuildAcademy(nNo);

            return Guilds[nNo];
        }

        /// <summary>
        /// Runs p_Guild_GetList and loads each listed guild with its academy; guilds already cached
        /// are skipped by the loaders' own checks, so this can run after on-demand loads without
        /// adding them twice.
        /// </summary>
        internal static void LoadAllGuilds()
        {
            using (var command = new StoredProcedure("p_Guild_GetList", Program.ServerInstance.ODBCConnection))
            using (OdbcDataReader r = command.RunReader())
            {
                if (!r.HasRows)
                    return;
                while (r.Read())
                {
                    // Column 0 holds the guild number, read once for the guild and again for its
                    // academy.
                    LoadGuild(r.GetInt32(0)); // nNo
                    LoadGuildAcademy(r.GetInt32(0)); // nNo
                }
            }
        }

        /// <summary>
        /// Reads one guild row by number into a Guild, loads its members, caches it and resolves
        /// its enemy. A guild already in Guilds, or a number with no rows, leaves the cache
        /// unchanged.
        /// </summary>
        internal static void LoadGuild(int nNo)
        {
            if (Guilds.ContainsKey(nNo))
                return;
            using (var command = new StoredProcedure("p_Guild_Get", Program.ServerInstance.ODBCConnection))
            {
                command.AddParameter("nNo", nNo);
                using (OdbcDataReader r = command.RunReader())
                {
                    if (!r.HasRows)
                        return;
                    while (r.Read())
                    {
                        // Columns are read by position, so their order must match the procedure's
                        // result set. MaxMemberCount keeps only the low byte of the stored value,
                        // so 300 would become 44.
                        var g = new Guild()
                        {
                            ID                  = nNo,
                            Name                = r.GetString(0), //strName 
                            Password            = r.GetString(1), //strPasswd 
                            MaxMemberCount      = (ushort)((byte)r.GetInt16(2)), //nMaxMemberCount 
                            Money               = r.GetInt64(3), //i64Money 
                            Type                = (GuildType)r.GetByte(4), //nType 
                            Grade               = r.GetByte(5), //nGrade 
                            Fame                = r.GetInt32(6), //nFame 
                            StoneLevel          = (ushort)r.GetInt16(7), //nStoneLevel 
                            EXP                 = r.GetInt64(8), //nExp 
                            CreateDate          = r.GetDateTime(9), //dtCreateDate 
                            WarRequestDate      = r.GetDateTime(10), //dtWarRequestDate 
                            WarStartDate        = r.GetDateTime(11), //dtWarStartDate 
                            WarEndDate          = r.GetDateTime(12), //dtWarEndDate 
                            EnemyNo             = r.GetInt32(13), //uidEnemyGuild 
                            WarWinCount         = r.GetInt32(14), //nWarWinCount 
                            WarLoseCount        = r.GetInt32(15), //nWarLoseCount 
                            WarDrawCount        = r.GetInt32(16), //nWarDrawCount 
                            DismissStatus       = (GuildDismissStatus)r.GetByte(17), //byDismissStatus 
                            DismissDate         = r.GetDateTime(18), //dtDismissDate 
                            NoticeDate          = r.GetDateTime(19), //dtNoticeDate 
                            NoticeAuthor        = r.GetString(20), //szNoticeWriteUser 
                            Notice              = r.GetString(21), //szNotice 
                            Intro               = r.GetString(22), //szIntro 
                            Emblem              = new GuildEmblem
                            {
                                FileNo          = r.GetByte(23),
                                IconNo          = r.GetByte(24),
                            },
                        };
                        // Members load before the guild is cached, so the guild appears in Guilds
                        // together with its member list.
                        LoadGuildMembers(g);
                        Guilds.Add(g.ID, g);

                        // Enemy resolution comes after the Add so mutual enemies end: loading
                        // guild 5 with enemy 7 loads 7, whose Load(5) finds 5 cached and returns
                        // it.
                        if (g.EnemyNo > 0)
                            g.Enemy = Load(g.EnemyNo);
                    }
                }
            }
        }

        /// <summary>
        /// Reads each member row of the guild, adds it to GuildMembers by character number and to
        /// the guild's own Members list, and links it back to the guild. No rows leaves both
        /// untouched.
        /// </summary>
        internal static void LoadGuildMembers(Guild guild)
        {
            using (var command = new StoredProcedure("p_Guild_Member_GetAll", Program.ServerInstance.ODBCConnection))
            {
                command.AddParameter("nNo", guild.ID);
                using (OdbcDataReader r = command.RunReader())
                {
                    if (!r.HasRows)
                        return;
                    while (r.Read())
                    {
                        // Level is read as a 16-bit value and cast to byte, keeping only its low 8
                        // bits.
                        var m = new GuildMember()
                        {
                            CharNo      = r.GetInt32(0), //nCharID 
                            JoinDate    = r.GetDateTime(1), //dtJoinDate 
                            Grade       = (GuildMemberGrade)r.GetByte(2), //nGrade 
                            Flags       = r.GetInt32(3), //option 
                            EXPRatio    = (ushort)r.GetInt16(4), //nChangeExpRate 
                            Intro       = r.GetString(5), //szIntro 
                            Name        = r.GetString(6), //strName 
                            Class       = (CharacterClass)r.GetByte(7), //nClass 
                            Level       = (byte)r.GetInt16(8), //nLevel 
                            MapIndx     = r.GetString(9), //strLocateMapIndx 
                            LastLogin   = r.GetDateTime(10), //dtLastLogin 
                            Guild       = guild,
                        };
                        GuildMembers.Add(m.CharNo, m);
                        guild.Members.Add(m);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the academy of an already cached guild; it does nothing if the academy is cached
        /// or the guild is not, so LoadGuild must run first.
        /// </summary>
        internal static void LoadGuildAcademy(int nNo)
        {
            if (GuildAcademies.ContainsKey(nNo) || !Guilds.TryGetValue(nNo, out Guild guild))
                return;
            using (var command = new StoredProcedure("usp_GuildAcademy_Get", Program.ServerInstance.ODBCConnection))
            {
                command.AddParameter("nNo", nNo);
                using (OdbcDataReader r = command.RunReader())
                {
                    if (!r.HasRows)
                        return;
                    while (r.Read())
                    {
                        // The leader is looked up among the guild's loaded members by the ID in
                        // column 1, falling back to guild.Master when none matches. Column 3 is
                        // not read; Rank is set to 1 for each academy.
                        var g = new GuildAcademy()
                        {
                            Guild        = guild,
                            Master       = guild.Members.FirstOrDefault(m => m.CharNo == r.GetInt32(1)) ?? guild.Master, //nLeaderUid 
                            MaxMembers   = (ushort)r.GetInt16(2), //nMaxMemberCount 
                            Rank         = 1, //nRank 
                            Points       = r.GetInt32(4), //nReputePoint
                            BuffEndDate  = r.GetDateTime(5), //dtBoostEndDate 
                            NoticeDate   = r.GetDateTime(6), //dtWriteDate 
                            Notice       = r.GetString(7), //szNotice 
                            Intro        = r.GetString(8), //szIntro 
                        };
                        
                        // The academy is attached to its guild before its members load, and cached
                        // under the guild's ID, which SetGuild relies on when it passes an academy
                        // number to GetGuild.
                        guild.GuildAcademy = g;
                        LoadGuildAcademyMembers(g);
                        GuildAcademies.Add(g.Guild.ID, g);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the academy's member rows, selected by the owning guild's ID, into
        /// GuildAcademyMembers and the academy's Members list. Column 4 is not read, and LastLogin
        /// comes from GetDate.
        /// </summary>
        internal static void LoadGuildAcademyMembers(GuildAcademy guildAcademy)
        {
            using (var command = new StoredProcedure("usp_GuildAcademy_getMemberList", Program.ServerInstance.ODBCConnection))
            {
                command.AddParameter("nNo", guildAcademy.Guild.ID);
                using (OdbcDataReader r = command.RunReader())
                {
                    if (!r.HasRows)
                        return;
                    while (r.Read())
                    {
                        var m = new GuildAcademyMember()
                        {
                            CharNo           = r.GetInt32(0), //nCharID 
                            JoinLevel        = (byte)r.GetInt16(1), //nJoinLevel 
                            JoinDate         = r.GetDateTime(2), //dtJoinDate 
                            Grade            = (GuildAcademyMemberGrade)r.GetByte(3), //nGrade 
                            ChatBanTime      = r.GetInt32(5), //nChatBanTime 
                            Name             = r.GetString(6), //strName 
                            Level            = (byte)r.GetInt16(7), //nLevel 
                            MapIndx          = r.GetString(8), //strLocateMapIndx 
                            LastLogin        = r.GetDate(9), //dtLastLogin 
                            Class            = (CharacterClass)r.GetByte(10), //byClass 
                            GuildAcademy     = guildAcademy,
                        };
                        GuildAcademyMembers.Add(m.CharNo, m);
                        guildAcademy.Members.Add(m);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Ties a character to its guild and academy using the membership the database reports now,
        /// so joins or leaves made since the cache was filled are picked up.
        /// </summary>
        internal static void SetGuild(Character character)
        {
            var guildno  = GetGuildNo(character.CharNo);
            var acadno = GetGuildAcademyNo(character.CharNo);

            // Links are cleared first so a character that has left a guild or academy keeps no
            // stale reference.
            character.Guild = null;
            character.GuildAcademy = null;
            character.GuildMember = null;
            character.GuildAcademyMember = null;
            
            // The output parameter is seeded with -1, so the > 0 test treats both -1 and 0 as no
            // guild.
            if (guildno > 0 && GetGuild(guildno, out Guild guild))
            {
                character.Guild = guild;
                // The guild's academy is set here but replaced below when the character belongs to
                // an academy itself.
                character.GuildAcademy = guild.GuildAcademy;
                character.GuildMember = guild.Members.Filter(m => m.CharNo == character.CharNo)[0];
                // When no cached member matched, a minimal member is built from the character,
                // list entries with the same character number are removed, and the lookup entry is
                // written by indexer so an existing key is replaced.
                if (character.GuildMember == null)
                {
                    character.GuildMember = new GuildMember { CharNo = character.CharNo, Name = character.Name, Guild = guild };
                    guild.Members.RemoveAll(member => member.CharNo == character.CharNo);
                    guild.Members.Add(character.GuildMember);
                    GuildMembers[character.CharNo] = character.GuildMember;
                }
                // Refreshes class, level, map, last login and the live character link on the
                // member record.
                Assign(character.GuildMember, character);
            }

            // Academies are stored under their guild's ID, so the academy number is resolved
            // through GetGuild and that guild's GuildAcademy is used.
            if (acadno > 0 && GetGuild(acadno, out Guild acade))
            {
                character.GuildAcademy = acade.GuildAcademy;
                character.GuildAcademyMember = acade.GuildAcademy.Members.Filter(m => m.CharNo == character.CharNo)[0];
                // Same recovery as for guild members, applied to the academy's list and
                // GuildAcademyMembers.
                if (character.GuildAcademyMember == null)
                {
                    character.GuildAcademyMember = new GuildAcademyMember { CharNo = character.CharNo, Name = character.Name, GuildAcademy = acade.GuildAcademy };
                    acade.GuildAcademy.Members.RemoveAll(member => member.CharNo == character.CharNo);
                    acade.GuildAcademy.Members.Add(character.GuildAcademyMember);
                    GuildAcademyMembers[character.CharNo] = character.GuildAcademyMember;
                }
                Assign(character.GuildAcademyMember, character);
            }
        }

        /// <summary>
        /// Returns a cached guild or loads it; a null from the Guilds indexer is treated as not
        /// loaded, and the result reports whether a guild was obtained.
        /// </summary>
        internal static bool GetGuild(int nNo, out Guild guild)
        {
            if ((guild = Guilds[nNo]) == null) // Guild is not loaded
                guild = Load(nNo);

            return guild != null;
        }

        /// <summary>
        /// Reads the character's guild number from p_Guild_GetMyNo through an output parameter
        /// seeded with -1.
        /// </summary>
        internal static int GetGuildNo(int charNo)
        {
            using (var command = new StoredProcedure("p_Guild_GetMyNo", Program.ServerInstance.ODBCConnection))
            {
                command.AddParameter("nCharNo", charNo);
                command.AddOutput<int>("nNo", -1);
                return command.Run().GetOutput<int>("nNo");
            }
        }

        /// <summary>
        /// Same pattern as GetGuildNo, for the academy number through usp_GuildAcademy_GetMyNo.
        /// </summary>
        internal static int GetGuildAcademyNo(int charNo)
        {
            using (var command = new StoredProcedure("usp_GuildAcademy_GetMyNo", Program.ServerInstance.ODBCConnection))
            {
                command.AddParameter("nCharNo", charNo);
                command.AddOutput<int>("nNo", -1);
                return command.Run().GetOutput<int>("nNo");
            }
        }

        /// <summary>
        /// Writes the guild's in-memory Money to the database; the nRet output is registered but
        /// its value is not read here.
        /// </summary>
        internal static void SaveMoney(Guild guild)
        {
            using (var command = new StoredProcedure("p_Guild_SetMoney", Program.ServerInstance.ODBCConnection))
            {
                command.AddParameter("nNo", guild.ID);
                command.AddParameter("nMoney", guild.Money);
                command.AddOutput<byte>("nRet", -1);
                command.Run();
            }
        }

        /// <summary>
        /// Copies the character's class, level and map onto its guild member record, stamps
        /// LastLogin with local time and links the character.
        /// </summary>
        internal static void Assign(GuildMember member, Character character)
        {
            member.Class        = character.Class;
            member.Level        = character.Level;
            member.MapIndx      = character.MapIndx;
            member.LastLogin    = DateTime.Now;
            member.Character    = character;
        }

        /// <summary>
        /// Academy counterpart of the method above, setting the same fields.
        /// </summary>
        internal static void Assign(GuildAcademyMember member, Character character)
        {
            member.Class        = character.Class;
            member.Level        = character.Level;
            member.MapIndx      = character.MapIndx;
            member.LastLogin    = DateTime.Now;
            member.Character    = character;
        }


        /// <summary>
        /// Rebuilds the character's guild storage inventory: clears it, loads the guild's items,
        /// then fills package data and options for each item. Characters without a guild are left
        /// untouched.
        /// </summary>
        internal static void UpdateGuildStorage(Character character)
        {
            if (character.Guild == null)
                return;

            character.GetInventory(InventoryType.Guild).Items.Clear();
            using (var command = new StoredProcedure("p_Item_GetListType", Program.ServerInstance.ODBCConnection))
            {
                // The guild ID is passed as nCharNo, so storage rows are read under the guild's
                // number rather than the character's.
                command.AddParameter("nCharNo", character.Guild.ID);
                command.AddParameter("nStorageType", (byte) InventoryType.Guild);
                using (OdbcDataReader r = command.RunReader())
                {
                    if (r.HasRows)
                        while (r.Read())
                        {
                            // Column 0 is the item key, column 1 the slot and column 2 the item
                            // ID; rows whose item ID is absent from Program.ItemInfo are skipped.
                            if (!Program.ItemInfo.TryGetValue(Convert.ToUInt16(r.GetValue(2)), out Item item))
                                continue;
                            // Each loaded item is owned by the character that asked for the
                            // refresh.
                            var instance = new ItemInstance(item)
                            {
                                Key          = Convert.ToInt64(r.GetValue(0)),
                                Inventory    = character.GetInventory(InventoryType.Guild),
                                InventoryNo  = Convert.ToByte(r.GetValue(1)),
                                Owner        = character,
                            };
                            instance.Inventory.Items.Add(instance);
                        }
                }
            }

            foreach (var i in character.GetInventory(InventoryType.Guild).Items)
            {
                // Package items also need their mob list, title and enchantments loaded.
                if (i.Item.Class == ItemClass.Package)
                {
                    LicenseService.GetMobList(i);
                    LicenseService.GetTitle(i);
                    SocketService.GetEnchantments(i);
                }

                // One option query per item; when it has no rows, continue moves on to the next
                // item and the using blocks still dispose the reader and command.
                using (var command = new StoredProcedure("p_Item_GetOptionAll", Program.ServerInstance.ODBCConnection))
                {
                    command.AddParameter("nItemKey", i.Key);
                    using (OdbcDataReader r = command.RunReader())
                    {
                        if (!r.HasRows)
                            continue;
                        while (r.Read())
                        {
                            // Each option row is a 16-bit type and a 64-bit value set on the item.
                            ItemOptionType nType = (ItemOptionType)r.GetInt16(0);
                            long nValue = r.GetInt64(1);
                            i.SetOption(nType, nValue);
                        }
                    }
                }
            }
        }

        internal static void Login(Character character)
        {
        }
    }
}
