/*
 * Keeps the registry of live map instances and moves objects out of them. Find looks an instance
 * up by map name and handle, and calls CreateInstance when there is none. CreateInstance builds
 * the instance from Program.MapInfo and attaches scripts according to the field type. On field
 * maps it also copies mob regens and NPC templates into the instance. It then registers the
 * instance in both ActiveMaps and ActiveInstances. Leave dismounts a character, notifies the
 * instance, the party and the map, and then removes the object from the map's active objects.
 */
using System;
using System.IO;
using System.Linq;
using ZoneServer.Engines;
using ZoneServer.Scripting;
using REDLib.World;
using REDLib.Collections;
using REDLib.Networking;
using REDLib.KQ;
using REDLib.Networking.Messages.Structures.Party;
using REDLib.GameObjects.Mobs;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.NPC;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Map;

namespace ZoneServer.Services {
    internal static class MapService {
        /// <summary>
        /// Flat list of every instance CreateInstance has registered, kept alongside the per-name
        /// lists in ActiveInstances.
        /// </summary>
        public static readonly FastList<MapInstance> ActiveMaps = new FastList<MapInstance>();
        /// <summary>
        /// Keyed by map index name; each list holds that map's instances, told apart by Handle.
        /// </summary>
        public static readonly FastDictionary<string, FastList<MapInstance>> ActiveInstances =
                new FastDictionary<string, FastList<MapInstance>>();

        internal static MapInstance Find(string indxName, int handle, byte mode = 1) {
            FastList<MapInstance> mapInstances;
            // Creates an empty list for an unseen name, so the ActiveInstances[indxName] lookup at
            // the end of CreateInstance finds an entry.
            if (!ActiveInstances.TryGetValue(indxName, out mapInstances)) {
                ActiveInstances.Add(indxName, new FastList<MapInstance>());
                mapInstances = ActiveInstances[indxName];
            }

            var mapInstance = mapInstances.First(i => i.Handle == handle);
            // If Program.MapInfo has no entry for indxName, CreateInstance leaves mapInstance
            // null, and Find returns null.
            if (mapInstance == null)
                CreateInstance(indxName, handle, mode, out mapInstance);
            return mapInstance;
        }

        /// <summary>
        /// The mode argument is only read for instance dungeons, where it selects the dungeon entry
        /// keyed by that byte.
        /// </summary>
        internal static void CreateInstance(string indxName, int handle, byte mode, out MapInstance mapInstance) {
            Map map;
            if (!Program.MapInfo.TryGetValue(indxName, out map)) {
                mapInstance = null;
                return;
            }

            mapInstance = new MapInstance(map) {Handle = handle};
            if (map.Field.Type == FieldMapType.City) {
                // This one city map loads a fixed job change script instead of looking up a
                // kingdom quest.
                if (map.IndxName == "Job1_Dn01") {
                    LoadScript("Promote/JobChange1", mapInstance);
                } else {
                    // Picks the first kingdom quest whose map has this map name as its BaseMap.
                    var kqs =
                            Program.KingdomQuest
                                    .Filter(kq => kq.Map?.BaseMap == indxName);
                    var kingdomQuest = kqs[0];
                    if (kingdomQuest != null)
                        LoadScript(kingdomQuest.ScriptName, mapInstance);
                }
            }

            if (map.Field.Type == FieldMapType.InstanceDungeon) {
                FastDictionary<byte, InstanceDungeon> instanceDungeons;
                InstanceDungeon instanceDungeon;
                if (Program.InstanceDungeon.TryGetValue(indxName, out instanceDungeons) &&
                    instanceDungeons.TryGetValue(mode, out instanceDungeon))
                    LoadScript(instanceDungeon.ScriptName, mapInstance);
            }

            if (map.Field.Type == FieldMapType.Field) {
                // A script name of "-" is treated the same as an empty one, meaning no script.
                if (!String.IsNullOrEmpty(map.Field.ScriptName) && map.Field.ScriptName != "-")
                    LoadScript(map.Field.ScriptName, mapInstance);
                // Each instance gets its own Duplicate() of every template regen rather than
                // sharing the Map's entries.
                mapInstance.MobRegens = new FastList<MobRegen>(map.MobRegens.Select(r => r.Duplicate()));
                FastList<NPCInstance> NPCInstances;
                if (Program.NPC.TryGetValue(indxName, out NPCInstances)) {
                    for (var i = 0; i < NPCInstances.Count; i++) {
                        var template = NPCInstances[i];
                        // A new Position is built from the template's X, Y and D, so the spawned
                        // NPC does not reuse the template's Position object.
                        var NPC = new NPCInstance(template.Mob) {
                                Position = new Position(template.Position.X, template.Position.Y, template.Position.D),
                                Role = template.Role, RoleArg = template.RoleArg, Gate = template.Gate, Quests = template.Quests, Flag = template.Flag
                        };
                        NPC.ShopItems.AddRange(template.ShopItems);
                        // HP and SP are then set to the maxima produced by Calculate, so Calculate
                        // must run first.
                        StatService.Calculate(NPC);
                        NPC.Stats.CurrentHP = NPC.Stats.CurrentMaxHP;
                        NPC.Stats.CurrentSP = NPC.Stats.CurrentMaxSP;
                        NPC.Position.Map = mapInstance;
                        // Each NPC gets a fresh handle from the allocator; FindObject matches
                        // objects by that handle.
                        NPC.Handle = GameObjectAllocator.Allocate(GameObjectType.NPC);
                        mapInstance.ActiveObjects.Add(NPC);
                    }
                }
            }

            ActiveMaps.Add(mapInstance);
            ActiveInstances[indxName].Add(mapInstance);
        }

