-- The game's Lua entry: LuaManager.Start calls main once the Lua state is built.
local Main = {}

function Main.main()
    print("Main.main: Lua entry runs, server mode " .. tostring(require("xserver").mode))
end

return Main
