-- Server settings; LuaManager sets mode from the start's arguments.
return { mode = 0 }
