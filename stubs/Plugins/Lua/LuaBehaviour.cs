// Replaces the game's third-party Lua binding (on KeraLua): the VM's host object and module-bound behaviours.
using UnityEngine;

namespace lua
{
    /// <summary>Owns a Lua state (standard libs, the scriptLoader searcher, import); closes it on destroy.</summary>
    public class LuaStateBehaviour : MonoBehaviour
    {
        public Lua luaVm;

        public static LuaStateBehaviour Create()
        {
            GameObject go = new GameObject("LuaStateBehaviour");
            DontDestroyOnLoad(go);
            LuaStateBehaviour b = go.AddComponent<LuaStateBehaviour>();
            b.luaVm = new Lua();
            return b;
        }

        void OnDestroy()
        {
            if (luaVm != null)
            {
                luaVm.Close();
                luaVm = null;
            }
        }
    }

    /// <summary>
    /// Binds the Lua module named by luaScript (required through the VM given to SetLua) to this
    /// GameObject; messages call module.name(gameObject[, arg]) when the module has such a function.
    /// </summary>
    public class LuaBehaviour : MonoBehaviour
    {
        static Lua vm;

        public string luaScript;

        LuaTable module;
        string tried;

        public static void SetLua(Lua lua)
        {
            vm = lua;
        }

        void Awake()
        {
            Bind();
        }

        void OnDestroy()
        {
            if (module != null)
            {
                module.Dispose();
                module = null;
            }
        }

        // Also tried on a message, for a behaviour whose luaScript is set after AddComponent (once per name).
        bool Bind()
        {
            if (module == null && vm != null && !vm.closed && !string.IsNullOrEmpty(luaScript) && luaScript != tried)
            {
                tried = luaScript;
                module = vm.Require(luaScript) as LuaTable;
            }
            return module != null;
        }

        public void SendLuaMessage(string name, object arg)
        {
            if (Bind())
            {
                module.Send(name, gameObject, arg);
            }
        }

        public void SendLuaMessage2(string name)
        {
            if (Bind())
            {
                module.Send(name, gameObject);
            }
        }
    }
}
