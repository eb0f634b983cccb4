-- The login bar shown while the game data is set up.
local bar = {}

function bar:onInit(r) print("Bar_InitData: shown") end
function bar:setPhase(r, phase) end
function bar:onUpdate(r, loaded, total, speed) end
function bar:onErrorCode(r, code) end
function bar:onError(r, code) end
function bar:onDestroy(r) print("Bar_InitData: closed") end
function bar:setVersion(r, v) end
function bar:Dispose() end

return bar
