using System;
using System.Linq;
using REDLib.CharacterTitles;
using REDLib.CollectCard;
using REDLib.Collections;
using REDLib.GameObjects.Doors;
using REDLib.GameObjects.Effects;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Mobs;
using REDLib.GameObjects.Movers;
using REDLib.GameObjects.NPC;
using REDLib.KQ;
using REDLib.Mathematics;
using REDLib.Networking;
using REDLib.Networking.Messages.Structures.Action;
using REDLib.Networking.Messages.Structures.Menu;
using REDLib.Networking.Messages.Structures.Party;
using REDLib.Quests;
using REDLib.Skills;

namespace REDLib.GameObjects.Characters
{
    /// <summary>A player's character in the zone: who it is, what it owns and knows, and what it is doing.</summary>
    public class Character : GameObject, IDisposable
    {
        /// <summary>The EmoticonID of a character that shows no emoticon.</summary>
        public const byte NoEmoticon = byte.MaxValue;

        /// <summary>The controllers the characters have now; the zone ticks them.</summary>
        public static FastList<IGameComponent> ActiveControllers { get; } = new FastList<IGameComponent>();

        /// <summary>How many characters have each controller of ActiveControllers.</summary>
        private static readonly FastDictionary<IGameComponent, int> ControllerUsers = new FastDictionary<IGameComponent, int>();

        private readonly FastDictionary<InventoryType, Inventory> InventoryTable = new FastDictionary<InventoryType, Inventory>();
        private readonly object InventoryLock = new object();

        private IGameComponent controller;
        private string mapIndx;
        private object mapIndxMap;

        public Character() : base(GameObjectType.Character)
        {
        }

        #region Identity

        public string Name { get; set; }
        public int CharNo { get; set; }
        public int UserNo { get; set; }
        public byte Slot { get; set; }
        public byte AdminLevel { get; set; }
        public Client Client { get; set; }

        public CharacterClass Class { get; set; }
        public Gender Gender { get; set; }
        public byte Hair { get; set; }
        public byte HairColor { get; set; }
        public byte Face { get; set; }

        /// <summary>The first class of the character's line (Fighter 1, Cleric 6, Archer 11, Mage 16, Trickster 21, Crusader 26).</summary>
        public CharacterClass BaseClass
        {
            get
            {
                var id = (byte)Class;
                if (id == 0)
                {
                    return Class;
                }

                return id >= 26 ? CharacterClass.Crusader : (CharacterClass)((id - 1) / 5 * 5 + 1);
            }
        }

        public ChrClassType ClassType => (ChrClassType)(byte)BaseClass;

        /// <summary>The map the character is saved on: the one it stands on, unless another was set while it stands there.</summary>
        public string MapIndx
        {
            get
            {
                var map = Position?.Map;
                if (mapIndx != null && ReferenceEquals(map, mapIndxMap))
                {
                    return mapIndx;
                }

                return map?.Map?.IndxName ?? mapIndx;
            }
            set
            {
                mapIndx = value;
                mapIndxMap = Position?.Map;
            }
        }

        public KQPlayer KQPlayer { get; set; }

        #endregion

        #region Progress and money

        public Parameters Parameters { get; set; } = new Parameters();
        public byte FreeStatPoints { get; set; }
        public int Fame { get; set; }
        public long Cen { get; set; }
        public long UserCen { get; set; }
        public long GambleCoin { get; set; }
        public long ExchangedGambleCoin { get; set; }
        public ushort PrisonMins { get; set; }
        public bool NoEXPLoss { get; set; }
        public DateTime LastRestEXPExecuteTime { get; set; }
        public long LastLPUpdate { get; set; }

        #endregion

        #region Items

        /// <summary>Every inventory the character has opened so far.</summary>
        public FastList<Inventory> Inventories
        {
            get
            {
                lock (InventoryLock)
                {
                    return new FastList<Inventory>(InventoryTable.Values);
                }
            }
        }

        /// <summary>The character's inventory of a type (aliases of a type share one), made on first use.</summary>
        public Inventory GetInventory(InventoryType type)
        {
            lock (InventoryLock)
            {
                if (!InventoryTable.TryGetValue(type, out var inventory))
                {
                    inventory = new Inventory(type, this);
                    InventoryTable.Add(type, inventory);
                }

                return inventory;
            }
        }

        /// <summary>The inventory a cell's state names (its InventoryType shifted left by 2).</summary>
        public Inventory GetInventory(ItemState state) => GetInventory((InventoryType)((byte)state >> 2));

