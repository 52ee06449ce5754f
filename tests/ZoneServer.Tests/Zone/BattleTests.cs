/*
 * Exercises combat against the running zone server through TestClient connections. Helpers log
 * Admin in, and Fighter when needed, move them to RouVal01 and breed mobs with admin chat
 * commands. The tests then scan incoming messages for the broadcast that shows the expected
 * result, reading fields in the order the server writes them. Some results are confirmed in the
 * database with ZoneFixture.Query and NetworkingTests.WaitFor, and party messages are sent through
 * WorldManagerLinks. BattleRulesTests checks the formulas and engines directly on objects built in
 * memory, with no connection.
 */
using System;
using System.Threading.Tasks;
using REDLib.Battle;
using REDLib.Collections;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Effects;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Mobs;
using REDLib.Networking.Messages;
using REDLib.Platform;
using REDLib.Skills;
using REDLib.World;
using Xunit;
using ZoneServer.AI;
using ZoneServer.Engines;
using ZoneServer.Services;
using ZoneServer.Tests.REDLib;

namespace ZoneServer.Tests.Zone
{
    /// <summary>The battle jobs through the running program, in the field map RouVal01: each test breeds the mobs it needs
    /// where Admin stands and kills every mob around when it ends.</summary>
    [Collection("zone clients")]
    public class BattleTests
    {
        /// <summary>
        /// Mob IDs, compared with the ID field of NC_BRIEFINFO_REGENMOB_CMD messages to pick out
        /// the mobs these tests breed.
        /// </summary>
        private const ushort Kebing = 10, Herb = 11;

        /// <summary>
        /// xUnit builds a new instance for every test, so the reseed runs before each one; tests in
        /// the same collection do not run at the same time.
        /// </summary>
        public BattleTests() => ZoneFixture.Reseed();

