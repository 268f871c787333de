/*
 * Boots the game when its scene object wakes, initializing the shared managers in a fixed order.
 * It then finds or creates a persistent stub object that owns the Lua VM and updates DlcMgr and
 * PointcutMgr every frame. The static luaVm reads that VM through the stub, so it is usable only
 * after Init.Awake has run. CheckNetWork, InitFed and CheckInitFedSuccess work with a PlayMakerFSM
 * on the same object and report results as FSM events. DownloadDlc points DlcMgr at the server
 * named in the Fed config and starts a coroutine that downloads the mandatory bundles.
 */
using UnityEngine;
using lua;
using UnityEngine.EventSystems;
using federation;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering.PostProcessing;


public class Init : MonoBehaviour {

    /// <summary>
    /// Dereferences initStub, which Awake assigns; reading this before any Init has woken throws a
    /// NullReferenceException.
    /// </summary>
    public static lua.Lua luaVm
    {
        get
        {
            return initStub.luaState.luaVm;
        }
    }

    void Awake()
    {
        // ResCacheMgr.Init, called in this sequence, subscribes the low-memory handler and
        // installs the DlcImage sprite loader.
        InstanceTemplate<common.Common>.instance.Init();

        InstanceTemplate<DlcMgr>.instance.Initialize();
        InstanceTemplate<common.pointcut.PointcutMgr>.instance.Initialize();
        InstanceTemplate<ResCacheMgr>.instance.Init();
        InstanceTemplate<Dlc>.instance.Initialize();
        InstanceTemplate<tracking.Tracking>.instance.Initialize();


        // For TestInit
        GameObject stubGO = GameObject.FindGameObjectWithTag(tagInitStub);
        // A stub already tagged in the scene is used (and given its component if it has none); a
        // newly made stub is tagged and kept across scene loads.
        if (stubGO == null)
        {
            // The stub's object name and tag are the same constant, and Unity throws on assigning
            // a tag that is not defined in the project.
            stubGO = new GameObject(tagInitStub);
            stubGO.tag = tagInitStub;
            DontDestroyOnLoad(stubGO);
        }
        // The lookup runs for both found and new stubs; AddComponent on an active object runs
        // _InitStub.Awake at once, so the Lua VM exists before the rest of this method runs.
        initStub = stubGO.GetComponent<_InitStub>();
        if (initStub == null)
        {
            initStub = stubGO.AddComponent<_InitStub>();
        }


        // Does nothing while _fakeMethod is false, and the field starts false.
        PreloadFakeMethod();

        Application.targetFrameRate = 30;

        var layer = Camera.main.GetComponent<PostProcessLayer>();

        // Post-processing is turned off below shader level 4.5 or when either screen side exceeds
        // 2000 pixels; a 1080x2340 screen disables it, while 1080x1920 on level 5.0 keeps it.
        // Camera.main must exist and carry a PostProcessLayer.
        if (SystemInfo.graphicsShaderLevel < 45 || Screen.currentResolution.height > 2000 || Screen.currentResolution.width > 2000)
        {
            layer.enabled = false;
        }

    }

    #region TestInit
    const string tagInitStub = "_InitStub";

    /// <summary>
    /// Static, so luaVm and every Init instance share the one stub set by Awake.
    /// </summary>
    static _InitStub initStub;

    class _InitStub : MonoBehaviour
    {

        public LuaStateBehaviour luaState;

        void Awake()
        {

            // Routes the Lua library's logging to Unity's console; these delegates are set before
            // the VM is created, so any messages logged during creation already use them.
            Config.Log = delegate (string msg)
            {
                Debug.Log(msg);
            };
            Config.LogWarning = delegate (string msg)
            {
                Debug.LogWarning(msg);
            };
            Config.LogError = delegate (string msg)
            {
                Debug.LogError(msg);
            };

            LuaLoaders.CheckAirLuaExist();
            // The loaders are installed before LuaStateBehaviour.Create, so scripts and types
            // requested while the VM starts resolve through LuaLoaders.
            Lua.scriptLoader = LuaLoaders.ScriptLoader;
            Lua.typeLoader = LuaLoaders.TypeLoader;

            luaState = LuaStateBehaviour.Create();
            LuaBehaviour.SetLua(luaState.luaVm);

            //这里本来不需要加载的，但是我需要保证自定义的lua库如我们自己的extlibs在vm启动之后Require才会被require（如果这个库已经启动了）
            var Velrerex = (LuaTable)luaState.luaVm.Require("Velrerex");
            // Releases the C# handle to the returned table, which is not used further here.
            Velrerex.Dispose();
        }

