/*
 * Base class for compiled map scripts. Each tick, Main runs the subclass's main unless it is
 * paused, then polls four one-shot interrupts. A fired interrupt calls its callback by method name
 * through Host.Call and drops its flag. The helper methods spawn doors and mobs into Objects, send
 * scenario, chat and effect packets to the map that Host supplies, and read text from a table
 * chosen with ScriptFile. Mobs and Doors are filtered from Objects, while Characters is the map's
 * own active list, so DeadIndex sees only mobs that MobRegen spawned.
 */
using REDLib.Debugging;
using REDLib.Collections;
using REDLib.Extensions;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Doors;
using REDLib.GameObjects.Effects;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Mobs;
using REDLib.GameObjects.NPC;
using REDLib.Mathematics;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Action;
using REDLib.Networking.Messages.Structures.BriefInfo;
using REDLib.Networking.Messages.Structures.KQ;
using REDLib.Networking.Messages.Structures.Map;
using REDLib.Networking.Messages.Structures.Party;
using REDLib.Networking.Messages.Structures.Scenario;
using REDLib.Platform;
using REDLib.World;
using System;
using System.Collections.Generic;
using ZoneServer.Engines;
using ZoneServer.Services;

namespace ZoneServer.Scripting
{
    public abstract class CSScript
    {
        /// <summary>
        /// Index-to-text table picked by ScriptFile. NPCChat, Broadcast and BroadcastAll read it,
        /// so ScriptFile has to run before any of them.
        /// </summary>
        private FastDictionary<string, string> Scripts;

        /// <summary>
        /// Holds every door from DoorBuild and every mob from MobRegen that the build returned. The
        /// Mobs and Doors properties filter this list.
        /// </summary>
        public FastList<GameObject> Objects = new FastList<GameObject>();

        /// <summary>
        /// Set by PauseLoop. It skips only the subclass's main, and interrupts keep being polled.
        /// </summary>
        private bool IsMainPaused = false;

        #region Interrupts
        /// <summary>
        /// Each interrupt is an armed flag, its arguments and the name of a public script method to
        /// call. InterruptSet fills them and the matching check in Main consumes them.
        /// </summary>
        private bool IsHPLowSet = false;
        private GameObject HPLowObject;
        /// <summary>
        /// A fraction of max HP rather than a percent: 0.3 fires once current HP drops under 30% of
        /// max.
        /// </summary>
        private double HPLowPercentage;
        private string OnHPLow;

        private bool IsPlayerEliminateSet = false;
        private GameObject PlayerEliminatePlayer;
        private string OnPlayerEliminate;

        private bool IsTimeOutSet = false;
        /// <summary>
        /// An absolute millisecond timestamp written by TimeLimit. InterruptSet never sets it.
        /// </summary>
        private long TimeOutExpireTime;
        private string OnTimeOut;

        private bool IsDeadIndexSet = false;
        /// <summary>
        /// Compared with Mob.IndxName of the spawned mobs.
        /// </summary>
        private string DeadIndexMobIndex;
        private string OnDeadIndex;

        /// <summary>
        /// Per-tick body supplied by each concrete script.
        /// </summary>
        public abstract void main(long now);
        #endregion

        /// <summary>
        /// The subclass main runs first and the interrupt checks run after it. An interrupt armed
        /// inside main can therefore fire in the same tick, and interrupts still fire while main is
        /// paused.
        /// </summary>
        public virtual void Main(long now)
        {
            if (!IsMainPaused)
            {
                main(now);
            }

            if (IsHPLowSet)
            {
                HPLow();
            }

            if (IsPlayerEliminateSet)
            {
                PlayerEliminate();
            }

            if (IsTimeOutSet)
            {
                TimeOut(now);
            }

            if (IsDeadIndexSet)
            {
                DeadIndex();
            }   
        }

