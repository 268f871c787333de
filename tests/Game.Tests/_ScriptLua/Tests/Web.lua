local W = import("WebRequest2_Lua")
local M = {}
function M.Get(url) W.Download_Lua(url, function(b) M[url] = b or "nil" end) end
function M.Post(url, fn)
    W.Post_Lua(url, fn, { id = 7, name = "a b" }, function(...)
        local ok, payload = ...
        M[url .. fn] = select("#", ...) .. tostring(ok) .. (payload or "")
    end)
end
return M
