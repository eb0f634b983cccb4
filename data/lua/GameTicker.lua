-- The Lua side of the game clock: the Lua ticker hands it the time each frame.
local GameTicker = { time = 0, bias = 0 }

function GameTicker.updateNow(now)
    GameTicker.time = now
end

return GameTicker