        /// <summary>The weapon the character fights with: the right hand's, the left hand's for a Bullet.</summary>
        public ItemInstance Weapon
        {
            get
            {
                var equipped = GetInventory(InventoryType.Equipped);
                var hand = BaseClass == CharacterClass.Bullet ? EquippedPosition.LHWeapon : EquippedPosition.RHWeapon;
                return equipped.GetItem((byte)hand);
            }
        }

        public bool CanUseItem(Item item)
        {
            if (item == null)
            {
                return false;
            }

            return item.UseClasses == null || item.UseClasses.Count == 0 || item.UseClasses.Contains(Class);
        }

        public ItemInstance PendingReroll { get; set; }
        public bool IsStorageOpen { get; set; }
        public bool CanStorageAnywhere => ChargedBuffs.Exists(b => b.Effect?.EffectType == ChargedEffectType.StorageAnywhere);
        public bool IsTrading { get; set; }

        #endregion

        #region Skills, effects, quests, titles, cards

        public FastDictionary<ushort, ActiveSkillInstance> ActiveSkills { get; } = new FastDictionary<ushort, ActiveSkillInstance>();
        public FastDictionary<ushort, PassiveSkill> PassiveSkills { get; } = new FastDictionary<ushort, PassiveSkill>();

        /// <summary>The count of production skills past which the character may not choose another.</summary>
        public int MaxProductSkill { get; set; } = 1;

        public FastList<ChargedBuff> ChargedBuffs { get; } = new FastList<ChargedBuff>();

        public FastList<QuestInstance> Quests { get; } = new FastList<QuestInstance>();

        /// <summary>The quests started and not yet ended (rewarded or given up).</summary>
        public FastList<QuestInstance> QuestsDoing => Quests.Filter(q => q != null &&
            (q.Status == QuestStatus.DOING || q.Status == QuestStatus.SUCCESSED || q.Status == QuestStatus.FAILED));

        /// <summary>The quests ended with their reward.</summary>
        public FastList<QuestInstance> QuestsDone => Quests.Filter(q => q != null && q.Status == QuestStatus.DONE);

        public FastList<CharacterTitleInstance> Titles { get; } = new FastList<CharacterTitleInstance>();

        public FastDictionary<CHARACTER_TITLE_TYPE, CharacterTitleValues> TitleValues { get; } = new FastDictionary<CHARACTER_TITLE_TYPE, CharacterTitleValues>();

        /// <summary>The title the character shows, if any.</summary>
        public CharacterTitleInstance ActiveTitle => Titles.FirstOrDefault(t => t != null && t.ElementValue == CT_ELEMENT_VALUE.Active);

        /// <summary>One of the four values counted for a title type; 0 where nothing was counted yet.</summary>
        public long GetTitleValue(CHARACTER_TITLE_TYPE type, int index)
        {
            if (!TitleValues.TryGetValue(type, out var values) || values == null)
            {
                return 0;
            }

            return values[index];
        }

        public FastList<CardInstance> Cards { get; } = new FastList<CardInstance>();
        public FastList<CardInstance> FavoriteCards { get; } = new FastList<CardInstance>();
        public FastList<CardReward> Rewards { get; } = new FastList<CardReward>();

        #endregion

        #region Guild and party

        public REDLib.Guild.Guild Guild { get; set; }
        public REDLib.Guild.GuildMember GuildMember { get; set; }
        public REDLib.Guild.GuildAcademy GuildAcademy { get; set; }
        public REDLib.Guild.GuildAcademyMember GuildAcademyMember { get; set; }

        public int GuildNo => Guild?.ID ?? 0;
        public bool IsAcademyMember => GuildAcademyMember != null;
        public bool IsGuildStorageOpen { get; set; }

        public REDLib.Party.Party Party { get; set; }
        public PartyMember PartyMember { get; set; }

        /// <summary>Where the party last heard the character was.</summary>
        public Vector2 LastPartyPosition { get; set; } = new Vector2();

        #endregion

        #region Mini house, booth, gathering, mount

        public REDLib.MiniHouse.MiniHouseInstance MiniHouse { get; set; }
        public long NextMHHPTick { get; set; }
        public long NextMHSPTick { get; set; }

        /// <summary>Whether the character sits in its pitched mini house (the Warping mode).</summary>
        public bool IsInHouse => State == GameObjectState.Warping;

        public Booth Booth { get; set; }

        /// <summary>The booth the character is walking to, having found it in a search.</summary>
        public Booth OnTheWayTo { get; set; }

