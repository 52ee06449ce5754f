/*
 * Hosts one NLua interpreter for a map's scenario scripts and exposes a set of public C# methods
 * to it as Lua globals, so the scripts can query and drive objects on the map. The constructor
 * creates the interpreter, registers each c-prefixed method by name through reflection, extends
 * the module search path, then runs every file in the script's directory. Scripts refer to game
 * objects by numeric handles, which each method turns back into objects with MapService.FindObject
 * against Map. Most methods then either send a protocol message to one character or broadcast it
 * to the map. Mobs and doors spawned by scripts, and objects given AI functions, are wrapped in
 * ScriptObject and recorded both in Objects and in the engine-wide ScriptEngine.ScriptObjects. Map
 * is a settable property that the constructor does not assign, and the map argument that Lua
 * passes in is ignored in favour of it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Doors;
using REDLib.GameObjects.Effects;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Mobs;
using REDLib.GameObjects.NPC;
using REDLib.Mathematics;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Action;
using REDLib.Networking.Messages.Structures.Battle;
using REDLib.Networking.Messages.Structures.BriefInfo;
using REDLib.Networking.Messages.Structures.Guild;
using REDLib.Networking.Messages.Structures.KQ;
using REDLib.Networking.Messages.Structures.Misc;
using REDLib.Networking.Messages.Structures.Scenario;
using REDLib.Networking.Messages.Structures.Skill;
using REDLib.Platform;
using REDLib.Quests;
using REDLib.Scenario;
using REDLib.Skills;
using REDLib.World;
using REDLib.Extensions;
using NLua;
using ZoneServer.Engines;
using ZoneServer.Services;

namespace ZoneServer.Scripting
{
    public class LuaScript
    {
        /// <summary>
        /// The interpreter that owns this script's global state; every registered function is bound
        /// to this LuaScript instance, so each instance has its own separate set of Lua globals.
        /// </summary>
        private readonly Lua Script;
        /// <summary>
        /// Map instance that every c-function uses to resolve handles and to broadcast messages.
        /// </summary>
        public MapInstance Map { get; set; }
        /// <summary> Gets the function with the provided name. </summary>
        public LuaFunction this[string funcName] => Script[funcName] as LuaFunction;
        /// <summary> The script's handle. </summary>
        public object Handle { get; set; }
        /// <summary> A list of this luascript's objects. </summary>
        public FastList<ScriptObject> Objects { get; set; }
        private string FieldScript { get; set; }
        /// <summary>
        /// Maps an action name to the Lua function that cFieldScriptFunc chose for it, and
        /// CallFieldFunction looks functions up here. Registering the same action again replaces
        /// the earlier entry, and the stored value is null when no global function had the given
        /// name.
        /// </summary>
        private readonly FastDictionary<string, LuaFunction> FieldFunctions = new FastDictionary<string, LuaFunction>();

        /// <summary>
        /// Throws FileNotFoundException when path does not exist. Otherwise path only locates the
        /// directory, and every file in that directory is then run, including path itself.
        /// </summary>
        public LuaScript(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("Specified file not found.", path);

            Handle = new object();
            Objects = new FastList<ScriptObject>();

            Script = new Lua();
            // Lets Lua code use the import function to reach .NET namespaces and types.
            Script.LoadCLRPackage();

            // Registration has to come before the files run, so that top-level code in the scripts
            // can already call the c-functions.
            RegisterFunctions();
            // Puts the server's LuaScript folder in front of the existing search path, so require
            // "X" looks for {ShinePath}/LuaScript/X.lua before any other location.
            Script.DoString($"package.path = '{Program.ShinePath}/LuaScript/?.lua;' .. package.path", "chunk");

            // Runs every file in the directory whatever its extension, and does not look in
            // subfolders. No try block surrounds this loop, so an error raised by any file escapes
            // the constructor.
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(path)))
                Script.DoFile(file);
        }

        /// <summary> Calls a registered luafunction. </summary>
        /// <param name="function"> The function to call. </param>
        /// <param name="args"> The args to pass into the function. </param>
        public void Call(LuaFunction function, params object[] args)
        {    
            // A null function makes this call do nothing. Errors thrown by the Lua function reach
            // the caller, unlike the name-based overload below, which logs them.
            function?.Call(args);
        }

        /// <summary> Calls a luafunction with the provided name. </summary>
        /// <param name="func"> The function name. </param>
        /// <param name="args"> The args to pass into the function. </param>
        public void Call(string func, params object[] args)
        {
            // The indexer uses an as-cast, so it gives null when the global is missing or is not a
            // function, and the call then does nothing. Lua errors are logged here and are not
            // rethrown.
            try
            {
                Call(this[func], args);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Passes two arguments to the Lua function: this script's Handle object first, then the
        /// given object handle. An action that was never registered returns silently.
        /// </summary>
        public void CallFieldFunction(string func, int handle)
        {
            try
            {
                if (!FieldFunctions.TryGetValue(func, out var function))
                    return;

                Call(function, Handle, handle);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary> Gets the scriptobject with the provided handle (if any). </summary>
        /// <param name="handle"> The object handle. </param>
        public ScriptObject GetObject(ushort handle) =>
            Objects.Filter(obj => obj.Handle == handle)?[0];

        /// <summary>
        /// Each name must exactly match a public instance method declared below, because
        /// RegisterFunction looks the method up by this string.
        /// </summary>
        private void RegisterFunctions()
        {
            RegisterFunction("cExecCheck");
            RegisterFunction("cCurrentSecond");
            RegisterFunction("cCurSec");
            RegisterFunction("cSetFieldScript");
            RegisterFunction("cFieldScriptFunc");
            RegisterFunction("cAssertLog");
            RegisterFunction("cLinkTo");
            RegisterFunction("cLinkToAll");
            RegisterFunction("cIsObjectDead");
            RegisterFunction("cSetCanUseReviveItem");
            RegisterFunction("cSetCanUseReviveSkill");
            RegisterFunction("cSetReviveDelayTime");
            RegisterFunction("cScriptMessage");
            RegisterFunction("cScriptMessage_Obj");
            RegisterFunction("cDirectionalArrow");
            RegisterFunction("cDelDirectionalArrow");
            RegisterFunction("cTimer");
            RegisterFunction("cTimer_Obj");
            RegisterFunction("cMobRegen_XY");
            RegisterFunction("cGetKQTeamType");
            RegisterFunction("cGetCharNo");
            RegisterFunction("cViewSlotEquip");
            RegisterFunction("cScoreInfo");
            RegisterFunction("cSetAIScript");
            RegisterFunction("cAIScriptSet");
            RegisterFunction("cAIScriptFunc");
            RegisterFunction("cSetAbstate");
            RegisterFunction("cMobDialog");
            RegisterFunction("cEndOfKingdomQuest");
            RegisterFunction("cStartMsg_AllInMap");
            RegisterFunction("cScoreInfo_AllInMap");
            RegisterFunction("cIsInMap");
            RegisterFunction("cAbstateRestTime");
            RegisterFunction("cResetAbstate");
            RegisterFunction("cObjectLocate");
            RegisterFunction("cDistanceSquar");
            RegisterFunction("cMapMark_FieldSight");
            RegisterFunction("cMapMark_Obj");
            RegisterFunction("cNearObjectList");
            RegisterFunction("cNPCVanish");
            RegisterFunction("cSkillBlast");
            RegisterFunction("cObjectHP");
            RegisterFunction("cKillObject");
            RegisterFunction("cGetPlayerName");
            RegisterFunction("cGetKQLimitSecond");
            RegisterFunction("cShowKQTimerWithLife");
            RegisterFunction("cShowKQTimerWithLife_Obj");
            RegisterFunction("cGroupRegenInstance");
            RegisterFunction("cObjectCount");
            RegisterFunction("cMobSuicide");
            RegisterFunction("cMobDetectRange");
            RegisterFunction("cNotice");
            RegisterFunction("cShowKQTimerWithLife_Obj");
            RegisterFunction("cTargetHandle");
            RegisterFunction("cAnimate");
            RegisterFunction("cHeal");
            RegisterFunction("cVanishTimer");
            RegisterFunction("cQuestResult");
            RegisterFunction("cReward");
            RegisterFunction("cQuestMobKill_AllInMap");
            RegisterFunction("cDoorBuild");
            RegisterFunction("cDoorAction");
            RegisterFunction("cCastTeleport");
        }

        private void RegisterFunction(string func)
        {
            // GetMethod searches by name alone, so the C# method must not be overloaded. Passing
            // this as the target makes every Lua call run against this instance.
            Script.RegisterFunction(func, this, GetType().GetMethod(func, BindingFlags.Instance | BindingFlags.Public));
        }

        public void cExecCheck(string func)
        {

        }

        /// <summary>
        /// Returns the same value as cCurSec; the two names are aliases.
        /// </summary>
        public object cCurrentSecond()
        {
            return Time.Seconds();
        }

        public object cCurSec()
        {
            return Time.Seconds();
        }

        public void cSetFieldScript(object map, string scriptPath)
        {
            FieldScript = scriptPath;
        }

        /// <summary>
        /// The function is looked up when this registration runs. The Lua function must therefore
        /// already be defined, and redefining the global later does not change the stored
        /// reference.
        /// </summary>
        public void cFieldScriptFunc(object map, string action, string function)
        {
            FieldFunctions[action] = this[function];
        }

        public void cSetAIScript(string scriptPath, int handle)
        {

        }

        /// <summary>
        /// Reuses an existing ScriptObject for the handle if there is one. Otherwise it wraps the
        /// live game object and registers the wrapper the same way cMobRegen_XY does. Handles that
        /// match no object are ignored.
        /// </summary>
        public void cAIScriptFunc(int handle, string action, string function)
        {
            var scriptObject = GetObject((ushort)handle);
            if (scriptObject == null)
            {
                var gameObject = MapService.FindObject(Map, (ushort)handle);
                if (gameObject == null)
                    return;

                scriptObject = new ScriptObject(this, gameObject) {Handle = gameObject.Handle};
                Objects.Add(scriptObject);
                // Engine-wide dictionary keyed by game object, which lets code outside this script
                // find the wrapper for an object.
                ScriptEngine.ScriptObjects[gameObject] = scriptObject;
            }

            scriptObject.SetAI(action, function);
        }

        public void cAIScriptSet(int handle)
        {

        }

        public void cAssertLog(string content)
        {
            Log.Print("AssertLua", content, false);
        }

        /// <summary>
        /// Only characters can be linked, so unknown handles and other object types are ignored.
        /// </summary>
        public void cLinkTo(int handle, string mapIndx, int x, int y)
        {
            var target = MapService.FindObject(Map, (ushort)handle);
            if (target == null || target.Type != GameObjectType.Character)
                return;

            LinkService.LinkTo(target as Character, mapIndx, x, y);
        }

        public void cLinkToAll(object map, string mapIndx, int x, int y)
        {
            // Moves every character currently active in Map; the map argument is not read.
            for (var i = 0; i < Map.ActiveCharacters.Count; i++)
                LinkService.LinkTo(Map.ActiveCharacters[i], mapIndx, x, y);
        }

        public object cIsObjectDead(int handle)
        {
            // Evaluates as ((IsDead ?? true) ? 1 : nil). A missing object therefore counts as dead
            // and gives 1, while a living object gives nil, which Lua treats as false (a Lua 0
            // would count as true).
            return MapService.FindObject(Map, (ushort)handle)?.IsDead ?? true ? 1 : (object) null;
        }

        public void cSetCanUseReviveItem(object map, bool value)
        {

        }

        public void cSetCanUseReviveSkill(object map, bool value)
        {

        }

        public void cSetReviveDelayTime(object map, int delayTime)
        {

        }

        /// <summary>
        /// The extra string arguments pass straight into the message, which is broadcast to the
        /// whole map.
        /// </summary>
        public void cScriptMessage(object map, string message, params string[] args)
        {
            new PROTO_NC_SCENARIO_SCRIPTMESSAGE_CMD(message, args).Broadcast(Map);
        }

        /// <summary>
        /// Same message as cScriptMessage, but sent only to one character; non-character handles
        /// are ignored.
        /// </summary>
        public void cScriptMessage_Obj(int handle, string message, params string[] args)
        {
            var target = MapService.FindObject(Map, (ushort)handle);
            if (target == null || target.Type != GameObjectType.Character)
                return;

            new PROTO_NC_SCENARIO_SCRIPTMESSAGE_CMD(message, args).Send(target as Character);
        }

        /// <summary>
        /// Sends one character an arrow toward the map point (x, y).
        /// </summary>
        public void cDirectionalArrow(int handle, int x, int y)
        {
            var target = MapService.FindObject(Map, (ushort)handle);
            if (target == null || target.Type != GameObjectType.Character)
                return;

            new PROTO_NC_SCENARIO_DIRECTIONAL_ARROW_CMD(new Vector2(x, y)).Send(target as Character);
        }

        public void cDelDirectionalArrow(int handle)
        {
            var target = MapService.FindObject(Map, (ushort)handle);
            if (target == null || target.Type != GameObjectType.Character)
                return;

            new PROTO_NC_SCENARIO_DEL_DIRECTIONAL_ARROW_CMD().Send(target as Character);
        }

        /// <summary>
        /// Broadcasts a timer of the given seconds to the whole map, while cTimer_Obj below sends
        /// it to a single character.
        /// </summary>
        public void cTimer(object map, int seconds)
        {
            new PROTO_NC_SCENARIO_TIMER_CMD(seconds).Broadcast(Map);
        }

        public void cTimer_Obj(int handle, int seconds)
        {
            var target = MapService.FindObject(Map, (ushort)handle);
            if (target == null || target.Type != GameObjectType.Character)
                return;

            new PROTO_NC_SCENARIO_TIMER_CMD(seconds).Send(target as Character);
        }

        /// <summary>
        /// Spawns the mob with the final flag set to true and wraps it as a script object. It
        /// returns the new handle, or nil when spawning fails, so scripts can test the result.
        /// </summary>
        public object cMobRegen_XY(object map, string indxName, int x, int y, int d)
        {
            var mobInstance = MobService.Spawn(Map, indxName, x, y, d, true);
            if (mobInstance == null)
                return null;

            var scriptObject = new ScriptObject(this, mobInstance) { Handle = mobInstance.Handle };
            Objects.Add(scriptObject);
            ScriptEngine.ScriptObjects[mobInstance] = scriptObject;
            return scriptObject.Handle;
        }

        /// <summary>
        /// Returns -1 when the handle is not a character, 2 when the character has no KQPlayer, and
        /// otherwise the team type's integer value.
        /// </summary>
        public int cGetKQTeamType(int handle)
        {
            var player = MapService.FindObject(Map, (ushort)handle);
            if (player == null || player.Type != GameObjectType.Character)
                return -1;

            var kqPlayer = ((Character)player).KQPlayer;
            if (kqPlayer == null)
                return 2;

            return (int) kqPlayer.TeamType;
        }

        public int cGetCharNo(int handle)
        {
            var player = MapService.FindObject(Map, (ushort)handle);
            if (player == null || player.Type != GameObjectType.Character)
                return -1;

            return ((Character) player).CharNo;
        }

        /// <summary>
        /// Each name is looked up first in ItemIDs and then in ItemInfo, and names missing from
        /// either are skipped. The new ItemInstance is used here only to build an equip message,
        /// which is broadcast around the player.
        /// </summary>
        public void cViewSlotEquip(int handle, params string[] items)
        {
            var player = MapService.FindObject(Map, (ushort)handle);
            if (player == null || player.Type != GameObjectType.Character)
                return;

            for (var i = 0; i < items.Length; i++)
            {
                var itemName = items[i];
                if (!Program.ItemIDs.TryGetValue(itemName, out var itemID) || !Program.ItemInfo.TryGetValue(itemID, out var itemInfo))
                    continue;

                var itemInstance = new ItemInstance(itemInfo)
                {
                    InventoryNo = (byte) itemInfo.Slot
                };

                itemInstance.GetEquipMessage((Character)player).Broadcast(player);
            }
        }

        /// <summary>
        /// Sends the score array to one character; the message is built from teamScores alone.
        /// </summary>
        public void cScoreInfo(int handle, int teamCount, params int[] teamScores)
        {
            var player = MapService.FindObject(Map, (ushort)handle);
            if (player == null || player.Type != GameObjectType.Character)
                return;

            new PROTO_NC_KQ_SCORE_INFO_CMD(teamScores).Send(player as Character);
        }

        public void cScoreInfo_AllInMap(object map, int teamCount, params int[] teamScores)
        {
            new PROTO_NC_KQ_SCORE_INFO_CMD(teamScores).Broadcast(Map);
        }

        /// <summary>
        /// The object is passed as both source and target of the state, so it applies the state to
        /// itself.
        /// </summary>
        public void cSetAbstate(int handle, string indxName, int strength, int keepTime)
        {
            var gameObject = MapService.FindObject(Map, (ushort)handle);
            if (gameObject == null)
                return;

            AbStateService.Set(gameObject, gameObject, indxName, strength, keepTime);
        }

        /// <summary>
        /// Returns the KeepTime of the first state whose IndxName matches, or nil when the handle
        /// matches no object.
        /// </summary>
        public object cAbstateRestTime(int handle, string abstate)
        {
            return MapService.FindObject(Map, (ushort)handle)?.AbStates
                .Filter(a => a.AbState.IndxName == abstate)[0]?.KeepTime;
        }

        /// <summary>
        /// Removes only the first matching state instance, through AbStateEngine.
        /// </summary>
        public void cResetAbstate(int handle, string abstate)
        {
            var abStateInstance = MapService.FindObject(Map, (ushort)handle)?.AbStates
                .Filter(a => a.AbState.IndxName == abstate)[0];
            if (abStateInstance == null)
                return;

            AbStateEngine.Remove(abStateInstance);
        }

        /// <summary>
        /// Finds the text by script file and index, falls back to an empty string when that entry
        /// is null, fills it in with args through StdFormat, and broadcasts it with the face cut.
        /// </summary>
        public void cMobDialog(object map, string faceCut, string scriptFile, string index, params object[] args)
        {
            var script = Program.ScriptByFile[scriptFile]?[index] ?? "";

            new PROTO_NC_SCENARIO_DIALOG_CMD(faceCut, script.StdFormat(args)).Broadcast(Map);
        }

        /// <summary>
        /// Ends the map's kingdom quest through KQService and returns nil to Lua.
        /// </summary>
        public object cEndOfKingdomQuest(object map)
        {
            KQService.End(Map);
            return null;
        }

        public void cStartMsg_AllInMap(object map)
        {
            new PROTO_NC_GUILD_TOURNAMENT_STARTMSG_CMD(5).Broadcast(Map);
        }

        /// <summary>
        /// Returns the object itself, or nil when the handle is not found; scripts use it as a
        /// boolean. The map argument is not read.
        /// </summary>
        public object cIsInMap(int handle, object map)
        {
            return MapService.FindObject(Map, (ushort)handle);
        }

        /// <summary>
        /// NLua hands out parameters back as extra return values, so Lua calls this as local x, y =
        /// cObjectLocate(h). Both values are nil when the handle is not found.
        /// </summary>
        public void cObjectLocate(int handle, out object x, out object y)
        {
            var gameObject = MapService.FindObject(Map, (ushort)handle);
            x = gameObject?.Position.X;
            y = gameObject?.Position.Y;
        }

        /// <summary>
        /// Squares the distance that DistanceTo returns and truncates the result to int. For
        /// example, a distance of 5 between (0,0) and (3,4) gives 25.
        /// </summary>
        public int cDistanceSquar(int x1, int y1, int x2, int y2)
        {
            return (int) Math.Pow(new Vector2(x1, y1).DistanceTo(x2, y2), 2d);
        }

        /// <summary>
        /// args is a Lua array of arrays, and each inner array is read by position as group, x, y,
        /// keep time and icon name. The icon name is parsed against the MiniMapIconType names, and
        /// a name that does not match throws. The message goes to the broadcast overload that takes
        /// Map together with x and y.
        /// </summary>
        public void cMapMark_FieldSight(object map, int x, int y, LuaTable args)
        {
            var icons = new FastList<MMIconInfo>();
            for (var i = 0; i < args.ToArray().Length; i++)
            {
                var data = ((LuaTable) args.ToArray()[i]).ToArray();
                icons.Add(new MMIconInfo
                {
                    Group = Convert.ToUInt16(data[0]),
                    Location = new Vector2(Convert.ToInt32(data[1]), Convert.ToInt32(data[2])),
                    KeepTime = Convert.ToInt32(data[3]),
                    MapIcon = (byte) Enum.Parse(typeof(MiniMapIconType), (string) data[4])
                });
            }

            new PROTO_NC_SCENARIO_MAPMARK_CMD(icons.ToArray()).Broadcast(Map, x, y);
        }

        /// <summary>
        /// Reads the icons the same way as cMapMark_FieldSight, but sends them only to one
        /// character.
        /// </summary>
        public void cMapMark_Obj(int handle, LuaTable args)
        {
            var target = MapService.FindObject(Map, (ushort)handle);
            if (target == null || target.Type != GameObjectType.Character)
                return;

            var icons = new FastList<MMIconInfo>();
            for (var i = 0; i < args.ToArray().Length; i++)
            {
                var data = ((LuaTable) args.ToArray()[i]).ToArray();
                icons.Add(new MMIconInfo
                {
                    Group = Convert.ToUInt16(data[0]),
                    Location = new Vector2(Convert.ToInt32(data[1]), Convert.ToInt32(data[2])),
                    KeepTime = Convert.ToInt32(data[3]),
                    MapIcon = (byte) Enum.Parse(typeof(MiniMapIconType), (string) data[4])
                });
            }

            new PROTO_NC_SCENARIO_MAPMARK_CMD(icons.ToArray()).Send(target as Character);
        }

        /// <summary>
        /// Takes the objects around the handle's object within distance whose type number equals
        /// type, and returns their handles as 20 separate values, which NLua gives back to Lua as
        /// multiple results.
        /// </summary>
        public void cNearObjectList(int handle, int distance, int type, out int obj0, out int obj1, out int obj2,
            out int obj3, out int obj4, out int obj5, out int obj6, out int obj7, out int obj8, out int obj9,
            out int obj10, out int obj11, out int obj12, out int obj13, out int obj14, out int obj15, out int obj16,
            out int obj17, out int obj18, out int obj19)
        {
            var handles = MapService.FindObject(Map, (ushort) handle)?.Position.GetSurroundingObjects(distance)
                .Filter(o => (int) o.Type == type).Select(o => (int) o.Handle);
            // A missing origin object produces an empty list here, instead of a null list.
            var list = new FastList<int>(handles ?? Enumerable.Empty<int>());

            obj0 = list[0];
            obj1 = list[1];
            obj2 = list[2];
            obj3 = list[3];
            obj4 = list[4];
            obj5 = list[5];
            obj6 = list[6];
            obj7 = list[7];
            obj8 = list[8];
            obj9 = list[9];
            obj10 = list[10];
            obj11 = list[11];
            obj12 = list[12];
            obj13 = list[13];
            obj14 = list[14];
            obj15 = list[15];
            obj16 = list[16];
            obj17 = list[17];
            obj18 = list[18];
            obj19 = list[19];
        }

        /// <summary>
        /// Hides the object and broadcasts a brief-info delete to the players around it; nothing
        /// else about the object changes here.
        /// </summary>
        public void cNPCVanish(int handle)
        {
            var target = MapService.FindObject(Map, (ushort)handle);
            if (target == null)
                return;

            target.IsVisible = false;
            new PROTO_NC_BRIEFINFO_BRIEFINFODELETE_CMD(target).Broadcast(target);
        }

        /// <summary>
        /// Looks the skill up by index name, then casts it through the caster's AI at the victim
        /// and the victim's position. A caster with no AI does nothing, and an unknown skill or
        /// handle returns early.
        /// </summary>
        public void cSkillBlast(int caster, int target, string indxName)
        {
            if (!Program.ActiveSkill.TryGetValue(indxName, out var skillInfo))
                return;

            var attacker = MapService.FindObject(Map, (ushort)caster);
            var victim = MapService.FindObject(Map, (ushort)target);
            if (attacker == null || victim == null)
                return;

            attacker.AI?.Cast(new ActiveSkillInstance(skillInfo), victim, victim.Position);
        }

        /// <summary>
        /// Returns 0 for a missing object, which scripts cannot tell apart from an object at 0 HP.
        /// </summary>
        public int cObjectHP(int handle)
        {
            return MapService.FindObject(Map, (ushort)handle)?.Stats.CurrentHP ?? 0;
        }

        /// <summary>
        /// Skips objects that are already dead, so Die is never run twice for the same object; the
        /// killer is passed as null.
        /// </summary>
        public void cKillObject(int handle)
        {
            var target = MapService.FindObject(Map, (ushort)handle);
            if (target == null || target.IsDead)
                return;

            BattleService.Die(target, null);
        }

        public object cGetPlayerName(int handle)
        {
            var player = MapService.FindObject(Map, (ushort)handle);
            if (player == null || player.Type != GameObjectType.Character)
                return null;

            return (player as Character)?.Name;
        }

        /// <summary>
        /// Teleports the object to (x, y), turns it to face the direction of travel, and broadcasts
        /// a skill warp message.
        /// </summary>
        public void cCastTeleport(int handle, int x, int y)
        {
            var caster = MapService.FindObject(Map, (ushort)handle);
            if (caster == null)
                return;

            // The old position is copied first, because Vector2.Copy then overwrites
            // caster.Position in place and both positions are still needed for the facing angle
            // and the message.
            var oldLocation = new Vector2(caster.Position);
            var newLocation = new Vector2(x, y);

            Vector2.Copy(newLocation, caster.Position);
            caster.Position.D = Vector2.Fangle(oldLocation, newLocation);

            new PROTO_NC_SKILL_WARP_CMD(caster, oldLocation, newLocation, 7364).Broadcast(caster);
        }

        public int cGetKQLimitSecond(object map)
        {
            // Multiplies the KQ TimeLimit by 60, so a TimeLimit of 15 returns 900. A map with no
            // KQ returns 0.
            return Map.KQ?.TimeLimit * 60 ?? 0;
        }

        public void cShowKQTimerWithLife(object map, int seconds)
        {
            // seconds is cast to ushort, so values outside 0 to 65535 wrap around.
            new PROTO_NC_MISC_RESTMINUTE_CMD(1, (ushort) seconds).Broadcast(Map);
        }

        public void cShowKQTimerWithLife_Obj(int handle, int seconds)
        {
            var target = MapService.FindObject(Map, (ushort)handle);
            if (target == null || target.Type != GameObjectType.Character)
                return;

            new PROTO_NC_MISC_RESTMINUTE_CMD(1, (ushort)seconds).Send(target as Character);
        }

        /// <summary>
        /// Copies this map's regen entries for the named group into the instance's own MobRegens
        /// list and marks each copy not to respawn. Every call adds a further set of copies.
        /// </summary>
        public void cGroupRegenInstance(object map, string groupIndx)
        {
            var group = Map.Map.MobRegens.Filter(r => r.Group.IndxName == groupIndx);

            // When Filter yields null, i < null is false, so the loop does not run.
            for (var i = 0; i < group?.Count; i++)
            {
                var duplicate = group[i].Duplicate();
                duplicate.ShouldRespawn = false;
                Map.MobRegens.Add(duplicate);
            }
        }

        public int cObjectCount(object map, int type)
        {
            // Counts the active objects whose numeric type equals type, and gives 0 when Filter
            // yields null.
            return Map.ActiveObjects.Filter(o => (int) o.Type == type)?.Count ?? 0;
        }

        public void cMobSuicide(object map)
        {
            var mobList = Map.GetActiveMobs();

            // Walks from the last index down to 0 and skips mobs that are already dead, so Die is
            // not called on them a second time.
            for (var i = mobList.GetUpperBound(); i >= 0; i--)
            {
                if (!mobList[i].IsDead)
                    BattleService.Die(mobList[i], null);
            }
        }

        /// <summary>
        /// Only mob objects are changed; any other handle is ignored.
        /// </summary>
        public void cMobDetectRange(int handle, int range)
        {
            var mob = MapService.FindObject(Map, (ushort)handle);
            if (mob == null || mob.Type != GameObjectType.Mob)
                return;

            ((MobInstance) mob).DetectRange = range;
        }

        /// <summary>
        /// Sends nothing when either the script file or the index entry is missing. Otherwise the
        /// text is formatted with args and broadcast to the map as a notice.
        /// </summary>
        public void cNotice(object map, string scriptFileName, string scriptIndx, params object[] args)
        {
            if (!Program.ScriptByFile.TryGetValue(scriptFileName, out var script) ||
                !script.TryGetValue(scriptIndx, out var message))
                return;

            new PROTO_NC_ACT_NOTICE_CMD(message.StdFormat(args)).Broadcast(Map);
        }

        /// <summary>
        /// Returns the current target's handle as an int, or nil when the object or its target is
        /// missing.
        /// </summary>
        public object cTargetHandle(int handle)
        {
            var gameObject = MapService.FindObject(Map, (ushort) handle);
            if (gameObject?.Target == null)
                return null;

            return (int) gameObject.Target.Handle;
        }

        /// <summary>
        /// "stop" broadcasts the current animation's stop message and then clears it; "start"
        /// stores the first extra argument and broadcasts it. Any other command does nothing.
        /// </summary>
        public void cAnimate(int handle, string command, params string[] animation)
        {
            var gameObject = MapService.FindObject(Map, (ushort) handle);
            if (gameObject == null)
                return;

            if (command == "stop")
            {
                new PROTO_NC_ACT_ANIMATION_STOP_CMD(gameObject.Handle, gameObject.AnimationIndx).Broadcast(gameObject);
                gameObject.AnimationIndx = "";
            }
            else if (command == "start")
            {
                gameObject.AnimationIndx = animation[0];
                new PROTO_NC_ACT_ANIMATION_START_CMD(gameObject.Handle, gameObject.AnimationIndx).Broadcast(gameObject);
            }
        }

        public void cHeal(int handle, int amount)
        {
            var target = MapService.FindObject(Map, (ushort) handle);
            if (target == null || target.IsDead)
                return;

            // Caps the heal at the current maximum: 900 HP, a maximum of 1000 and an amount of 250
            // gives 1000, not 1150. Dead targets are skipped above.
            target.Stats.CurrentHP = Math.Min(target.Stats.CurrentMaxHP, target.Stats.CurrentHP + amount);
            new PROTO_NC_BAT_HPCHANGE_CMD(target).Broadcast(target);
        }

        public void cVanishTimer(object map)
        {
            // Sends the same message type as cShowKQTimerWithLife, but with both fields set to
            // zero.
            new PROTO_NC_MISC_RESTMINUTE_CMD(0, 0).Broadcast(Map);
        }

        /// <summary>
        /// Only the exact, case-sensitive strings "Fail" and "Success" send a message; anything
        /// else does nothing.
        /// </summary>
        public void cQuestResult(object map, string result)
        {
            if (result == "Fail")
                new PROTO_NC_KQ_FAIL_CMD().Broadcast(Map);
            if (result == "Success")
                new PROTO_NC_KQ_COMPLETE_CMD().Broadcast(Map);
        }

        public void cReward(object map, string reward)
        {

        }

        /// <summary>
        /// For each character on the map, finds the doing quest with questID and the mob's position
        /// in its end-condition mob list. If the stored count there is below maxKillCount, it
        /// performs the MustKill action with a new MobInstance built from the mob info. For
        /// example, a count of 3 with a max of 5 acts, and a count of 5 does not.
        /// </summary>
        public void cQuestMobKill_AllInMap(object map, int questID, string mobIndx, int maxKillCount)
        {
            if (!Program.MobInfo.TryGetValue(mobIndx, out var mob))
                return;

            foreach (var player in Map.ActiveObjects.Filter(obj => obj.Type == GameObjectType.Character))
            {
                var quest = ((Character)player).QuestsDoing.Filter(q => q.Quest.ID == questID)[0];
                var index = quest == null ? -1 : Array.FindIndex(quest.Quest.EndCondition.NPCMobs, m => m.ID == mob.ID);
                // An index of -1, from no quest or a mob not in the list, stops the check before
                // NPCMobCount is indexed.
                if (index >= 0 && quest.NPCMobCount[index] < maxKillCount)
                    QuestService.PerformAction(quest, new MobInstance(mob), QuestNPCMobAction.MustKill);
            }
        }

        /// <summary>
        /// Builds the door with scale cast to ushort and wraps it as a script object the way
        /// spawned mobs are. Returns the door's handle, or nil when the build fails.
        /// </summary>
        public object cDoorBuild(object map, string index, int x, int y, int dir, int scale)
        {
            var door = DoorService.Build(index, Map, x, y, dir, (ushort) scale);
            if (door == null)
                return null;

            var scriptObject = new ScriptObject(this, door) { Handle = door.Handle };
            Objects.Add(scriptObject);
            ScriptEngine.ScriptObjects[door] = scriptObject;
            return scriptObject.Handle;
        }

        /// <summary>
        /// Any object that is not a Door is ignored. The Block value is stored even when the action
        /// is neither "open" nor "close".
        /// </summary>
        public void cDoorAction(int handle, string block, string action)
        {
            var gameObject = MapService.FindObject(Map, (ushort) handle);
            if (!(gameObject is Door door))
                return;

            door.Block = block;
            if (action == "open")
                door.Open();
            if (action == "close")
                door.Close();
        }
    }
}
