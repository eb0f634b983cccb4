-- Language tables of the Lua side.
local xlang = { lang = nil }

function xlang.init(lang)
    xlang.lang = lang
end

return xlang
