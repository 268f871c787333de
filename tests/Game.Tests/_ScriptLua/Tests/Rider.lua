local A = import("Agent")
local M = {}
local function s(...) local r = {} for i, v in ipairs{...} do r[i] = tostring(v) end return table.concat(r, " ") end
function M.Go()
    local m = A.CheckMoving_Lua()
    A.MoveStart_Lua() A.Jump_Lua(0.5) A.HorizontalMove_Lua(1)
    return s(m, A.CheckMoving_Lua(), A.CheckJumping_Lua())
end
function M.Where() local p = A.Position_Lua() return s(p.x, math.floor(p.y + 0.5), math.floor(p.z), A.TotalDistance_Lua()) end
function M.Pause() A.Pause_Lua() local m = A.CheckMoving_Lua() A.Resume_Lua() return s(m, A.CheckMoving_Lua()) end
function M.Revive() A.ReSpawnReady_Lua() local m = A.CheckMoving_Lua() A.ReSpawn_Lua() return s(m, A.CheckMoving_Lua(), M.Where()) end
function M.Obs(go)
    local o = import("ObsAgent")():Setup(go)
    o.SetLocalPosition(1, 2, 3)
    o.Update()
    return s(o.GetPosition()) .. " " .. s(o.GetLocalPosition())
end
return M