        #region Interrupt Logic Functions
        private void HPLow()
        {
            // With CurrentMaxHP 1000 and percentage 0.3 this fires at 299 HP, not at 300. The
            // fields are reset after the callback, so a callback that re-arms HPLow has its new
            // setting wiped at once.
            if (HPLowObject.Stats.CurrentMaxHP * HPLowPercentage > HPLowObject.Stats.CurrentHP)
            {
                Log.Warn($"{HPLowObject.Handle} -> HP is low");
                Host.Call(OnHPLow);

                IsHPLowSet = false;
                HPLowObject = null;
                HPLowPercentage = 0.0;
                OnHPLow = "";
            }
        }

        private void PlayerEliminate()
        {
            // Fires once when the tracked object is dead. The flag is cleared before the callback,
            // so re-arming inside the callback holds.
            if (PlayerEliminatePlayer.IsDead)
            {
                Log.Warn($"{PlayerEliminatePlayer.Handle} -> is dead");
                IsPlayerEliminateSet = false;
                Host.Call(OnPlayerEliminate);
            }
        }

        private void TimeOut(long now)
        {
            // Strictly later than the expiry. If TimeOut is armed before any TimeLimit call, the
            // expiry is still 0 and any positive now fires it.
            if (now > TimeOutExpireTime)
            {
                Log.Warn($"Timer expired");
                IsTimeOutSet = false;
                Host.Call(OnTimeOut);
            }
        }

        private void DeadIndex()
        {
            // A new filtered list is built each tick. The scan runs from the last match, and the
            // first dead one fires the callback once, so one death among several same-index mobs
            // is enough.
            var objs = Mobs.Filter(x => x.Mob.IndxName == DeadIndexMobIndex);
            for (int i = objs.GetUpperBound(); i >= 0; i--)
            {
                if (objs[i].IsDead)
                {
                    Log.Warn($"{objs[i].Mob.IndxName} -> is dead");
                    IsDeadIndexSet = false;
                    Host.Call(OnDeadIndex);
                    return;
                }
            }
        }

