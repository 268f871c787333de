-- The project's Lua extension library entry.
local Velrerex = {}

return Velrerex
