local found = pcall(require, "Tests.Nope")
import("No.Such")
import("No.Such")
return { go = import("UnityEngine.GameObject"), lb = import("lua.LuaBehaviour"), fsm = import("PlayMakerFSM"), found = found }
