/*
 * Drives map scripts end to end and by rule. ScriptTests logs test clients into the running zone
 * and follows, packet by packet, what each map's Lua or C# script sends as its event unfolds. Each
 * Expect passes over and drops other commands, so the asserted commands must arrive in the order
 * listed. ScriptRuleTests builds maps and mobs in memory and calls the script objects directly.
 * Lua functions are reached through a temporary script file added to ScriptEngine's static list,
 * and C# interrupts through a CSScript subclass that counts its callbacks.
 */
using System.IO;
using REDLib.GameObjects;
using REDLib.GameObjects.Mobs;
using REDLib.Mathematics;
using REDLib.Networking.Messages;
using REDLib.Platform;
using REDLib.World;
using Xunit;
using ZoneServer.Engines;
using ZoneServer.Scripting;

namespace ZoneServer.Tests.Zone
{
    /// <summary>
    /// Shares the "zone clients" collection with the trade tests, so xUnit runs these one at a time
    /// alongside the other tests of that collection.
    /// </summary>
    [Collection("zone clients")]
    public class ScriptTests
    {
        /// <summary>
        /// xUnit builds the class anew for each test, so ZoneFixture.Reseed runs before every test
        /// here.
        /// </summary>
        public ScriptTests() => ZoneFixture.Reseed();

        /// <summary>
        /// A notice's text is prefixed by its length in one byte; reading that byte first gives
        /// ReadString its count.
        /// </summary>
        private static string Notice(NetworkMessage notice) => notice.ReadString(notice.ReadByte());

