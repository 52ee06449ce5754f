/*
 * Drives the running zone program through test clients and checks what login, heartbeats,
 * movement, chat, admin commands, stat points and logout send to the acting client and to others,
 * and what they save. ZoneFixture starts the program once for every test class in the "zone
 * clients" collection and answers its zone registration. Each test's constructor reseeds the
 * database, so every test starts from the same account and characters. Parallel tests are turned
 * off for the assembly because all tests share one program and one database. Saved values are
 * polled with NetworkingTests.WaitFor rather than read once, so a write that lands after the
 * client's answer still counts.
 */
using System;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using REDLib.Networking.Messages;
using Xunit;
using ZoneServer.Tests.REDLib;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZoneServer.Tests.Zone
{
    /// <summary>The program running, registered with the world manager, for the clients of each test.</summary>
    public sealed class ZoneFixture : IDisposable
    {
        /// <summary>
        /// The one program process shared by every test in the collection; it lives until the
        /// fixture is disposed.
        /// </summary>
        private readonly ZoneProcess Zone;

        public ZoneFixture()
        {
            Zone = new ZoneProcess();
            // The first message the program sends is taken as its registration request, and the
            // acknowledgement with true goes back on the same connection before any client test
            // runs.
            var request = Zone.Expect();
            var registered = new NetworkMessage(NETCOMMAND.NC_LOCAL_REGISTERZONE_ACK);
            registered.Write(true);
            registered.Send(request.Client);
        }

        /// <summary>Puts the seeded account and characters back as they were.</summary>
        internal static void Reseed()
        {
            // Pipes sql/90_seed.sql from the repository root into the mysql command-line client
            // through standard input.
            var mysql = Process.Start(new ProcessStartInfo("mysql") { RedirectStandardInput = true, UseShellExecute = false });
            mysql.StandardInput.Write(File.ReadAllText(Path.Combine(ZoneProcess.RepositoryRoot, "sql", "90_seed.sql")));
            // Closing the input ends the script, so mysql can finish and WaitForExit returns.
            mysql.StandardInput.Close();
            mysql.WaitForExit();
            // A non-zero exit code fails the test whose constructor called Reseed.
            Assert.Equal(0, mysql.ExitCode);
        }

        /// <summary>
        /// Runs one SQL statement on a new ODBC connection from StoredProcedureTests.Open and
        /// returns the first column of the first row, which is how tests read a single stat sum,
        /// count or string; updates are sent through it too and their result is ignored.
        /// </summary>
        internal static object Query(string sql)
        {
            using (var connection = StoredProcedureTests.Open())
            using (var command = new OdbcCommand(sql, connection))
                return command.ExecuteScalar();
        }

        public void Dispose() => Zone.Dispose();
    }

    /// <summary>
    /// Binds ZoneFixture to the collection name, so every class marked [Collection("zone clients")]
    /// shares the one fixture instance.
    /// </summary>
    [CollectionDefinition("zone clients")]
    public class ZoneClients : ICollectionFixture<ZoneFixture>
    {
    }

    [Collection("zone clients")]
    public class ClientTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test method, so the reseed runs before every test.
        /// </summary>
        public ClientTests() => ZoneFixture.Reseed();

        [Fact]
        public void LoginChecksFilesAndNameSendsTheCharacterAndShowsItToOthers()
        {
            using (var other = new TestClient())
            using (var admin = new TestClient())
            {
                // a changed ItemInfo.shn (file 8) is refused
                admin.SendLogin("Admin", 1, i => i == 8 ? "0123456789abcdef0123456789abcdef" : TestClient.CheckSum(i));
                // Skips a two-byte field; the next byte names the refused file, 8.
                var fail = admin.Expect(NETCOMMAND.NC_MAP_LOGINFAIL_ACK);
                fail.ReadUInt16();
                Assert.Equal(8, fail.ReadByte());

                // Next returns null when the command does not arrive, so NotNull asserts that the
                // unknown name was refused.
                admin.SendLogin("Nobody", 1);
                Assert.NotNull(admin.Next(NETCOMMAND.NC_CHAR_LOGINFAIL_ACK));

                // Fighter is logged in first so that Admin's arrival is broadcast to a client
                // already present.
                other.Login("Fighter", 2);
                admin.SendLogin("Admin", 1);
                var character = admin.Expect(NETCOMMAND.NC_CHAR_CLIENT_BASE_CMD);
                // Skips a leading Int32 before the 20-byte name field.
                character.ReadInt32();
                Assert.Equal("Admin", character.ReadString(20));
                admin.Expect(NETCOMMAND.NC_CHAR_CLIENT_ITEM_CMD);
                admin.Expect(NETCOMMAND.NC_MAP_LOGIN_ACK);
                // Sent before other's check, so the brief-info broadcast is expected only after
                // the login completes.
                admin.Send(NETCOMMAND.NC_MAP_LOGINCOMPLETE_CMD);

                var seen = other.Expect(NETCOMMAND.NC_BRIEFINFO_LOGINCHARACTER_CMD);
                seen.ReadUInt16();
                Assert.Equal("Admin", seen.ReadString(20));
            }
        }

        [Fact]
        public void HeartbeatKeepsAnAnsweringClientAndCutsASilentOne()
        {
            using (var answering = new TestClient())
            using (var silent = new TestClient { AnswersHeartbeats = false })
            {
                answering.Login("Fighter", 2);
                silent.Login("Archer", 3);
                // silent must first receive a heartbeat request within 20 seconds, then gets up to
                // 60 seconds to be closed for not answering.
                silent.Expect(NETCOMMAND.NC_MISC_HEARTBEAT_REQ, 20000);

                NetworkingTests.WaitFor(() => silent.Closed, 60000);
                Assert.False(answering.Closed);
                // The chatter's own client receives its chat as NC_ACT_SOMEONECHAT_CMD, which
                // shows the answering connection still works.
                answering.Chat("still here");
                Assert.NotNull(answering.Next(NETCOMMAND.NC_ACT_SOMEONECHAT_CMD));
            }
        }

        [Fact]
        public void OthersSeeACharacterMoveAndStop()
        {
            using (var other = new TestClient())
            using (var mover = new TestClient())
            {
                other.Login("Fighter", 2);
                mover.Login("Archer", 3);
                other.Expect(NETCOMMAND.NC_BRIEFINFO_LOGINCHARACTER_CMD);

                // The run command carries two points as uint, from (495, 500) to (540, 500);
                // others receive the same four values as Int32 after a ushort.
                mover.Send(NETCOMMAND.NC_ACT_MOVERUN_CMD, m => { m.Write(495u); m.Write(500u); m.Write(540u); m.Write(500u); });
                var run = other.Expect(NETCOMMAND.NC_ACT_SOMEONEMOVERUN_CMD);
                run.ReadUInt16();
                Assert.Equal(new[] { 495, 500, 540, 500 }, new[] { run.ReadInt32(), run.ReadInt32(), run.ReadInt32(), run.ReadInt32() });

                // A stop at (520, 500); only its X is checked on the other client.
                mover.Send(NETCOMMAND.NC_ACT_STOP_REQ, m => { m.Write(520u); m.Write(500u); });
                var stop = other.Expect(NETCOMMAND.NC_ACT_SOMEONESTOP_CMD);
                stop.ReadUInt16();
                Assert.Equal(520, stop.ReadInt32());
            }
        }

        [Fact]
        public void ChatShoutAndEmoticonsReachOthersButChatIsSilentWhereTheFieldForbidsIt()
        {
            using (var other = new TestClient())
            using (var admin = new TestClient())
            {
                other.Login("Fighter", 2);
                admin.Login("Admin", 1);

                admin.Chat("hello");
                // The first 12 bytes of the broadcast must end in the five chat characters;
                // whatever comes before them is not compared.
                Assert.EndsWith("hello", System.Text.Encoding.ASCII.GetString(other.Expect(NETCOMMAND.NC_ACT_SOMEONECHAT_CMD).ReadBytes(12)));
                // The second byte, 4, matches the length of "hey!", which is written as a 4-byte
                // string.
                admin.Send(NETCOMMAND.NC_ACT_SHOUT_CMD, m => { m.Write((byte)0); m.Write((byte)4); m.Write("hey!", 4); });
                other.Expect(NETCOMMAND.NC_ACT_SOMEONESHOUT_CMD);
                admin.Send(NETCOMMAND.NC_ACT_EMOTICON_CMD, m => m.Write((byte)3));
                var emoticon = other.Expect(NETCOMMAND.NC_ACT_SOMEONEEMOTICON_CMD);
                emoticon.ReadUInt16();
                Assert.Equal(3, emoticon.ReadByte());
                admin.Send(NETCOMMAND.NC_ACT_EMOTICONSTOP_CMD, m => { m.Write((byte)3); m.Write((ushort)10); });
                other.Expect(NETCOMMAND.NC_ACT_SOMEONEEMOTICONSTOP_CMD);

                admin.Chat("&linkto RouVal01");
                // After this link Admin is on RouVal01, where chat must bring no broadcast back
                // even to Admin's own client within 2 seconds.
                admin.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD);
                admin.Chat("quiet");
                Assert.Null(admin.Next(NETCOMMAND.NC_ACT_SOMEONECHAT_CMD, 2000));
            }
        }

        [Fact]
        public void AdminCommandsRunForAdminsOnly()
        {
            using (var fighter = new TestClient())
            using (var admin = new TestClient())
            {
                fighter.Login("Fighter", 2);
                admin.Login("Admin", 1);

                fighter.Chat("&adminlevel");
                // A non-admin's command is answered with no notice within 2 seconds.
                Assert.Null(fighter.Next(NETCOMMAND.NC_ACT_NOTICE_CMD, 2000));

                admin.Chat("&adminlevel");
                // The first notice after &adminlevel is skipped; the second carries the level
                // text.
                admin.Expect(NETCOMMAND.NC_ACT_NOTICE_CMD);
                Assert.Equal("Admin level is 9", Notice(admin.Expect(NETCOMMAND.NC_ACT_NOTICE_CMD)));
                admin.Chat("&sethp 42");
                Assert.Equal(42, admin.Expect(NETCOMMAND.NC_BAT_HPCHANGE_CMD).ReadInt32());
                admin.Chat("&nosuchcommand");
                Assert.Equal("Invalid command.", Notice(admin.Expect(NETCOMMAND.NC_ACT_NOTICE_CMD)));
            }
        }

        /// <summary>
        /// A notice is a length byte followed by that many characters; the length is read first
        /// because the argument is evaluated before ReadString runs.
        /// </summary>
        private static string Notice(NetworkMessage notice) => notice.ReadString(notice.ReadByte());

        [Fact]
        public void FreeStatPointsMoveAndAreSaved()
        {
            using (var fighter = new TestClient())
            {
                fighter.Login("Fighter", 2);
                // The query folds STR and free points into one number, STR*10+free: the decrement
                // below yields 5 (STR 0, 5 free), and one point moved to STR gives 1*10+4 = 14.
                fighter.Send(NETCOMMAND.NC_CHAR_STAT_INCPOINT_REQ, m => m.Write((byte)0));
                Assert.Equal(0, fighter.Expect(NETCOMMAND.NC_CHAR_STAT_INCPOINTSUC_ACK).ReadByte());
                NetworkingTests.WaitFor(() => Convert.ToInt32(ZoneFixture.Query("SELECT nSTR * 10 + nFreeStat FROM tCharacter WHERE sID = 'Fighter'")) == 14);

                fighter.Send(NETCOMMAND.NC_CHAR_STAT_DECPOINT_REQ, m => m.Write((byte)0));
                fighter.Expect(NETCOMMAND.NC_CHAR_STAT_DECPOINTSUC_ACK);
                NetworkingTests.WaitFor(() => Convert.ToInt32(ZoneFixture.Query("SELECT nSTR * 10 + nFreeStat FROM tCharacter WHERE sID = 'Fighter'")) == 5);

                // a stat with no points in it is not lowered
                fighter.Send(NETCOMMAND.NC_CHAR_STAT_DECPOINT_REQ, m => m.Write((byte)1));
                Assert.Null(fighter.Next(NETCOMMAND.NC_CHAR_STAT_DECPOINTSUC_ACK, 2000));

                // a stat out of range moves no point, and a point that is not there is not spent
                fighter.Send(NETCOMMAND.NC_CHAR_STAT_DECPOINT_REQ, m => m.Write((byte)7));
                fighter.Send(NETCOMMAND.NC_CHAR_STAT_INCPOINT_REQ, m => m.Write((byte)7));
                // Of the six increments only five are acknowledged, since the decrement left five
                // free points and the sixth finds none.
                for (int i = 0; i < 6; i++)
                    fighter.Send(NETCOMMAND.NC_CHAR_STAT_INCPOINT_REQ, m => m.Write((byte)2));
                for (int i = 0; i < 5; i++)
                    Assert.Equal(2, fighter.Expect(NETCOMMAND.NC_CHAR_STAT_INCPOINTSUC_ACK).ReadByte());
                Assert.Null(fighter.Next(NETCOMMAND.NC_CHAR_STAT_INCPOINTSUC_ACK, 2000));
                // DEX*10+free reaches 50 once all five free points have gone into DEX.
                NetworkingTests.WaitFor(() => Convert.ToInt32(ZoneFixture.Query("SELECT nDEX * 10 + nFreeStat FROM tCharacter WHERE sID = 'Fighter'")) == 50);
            }
        }

        [Fact]
        public void LogoutSavesAndRemovesTheCharacterAfterACancelledOne()
        {
            using (var other = new TestClient())
            using (var archer = new TestClient())
            {
                other.Login("Fighter", 2);
                archer.Login("Archer", 3);
                // Archer runs from 495 toward 470 and stops at 480; that X is what the logout must
                // save to nLoginZoneX.
                archer.Send(NETCOMMAND.NC_ACT_MOVERUN_CMD, m => { m.Write(495u); m.Write(500u); m.Write(470u); m.Write(500u); });
                archer.Send(NETCOMMAND.NC_ACT_STOP_REQ, m => { m.Write(480u); m.Write(500u); });
                other.Expect(NETCOMMAND.NC_ACT_SOMEONESTOP_CMD);

                // A logout that is readied and then cancelled leaves the character in play, shown
                // by its chat still reaching other.
                archer.Send(NETCOMMAND.NC_CHAR_LOGOUTREADY_CMD);
                archer.Send(NETCOMMAND.NC_CHAR_LOGOUTCANCEL_CMD);
                archer.Chat("not yet");
                Assert.NotNull(other.Next(NETCOMMAND.NC_ACT_SOMEONECHAT_CMD));

                // A normal logout is shown to other, closes Archer's connection, and only then is
                // the saved position checked.
                archer.Send(NETCOMMAND.NC_USER_NORMALLOGOUT_CMD, m => m.Write((byte)0));
                other.Expect(NETCOMMAND.NC_MAP_LOGOUT_CMD);
                NetworkingTests.WaitFor(() => archer.Closed);
                Assert.Equal(480, Convert.ToInt32(ZoneFixture.Query("SELECT nLoginZoneX FROM tCharacter WHERE sID = 'Archer'")));
            }
        }
    }
}
