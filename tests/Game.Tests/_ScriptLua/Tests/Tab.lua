local M = {log = ""}
return setmetatable(M, {__index = function(_, k)
    return function(_, a) M.log = M.log .. k:sub(-6) .. (tonumber(a) or "") end
end})