        /// <summary>
        /// Because the stub survives scene loads, these managers keep updating every frame
        /// whichever scene is active.
        /// </summary>
        void Update()
        {
            InstanceTemplate<DlcMgr>.instance.Update();
            InstanceTemplate<common.pointcut.PointcutMgr>.instance.Update();
        }
    }
    #endregion


    private PlayMakerFSM cachedFsm_;

    private PlayMakerFSM cachedFsm
    {
        get
        {
            // Unity's overloaded null check also catches a destroyed component, so the lookup is
            // repeated in that case.
            if( cachedFsm_ == null )
            {
                cachedFsm_ = GetComponent<PlayMakerFSM>();
            }
            return cachedFsm_;
        }
    }

    /// <summary>
    /// 预加载一些假方法，以免在执行时的增加内存发射警告
    /// </summary>
    bool _fakeMethod = false;
    void PreloadFakeMethod()
    {
        if( _fakeMethod )
        {
            var go = new GameObject();
            go.transform.SetSiblingIndex( 0 );
            Color c;
            ColorUtility.TryParseHtmlString( string.Empty, out c );
            Camera.main.WorldToViewportPoint( Vector3.zero );
        }
    }

    public void CheckNetWork()
    {
        // Only the reachable case sends an event; offline, nothing is sent and the FSM waits until
        // this is called again.
        if( Application.internetReachability != NetworkReachability.NotReachable )
        {
            cachedFsm.SendEvent( "CE_Network_Reachable" );
        }
    }


    public void InitFed()
    {
        // The old Fed instance is destroyed first so Init always runs on a fresh one; success is
        // not signalled here and must be polled through CheckInitFedSuccess.
        InstanceTemplate<Fed>.DestroyInstance();
        InstanceTemplate<Fed>.instance.Init( BuildEnv.clientId, () =>
            {
                // 初始化失败
                cachedFsm.SendEvent( "CE_InitFed_Fail" );
            }, null );
    }

    public void CheckInitFedSuccess()
    {
        if( InstanceTemplate<Fed>.instance.isInitialized )
        {
            cachedFsm.SendEvent( "CE_Fed_Inited" );
        }
    }

    public void DownloadDlc()
    {
        // The root URL comes from the Fed config value DlcServer, so Fed must be initialized
        // before this is called.
        InstanceTemplate<DlcMgr>.instance.UpdateRootUrlAndServerVer(
            InstanceTemplate<Fed>.instance.Eve_GetConfig( "DlcServer" )
            , "0.0.1"
            );
        StartCoroutine( CheckDLC() );
    }

    IEnumerator CheckDLC()
    {
        // Polled once per frame until DlcMgr can start downloading.
        while( !InstanceTemplate<DlcMgr>.instance.isReadyForDownloading )
        {
            yield return null;
        }
        if( InstanceTemplate<DlcMgr>.instance.hasRequiredBundles )
        {
            DlcDownloader.AsyncOperation op;
            InstanceTemplate<DlcMgr>.instance.StartDownloadMandatory( out op );
            // ArrangeAllOnDemandPacks runs on every frame where the operation reports Timeout or
            // BrokenLocalFiles, so it can run many times before isDone.
            while( !op.isDone )
            {
                if( op.success == DlcDownloader.Error.Timeout ||
                    op.success == DlcDownloader.Error.BrokenLocalFiles )
                {
                    InstanceTemplate<Dlc>.instance.ArrangeAllOnDemandPacks();
                }
                yield return null;
            }
        }
    }

}
