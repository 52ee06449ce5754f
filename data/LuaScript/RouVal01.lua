-- The valley's map script: Main runs on each turn of the server's loop; on its first turn it builds a door.
local LastSecond = -60
local DoorBuilt = false

function Main(Handle)
    if not DoorBuilt then
        DoorBuilt = true
        cDoorBuild(Handle, "Door", 240, 200, 90, 100)
    end
    local Now = cCurSec()
    if Now - LastSecond >= 60 then
        LastSecond = Now
        cAssertLog("RouVal01: the valley's Lua script runs")
    end
end