        #endregion
        public void Assert(string message)
        {
            Log.Print("AssertCS", message, noEndl: false, color: true);
        }
        public void Pause(long milliseconds)
        {
            var now = Time.Milliseconds();
            // Spins on the clock until the given number of milliseconds has passed. Nothing else
            // on the calling thread runs during that time.
            do { } while (Time.Milliseconds() - now < milliseconds);
        }
        public Door DoorBuild(string index, int x, int y, int dir, int scale, string block)
        {
            // Scale is narrowed to ushort. Only a non-null door gets its block set and gets
            // tracked in Objects.
            var door = DoorService.Build(index, Map, x, y, dir, (ushort)scale);

            if (door == null)
                return null;

            door.Block = block;
            Objects.Add(door);

            return door;
        }
        public void DoorClose(Door door, string block)
        {
            door.Block = block;
            door.Close();
        }
        public void DoorOpen(Door door, string block)
        {
            door.Block = block;
            door.Open();
        }
        public void SetAbstate(GameObject obj, string indxName, int strength, long keepTime)
        {
            AbStateService.Set(obj, obj, indxName, strength, keepTime);
        }
        public void ResetAbstate(GameObject obj, string indxName)
        {
            // Only the first abstate whose index name matches is removed.
            var abstate = obj.AbStates.Filter(a => a.AbState.IndxName == indxName)[0];

            if (abstate == null)
                return;

            AbStateEngine.Remove(abstate, true);
        }
        public MobInstance MobRegen(string indxName, int x, int y, int d)
        {
            // A null spawn returns null and tracks nothing. Otherwise the mob joins Objects, so
            // Mobs and DeadIndex can see it.
            var mob = MobService.Spawn(Map, indxName, x, y, d);

            if (mob == null)
                return null;

            Objects.Add(mob);

            return mob;
        }
        public void LinkTo(Character character, string toMapIndx, int x, int y)
        {
            LinkService.LinkTo(character, toMapIndx, x, y, 100);
        }
        public void LinkToAll(string toMapIndx, int x, int y)
        {
            // Goes over the map's live active characters, not only the ones this script spawned or
            // tracked.
            foreach (Character ch in Characters)
                LinkService.LinkTo(ch, toMapIndx, x, y, 180);
        }
        public void MobDialog(string faceCut, string scriptFile, string index, params object[] args)
        {
            // A null file table or null entry falls back to an empty string. The text is formatted
            // with args and then broadcast to the whole map along with the face cut.
            string lookup = Program.ScriptByFile[scriptFile]?[index] ?? "";
            string message = lookup.StdFormat(args);
            new PROTO_NC_SCENARIO_DIALOG_CMD(faceCut, message).Broadcast(Map);
        }
        public bool WaitLogin()
        {
            // Polls for up to 20000 ms and stops as soon as the map has any active character.
            var now = Time.Milliseconds();
            var timeout = 20000;
            while(Time.Milliseconds() - now < timeout)
            {
                if (Characters.Count > 0)
                {
                    break;
                }
            }
            // Re-checks after the loop, so a login that lands right at the deadline still returns
            // true.
            if (Characters.Count > 0)
            {
                return true;
            }
            return false;
        }
        public Character GetPlayer(int indx)
        {
            // Zero-based: with 2 characters, indx 2 returns null.
            if (Characters.Count <= indx)
            {
                return null;
            }
            return Characters[indx];
        }
        public void EffectLoc(string name, int x, int y, int d, ushort detach, ushort scale)
        {
            // The effect exists only to fill the blast packet. It gets a fresh handle and is not
            // added to Objects.
            var effect = new Effect
            {
                Handle = GameObjectAllocator.Allocate(GameObjectType.Effect),
                Name = name,
                _Detach = detach,
                Position = new Position(Map, x, y, d),
                Scale = scale
            };

            new PROTO_NC_BRIEFINFO_EFFECTBLAST_CMD(effect).Broadcast(effect);
        }
        public void ScriptFile(string fileName)
        {
            Scripts = Program.ScriptByFile[fileName];
        }
        public void NPCChat(GameObject npc, string indx)
        {
            // If the table has no text for indx, the index itself is sent as the chat line.
            string message = Scripts[indx] ?? indx;
            new PROTO_NC_ACT_SOMEONECHAT_CMD(npc, 0, (byte)message.Length, 0, 0, message).Broadcast(npc);
        }
        public void PauseLoop()
        {
            IsMainPaused = true;
        }
        public void ResumeLoop()
        {
            IsMainPaused = false;
        }
        public void TimeLimit(int minutes)
        {
            // TimeLimit(5) sets the expiry to now + 300000 ms and shows clients a 300-second
            // timer. The callback fires only once the TimeOut interrupt is also armed.
            TimeOutExpireTime = Time.Milliseconds() + (minutes * 60 * 1000);
            int seconds = minutes * 60;
            new PROTO_NC_SCENARIO_TIMER_CMD(seconds).Broadcast(Map);
        }
        public void QuestResult(bool isSuccess)
        {
            if (isSuccess)
                new PROTO_NC_KQ_COMPLETE_CMD().Broadcast(Map);
            else
                new PROTO_NC_KQ_FAIL_CMD().Broadcast(Map);
        }
        public void Broadcast(Character character, string indx) 
        {
            // Despite the name, this sends to one character only. BroadcastAll sends the same
            // notice to the whole map.
            new PROTO_NC_ACT_NOTICE_CMD(Scripts[indx] ?? indx).Send(character);
        }
        public void BroadcastAll(string indx)
        {
            new PROTO_NC_ACT_NOTICE_CMD(Scripts[indx] ?? indx).Broadcast(Map);
        }
        public void SetObjectType(GameObject obj, GameObjectType type)
        {
            // Only clients are told about the new type. The object itself is not changed here.
            new PROTO_NC_SCENARIO_OBJTYPECHANGE_CMD(obj, type).Broadcast(Map);
        }
        /// <summary>
        /// HPLow expects args[0] as a GameObject and args[1] as a fraction. DeadIndex expects
        /// args[0] as a mob index name. PlayerEliminate expects args[0] as a GameObject. TimeOut
        /// takes no args and reads its expiry from TimeLimit. Arming replaces any earlier setting
        /// of the same type.
        /// </summary>
        public void InterruptSet(InterruptType type, bool isEnable, string callback, params object[] args)
        {
            switch (type)
            {
                case InterruptType.HPLow:
                    if(isEnable)
                    {
                        HPLowObject = (GameObject)args[0];
                        HPLowPercentage = Convert.ToDouble(args[1]);
                        OnHPLow = callback;

                        IsHPLowSet = true;
                        Log.Warn($"Setting HPLow interrupt for {HPLowObject.Handle} with percentage {HPLowPercentage} and callback {callback}");
                    }
                    else
                    {
                        IsHPLowSet = false;
                        HPLowObject = null;
                        HPLowPercentage = 0.0;
                        OnHPLow = "";
                    }
                    break;
                case InterruptType.TimeOut:
                    if(isEnable)
                    {
                        OnTimeOut = callback;

                        IsTimeOutSet = true;
                        Log.Warn($"Setting TimeOut interrupt with callback {callback}");
                    }
                    else
                    {
                        IsTimeOutSet = false;
                        OnTimeOut = "";
                    }
                    break;
                case InterruptType.DeadIndex:
                    if(isEnable)
                    {
                        DeadIndexMobIndex = Convert.ToString(args[0]);
                        OnDeadIndex = callback;

                        IsDeadIndexSet = true;
                        Log.Warn($"Setting DeadIndex with index {DeadIndexMobIndex} and callback {callback}");
                    }
                    else
                    {
                        IsDeadIndexSet = false;
                        DeadIndexMobIndex = "";
                        OnDeadIndex = "";
                    }    
                    break;
                case InterruptType.PlayerEliminate:
                    if(isEnable)
                    {
                        PlayerEliminatePlayer = (GameObject)args[0];
                        OnPlayerEliminate = callback;

                        IsPlayerEliminateSet = true;
                        Log.Warn($"Setting PlayerEliminate for {PlayerEliminatePlayer.Handle} with callback {callback}");
                    }
                    else
                    {
                        IsPlayerEliminateSet = false;
                        PlayerEliminatePlayer = null;
                        OnPlayerEliminate = "";
                    }   
                    break;
            }
        }
        /// <summary>
        /// Disarms all four interrupts at once.
        /// </summary>
        public void InterruptClear()
        {
            Log.Warn("Removing all interrupts");
            IsHPLowSet = false;
            HPLowObject = null;
            HPLowPercentage = 0.0;
            OnHPLow = "";

            IsTimeOutSet = false;
            OnTimeOut = "";

            IsDeadIndexSet = false;
            DeadIndexMobIndex = "";
            OnDeadIndex = "";

            IsPlayerEliminateSet = false;
            PlayerEliminatePlayer = null;
        }

