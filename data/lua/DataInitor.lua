-- Game data set-up, run once the Lua state is built.
local DataInitor = {}

function DataInitor.init()
    print("DataInitor.init")
end

return DataInitor
