/*
 * Starts the zone server and, in LoadData, reads the server's data tables from files under
 * ShinePath into public static tables that the rest of the server reads through Program. LoadData
 * runs in a fixed order because later sections look up entries built by earlier ones: fields
 * before maps, the item support tables before ItemInfo, quests before NPCs, SubAbState before
 * AbState, multi-hit and soul tables before active skills, and active skills before item use
 * skills and mob weapons. Each section assigns a new instance to its field before filling it.
 * Several consistency failures log, call ServerInstance.Stop(null) and return, which leaves every
 * later table with its previous value or null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using ZoneServer.Services;
using REDLib;
using REDLib.Collections;
using REDLib.CharacterTitles;
using REDLib.CollectCard;
using REDLib.Debugging;
using REDLib.Extensions;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Effects;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Mobs;
using REDLib.GameObjects.Movers;
using REDLib.GameObjects.NPC;
using REDLib.IO;
using REDLib.KQ;
using REDLib.Mathematics;
using REDLib.MiniHouse;
using REDLib.Quests;
using REDLib.Skills;
using REDLib.Threading;
using REDLib.World;

namespace ZoneServer
{
    /// <summary>
    /// Holds the server instance and every loaded table as public static fields, so other code
    /// reads them directly. LoadData fills them from one thread, except the move-block parsing it
    /// hands to queued work items.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Assigned by Main before Start runs. LoadData uses it to read the SERVER/Number config
        /// value and to stop the server on data errors, so it must be set before LoadData is
        /// called.
        /// </summary>
        public static ZoneServer ServerInstance;
        /// <summary>
        /// Root folder of the data files. Every path is built by plain concatenation, such as
        /// ShinePath followed by "ClassName.shn", so the value must end with a path separator.
        /// </summary>
        public static string ShinePath;

        #region SHN Properties

        /// <summary>Data from AbState.shn</summary>
        public static FastConcurrentDictionary<string, AbState> AbState;

        /// <summary>Data from AbState.shn (index is the abstate idx)</summary>
        public static FastConcurrentDictionary<uint, AbState> AbStateByIndx;

        /// <summary>Reverse lookup from AbState.shn</summary>
        public static FastConcurrentDictionary<ushort, string> AbStateIndxs;

        /// <summary>Data from ActiveSkill.shn</summary>
        public static FastConcurrentDictionary<string, ActiveSkill> ActiveSkill;

        /// <summary>Reverse lookup from ActiveSkill.shn</summary>
        public static FastConcurrentDictionary<ushort, string> ActiveSkillIndxs;

        /// <summary>Data from AdminLvSet.shn</summary>
        public static FastConcurrentDictionary<string, AdminCommand> AdminLvSet;

        /// <summary>
        /// Item binding rules from BelongTypeInfo.shn, keyed by row ID. ItemInfo looks up each
        /// item's binding here by its column 52, so this table must be filled first.
        /// </summary>
        public static FastConcurrentDictionary<int, BelongType> BelongTypeInfo;

        /// <summary>
        /// Titles from CharacterTitleData.shn, keyed by title type. Each entry carries up to four
        /// title levels, keyed 0-3 by slot.
        /// </summary>
        public static FastConcurrentDictionary<CHARACTER_TITLE_TYPE, CharacterTitle> CharacterTitleData;

        /// <summary>Data from ChargedDeletableBuff.shn</summary>
        public static FastList<string> ChargedDeletableBuff;

        /// <summary>Data from ChargedEffect.shn</summary>
        public static FastConcurrentDictionary<ushort, ChargedEffect> ChargedEffect;

        /// <summary>Data from ChatColor.shn</summary>
        public static FastList<byte> ChatColor;

        /// <summary>Data from ClassName.shn</summary>
        public static FastConcurrentDictionary<CharacterClass, string> ClassName;

        /// <summary>
        /// Cards from CollectCard.shn, grouped by the group number in column 3, with each list in
        /// file order.
        /// </summary>
        public static FastConcurrentDictionary<uint, FastList<Card>> CollectCard;

        /// <summary>
        /// The same Card objects as in CollectCard, indexed by card ID.
        /// </summary>
        public static FastConcurrentDictionary<ushort, Card> CollectCardByID;

        /// <summary>
        /// Maps a card ID to the card's item index name, the reverse of Card.ItemIndx.
        /// </summary>
        public static FastConcurrentDictionary<ushort, string> CardItemIndxs;

        /// <summary>
        /// Per-card drop rate from CollectCardDropRate.shn. Each card built from CollectCard.shn
        /// reads its DropRate here by ID, so this table loads first.
        /// </summary>
        public static FastConcurrentDictionary<ushort, ushort> CollectCardDropRate;

        /// <summary>
        /// Maps a mob index name to a card group number from CollectCardMobGroup.shn. The first row
        /// for each mob wins.
        /// </summary>
        public static FastConcurrentDictionary<string, uint> CollectCardMobGroup;

        /// <summary>
        /// Card rewards keyed by reward ID. The first row for each ID wins.
        /// </summary>
        public static FastConcurrentDictionary<ushort, CardReward> CollectCardReward;

        /// <summary>
        /// Star lot and drop rate rows for each card grade from CollectCardStarRate.shn, kept in
        /// file order.
        /// </summary>
        public static FastConcurrentDictionary<CardGrade, FastList<CardStars>> CollectCardStarRate;

        /// <summary>
        /// Title types earned for each card item index name, from CollectCardTitle.shn. Each card
        /// copies its list from here.
        /// </summary>
        public static FastConcurrentDictionary<string, FastList<CHARACTER_TITLE_TYPE>> CollectCardTitle;

        /// <summary>
        /// Three socket rates for each item grade, from columns 1-3 of EnchantSocketRate.shn. The
        /// first row for each grade wins.
        /// </summary>
        public static FastConcurrentDictionary<GradeType, FastList<int>> EnchantSocketRate;

        /// <summary>Data from ExpRecalculation.txt -> ByLevelDiff</summary>
        public static FastConcurrentDictionary<int, int> EXPRecalculationByLevelDiff;

        /// <summary>
        /// Gather entries from Gather.shn in file order. Each holds its type and the item IDs of up
        /// to three tools.
        /// </summary>
        public static FastList<Gather> Gather;

        /// <summary>Data from ItemAction.shn</summary>
        public static FastConcurrentDictionary<ushort, FastList<ItemAction>> ItemAction;

        /// <summary>Data from ItemActionCondition.shn</summary>
        public static FastConcurrentDictionary<ushort, ItemActionCondition> ItemActionCondition;

        /// <summary>Data from ItemActionEffect.shn</summary>
        public static FastConcurrentDictionary<ushort, ItemActionEffect> ItemActionEffect;

        /// <summary>Data from ItemInfo.shn</summary>
        public static FastConcurrentDictionary<ushort, Item> ItemInfo;

        /// <summary>Reverse lookup from ItemInfo.shn</summary>
        public static FastConcurrentDictionary<string, ushort> ItemIDs;

        /// <summary>Data from ItemSort.shn</summary>
        public static FastList<string> ItemSort;

        /// <summary>
        /// Kingdom quests from KingdomQuest.shn in file order. Each one links to its map set, its
        /// team settings and its allowed classes.
        /// </summary>
        public static FastList<KingdomQuest> KingdomQuest;

        /// <summary>
        /// Map sets from KingdomQuestMap.shn, keyed by row position (0, 1, 2, ...) rather than by a
        /// column value. KingdomQuest.shn column 26 indexes into it.
        /// </summary>
        public static FastConcurrentDictionary<ushort, KQMap> KingdomQuestMap;

        /// <summary>
        /// Team settings from KQTeam.shn, keyed by column 0. KingdomQuest matches each quest's own
        /// ID against this key.
        /// </summary>
        public static FastConcurrentDictionary<ushort, KQTeamInfo> KQTeam;

        /// <summary>Data from MapInfo.shn / World/Field.txt</summary>
        public static FastConcurrentDictionary<string, REDLib.World.Map> MapInfo;

        /// <summary>Reverse lookup MapInfo.shn</summary>
        public static FastConcurrentDictionary<string, ushort> MapIDs;

        /// <summary>Data from MapInfo.shn</summary>
        public static FastConcurrentDictionary<string, Vector2> MapRegens;

        /// <summary>
        /// Market category for each key from MarketSearchInfo.shn. ItemInfo takes each item's
        /// category from here by its column 7.
        /// </summary>
        public static FastConcurrentDictionary<uint, MarketSearch> MarketSearchInfo;

        /// <summary>
        /// Mini houses keyed by handle. Each row whose item index name is unknown is skipped.
        /// </summary>
        public static FastConcurrentDictionary<ushort, MiniHouse> MiniHouse;

        /// <summary>Data from MobInfo.shn / MobInfoServer.shn</summary>
        public static FastConcurrentDictionary<string, Mob> MobInfo;

        /// <summary>
        /// The killer identities allowed for a mob, keyed by MobKillAble.shn row ID.
        /// MobInfoServer.shn column 8 picks the list for each mob, so several mobs can share one
        /// list object.
        /// </summary>
        public static FastConcurrentDictionary<uint, FastList<MobKillerIdentity>> MobKillAble;

        /// <summary>
        /// Pairs from MobKillAnnounce.shn, with both columns narrowed to ushort. The first row for
        /// each key wins.
        /// </summary>
        public static FastConcurrentDictionary<ushort, ushort> MobKillAnnounce;

        /// <summary>
        /// Mounts keyed by index name. MoverHG.shn adds hunger settings, and MoverItem.shn links
        /// each mount to its item in both directions.
        /// </summary>
        public static FastConcurrentDictionary<string, Mover> MoverMain;

        /// <summary>
        /// Mount upgrade rows keyed by their position in MoverUpgradeEffect.shn, starting at 0 for
        /// the first row.
        /// </summary>
        public static FastConcurrentDictionary<byte, MoverUpgradeEffect> MoverUpgradeEffect;

        /// <summary>
        /// Multi-hit rows grouped by hit ID. Each active skill keeps only the rows whose SkillStep
        /// equals its own Step.
        /// </summary>
        public static FastConcurrentDictionary<ushort, FastList<MultiHit>> MultiHitType;

        /// <summary>
        /// Vaults from MysteryVaultServer.shn, one for each vault item index name. Each vault holds
        /// its rows in file order.
        /// </summary>
        public static FastList<MysteryVault> MysteryVaultServer;

        /// <summary>
        /// Passive skills keyed by index name. Only ID, IndxName and Name are read.
        /// </summary>
        public static FastConcurrentDictionary<string, PassiveSkill> PassiveSkill;

        /// <summary>Reverse lookup from PassiveSkill.shn</summary>
        public static FastConcurrentDictionary<ushort, string> PassiveSkillIndxs;

        /// <summary>
        /// Value for each member count from PartyBonusByMember.shn. The first row for each count
        /// wins.
        /// </summary>
        public static FastConcurrentDictionary<byte, ushort> PartyBonusByMember;

        /// <summary>
        /// Quests keyed by ID, filled by LoadQuests from the length-prefixed records in
        /// QuestData.shn. NPC loading searches it for the quests each NPC starts.
        /// </summary>
        public static FastConcurrentDictionary<ushort, Quest> QuestData;

        /// <summary>
        /// Random option groups keyed by index name. RandomOption.shn fills Options by option type,
        /// and RandomOptionCount.shn appends count limits.
        /// </summary>
        public static FastConcurrentDictionary<string, RandomOptionGroup> RandomOption;

        /// <summary>Data from the SHN files used for clientside checks</summary>
        public static FastConcurrentDictionary<SHN_DATA_FILE_INDEX, string> SHNChecksums;

        /// <summary>Data from SingleData.shn</summary>
        public static FastConcurrentDictionary<string, ushort> SingleData;

        /// <summary>Data from SubAbState.shn</summary>
        public static FastConcurrentDictionary<string, FastDictionary<int, SubAbState>> SubAbState;

        /// <summary>
        /// Town portal targets keyed by column 0 of TownPortal.shn. The first row for each key
        /// wins.
        /// </summary>
        public static FastConcurrentDictionary<byte, TownPortalInfo> TownPortal;

        /// <summary>
        /// Upgrade groups keyed by ID. Each holds twelve values keyed 1-12, read from columns 3-14.
        /// </summary>
        public static FastConcurrentDictionary<ushort, ItemUpgradeGroup> UpgradeInfo;

        /// <summary>
        /// Classes allowed for each use-class ID. A class is included when its column (1-26) holds
        /// 1, and the column number itself becomes the CharacterClass value.
        /// </summary>
        public static FastConcurrentDictionary<int, FastList<CharacterClass>> UseClassTypeInfo;

        /// <summary>Data from WeaponAttrib.shn</summary>
        public static FastConcurrentDictionary<byte, WeaponAttribute> WeaponAttrib;

        /// <summary>
        /// Common character settings. Common rows set properties by name, and StatTable rows fill
        /// NextEXP and EXPLostAtPVP for each level.
        /// </summary>
        public static CharacterCommon ChrCommon;

        /// <summary>
        /// Soul damage rates keyed by soul count, then by slot 0-7, read from columns 1-8 of
        /// DamageBySoul.txt.
        /// </summary>
        public static FastConcurrentDictionary<byte, FastDictionary<byte, int>> DamageBySoul;

        /// <summary>
        /// Field settings from World/Field.txt, keyed by client map ID. MapInfo builds a map only
        /// for a field whose ZoneNo matches this server.
        /// </summary>
        public static FastConcurrentDictionary<string, Field> Field;

        /// <summary>
        /// Level ranges keyed by field index name, then by level key, from FieldLvCondition.shn. A
        /// repeated pair stops the server.
        /// </summary>
        public static FastConcurrentDictionary<string, FastDictionary<byte, MinMax<byte, byte>>> FieldLvCondition;

        /// <summary>
        /// Instance dungeon modes grouped by map index name, then keyed by ModeIDLv. A later row
        /// for the same map and mode replaces the earlier one.
        /// </summary>
        public static FastConcurrentDictionary<string, FastDictionary<byte, InstanceDungeon>> InstanceDungeon;

        /// <summary>
        /// Drop groups keyed by index name. ItemInfoServer.shn adds items to them, and
        /// ItemDropTable.txt links them to mobs.
        /// </summary>
        public static FastConcurrentDictionary<string, ItemDropGroup> ItemDropGroup;

        /// <summary>
        /// Public methods of ZoneServer.Callbacks.ItemFunctions, keyed by method name.
        /// </summary>
        public static FastConcurrentDictionary<string, MethodInfo> ItemFunction;

        /// <summary>
        /// Mob regen groups keyed by map index name, then by group index name. Only maps loaded on
        /// this zone are included.
        /// </summary>
        public static FastConcurrentDictionary<string, FastDictionary<string, MobRegenGroup>> MobRegen;

        /// <summary>
        /// NPC instances grouped by the map name in column 1 of the ShineNPC table.
        /// </summary>
        public static FastConcurrentDictionary<string, FastList<NPCInstance>> NPC;

        /// <summary>
        /// Parameters for each class and level, from World/Param&lt;class name&gt;Server.txt. A
        /// class with no file still gets an empty dictionary.
        /// </summary>
        public static FastConcurrentDictionary<CharacterClass, FastDictionary<int, Parameters>> ParamServer;

        /// <summary>
        /// Maps a script key to its text. When several files define one key, the first file read
        /// wins.
        /// </summary>
        public static FastConcurrentDictionary<string, string> Script;

        /// <summary>
        /// Maps a script key to its text within each script file name, without the first-wins rule
        /// that Script applies.
        /// </summary>
        public static FastConcurrentDictionary<string, FastDictionary<string, string>> ScriptByFile;

        /// <summary>
        /// Recall points keyed by column 0, each holding a map index and X/Y. The first row for
        /// each key wins.
        /// </summary>
        public static FastConcurrentDictionary<string, RecallCoord> RecallCoord;

        #endregion

        /// <summary>
        /// The unhandled-exception handler is registered before the server is built. That way a
        /// failure in the constructor or in Start also reaches MiniDump.TopLevelFilter.
        /// </summary>
        private static void Main()
        {
            AppDomain.CurrentDomain.UnhandledException += MiniDump.TopLevelFilter;
            ServerInstance = new ZoneServer();
            // Start runs on the instance already stored in ServerInstance, so code running during
            // startup can reach it through Program.ServerInstance.
            ServerInstance.Start();
        }

        /// <summary>
        /// Rebuilds each table from the files under ShinePath, one section at a time. Each section
        /// looks up only tables filled above it. A broken cross-reference or duplicate is logged
        /// and either skips the row or, in the more serious cases, stops the server and returns
        /// early. Move-block parsing is handed to the thread pool, so map block data may still be
        /// filling after this method returns.
        /// </summary>
        public static void LoadData()
        {
            #region SHNChecksums

            SHNChecksums = new FastConcurrentDictionary<SHN_DATA_FILE_INDEX, string>();

            // Tries the first 50 values of SHN_DATA_FILE_INDEX. Each value's name without the SHN_
            // prefix is the file name, so a value named SHN_ItemInfo maps to ShinePath followed by
            // "ItemInfo.shn".
            for (int i = 0; i < 50; i++)
            {
                var file = string.Format("{0}{1}.shn", ShinePath, ((SHN_DATA_FILE_INDEX) i).ToString().Replace("SHN_", ""));
                // An absent file is skipped, so the dictionary holds checksums only for files that
                // exist.
                if (!File.Exists(file))
                    continue;

                SHNChecksums.Add((SHN_DATA_FILE_INDEX) i, SHNFileCheckSum.GetCheckSum(file));
            }

            #endregion

            #region World

            // Both world tables come from one text file holding a FieldList table and an
            // InstanceDungeon table. Field must be filled before MapInfo, which loads only maps
            // that have a field here.
            Field = new FastConcurrentDictionary<string, Field>();
            InstanceDungeon = new FastConcurrentDictionary<string, FastDictionary<byte, InstanceDungeon>>();

            using (var file = new ShineTableReader(string.Format("{0}World/Field.txt", ShinePath)))
            {
                using (var reader = new DataTableReader(file["FieldList"]))
                using (var readerInstDungeon = new DataTableReader(file["InstanceDungeon"]))
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // The first row for each client map ID wins. Later duplicates are
                            // ignored.
                            if (!Field.ContainsKey(reader.GetString(0)))
                            {
                                // Columns are read by fixed position. Column 2 is used only for
                                // the sub range below, and columns 24-32 only for the regen
                                // points.
                                var f = new Field
                                {
                                    MapIDClient = reader.GetString(0),
                                    SubFrom = reader.GetString(1),

                                    SubHandles = new ConcurrentQueue<int>(),

                                    MapName = reader.GetString(4),
                                    Type = (FieldMapType) reader.GetByte(5),

                                    ImmortalSeconds = reader.GetInt16(8),
                                    ScriptName = reader.GetString(9),

                                    CanAttackEnemyGuild = reader.GetByte(12) != 0,
                                    NeedParty = reader.GetByte(13) != 0,
                                    IsPKKQ = reader.GetByte(16) != 0,
                                    IsPVP = reader.GetByte(17) != 0,
                                    IsPartyBattle = reader.GetByte(18) != 0,
                                    LinkIN = reader.GetByte(20) != 0,
                                    LinkOUT = reader.GetByte(21) != 0,
                                    IsSystemMap = reader.GetByte(22) != 0,
                                    RegenCity = reader.GetString(23),

                                    CanRestart = reader.GetByte(33) != 0,
                                    CanTrade = reader.GetByte(34) != 0,
                                    CanMiniHouse = reader.GetByte(35) != 0,
                                    CanUseItem = reader.GetByte(36) != 0,
                                    CanUseSkill = reader.GetByte(37) != 0,
                                    CanChat = reader.GetByte(38) != 0,
                                    CanShout = reader.GetByte(39) != 0,
                                    CanBooth = reader.GetByte(40) != 0,
                                    CanProduce = reader.GetByte(41) != 0,
                                    CanRide = reader.GetByte(42) != 0,
                                    CanStone = reader.GetByte(43) != 0,
                                    CanParty = reader.GetByte(44) != 0,

                                    ExpLossByMob = Convert.ToUInt16(reader.GetValue(45)),
                                    ExpLossByPlayer = Convert.ToUInt16(reader.GetValue(46)),
                                    ZoneNo = reader.GetByte(49)
                                };

                                // When columns 1 and 2 both hold numbers, the field gets a queue
                                // of sub handles. Enumerable.Range takes a start and a count, so
                                // "100" and "3" give 100, 101 and 102. A "-" in either column
                                // keeps the empty queue and leaves IsSubLimit false.
                                if (reader.GetString(1) != "-" && reader.GetString(2) != "-")
                                {
                                    f.IsSubLimit = true;
                                    f.SubHandles =
                                        new ConcurrentQueue<int>(Enumerable.Range(int.Parse(reader.GetString(1)), int.Parse(reader.GetString(2))));
                                }

                                // Column 32 gives how many regen points follow, as X/Y pairs
                                // starting at column 24. With 3 points the reads are (24,25),
                                // (26,27) and (28,29).
                                var regenCount = reader.GetByte(32);
                                var p = 24; // start of regens
                                for (var r = 0; r < regenCount; r++)
                                {
                                    f.Regens.Add(new Vector2(reader.GetInt32(p), reader.GetInt32(p + 1)));
                                    p += 2;
                                }

                                Field.Add(f.MapIDClient, f);
                            }
                        }
                    }

                    if (readerInstDungeon.HasRows)
                    {
                        while (readerInstDungeon.Read())
                        {
                            // Groups dungeon modes by the map index name in column 3. The inner
                            // dictionary is created the first time a map appears.
                            if (!InstanceDungeon.TryGetValue(readerInstDungeon.GetString(3), out FastDictionary<byte, InstanceDungeon> instDg))
                            {
                                InstanceDungeon.Add(readerInstDungeon.GetString(3), new FastDictionary<byte, REDLib.World.InstanceDungeon>());
                                instDg = InstanceDungeon[readerInstDungeon.GetString(3)];
                            }

                            // Stores by indexer rather than Add, so a repeated map and mode pair
                            // overwrites the earlier entry without a warning.
                            instDg[readerInstDungeon.GetByte(5)] = new REDLib.World.InstanceDungeon
                            {
                                ID = readerInstDungeon.GetByte(1),
                                MapIndx = readerInstDungeon.GetString(3),
                                ScriptName = readerInstDungeon.GetString(4),
                                ModeIDLv = readerInstDungeon.GetByte(5),
                                IsGuild = readerInstDungeon.GetByte(7) == 1,
                                IsIndividual = readerInstDungeon.GetByte(8) == 1,
                                NeedQuest = (ushort) readerInstDungeon.GetInt16(9),
                                NeedItem = readerInstDungeon.GetString(10),
                                ConsumeItem = readerInstDungeon.GetByte(11) == 1,
                                LimitTime = readerInstDungeon.GetByte(12) == 1
                            };
                        }
                    }
                }
            }

            #endregion

            #region ClassName

            // The class name in column 2 is also part of the ParamServer file name below, so this
            // table must load first.
            ClassName = new FastConcurrentDictionary<CharacterClass, string>();

            using (var file = new SHNFile(string.Format("{0}ClassName.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // The first row for each class wins.
                        if (!ClassName.ContainsKey((CharacterClass) reader.GetByte(0)))
                            ClassName.Add((CharacterClass) reader.GetByte(0), reader.GetString(2));
                    }
                }
            }

            #endregion

            #region ParamServer

            ParamServer = new FastConcurrentDictionary<CharacterClass, FastDictionary<int, Parameters>>();
            // Reads one parameter file for each loaded class. A class named X reads
            // World/ParamXServer.txt.
            foreach (var kvp in ClassName)
            {
                var chrClass = kvp.Key;
                var classIndx = kvp.Value;

                // The class entry is created before the file check. A class without a parameter
                // file therefore still has an empty dictionary rather than no entry.
                if (!ParamServer.ContainsKey(chrClass))
                    ParamServer.Add(chrClass, new FastDictionary<int, Parameters>());

                var c = ParamServer[chrClass];

                if (!File.Exists(string.Format("{0}World/Param{1}Server.txt", ShinePath, classIndx)))
                    continue;

                using (var file = new ShineTableReader(string.Format("{0}World/Param{1}Server.txt", ShinePath, classIndx)))
                using (var reader = new DataTableReader(file["Param"]))
                {
                    // A file with an empty Param table leaves the class's dictionary empty and
                    // moves on to the next class.
                    if (!reader.HasRows)
                        continue;

                    while (reader.Read())
                    {
                        // Column 0 is the level key. A repeated level reuses the existing
                        // Parameters and overwrites its fields with the later row.
                        if (!c.ContainsKey(reader.GetInt32(0)))
                            c.Add(reader.GetInt32(0), new Parameters());

                        var param = c[reader.GetInt32(0)];
                        param.STR = reader.GetInt32(1);
                        param.END = reader.GetInt32(2);
                        param.INT = reader.GetInt32(3);
                        // Column 4 is skipped between INT and DEX.
                        param.DEX = reader.GetInt32(5);
                        param.SPR = reader.GetInt32(6);

                        param.HPStoneHealth = reader.GetInt32(7);
                        param.MaxHPStones = reader.GetInt32(8);
                        param.HPStonePrice = reader.GetInt32(9);
                        param.SPStoneSpirit = reader.GetInt32(10);
                        param.MaxSPStones = reader.GetInt32(11);
                        param.SPStonePrice = reader.GetInt32(12);

                        param.IllnessResistance = reader.GetInt32(25);
                        param.DiseaseResistance = reader.GetInt32(26);
                        param.CurseResistance = reader.GetInt32(27);
                        param.StunResistance = reader.GetInt32(28);
                        // MaxHP and MaxSP read 16-bit values from columns 29 and 30. The other
                        // stats read 32-bit values.
                        param.MaxHP = reader.GetInt16(29);
                        param.MaxSP = reader.GetInt16(30);

                        param.SkillPoints = reader.GetInt32(32);

                        // Writes the object back under its level. This matters only if Parameters
                        // is a value type; for a reference type it stores the same object again.
                        c[reader.GetInt32(0)] = param;
                    }
                }
            }

            #endregion

            #region ChrCommon

            // A fresh instance is created before reading, so a property not named in the Common
            // table keeps the default from CharacterCommon.
            ChrCommon = new CharacterCommon();

            // chrcommon
            using (var file = new ShineTableReader(string.Format("{0}World/ChrCommon.txt", ShinePath)))
            using (var reader = new DataTableReader(file["Common"]))
            using (var readerStat = new DataTableReader(file["StatTable"]))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Column 0 names a public instance property of CharacterCommon, and column
                        // 1 is its int value. A name with no matching property is skipped by the
                        // null-conditional call. A matching property must accept an int, since
                        // SetValue receives a boxed int.
                        typeof(CharacterCommon).GetProperty(reader.GetString(0), BindingFlags.Public | BindingFlags.Instance)
                                               ?.SetValue(ChrCommon, reader.GetInt32(1));
                    }
                }

                if (readerStat.HasRows)
                {
                    while (readerStat.Read())
                    {
                        // Column 0 is the level. The first row for each level sets NextEXP from
                        // column 1 and EXPLostAtPVP from column 30; later rows for that level are
                        // ignored.
                        if (!ChrCommon.NextEXP.ContainsKey(readerStat.GetByte(0)))
                        {
                            ChrCommon.NextEXP.Add(readerStat.GetByte(0), Convert.ToInt64(readerStat.GetValue(1)));
                            if (!ChrCommon.EXPLostAtPVP.ContainsKey(readerStat.GetByte(0)))
                                ChrCommon.EXPLostAtPVP.Add(readerStat.GetByte(0), Convert.ToInt64(readerStat.GetValue(30)));
                        }
                    }
                }

                // Runs after all Common rows, so AttackSpeed is scaled once no matter which row
                // set it: 20 becomes 2000.
                ChrCommon.AttackSpeed *= 100;
            }

            #endregion

            #region ChargedEffect

            // Keyed by the handle in column 0. ItemInfo later gives each item the entry whose
            // IndxName equals the item's IndxName.
            ChargedEffect = new FastConcurrentDictionary<ushort, ChargedEffect>();

            using (var file = new SHNFile(string.Format("{0}ChargedEffect.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // The first row for each handle wins.
                        if (!ChargedEffect.ContainsKey((ushort) reader.GetValue(0)))
                        {
                            // Each column is unboxed as the exact type it was read as before any
                            // enum or narrowing cast. EffectType, for example, needs column 3 to
                            // hold a uint. The other (uint) and (ushort) unboxing casts in this
                            // method follow the same rule for their columns.
                            var ce = new ChargedEffect
                            {
                                Handle = (ushort) reader.GetValue(0),
                                IndxName = reader.GetString(1),
                                KeepTimeHour = (ushort) reader.GetValue(2),
                                EffectType = (ChargedEffectType) (uint) reader.GetValue(3),
                                EffectValue = (ushort) reader.GetValue(4),
                                StateStrength = reader.GetByte(5)
                            };

                            ChargedEffect.Add(ce.Handle, ce);
                        }
                    }
                }
            }

            #endregion

            #region ChargedDeletableBuff

            // Buff names are kept once each; the Contains check drops duplicates.
            ChargedDeletableBuff = new FastList<string>();

            using (var file = new SHNFile(string.Format("{0}ChargedDeletableBuff.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        if (!ChargedDeletableBuff.Contains(reader.GetString(0)))
                            ChargedDeletableBuff.Add(reader.GetString(0));
                    }
                }
            }

            #endregion

            #region BelongTypeInfo

            BelongTypeInfo = new FastConcurrentDictionary<int, BelongType>();

            using (var file = new SHNFile(string.Format("{0}BelongTypeInfo.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Unlike the sections that stop the server, a repeated ID here logs a
                        // warning and keeps the first row.
                        if (BelongTypeInfo.ContainsKey(Convert.ToInt32(reader.GetValue(0))))
                        {
                            Log.Warn(string.Format("Duplicate BTI found [{0}]", Convert.ToInt32(reader.GetValue(0))));
                            continue;
                        }

                        // ID is unboxed from column 0 as a uint, while the duplicate check goes
                        // through Convert. Both give the same number for any value up to
                        // int.MaxValue.
                        var beloty = new BelongType
                        {
                            ID = (int) (uint) reader.GetValue(0),
                            PutOnBelonged = reader.GetByte(1),
                            NoDrop = reader.GetByte(2) == 1,
                            NoSell = reader.GetByte(3) == 1,
                            NoStorage = reader.GetByte(4) == 1,
                            NoTrade = reader.GetByte(5) == 1,
                            NoDelete = reader.GetByte(6) == 1
                        };

                        BelongTypeInfo.Add(beloty.ID, beloty);
                    }
                }
            }

            #endregion

            #region UseClassTypeInfo

            UseClassTypeInfo = new FastConcurrentDictionary<int, FastList<CharacterClass>>();

            using (var file = new SHNFile(string.Format("{0}UseClassTypeInfo.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Column 0 is unboxed as a uint and cast to the int key used by ItemInfo
                        // and KingdomQuest lookups.
                        var idx = (int) (uint) reader.GetValue(0);
                        if (UseClassTypeInfo.ContainsKey(idx))
                        {
                            // A repeated ID logs an assert and keeps the first row.
                            Log.Warn("Assert", string.Format("Duplicate use class [{0}]", idx), true, true);
                            continue;
                        }

                        UseClassTypeInfo.Add(idx, new FastList<CharacterClass>());
                        // Columns 1 to 26 are class flags, and the column number becomes the
                        // CharacterClass. A 1 in column 3 adds class 3; any value other than 1
                        // leaves the class out.
                        for (var i = 1; i < 27; i++)
                        {
                            if (Convert.ToByte(reader.GetValue(i)) != 1)
                                continue;

                            UseClassTypeInfo[idx].Add((CharacterClass) (byte) i);
                        }
                    }
                }
            }

            #endregion

            #region UpgradeInfo

            // Upgrade groups must exist before ItemInfo, which takes each item's group by its
            // column 41.
            UpgradeInfo = new FastConcurrentDictionary<ushort, ItemUpgradeGroup>();

            using (var file = new SHNFile(string.Format("{0}UpgradeInfo.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // The first row for each ID wins.
                        if (!UpgradeInfo.ContainsKey((ushort) reader.GetValue(0)))
                        {
                            var ui = new ItemUpgradeGroup
                            {
                                ID = (ushort) reader.GetValue(0),
                                UpFactor = (UpFactor) (uint) reader.GetValue(2)
                            };

                            // Columns 3 to 14 fill Values keys 1 to 12, so key n comes from column
                            // n + 2.
                            var l = 3;
                            for (byte i = 1; i <= 12; i++)
                            {
                                ui.Values.Add(i, (short) reader.GetValue(l));
                                l++;
                            }

                            UpgradeInfo.Add(ui.ID, ui);
                        }
                    }
                }
            }

            #endregion

            #region WeaponAttrib

            WeaponAttrib = new FastConcurrentDictionary<byte, WeaponAttribute>();

            using (var file = new SHNFile(string.Format("{0}WeaponAttrib.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Column 0 is unboxed as a uint and narrowed to byte for the key. A value
                        // above 255 wraps, so 257 becomes 1.
                        if (!WeaponAttrib.ContainsKey((byte) (uint) reader.GetValue(0)))
                        {
                            var wa = new WeaponAttribute
                            {
                                WeaponType = (WeaponType) (byte) (uint) reader.GetValue(0),
                                UsableDegree = (ushort) reader.GetValue(1),
                                IsUsableInMoving = reader.GetByte(2) == 1
                            };

                            // Columns 3-5 hold up to three hit rates. Zeros are skipped, so
                            // HitRate has between zero and three entries, in column order.
                            for (var i = 3; i < 6; i++)
                            {
                                var hitrate = reader.GetInt16(i);
                                if (hitrate == 0)
                                    continue;

                                wa.HitRate.Add(hitrate);
                            }

                            // The key is the WeaponType cast back to byte. ItemInfo uses this key
                            // to find each item's weapon attribute from its column 38.
                            WeaponAttrib.Add((byte) wa.WeaponType, wa);
                        }
                    }
                }
            }

            #endregion

            #region ItemDropGroup

            // Each group starts with no items. ItemInfoServer.shn adds the items and
            // ItemDropTable.txt attaches groups to mobs, both further down.
            ItemDropGroup = new FastConcurrentDictionary<string, ItemDropGroup>();

            using (var file = new ShineTableReader(string.Format("{0}World/ItemDropGroup.txt", ShinePath)))
            using (var reader = new DataTableReader(file["ItemDropGroup"]))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // The first row for each index name wins. Only the name and the quantity
                        // range from columns 2 and 3 are read here.
                        if (!ItemDropGroup.ContainsKey(reader.GetString(0)))
                        {
                            var dg = new ItemDropGroup
                            {
                                IndxName = reader.GetString(0),
                                MinQtty = reader.GetInt16(2),
                                MaxQtty = reader.GetInt16(3)
                            };

                            ItemDropGroup.Add(dg.IndxName, dg);
                        }
                    }
                }
            }

            #endregion

            #region ItemActionCondition

            // Conditions and effects must load before ItemAction, which drops any action whose
            // condition or effect ID is missing.
            ItemActionCondition = new FastConcurrentDictionary<ushort, ItemActionCondition>();

            using (var file = new SHNFile(string.Format("{0}ItemActionCondition.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var id = (ushort) reader.GetValue(0);
                        // A repeated condition ID is fatal: the server is stopped and LoadData
                        // returns, so nothing after this section is loaded.
                        if (ItemActionCondition.ContainsKey(id))
                        {
                            Log.Fatal(string.Format("Duplicate ItemActionConditionID found -> id: {0}", id));
                            ServerInstance.Stop(null);
                            return;
                        }

                        // Columns 1-3 each hold a Pair. First is cast to the enum, and Second is
                        // stored as that enum's argument value.
                        var sTarget = (Pair<uint, uint>) reader.GetValue(1);
                        var oTarget = (Pair<uint, uint>) reader.GetValue(2);
                        var cActivity = (Pair<uint, uint>) reader.GetValue(3);

                        ItemActionCondition.Add(id, new REDLib.GameObjects.Effects.ItemActionCondition
                        {
                            ID = id,
                            SubjectTarget = (ActionTargetType) sTarget.First,
                            SubjectTargetValue = sTarget.Second,
                            ObjectTarget = (ActionTargetType) oTarget.First,
                            ObjectTargetValue = oTarget.Second,
                            ConditionActivity = (ActionActivityType) cActivity.First,
                            ConditionActivityValue = cActivity.Second,
                            ActivityRate = (ushort) reader.GetValue(4),
                            Range = (ushort) reader.GetValue(5)
                        });
                    }
                }
            }

            #endregion

            #region ItemActionEffect

            // Built like ItemActionCondition: one entry per unique ID, with target and activity
            // pairs split into enum and value.
            ItemActionEffect = new FastConcurrentDictionary<ushort, REDLib.GameObjects.Effects.ItemActionEffect>();

            using (var file = new SHNFile(string.Format("{0}ItemActionEffect.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var id = (ushort) reader.GetValue(0);
                        // A repeated effect ID stops the server and ends LoadData here.
                        if (ItemActionEffect.ContainsKey(id))
                        {
                            Log.Fatal(string.Format("Duplicate ItemActionEffectID found -> id: {0}", id));
                            ServerInstance.Stop(null);
                            return;
                        }

                        var target = (Pair<uint, uint>) reader.GetValue(1);
                        var activity = (Pair<uint, uint>) reader.GetValue(2);

                        ItemActionEffect.Add(id, new REDLib.GameObjects.Effects.ItemActionEffect
                        {
                            ID = id,
                            EffectTarget = (ActionTargetType) target.First,
                            EffectTargetValue = target.Second,
                            EffectActivity = (ActionActivityType) activity.First,
                            EffectActivityValue = activity.Second,
                            Value = (ushort) reader.GetValue(3),
                            Area = (ushort) reader.GetValue(4)
                        });
                    }
                }
            }

            #endregion

            #region ItemAction

            // Several rows can share an action ID, so each ID maps to a list of actions in file
            // order.
            ItemAction = new FastConcurrentDictionary<ushort, FastList<REDLib.GameObjects.Effects.ItemAction>>();

            using (var file = new SHNFile(string.Format("{0}ItemAction.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var id = (ushort) reader.GetValue(0);
                        var condID = (ushort) reader.GetValue(1);
                        var effectID = (ushort) reader.GetValue(2);

                        // Both referenced rows must exist. Otherwise the row is logged and
                        // skipped, while the other rows for the same action ID still load.
                        if (!ItemActionCondition.TryGetValue(condID, out var condition) ||
                            !ItemActionEffect.TryGetValue(effectID, out var effect))
                        {
                            Log.Error(string.Format("Failed to load ItemAction -> condition or effect not found: {0} | {1} | {2}", id, condID,
                                                    effectID));
                            continue;
                        }

                        if (!ItemAction.TryGetValue(id, out var action))
                        {
                            ItemAction.Add(id, new FastList<REDLib.GameObjects.Effects.ItemAction>());
                            action = ItemAction[id];
                        }

                        action.Add(new REDLib.GameObjects.Effects.ItemAction
                        {
                            Condition = condition,
                            Effect = effect,
                            CoolTime = (uint) reader.GetValue(3),
                            CoolGroupActionID = (ushort) reader.GetValue(4)
                        });
                    }
                }
            }

            #endregion

            #region MarketSearchInfo

            // The first row for each key wins. Column 1 is unboxed as a uint and cast to
            // MarketSearch.
            MarketSearchInfo = new FastConcurrentDictionary<uint, MarketSearch>();

            using (var file = new SHNFile(string.Format("{0}MarketSearchInfo.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        if (!MarketSearchInfo.ContainsKey((uint) reader.GetValue(0)))
                            MarketSearchInfo.Add((uint) reader.GetValue(0), (MarketSearch) (uint) reader.GetValue(1));
                    }
                }
            }

            #endregion

            #region ItemInfo

            // ItemInfo holds items by numeric ID, and ItemIDs maps index names back to IDs. Many
            // later sections go through ItemIDs and then ItemInfo, so the two must stay in step.
            ItemInfo = new FastConcurrentDictionary<ushort, Item>();
            ItemIDs = new FastConcurrentDictionary<string, ushort>();

            using (var file = new SHNFile(string.Format("{0}ItemInfo.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var id = (ushort) reader.GetValue(0);
                        // A repeated item ID stops the server and returns, leaving every later
                        // table unloaded.
                        if (ItemInfo.ContainsKey(id))
                        {
                            Log.Warn("Assert", "Duplicate handle in file 'ItemInfo.shn'", true, true);
                            ServerInstance.Stop(null);
                            return;
                        }

                        // The initializer looks up WeaponAttrib, UpgradeInfo, BelongTypeInfo and
                        // UseClassTypeInfo by this row's columns, so those sections must load
                        // first with a row for each key used. CriticalRate and BlockRate are
                        // stored in tenths, so 125 becomes 12.5.
                        var item = new Item
                        {
                            ID = id,
                            IndxName = reader.GetString(1),
                            Name = reader.GetString(2),
                            Type = (ItemType) (byte) (uint) reader.GetValue(3),
                            Class = (ItemClass) (byte) (uint) reader.GetValue(4),
                            MaxLot = (byte) (uint) reader.GetValue(5),
                            Slot = (ItemSlot) (uint) reader.GetValue(6),
                            ItemGradeType = (GradeType) (byte) (uint) reader.GetValue(8),

                            Stats =
                            {
                                BaseAttackSpeed = (int) (uint) reader.GetValue(10),
                                BaseMinDmg = (int) (uint) reader.GetValue(13),
                                BaseMaxDmg = (int) (uint) reader.GetValue(14),
                                BaseDef = (int) (uint) reader.GetValue(15),
                                BaseMinMDmg = (int) (uint) reader.GetValue(16),
                                BaseMaxMDmg = (int) (uint) reader.GetValue(17),
                                BaseMDef = (int) (uint) reader.GetValue(18),
                                BaseAim = (int) (uint) reader.GetValue(19),
                                BaseEvasion = (int) (uint) reader.GetValue(20),
                                CriticalRate = new decimal((int) (uint) reader.GetValue(25)) / 10,
                                CriticalMinDmg = (int) (uint) reader.GetValue(26),
                                CriticalMaxDmg = (int) (uint) reader.GetValue(27),
                                CriticalMinMDmg = (int) (uint) reader.GetValue(28),
                                CriticalMaxMDmg = (int) (uint) reader.GetValue(29),
                                BlockRate = new decimal((int) (uint) reader.GetValue(46)) / 10
                            },

                            DemandLevel = (int) (uint) reader.GetValue(11),
                            Grade = (int) (uint) reader.GetValue(12),

                            // sell group
                            BuyPrice = (int) (uint) reader.GetValue(32),
                            SellPrice = (int) (uint) reader.GetValue(33),
                            BuyDemandLevel = reader.GetByte(34),
                            BuyFame = (int) (uint) reader.GetValue(35),
                            BuyGToken = (int) (uint) reader.GetValue(36),
                            BuyGBCoin = (int) (uint) reader.GetValue(37),

                            WeaponAttribute = WeaponAttrib[(byte) (uint) reader.GetValue(38)],
                            UpLimit = reader.GetByte(40),
                            UpgradeGroup = UpgradeInfo[Convert.ToUInt16(reader.GetValue(41))],
                            UpgradeSuccessRatio = (ushort) reader.GetValue(42),
                            UpgradeLuckRatio = (ushort) reader.GetValue(43),
                            UpgradeResourceMax = (byte) reader.GetValue(44),
                            Binding = BelongTypeInfo[(int) (uint) reader.GetValue(52)],
                            UseClasses = UseClassTypeInfo[(int) (uint) reader.GetValue(31)],

                            SkillIndx = reader.GetString(54),
                            Function = (ItemFunction) (byte) (uint) reader.GetValue(56)
                        };

                        // The market category comes from column 7 through MarketSearchInfo.
                        item.MarketCategory = MarketSearchInfo[(uint) reader.GetValue(7)];
                        // Copies all charged effects into a list, keeps those whose IndxName
                        // equals this item's IndxName, and takes the first match.
                        item.ChargedEffect = new FastList<ChargedEffect>(ChargedEffect.Values).Filter(ce => ce.IndxName == item.IndxName)[0];

                        ItemInfo.Add(item.ID, item);
                        // If two items share an index name, ItemIDs keeps the first item's ID.
                        if (!ItemIDs.ContainsKey(item.IndxName))
                            ItemIDs.Add(item.IndxName, item.ID);
                    }
                }
            }

            #endregion

            #region RandomOption

            // Rows that share an index name build one group. Each row adds one option keyed by its
            // type, with a min/max range from columns 2-3 and a drop rate from column 4.
            RandomOption = new FastConcurrentDictionary<string, RandomOptionGroup>();

            using (var file = new SHNFile(string.Format("{0}RandomOption.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var indx = reader.GetString(0);

                        if (!RandomOption.TryGetValue(indx, out var group))
                        {
                            RandomOption.Add(indx, new RandomOptionGroup());
                            group = RandomOption[indx];
                        }

                        group.Options.Add((RandomOptionType) (uint) reader.GetValue(1), new RandomOption
                        {
                            Values = new MinMax<int, int>((int) (uint) reader.GetValue(2), (int) (uint) reader.GetValue(3)),
                            DropRate = (int) (uint) reader.GetValue(4)
                        });
                    }
                }
            }

            // Runs after RandomOption.shn because each count row must find its group. An unknown
            // index name stops the server.
            using (var file = new SHNFile(string.Format("{0}RandomOptionCount.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var indx = reader.GetString(0);

                        if (!RandomOption.TryGetValue(indx, out var group))
                        {
                            Log.Fatal(string.Format("Indx mismatch in RandomOptionCount.shn -> RandomOption.shn : {0} : Index not found.", indx));
                            ServerInstance.Stop(null);
                            return;
                        }

                        group.OptionCount.Add(new RandomOptionCount
                        {
                            LimitCount = (ushort) reader.GetValue(1),
                            LimitDropRate = (ushort) reader.GetValue(2)
                        });
                    }
                }
            }

            // Marks each item it covers with HasServerInfo. Items it does not cover are removed
            // below, so this pass decides which items stay loaded.
            using (var file = new SHNFile(string.Format("{0}ItemInfoServer.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Column 0 is unboxed as a uint and then narrowed to the ushort item ID.
                        var item = ItemInfo[(ushort) (uint) reader.GetValue(0)];

                        if (item == null)
                        {
                            Log.Warn("Assert", string.Format("Mismatch in ItemInfo -> ItemInfoServer.shn [{0}]", (ushort) (uint) reader.GetValue(0)),
                                     true, true);
                            continue;
                        }

                        item.HasServerInfo = true;

                        item.VanishTime = (int) (uint) reader.GetValue(7);
                        item.LootTime = (int) (uint) reader.GetValue(8);

                        item.ISEType = (ISEType) (byte) (uint) reader.GetValue(11);
                        item.ItemSortIndex = reader.GetString(12);

                        // Columns 4 and 5 name up to two drop groups. A name with no group is
                        // ignored, and the same item can join both groups.
                        if (ItemDropGroup.TryGetValue(reader.GetString(4), out var group))
                            group.Items.Add(item);

                        if (ItemDropGroup.TryGetValue(reader.GetString(5), out var groupJ))
                            groupJ.Items.Add(item);

                        // Column 6 picks the random option group by index name.
                        item.RandomOptionGroup = RandomOption[reader.GetString(6)];
                    }
                }
            }

            // Takes a snapshot of ItemInfo filtered to items still lacking server info. Each one
            // is then removed from ItemInfo by ID and from ItemIDs by index name. The loop walks
            // the snapshot, so removing dictionary entries does not disturb it.
            var itemsWithNoServerInfo = ItemInfo.ToFastList().Filter(i => !i.Value.HasServerInfo);
            for (var i = itemsWithNoServerInfo.UpperBound; i >= 0; i--)
            {
                var kvp = itemsWithNoServerInfo[i];
                ItemInfo.Remove(kvp.Value.ID, out _);
                ItemIDs.Remove(kvp.Value.IndxName, out _);
                Log.Error("Assert", string.Format("Program::LoadData : No server info found for item -> {0}", kvp.Value.ID), true, true);
            }

            // Only items still present after the removal above get these stats. Rows naming any
            // other index name are ignored.
            using (var file = new SHNFile(string.Format("{0}GradeItemOption.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var itemIndx = reader.GetString(0);

                        if (ItemIDs.TryGetValue(itemIndx, out var itemID) && ItemInfo.TryGetValue(itemID, out var item))
                        {
                            item.Stats.BaseSTR = (ushort) reader.GetValue(1);
                            item.Stats.BaseEND = (ushort) reader.GetValue(2);
                            item.Stats.BaseDEX = (ushort) reader.GetValue(3);
                            item.Stats.BaseINT = (ushort) reader.GetValue(4);
                            item.Stats.BaseSPR = (ushort) reader.GetValue(5);
                            item.Stats.BaseIllnessResistance = (ushort) reader.GetValue(6);
                            item.Stats.BaseDiseaseResistance = (ushort) reader.GetValue(7);
                            item.Stats.BaseCurseResistance = (ushort) reader.GetValue(8);
                            // ToHitRate and ToBlockRate are stored in thousandths, so 250 becomes
                            // 0.25.
                            item.Stats.ToHitRate = new decimal((ushort) reader.GetValue(10)) / 1000;
                            item.Stats.ToBlockRate = new decimal((ushort) reader.GetValue(11)) / 1000;
                            item.Stats.BaseMaxHP = (ushort) reader.GetValue(12);
                            item.Stats.BaseMaxSP = (ushort) reader.GetValue(13);
                        }
                    }
                }
            }

            // Runs after ItemInfo, so for each listed item the skill name in column 2 replaces the
            // SkillIndx read from ItemInfo.shn column 54. The UseEffects section later resolves
            // SkillIndx to an active skill.
            using (var file = new ShineTableReader(string.Format("{0}World/ItemUseFunction.txt", ShinePath)))
            using (var reader = new DataTableReader(file["ItemUseFunction"]))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var iName = reader.GetString(0);

                        if (ItemIDs.TryGetValue(iName, out var iID) && ItemInfo.TryGetValue(iID, out var item))
                            item.SkillIndx = reader.GetString(2);
                    }
                }
            }

            #endregion

            #region MapInfo

            MapInfo = new FastConcurrentDictionary<string, REDLib.World.Map>();
            MapIDs = new FastConcurrentDictionary<string, ushort>();
            MapRegens = new FastConcurrentDictionary<string, Vector2>();

            // Creates or empties MapLoad.txt next to the executable each time maps are loaded.
            File.WriteAllBytes(AppDomain.CurrentDomain.BaseDirectory + "/MapLoad.txt", new byte[0]);

            using (var file = new SHNFile(string.Format("{0}MapInfo.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var mapIndx = reader.GetString(1);

                        // MapIDs and MapRegens record every map in MapInfo.shn, including maps
                        // this zone does not host. The first row for each index name wins.
                        if (!MapIDs.ContainsKey(mapIndx))
                            MapIDs.Add(mapIndx, (ushort) reader.GetValue(0));

                        if (!MapRegens.ContainsKey(mapIndx))
                            MapRegens.Add(mapIndx, new Vector2(Convert.ToInt32(reader.GetValue(4)), Convert.ToInt32(reader.GetValue(5))));

                        // A map object is built only when it is not already present, Field.txt has
                        // a field for it, and that field's ZoneNo equals the SERVER Number config
                        // value. For example, a field with ZoneNo 2 is skipped on a server
                        // numbered 1.
                        if (MapInfo.ContainsKey(mapIndx) || !Field.TryGetValue(mapIndx, out var field) || field.ZoneNo != ServerInstance.Config.GetByte("SERVER", "Number"))
                            continue;

                        var map = new REDLib.World.Map
                        {
                            Field = field,
                            ID = (ushort) reader.GetValue(0),
                            IndxName = mapIndx,
                            Name = reader.GetString(2),
                            IsInside = reader.GetByte(8) == 1,
                            Sight = Convert.ToInt32(reader.GetValue(9))
                        };
                        // Logs each loaded map with the count before this map is added and the
                        // current tick count.
                        Log.Print("MapLoad", $"[{MapInfo.Count}]{map.IndxName}/{Environment.TickCount}");
                        MapInfo.Add(map.IndxName, map);
                    }
                }
            }

            #endregion

            #region SingleData

            SingleData = new FastConcurrentDictionary<string, ushort>();

            using (var file = new SHNFile(string.Format("{0}SingleData.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // A repeated key stops the server and returns, so SingleData keys must be
                        // unique.
                        if (SingleData.ContainsKey(reader.GetString(0)))
                        {
                            Log.Warn("Assert", "Duplicate handle in file 'SingleData.shn'", true, true);
                            ServerInstance.Stop(null);
                            return;
                        }

                        SingleData.Add(reader.GetString(0), (ushort) reader.GetValue(1));
                    }
                }
            }

            #endregion

            #region Mobs

            // The mob tables load in three steps: MobKillAble, then MobInfo, then MobInfoServer.
            // The last step needs both earlier tables.
            MobInfo = new FastConcurrentDictionary<string, Mob>();
            MobKillAble = new FastConcurrentDictionary<uint, FastList<MobKillerIdentity>>();

            using (var file = new SHNFile(string.Format("{0}MobKillAble.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Only the first row for each key is read. Columns 1-3 are flags, and a 1
                        // in column i adds identity i - 1, so flags in columns 1 and 3 give
                        // identities 0 and 2.
                        if (!MobKillAble.ContainsKey((uint) reader.GetValue(0)))
                        {
                            MobKillAble.Add((uint) reader.GetValue(0), new FastList<MobKillerIdentity>());
                            for (var i = 1; i <= 3; i++)
                            {
                                if (reader.GetByte(i) != 1)
                                    continue;

                                MobKillAble[(uint) reader.GetValue(0)].Add((MobKillerIdentity) (i - 1));
                            }
                        }
                    }
                }
            }

            using (var file = new SHNFile(string.Format("{0}MobInfo.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // A repeated mob index name stops the server and returns.
                        if (MobInfo.ContainsKey(reader.GetString(1)))
                        {
                            Log.Warn("Assert", "Duplicate handle in file 'MobInfo.shn'", true, true);
                            ServerInstance.Stop(null);
                            return;
                        }

                        // Size is column 8 divided by 10 with integer division, so 125 becomes 12.
                        var mob = new Mob
                        {
                            ID = (ushort) reader.GetValue(0),
                            IndxName = reader.GetString(1),
                            Name = reader.GetString(2),
                            Level = (byte) (uint) reader.GetValue(3),

                            Stats =
                            {
                                BaseMaxHP = (int) (uint) reader.GetValue(4),
                                BaseWalkSpeed = (int) (uint) reader.GetValue(5),
                                BaseRunSpeed = (int) (uint) reader.GetValue(6)
                            },

                            IsNPC = reader.GetByte(7) == 1,
                            Size = (int) ((uint) reader.GetValue(8) / 10),
                            Grade = (MobGradeType) (uint) reader.GetValue(11),
                            Type = (MobType) (byte) (uint) reader.GetValue(12),
                            IsPlayerSide = reader.GetByte(13),
                            AbsoluteSize = (int) (uint) reader.GetValue(14)
                        };

                        MobInfo.Add(mob.IndxName, mob);
                    }
                }
            }

            // Merges server-side stats into the mobs from MobInfo.shn by the index name in column
            // 1. An unknown name stops the server.
            using (var file = new SHNFile(string.Format("{0}MobInfoServer.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        if (!MobInfo.TryGetValue(reader.GetString(1), out var mob))
                        {
                            Log.Warn("Assert", "Mob in 'MobInfoServer.shn' not found in 'MobInfo.shn'", true, true);
                            ServerInstance.Stop(null);
                            return;
                        }

                        mob.Stats.BaseDef = (ushort) reader.GetValue(3);
                        mob.Stats.BaseEvasion = (ushort) reader.GetValue(4);
                        mob.Stats.BaseMDef = (ushort) reader.GetValue(5);

                        mob.DetectType = (EnemyDetectType) (byte) (uint) reader.GetValue(7);
                        // Column 8 must be a key loaded from MobKillAble.shn.
                        mob.KillAble = MobKillAble[(uint) reader.GetValue(8)];
                        mob.EXP = (long) (uint) reader.GetValue(9);
                        mob.EXPRange = (ushort) reader.GetValue(10);
                        mob.DetectRange = (ushort) reader.GetValue(11);
                        mob.FollowDistance = Convert.ToInt32(reader.GetValue(15));
                        mob.PeaceHPRecoveryDelay = (ushort) reader.GetValue(16);
                        mob.PeaceHPRecoveryAmount = (ushort) reader.GetValue(17);

                        mob.Stats.BaseSTR = Convert.ToInt32(reader.GetValue(20));
                        mob.Stats.BaseDEX = Convert.ToInt32(reader.GetValue(21));
                        mob.Stats.BaseEND = Convert.ToInt32(reader.GetValue(22));
                        mob.Stats.BaseINT = Convert.ToInt32(reader.GetValue(23));
                        mob.Stats.BaseSPR = Convert.ToInt32(reader.GetValue(24));

                        mob.Stats.BaseBleedResistance = (ushort) reader.GetValue(30);
                        mob.Stats.BaseStunResistance = (ushort) reader.GetValue(31);
                        mob.Stats.BaseMoveSpeedResistance = (ushort) reader.GetValue(32);
                        mob.Stats.BaseFearResistance = (ushort) reader.GetValue(33);

                        mob.ReturnToRegen = reader.GetByte(36) == 1;
                        mob.Stats.BaseMaxSP = (ushort) reader.GetValue(41);
                        mob.BroadcastDeath = reader.GetByte(42) == 1;
                        mob.TurnSpeed = (ushort) reader.GetValue(43);
                        mob.AllCanLoot = reader.GetByte(45) == 1;

                        // Marks the mob so the removal pass below keeps it.
                        mob.HasServerInfo = true;
                    }
                }
            }

            // Mobs never matched in MobInfoServer.shn are removed from MobInfo and logged. Later
            // sections that look mobs up by name then skip them.
            var mobsWithNoServerInfo = MobInfo.ToFastList().Filter(i => !i.Value.HasServerInfo);
            for (var i = mobsWithNoServerInfo.UpperBound; i >= 0; i--)
            {
                var kvp = mobsWithNoServerInfo[i];
                MobInfo.Remove(kvp.Value.IndxName, out _);
                Log.Error("Assert", string.Format("Program::LoadData : No server info found for mob -> {0} | {1}", kvp.Value.ID, kvp.Value.IndxName),
                          true, true);
            }

            #endregion

            #region Quests

            // Quests load here because each NPC below collects the quests it starts from
            // QuestData.
            LoadQuests();

            #endregion

            #region NPC

            NPC = new FastConcurrentDictionary<string, FastList<NPCInstance>>();
            // Link gates are collected by argument name from the LinkTable. They are then attached
            // to any NPC whose RoleArg matches one.
            var mapLinkGates = new FastDictionary<string, MapLinkGate>();

            using (var file = new ShineTableReader(string.Format("{0}World/NPC.txt", ShinePath)))
            using (var readerMapLink = new DataTableReader(file["LinkTable"]))
            using (var readerNPC = new DataTableReader(file["ShineNPC"]))
            {
                if (readerMapLink.HasRows)
                {
                    while (readerMapLink.Read())
                    {
                        // The first row for each argument wins.
                        if (!mapLinkGates.ContainsKey(readerMapLink.GetString(0)))
                        {
                            // Column 5 is read as a 16-bit value and narrowed to byte for the
                            // third Position argument.
                            var mlg = new MapLinkGate
                            {
                                Argument = readerMapLink.GetString(0),
                                MapIndx = readerMapLink.GetString(1),
                                Position = new Position(readerMapLink.GetInt32(3), readerMapLink.GetInt32(4),
                                                        (byte) readerMapLink.GetInt16(5))
                            };

                            mapLinkGates.Add(mlg.Argument, mlg);
                        }
                    }
                }

                if (readerNPC.HasRows)
                {
                    while (readerNPC.Read())
                    {
                        // Each NPC names its mob by the index name in column 0. Unknown names are
                        // logged and skipped, which also covers mobs removed above for lacking
                        // server info.
                        if (!MobInfo.TryGetValue(readerNPC.GetString(0), out var mob))
                        {
                            Log.Warn("Assert", $"Invalid mob indx '{readerNPC.GetString(0)}'", true, true);
                            continue;
                        }

                        // A negative angle is moved into the 0-359 range, so -90 becomes 270.
                        var angle = Convert.ToDouble(readerNPC.GetInt16(4));
                        if (angle < 0)
                            angle += 360;

                        // Role is parsed from the uppercased text in column 6 as an NPCRole name.
                        // Text that matches no name makes Enum.Parse throw.
                        var npc = new NPCInstance(mob)
                        {
                            Position = new Position(readerNPC.GetInt32(2), readerNPC.GetInt32(3), angle),
                            Role = (NPCRole) Enum.Parse(typeof(NPCRole), readerNPC.GetString(6).ToUpper()),
                            RoleArg = readerNPC.GetString(7)
                        };

                        // Keeps the quests whose start condition requires an NPC with this mob's
                        // ID.
                        npc.Quests = QuestData.Values.ToFastList().Filter(quest => quest.StartCondition.RequiresNPC &&
                                                                              quest.StartCondition.NPCID == npc.Mob.ID);

                        // A shop NPC reads its goods from NPCItemList/<mob index name>.txt when
                        // that file exists. A shop without the file has no items.
                        if (npc.Role == NPCRole.SHOP)
                        {
                            // check for item lists
                            var itemListPath = $"{ShinePath}NPCItemList/{npc.Mob.IndxName}.txt";
                            if (File.Exists(itemListPath))
                            {
                                using (var itemList = new ShineTableReader(itemListPath))
                                {
                                    foreach (var t in itemList.Tables.Values)
                                    {
                                        using (var readerItemList = new DataTableReader(t))
                                        {
                                            if (!readerItemList.HasRows)
                                                continue;

                                            // l is the slot number within one table and restarts
                                            // at 0 for each table. It advances for every cell in
                                            // columns 1-6, including "-" and unknown names, so
                                            // each item keeps its grid position. For example, the
                                            // third column of the second row gives 6 + 2 = 8.
                                            byte l = 0;
                                            while (readerItemList.Read())
                                            {
                                                for (var k = 1; k < 7; k++)
                                                {
                                                    // A known index name adds a menu item. A "-" cell is
                                                    // skipped without a log, and any other unknown name
                                                    // is logged.
                                                    if (ItemIDs.TryGetValue(readerItemList.GetString(k), out var itemID))
                                                    {
                                                        var menuItem = new MenuItem
                                                        {
                                                            ID = itemID,
                                                            InventoryNo = l
                                                        };

                                                        npc.ShopItems.Add(menuItem);
                                                    }
                                                    else if (readerItemList.GetString(k) != "-")
                                                    {
                                                        Log.Error("Assert",
                                                                  $"Program::LoadData : NPC item list item does not exist in iteminfo -> {npc.Mob.IndxName} | {readerItemList.GetString(k)}",
                                                                  true, true);
                                                    }

                                                    l++;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // An NPC whose RoleArg names a link gate becomes a warp NPC with that
                        // gate, whatever its role.
                        if (mapLinkGates.TryGetValue(npc.RoleArg, out var linkGate))
                        {
                            npc.Flag = MobFlag.WARP;
                            npc.Gate = linkGate;
                        }

                        // NPCs are grouped by map name in file order.
                        if (!NPC.ContainsKey(readerNPC.GetString(1)))
                            NPC.Add(readerNPC.GetString(1), new FastList<NPCInstance>());

                        NPC[readerNPC.GetString(1)].Add(npc);
                    }
                }
            }

            #endregion

            #region MobRegen

            MobRegen = new FastConcurrentDictionary<string, FastDictionary<string, MobRegenGroup>>();
            // Every .txt file under MobRegen, including subfolders, is read. The file name without
            // extension is the map index name, and files for maps this zone does not host are
            // skipped.
            foreach (var file in Directory.GetFiles(string.Format("{0}MobRegen/", ShinePath), "*.txt", SearchOption.AllDirectories))
            {
                var mapIndx = Path.GetFileNameWithoutExtension(file);

                if (!MapInfo.TryGetValue(mapIndx, out var map))
                    continue;

                // The regen dictionary is created on the first file for a map. Files with the same
                // name in different subfolders therefore add to one dictionary.
                if (!MobRegen.TryGetValue(mapIndx, out var regens))
                {
                    MobRegen.Add(mapIndx, new FastDictionary<string, MobRegenGroup>());
                    regens = MobRegen[mapIndx];
                }

                using (var mapFile = new ShineTableReader(file))
                using (var groupReader = new DataTableReader(mapFile["MobRegenGroup"]))
                using (var mobReader = new DataTableReader(mapFile["MobRegen"]))
                {
                    if (groupReader.HasRows)
                    {
                        while (groupReader.Read())
                        {
                            // The first row for each group name within a map wins.
                            if (!regens.ContainsKey(groupReader.GetString(0)))
                            {
                                // Column 6 fills RangeDegree, Range and Degree. Degree adds 360 to
                                // a negative value and then halves it, so -90 gives 135 and 90
                                // gives 45.
                                var group = new MobRegenGroup
                                {
                                    IndxName = groupReader.GetString(0),
                                    IsFamily = groupReader.GetString(1) == "Y",
                                    Center = new Vector2(groupReader.GetInt32(2), groupReader.GetInt32(3)),
                                    Width = groupReader.GetInt32(4),
                                    Height = groupReader.GetInt32(5),
                                    RangeDegree = groupReader.GetInt32(6),
                                    Degree = (byte) (groupReader.GetInt32(6) < 0 ? (360 + groupReader.GetInt32(6)) / 2 : groupReader.GetInt32(6) / 2),
                                    Range = groupReader.GetInt32(6),
                                    MapIndx = mapIndx
                                };

                                // A zero height marks a circular region whose radius comes from
                                // column 6. Otherwise the region is a rectangle rotated by that
                                // same column, with its cosine and sine stored multiplied by 1024
                                // and truncated, so a cosine of 0.5 becomes 512.
                                if (group.Height == 0)
                                {
                                    group.RegenRegion = new RegenRegion
                                    {
                                        Circular = new CircularRegion { Radius = group.RangeDegree }
                                    };
                                }
                                else
                                {
                                    group.RegenRegion = new RegenRegion
                                    {
                                        Rectangular = new RectangularRegion
                                        {
                                            Width = group.Width,
                                            Height = group.Height,
                                            CosD1024 = (int)(Math.Cos(group.RangeDegree * 0.01745329) * 1024),
                                            SinD1024 = (int)(Math.Sin(group.RangeDegree * 0.01745329) * 1024)
                                        }
                                    };
                                }

                                regens.Add(group.IndxName, group);
                            }
                        }
                    }

                    if (mobReader.HasRows)
                    {
                        while (mobReader.Read())
                        {
                            // A regen row needs both a group from this file and a mob still in
                            // MobInfo. Other rows are dropped.
                            if (regens.TryGetValue(mobReader.GetString(0), out var regen) && MobInfo.TryGetValue(mobReader.GetString(1), out var mob))
                            {
                                var regenInfo = new MobRegen
                                {
                                    Group = regen,
                                    Mob = mob,
                                    MobCount = mobReader.GetByte(2),
                                    MinRegenTime = mobReader.GetInt32(5),
                                    MaxRegenTime = mobReader.GetInt32(6),
                                    ShouldRespawn = true,
                                    IsAIEnabled = true
                                };

                                // The same MobRegen object goes to both the map and its group, so
                                // a change made through one is seen through the other.
                                map.MobRegens.Add(regenInfo);

                                regen.Regens.Add(regenInfo);
                            }
                        }
                    }
                }
            }

            #endregion

            #region AdminLevels

            AdminLvSet = new FastConcurrentDictionary<string, AdminCommand>();

            using (var file = new SHNFile(string.Format("{0}AdminLvSet.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // A duplicate logs a warning and keeps the first row.
                        if (AdminLvSet.ContainsKey(reader.GetString(0)))
                        {
                            Log.Warn(string.Format("Duplicate admin command [{0}]", reader.GetString(0)));
                            continue;
                        }

                        // Command names are lowercased. The lowercase name is used both as the key
                        // and as the method name looked up below.
                        var admin = new AdminCommand
                        {
                            Name = reader.GetString(0).ToLower(),
                            AdminLevel = reader.GetByte(1)
                        };

                        // Looks for a public method with the same name on
                        // ZoneServer.Callbacks.AdminCommands in the entry assembly. A command
                        // without such a method is left out of AdminLvSet.
                        var ty = Assembly.GetEntryAssembly()?.GetType("ZoneServer.Callbacks.AdminCommands");
                        var method = ty?.GetMethod(admin.Name);
                        if (ty == null || method == null)
                            continue;

                        // CreateDelegate without a target needs a static method whose signature
                        // matches AdminCommandDelegate; otherwise it throws.
                        admin.Callback = (AdminCommandDelegate) Delegate.CreateDelegate(typeof(AdminCommandDelegate), method);
                        AdminLvSet.Add(admin.Name, admin);
                    }
                }
            }

            #endregion

            #region FieldLvCondition

            FieldLvCondition = new FastConcurrentDictionary<string, FastDictionary<byte, MinMax<byte, byte>>>();

            using (var file = new SHNFile(string.Format("{0}FieldLvCondition.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var indx = reader.GetString(0);
                        var lvx = reader.GetByte(1);

                        if (!FieldLvCondition.ContainsKey(indx))
                            FieldLvCondition.Add(indx, new FastDictionary<byte, MinMax<byte, byte>>());

                        // Each pair of field index name and level key must be unique. A repeat
                        // stops the server and returns.
                        if (FieldLvCondition[indx].ContainsKey(lvx))
                        {
                            Log.Warn("Assert", string.Format("Duplicate field level condition [{0}]", indx), true, true);
                            ServerInstance.Stop(null);
                            return;
                        }

                        // Columns 2 and 3 become the minimum and maximum of the range.
                        FieldLvCondition[indx].Add(lvx, new MinMax<byte, byte>(Convert.ToByte(reader.GetValue(2)),
                                                                               Convert.ToByte(reader.GetValue(3))));
                    }
                }
            }

            #endregion

            #region .txt file based configurables

            #region Scripting

            Script = new FastConcurrentDictionary<string, string>();
            ScriptByFile = new FastConcurrentDictionary<string, FastDictionary<string, string>>();

            // Only the top level of the Script folder is read, unlike MobRegen and BlockInfo,
            // which also search subfolders.
            foreach (var file in Directory.GetFiles(string.Format("{0}Script/", ShinePath), "*.txt"))
            {
                using (var scriptFile = new ShineTableReader(file))
                using (var reader = new DataTableReader(scriptFile["Script"]))
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // Any exception in a row is swallowed, and the rest of that row's work
                            // is skipped. A failed ScriptByFile add therefore also keeps that
                            // row's key out of Script.
                            try
                            {
                                if (!ScriptByFile.ContainsKey(Path.GetFileNameWithoutExtension(file)))
                                    ScriptByFile.Add(Path.GetFileNameWithoutExtension(file), new FastDictionary<string, string>());

                                ScriptByFile[Path.GetFileNameWithoutExtension(file)].Add(reader.GetString(0), reader.GetString(1));

                                // Script keeps the first text seen for a key across all files, in
                                // the order GetFiles returns them.
                                if (Script.ContainsKey(reader.GetString(0)))
                                    continue;

                                Script.Add(reader.GetString(0), reader.GetString(1));
                            }
                            catch { }
                        }
                    }
                }
            }

            #endregion

            #region RecallCoord

            RecallCoord = new FastConcurrentDictionary<string, RecallCoord>();

            using (var file = new ShineTableReader(string.Format("{0}World/RecallCoord.txt", ShinePath)))
            using (var reader = new DataTableReader(file["RecallPoint"]))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // The first row for each recall name wins. Only the map index and the X/Y
                        // from columns 2-4 are kept.
                        if (!RecallCoord.ContainsKey(reader.GetString(0)))
                        {
                            var rc = new RecallCoord
                            {
                                MapIndx = reader.GetString(2),
                                X = reader.GetInt16(3),
                                Y = reader.GetInt16(4)
                            };

                            RecallCoord.Add(reader.GetString(0), rc);
                        }
                    }
                }
            }

            #endregion

            // Every public method of ZoneServer.Callbacks.ItemFunctions is stored by name,
            // including public methods inherited from object such as ToString.
            ItemFunction = new FastConcurrentDictionary<string, MethodInfo>();
            foreach (var method in Assembly.GetEntryAssembly().GetType("ZoneServer.Callbacks.ItemFunctions").GetMethods())
            {
                ItemFunction.Add(method.Name, method);
            }

            using (var file = new ShineTableReader(string.Format("{0}World/MobChat.txt", ShinePath)))
            {
                // Each table name in MobChat.txt must parse as a MobState name. Rows from other
                // tables, and rows for unknown mobs, are skipped.
                foreach (var table in file.Tables.Values)
                {
                    using (var reader = new DataTableReader(table))
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                if (!MobInfo.TryGetValue(reader.GetString(0), out var mob))
                                    continue;

                                if (!Enum.TryParse(table.TableName, out MobState state))
                                    continue;

                                // Rate is column 1 divided by 100000, so 5000 becomes 0.05.
                                var mobChat = new MobChat
                                {
                                    Rate = reader.GetInt32(1) / 100000d
                                };

                                // Columns 3-6 hold up to four scripts. Empty cells are skipped.
                                for (var i = 3; i < 7; i++)
                                {
                                    var script = Convert.ToString(reader.GetValue(i));
                                    if (string.IsNullOrEmpty(script))
                                        continue;

                                    mobChat.Scripts.Add(script);
                                }

                                // Messages are grouped by state for each mob, in file order.
                                if (!mob.ChatMessages.ContainsKey(state))
                                    mob.ChatMessages.Add(state, new FastList<MobChat>());

                                mob.ChatMessages[state].Add(mobChat);
                            }
                        }
                    }
                }
            }

            #endregion

            #region SubAbState

            SubAbState = new FastConcurrentDictionary<string, FastDictionary<int, REDLib.GameObjects.Effects.SubAbState>>();

            using (var file = new SHNFile(string.Format("{0}SubAbState.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Groups entries by the index name in column 1 and keys each one by the
                        // strength in column 2. The first row for each name and strength wins.
                        if (!SubAbState.TryGetValue(reader.GetString(1), out var subState))
                        {
                            subState = new FastDictionary<int, REDLib.GameObjects.Effects.SubAbState>();
                            SubAbState.Add(reader.GetString(1), subState);
                        }

                        if (!subState.ContainsKey((int) (uint) reader.GetValue(2)))
                        {
                            var subSt = new REDLib.GameObjects.Effects.SubAbState
                            {
                                ID = (ushort) reader.GetValue(0),
                                IndxName = reader.GetString(1),
                                Strength = (int) (uint) reader.GetValue(2),
                                Type = (SubStateType) (uint) reader.GetValue(3),
                                KeepTime = (uint) reader.GetValue(5)
                            };

                            // Columns 6-13 hold four action/value pairs: 6-7, 8-9, 10-11 and
                            // 12-13. For a non-zero action, the enum name without the SAA_ prefix
                            // names a property of SubAbState; that property's object gets Exists
                            // set to true and Value set to the int. An action name with no
                            // matching property makes GetProperty return null, and the next call
                            // throws.
                            for (var i = 6; i <= 13; i += 2)
                            {
                                var action = (SubAbStateAction) (uint) reader.GetValue(i);
                                var value = (int) (uint) reader.GetValue(i + 1);
                                if (action != 0)
                                {
                                    var sAction = action.ToString().Replace("SAA_", "");
                                    var prop = subSt.GetType().GetProperty(sAction).GetValue(subSt);
                                    prop.GetType().GetProperty("Exists").SetValue(prop, true);
                                    prop.GetType().GetProperty("Value").SetValue(prop, value);
                                }
                            }

                            subState.Add(subSt.Strength, subSt);
                        }
                    }
                }
            }

            #endregion

            #region AbState

            // Three views of the same objects: by index name, by ABSTATEINDEX value, and from ID
            // to index name.
            AbState = new FastConcurrentDictionary<string, AbState>();
            AbStateByIndx = new FastConcurrentDictionary<uint, AbState>();
            AbStateIndxs = new FastConcurrentDictionary<ushort, string>();

            using (var file = new SHNFile(string.Format("{0}AbState.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // A repeated index name stops the server. Unlike the other sections, the
                        // loop then continues with the remaining rows.
                        if (AbState.ContainsKey(reader.GetString(1)))
                        {
                            Log.Warn("Assert", $"Duplicate abstate indx '{reader.GetString(1)}'", true, true);
                            ServerInstance.Stop(null);
                            continue;
                        }

                        // SubAbStates come from column 13 through the SubAbState table loaded
                        // above. An empty dictionary is used when the lookup yields null.
                        var state = new AbState
                        {
                            ID = (ushort) reader.GetValue(0),
                            IndxName = reader.GetString(1),
                            Index = (ABSTATEINDEX) (uint) reader.GetValue(2),
                            KeepTimeRatio = (uint) reader.GetValue(3),
                            KeepTimePower = reader.GetByte(4),
                            Grade = reader.GetByte(5),
                            PartyRange = (uint) reader.GetValue(11),
                            PartyEnchantNumber = (uint) reader.GetValue(12),
                            SubAbStates = SubAbState[reader.GetString(13)] ?? new FastDictionary<int, REDLib.GameObjects.Effects.SubAbState>(),
                            DispelIndex = (DispelAttr) (uint) reader.GetValue(14),
                            SubDispelIndex = (SubDispelAttr) (uint) reader.GetValue(15),
                            SaveType = (AbStateSaveType) (uint) reader.GetValue(16),
                            MainStateIndx = reader.GetString(17)
                        };

                        AbState.Add(state.IndxName, state);
                        // These two lookups are filled with Add and have no duplicate check of
                        // their own, unlike the index-name check above.
                        AbStateByIndx.Add((uint) (int) state.Index, state);
                        AbStateIndxs.Add(state.ID, state.IndxName);
                    }
                }
            }

            #endregion

            #region DamageBySoul

            DamageBySoul = new FastConcurrentDictionary<byte, FastDictionary<byte, int>>();

            using (var file = new ShineTableReader(string.Format("{0}World/DamageBySoul.txt", ShinePath)))
            using (var reader = new DataTableReader(file["DamageBySoul"]))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // The first row for each soul count wins. Columns 1-8 fill slots 0-7.
                        if (!DamageBySoul.ContainsKey((byte) reader.GetInt16(0)))
                        {
                            DamageBySoul.Add((byte) reader.GetInt16(0), new FastDictionary<byte, int>());
                            for (byte j = 1; j <= 8; j++)
                            {
                                DamageBySoul[(byte) reader.GetInt16(0)].Add((byte) (j - 1), reader.GetInt16(j));
                            }
                        }
                    }
                }
            }

            #endregion

            #region MultiHitTypes

            MultiHitType = new FastConcurrentDictionary<ushort, FastList<MultiHit>>();

            using (var file = new SHNFile(string.Format("{0}MultiHitType.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Rows are grouped by hit ID in file order, with no duplicate check.
                        if (!MultiHitType.ContainsKey((ushort) reader.GetValue(0)))
                            MultiHitType.Add((ushort) reader.GetValue(0), new FastList<MultiHit>());

                        MultiHitType[(ushort) reader.GetValue(0)].Add(new MultiHit
                        {
                            HitTime = (ushort) reader.GetValue(1),
                            AbStateIndx = reader.GetString(2),
                            SkillStep = reader.GetByte(3),
                            AbStateStrength = reader.GetByte(4),
                            AbStateRate = (ushort) reader.GetValue(5),
                            DamageRate = (ushort) reader.GetValue(6)
                        });
                    }
                }
            }

            #endregion

            #region ActiveSkills

            // A temporary map from skill index name to group number. It is read first because each
            // active skill below takes its Group from it.
            var skillGroups = new FastConcurrentDictionary<string, uint>();
            using (var file = new SHNFile(string.Format("{0}ActiveSkillGroup.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        if (!skillGroups.ContainsKey(reader.GetString(0)))
                            skillGroups.Add(reader.GetString(0), (uint) reader.GetValue(1));
                    }
                }
            }

            ActiveSkill = new FastConcurrentDictionary<string, ActiveSkill>();
            ActiveSkillIndxs = new FastConcurrentDictionary<ushort, string>();

            using (var file = new SHNFile(string.Format("{0}ActiveSkill.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // A repeated skill index name stops the server and returns.
                        if (ActiveSkill.ContainsKey(reader.GetString(1)))
                        {
                            Log.Warn("Assert", $"Duplicate skill indx '{reader.GetString(1)}'", true, true);
                            ServerInstance.Stop(null);
                            return;
                        }

                        // DamageRateBySoul is taken from DamageBySoul by the soul demand in column
                        // 94, which must be a soul count loaded above.
                        var skill = new ActiveSkill
                        {
                            ID = (ushort) reader.GetValue(0),
                            IndxName = reader.GetString(1),
                            Name = reader.GetString(2),

                            Step = (int) (uint) reader.GetValue(4),
                            MaxStep = (int) (uint) reader.GetValue(5),
                            DemandType = (DemandType) (byte) (uint) reader.GetValue(6),
                            DemandSkillIndx = reader.GetString(7),

                            UseSP = (int) (uint) reader.GetValue(13),
                            UseSPRate = (int) (uint) reader.GetValue(14),
                            UseHP = (int) (uint) reader.GetValue(15),
                            UseHPRate = (int) (uint) reader.GetValue(16),
                            UseLP = (int) (uint) reader.GetValue(17),

                            Range = (int) (uint) reader.GetValue(18),
                            First = (TargetType) (uint) reader.GetValue(19),
                            Last = (TargetType) (uint) reader.GetValue(20),

                            DegreeRotate = (int) (ushort) reader.GetValue(23),
                            SkillDegree = (int) (ushort) reader.GetValue(24),

                            CastTime = (int) (uint) reader.GetValue(26),
                            CoolTime = (int) (uint) reader.GetValue(27),

                            Stats =
                            {
                                BaseMinDmg = (int) (uint) reader.GetValue(30),
                                BaseMinDmgRate = (int) (uint) reader.GetValue(31),
                                BaseMaxDmg = (int) (uint) reader.GetValue(32),
                                BaseMaxDmgRate = (int) (uint) reader.GetValue(33),

                                BaseMinMDmg = (int) (uint) reader.GetValue(34),
                                BaseMinMDmgRate = (int) (uint) reader.GetValue(35),
                                BaseMaxMDmg = (int) (uint) reader.GetValue(36),
                                BaseMaxMDmgRate = (int) (uint) reader.GetValue(37),

                                BaseDef = (int) (uint) reader.GetValue(38),
                                BaseMDef = (int) (uint) reader.GetValue(39)
                            },

                            Area = (int) (uint) reader.GetValue(40),
                            TargetNumber = (int) (uint) reader.GetValue(41),
                            EffectType = (SkillEffectType) (uint) reader.GetValue(79),

                            DemandSoul = reader.GetByte(94),
                            DamageRateBySoul = DamageBySoul[reader.GetByte(94)],
                            HitID = (ushort) reader.GetValue(95)
                        };

                        // Keeps only the multi-hit rows for this skill's step. When the lookup
                        // yields null, Hits is null as well.
                        skill.Hits = MultiHitType[skill.HitID]?.Filter(m => m.SkillStep == skill.Step);
                        // Each active skill's index name must appear in ActiveSkillGroup.shn. The
                        // group number is narrowed from uint to int.
                        skill.Group = (int)skillGroups[skill.IndxName];

                        // Columns 43-54 hold four AbState slots of name, strength and success
                        // rate, starting at columns 43, 46, 49 and 52. A "-" name marks an empty
                        // slot.
                        for (var i = 43; i <= 54; i += 3)
                        {
                            var aState = reader.GetString(i);
                            var strength = (int) (uint) reader.GetValue(i + 1);
                            var successRate = (int) (uint) reader.GetValue(i + 2);
                            if (aState != "-")
                            {
                                var skAState = new SkillAbState
                                {
                                    IndxName = aState,
                                    Strength = strength,
                                    SuccessRate = successRate
                                };

                                skill.AbStates.Add(skAState);
                            }
                        }

                        // Columns 80-89 hold five special/value pairs. As with SubAbState actions,
                        // a non-zero enum name without SS_ names a property of ActiveSkill, and
                        // that property's Exists and Value are set.
                        for (var i = 80; i <= 89; i += 2)
                        {
                            var what = (SkillSpecial) (uint) reader.GetValue(i);
                            var value = (int) (uint) reader.GetValue(i + 1);
                            if (what != 0)
                            {
                                var sWhat = what.ToString().Replace("SS_", "");
                                var prop = skill.GetType().GetProperty(sWhat).GetValue(skill);
                                prop.GetType().GetProperty("Exists").SetValue(prop, true);
                                prop.GetType().GetProperty("Value").SetValue(prop, value);
                            }
                        }

                        ActiveSkill.Add(skill.IndxName, skill);
                        ActiveSkillIndxs.Add(skill.ID, skill.IndxName);
                    }
                }
            }

            // Adds server-side values to skills already loaded. Rows for unknown skill names are
            // ignored.
            using (var file = new SHNFile(string.Format("{0}ActiveSkillInfoServer.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        if (ActiveSkill.TryGetValue(reader.GetString(1), out var skill))
                        {
                            skill.UsualAttack = reader.GetByte(2);
                            skill.PyHitRate = (int) (uint) reader.GetValue(3);
                            skill.MaHitRate = (int) (uint) reader.GetValue(4);
                            skill.HitType = (HitType) (byte) (uint) reader.GetValue(10);
                            skill.AggroPerDamage = (int) (uint) reader.GetValue(12);
                            skill.AbsoluteAggro = (int) (uint) reader.GetValue(13);

                            skill.SwingTime = (ushort) reader.GetValue(16);
                            skill.HitTime = (ushort) reader.GetValue(17);
                            skill.AddSoul = reader.GetByte(18);
                        }
                    }
                }
            }

            // Records the IDs of a few named skills for other code. A lookup that yields null
            // leaves the ID at 0.
            SpecialSkills.PotionProductMain = ActiveSkill["ProducePotion"]?.ID ?? 0;
            SpecialSkills.ScrollProductMain = ActiveSkill["ProduceScroll"]?.ID ?? 0;
            SpecialSkills.StoneProductMain = ActiveSkill["ProduceSton"]?.ID ?? 0;
            SpecialSkills.ResolveProductMain = ActiveSkill["ProduceResolve"]?.ID ?? 0;
            SpecialSkills.CompoundProductMain = ActiveSkill["ProduceCompound"]?.ID ?? 0;
            SpecialSkills.SummonMate = ActiveSkill["SummonMate01"]?.ID ?? 0;

            #endregion

            // Maps a level difference to a recalculation value. The first row for each difference
            // wins.
            EXPRecalculationByLevelDiff = new FastConcurrentDictionary<int, int>();
            using (var file = new ShineTableReader(string.Format("{0}World/ExpRecalculation.txt", ShinePath)))
            using (var reader = new DataTableReader(file["ByLevelDiff"]))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        if (!EXPRecalculationByLevelDiff.ContainsKey(reader.GetInt16(0)))
                            EXPRecalculationByLevelDiff.Add(reader.GetInt16(0), reader.GetInt16(1));
                    }
                }
            }

            #region MapBlocks

            // Both block file types are found in every subfolder of BlockInfo. The file name
            // without extension must match a map this zone hosts.
            var shabFiles = Directory.GetFiles(string.Format("{0}BlockInfo/", ShinePath), "*.shab", SearchOption.AllDirectories);
            var moveBlockFiles = Directory.GetFiles(string.Format("{0}BlockInfo/", ShinePath), "*.shbd", SearchOption.AllDirectories);

            // Each file starts with two int32 dimensions, followed by width times height attack
            // bytes. For example, 64 by 512 reads 32768 bytes.
            foreach (var file in shabFiles)
            {
                if (!MapInfo.TryGetValue(Path.GetFileNameWithoutExtension(file), out var map))
                    continue;

                // read before the move blocks' work items, which merge these into theirs
                using (var ms = new MemoryStream(File.ReadAllBytes(file)))
                using (var br = new BinaryReader(ms))
                {
                    var rectWidth = br.ReadInt32();
                    var rectHeight = br.ReadInt32();
                    map.BlockInfo.AttackBlockBytes = br.ReadBytes(rectWidth * rectHeight);
                }
            }

            // Move-block files are parsed on the thread pool, one work item per file, so LoadData
            // can return before they finish. Each lambda captures its own iteration's file and
            // map.
            foreach (var file in moveBlockFiles)
            {
                if (!MapInfo.TryGetValue(Path.GetFileNameWithoutExtension(file), out var map))
                    continue;

                ThreadPool.Instance.QueueWorkItem(() =>
                {
                    using (var ms = new MemoryStream(File.ReadAllBytes(file)))
                    using (var br = new BinaryReader(ms))
                    {
                        var rectWidth = br.ReadInt32();
                        var rectHeight = br.ReadInt32();
                        // Width is ShortWidth times 8, so a file width of 64 gives Width 512. The
                        // byte count read next comes from ShortBlockCount, which is read after
                        // these three values are set.
                        map.BlockInfo.ShortWidth = rectWidth;
                        map.BlockInfo.Width = 8 * rectWidth;
                        map.BlockInfo.Height = rectHeight;
                        map.BlockInfo.MoveBlockBytes = br.ReadBytes(map.BlockInfo.ShortBlockCount);

                        // If the map has no attack block, or ShortBlockCount is zero or less, the
                        // move bytes are kept as read.
                        if (map.BlockInfo.AttackBlockBytes == null || map.BlockInfo.ShortBlockCount <= 0)
                            return;

                        // ORs each attack byte into the move byte at the same index, so any bit
                        // set in either grid is set in the merged move grid.
                        for (var j = 0; j < map.BlockInfo.ShortBlockCount; j++)
                        {
                            map.BlockInfo.MoveBlockBytes[j] |= map.BlockInfo.AttackBlockBytes[j];
                        }
                    }
                });
            }

            #endregion

            #region MobSkills

            using (var file = new SHNFile(string.Format("{0}MobWeapon.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // A weapon row for an unknown mob stops the server and returns.
                        if (!MobInfo.TryGetValue(reader.GetString(1), out var mob))
                        {
                            Log.Warn("Assert",
                                     $"Mismatch in mob indx names '{reader.GetString(1)}' in MobWeapon.shn not in MobInfo.shn",
                                     true, true);
                            ServerInstance.Stop(null);
                            return;
                        }

                        // The weapon's skill is looked up in ActiveSkill by column 2, which is why
                        // this section follows the active skills.
                        var mobSkill = new MobSkill(ActiveSkill[reader.GetString(2)])
                        {
                            AttackSpeed = (ushort) reader.GetValue(3),
                            BlastRate = (ushort) reader.GetValue(4),
                            AttackDelay = (ushort) reader.GetValue(5),
                            SwingTime = (ushort) reader.GetValue(6),
                            HitTime = (ushort) reader.GetValue(7),
                            Stats =
                            {
                                BaseMinDmg = (int) (uint) reader.GetValue(9),
                                BaseMaxDmg = (int) (uint) reader.GetValue(10),
                                BaseMinMDmg = (int) (uint) reader.GetValue(12),
                                BaseMaxMDmg = (int) (uint) reader.GetValue(13)
                            },
                            Range = (ushort) reader.GetValue(15),
                            HitType = (HitType) (byte) (uint) reader.GetValue(17)
                        };

                        // A "-" in column 18 means the weapon applies no AbState.
                        if (reader.GetString(18) != "-")
                        {
                            mobSkill.AbState = new SkillAbState
                            {
                                IndxName = reader.GetString(18),
                                Strength = (ushort) reader.GetValue(19),
                                SuccessRate = (ushort) reader.GetValue(20)
                            };
                        }

                        // A mob can collect several weapon skills, kept in file order.
                        mob.Skills.Add(mobSkill);
                    }
                }
            }

            #endregion

            #region TownPortalInfo

            TownPortal = new FastConcurrentDictionary<byte, TownPortalInfo>();

            using (var file = new SHNFile(string.Format("{0}TownPortal.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // The first row for each portal number wins. Only the map index and
                        // location from columns 3-5 are kept.
                        if (!TownPortal.ContainsKey(reader.GetByte(0)))
                        {
                            TownPortal.Add(reader.GetByte(0), new TownPortalInfo
                            {
                                MapIndx = reader.GetString(3),
                                Location = new Vector2((int) (uint) reader.GetValue(4), (int) (uint) reader.GetValue(5))
                            });
                        }
                    }
                }
            }

            #endregion

            #region PartyBonus

            PartyBonusByMember = new FastConcurrentDictionary<byte, ushort>();

            using (var file = new SHNFile(string.Format("{0}PartyBonusByMember.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // The first row for each member count wins.
                        if (!PartyBonusByMember.ContainsKey(reader.GetByte(0)))
                            PartyBonusByMember.Add(reader.GetByte(0), (ushort) reader.GetValue(1));
                    }
                }
            }

            #endregion

            #region ItemDrops

            using (var file = new ShineTableReader(string.Format("{0}World/ItemDropTable.txt", ShinePath)))
            using (var reader = new DataTableReader(file["ItemGroup"]))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Rows for mobs not in MobInfo are skipped. A later row for the same mob
                        // replaces its ItemDropTable.
                        if (!MobInfo.TryGetValue(reader.GetString(1), out var mob))
                            continue;

                        // CenRate is column 7 in thousandths, so 500 becomes 0.5.
                        mob.ItemDropTable = new ItemDropTable
                        {
                            MinLevel = (byte) reader.GetInt16(2),
                            MaxLevel = (byte) reader.GetInt16(3),
                            MinCen = reader.GetInt32(5),
                            MaxCen = reader.GetInt32(6),
                            CenRate = reader.GetInt32(7) / 1000d
                        };

                        // Drop slots come in blocks of six columns: the group name is at c - 1 and
                        // its rate at c, for c = 15, 21, ... 267, which gives 43 slots. A "-" or
                        // unknown group is skipped. The rate is also in thousandths.
                        for (var c = 15; c <= 270; c += 6)
                        {
                            var i = c - 1;
                            var dGroup = reader.GetString(i);
                            if (dGroup == "-")
                                continue;

                            if (!ItemDropGroup.TryGetValue(dGroup, out var group))
                                continue;

                            mob.ItemDropTable.DropItems.Add(new TableDropItem
                            {
                                DropGroup = group,
                                DropRate = reader.GetInt32(c) / 1000d
                            });
                        }
                    }
                }
            }

            #endregion

            #region UseEffects

            // Each item whose SkillIndx names an active skill gets a ready ActiveSkillInstance,
            // with stats computed by StatService.Calculate. Items with any other name keep
            // UseSkill unset.
            foreach (var item in ItemInfo.Values)
            {
                if (!ActiveSkill.TryGetValue(item.SkillIndx, out var skill))
                    continue;

                item.UseSkill = new ActiveSkillInstance(skill);
                StatService.Calculate(item.UseSkill);
            }

            using (var file = new SHNFile(string.Format("{0}ItemUseEffect.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // A row needs an index name that is present in both ItemIDs and ItemInfo.
                        if (!ItemIDs.TryGetValue(reader.GetString(0), out var curItem))
                            continue;

                        if (!ItemInfo.TryGetValue(curItem, out var c))
                            continue;

                        // Columns 1-6 hold three effect/value pairs at columns 1, 3 and 5. An
                        // EndBit effect marks an unused pair.
                        for (var i = 1; i <= 5; i += 2)
                        {
                            var effect = (UseEffectType) (byte) (uint) reader.GetValue(i);
                            var value = (ushort) reader.GetValue(i + 1);
                            if (effect == UseEffectType.EndBit)
                                continue;

                            c.UseEffects.Add(new UseEffect
                            {
                                Type = effect,
                                Value = value
                            });
                        }

                        // Column 7 names an AbState. The first row that sets an item's AbState
                        // wins, and later rows leave it unchanged.
                        if (!AbState.TryGetValue(reader.GetString(7), out var abSt))
                            continue;

                        if (c.AbState != null)
                            continue;

                        c.AbState = abSt;
                    }
                }
            }

            #endregion

            #region Mounts

            MoverMain = new FastConcurrentDictionary<string, Mover>();

            using (var file = new SHNFile(string.Format("{0}MoverMain.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // The first row for each mount index name wins.
                        if (MoverMain.ContainsKey(reader.GetString(1)))
                            continue;

                        // CoolTime is read in thousandths and truncated to whole units, so 5500
                        // becomes 5.
                        var mover = new Mover
                        {
                            ID = (uint) reader.GetValue(0),
                            IndxName = reader.GetString(1),
                            CastTime = (int) (uint) reader.GetValue(2),
                            CoolTime = (int) ((uint) reader.GetValue(3) / 1000d),
                            RunSpeed = (ushort) reader.GetValue(4),
                            WalkSpeed = (ushort) reader.GetValue(5),
                            Duration = (ushort) reader.GetValue(6),
                            MaxCharSlot = reader.GetByte(7)
                        };

                        MoverMain.Add(mover.IndxName, mover);
                    }
                }
            }

            using (var file = new SHNFile(string.Format("{0}MoverHG.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Hunger settings require an existing mount. An unknown name stops the
                        // server.
                        if (!MoverMain.TryGetValue(reader.GetString(0), out var mount))
                        {
                            Log.Fatal("Assert", $"No mount found in MoverMain.shn, for mount in MoverHG.shn, Indx -> {reader.GetString(0)}", true, true);
                            ServerInstance.Stop(null);
                            return;
                        }

                        mount.Hunger = new MoverHunger
                        {
                            FeedType = reader.GetString(1),
                            RestoreAmount = (ushort) reader.GetValue(2),
                            MaxHunger = (ushort) reader.GetValue(3),
                            CreateHunger = (ushort) reader.GetValue(4),
                            Tick = (ushort) reader.GetValue(5),
                            HungerConsumption = (ushort) reader.GetValue(6)
                        };
                    }
                }
            }

            using (var file = new SHNFile(string.Format("{0}MoverItem.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        if (!MoverMain.TryGetValue(reader.GetString(0), out var mount))
                        {
                            Log.Fatal("Assert", $"Program::LoadData : No mount found in MoverMain.shn, for mount in MoverItem.shn -> {reader.GetString(0)}",
                                      true, true);
                            ServerInstance.Stop(null);
                            return;
                        }

                        // An unknown item is logged and skipped, but an unknown mount above stops
                        // the server.
                        if (!ItemIDs.TryGetValue(reader.GetString(1), out var item))
                        {
                            Log.Error("Assert", $"Program::LoadData : Invalid item in MoverItem.shn -> {reader.GetString(1)}", true, true);
                            continue;
                        }

                        // Links the mount and the item in both directions. The ID from ItemIDs
                        // must still be present in ItemInfo.
                        mount.Item = ItemInfo[item];
                        mount.Item.Mover = mount;
                    }
                }
            }

            #endregion

            #region KQ

            KQTeam = new FastConcurrentDictionary<ushort, KQTeamInfo>();

            using (var file = new SHNFile(string.Format("{0}KQTeam.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Keyed by column 0, read as a 16-bit value and cast to ushort. The first
                        // row for each key wins.
                        if (!KQTeam.ContainsKey((ushort) reader.GetInt16(0)))
                        {
                            var s = new KQTeamInfo
                            {
                                MaxMemberGap = reader.GetByte(1),
                                IsTeamPVP = reader.GetByte(2) == 1,
                                DivideType = (KQTeamDivideType) (int) reader.GetInt16(3),

                                RedRegen = new Vector2((uint) reader.GetValue(4), (uint) reader.GetValue(5)),
                                BlueRegen = new Vector2((uint) reader.GetValue(6), (uint) reader.GetValue(7))
                            };

                            KQTeam.Add((ushort) reader.GetInt16(0), s);
                        }
                    }
                }
            }

            KingdomQuestMap = new FastConcurrentDictionary<ushort, KQMap>();

            using (var file = new SHNFile(string.Format("{0}KingdomQuestMap.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                // KingdomQuestMap keys are the row position, starting at 0.
                var l = 0;
                while (reader.Read())
                {
                    var kqm = new KQMap
                    {
                        BaseMap = reader.GetString(1)
                    };

                    // Column 0 is how many map names follow from column 2, so a count of 3 reads
                    // columns 2, 3 and 4.
                    var k = reader.GetByte(0);
                    for (byte j = 0; j < k; j++)
                        kqm.Maps.Add(reader.GetString(j + 2));

                    KingdomQuestMap.Add((ushort) l, kqm);
                    l++;
                }
            }

            KingdomQuest = new FastList<KingdomQuest>();

            using (var file = new SHNFile(string.Format("{0}KingdomQuest.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // StartTime is today's date at the hour, minute and second from columns
                        // 6-8, fixed when this row is read. Map is picked by column 26 as a row
                        // position in KingdomQuestMap. DemandClass and UseClasses both come from
                        // column 32.
                        var k = new KingdomQuest
                        {
                            ID = (ushort) reader.GetInt16(0),
                            Title = reader.GetString(1),
                            TimeLimit = (ushort) reader.GetValue(2),
                            StartTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                     reader.GetByte(6), reader.GetByte(7), reader.GetByte(8)),
                            StartWaitTime = (ushort) reader.GetValue(9),
                            NextStartMode = reader.GetByte(10),
                            NextStartDelay = (ushort) reader.GetValue(11),
                            RepeatMode = reader.GetByte(12),
                            RepeatCount = (ushort) reader.GetValue(13),
                            MinLevel = reader.GetByte(14),
                            MaxLevel = reader.GetByte(15),
                            MinPlayerCount = (ushort) reader.GetValue(16),
                            MaxPlayerCount = (ushort) reader.GetValue(17),
                            PlayerRepeatMode = reader.GetByte(18),
                            PlayerRepeatCount = (ushort) reader.GetValue(19),
                            PlayerRevivalMode = reader.GetByte(20),
                            PlayerRevivalCount = reader.GetByte(21),
                            DemandQuest = (ushort) reader.GetValue(22),
                            DemandItem = (ushort) reader.GetValue(23),
                            DemandMobKill = reader.GetByte(24),
                            Map = KingdomQuestMap[(ushort) (short) reader.GetValue(26)],
                            ScriptName = reader.GetString(30),
                            DemandClass = (uint) reader.GetValue(32),
                            DemandGender = (KQGender) (byte) (sbyte) reader.GetValue(33),
                            UseClasses = UseClassTypeInfo[(int) (uint) reader.GetValue(32)]
                        };

                        // Each quest's team settings are found in KQTeam by the quest's own ID.
                        k.KQTeam = KQTeam[k.ID];
                        KingdomQuest.Add(k);
                    }
                }
            }

            #endregion

            #region MiniHouse

            MiniHouse = new FastConcurrentDictionary<ushort, MiniHouse>();

            using (var file = new SHNFile(string.Format("{0}MiniHouse.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // A repeated handle stops the server and returns.
                        if (MiniHouse.ContainsKey((ushort) reader.GetValue(0)))
                        {
                            Log.Fatal("Assert", $"Duplicate minihouse -> {reader.GetString(1)}", true, true);
                            ServerInstance.Stop(null);
                            return;
                        }

                        // Column 1 must name an item that is still in ItemInfo. Otherwise the row
                        // is logged and skipped.
                        if (!ItemIDs.TryGetValue(reader.GetString(1), out var mhFID) || !ItemInfo.TryGetValue(mhFID, out var item))
                        {
                            Log.Error("Assert", $"Program::LoadData : Item not found for minihouse -> {reader.GetString(1)}", true, true);
                            continue;
                        }

                        var mh = new MiniHouse
                        {
                            Handle = (ushort) reader.GetValue(0),
                            Item = item,
                            KeepTimeHour = (int) (ushort) reader.GetValue(4),
                            HPTick = (int) (ushort) reader.GetValue(5),
                            SPTick = (int) (ushort) reader.GetValue(6),
                            HPRecoveryAmount = (ushort) reader.GetValue(7),
                            SPRecoveryAmount = (ushort) reader.GetValue(8),
                            CastTime = (int) (ushort) reader.GetValue(9),
                            SlotCount = reader.GetByte(10)
                        };

                        MiniHouse.Add(mh.Handle, mh);
                    }
                }
            }

            #endregion

            #region ItemSort

            // Index names in file order, each added through AddSafe.
            ItemSort = new FastList<string>();

            using (var file = new SHNFile(string.Format("{0}ItemSort.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        ItemSort.AddSafe(reader.GetString(0));
                    }
                }
            }

            #endregion

            #region ChatColor

            ChatColor = new FastList<byte>();

            using (var file = new SHNFile(string.Format("{0}ChatColor.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Each color byte is kept once; the Contains check drops repeats.
                        if (!ChatColor.Contains(reader.GetByte(0)))
                            ChatColor.Add(reader.GetByte(0));
                    }
                }
            }

            #endregion

            #region Enchant / Socket

            EnchantSocketRate = new FastConcurrentDictionary<GradeType, FastList<int>>();

            using (var file = new SHNFile(string.Format("{0}EnchantSocketRate.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var grade = (GradeType) (byte) (uint) reader.GetValue(0);
                        // Only the first row for each grade is kept. Columns 1-3 are added in
                        // column order.
                        if (!EnchantSocketRate.ContainsKey(grade))
                        {
                            EnchantSocketRate.Add(grade, new FastList<int>());

                            for (var i = 1; i <= 3; i++)
                                EnchantSocketRate[grade].Add((ushort) reader.GetValue(i));
                        }
                    }
                }
            }

            // Runs after ItemInfo and ItemAction. Column 0 is an item ID and column 1 an
            // ItemAction ID; the item gets that whole action list, plus EnchantMaxLot from column
            // 2.
            using (var file = new SHNFile(string.Format("{0}ActionEffectItem.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var iItem = (ushort) reader.GetValue(0);
                        var iActionGroup = (ushort) reader.GetValue(1);
                        var max = reader.GetByte(2);

                        if (!ItemInfo.TryGetValue(iItem, out var item) || !ItemAction.TryGetValue(iActionGroup, out var itemAction))
                        {
                            Log.Error("Assert", $"Program::LoadData : Item or actions don't exist -> {iItem} | {iActionGroup}", true, true);
                            continue;
                        }
                        item.Actions = itemAction;
                        item.EnchantMaxLot = max;
                    }
                }
            }

            #endregion

            #region MoverUpgradeEffect

            MoverUpgradeEffect = new FastConcurrentDictionary<byte, MoverUpgradeEffect>();

            using (var file = new SHNFile(string.Format("{0}MoverUpgradeEffect.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var m = new MoverUpgradeEffect
                        {
                            RunSpeedPlus = (ushort) reader.GetValue(0),
                            RecoveryTick = (ushort) reader.GetValue(1),
                            HPSPRecovery = (ushort) reader.GetValue(2),
                            CastingTimeMin = (ushort) reader.GetValue(3),
                            CoolTimeMin = (ushort) reader.GetValue(4),
                            AbStateIndex = reader.GetString(6),
                            AbStateStrength = reader.GetByte(7)
                        };

                        // The key is the count before the add, so rows get 0, 1, 2 in file order.
                        // The byte cast wraps after 255.
                        MoverUpgradeEffect.Add((byte) MoverUpgradeEffect.Count, m);
                    }
                }
            }

            #endregion

            #region Mystery Vault

            MysteryVaultServer = new FastList<MysteryVault>();

            using (var file = new SHNFile(string.Format("{0}MysteryVaultServer.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var vaultItemIndx = reader.GetString(0);

                        // The vault's own index name in column 0 must be a known item. The item it
                        // holds, named in column 2, must be present in both ItemIDs and ItemInfo.
                        if (!ItemIDs.ContainsKey(vaultItemIndx))
                        {
                            Log.Error("Assert", $"Program::LoadData : Mystery vault index does not exist -> {vaultItemIndx}", true, true);
                            continue;
                        }

                        if (!ItemIDs.TryGetValue(reader.GetString(2), out var vItem))
                        {
                            Log.Error("Assert", $"Program::LoadData : Mystery vault item does not exist -> {vaultItemIndx}", true, true);
                            continue;
                        }

                        if (!ItemInfo.TryGetValue(vItem, out var vaultItem))
                        {
                            Log.Error("Assert", $"Program::LoadData : Mystery vault item does not exist -> {vaultItemIndx}", true, true);
                            continue;
                        }

                        // Vaults are found by a linear search on VaultIndex, and a new vault is
                        // created the first time a name appears. Each vault index name therefore
                        // appears once, with its rows in file order.
                        var vault = MysteryVaultServer.Find(x => x.VaultIndex == vaultItemIndx);
                        if (vault != null)
                        {
                            var thatVaultItem = new MysteryVaultItem
                            {
                                ClassType = (ChrClassType) (uint) reader.GetValue(1),
                                Item = vaultItem,
                                Lot = reader.GetByte(3),
                                Rate = (ushort) reader.GetValue(4),
                                Group = reader.GetByte(5)
                            };

                            vault.Items.Add(thatVaultItem);
                        }
                        else
                        {
                            var mysVault = new MysteryVault
                            {
                                VaultIndex = vaultItemIndx,
                                Items = new FastList<MysteryVaultItem>()
                            };

                            var thisVaultItem = new MysteryVaultItem
                            {
                                ClassType = (ChrClassType) (uint) reader.GetValue(1),
                                Item = vaultItem,
                                Lot = reader.GetByte(3),
                                Rate = (ushort) reader.GetValue(4),
                                Group = reader.GetByte(5)
                            };

                            mysVault.Items.Add(thisVaultItem);

                            MysteryVaultServer.Add(mysVault);
                        }
                    }
                }
            }

            #endregion

            #region Gather

            Gather = new FastList<Gather>();

            using (var file = new SHNFile(string.Format("{0}Gather.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Only the type from column 2 and the tools are read for each gather row.
                        var gather = new Gather();
                        gather.Type = (GatherType) (uint) reader.GetValue(2);

                        // Columns 3-5 name tools. Empty, "-" or unknown names are skipped, so
                        // Tools keeps item IDs only for known items.
                        for (var i = 3; i <= 5; i++)
                        {
                            var toolStr = reader.GetString(i);

                            if (toolStr == "-" || string.IsNullOrEmpty(toolStr))
                                continue;

                            if (!ItemIDs.TryGetValue(toolStr, out var fT))
                                continue;

                            gather.Tools.Add(fT);
                        }

                        Gather.Add(gather);
                    }
                }
            }

            #endregion

            #region PassiveSkill

            PassiveSkill = new FastConcurrentDictionary<string, PassiveSkill>();
            PassiveSkillIndxs = new FastConcurrentDictionary<ushort, string>();

            using (var file = new SHNFile(string.Format("{0}PassiveSkill.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // A repeated passive skill index name stops the server and returns.
                        if (PassiveSkill.ContainsKey(reader.GetString(1)))
                        {
                            Log.Warn("Assert", $"Duplicate passive skill indx '{reader.GetString(1)}'", true, true);
                            ServerInstance.Stop(null);
                            return;
                        }

                        var skill = new PassiveSkill
                        {
                            ID = (ushort) reader.GetValue(0),
                            IndxName = reader.GetString(1),
                            Name = reader.GetString(2)
                        };

                        PassiveSkill.Add(skill.IndxName, skill);
                        PassiveSkillIndxs.Add(skill.ID, skill.IndxName);
                    }
                }
            }

            #endregion

            #region CollectCard

            // Rewards, star rates, drop rates and titles are read before CollectCard.shn, because
            // each card takes its DropRate and Titles from them.
            CollectCard = new FastConcurrentDictionary<uint, FastList<Card>>();
            CollectCardByID = new FastConcurrentDictionary<ushort, Card>();
            CardItemIndxs = new FastConcurrentDictionary<ushort, string>();

            CollectCardDropRate = new FastConcurrentDictionary<ushort, ushort>();
            CollectCardMobGroup = new FastConcurrentDictionary<string, uint>();
            CollectCardReward = new FastConcurrentDictionary<ushort, CardReward>();
            CollectCardStarRate = new FastConcurrentDictionary<CardGrade, FastList<CardStars>>();

            using (var file = new SHNFile(string.Format("{0}CollectCardReward.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var id = (ushort) reader.GetValue(0);
                        // The first row for each reward ID wins.
                        if (!CollectCardReward.ContainsKey(id))
                        {
                            var ccr = new CardReward
                            {
                                ID = id,
                                Type = (CardRewardType) (uint) reader.GetValue(1),
                                CardLot = (ushort) reader.GetValue(2),
                                ItemIndx = reader.GetString(3),
                                RewardLot = (byte) (ushort) reader.GetValue(4)
                            };

                            CollectCardReward.Add(id, ccr);
                        }
                    }
                }
            }

            using (var file = new SHNFile(string.Format("{0}CollectCardStarRate.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Rows are grouped by grade in file order, with no duplicate check.
                        var grade = (CardGrade) (uint) reader.GetValue(0);
                        if (!CollectCardStarRate.TryGetValue(grade, out var crds))
                        {
                            crds = new FastList<CardStars>();
                            CollectCardStarRate.Add(grade, crds);
                        }

                        var cs = new CardStars
                        {
                            Lot = reader.GetByte(1),
                            DropRate = (ushort) reader.GetValue(2)
                        };

                        crds.Add(cs);
                    }
                }
            }

            using (var file = new SHNFile(string.Format("{0}CollectCardDropRate.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        if (!CollectCardDropRate.ContainsKey((ushort) reader.GetValue(0)))
                            CollectCardDropRate.Add((ushort) reader.GetValue(0), (ushort) reader.GetValue(1));
                    }
                }
            }

            CollectCardTitle = new FastConcurrentDictionary<string, FastList<CHARACTER_TITLE_TYPE>>();

            using (var file = new SHNFile(string.Format("{0}CollectCardTitle.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Groups title types by the card item index name in column 1.
                        if (!CollectCardTitle.TryGetValue(reader.GetString(1), out var title))
                        {
                            title = new FastList<CHARACTER_TITLE_TYPE>();
                            CollectCardTitle.Add(reader.GetString(1), title);
                        }

                        title.AddSafe((CHARACTER_TITLE_TYPE) (uint) reader.GetValue(0));
                    }
                }
            }

            using (var file = new SHNFile(string.Format("{0}CollectCard.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Column 3 is the card group. Cards are listed by group in file order.
                        var grp = (uint) reader.GetValue(3);
                        if (!CollectCard.TryGetValue(grp, out var grpList))
                        {
                            grpList = new FastList<Card>();
                            CollectCard.Add(grp, grpList);
                        }

                        // DropRate is looked up by card ID, so each card needs a row in
                        // CollectCardDropRate.shn.
                        var card = new Card
                        {
                            ID = (ushort) reader.GetValue(0),
                            ItemIndx = reader.GetString(1),
                            Grade = (CardGrade) (uint) reader.GetValue(2),
                            DropRate = CollectCardDropRate[(ushort) reader.GetValue(0)],
                            Group = grp
                        };
                        // A card with no title rows gets an empty list.
                        card.Titles = CollectCardTitle[card.ItemIndx] ?? new FastList<CHARACTER_TITLE_TYPE>();

                        // CollectCardByID and CardItemIndxs are filled with Add and have no
                        // duplicate check of their own, so card IDs are expected to be unique.
                        CollectCardByID.Add(card.ID, card);
                        CardItemIndxs.Add(card.ID, card.ItemIndx);
                        grpList.Add(card);
                    }
                }
            }

            using (var file = new SHNFile(string.Format("{0}CollectCardMobGroup.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // The first row for each mob index name wins.
                        if (!CollectCardMobGroup.ContainsKey(reader.GetString(0)))
                            CollectCardMobGroup.Add(reader.GetString(0), (uint) reader.GetValue(1));
                    }
                }
            }

            #endregion

            #region Character Titles

            CharacterTitleData = new FastConcurrentDictionary<CHARACTER_TITLE_TYPE, CharacterTitle>();

            using (var file = new SHNFile(string.Format("{0}CharacterTitleData.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // The first row for each title type wins.
                        if (!CharacterTitleData.ContainsKey((CHARACTER_TITLE_TYPE) (uint) reader.GetValue(0)))
                        {
                            var ctd = new CharacterTitle
                            {
                                Type = (CHARACTER_TITLE_TYPE) (uint) reader.GetValue(0),
                                Permit = (uint) reader.GetValue(1) == 1,
                                Refresh = (uint) reader.GetValue(2) == 1
                            };

                            // Four title slots of three columns each start at columns 3, 6, 9 and
                            // 12, holding name, value and fame. A "-" name skips the slot. The
                            // slot number 0-3 becomes ElementNo and the key in Titles.
                            var k = 3;
                            for (var i = 0; i < 4; i++)
                            {
                                if (reader.GetString(k) != "-")
                                {
                                    var cti = new CharacterTitleInstance(ctd)
                                    {
                                        ElementNo = (byte) i,
                                        Value = (int) (uint) reader.GetValue(k + 1),
                                        Fame = (int) (uint) reader.GetValue(k + 2)
                                    };

                                    ctd.Titles.Add(cti.ElementNo, cti);
                                }

                                k += 3;
                            }

                            CharacterTitleData.Add(ctd.Type, ctd);
                        }
                    }
                }
            }

            #endregion

            MobKillAnnounce = new FastConcurrentDictionary<ushort, ushort>();

            using (var file = new SHNFile(string.Format("{0}MobKillAnnounce.shn", ShinePath)))
            using (var reader = new DataTableReader(file))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Both columns are unboxed as uint and narrowed to ushort. The first row
                        // for each key wins.
                        if (!MobKillAnnounce.ContainsKey((ushort) (uint) reader.GetValue(0)))
                            MobKillAnnounce.Add((ushort) (uint) reader.GetValue(0), (ushort) (uint) reader.GetValue(1));
                    }
                }
            }
        }

        /// <summary>
        /// Replaces QuestData with the quests from QuestData.shn, read as raw binary rather than
        /// through SHNFile. A skipped two-byte field and a two-byte record count come first. Each
        /// record is then an int32 length followed by the rest of the record; the length counts its
        /// own four bytes, so a length of 120 reads 116 more bytes for Quest.Parse. A record that
        /// fails to parse stops the server and returns, leaving QuestData with only the quests read
        /// before it.
        /// </summary>
        internal static void LoadQuests()
        {
            QuestData = new FastConcurrentDictionary<ushort, Quest>();

            using (var ms = new MemoryStream(File.ReadAllBytes(string.Format("{0}QuestData.shn", ShinePath))))
            using (var br = new BinaryReader(ms))
            {
                br.ReadUInt16();
                var totalCount = br.ReadUInt16();

                for (var i = 0; i < totalCount; i++)
                {
                    var length = br.ReadInt32();

                    var quest = Quest.Parse(br.ReadBytes(length - 4));
                    if (quest == null)
                    {
                        Log.Fatal("Failed to parse QuestData.shn");
                        ServerInstance.Stop(null);
                        return;
                    }

                    // Add has no duplicate check of its own here, so quest IDs are expected to be
                    // unique across records.
                    QuestData.Add(quest.ID, quest);
                }
            }
        }
    }
}