        internal static void LoadScript(string scriptName, MapInstance mapInstance) {
            var path = string.Format("{0}LuaScript/{1}.lua", Program.ShinePath, scriptName);
            var pinePath = string.Format("{0}ScenarioBookShelf/{1}.ps", Program.ShinePath, scriptName);
            var cPath = string.Format("{0}CSScript/{1}.cs", Program.ShinePath, scriptName);

            // Lookup order is C# script, then Lua, then Pine, and only the first file found is
            // loaded. For example, "Promote/JobChange1" is tried first as ShinePath +
            // "CSScript/Promote/JobChange1.cs". If no file exists, nothing is registered.
            if (File.Exists(cPath)) {
                var script = new CSScriptFile(cPath) {Map = mapInstance};

                ScriptEngine.CSScriptsByMap.Add(mapInstance, script);
                ScriptEngine.CSScripts.Add(script);
            } else if (File.Exists(path)) {
                var fileScript = new LuaScript(path) {Map = mapInstance};

                ScriptEngine.LuaScriptsByMap.Add(mapInstance, fileScript);
                ScriptEngine.LuaScripts.Add(fileScript);
            } else if (File.Exists(pinePath)) {
                var fileScript = new PineScript(pinePath) {Map = mapInstance};

                ScriptEngine.PineScriptsByMap.Add(mapInstance, fileScript);
                ScriptEngine.PineScripts.Add(fileScript);
            }
        }

        internal static void Leave(GameObject obj) {
            // Objects that are not on any map are ignored.
            if (obj.Position.Map == null)
                return;
            if (obj.Type == GameObjectType.Character) {
                if (obj.Mount != null) {
                    // Any passenger leaves the mount before the rider unmounts.
                    if (obj.Mount.Passenger != null)
                        MoverService.LeaveMount(obj.Mount.Passenger);
                    MoverService.Unmount(obj as Character);
                }
            }

            {
                var chr = obj as Character;
                if (chr != null) {
                    // Characters are kicked from the instance, and party members are told this
                    // member left the map.
                    InstanceService.Kick(obj.Position.Map, chr);
                    if (chr.Party != null)
                        new PROTO_NC_PARTY_MEMBERMAPOUT(((Character) obj).PartyMember).Broadcast(
                                ((Character) obj).Party,
                                true,
                                obj.Position.Map,
                                ((Character) obj).PartyMember);
                }
            }
            // The map is told about the logout before the object is removed from ActiveObjects;
            // Position.Map itself is not cleared here.
            new PROTO_NC_MAP_LOGOUT_CMD(obj).Broadcast(obj.Position.Map, (obj as Character)?.Client);
            obj.Position.Map.ActiveObjects.Remove(obj);
        }

        internal static GameObject FindObject(MapInstance map, ushort handle) {
            // The null-conditional skips null entries, so they never match.
            return map.ActiveObjects.Find(Object => Object?.Handle == handle);
        }
    }
}