        public MobInstance Gathering { get; set; }
        public bool CancelledGather { get; set; }
        /// <summary>Counts the gathers started: a delayed completion is for the gather of its number only.</summary>
        public int GatherNo { get; set; }
        public bool IsLightningPick { get; set; }

        /// <summary>The mount to ride again once the link to this zone completes.</summary>
        public MoverInstance LinkingMount { get; set; }
        public bool IsLinking { get; set; }
        public bool HasUpdatedMountSpeed { get; set; }

        #endregion

        #region Controller

        /// <summary>What handles the character's requests now (default, or a trade, which two characters may share); it is ticked while some character has it.</summary>
        public IGameComponent Controller
        {
            get => controller;
            set
            {
                lock (ControllerUsers)
                {
                    var previous = controller;
                    if (ReferenceEquals(previous, value))
                    {
                        return;
                    }

                    controller = value;

                    if (previous != null && ControllerUsers.TryGetValue(previous, out var users))
                    {
                        if (users <= 1)
                        {
                            ControllerUsers.Remove(previous);
                            ActiveControllers.RemoveSafe(previous);
                        }
                        else
                        {
                            ControllerUsers[previous] = users - 1;
                        }
                    }

                    if (value != null)
                    {
                        if (value.Object == null)
                        {
                            value.Object = this;
                        }

                        ControllerUsers[value] = ControllerUsers[value] + 1;
                        if (!ActiveControllers.Contains(value))
                        {
                            ActiveControllers.AddSafe(value);
                        }
                    }
                }
            }
        }

        #endregion

        #region Chat, emoticons, modes

        public byte ChatFontColor { get; set; }
        public byte ChatBalloonColor { get; set; }

        public byte EmoticonID { get; set; } = NoEmoticon;
        public ushort EmoticonFrame { get; set; }

        /// <summary>Stops the emoticon the character shows, telling those around it.</summary>
        public void ResetEmoticon()
        {
            if (EmoticonID == NoEmoticon)
            {
                return;
            }

            var emoticon = EmoticonID;
            var frame = EmoticonFrame;
            EmoticonID = NoEmoticon;
            EmoticonFrame = 0;

            new PROTO_NC_ACT_SOMEONEEMOTICONSTOP_CMD(this, emoticon, frame).Broadcast(this);
        }

        /// <summary>Puts the character in a mode (booth trading, active again, ...), ending what the old mode showed.</summary>
        public void ChangeMode(GameObjectState mode)
        {
            ResetEmoticon();
            State = mode;
        }

        /// <summary>Whether the character may fight now: alive, not in its house, booth or a trade.</summary>
        public bool CanAttack => !IsDead && !IsInHouse && Booth == null && !IsTrading;

        #endregion

        #region Session

        public bool IsLoggingOut { get; set; }
        public bool IsLoggedOut { get; set; }
        public int FindResponseCount { get; set; }
        public bool DebugMove { get; set; }

        /// <summary>The server menu the character was asked and has not answered yet.</summary>
        public Request ActiveRequest { get; set; }

        #endregion

        #region Objects in sight

        public FastList<NPCInstance> VisibleNPCs => VisibleOf<NPCInstance>();
        public FastList<DropItem> VisibleDrops => VisibleOf<DropItem>();
        public FastList<MoverInstance> VisibleMounts => VisibleOf<MoverInstance>();
        public FastList<Door> VisibleDoors => VisibleOf<Door>();

        /// <summary>The other characters in sight that are in the character's party.</summary>
        public FastList<Character> VisiblePartyMembers
        {
            get
            {
                var party = Party;
                if (party == null)
                {
                    return new FastList<Character>();
                }

                return VisibleOf<Character>().Filter(c => c != this && c.Party == party);
            }
        }

        private FastList<T> VisibleOf<T>()
        {
            var visible = VisibleObjects;
            if (visible == null)
            {
                return new FastList<T>();
            }

            return new FastList<T>(new FastList<GameObject>(visible).OfType<T>());
        }

        #endregion

        /// <summary>Lets go of what the character holds once it has logged out.</summary>
        public void Dispose()
        {
            Controller = null;
            (AI as IDisposable)?.Dispose();
            AI = null;

            Target = null;
            Gathering = null;
            Booth = null;
            OnTheWayTo = null;
            LinkingMount = null;
            PendingReroll = null;
            KQPlayer = null;

            VisibleObjects = new FastList<GameObject>();
        }
    }
}
