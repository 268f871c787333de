local P = import("PointcutMgr_Lua")
local M = { log = "" }
local function t(s) M.log = M.log .. "t" .. tostring(s) end
local function c(rt, rc) M.log = M.log .. "c" .. rt .. "," .. rc end
function M.enter(id, share)
    P.EnterPoint(id, share and { share = share }, t, c)
end
function M.trigger(id) P.TriggerPointcut(id, t, c) end
function M.could(id) return P.CouldShow(id) end
function M.tables(id)
    local v, l, r = P.GetPointCutCurValue(id), P.GetPointCutLimition(id), P.GetPointCutReward(id)
    return table.concat({ v.reach, v.triggerReach, tostring(v.limitation), l.reach, l.triggerReach,
        tostring(l.limitation), r.RewardType, r.RewardCount }, " ")
end
return M
