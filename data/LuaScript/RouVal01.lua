-- The valley's map script: Main runs on each turn of the server's loop.
local LastSecond = -60

function Main(Handle)
    local Now = cCurSec()
    if Now - LastSecond >= 60 then
        LastSecond = Now
        cAssertLog("RouVal01: the valley's Lua script runs")
    end
end
