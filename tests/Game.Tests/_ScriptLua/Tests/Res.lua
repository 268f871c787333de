local M = {}
function M.load(uri, pivot)
    import("ResMgr").LoadResourceAsync_Lua(uri, pivot, function(o) M[uri] = o or false end)
end
return M
