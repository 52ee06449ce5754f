-- The kingdom arena's script (kingdom quest 30 on KQRou): the first player who comes into the quest's map gets the
-- quest's timer and is struck by the arena's slime; three seconds later everyone in the map is counted the quest's slime,
-- rewarded, the timer goes and the kingdom quest ends.
local Field
local Arena

function Main(Handle)
    cExecCheck("Main")
    if Field == nil then
        Field = Handle
        cSetFieldScript(Field, "KQ/KQRou")
        cFieldScriptFunc(Field, "MapLogin", "PlayerMapLogin")
    end
    if Arena ~= nil and Arena.End ~= nil and cCurSec() >= Arena.End then
        Arena.End = nil
        cQuestMobKill_AllInMap(Field, 30, "Slime", 1)
        cReward(Field, "Arena")
        cVanishTimer(Field)
        cEndOfKingdomQuest(Field)
        cAssertLog("KQRou: the arena's kingdom quest ends, " .. cGetKQLimitSecond(Field) .. " seconds left to it")
    end
end

function PlayerMapLogin(Field, Player)
    cExecCheck("PlayerMapLogin")
    if Arena ~= nil then
        return
    end
    cAssertLog("KQRou: " .. cGetPlayerName(Player) .. " fights for team " .. cGetKQTeamType(Player))
    cShowKQTimerWithLife(Field, cGetKQLimitSecond(Field))
    Arena = { Slime = cMobRegen_XY(Field, "Slime", 310, 300, 0), End = cCurSec() + 3 }
    cSkillBlast(Arena.Slime, Player, "MobAttack01")
end
