using System;
using REDLib.Networking.Messages;
using Xunit;
using ZoneServer.Tests.REDLib;

namespace ZoneServer.Tests.Zone
{
    /// <summary>Trade between players, the mini house and booths, through the running program.</summary>
    [Collection("zone clients")]
    public class TradeTests
    {
        public TradeTests() => ZoneFixture.Reseed();

        /// <summary>Logs in Fighter, then Admin beside it; answers Admin's handle as Fighter saw it appear.</summary>
        private static ushort LoginBoth(TestClient fighter, TestClient admin)
        {
            fighter.Login("Fighter", 2);
            admin.Login("Admin", 1);
            return fighter.Expect(NETCOMMAND.NC_BRIEFINFO_LOGINCHARACTER_CMD).ReadUInt16();
        }

        private static void Start(TestClient fighter, TestClient admin, ushort adminHandle)
        {
            fighter.Send(NETCOMMAND.NC_TRADE_PROPOSE_REQ, m => m.Write(adminHandle));
            admin.Expect(NETCOMMAND.NC_TRADE_PROPOSE_ASK_REQ);
            admin.Send(NETCOMMAND.NC_TRADE_PROPOSEYES_ACK);
            fighter.Expect(NETCOMMAND.NC_TRADE_START_CMD);
            admin.Expect(NETCOMMAND.NC_TRADE_START_CMD);
        }

        private static int Query(string sql) => Convert.ToInt32(ZoneFixture.Query(sql));

        [Fact]
        public void BothSidesPutUpLockAndDecideAndTheItemsAndMoneyChangeHandsAndAreSaved()
        {
            using (var fighter = new TestClient())
            using (var admin = new TestClient())
            {
                Start(fighter, admin, LoginBoth(fighter, admin));

                fighter.Send(NETCOMMAND.NC_TRADE_UPBOARD_REQ, m => m.Write((byte)0));
                admin.Expect(NETCOMMAND.NC_TRADE_OPPOSITUPBOARD_CMD);
                admin.Send(NETCOMMAND.NC_TRADE_UPBOARD_REQ, m => m.Write((byte)1));
                fighter.Expect(NETCOMMAND.NC_TRADE_OPPOSITUPBOARD_CMD);

                // more money than Admin holds (1000) puts up no more than it holds
                admin.Send(NETCOMMAND.NC_TRADE_CENBOARDING_REQ, m => m.Write(5000L));
                Assert.Equal(1000, admin.Expect(NETCOMMAND.NC_TRADE_CENBOARDING_ACK).ReadInt64());
                admin.Send(NETCOMMAND.NC_TRADE_CENBOARDING_REQ, m => m.Write(300L));
                Assert.Equal(300, admin.Expect(NETCOMMAND.NC_TRADE_CENBOARDING_ACK).ReadInt64());

                foreach (var side in new[] { fighter, admin })
                    side.Send(NETCOMMAND.NC_TRADE_BOARDLOCK_REQ);
                foreach (var side in new[] { fighter, admin })
                    side.Expect(NETCOMMAND.NC_TRADE_OPPOSITBOARDLOCK_CMD);
                foreach (var side in new[] { fighter, admin })
                    side.Send(NETCOMMAND.NC_TRADE_DECIDE_REQ);
                fighter.Expect(NETCOMMAND.NC_TRADE_TRADECOMPLETE_CMD);
                admin.Expect(NETCOMMAND.NC_TRADE_TRADECOMPLETE_CMD);

                // Fighter's HP potions (key 9) went to Admin, Admin's SP potions (key 4) to Fighter, 300 cen to Fighter
                NetworkingTests.WaitFor(() =>
                    Query("SELECT SUM(nCharNo * IF(nItemKey = 9, 10, 1)) FROM tItem WHERE nItemKey IN (4, 9)") == 12 &&
                    Query("SELECT nMoney FROM tCharacter WHERE nCharNo = 2") == 1300 &&
                    Query("SELECT nMoney FROM tCharacter WHERE nCharNo = 1") == 700);
            }
        }

