using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using REDLib.Collections;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.World;
using Xunit;
using ZoneServer.Handlers;
using ZoneServer.Logic;
using ZoneServer.Services;
using ZoneServer.Tests.REDLib;

namespace ZoneServer.Tests.Zone
{
    /// <summary>Another zone: the stand-in of stubs/ listening on 9113, its printed lines and its input.</summary>
    public sealed class OtherZone : IDisposable
    {
        private readonly Process Process;
        /// <summary>
        /// Filled by the output handler on another thread and drained by Expect; lines that Expect
        /// passes over are lost.
        /// </summary>
        private readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
        /// <summary>
        /// Set by RegisterOtherZone after the first successful registration so later tests skip it.
        /// </summary>
        internal bool Registered;

        public OtherZone()
        {
            string exe = Path.Combine(ZoneProcess.RepositoryRoot, "stubs", "StandIn", "bin", "Debug", "net48", "StandIn.exe");
            Process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" listen 9113")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // Null Data marks the end of the output stream and is not queued.
            Process.OutputDataReceived += (s, e) => { if (e.Data != null) Lines.Add(e.Data); };
            Process.BeginOutputReadLine();
            Expect("listening");
        }

        /// <summary>The next printed line that starts with the text, passing over the others.</summary>
        internal string Expect(string start)
        {
            // One deadline for the whole wait, so lines that don't match eat into the same ten
            // seconds.
            var end = DateTime.UtcNow.AddSeconds(10);
            // The remaining time is clamped to 0 because TryTake rejects negative timeouts other
            // than -1; at 0 it only takes a line already queued.
            while (Lines.TryTake(out var line, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)))
                if (line.StartsWith(start))
                    return line;
            throw new TimeoutException("the other zone got no " + start);
        }

        internal void Send(string line) => Process.StandardInput.WriteLine(line);

        public void Dispose()
        {
            // Killed without waiting for a clean exit; WaitForExit then blocks until it is gone.
            Process.Kill();
            Process.WaitForExit();
        }
    }

    [Collection("zone clients")]
    public class WorldManagerTests : IClassFixture<OtherZone>
    {
        /// <summary>
        /// Shared through IClassFixture, so its queue and Registered flag persist between tests.
        /// </summary>
        private readonly OtherZone Zone2;

        public WorldManagerTests(OtherZone zone2)
        {
            Zone2 = zone2;
            // Reseeds before each test, as one instance is made per test.
            ZoneFixture.Reseed();
        }

        // the world manager's connection is the one WorldManagerLinks takes from the zone's NC_LOCAL_ENDLINK_REQ
        private static void FromWorldManager(NETCOMMAND command, Action<NetworkMessage> write) => WorldManagerLinks.Send(command, write);

        /// <summary>
        /// Notices carry a length byte followed by that many characters.
        /// </summary>
        private static string Notice(NetworkMessage notice) => notice.ReadString(notice.ReadByte());

        /// <summary>
        /// Converts whatever the single-value query returns to long.
        /// </summary>
        private static long Query(string sql) => Convert.ToInt64(ZoneFixture.Query(sql));

        [Fact]
        public void PartyOfTheWorldManagerReachesItsMembersUntilTheyLeave()
        {
            using (var fighter = new TestClient())
            using (var admin = new TestClient())
            {
                fighter.Login("Fighter", 2);
                admin.Login("Admin", 1);
                admin.Expect(NETCOMMAND.NC_BAT_LPCHANGE_CMD);

                // Creates Admin's party, then adds Fighter to it.
                FromWorldManager(NETCOMMAND.NC_LOCAL_PARTY_CREATE_CMD, m => { m.Write("Admin", 20); m.Write((byte)1); m.Write((byte)1); });
                FromWorldManager(NETCOMMAND.NC_LOCAL_PARTY_MEMBER_JOIN_CMD, m => { m.Write("Admin", 20); m.Write("Fighter", 20); m.Write((byte)1); m.Write((byte)1); });
                var member = fighter.Expect(NETCOMMAND.NC_PARTY_MEMBERINFORM_CMD);
                // First byte skipped; the name that follows is the other member.
                member.ReadByte();
                Assert.Equal("Admin", member.ReadString(20));
                admin.Expect(NETCOMMAND.NC_PARTY_MEMBERINFORM_CMD);

                admin.Send(NETCOMMAND.NC_PARTY_MEMBERINFOREQ_CMD);
                member = admin.Expect(NETCOMMAND.NC_PARTY_MEMBERCLASS_CMD);
                member.ReadByte();
                Assert.Equal("Fighter", member.ReadString(20));

                // a name in no party changes nothing; the member who leaves hears of the party no more
                FromWorldManager(NETCOMMAND.NC_LOCAL_PARTY_MEMBER_LEAVE_CMD, m => m.Write("Nobody", 20));
                fighter.Send(NETCOMMAND.NC_PARTY_MEMBERINFOREQ_CMD);
                fighter.Expect(NETCOMMAND.NC_PARTY_MEMBERLOCATION_CMD);
                FromWorldManager(NETCOMMAND.NC_LOCAL_PARTY_MEMBER_LEAVE_CMD, m => m.Write("Fighter", 20));
                WorldManagerLinks.Handled(fighter, "Fighter");
                fighter.Send(NETCOMMAND.NC_PARTY_MEMBERINFOREQ_CMD);
                // After leaving, no member notice arrives within 2000 ms and Next returns null.
                Assert.Null(fighter.Next(NETCOMMAND.NC_PARTY_MEMBERINFORM_CMD, 2000));
            }
        }

        private void RegisterOtherZone()
        {
            if (Zone2.Registered)
                return;
            FromWorldManager(NETCOMMAND.NC_LOCAL_REGISTEROTHERZONE_CMD, m => { m.Write((byte)2); m.Write("127.0.0.1", 16); m.Write(9113); });
            Zone2.Expect("accepted");
            Zone2.Registered = true;
        }

        [Fact]
        public void GuildMoneyMovesBetweenCharacterAndAcademyStorageAndMembersAndZonesHearOfIt()
        {
            using (var fighter = new TestClient())
            using (var admin = new TestClient())
            {
                admin.Login("Admin", 1);
                fighter.Login("Fighter", 2);
                fighter.Expect(NETCOMMAND.NC_BAT_LPCHANGE_CMD);
                RegisterOtherZone();

                FromWorldManager(NETCOMMAND.NC_LOCAL_GUILD_MEMBER_CHANGE_CMD, m => m.Write("Fighter", 20));
                // The UInt32 after the first field is guild 1.
                var change = admin.Expect(NETCOMMAND.NC_CHAR_SOMEONEGUILDCHANGE_CMD);
                change.ReadUInt16();
                Assert.Equal(1u, change.ReadUInt32());

                // an item that the item table lacks is passed over: the potion after it is stored
                ZoneFixture.Query("INSERT INTO tItem (nGuildNo, nStorageType, nStorage, nItemID) VALUES (1, 10, 0, 9999), (1, 10, 1, 3)");
                admin.Send(NETCOMMAND.NC_GUILD_ACADEMY_REWARD_STORAGE_OPEN_REQ);
                var storage = admin.Expect(NETCOMMAND.NC_GUILD_ACADEMY_REWARD_STORAGE_OPEN_ACK);
                Assert.Equal(0UL, storage.ReadUInt64());
                Assert.Equal(1, storage.ReadByte());

                // Admin deposits 400 of 1000, leaving 600; Fighter's client and the other zone are
                // told.
                admin.Send(NETCOMMAND.NC_ITEM_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_REQ, m => m.Write(400L));
                Assert.Equal(600UL, admin.Expect(NETCOMMAND.NC_CHAR_CENCHANGE_CMD).ReadUInt64());
                fighter.Expect(NETCOMMAND.NC_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_CMD);
                Zone2.Expect("<- NC_LOCAL_GUILD_STORAGE_NOTIFY_DEPOSIT");
                // The guild holds 400 and character 1 600 once saved.
                NetworkingTests.WaitFor(() => Query("SELECT nMoney FROM tGuild WHERE nNo = 1") == 400 && Query("SELECT nMoney FROM tCharacter WHERE nCharNo = 1") == 600);

                fighter.Send(NETCOMMAND.NC_ITEM_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_REQ, m => m.Write(100L));
                Assert.Equal(100UL, fighter.Expect(NETCOMMAND.NC_ITEM_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_ACK).ReadUInt64());
                admin.Expect(NETCOMMAND.NC_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_CMD);
                Zone2.Expect("<- NC_LOCAL_GUILD_STORAGE_NOTIFY_WITHDRAW");
                // more than the guild holds gives what it holds
                fighter.Send(NETCOMMAND.NC_ITEM_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_REQ, m => m.Write(401L));
                // 401 asked with 300 left: the withdrawal is capped at 300. Fighter ends at 1000 +
                // 100 + 300 = 1400.
                Assert.Equal(300UL, fighter.Expect(NETCOMMAND.NC_ITEM_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_ACK).ReadUInt64());
                NetworkingTests.WaitFor(() => Query("SELECT nMoney FROM tGuild WHERE nNo = 1") == 0 && Query("SELECT nMoney FROM tCharacter WHERE nCharNo = 2") == 1400);

                // the world manager's notices of another zone's storage changes: the cell change only where the storage is open
                FromWorldManager(NETCOMMAND.NC_LOCAL_GUILD_STORAGE_NOTIFY_DEPOSIT, m => { m.Write(1); m.Write((byte)2); m.Write("Archer", 20); m.Write(ushort.MaxValue); m.Write((byte)0); m.Write(5L); m.Write(305L); });
                FromWorldManager(NETCOMMAND.NC_LOCAL_GUILD_STORAGE_NOTIFY_WITHDRAW, m => { m.Write(1); m.Write((byte)2); m.Write("Archer", 20); m.Write(ushort.MaxValue); m.Write((byte)0); m.Write(5L); m.Write(300L); });
                // Only Admin opened the storage, so only Admin receives the cell change to 7.
                FromWorldManager(NETCOMMAND.NC_LOCAL_GUILD_STORAGE_CELLCHANGE_CMD, m => { m.Write(1); m.Write((byte)7); });
                fighter.Expect(NETCOMMAND.NC_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_CMD);
                fighter.Expect(NETCOMMAND.NC_GUILD_ACADEMY_REWARD_STORAGE_WITHDRAW_CMD);
                Assert.Equal(7, admin.Expect(NETCOMMAND.NC_ITEM_CELLCHANGE_CMD).ReadByte());
                Assert.Null(fighter.Next(NETCOMMAND.NC_ITEM_CELLCHANGE_CMD, 2000));
            }
        }

        [Fact]
        public void ACharacterThatJoinsALoadedGuildIsOneMemberOfIt()
        {
            using (var archer = new TestClient())
            using (var admin = new TestClient())
            {
                admin.Login("Admin", 1);
                // Archer joins guild 1 in the table before logging in, so the guild is already
                // loaded when the change notice arrives.
                ZoneFixture.Query("INSERT INTO tGuildMember (nNo, nCharNo, nGrade) VALUES (1, 3, 2)");
                archer.Login("Archer", 3);
                FromWorldManager(NETCOMMAND.NC_LOCAL_GUILD_MEMBER_CHANGE_CMD, m => m.Write("Archer", 20));
                admin.Expect(NETCOMMAND.NC_CHAR_SOMEONEGUILDCHANGE_CMD);

                FromWorldManager(NETCOMMAND.NC_LOCAL_GUILD_STORAGE_NOTIFY_DEPOSIT, m => { m.Write(1); m.Write((byte)2); m.Write("Fighter", 20); m.Write(ushort.MaxValue); m.Write((byte)0); m.Write(5L); m.Write(5L); });
                archer.Expect(NETCOMMAND.NC_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_CMD);
                // A second notice within 2000 ms would mean Archer was counted twice in the member
                // list.
                Assert.Null(archer.Next(NETCOMMAND.NC_GUILD_ACADEMY_REWARD_STORAGE_DEPOSIT_CMD, 2000));
            }
        }

        [Fact]
        public void FindAndSummonAskTheOtherZonesForNamesThatAreNotHere()
        {
            using (var fighter = new TestClient())
            using (var admin = new TestClient())
            {
                fighter.Login("Fighter", 2);
                admin.Login("Admin", 1);
                admin.Expect(NETCOMMAND.NC_BAT_LPCHANGE_CMD);
                RegisterOtherZone();

                admin.Chat("&pfind Fighter");
                // Fighter is in this zone, so the answer is local and Admin is also linked to that
                // place.
                Assert.Equal("Fighter is at Rou/505/500", Notice(admin.Expect(NETCOMMAND.NC_ACT_NOTICE_CMD)));
                admin.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD);
                // Finishes the move before the next command.
                admin.Send(NETCOMMAND.NC_MAP_LOGINCOMPLETE_CMD);
                admin.Expect(NETCOMMAND.NC_BAT_LPCHANGE_CMD);

                admin.Chat("&pfind Nobody");
                Zone2.Expect("<- NC_LOCAL_PLAYERFIND_REQ");
                Zone2.Send("NC_LOCAL_PLAYERFIND_ACK bool:0 str20:Admin str20:Nobody str12: i32:0 i32:0");
                Assert.Equal("Nobody is not online", Notice(admin.Expect(NETCOMMAND.NC_ACT_NOTICE_CMD)));

                admin.Chat("&psummon Nobody");
                Zone2.Expect("<- NC_LOCAL_PLAYERSUMMON_REQ");
                Zone2.Send("NC_LOCAL_PLAYERSUMMON_ACK str20:Admin str20:Nobody bool:0");
                Assert.Equal("Nobody is not online", Notice(admin.Expect(NETCOMMAND.NC_ACT_NOTICE_CMD)));

                // the other zone asks for a name that is here
                Zone2.Send("NC_LOCAL_PLAYERFIND_REQ str20:Someone str20:Fighter");
                // The zone's reply to the other zone starts with 01 for a name it holds.
                Assert.StartsWith("<- NC_LOCAL_PLAYERFIND_ACK 01", Zone2.Expect("<- NC_LOCAL_PLAYERFIND_ACK"));

                admin.Chat("&pfind Archer");
                // A positive answer from the other zone gives its map and coordinates and links
                // Admin there.
                Zone2.Send("NC_LOCAL_PLAYERFIND_ACK bool:1 str20:Admin str20:Archer str12:RouVal01 i32:200 i32:210");
                Assert.Equal("Archer is at RouVal01/200/210", Notice(admin.Expect(NETCOMMAND.NC_ACT_NOTICE_CMD)));
                admin.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD);
            }
        }

        [Fact]
        public void MoneyItemsAndHolyPromiseRewardsReachTheCharacter()
        {
            using (var fighter = new TestClient())
            using (var admin = new TestClient())
            {
                fighter.Login("Fighter", 2);
                admin.Login("Admin", 1);
                admin.Expect(NETCOMMAND.NC_BAT_LPCHANGE_CMD);

                FromWorldManager(NETCOMMAND.NC_LOCAL_CHAR_SUB_MONEY_CMD, m => { m.Write("Fighter", 20); m.Write(300L); });
                // Fighter starts at 1000, so subtracting 300 leaves 700.
                Assert.Equal(700UL, fighter.Expect(NETCOMMAND.NC_CHAR_CENCHANGE_CMD).ReadUInt64());

                // A friend-point reward of two HPPotion items lands in a cell and is acknowledged.
                FromWorldManager(NETCOMMAND.NC_LOCAL_UES_FRIEND_POINT_ACK, m => { m.Write("Fighter", 20); m.Write((ushort)5); m.Write("HPPotion", 32); m.Write(2); });
                fighter.Expect(NETCOMMAND.NC_ITEM_CELLCHANGE_CMD);
                fighter.Expect(NETCOMMAND.NC_FRIEND_UES_FRIEND_POINT_ACK);

                FromWorldManager(NETCOMMAND.NC_LOCAL_HOLY_PROMISE_REWARD_CMD, m => { m.Write("Fighter", 20); m.Write("ShortSword", 32); m.Write((byte)1); m.Write((byte)2); for (int i = 0; i < 5; i++) m.Write(0); });
                fighter.Expect(NETCOMMAND.NC_ITEM_CELLCHANGE_CMD);
                // Both rewards end up in storage type 13 of character 2.
                NetworkingTests.WaitFor(() => Query("SELECT COUNT(*) FROM tItem WHERE nCharNo = 2 AND nStorageType = 13") == 2);

                admin.Send(NETCOMMAND.NC_HOLY_PROMISE_GET_CEN_REWARD_REQ);
                var reward = admin.Expect(NETCOMMAND.NC_HOLY_PROMISE_GET_CEN_REWARD_ACK);
                reward.ReadUInt16();
                Assert.Equal(300UL, reward.ReadUInt64());

                admin.Send(NETCOMMAND.NC_HOLY_PROMISE_WITHDRAW_CEN_REWARD_REQ);
                Assert.Equal(1300UL, admin.Expect(NETCOMMAND.NC_CHAR_CENCHANGE_CMD).ReadUInt64());
                // One check for both columns: nMoney 1300 and an empty holy promise balance give
                // 1300 × 10000 + 0 = 13000000.
                NetworkingTests.WaitFor(() => Query("SELECT nMoney * 10000 + nHolyPromiseMoney FROM tCharacter WHERE nCharNo = 1") == 13000000);

                // A second withdrawal finds nothing: the ack reports 0 and no money change arrives
                // within 1000 ms.
                admin.Send(NETCOMMAND.NC_HOLY_PROMISE_WITHDRAW_CEN_REWARD_REQ);
                reward = admin.Expect(NETCOMMAND.NC_HOLY_PROMISE_WITHDRAW_CEN_REWARD_ACK);
                reward.ReadUInt16();
                Assert.Equal(0UL, reward.ReadUInt64());
                Assert.Null(admin.Next(NETCOMMAND.NC_CHAR_CENCHANGE_CMD, 1000));
            }
        }

        [Fact]
        public void KingdomQuestOfTheWorldManagerGivesItsPlayersTheirTeams()
        {
            using (var fighter = new TestClient())
            {
                fighter.Login("Fighter", 2);
                fighter.Expect(NETCOMMAND.NC_BAT_LPCHANGE_CMD);

                // Makes the kingdom quest on KQRou with two players, Fighter on team 1 and Archer
                // on team 0, then links Fighter to it at 300, 300.
                FromWorldManager(NETCOMMAND.NC_KQ_W2Z_MAKE_REQ, m => { m.Write("KQRou", 12); m.Write(7); m.Write((ushort)2); m.Write("Fighter", 20); m.Write((byte)1); m.Write("Archer", 20); m.Write((byte)0); });
                FromWorldManager(NETCOMMAND.NC_LOCAL_MAP_LINK_ACK, m => { m.Write((ushort)0); m.Write("Fighter", 20); m.Write("KQRou", 12); m.Write(7); m.Write(300); m.Write(300); m.Write(0); m.Write((byte)1); });
                Assert.Equal(30, fighter.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD).ReadUInt16());
                fighter.Send(NETCOMMAND.NC_MAP_LOGINCOMPLETE_CMD);
                // After login completes, Fighter receives the team it was given in the make
                // request.
                Assert.Equal(1, fighter.Expect(NETCOMMAND.NC_KQ_TEAM_TYPE_CMD).ReadByte());
                fighter.Expect(NETCOMMAND.NC_MAP_KQTEAMBATTLEZONE_ON_CMD);
                Assert.Equal(2, fighter.Expect(NETCOMMAND.NC_KQ_RESTDEADNUM_CMD).ReadInt32());
            }
        }

        [Fact]
        public void BlockDataErrorPutsTheCharacterOnItsMapsRegen()
        {
            using (var fighter = new TestClient())
            {
                fighter.Login("Fighter", 2);
                fighter.Expect(NETCOMMAND.NC_BAT_LPCHANGE_CMD);

                FromWorldManager(NETCOMMAND.NC_LOCAL_CHAR_BLOCKDATA_ERR, m => m.Write("Fighter", 20));
                var link = fighter.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD);
                // Map 1 at 500, 500 is where the character is sent.
                Assert.Equal(new[] { 1, 500, 500 }, new[] { link.ReadUInt16(), link.ReadInt32(), link.ReadInt32() });
            }
        }
    }

    /// <summary>The rules the world manager's messages rest on, in this process.</summary>
    public class PartyAndGuildRulesTests
    {
        [Fact]
        public void PartyKeepsOneMembershipAMasterAndEndsWithItsLastButOneMember()
        {
            // The second create and second join are ignored, and a join through an unknown master
            // changes nothing.
            PartyLogic.Create("Ann", 1, 1);
            PartyLogic.Create("Ann", 1, 1);
            PartyLogic.Join("Ann", "Bob", 1, 1);
            PartyLogic.Join("Ann", "Bob", 1, 1);
            PartyLogic.Join("Nobody", "Cid", 1, 1);
            // Joining through member Bob adds Cid to Ann's party, after the existing members.
            PartyLogic.Join("Bob", "Cid", 1, 1);
            var party = PartyService.PartyMembers["Ann"].Party;
            Assert.Equal(new[] { "Ann", "Bob", "Cid" }, party.Members.ConvertAll(m => m.Name));
            Assert.Equal("Ann", party.Master.Name);

            PartyLogic.ChangeMaster("Bob");
            Assert.Equal("Bob", party.Master.Name);

            // With Bob and Cid left the party stays; when Cid leaves, only Bob would remain, so
            // the party is emptied and removed, and Bob is released too.
            PartyLogic.Leave("Ann");
            Assert.False(PartyService.PartyMembers.ContainsKey("Ann"));
            Assert.Contains(party, PartyService.Parties);
            PartyLogic.Leave("Cid");
            Assert.Empty(party.Members);
            Assert.DoesNotContain(party, PartyService.Parties);
            Assert.False(PartyService.PartyMembers.ContainsKey("Bob"));
        }

        [Fact]
        public void GuildMoneyIsRefusedWithoutAGuildOrForAnAmountOutOfReach()
        {
            var character = new global::REDLib.GameObjects.Characters.Character { Cen = 100 };
            // Without a guild the deposit is refused and the Cen is kept.
            GuildLogic.DepositMoney(character, 50);
            Assert.Equal(100, character.Cen);

            character.Guild = new global::REDLib.Guild.Guild { Money = 200 };
            // A zero withdrawal and a negative deposit both leave the money on either side as it
            // was.
            GuildLogic.WithdrawMoney(character, 0);
            GuildLogic.DepositMoney(character, -5);
            Assert.Equal(200, character.Guild.Money);
            Assert.Equal(100, character.Cen);
        }

        [Fact]
        public void SubMapReleaseTakesOneHandleOfTheNamedField()
        {
            // The named field gets a queue holding handles 1 and 2.
            Program.Field = new FastConcurrentDictionary<string, Field> { ["KQRou"] = new Field { SubHandles = new ConcurrentQueue<int>(new[] { 1, 2 }) } };
            var message = new NetworkMessage(NETCOMMAND.NC_LOCAL_MAP_DECSUB_CMD);
            message.Write("KQRou", 20);
            // The handler is given the body without its first two bytes, the form in which it
            // reads the map name.
            LocalHandlers.NC_LOCAL_MAP_DECSUB_CMD(new NetworkMessage(null, message.Command, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Skip(message.GetBody(), 2))));
            // One handle was taken from the front of the queue, leaving 2.
            Assert.Equal(new[] { 2 }, Program.Field["KQRou"].SubHandles.ToArray());
        }

        [Fact]
        public void ACityMapsInstanceIsKeptWithOrWithoutItsScript()
        {
            // Empties the kingdom quest list and the map table so only the two city maps below
            // exist.
            Program.KingdomQuest = new FastList<global::REDLib.KQ.KingdomQuest>();
            Program.MapInfo = new FastConcurrentDictionary<string, Map>();
            foreach (var name in new[] { "Job1_Dn01", "Town" })
            {
                Program.MapInfo[name] = new Map { IndxName = name, Field = new Field { Type = FieldMapType.City } };
                // Two lookups of the same city map and number return the same instance, for both
                // names.
                Assert.Same(MapService.Find(name, 3), MapService.Find(name, 3));
            }
        }
    }
}
