-- Receives the rider's events from Agent: OnMessage(msg, arg), arg nil when unused; logs each.
local M = {}

function M.OnMessage(msg, arg)
    print("Agent", msg, arg)
end

return M
