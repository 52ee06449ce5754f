// Roumen's map script: compiled when the map is loaded; its main runs on each turn of the server's loop.
// On its first turn it builds a door east of the square.
// A player who comes to the old square (200, 300) starts its event: notices, a timer, the merchant's call, fireworks,
// the square's gate, a blessing and a slime that runs off; a second later the gate opens and the pilgrim is linked
// through it (320, 300), and told so when it enters; a second after that the gate closes, the blessing ends and the
// slime vanishes (the loop waits for its death); then the square closes and everyone in town goes to the plaza (500, 510).
using REDLib.Debugging;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Doors;
using REDLib.GameObjects.Mobs;
using REDLib.GameObjects.NPC;
using ZoneServer.Scripting;

namespace Rou
{
    public class Rou : CSScript
    {
        private long LastLog = -60000;
        private bool DoorBuilt;
        private Character Pilgrim;
        private Door Gate;
        private MobInstance Slime;
        private int Step;
        private long NextStep;

        public override void main(long now)
        {
            if (!DoorBuilt)
            {
                DoorBuilt = true;
                DoorBuild("Door", 560, 500, 90, 100, "");
            }

            if (now - LastLog >= 60000)
            {
                LastLog = now;
                Log.Print("Rou", "the town's C# script runs");
            }

            if (Pilgrim == null)
            {
                Begin();
                NextStep = now + 1000;
                return;
            }

            if (now < NextStep)
                return;

            NextStep = now + 1000;
            switch (++Step)
            {
                case 1:
                    DoorOpen(Gate, "SquareGate");
                    LinkTo(Pilgrim, "Rou", 320, 300);
                    break;
                case 2:
                    DoorClose(Gate, "SquareGate");
                    ResetAbstate(Pilgrim, "StaImmortal");
                    Vanish(Slime);
                    PauseLoop();
                    break;
                default:
                    InterruptClear();
                    QuestResult(true);
                    BroadcastAll("SquareCloses");
                    LinkToAll("Rou", 500, 510);
                    Pilgrim = null;
                    Step = 0;
                    break;
            }
        }

        private void Begin()
        {
            for (int i = 0; GetPlayer(i) != null; i++)
            {
                if (GetPlayer(i).Position.DistanceTo(200, 300) <= 100)
                    Pilgrim = GetPlayer(i);
            }

            if (Pilgrim == null || !WaitLogin())
                return;

            Assert(Pilgrim.Name + " comes to the old square");
            ScriptFile("Rou");
            BroadcastAll("SquareOpens");
            Broadcast(Pilgrim, "Welcome");
            MobDialog("RouMerchant", "Rou", "Dialog", Pilgrim.Name);
            TimeLimit(1);
            InterruptSet(InterruptType.TimeOut, true, "OnTimeOut");
            var merchant = Map.ActiveObjects.Find(o => o is NPCInstance && ((NPCInstance)o).Mob.IndxName == "RouMerchant");
            NPCChat(merchant, "MerchantCalls");
            EffectLoc("Fireworks", 200, 300, 0, 0, 100);
            Gate = DoorBuild("RouDoor", 250, 300, 0, 1000, "SquareGate");
            SetAbstate(Pilgrim, "StaImmortal", 1, 20000);
            Slime = MobRegen("Slime", 230, 330, 0);
            SetObjectType(Slime, GameObjectType.Mob);
            Run(Slime, 300, 330);
            Pause(10);
            InterruptSet(InterruptType.HPLow, true, "OnSlimeHurt", Slime, 0.5);
            InterruptSet(InterruptType.DeadIndex, true, "OnSlimeDead", "Slime");
            InterruptSet(InterruptType.PlayerEliminate, true, "OnPilgrimDown", Pilgrim);
        }

        // each time a character enters Rou
        public void MapLogin(Character character)
        {
            if (character == Pilgrim)
                Broadcast(character, "Through");
        }

        public void OnSlimeDead()
        {
            InterruptSet(InterruptType.DeadIndex, false, null);
            Objects.Remove(Slime);
            BroadcastAll("SlimeGone");
            ResumeLoop();
        }

        public void OnSlimeHurt()
        {
            Assert("the slime is hurt");
        }

        public void OnPilgrimDown()
        {
            InterruptSet(InterruptType.PlayerEliminate, false, null);
            BroadcastAll("SquareCloses");
        }

        public void OnTimeOut()
        {
            InterruptSet(InterruptType.TimeOut, false, null);
            QuestResult(false);
        }
    }
}
