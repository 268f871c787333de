-- In-app purchases: the store list, the pay records and the pay check, asked of the game server.
local url = "http://127.0.0.1:18080/api"

local WebRequest2 = import("WebRequest2_Lua")
local JSON = import("SimpleJSON.JSON")

local M = { packages = {}, listed = false }

function M:GetPackages()
    return self.packages
end

function M:CheckPackages()
    return self.listed
end

function M:SendGetStoreList(store)
    WebRequest2.Post_Lua(url, "GetStoreList", { store = store }, function(ok, payload)
        if not ok then
            return
        end
        local list = JSON.Parse(payload)["packages"]
        local packages = {}
        for i = 0, list.Count - 1 do
            local p = list[i]
            packages[#packages + 1] = { packageID = p["packageID"].Value, productType = p["productType"].Value }
        end
        self.packages = packages
        self.listed = true
    end)
end

function M:SendGetPayRecords()
    WebRequest2.Post_Lua(url, "GetPayRecords", {}, function(ok, payload)
        if ok then
            self.records = JSON.Parse(payload)["records"]
        end
    end)
end

function M:SendPayRequest(storeSpecificId, transactionID, receipt, store, complete)
    local params = { packageID = storeSpecificId, transactionID = transactionID, receipt = receipt, store = store }
    WebRequest2.Post_Lua(url, "PayCheck", params, function(ok, payload)
        complete(ok and JSON.Parse(payload)["paid"].AsBool)
    end)
end

return M
