-- The login bar shown while the version rotation checks the assets.
local bar = {}

function bar:onInit(r) print("Bar_AbDownloadVideo: shown") end
function bar:setPhase(r, phase) end
function bar:onUpdate(r, loaded, total, speed) end
function bar:onErrorCode(r, code) end
function bar:onError(r, code) end
function bar:onDestroy(r) print("Bar_AbDownloadVideo: closed") end
function bar:setVersion(r, v) end
function bar:Dispose() end

return bar