        /// <summary>Admin (handle 1 at the world manager) in the valley; another client, if given, summoned beside Admin.</summary>
        private static void ToValley(TestClient admin, TestClient other = null)
        {
            other?.Login("Fighter", 2);
            admin.Login("Admin", 1);
            admin.Chat("&linkto RouVal01");
            // After &linkto, the admin waits for the map change and then tells the server it has
            // finished loading.
            admin.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD);
            admin.Send(NETCOMMAND.NC_MAP_LOGINCOMPLETE_CMD);
            if (other == null)
                return;
            admin.Chat("&psummon Fighter");
            other.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD);
            other.Send(NETCOMMAND.NC_MAP_LOGINCOMPLETE_CMD);
            // Admin sees Fighter arrive, so both are in the valley when this returns.
            admin.Expect(NETCOMMAND.NC_BRIEFINFO_LOGINCHARACTER_CMD);
        }

        /// <summary>The next message of the command that passes the test (which reads it), within the time.</summary>
        private static NetworkMessage Until(TestClient client, NETCOMMAND command, Func<NetworkMessage, bool> test, int milliseconds = 15000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            // Each Next waits only for the time left, but at least 1 ms, so a late loop still gets
            // one short last try instead of a zero or negative wait; a null from Next ends the
            // loop. Messages that fail the test are consumed and lost. The one returned has
            // already been read up to where the test stopped.
            for (NetworkMessage m; (m = client.Next(command, Math.Max(1, (int)(end - DateTime.UtcNow).TotalMilliseconds))) != null;)
                if (test(m))
                    return m;
            throw new TimeoutException("no such " + command);
        }

        /// <summary>The handle of the next mob of that ID that appears.</summary>
        private static ushort Appears(TestClient client, ushort id, int milliseconds = 15000)
        {
            ushort handle = 0;
            // The handle is overwritten by every message seen, so when the loop returns it holds
            // the handle of the message that matched.
            Until(client, NETCOMMAND.NC_BRIEFINFO_REGENMOB_CMD, m => { handle = m.ReadUInt16(); m.ReadByte(); return m.ReadUInt16() == id; }, milliseconds);
            return handle;
        }

        /// <summary>Breeds a mob of that ID at Admin's place; its handle, not that of the valley's own Kebing coming back meanwhile
        /// at its regen (300, 200), nor that of another bred before.</summary>
        private static ushort Breed(TestClient admin, string name, ushort id, ushort other = 0)
        {
            admin.Chat("&mobbreed " + name + " 1 1");
            ushort handle = 0;
            Until(admin, NETCOMMAND.NC_BRIEFINFO_REGENMOB_CMD, m =>
            {
                handle = m.ReadUInt16();
                m.ReadByte();
                // The coordinates are read only when the ID matches. Since bred mobs appear at
                // Admin's place, a position of (300, 200) marks the valley's own Kebing. Passing
                // other lets a second breed skip the first bred mob's handle.
                return m.ReadUInt16() == id && (m.ReadUInt32(), m.ReadUInt32()) != (300u, 200u) && handle != other;
            });
            return handle;
        }

        /// <summary>The item of the next drop of the object of that handle, passing over older drops that become lootable.</summary>
        private static ushort DropOf(TestClient client, ushort dropper)
        {
            ushort item = 0;
            // Fields as read here: a handle that is skipped, the item ID, 8 skipped bytes, then
            // the dropper's handle.
            Until(client, NETCOMMAND.NC_BRIEFINFO_DROPEDITEM_CMD, m => { m.ReadUInt16(); item = m.ReadUInt16(); m.ReadBytes(8); return m.ReadUInt16() == dropper; });
            return item;
        }

        private static void Cast(TestClient client, ushort skill, ushort target) =>
            client.Send(NETCOMMAND.NC_BAT_SKILLBASH_OBJ_CAST_REQ, m => { m.Write(skill); m.Write(target); });

        /// <summary>The next message of the command whose first field is that handle.</summary>
        private static NetworkMessage NextOf(TestClient client, NETCOMMAND command, ushort handle) =>
            Until(client, command, m => m.ReadUInt16() == handle);

        /// <summary>The next target info of that order and handle, read up to the target's HP.</summary>
        private static NetworkMessage TargetInfo(TestClient client, byte order, ushort handle) =>
            Until(client, NETCOMMAND.NC_BAT_TARGETINFO_CMD, m => m.ReadByte() == order && m.ReadUInt16() == handle);

        /// <summary>Kills every mob around; the command works off the server's loop, so the admin stays until the bred mob is dead.</summary>
        private static void End(TestClient admin, ushort bred)
        {
            admin.Chat("&killallmob");
            // Waiting for the bred mob's kill message keeps the next test from starting while the
            // command is still being carried out.
            NextOf(admin, NETCOMMAND.NC_BAT_REALLYKILL_CMD, bred);
        }

        [Fact]
        public void TargetingAMobBringsItsHPOthersSeeItAndUntargetingEndsIt()
        {
            using (var fighter = new TestClient())
            using (var admin = new TestClient())
            {
                ToValley(admin, fighter);
                ushort kebing = Breed(admin, "Kebing", Kebing);
                var adminSeen = fighter.Expect(NETCOMMAND.NC_BRIEFINFO_CHARACTER_CMD);
                adminSeen.ReadByte();
                // Fighter takes the admin's handle from the brief info it received when the admin
                // came into view, after the byte skipped above, and targets the admin.
                fighter.Send(NETCOMMAND.NC_BAT_TARGETTING_REQ, m => m.Write(adminSeen.ReadUInt16()));
                fighter.Expect(NETCOMMAND.NC_BAT_TARGETINFO_CMD);

                admin.Send(NETCOMMAND.NC_BAT_TARGETTING_REQ, m => m.Write(kebing));
                // Order 0 is the admin's own target; the read after order and handle is the HP,
                // 1000 for a fresh Kebing.
                Assert.Equal(1000u, TargetInfo(admin, 0, kebing).ReadUInt32());
                // The fighter targets the admin, so it is told of the admin's target with order 1.
                TargetInfo(fighter, 1, kebing);

                admin.Send(NETCOMMAND.NC_BAT_UNTARGET_REQ);
                // After the admin untargets, the fighter's order-1 info names ushort.MaxValue as
                // the handle.
                TargetInfo(fighter, 1, ushort.MaxValue);
                End(admin, kebing);
            }
        }

        [Fact]
        public void AutoAttackHurtsTheMobAndTheMobHitsBack()
        {
            using (var admin = new TestClient())
            {
                ToValley(admin);
                ushort kebing = Breed(admin, "Kebing", Kebing);
                admin.Send(NETCOMMAND.NC_BAT_TARGETTING_REQ, m => m.Write(kebing));
                admin.Send(NETCOMMAND.NC_BAT_HIT_REQ);

                // Waits until the admin's target info shows HP below Kebing's 1000, that is, until
                // a hit has landed.
                Until(admin, NETCOMMAND.NC_BAT_TARGETINFO_CMD, m => m.ReadByte() == 0 && m.ReadUInt16() == kebing && m.ReadUInt32() < 1000);

                // the mob's own swings take the admin's HP
                var hit = Until(admin, NETCOMMAND.NC_BAT_SWING_DAMAGE_CMD, m =>
                {
                    ushort attacker = m.ReadUInt16();
                    m.ReadUInt32(); // the admin and the flags
                    return attacker == kebing && m.ReadUInt16() > 0;
                });
                // The last field, the admin's HP after the hit, is below 300.
                Assert.True(hit.ReadUInt32() < 300);
                End(admin, kebing);
            }
        }

        [Fact]
        public void SkillsCostSPHitTheirTargetOrPlacePoisonForTheirTimeAndAreRefusedToTheStunned()
        {
            using (var fighter = new TestClient())
            using (var admin = new TestClient())
            {
                ToValley(admin, fighter);
                ushort kebing = Breed(admin, "Kebing", Kebing);
                admin.Send(NETCOMMAND.NC_BAT_TARGETTING_REQ, m => m.Write(kebing));
                Cast(admin, 1001, kebing);
                admin.Expect(NETCOMMAND.NC_BAT_SKILLBASH_CAST_SUC_ACK);
                // SP left after the cast is 140; the field skill below leaves 125, so it cost 15.
                Assert.Equal(140u, admin.Expect(NETCOMMAND.NC_BAT_SPCHANGE_CMD).ReadUInt32());
                var damage = admin.Expect(NETCOMMAND.NC_BAT_SKILLBASH_HIT_DAMAGE_CMD);
                damage.ReadUInt32();
                // The byte after the first uint must be 1, and the handle after the following byte
                // must be the Kebing's.
                Assert.Equal(1, damage.ReadByte());
                damage.ReadByte();
                Assert.Equal(kebing, damage.ReadUInt16());

                // the poison (index 5) is set on the mob where others see it, takes its HP each second and ends after 5 seconds
                Until(fighter, NETCOMMAND.NC_BAT_ABSTATESET_CMD, m => m.ReadUInt16() == kebing && m.ReadUInt32() == 5);
                var started = DateTime.UtcNow;
                Until(fighter, NETCOMMAND.NC_BAT_ABSTATERESET_CMD, m => m.ReadUInt16() == kebing && m.ReadUInt32() == 5);
                // The 3-to-7-second window gives slack around the poison's 5 seconds, measured
                // between the set and reset messages the fighter sees.
                Assert.InRange((DateTime.UtcNow - started).TotalSeconds, 3, 7);

                // Skill 1002 is aimed at the point (200, 200) rather than at a handle.
                admin.Send(NETCOMMAND.NC_BAT_SKILLBASH_FLD_CAST_REQ, m => { m.Write((ushort)1002); m.Write(200u); m.Write(200u); });
                Assert.Equal(125u, admin.Expect(NETCOMMAND.NC_BAT_SPCHANGE_CMD).ReadUInt32());
                damage = admin.Expect(NETCOMMAND.NC_BAT_SKILLBASH_HIT_DAMAGE_CMD);
                damage.ReadUInt32();
                Assert.True(damage.ReadByte() >= 1);

                admin.Chat("&setabstate StaStun 1");
                Cast(admin, 1001, kebing);
                // Once the admin is stunned, the same skill is refused with reason 4033.
                Assert.Equal(4033, admin.Expect(NETCOMMAND.NC_BAT_SKILLBASH_CAST_FAIL_ACK).ReadUInt16());
                End(admin, kebing);
            }
        }

        [Fact]
        public void ASwingHitsTheTargetItWasAimedAtAndEachHitOfASkillIsReportedOnce()
        {
            using (var admin = new TestClient())
            {
                ToValley(admin);
                // The second breed passes first, since both Kebings appear at Admin's place and
                // only their handles tell them apart.
                ushort first = Breed(admin, "Kebing", Kebing), second = Breed(admin, "Kebing", Kebing, first);
                // &immortal keeps the admin alive through the mobs' swings while the test waits.
                admin.Chat("&immortal");
                admin.Send(NETCOMMAND.NC_BAT_TARGETTING_REQ, m => m.Write(first));
                admin.Send(NETCOMMAND.NC_BAT_HIT_REQ);
                // The start of the first swing, whose second field is the first mob's handle.
                Until(admin, NETCOMMAND.NC_BAT_SWING_START_CMD, m => { m.ReadUInt16(); return m.ReadUInt16() == first; });
                var aimed = DateTime.UtcNow;

                // the sword hits 0.1 s into the swing: the second mob, targeted meanwhile, is first hit by the next swing
                admin.Send(NETCOMMAND.NC_BAT_TARGETTING_REQ, m => m.Write(second));
                Until(admin, NETCOMMAND.NC_BAT_SWING_DAMAGE_CMD, m => { m.ReadUInt16(); return m.ReadUInt16() == second; });
                // More than 600 ms between the first swing's start and the first damage to the
                // second mob shows the swing already under way kept its target; only the next
                // swing hit the second mob.
                Assert.True((DateTime.UtcNow - aimed).TotalMilliseconds > 600);

                // Double Strike hits twice, each hit with its own result
                Cast(admin, 1005, second);
                // Double Strike, skill 1005, must give exactly two damage messages, each with the
                // byte 1.
                for (int hit = 0; hit < 2; hit++)
                {
                    var damage = admin.Expect(NETCOMMAND.NC_BAT_SKILLBASH_HIT_DAMAGE_CMD);
                    damage.ReadUInt32();
                    Assert.Equal(1, damage.ReadByte());
                }
                End(admin, second);
            }
        }

        [Fact]
        public void AKillInAPartyCountsForTheKillersTitles()
        {
            using (var fighter = new TestClient())
            using (var admin = new TestClient())
            {
                ToValley(admin, fighter);
                // Sent over WorldManagerLinks: a party created by Admin, then Fighter joining it;
                // names are 20-byte fields.
                WorldManagerLinks.Send(NETCOMMAND.NC_LOCAL_PARTY_CREATE_CMD, m => { m.Write("Admin", 20); m.Write((byte)1); m.Write((byte)1); });
                WorldManagerLinks.Send(NETCOMMAND.NC_LOCAL_PARTY_MEMBER_JOIN_CMD, m => { m.Write("Admin", 20); m.Write("Fighter", 20); m.Write((byte)1); m.Write((byte)1); });
                fighter.Expect(NETCOMMAND.NC_PARTY_MEMBERINFORM_CMD);

                ushort kebing = Breed(admin, "Kebing", Kebing);
                // 2000 damage per hit is more than Kebing's 1000 HP, so one hit kills it.
                admin.Chat("&staticdamage 2000");
                admin.Send(NETCOMMAND.NC_BAT_TARGETTING_REQ, m => m.Write(kebing));
                admin.Send(NETCOMMAND.NC_BAT_HIT_REQ);
                // Fighter, who never hit, gets experience as a party member.
                fighter.Expect(NETCOMMAND.NC_BAT_EXPGAIN_CMD);
                // Polls until character number 1 has a title count of 1, since the write need not
                // be done when the message arrives.
                NetworkingTests.WaitFor(() => Convert.ToInt32(ZoneFixture.Query("SELECT nValue0 FROM tCharTitle WHERE nCharNo = 1 AND nType = 1")) == 1);
                // Fighter leaves the party at the end. No End call is needed, because the Kebing
                // is already dead.
                WorldManagerLinks.Send(NETCOMMAND.NC_LOCAL_PARTY_MEMBER_LEAVE_CMD, m => m.Write("Fighter", 20));
                WorldManagerLinks.Handled(fighter, "Fighter");
            }
        }

        [Fact]
        public void AMobKilledGivesExperienceLevelsUpDropsAndComesBackAndAMobKillsACharacterThatComesBack()
        {
            using (var admin = new TestClient())
            {
                ToValley(admin);
                ushort kebing = Breed(admin, "Kebing", Kebing);
                admin.Chat("&staticdamage 2000");
                admin.Send(NETCOMMAND.NC_BAT_TARGETTING_REQ, m => m.Write(kebing));
                admin.Send(NETCOMMAND.NC_BAT_HIT_REQ);

                // Kebing (level 5, 12000 EXP) gives level 10 half of it: level 11, saved
                Assert.Equal(6000u, admin.Expect(NETCOMMAND.NC_BAT_EXPGAIN_CMD).ReadUInt32());
                Assert.Equal(11, admin.Expect(NETCOMMAND.NC_BAT_LEVELUP_CMD).ReadByte());
                Assert.InRange(DropOf(admin, kebing), 3, 4); // a potion of its drop group
                // Polled for the same reason: saving need not be finished when the level-up
                // message arrives.
                NetworkingTests.WaitFor(() => Convert.ToInt32(ZoneFixture.Query("SELECT nLevel FROM tCharacter WHERE sID = 'Admin'")) == 11);

                // a character killed by a mob loses a tenth of its EXP above its level's, and comes back on its next login
                admin.Chat("&staticdamage 0");
                // The admin now deals no damage and has 1 HP, so the new Kebing's swing kills it.
                admin.Chat("&sethp 1");
                kebing = Breed(admin, "Kebing", Kebing);
                admin.Send(NETCOMMAND.NC_BAT_TARGETTING_REQ, m => m.Write(kebing));
                admin.Send(NETCOMMAND.NC_BAT_HIT_REQ);
                admin.Expect(NETCOMMAND.NC_CHAR_DEADMENU_CMD);
                // 100 EXP is lost, so the saved EXP goes from 6000 to 5900.
                Assert.Equal(100u, admin.Expect(NETCOMMAND.NC_BAT_EXPLOST_CMD).ReadUInt32());
                NetworkingTests.WaitFor(() => Convert.ToInt32(ZoneFixture.Query("SELECT nExp FROM tCharacter WHERE sID = 'Admin'")) == 5900);

                // the valley's own Kebing comes back from its regen after it is killed (by the dead admin's command)
                admin.Chat("&killallmob");
                // Waits up to 30 seconds, twice the default, for the regen.
                Appears(admin, Kebing, 30000);
            }
            using (var admin = new TestClient())
            {
                // A new connection logs Admin in again; HP above 0 shows the dead character came
                // back.
                admin.Login("Admin", 1);
                Assert.True(admin.Expect(NETCOMMAND.NC_BAT_HPCHANGE_CMD).ReadUInt32() > 0);
            }
        }

        [Fact]
        public void GatheringGivesTheObjectsItemUnlessCancelledOrOutOfReach()
        {
            using (var fighter = new TestClient())
            using (var admin = new TestClient())
            {
                ToValley(admin, fighter);
                ushort herb = Breed(admin, "Herb", Herb);

                // 60000 is a handle given to no object here, so it is refused with 2818; the
                // herb's handle is accepted with 2817.
                admin.Send(NETCOMMAND.NC_ACT_GATHERSTART_REQ, m => m.Write((ushort)60000));
                var refused = admin.Expect(NETCOMMAND.NC_ACT_GATHERSTART_ACK);
                refused.ReadUInt32();
                Assert.Equal(2818, refused.ReadUInt16());

                admin.Send(NETCOMMAND.NC_ACT_GATHERSTART_REQ, m => m.Write(herb));
                var start = admin.Expect(NETCOMMAND.NC_ACT_GATHERSTART_ACK);
                start.ReadUInt32();
                Assert.Equal(2817, start.ReadUInt16());
                admin.Send(NETCOMMAND.NC_ACT_GATHERCANCEL_CMD);
                fighter.Expect(NETCOMMAND.NC_ACT_SOMEONEGATHERCANCEL_CMD);
                // After the cancel, the fighter is told of it and no completion reaches the admin
                // within 3 seconds.
                Assert.Null(admin.Next(NETCOMMAND.NC_ACT_GATHERCOMPLETE_ACK, 3000));

                // started again: the cancelled gather's 7 seconds end meanwhile and complete nothing
                admin.Send(NETCOMMAND.NC_ACT_GATHERSTART_REQ, m => m.Write(herb));
                admin.Expect(NETCOMMAND.NC_ACT_GATHERSTART_ACK);
                // Worked timing: the first gather starts at about t and is cancelled. After the
                // 3-second wait, the second starts near t + 3, and this 5-second wait runs past t
                // + 7, when the cancelled gather's 7 seconds end.
                Assert.Null(admin.Next(NETCOMMAND.NC_ACT_GATHERCOMPLETE_ACK, 5000));
                // The completion request is answered with 2817 and the herb's handle.
                admin.Send(NETCOMMAND.NC_ACT_GATHERCOMPLETE_REQ);
                var done = admin.Expect(NETCOMMAND.NC_ACT_GATHERCOMPLETE_ACK);
                Assert.Equal(2817, done.ReadUInt16());
                Assert.Equal(herb, done.ReadUInt16());
                // The herb's drop, item 50, is also seen by the fighter.
                Assert.Equal(50, DropOf(fighter, herb));
            }
        }

        [Fact]
        public void ChoosingAProductionSkillIsAnsweredAndAnotherSkillIsRefused()
        {
            using (var admin = new TestClient())
            {
                // Needs only a logged-in character, so no move to the valley.
                admin.Login("Admin", 1);
                admin.Send(NETCOMMAND.NC_SKILL_PRODUCTFIELD_REQ, m => m.Write((ushort)1003));
                var chosen = admin.Expect(NETCOMMAND.NC_SKILL_PRODUCTFIELD_ACK);
                // The answer repeats the chosen skill with 2817; asking for 1001 afterwards is
                // refused with 2834.
                Assert.Equal(1003, chosen.ReadUInt16());
                Assert.Equal(2817, chosen.ReadUInt16());
                admin.Send(NETCOMMAND.NC_SKILL_PRODUCTFIELD_REQ, m => m.Write((ushort)1001));
                var refused = admin.Expect(NETCOMMAND.NC_SKILL_PRODUCTFIELD_ACK);
                refused.ReadUInt16();
                Assert.Equal(2834, refused.ReadUInt16());
            }
            // Fighter has Potion Production, as many production skills as it may: another is refused
            using (var fighter = new TestClient())
            {
                fighter.Login("Fighter", 2);
                fighter.Send(NETCOMMAND.NC_SKILL_PRODUCTFIELD_REQ, m => m.Write((ushort)1004));
                var full = fighter.Expect(NETCOMMAND.NC_SKILL_PRODUCTFIELD_ACK);
                full.ReadUInt16();
                // Fighter's request is refused with 2836, a different reason from the admin's
                // refusal.
                Assert.Equal(2836, full.ReadUInt16());
            }
        }
    }

    /// <summary>The rules the battle jobs rest on.</summary>
    public class BattleRulesTests
    {
        /// <summary>
        /// Each mob gets its own new map instance at (0, 0), so mobs built here share no map.
        /// </summary>
        private static MobInstance Mob(byte level = 1) =>
            new MobInstance(new Mob()) { Level = level, Position = new Position(new MapInstance(new Map { IndxName = "RouVal01", Sight = 500 }), 0, 0, 0) };

        [Fact]
        public void DamageGrowsWithLevelAndFallsWithDefenceAndHitsFollowAimAndEvasion()
        {
            var attacker = Mob(9);
            var target = Mob(9);
            // Minimum equal to maximum leaves no range for a roll, so the damage is exact.
            attacker.Stats.CurrentMinDmg = attacker.Stats.CurrentMaxDmg = 100;
            target.Stats.CurrentDef = 15;
            target.Stats.CurrentEND = 5;
            Assert.Equal(50, BattleService.CalculateBashDamage(attacker, target));
            attacker.Stats.CriticalMinDmg = attacker.Stats.CriticalMaxDmg = 100;
            // A critical hit uses the critical range, which is also fixed at 100.
            Assert.Equal(100, BattleService.CalculateBashDamage(attacker, target, true));
            target.Stats.CurrentShield = 20;
            // Adding a shield of 20 takes the damage from 50 to 25.
            Assert.Equal(25, BattleService.CalculateBashDamage(attacker, target));

            // a skill adds its own damage; magic meets magic defence and spirit; no defence counts as 1
            var skill = new ActiveSkillInstance(new ActiveSkill());
            skill.Stats.CurrentMinDmg = skill.Stats.CurrentMaxDmg = 60;
            skill.Stats.CurrentMinMDmg = skill.Stats.CurrentMaxMDmg = 30;
            // The skill's fixed 60 physical and 30 magic damage give 80 physical and 300 magical
            // on this target, which has no magic defence or spirit set.
            Assert.Equal(80, BattleService.CalculateSkillDamage(attacker, target, skill, HitType.Physical));
            Assert.Equal(300, BattleService.CalculateSkillDamage(attacker, target, skill, HitType.Magical));

            target.Stats.CurrentEvasion = 10;
            attacker.Stats.CurrentAim = 0;
            // Aim 0 against evasion 10 misses and aim 20 hits. A skill with PyHitRate 1000 lets a
            // physical hit land but not a magical one.
            Assert.False(BattleService.HitRate(attacker, target, HitType.Physical));
            attacker.Stats.CurrentAim = 20;
            Assert.True(BattleService.HitRate(attacker, target, HitType.Physical));
            Assert.True(BattleService.HitRate(attacker, target, HitType.Physical, new ActiveSkill { PyHitRate = 1000 }));
            Assert.False(BattleService.HitRate(attacker, target, HitType.Magical, new ActiveSkill { PyHitRate = 1000 }));
        }

        [Fact]
        public void AnAbStateKeepsItsTimeTicksAndEndsAndOnlyAStrongerOneReplacesIt()
        {
            // Two strengths: strength 1 lasts 3000 ms and takes 10 HP a tick, strength 2 lasts
            // 6000 ms and takes 20.
            var poison = new AbState { ID = 3, IndxName = "StaPoison", Index = (ABSTATEINDEX)5 };
            for (int strength = 1; strength <= 2; strength++)
            {
                var sub = new SubAbState { Strength = strength, KeepTime = 3000 * (uint)strength };
                sub.TickHP.Exists = true;
                sub.TickHP.Value = -10 * strength;
                poison.SubAbStates.Add(strength, sub);
            }
            // Replaces the static table of states, looked up by the name "StaPoison" below.
            Program.AbState = new FastConcurrentDictionary<string, AbState> { ["StaPoison"] = poison };
            var mob = Mob();
            // The mob's max HP comes from its template, here 1000, and its current HP starts full.
            mob.Mob.Stats.BaseMaxHP = mob.Stats.CurrentHP = 1000;

            var state = AbStateService.Set(mob, mob, "StaPoison", 2);
            Assert.Equal(6000, state.KeepTime);
            // Setting a weaker strength returns the state already there and keeps strength 2.
            Assert.Same(state, AbStateService.Set(mob, mob, "StaPoison", 1));
            Assert.Equal(2, state.Strength);

            long now = Time.Milliseconds();
            var engine = new AbStateEngine();
            for (int second = 1; second <= 6; second++)
                engine.Main(now + 1000 * second);
            Assert.Equal(1000 - 5 * 20, mob.Stats.CurrentHP);
            Assert.Empty(mob.AbStates);
        }

        [Fact]
        public void AMobWithNowhereToRoamStaysWhereItIs()
        {
            var mob = Mob();
            // A 1-by-1 block grid of one byte with all bits set; the mob's X staying at 0 is the
            // outcome expected.
            mob.Position.Map.Map.BlockInfo = new BlockInfo { ShortWidth = 1, Height = 1, MoveBlockBytes = new byte[] { 0xFF } };
            mob.Mob.Stats.BaseWalkSpeed = 30;
            mob.DetectRange = 100;
            mob.VisibleObjects.Add(new Character());
            var ai = new MobAI();
            ai.Init(mob);
            long now = Time.Milliseconds();
            // 40 AI steps 20 simulated seconds apart, run on another task so that a step that
            // never returns fails the wait after 10 seconds instead of hanging the run.
            var roaming = Task.Run(() => { for (int i = 1; i <= 40; i++) ai.Main(now + 20000 * i); });
            Assert.True(roaming.Wait(10000));
            Assert.Equal(0, mob.Position.X);
        }

        [Fact]
        public void AnItemActionOnAnAttackFiresOnlyOnSuchAnAttack()
        {
            var me = new Character { MiniHouse = new global::REDLib.MiniHouse.MiniHouseInstance(new global::REDLib.MiniHouse.MiniHouse()), Position = new Position(new MapInstance(new Map { IndxName = "RouVal01", Sight = 500 }), 0, 0, 0), Target = Mob() };
            me.Stats.CurrentHP = 100;
            me.Stats.CurrentMaxHP = 1000;
            var action = new ItemAction
            {
                Condition = new ItemActionCondition
                {
                    SubjectTarget = ActionTargetType.TargetType, SubjectTargetValue = (uint)TargetType.Me,
                    ObjectTarget = ActionTargetType.TargetType, ObjectTargetValue = (uint)TargetType.Me,
                    ConditionActivity = ActionActivityType.AttackType, ConditionActivityValue = (uint)AttackType.Normal,
                    ActivityRate = 1000, Range = 100
                },
                Effect = new ItemActionEffect
                {
                    EffectTarget = ActionTargetType.TargetType, EffectTargetValue = (uint)TargetType.Me,
                    EffectActivity = ActionActivityType.HpChange, EffectActivityValue = (uint)RecoverType.HpUp, Value = 50
                }
            };

            // Without a hit result the attack condition is not met and HP stays at 100.
            ItemActionService.Check(action, me);
            Assert.Equal(100, me.Stats.CurrentHP);
            // A normal attack by me on my target meets the condition, and the effect adds 50 HP.
            ItemActionService.Check(action, me, new HitResult { Attacker = me, Defender = me.Target, AttackType = AttackType.Normal });
            Assert.Equal(150, me.Stats.CurrentHP);
        }

        [Fact]
        public void AMobDropsWhatItsTableRollsTimesTheKillersDropRate()
        {
            var potions = new ItemDropGroup { IndxName = "PotionGroup", MinQtty = 2, MaxQtty = 5 };
            potions.Items.Add(new Item { ID = 3, IndxName = "HPPotion", MaxLot = 99 });
            var never = new ItemDropGroup { IndxName = "Never", MinQtty = 1, MaxQtty = 1 };
            never.Items.Add(new Item { ID = 4, IndxName = "SPPotion", MaxLot = 99 });
            var mob = Mob();
            // Rate 100 for the potion group and 0 for the never group, so Refresh gives a single
            // drop of item 3 with a lot from 2 to 5.
            mob.Mob.ItemDropTable.DropItems.Add(new TableDropItem { DropGroup = potions, DropRate = 100 });
            mob.Mob.ItemDropTable.DropItems.Add(new TableDropItem { DropGroup = never, DropRate = 0 });

            DropService.Refresh(mob);
            var drop = Assert.Single(mob.ItemsToDrop);
            Assert.Equal(3, drop.Item.ID);
            Assert.InRange(drop.Lot, 2, 5);
            bool most = false;
            // Rerolls up to 200 times until a lot of 5 appears, showing MaxQtty itself can drop;
            // ItemsToDrop[0] is the single drop each time.
            for (int roll = 0; roll < 200 && !most; roll++)
            {
                DropService.Refresh(mob);
                most = mob.ItemsToDrop[0].Lot == 5;
            }
            Assert.True(most); // the group's maximum drops too

            // A drop rate of 0 from the killer gives no drops at all.
            DropService.Refresh(mob, 0);
            Assert.Empty(mob.ItemsToDrop);
        }
    }
}
