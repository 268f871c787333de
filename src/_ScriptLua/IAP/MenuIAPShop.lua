-- The shop screen's part in purchases: it logs each result.
local M = {}

function M.PurchaseComplete(result, product)
    print("purchase result " .. tostring(result) .. " " .. tostring(product))
end

return M
