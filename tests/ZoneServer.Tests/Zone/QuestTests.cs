using System;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Mobs;
using REDLib.GameObjects.NPC;
using REDLib.Networking.Messages;
using REDLib.Quests;
using Xunit;
using ZoneServer.Services;
using ZoneServer.Tests.REDLib;

namespace ZoneServer.Tests.Zone
{
    /// <summary>Quests, titles and collection cards through the running program. The seed: Quester (character 80) stands by
    /// the slimes of RouVal01 with a Slime card in bag cell 0 and 5 HP potions in cell 1. Quest 1 starts at the elder (60)
    /// on a yes, asks for 3 slimes and ends at the guard (61); quest 2 asks for 5 HP potions.</summary>
    [Collection("zone clients")]
    public class QuestTests
    {
        /// <summary>
        /// The script command codes read back from a step. Answer writes Caption back as the
        /// command it is answering.
        /// </summary>
        private const uint Start = 2, Finish = 3, Caption = 4;

        /// <summary>
        /// xUnit builds a new instance per test, so every test starts from the seed. Tests of the
        /// one "zone clients" collection never run in parallel, so they never share the seeded rows
        /// at the same time.
        /// </summary>
        public QuestTests() => ZoneFixture.Reseed();

        private static int Query(string sql) => Convert.ToInt32(ZoneFixture.Query(sql));

        /// <summary>
        /// MAX over no rows is NULL, so -1 means Quester holds no row for the quest at all: never
        /// started, or given up.
        /// </summary>
        private static int Status(int quest) =>
            Query($"SELECT COALESCE(MAX(nStatus), -1) FROM tQuest WHERE nCharNo = 80 AND nQuestNo = {quest}");

        /// <summary>The mobs Quester killed, as its kill title counts them.</summary>
        private static int Kills() =>
            Query("SELECT COALESCE(MAX(nValue0), 0) FROM tCharTitle WHERE nCharNo = 80 AND nType = 1 AND nElementNo = 255");

        /// <summary>The next script step the zone sends: its command and first argument (a caption, or the quest).</summary>
        private static (uint, int) Step(TestClient client)
        {
            // Only the command and the first argument are checked; the other fields are read past
            // unchecked.
            var step = client.Expect(NETCOMMAND.NC_QUEST_SCRIPT_CMD_REQ);
            step.ReadUInt16();
            var command = step.ReadUInt32();
            step.ReadByte();
            return (command, step.ReadInt32());
        }

        /// <summary>
        /// An answer of 1 is the yes and 0 the no. npc is the NPC answered at: 60 the elder, 61 the
        /// guard.
        /// </summary>
        private static void Answer(TestClient client, ushort quest, int answer, ushort npc) =>
            client.Send(NETCOMMAND.NC_QUEST_SCRIPT_CMD_ACK, m => { m.Write(quest); m.Write(Caption); m.Write(answer); m.Write(npc); });

        /// <summary>
        /// Every field goes out as a 2-byte ushort, so this suits only messages made of ushorts.
        /// </summary>
        private static void Send(TestClient client, NETCOMMAND command, params ushort[] fields) =>
            client.Send(command, m => Array.ForEach(fields, f => m.Write(f)));

        /// <summary>Starts a quest at its NPC with a yes.</summary>
        private static void Accept(TestClient client, ushort quest, int caption)
        {
            Send(client, NETCOMMAND.NC_QUEST_START_REQ, quest);
            Assert.Equal((Caption, caption), Step(client));
            // The yes is always given at the elder, so this fits only quests that start at NPC 60.
            Answer(client, quest, 1, 60);
            Assert.Equal((Start, (int)quest), Step(client));
        }

        /// <summary>Kills every mob of the map until done (the slimes are back some seconds after they left the map).</summary>
        private static void KillUntil(TestClient client, Func<bool> done)
        {
            // At most 20 rounds of 1.5 s, about 30 s, before the assert below fails. done is
            // checked before the first kill, so a goal already met kills nothing.
            for (int i = 0; i < 20 && !done(); i++)
            {
                client.Chat("&killallmob");
                System.Threading.Thread.Sleep(1500);
            }
            Assert.True(done());
        }

