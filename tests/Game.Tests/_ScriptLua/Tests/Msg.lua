local M = { got = "" }
function M.InitTabNum(go, n) M.got = go.name .. n end
function M.OnTabChangeActive(go) M.got = M.got .. go.name end
return M
