-- The valley's map script: Main runs on each turn of the server's loop; on its first turn it builds a door. A player
-- who enters the valley at the shrine (800, 800) meets its trial: a notice, a timer, a slime and a honeying, the shrine
-- door and a blessing; a second later the door opens, the blessing ends, the player is healed and the monsters go; then
-- the player is linked behind the door, and a second after arriving there everyone in the valley goes back to Rou.
local Field
local LastSecond = -60
local Trial
local DoorBuilt = false

function Main(Handle)
    cExecCheck("Main")
    if not DoorBuilt then
        DoorBuilt = true
        cDoorBuild(Handle, "Door", 240, 200, 90, 100)
    end
    local Now = cCurSec()
    if Field == nil then
        Field = Handle
        cSetFieldScript(Field, "RouVal01")
        cFieldScriptFunc(Field, "MapLogin", "PlayerMapLogin")
        cSetCanUseReviveItem(Field, true)
        cSetCanUseReviveSkill(Field, true)
        cSetReviveDelayTime(Field, 5)
    end
    if Now - LastSecond >= 60 then
        LastSecond = Now
        cAssertLog("RouVal01: the valley's Lua script runs")
    end
    if Trial ~= nil and Trial.Next ~= nil and cCurrentSecond() >= Trial.Next then
        Trial.Next = nil
        Trial.Step(Trial.Player)
    end
end

function PlayerMapLogin(Field, Player)
    cExecCheck("PlayerMapLogin")
    local X, Y = cObjectLocate(Player)
    if Trial ~= nil then
        if Trial.Step == nil and cIsInMap(Player, Field) ~= nil then
            Trial.Step, Trial.Next = TrialEnd, cCurSec() + 1
        end
        return
    end
    if X == nil or cDistanceSquar(X, Y, 800, 800) > 100 * 100 then
        return
    end
    local Name = cGetPlayerName(Player)
    cAssertLog("RouVal01: " .. Name .. " (" .. cGetCharNo(Player) .. ", team " .. cGetKQTeamType(Player) .. ") begins the trial")
    Trial = { Player = Player, Step = TrialOpen, Next = cCurSec() + 1 }
    cNotice(Field, "RouVal01", "TrialBegins", Name)
    cScriptMessage(Field, "ValleyTrial", Name)
    cScriptMessage_Obj(Player, "ValleyTrialYou")
    cMobDialog(Field, "ValGate", "RouVal01", "TrialDialog", Name)
    cTimer(Field, 30)
    cTimer_Obj(Player, 30)
    cShowKQTimerWithLife(Field, 30 + cGetKQLimitSecond(Field))
    cShowKQTimerWithLife_Obj(Player, 30)
    cScoreInfo(Player, 2, 0, 0)
    cScoreInfo_AllInMap(Field, 2, 0, 0)
    cStartMsg_AllInMap(Field)
    cDirectionalArrow(Player, 800, 850)
    cMapMark_FieldSight(Field, 800, 800, { { 1, 800, 850, 30000, "1" } })
    cMapMark_Obj(Player, { { 2, 850, 800, 30000, "2" } })
    Trial.Slime = cMobRegen_XY(Field, "Slime", 850, 800, 0)
    Trial.Honeying = cMobRegen_XY(Field, "Honeying", 750, 800, 0)
    cMobDetectRange(Trial.Slime, 0)
    cSetAIScript("RouVal01", Trial.Slime)
    cAIScriptFunc(Trial.Slime, "Entrance", "SlimeEntrance")
    cAIScriptSet(Trial.Slime)
    cAnimate(Trial.Slime, "start", "Dance")
    Trial.Door = cDoorBuild(Field, "ValDoor", 800, 850, 0, 1000)
    cSetAbstate(Player, "StaImmortal", 1, 20000)
    cViewSlotEquip(Player, "ShortSword")
end

-- the slime's AI: each turn while it lives
function SlimeEntrance(Handle, Field)
    if Trial ~= nil and Trial.SlimeSeen == nil then
        Trial.SlimeSeen = cObjectHP(Handle)
        cAssertLog("RouVal01: the slime stands with " .. Trial.SlimeSeen .. " HP, its target " .. tostring(cTargetHandle(Handle)))
    end
end

function TrialOpen(Player)
    cExecCheck("TrialOpen")
    cDoorAction(Trial.Door, "ShrineBlock", "open")
    cAssertLog("RouVal01: the blessing had " .. tostring(cAbstateRestTime(Player, "StaImmortal")) .. " ms left")
    cResetAbstate(Player, "StaImmortal")
    cHeal(Player, 50)
    cDelDirectionalArrow(Player)
    local Near = 0
    for _, Handle in ipairs({ cNearObjectList(Player, 200, 1) }) do
        if Handle ~= 0 then Near = Near + 1 end
    end
    cAnimate(Trial.Slime, "stop")
    cKillObject(Trial.Slime)
    cCastTeleport(Trial.Honeying, 760, 820)
    cNPCVanish(Trial.Honeying)
    cAssertLog("RouVal01: " .. Near .. " near, the slime dead: " .. tostring(cIsObjectDead(Trial.Slime)) .. ", mobs " .. cObjectCount(Field, 1))
    cMobSuicide(Field)
    cGroupRegenInstance(Field, "HoneyField")
    Trial.Step, Trial.Next = TrialInside, cCurSec() + 1
end

function TrialInside(Player)
    Trial.Step = nil
    cLinkTo(Player, "RouVal01", 800, 900)
end

function TrialEnd(Player)
    cNotice(Field, "RouVal01", "TrialEnds")
    cQuestResult(Field, "Success")
    cLinkToAll(Field, "Rou", 500, 510)
    Trial = nil
end