        [Fact]
        public void AQuestStartsOnAYesCountsTheSlimesUpToItsGoalIsReadBackAtTheNextLoginAndTheGuardGivesTheChosenReward()
        {
            using (var quester = new TestClient())
            {
                quester.Login("Quester", 1);
                // a no leaves the quest unstarted
                Send(quester, NETCOMMAND.NC_QUEST_START_REQ, 1);
                Assert.Equal((Caption, 1), Step(quester));
                Answer(quester, 1, 0, 60);
                // With a 500 ms wait, null means the no was followed by no further step.
                Assert.Null(quester.Next(NETCOMMAND.NC_QUEST_SCRIPT_CMD_REQ, 500));
                Assert.Equal(-1, Status(1));
                Accept(quester, 1, 1);
                // Polled rather than read once, so a row written after the step arrives still
                // passes.
                NetworkingTests.WaitFor(() => Status(1) == (int)QuestStatus.DOING);

                KillUntil(quester, () => Status(1) == (int)QuestStatus.SUCCESSED);
                Assert.Equal(4, quester.Expect(NETCOMMAND.NC_QUEST_NOTIFY_MOB_KILL_CMD).ReadUInt16());
                // the slimes count up to the goal of 3, whatever else dies
                int kills = Kills();
                // Three more kills after SUCCESSED, to show the count does not pass the goal.
                KillUntil(quester, () => Kills() >= kills + 3);
            }
            using (var quester = new TestClient())
            {
                // The login is stepped by hand so that the quest list, sent before
                // NC_MAP_LOGIN_ACK, can be read.
                quester.SendLogin("Quester", 1);
                var doing = quester.Expect(NETCOMMAND.NC_CHAR_CLIENT_QUEST_DOING_CMD);
                Assert.Equal(80, doing.ReadInt32());
                doing.ReadByte();
                Assert.Equal(1, doing.ReadByte());
                Assert.Equal(1, doing.ReadUInt16());
                Assert.Equal((byte)QuestStatus.SUCCESSED, doing.ReadByte());
                // A nonzero 8-byte field; only its being above 0 is checked.
                Assert.True(doing.ReadInt64() > 0);
                doing.ReadBytes(8 + 4 + 1);
                // The five kill counters: 3 for the slimes, held at the goal despite the extra
                // kills, and the other four 0.
                Assert.Equal(new byte[] { 3, 0, 0, 0, 0 }, doing.ReadBytes(5));
                quester.Expect(NETCOMMAND.NC_MAP_LOGIN_ACK);
                quester.Send(NETCOMMAND.NC_MAP_LOGINCOMPLETE_CMD);

                // the SP potions (reward 3), asked for again at the guard
                quester.Send(NETCOMMAND.NC_QUEST_REWARD_SELECT_ITEM_INDEX_CMD, m => { m.Write((ushort)1); m.Write((byte)3); });
                Send(quester, NETCOMMAND.NC_QUEST_START_REQ, 1);
                Assert.Equal((Caption, 3), Step(quester));
                Answer(quester, 1, 1, 61);
                var cell = quester.Expect(NETCOMMAND.NC_ITEM_CELLCHANGE_CMD);
                cell.ReadBytes(4);
                // The item ID after 4 skipped bytes: item 4, which the database check below also
                // counts.
                Assert.Equal(4, cell.ReadUInt16());
                Assert.Equal((Finish, 1), Step(quester));
                NetworkingTests.WaitFor(() => Status(1) == (int)QuestStatus.DONE &&
                    Query("SELECT nMoney FROM tCharacter WHERE nCharNo = 80") == 1050 &&
                    Query("SELECT COUNT(*) FROM tItem WHERE nCharNo = 80 AND nItemID = 4") == 1);
            }
        }

        [Fact]
        public void ClickingTheElderOffersItsQuestAndTheYesStartsIt()
        {
            using (var fighter = new TestClient())
            {
                fighter.Login("Fighter", 2);
                fighter.Send(NETCOMMAND.NC_ACT_NPCCLICK_CMD, m => m.Write((ushort)4)); // the elder, the town's fourth NPC
                Assert.Equal((Caption, 1), Step(fighter));
                Answer(fighter, 1, 1, 60);
                Assert.Equal((Start, 1), Step(fighter));
                // Fighter is character 2, so Status, fixed to character 80, cannot be used.
                NetworkingTests.WaitFor(() => Query("SELECT COALESCE(MAX(nStatus), -1) FROM tQuest WHERE nCharNo = 2 AND nQuestNo = 1") == (int)QuestStatus.DOING);
            }
        }

