/*
 * Exercises trading, tents and booths between two logged-in clients, Fighter (character 2) and
 * Admin (character 1). It checks both the packets each side receives and, through
 * ZoneFixture.Query, what ends up in the database. The helpers cover the common steps: LoginBoth
 * learns Admin's handle, Start runs the propose-and-accept exchange, Camp moves Admin and pitches
 * a tent, and OpenBooth and Buy open a booth and buy from it. Database checks poll with WaitFor
 * until the rows match.
 */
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
        /// <summary>
        /// xUnit builds the class anew for each test, so the reseed runs before every test.
        /// </summary>
        public TradeTests() => ZoneFixture.Reseed();

        /// <summary>Logs in Fighter, then Admin beside it; answers Admin's handle as Fighter saw it appear.</summary>
        private static ushort LoginBoth(TestClient fighter, TestClient admin)
        {
            // Fighter logs in first, so it is on the map when Admin arrives and receives Admin's
            // login packet.
            fighter.Login("Fighter", 2);
            admin.Login("Admin", 1);
            return fighter.Expect(NETCOMMAND.NC_BRIEFINFO_LOGINCHARACTER_CMD).ReadUInt16();
        }

        private static void Start(TestClient fighter, TestClient admin, ushort adminHandle)
        {
            fighter.Send(NETCOMMAND.NC_TRADE_PROPOSE_REQ, m => m.Write(adminHandle));
            // The proposal reaches Admin as a question, and the trade starts on both sides only
            // after Admin's yes.
            admin.Expect(NETCOMMAND.NC_TRADE_PROPOSE_ASK_REQ);
            admin.Send(NETCOMMAND.NC_TRADE_PROPOSEYES_ACK);
            fighter.Expect(NETCOMMAND.NC_TRADE_START_CMD);
            admin.Expect(NETCOMMAND.NC_TRADE_START_CMD);
        }

        /// <summary>
        /// Query returns a single value, converted to int.
        /// </summary>
        private static int Query(string sql) => Convert.ToInt32(ZoneFixture.Query(sql));

        [Fact]
        public void BothSidesPutUpLockAndDecideAndTheItemsAndMoneyChangeHandsAndAreSaved()
        {
            using (var fighter = new TestClient())
            using (var admin = new TestClient())
            {
                Start(fighter, admin, LoginBoth(fighter, admin));

                // Fighter puts up bag cell 0 and Admin bag cell 1; each side is told of the
                // other's item.
                fighter.Send(NETCOMMAND.NC_TRADE_UPBOARD_REQ, m => m.Write((byte)0));
                admin.Expect(NETCOMMAND.NC_TRADE_OPPOSITUPBOARD_CMD);
                admin.Send(NETCOMMAND.NC_TRADE_UPBOARD_REQ, m => m.Write((byte)1));
                fighter.Expect(NETCOMMAND.NC_TRADE_OPPOSITUPBOARD_CMD);

                // more money than Admin holds (1000) puts up no more than it holds
                admin.Send(NETCOMMAND.NC_TRADE_CENBOARDING_REQ, m => m.Write(5000L));
                Assert.Equal(1000, admin.Expect(NETCOMMAND.NC_TRADE_CENBOARDING_ACK).ReadInt64());
                // The second amount replaces the first rather than adding to it: 300 is what
                // Fighter receives.
                admin.Send(NETCOMMAND.NC_TRADE_CENBOARDING_REQ, m => m.Write(300L));
                Assert.Equal(300, admin.Expect(NETCOMMAND.NC_TRADE_CENBOARDING_ACK).ReadInt64());

                // each side sees the other lock, then decide
                foreach (var side in new[] { fighter, admin })
                    side.Send(NETCOMMAND.NC_TRADE_BOARDLOCK_REQ);
                fighter.Expect(NETCOMMAND.NC_TRADE_OPPOSITBOARDLOCK_CMD);
                admin.Expect(NETCOMMAND.NC_TRADE_OPPOSITBOARDLOCK_CMD);
                // Admin learns of Fighter's decision, and the trade completes only after Admin
                // decides too.
                fighter.Send(NETCOMMAND.NC_TRADE_DECIDE_REQ);
                admin.Expect(NETCOMMAND.NC_TRADE_OPPOSITDECIDE_CMD);
                admin.Send(NETCOMMAND.NC_TRADE_DECIDE_REQ);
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
                // A refused proposal starts no trade, so putting up an item gets no answer within
                // a second.
                Assert.Null(fighter.Next(NETCOMMAND.NC_TRADE_UPBOARD_ACK, 1000));

                Start(fighter, admin, adminHandle);
                fighter.Send(NETCOMMAND.NC_TRADE_UPBOARD_REQ, m => m.Write((byte)0));
                fighter.Expect(NETCOMMAND.NC_TRADE_UPBOARD_ACK);
                // Admin's cancel reaches Fighter as a cancel command.
                admin.Send(NETCOMMAND.NC_TRADE_CANCEL_REQ);
                fighter.Expect(NETCOMMAND.NC_TRADE_CANCEL_CMD);

                Start(fighter, admin, adminHandle);
                admin.Send(NETCOMMAND.NC_TRADE_UPBOARD_REQ, m => m.Write((byte)1));
                admin.Expect(NETCOMMAND.NC_TRADE_UPBOARD_ACK);
                // Moving 100 away from 500, 500 ends the trade just as a cancel does.
                admin.Send(NETCOMMAND.NC_ACT_MOVERUN_CMD, m => { m.Write(500u); m.Write(500u); m.Write(600u); m.Write(500u); });
                fighter.Expect(NETCOMMAND.NC_TRADE_CANCEL_CMD);

                // Admin's SP potions went back to its bag, and each item is still its owner's
                var back = admin.Expect(NETCOMMAND.NC_ITEM_CELLCHANGE_CMD);
                back.ReadUInt32();
                Assert.Equal(4, back.ReadUInt16());
                // Each item in storage type 9 adds owner × 10 + cell: Admin's in cell 1 gives 11
                // and Fighter's in cell 0 gives 20, for 31 in all.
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

                // Deciding before any lock fails.
                fighter.Send(NETCOMMAND.NC_TRADE_DECIDE_REQ);
                fighter.Expect(NETCOMMAND.NC_TRADE_DECIDEFAIL_ACK);

                fighter.Send(NETCOMMAND.NC_TRADE_BOARDLOCK_REQ);
                admin.Expect(NETCOMMAND.NC_TRADE_OPPOSITBOARDLOCK_CMD);
                // A second lock on a board that is already locked fails.
                fighter.Send(NETCOMMAND.NC_TRADE_BOARDLOCK_REQ);
                fighter.Expect(NETCOMMAND.NC_TRADE_BOARDLOCKFAIL_ACK);
                // A locked board takes no money change, and one lock alone is not enough to
                // decide.
                fighter.Send(NETCOMMAND.NC_TRADE_CENBOARDING_REQ, m => m.Write(10L));
                fighter.Expect(NETCOMMAND.NC_TRADE_CENBOARDINGFAIL_ACK);
                fighter.Send(NETCOMMAND.NC_TRADE_DECIDE_REQ);
                fighter.Expect(NETCOMMAND.NC_TRADE_DECIDEFAIL_ACK);

                // the other side's change takes the lock off
                admin.Send(NETCOMMAND.NC_TRADE_CENBOARDING_REQ, m => m.Write(10L));
                // Admin's change takes the lock off Fighter's board: Fighter hears BOARDUNLOCK and
                // Admin hears OPPOSITBOARDUNLOCK.
                fighter.Expect(NETCOMMAND.NC_TRADE_BOARDUNLOCK_CMD);
                admin.Expect(NETCOMMAND.NC_TRADE_OPPOSITBOARDUNLOCK_CMD);
                fighter.Send(NETCOMMAND.NC_TRADE_CENBOARDING_REQ, m => m.Write(10L));
                fighter.Expect(NETCOMMAND.NC_TRADE_CENBOARDING_ACK);
            }
        }
        /// <summary>Takes Admin away from the NPCs (more than 400 from them) and pitches its tent there.</summary>
        private static void Camp(TestClient admin)
        {
            // Admin runs from 500, 500 to 500, 90 and stops there; the booth position search later
            // finds it at those coordinates.
            admin.Send(NETCOMMAND.NC_ACT_MOVERUN_CMD, m => { m.Write(500u); m.Write(500u); m.Write(500u); m.Write(90u); });
            admin.Send(NETCOMMAND.NC_ACT_STOP_REQ, m => { m.Write(500u); m.Write(90u); });
            admin.Send(NETCOMMAND.NC_ACT_PITCHTENT_REQ);
            // The same value, 2689, comes back when the tent is folded.
            Assert.Equal(2689, admin.Expect(NETCOMMAND.NC_ACT_PITCHTENT_ACK).ReadUInt16());
        }

        [Fact]
        public void APitchedTentIsSeenByOthersItsTicksHealAndFoldingItTakesItAway()
        {
            using (var fighter = new TestClient())
            using (var admin = new TestClient())
            {
                ushort adminHandle = LoginBoth(fighter, admin);
                Camp(admin);
                Assert.Equal(adminHandle, fighter.Expect(NETCOMMAND.NC_ACT_SOMEONEPITCHTENT_CMD).ReadUInt16());

                // the mini house gives 20 HP and 10 SP every 3 seconds
                admin.Chat("&sethp 100");
                admin.Chat("&setsp 50");
                // Each loop passes over HP or SP changes until the healed total arrives; if no
                // such tick comes, Expect's timeout ends the loop.
                while (admin.Expect(NETCOMMAND.NC_BAT_HPCHANGE_CMD).ReadInt32() != 120) { }
                while (admin.Expect(NETCOMMAND.NC_BAT_SPCHANGE_CMD).ReadInt32() != 60) { }

                admin.Send(NETCOMMAND.NC_ACT_FOLDTENT_REQ);
                Assert.Equal(2689, admin.Expect(NETCOMMAND.NC_ACT_FOLDTENT_ACK).ReadUInt16());
                Assert.Equal(adminHandle, fighter.Expect(NETCOMMAND.NC_ACT_SOMEONEFOLDTENT_CMD).ReadUInt16());
            }
        }

        [Fact]
        public void ATentIsRefusedNextToAnNpcAndOnAMapWhoseFieldForbidsIt()
        {
            using (var admin = new TestClient())
            {
                admin.Login("Admin", 1);
                // Admin is still at its login spot near the NPCs, so this pitch is refused.
                admin.Send(NETCOMMAND.NC_ACT_PITCHTENT_REQ);
                Assert.Equal(2691, admin.Expect(NETCOMMAND.NC_ACT_PITCHTENT_ACK).ReadUInt16());

                admin.Chat("&linkto RouVal01");
                admin.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD);
                admin.Send(NETCOMMAND.NC_ACT_PITCHTENT_REQ);
                // On RouVal01 the same request gets a different refusal value, 2692.
                Assert.Equal(2692, admin.Expect(NETCOMMAND.NC_ACT_PITCHTENT_ACK).ReadUInt16());
            }
        }

        [Fact]
        public void AnExpiredPremiumMiniHouseInTheFirstCellGivesWayToTheMiniHouseBook()
        {
            using (var camper = new TestClient())
            {
                camper.Login("Camper", 30);
                camper.Expect(NETCOMMAND.NC_MINIHOUSE_ACTIV_ACK);
                // The expired item (key 300) is deleted, and the book (key 301) moves to storage
                // slot 0.
                NetworkingTests.WaitFor(() =>
                    Query("SELECT COUNT(*) FROM tItem WHERE nItemKey = 300") == 0 &&
                    Query("SELECT nStorage FROM tItem WHERE nItemKey = 301") == 0);
            }
        }

        private static void OpenBooth(TestClient admin, long price)
        {
            // a selling booth (low bit 1) of one item (count 1 << 1): the HP potions of bag cell 0
            admin.Send(NETCOMMAND.NC_BOOTH_OPEN_REQ, m => { m.Write("Potions", 30); m.Write((byte)3); m.Write((byte)0); m.Write(price); });
            Assert.Equal(2625, admin.Expect(NETCOMMAND.NC_BOOTH_OPEN_ACK).ReadUInt16());
        }

        private static ushort Buy(TestClient fighter, ushort ownerHandle, ushort lot)
        {
            // The lot is the number of pieces to buy; the reply value is returned for the caller
            // to check.
            fighter.Send(NETCOMMAND.NC_BOOTH_ITEMTRADE_REQ, m => { m.Write(ownerHandle); m.Write((byte)0); m.Write(lot); });
            return fighter.Expect(NETCOMMAND.NC_BOOTH_ITEMTRADE_ACK).ReadUInt16();
        }

        [Fact]
        public void ABoothIsEnteredRefreshedBoughtFromFoundByCategoryAndPositionAndClosed()
        {
            using (var fighter = new TestClient())
            using (var admin = new TestClient())
            {
                ushort adminHandle = LoginBoth(fighter, admin);
                Camp(admin);
                OpenBooth(admin, 200);
                Assert.Equal(adminHandle, fighter.Expect(NETCOMMAND.NC_BOOTH_SOMEONEOPEN_CMD).ReadUInt16());

                fighter.Send(NETCOMMAND.NC_BOOTH_ENTRY_REQ, m => m.Write(adminHandle));
                Assert.Equal(2625, fighter.Expect(NETCOMMAND.NC_BOOTH_ENTRY_SELL_ACK).ReadUInt16());
                fighter.Send(NETCOMMAND.NC_BOOTH_REFRESH_REQ, m => m.Write(adminHandle));
                Assert.Equal(2625, fighter.Expect(NETCOMMAND.NC_BOOTH_REFRESH_SELL_ACK).ReadUInt16());

                // 3 potions for 600 of Fighter's 1000; 5 more would cost 1000
                Assert.Equal(2625, Buy(fighter, adminHandle, 3));
                var left = admin.Expect(NETCOMMAND.NC_BOOTH_BUYREFRESH_CMD);
                left.ReadByte();
                // Ten potions less three leaves 7, as the seller sees it.
                Assert.Equal(7, left.ReadUInt16());
                Assert.Equal(2634, Buy(fighter, adminHandle, 5));

                fighter.Send(NETCOMMAND.NC_BOOTH_SEARCH_ITEM_LIST_CATEGORIZED_REQ, m => { m.Write(1); m.Write(false); m.Write(false); });
                var found = fighter.Expect(NETCOMMAND.NC_BOOTH_SEARCH_ITEM_LIST_CATEGORIZED_ACK);
                Assert.Equal(12744, found.ReadUInt16());
                Assert.Equal(1, found.ReadByte());
                Assert.Equal(adminHandle, found.ReadUInt16());

                fighter.Send(NETCOMMAND.NC_BOOTH_SEARCH_BOOTH_POSITION_REQ, m => { m.Write(0); m.Write(adminHandle); });
                var position = fighter.Expect(NETCOMMAND.NC_BOOTH_SEARCH_BOOTH_POSITION_ACK);
                Assert.Equal(12744, position.ReadUInt16());
                // The booth sits where Camp stopped Admin, at 500, 90.
                Assert.Equal(new[] { 500u, 90u }, new[] { position.ReadUInt32(), position.ReadUInt32() });

                admin.Send(NETCOMMAND.NC_BOOTH_CLOSE_REQ);
                Assert.Equal(2625, admin.Expect(NETCOMMAND.NC_BOOTH_CLOSE_ACK).ReadUInt16());
                fighter.Expect(NETCOMMAND.NC_BOOTH_SOMEONECLOSE_CMD);
                fighter.Send(NETCOMMAND.NC_BOOTH_ENTRY_REQ, m => m.Write(adminHandle));
                // Once closed, the booth no longer answers an entry request within a second.
                Assert.Null(fighter.Next(NETCOMMAND.NC_BOOTH_ENTRY_SELL_ACK, 1000));

                // the potions (lot, option 20) and the money are saved on both sides
                NetworkingTests.WaitFor(() =>
                    Query("SELECT nOptionData FROM tItemOptions WHERE nItemKey = 3 AND nOptionType = 20") == 7 &&
                    Query("SELECT nOptionData FROM tItemOptions WHERE nItemKey = 9 AND nOptionType = 20") == 13 &&
                    Query("SELECT nMoney FROM tCharacter WHERE nCharNo = 1") == 1600 &&
                    Query("SELECT nMoney FROM tCharacter WHERE nCharNo = 2") == 400);
            }
        }

        [Fact]
        public void ABoothSellsNoMoreThanItHoldsAtItsPriceTimesTheLotAndItsLastPieceLeavesTheSellersBag()
        {
            using (var fighter = new TestClient())
            using (var admin = new TestClient())
            {
                ushort adminHandle = LoginBoth(fighter, admin);
                Camp(admin);
                OpenBooth(admin, 100);

                // Eleven is more than the ten held, so that buy is refused with 2632.
                Assert.Equal(2632, Buy(fighter, adminHandle, 11));
                // all 10 for all of Fighter's 1000
                Assert.Equal(2625, Buy(fighter, adminHandle, 10));
                fighter.Send(NETCOMMAND.NC_BOOTH_ITEMTRADE_REQ, m => { m.Write(adminHandle); m.Write((byte)0); m.Write((ushort)1); });
                // With nothing left, a further buy gets no reply within a second.
                Assert.Null(fighter.Next(NETCOMMAND.NC_BOOTH_ITEMTRADE_ACK, 1000));

                fighter.Send(NETCOMMAND.NC_BOOTH_SEARCH_ITEM_LIST_CATEGORIZED_REQ, m => { m.Write(0); m.Write(false); m.Write(false); });
                var found = fighter.Expect(NETCOMMAND.NC_BOOTH_SEARCH_ITEM_LIST_CATEGORIZED_ACK);
                found.ReadUInt16();
                // The emptied booth no longer shows up in the category search.
                Assert.Equal(0, found.ReadByte());

                NetworkingTests.WaitFor(() =>
                    Query("SELECT COUNT(*) FROM tItem WHERE nItemKey = 3") == 0 &&
                    Query("SELECT nOptionData FROM tItemOptions WHERE nItemKey = 9 AND nOptionType = 20") == 20 &&
                    Query("SELECT nMoney FROM tCharacter WHERE nCharNo = 2") == 0);
            }
        }
    }
}