        [Fact]
        public void TheValleysLuaScriptRunsItsTrialForAPlayerAtTheShrine()
        {
            using (var ranger = new TestClient())
            {
                ranger.Login("Ranger", 5);
                Assert.Equal("Ranger has come to the shrine: the valley's trial begins.", Notice(ranger.Expect(NETCOMMAND.NC_ACT_NOTICE_CMD)));
                // The script message carries its name in a fixed 32-byte field.
                Assert.Equal("ValleyTrial", ranger.Expect(NETCOMMAND.NC_SCENARIO_SCRIPTMESSAGE_CMD).ReadString(32));
                Assert.Equal(30u, ranger.Expect(NETCOMMAND.NC_SCENARIO_TIMER_CMD).ReadUInt32());
                ranger.Expect(NETCOMMAND.NC_MISC_RESTMINUTE_CMD);
                // The slime's and the door's handles are kept so the later kill and door packets
                // can be matched against them.
                ushort slime = ranger.Expect(NETCOMMAND.NC_BRIEFINFO_REGENMOB_CMD).ReadUInt16();
                ushort door = ranger.Expect(NETCOMMAND.NC_BRIEFINFO_BUILDDOOR_CMD).ReadUInt16();

                // a second later: the door opens, the blessing ends, the player is healed (100 to 150) and the slime dies
                var open = ranger.Expect(NETCOMMAND.NC_BRIEFINFO_DOOR_CMD);
                // A byte precedes the door's handle and is read only to reach the handle.
                open.ReadByte();
                Assert.Equal(door, open.ReadUInt16());
                ranger.Expect(NETCOMMAND.NC_BAT_ABSTATERESET_CMD);
                // HP is reported as the new total, 150, not as the 50 gained.
                Assert.Equal(150u, ranger.Expect(NETCOMMAND.NC_BAT_HPCHANGE_CMD).ReadUInt32());
                Assert.Equal(slime, ranger.Expect(NETCOMMAND.NC_BAT_REALLYKILL_CMD).ReadUInt16());

                // linked behind the door, and from there with everyone in the valley to Rou
                var inside = ranger.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD);
                // LINKSAME gives the map number as a ushort, then x and y as ints: here map 2 at
                // 800, 900. The ushort widens, so all three fit one int array.
                Assert.Equal(new[] { 2, 800, 900 }, new[] { inside.ReadUInt16(), inside.ReadInt32(), inside.ReadInt32() });
                // The end notice and the link to Rou are awaited only after this completion is
                // sent on the new map.
                ranger.Send(NETCOMMAND.NC_MAP_LOGINCOMPLETE_CMD);
                Assert.Equal("The valley's trial is over.", Notice(ranger.Expect(NETCOMMAND.NC_ACT_NOTICE_CMD)));
                var town = ranger.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD);
                Assert.Equal(new[] { 1, 500, 510 }, new[] { town.ReadUInt16(), town.ReadInt32(), town.ReadInt32() });
            }
        }

        [Fact]
        public void TheTownsCSharpScriptRunsItsEventForAPlayerInTheOldSquare()
        {
            using (var pilgrim = new TestClient())
            {
                pilgrim.Login("Pilgrim", 6);
                Assert.Equal("A pilgrim has come to the old square.", Notice(pilgrim.Expect(NETCOMMAND.NC_ACT_NOTICE_CMD)));
                Assert.Equal("Welcome to the old square.", Notice(pilgrim.Expect(NETCOMMAND.NC_ACT_NOTICE_CMD)));
                Assert.Equal(60u, pilgrim.Expect(NETCOMMAND.NC_SCENARIO_TIMER_CMD).ReadUInt32());
                pilgrim.Expect(NETCOMMAND.NC_ACT_SOMEONECHAT_CMD);
                pilgrim.Expect(NETCOMMAND.NC_BRIEFINFO_EFFECTBLAST_CMD);
                ushort gate = pilgrim.Expect(NETCOMMAND.NC_BRIEFINFO_BUILDDOOR_CMD).ReadUInt16();
                ushort slime = pilgrim.Expect(NETCOMMAND.NC_BRIEFINFO_REGENMOB_CMD).ReadUInt16();
                // The slime's run is matched by its handle, the first field of the move packet.
                Assert.Equal(slime, pilgrim.Expect(NETCOMMAND.NC_ACT_SOMEONEMOVERUN_CMD).ReadUInt16());

                // the gate opens and the pilgrim goes through it
                var open = pilgrim.Expect(NETCOMMAND.NC_BRIEFINFO_DOOR_CMD);
                open.ReadByte();
                Assert.Equal(gate, open.ReadUInt16());
                var through = pilgrim.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD);
                Assert.Equal(new[] { 1, 320, 300 }, new[] { through.ReadUInt16(), through.ReadInt32(), through.ReadInt32() });
                pilgrim.Send(NETCOMMAND.NC_MAP_LOGINCOMPLETE_CMD);
                Assert.Equal("You pass through the square's gate.", Notice(pilgrim.Expect(NETCOMMAND.NC_ACT_NOTICE_CMD)));

                // the blessing ends and the slime vanishes; its death resumes the paused loop, which ends the event
                pilgrim.Expect(NETCOMMAND.NC_BAT_ABSTATERESET_CMD);
                Assert.Equal(slime, pilgrim.Expect(NETCOMMAND.NC_BAT_REALLYKILL_CMD).ReadUInt16());
                Assert.Equal("The square's slime is gone.", Notice(pilgrim.Expect(NETCOMMAND.NC_ACT_NOTICE_CMD)));
                // The event's completion packet comes between the slime's notice and the closing
                // notice.
                pilgrim.Expect(NETCOMMAND.NC_KQ_COMPLETE_CMD);
                Assert.Equal("The old square closes.", Notice(pilgrim.Expect(NETCOMMAND.NC_ACT_NOTICE_CMD)));
                var plaza = pilgrim.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD);
                Assert.Equal(new[] { 1, 500, 510 }, new[] { plaza.ReadUInt16(), plaza.ReadInt32(), plaza.ReadInt32() });
            }
        }

        [Fact]
        public void TheKingdomArenasLuaScriptTimesStrikesAndEndsItsQuest()
        {
            using (var fighter = new TestClient())
            {
                // Sent as the world manager, before Fighter logs in: KQRou in a 12-byte field,
                // Fighter's name in a 20-byte field, and a final byte 1, the same value the team
                // type packet later carries.
                WorldManagerLinks.Send(NETCOMMAND.NC_KQ_W2Z_MAKE_REQ, m => { m.Write("KQRou", 12); m.Write(8); m.Write((ushort)1); m.Write("Fighter", 20); m.Write((byte)1); });
                fighter.Login("Fighter", 2);
                fighter.Expect(NETCOMMAND.NC_BAT_LPCHANGE_CMD);
                // The world manager's link answer sends Fighter to KQRou at 300, 300; the zone
                // answers with LINKSAME to map 30.
                WorldManagerLinks.Send(NETCOMMAND.NC_LOCAL_MAP_LINK_ACK, m => { m.Write((ushort)0); m.Write("Fighter", 20); m.Write("KQRou", 12); m.Write(8); m.Write(300); m.Write(300); m.Write(0); m.Write((byte)1); });
                Assert.Equal(30, fighter.Expect(NETCOMMAND.NC_MAP_LINKSAME_CMD).ReadUInt16());
                fighter.Send(NETCOMMAND.NC_MAP_LOGINCOMPLETE_CMD);
                Assert.Equal(1, fighter.Expect(NETCOMMAND.NC_KQ_TEAM_TYPE_CMD).ReadByte());

                // the quest's 30 minutes, and the arena's slime strikes the fighter
                var timer = fighter.Expect(NETCOMMAND.NC_MISC_RESTMINUTE_CMD);
                // 1800 seconds is the quest's 30 minutes (30 × 60); the leading byte 1 is read
                // together with it.
                Assert.Equal(new[] { 1, 1800 }, new[] { (int)timer.ReadByte(), timer.ReadUInt16() });
                ushort slime = fighter.Expect(NETCOMMAND.NC_BRIEFINFO_REGENMOB_CMD).ReadUInt16();
                var damage = fighter.Expect(NETCOMMAND.NC_BAT_SKILLBASH_HIT_DAMAGE_CMD);
                // The first ushort of the damage packet is skipped; the second is the slime's
                // handle.
                damage.ReadUInt16();
                Assert.Equal(slime, damage.ReadUInt16());

                // three seconds later the timer goes and the quest ends: the fighter is in no team
                timer = fighter.Expect(NETCOMMAND.NC_MISC_RESTMINUTE_CMD);
                Assert.Equal(new[] { 0, 0 }, new[] { (int)timer.ReadByte(), timer.ReadUInt16() });
                // After the quest ends, the team type changes from 1 to 2.
                Assert.Equal(2, fighter.Expect(NETCOMMAND.NC_KQ_TEAM_TYPE_CMD).ReadByte());
            }
        }
    }

    public class ScriptRuleTests
    {
        private static MapInstance NewMap() => new MapInstance(new Map { IndxName = "Test", Sight = 500 });

        private static MobInstance AddMob(MapInstance map, string indxName, int handle)
        {
            var mob = new MobInstance(new Mob { IndxName = indxName }) { Handle = handle, Position = new Position(map, 10, 20, 0) };
            // Each mob starts at 40 of 100 HP at 10, 20, so a heal of 50 reaches 90, and its HP is
            // 0.4 of the maximum.
            mob.Stats.CurrentMaxHP = 100;
            mob.Stats.CurrentHP = 40;
            // Only these mobs are added to the map; handle 999 is on no map, so the Lua calls on
            // it find nothing.
            map.ActiveObjects.Add(mob);
            return mob;
        }

        [Fact]
        public void LuaFunctionsTakeLuasArgumentsAndDoNothingForAHandleOnNoMap()
        {
            // The script is written to a temp folder on each run; File.WriteAllText overwrites an
            // older Rules.lua there.
            string dir = Path.Combine(Path.GetTempPath(), "luarules");
            Directory.CreateDirectory(dir);
            // Probe registers the field and AI functions, exercises each call on handle 999, and
            // returns what the reads give. State reports what Main, Enter and Login recorded.
            File.WriteAllText(Path.Combine(dir, "Rules.lua"), @"
Turns, Entered, LoggedIn = 0, 0, nil
function Main(Field) Turns = Turns + 1 end
function Enter(Handle, Field) Entered = Handle end
function Login(Field, Player) LoggedIn = Player end
function Probe(Mob)
    cFieldScriptFunc(nil, 'MapLogin', 'Login')
    cAIScriptFunc(Mob, 'Entrance', 'Enter')
    cHeal(Mob, 50)
    cHeal(999, 50)
    cKillObject(999)
    cSetAbstate(999, 'StaImmortal', 1, 1000)
    cLinkTo(999, 'Rou', 1, 1)
    local x, y = cObjectLocate(Mob)
    local near = { cNearObjectList(999, 100, 2) }
    return cObjectHP(Mob), x, y, cDistanceSquar(0, 0, 3, 4), cGetPlayerName(999), cIsObjectDead(999), #near, near[1]
end
function State() return Turns, Entered, LoggedIn end");
            var map = NewMap();
            AddMob(map, "Slime", 7);
            var script = new LuaScript(Path.Combine(dir, "Rules.lua")) { Map = map };
            // ScriptEngine.LuaScripts is a static list; the finally block takes the script out
            // again so it does not remain for other tests.
            ScriptEngine.LuaScripts.Add(script);
            try
            {
                // Lua integers come back as long and coordinates as double. The heal gives 40 + 50
                // = 90, the locate gives 10, 20, and the squared distance is 3² + 4² = 25. For
                // handle 999 the name is nil, dead is 1, and the near list has 20 entries with 0
                // first.
                Assert.Equal(new object[] { 90L, 10.0, 20.0, 25L, null, 1L, 20L, 0L }, script["Probe"].Call(7));

                // each engine turn calls Main and the AI functions of the script's objects; a map login calls the field's function
                new ScriptEngine().Main(0);
                // The 9 is passed as the player to the function registered for MapLogin.
                script.CallFieldFunction("MapLogin", 9);
                Assert.Equal(new object[] { 1L, 7L, 9L }, script["State"].Call());
            }
            finally
            {
                ScriptEngine.LuaScripts.Remove(script);
            }
        }

        /// <summary>
        /// Each callback only counts, so the assertions show how often the engine called it.
        /// </summary>
        private class InterruptScript : CSScript
        {
            public int Turns, TimeOuts, HPLows, Deaths, Eliminations;
            public override void main(long now) => Turns++;
            public void OnTimeOut() => TimeOuts++;
            public void OnHPLow() => HPLows++;
            public void OnDead() => Deaths++;
            public void OnEliminate() => Eliminations++;
        }

        [Fact]
        public void InterruptsRunOnceWhileTheLoopIsPaused()
        {
            var map = NewMap();
            var script = new InterruptScript();
            // The host holds the map and points back to the script.
            script.Host = new CSScriptFile(Path.Combine(Path.GetTempPath(), "none.cs")) { Map = map, Script = script };
            var slime = AddMob(map, "Slime", 7);
            script.Objects.Add(slime);
            script.Objects.Add(AddMob(map, "Slime", 8));

            // With a limit of 0 and a now read after it plus 1 ms, the time-out is due by the
            // first Main.
            script.TimeLimit(0);
            script.InterruptSet(InterruptType.TimeOut, true, "OnTimeOut");
            // Slime 7 is at 40 of 100, which is 0.4 of its maximum, under the 0.5 given.
            script.InterruptSet(InterruptType.HPLow, true, "OnHPLow", slime, 0.5);
            // Both mobs carry the IndxName "Slime" given here.
            script.InterruptSet(InterruptType.DeadIndex, true, "OnDead", "Slime");
            script.InterruptSet(InterruptType.PlayerEliminate, true, "OnEliminate", slime);
            // Pausing before any Main keeps main from running, so Turns stays 0 through the next
            // three calls.
            script.PauseLoop();
            long now = Time.Milliseconds() + 1;
            script.Main(now);
            // Every object is marked dead between the first and second Main; the third call shows
            // that the death interrupts do not fire again.
            script.Objects.ForEach(o => o.IsDead = true);
            script.Main(now);
            script.Main(now);
            // the loop stayed paused; each interrupt fires once, for however many of its mobs are dead
            Assert.Equal(new[] { 0, 1, 1, 1, 1 }, new[] { script.Turns, script.TimeOuts, script.HPLows, script.Deaths, script.Eliminations });

            script.ResumeLoop();
            // Clearing removes the interrupts, so this last call only adds a turn.
            script.InterruptClear();
            script.Main(now);
            Assert.Equal(new[] { 1, 1, 1, 1, 1 }, new[] { script.Turns, script.TimeOuts, script.HPLows, script.Deaths, script.Eliminations });
        }
    }
}