        [Fact]
        public void ReadingAndGivingUpAQuestDoWhatTheySayAndGivingUpAQuestNotHeldChangesNothing()
        {
            using (var quester = new TestClient())
            {
                quester.Login("Quester", 1);
                Send(quester, NETCOMMAND.NC_QUEST_READ_REQ, 3);
                var read = quester.Expect(NETCOMMAND.NC_QUEST_READ_ACK);
                read.ReadUInt16();
                Assert.Equal(3, read.ReadUInt16());
                NetworkingTests.WaitFor(() => Status(3) == (int)QuestStatus.READ);

                Send(quester, NETCOMMAND.NC_QUEST_GIVE_UP_REQ, 2);
                var refused = quester.Expect(NETCOMMAND.NC_QUEST_GIVE_UP_ACK);
                Assert.Equal(2, refused.ReadUInt16());
                // The refusal code for a quest not held; a give-up that goes through answers 2881
                // instead.
                Assert.Equal(2885, refused.ReadUInt16());
                // The refused give-up left the read quest 3 as it was.
                Assert.Equal((int)QuestStatus.READ, Status(3));

                Send(quester, NETCOMMAND.NC_QUEST_GIVE_UP_REQ, 3);
                var given = quester.Expect(NETCOMMAND.NC_QUEST_GIVE_UP_ACK);
                given.ReadUInt16();
                Assert.Equal(2881, given.ReadUInt16());
                // A give-up deletes the row rather than marking it.
                NetworkingTests.WaitFor(() => Status(3) == -1);
            }
        }

        [Fact]
        public void AScriptJumpsToTheRowAfterItsLabel()
        {
            using (var quester = new TestClient())
            {
                quester.Login("Quester", 1);
                // Caption 7 is reached only if the jump lands on the row after the label. Any
                // other row gives a different caption or step, and the test fails.
                Accept(quester, 3, 7);
            }
        }

        [Fact]
        public void AQuestWhoseItemsAreGoneStillEndsAndADoneQuestIsNotGivenUp()
        {
            using (var quester = new TestClient())
            {
                quester.Login("Quester", 1);
                Accept(quester, 2, 4);
                // SUCCESSED at once, with no kill: the seeded 5 potions already meet the goal.
                NetworkingTests.WaitFor(() => Status(2) == (int)QuestStatus.SUCCESSED);
                // the 5 HP potions of bag cell 1 onto the ground
                quester.Send(NETCOMMAND.NC_ITEM_DROP_REQ, m => { m.Write((byte)1); m.Write((byte)(9 << 2)); m.Write(5); m.Write(300); m.Write(320); });
                // The drop waits on the server menu, answered here, before the cell changes.
                quester.Expect(NETCOMMAND.NC_MENU_SERVERMENU_REQ);
                quester.Send(NETCOMMAND.NC_MENU_SERVERMENU_ACK, m => m.Write((byte)0));
                quester.Expect(NETCOMMAND.NC_ITEM_CELLCHANGE_CMD);

                Send(quester, NETCOMMAND.NC_QUEST_START_REQ, 2);
                Assert.Equal((Caption, 6), Step(quester));
                Answer(quester, 2, 1, 60);
                // The end step still comes although the goal items have left the bag.
                Assert.Equal((Finish, 2), Step(quester));
                NetworkingTests.WaitFor(() => Status(2) == (int)QuestStatus.DONE);

                Send(quester, NETCOMMAND.NC_QUEST_GIVE_UP_REQ, 2);
                var refused = quester.Expect(NETCOMMAND.NC_QUEST_GIVE_UP_ACK);
                refused.ReadUInt16();
                // The same refusal as for a quest never held.
                Assert.Equal(2885, refused.ReadUInt16());
                Assert.Equal((int)QuestStatus.DONE, Status(2));
            }
        }