        /// <summary>
        /// Only mobs are handled, and other objects are ignored. Aggro is turned off, the call
        /// waits until the mob stops moving, and then it issues MoveTo and marks the mob as moving.
        /// </summary>
        public void Run(GameObject obj, int x, int y)
        {
            if(obj.Type == GameObjectType.Mob)
            {
                obj = obj as MobInstance;

                obj.AI.DisableAggro();
                while (obj.IsMoving)
                {
                    //loop until they stop moving
                }
                obj.AI.MoveTo(new Vector2(x, y));
                obj.IsMoving = true;
            }
        }

        public void Vanish(GameObject obj)
        {
            // Kills the object through BattleService.Die with no killer passed.
            BattleService.Die(obj, null);
        }

        /// <summary>
        /// Comes from Host, so Host must be set before any helper that uses Map or Characters.
        /// </summary>
        public MapInstance Map
        {
            get
            {
                return Host.Map;
            }
        }
        /// <summary>
        /// Each read builds a new filtered copy of Objects.
        /// </summary>
        public FastList<MobInstance> Mobs
        {
            get
            {
                return Objects.Filter<MobInstance>(x => x.Type == GameObjectType.Mob);
            }
        }
        public FastList<Door> Doors
        {
            get
            {
                return Objects.Filter<Door>(x => x.Type == GameObjectType.Door);
            }
        }
        public FastList<Character> Characters
        {
            get
            {
                return Map.ActiveCharacters;
            }
        }

        /// <summary>
        /// Set by CSScriptFile right after it creates the instance.
        /// </summary>
        public CSScriptFile Host {get; set;} = null;
    }
}