        [Fact]
        public void ARejectedProposalStartsNothingAndACancelOrMovingAwayEndsTheTradeWithNothingExchanged()
        {
            using (var fighter = new TestClient())
            using (var admin = new TestClient())
            {
                ushort adminHandle = LoginBoth(fighter, admin);
                fighter.Send(NETCOMMAND.NC_TRADE_PROPOSE_REQ, m => m.Write(adminHandle));
                admin.Expect(NETCOMMAND.NC_TRADE_PROPOSE_ASK_REQ);
                admin.Send(NETCOMMAND.NC_TRADE_PROPOSENO_ACK);
                fighter.Expect(NETCOMMAND.NC_TRADE_PROPOSENO_ACK);
                fighter.Send(NETCOMMAND.NC_TRADE_UPBOARD_REQ, m => m.Write((byte)0));
                Assert.Null(fighter.Next(NETCOMMAND.NC_TRADE_UPBOARD_ACK, 1000));

                Start(fighter, admin, adminHandle);
                fighter.Send(NETCOMMAND.NC_TRADE_UPBOARD_REQ, m => m.Write((byte)0));
                fighter.Expect(NETCOMMAND.NC_TRADE_UPBOARD_ACK);
                admin.Send(NETCOMMAND.NC_TRADE_CANCEL_REQ);
                fighter.Expect(NETCOMMAND.NC_TRADE_CANCEL_CMD);

                Start(fighter, admin, adminHandle);
                admin.Send(NETCOMMAND.NC_TRADE_UPBOARD_REQ, m => m.Write((byte)1));
                admin.Expect(NETCOMMAND.NC_TRADE_UPBOARD_ACK);
                admin.Send(NETCOMMAND.NC_ACT_MOVERUN_CMD, m => { m.Write(500u); m.Write(500u); m.Write(600u); m.Write(500u); });
                fighter.Expect(NETCOMMAND.NC_TRADE_CANCEL_CMD);

                // Admin's SP potions went back to its bag, and each item is still its owner's
                var back = admin.Expect(NETCOMMAND.NC_ITEM_CELLCHANGE_CMD);
                back.ReadUInt32();
                Assert.Equal(4, back.ReadUInt16());
                Assert.Equal(31, Query("SELECT SUM(nCharNo * 10 + nStorage) FROM tItem WHERE nItemKey IN (4, 9) AND nStorageType = 9"));
            }
        }

        [Fact]
        public void TheTradeIsDecidedOnlyOnceBothBoardsAreLockedAndAChangeUnlocksThem()
        {
            using (var fighter = new TestClient())
            using (var admin = new TestClient())
            {
                Start(fighter, admin, LoginBoth(fighter, admin));

                fighter.Send(NETCOMMAND.NC_TRADE_DECIDE_REQ);
                fighter.Expect(NETCOMMAND.NC_TRADE_DECIDEFAIL_ACK);

                fighter.Send(NETCOMMAND.NC_TRADE_BOARDLOCK_REQ);
                admin.Expect(NETCOMMAND.NC_TRADE_OPPOSITBOARDLOCK_CMD);
                fighter.Send(NETCOMMAND.NC_TRADE_BOARDLOCK_REQ);
                fighter.Expect(NETCOMMAND.NC_TRADE_BOARDLOCKFAIL_ACK);
                fighter.Send(NETCOMMAND.NC_TRADE_CENBOARDING_REQ, m => m.Write(10L));
                fighter.Expect(NETCOMMAND.NC_TRADE_CENBOARDINGFAIL_ACK);
                fighter.Send(NETCOMMAND.NC_TRADE_DECIDE_REQ);
                fighter.Expect(NETCOMMAND.NC_TRADE_DECIDEFAIL_ACK);

                // the other side's change takes the lock off
                admin.Send(NETCOMMAND.NC_TRADE_CENBOARDING_REQ, m => m.Write(10L));
                fighter.Expect(NETCOMMAND.NC_TRADE_BOARDUNLOCK_CMD);
                admin.Expect(NETCOMMAND.NC_TRADE_OPPOSITBOARDUNLOCK_CMD);
                fighter.Send(NETCOMMAND.NC_TRADE_CENBOARDING_REQ, m => m.Write(10L));
                fighter.Expect(NETCOMMAND.NC_TRADE_CENBOARDING_ACK);
            }
        }
    }
}