        [Fact]
        public void MobKillsALevelUpAndTheAdminCommandGiveTitlesShownAtTheNextLogin()
        {
            using (var quester = new TestClient())
            {
                quester.Login("Quester", 1);
                KillUntil(quester, () => Query("SELECT COUNT(*) FROM tCharTitle WHERE nCharNo = 80 AND nType = 1 AND nElementNo = 0") == 1);
                quester.Chat("&levelup 1");
                // the kills' title and the level's, in either order: the valley's Kebing, when it is among the first killed,
                // levels Quester up before the third kill
                var titles = new System.Collections.Generic.List<byte> { 1, 11 };
                while (titles.Count > 0)
                    Assert.True(titles.Remove(quester.Expect(NETCOMMAND.NC_CT_SET_CMD).ReadByte()));
                quester.Chat("&chartitle 1 1");
                var given = quester.Expect(NETCOMMAND.NC_CT_SET_CMD);
                Assert.Equal(new byte[] { 1, 1 }, given.ReadBytes(2));
            }
            using (var quester = new TestClient())
            {
                quester.SendLogin("Quester", 1);
                var titles = quester.Expect(NETCOMMAND.NC_CHAR_CLIENT_CHARTITLE_CMD);
                titles.ReadBytes(4);
                Assert.Equal(3, titles.ReadUInt16());
            }
        }

        [Fact]
        public void TheSlimeDropsItsCardWhichRegistersFromTheBagIsBookmarkedAndTheRewardIsGivenOnce()
        {
            using (var quester = new TestClient())
            {
                quester.Login("Quester", 1);
                // among what lies about (drops of other kills too), the card (item 11)
                KillUntil(quester, () =>
                {
                    // A 0 ms wait drains only the drop notices already queued, so each round looks
                    // at every drop since the last one.
                    for (NetworkMessage drop; (drop = quester.Next(NETCOMMAND.NC_BRIEFINFO_DROPEDITEM_CMD, 0)) != null;)
                    {
                        drop.ReadUInt16();
                        // The second field is the dropped item's ID.
                        if (drop.ReadUInt16() == 11)
                            return true;
                    }
                    return false;
                });

                // cell 7 holds no card: refused; cell 0 holds the seeded Slime card
                quester.Send(NETCOMMAND.NC_COLLECT_CARDREGIST_REQ, m => m.Write((byte)7));
                // Both requests go out before any reply is read. Cell 7 must answer with no ACK at
                // all, so the one ACK read belongs to cell 0.
                quester.Send(NETCOMMAND.NC_COLLECT_CARDREGIST_REQ, m => m.Write((byte)0));
                var card = quester.Expect(NETCOMMAND.NC_COLLECT_CARDREGIST_ACK);
                Assert.Equal(1, card.ReadUInt16());
                Assert.Equal(12345UL, card.ReadUInt64());
                Assert.Null(quester.Next(NETCOMMAND.NC_COLLECT_CARDREGIST_ACK, 500));

                Send(quester, NETCOMMAND.NC_COLLECT_BOOKMARK_REGIST_REQ, 2, 1);
                Assert.Equal(2, quester.Expect(NETCOMMAND.NC_COLLECT_BOOKMARK_REGIST_ACK).ReadUInt16());

                Send(quester, NETCOMMAND.NC_COLLECT_REWARD_REQ, 1, 3);
                // Sent twice on purpose; only one ACK and one reward row may follow.
                Send(quester, NETCOMMAND.NC_COLLECT_REWARD_REQ, 1, 3);
                quester.Expect(NETCOMMAND.NC_COLLECT_REWARD_ACK);
                Assert.Null(quester.Next(NETCOMMAND.NC_COLLECT_REWARD_ACK, 500));

                // the card left the bag for the collection; the 5 HP potions of the reward stacked onto cell 1's
                NetworkingTests.WaitFor(() =>
                    Query("SELECT COUNT(*) FROM tCollectCard WHERE nCharNo = 80 AND nCardID = 1 AND nStarNumber = 2") == 1 &&
                    Query("SELECT COUNT(*) FROM tCollectFavorite WHERE nCharNo = 80 AND nSlotNo = 2 AND nCardID = 1") == 1 &&
                    Query("SELECT COUNT(*) FROM tCollectReward WHERE nCharNo = 80 AND nReward = 1") == 1 &&
                    Query("SELECT COUNT(*) FROM tItem WHERE nItemKey = 800") == 0 &&
                    Query("SELECT nOptionData FROM tItemOptions WHERE nItemKey = 802 AND nOptionType = 20") == 10);
            }
        }

        [Fact]
        public void AnItemGoalIsMetByWhatTheBagHoldsAndTheEndScriptTakesTheItems()
        {
            using (var quester = new TestClient())
            {
                quester.Login("Quester", 1);
                Accept(quester, 2, 4);
                NetworkingTests.WaitFor(() => Status(2) == (int)QuestStatus.SUCCESSED);

                Send(quester, NETCOMMAND.NC_QUEST_START_REQ, 2);
                Assert.Equal((Caption, 6), Step(quester));
                Answer(quester, 2, 1, 60);
                Assert.Equal((Finish, 2), Step(quester));
                NetworkingTests.WaitFor(() => Status(2) == (int)QuestStatus.DONE &&
                    Query("SELECT COUNT(*) FROM tItem WHERE nItemKey = 802") == 0);
            }
        }
    }

    /// <summary>Which quest an NPC offers (QuestService.GetNewQuest and CheckForQuest, as a click on an NPC asks), and what a kill counts for.</summary>
    public class QuestRuleTests
    {
        /// <summary>
        /// priorQuest 0 means no prior quest is required. Every quest starts at NPC 60 and ends at
        /// NPC 61.
        /// </summary>
        private static Quest NewQuest(ushort id, byte minLevel, byte maxLevel, ushort priorQuest = 0) => new Quest
        {
            ID = id,
            StartCondition = new QuestStartCondition
            {
                RequiresLevel = true, MinLevel = minLevel, MaxLevel = maxLevel, RequiresNPC = true, NPCID = 60,
                RequiresQuest = priorQuest != 0, QuestID = priorQuest
            },
            EndCondition = new QuestEndCondition { NPCMobs = new[] { new QuestNPCMob { IsRequired = true, ID = 61, Action = QuestNPCMobAction.SpawnAndDelete } } }
        };

        [Fact]
        public void AnNPCOffersOnlyQuestsWhoseLevelAndPriorQuestAreMetAndNotOnesDoneOrBeingDone()
        {
            var elder = new NPCInstance(new Mob { ID = 60 });
            Quest first = NewQuest(1, 1, 20), second = NewQuest(2, 1, 20, 1), high = NewQuest(3, 30, 40);
            // Listed so that the quest expected first is last, so the pick cannot come from list
            // order alone.
            elder.Quests.AddRange(new[] { high, second, first });
            var character = new Character { Level = 5 };

            Assert.Same(first, QuestService.GetNewQuest(character, elder));
            character.Quests.Add(new QuestInstance(first, character) { Status = QuestStatus.DONE });
            Assert.Same(second, QuestService.GetNewQuest(character, elder));
            character.Quests.Add(new QuestInstance(second, character) { Status = QuestStatus.DOING });
            // Quest 1 is DONE, quest 2 is DOING, and quest 3 is out of level 5's reach.
            Assert.Null(QuestService.GetNewQuest(character, elder));
            character.Level = 35;
            // Level 35 falls within quest 3's 30 to 40.
            Assert.Same(high, QuestService.GetNewQuest(character, elder));
        }

        [Fact]
        public void TheEndNPCAnswersWithASucceededQuestAndAnNPCOfNoQuestWithNothing()
        {
            var guard = new NPCInstance(new Mob { ID = 61 });
            var character = new Character { Level = 5 };
            Assert.False(QuestService.CheckForQuest(character, guard, out _));

            var succeeded = new QuestInstance(NewQuest(1, 1, 20), character) { Status = QuestStatus.SUCCESSED };
            character.Quests.Add(succeeded);
            Assert.True(QuestService.CheckForQuest(character, guard, out var quest));
            Assert.Same(succeeded, quest);
        }

        [Fact]
        public void AKillCountsNothingForAQuestNotStarted()
        {
            var character = new Character();
            var offered = new QuestInstance(NewQuest(1, 1, 20), character);
            offered.Quest.EndCondition.NPCMobs = new[] { new QuestNPCMob { IsRequired = true, ID = 4, Count = 3 } };
            character.Quests.Add(offered);
            // The instance keeps its default status, so the kill is not counted and all five
            // counters stay 0.
            QuestService.MobKill(character, new MobInstance(new Mob { ID = 4 }));
            Assert.Equal(new byte[5], offered.NPCMobCount);
        }
    }
}
