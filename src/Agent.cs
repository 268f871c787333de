/*
 * Drives a player rider forward along +z in two lanes. It can jump and change lanes, and it can
 * ride a TrackGroup path with physics off. Update checks for the ground, for falls and moves the
 * camera, while FixedUpdate sets velocities and forces for each MotoState. Trigger contacts switch
 * mode, speed or state. Lua scripts steer the one live Agent through the static *_Lua wrappers on
 * `current`, and each event is reported back through SendLuaMessage. Start is Ready then
 * MoveStart; after a death, ReSpawnReady puts the rider back in Ready and ReSpawn resumes Move.
 */
using UnityEngine;

using common;
using lua;

public class Agent : MonoBehaviour {
    /// <summary>
    /// Set by the latest Awake and cleared in OnDestroy. The static wrappers use it without a null
    /// check, so they need a live Agent.
    /// </summary>
    static public Agent current = null;

    public enum MotoState {
        Idle,
        Ready,
        Pause,
        Move,
        Die,
        Win,
        
        _Count,
    }

    public enum MoveMode {
        MM_Normal,
        MM_Track,

        _Count,
    }

    /// <summary>
    /// The values -1 and 1 are also the target local x of each lane and the sign of the lateral
    /// velocity.
    /// </summary>
    public enum RaceLine {
        Left = -1,
        Right = 1,
    }

    public float moveBaseSpeed;
    public float jumpBaseSpeed;
    /// <summary>
    /// Used as the length of a jump's force curve, not as a delay between jumps.
    /// </summary>
    public float jumpBaseCoolDown;
    public float moveForce;
    public float horizonSpeed;
    public float rotSpeed;
    public GameObject goMoto;
    public GameObject goLight;
    public GameObject fxSpeedLine;
    public GameObject fxLanding;
    public GameObject fxEatCoin;

    public Transform bottomPoint;

    public GameObject prefabExplosion;

    private MotoState motoState;

    /// <summary>
    /// Current forward speed: the base value, or four times it after a SpeedUp trigger until the
    /// next TrackEnd.
    /// </summary>
    private float moveSpeed;
    private float jumpSpeed;

    private bool grounded;

    private RaceLine raceLine = RaceLine.Left;

    private bool horizonMoving = false;
    private bool jumping = false;

    /// <summary>
    /// Taken from realtimeSinceStartup, so the jump curve runs on unscaled real time.
    /// </summary>
    private float jumpStartTime = 0;

    private Rigidbody rigidBody;
    private Animator animator;
    private Animator reviveAnimator;

    private Vector3 cameraOffset;

    private MoveMode moveMode;
    private TrackGroup trackGroup;

    /// <summary>
    /// Distance travelled along trackGroup in track mode; it wraps at the track length.
    /// </summary>
    private float distance = 0;

    /// <summary>
    /// Offset along z applied at respawn: -16 after a fall, otherwise 0.
    /// </summary>
    private float reviveDistance = 0;
    /// <summary>
    /// Real time of the last ReSpawnReady; obstacles are ignored for 6 seconds after it.
    /// </summary>
    private float reviveCooldown = 0;
    
    private Camera cam;
    private Vector3 oriCameraPos;
    private Vector3 targetCameraPos;

    private LuaTable agentMsgReceiver;

    private Transform fxSpark;
    
    /// <summary>
    /// Grows by moveSpeed per second while in Move, whatever the actual velocity; TotalDistance_Lua
    /// reads it.
    /// </summary>
    private float moveTotalDistance = 0;

    // Unity functions

    void Awake() {
        // Camera.main and Init.luaVm must both exist before this Awake runs.
        cam = Camera.main;
        oriCameraPos = cam.transform.position;
        targetCameraPos = oriCameraPos;

        rigidBody = GetComponent<Rigidbody>();
        animator = GetComponent<Animator>();

        reviveAnimator = goMoto.GetComponent<Animator>();

        motoState = MotoState.Ready;

        moveSpeed = moveBaseSpeed;

        fxSpeedLine.SetActive(false);
        fxLanding.SetActive(false);

        current = this;

        Lua lua = Init.luaVm;
        // Module table that receives every OnMessage call; it is released in OnDestroy.
        agentMsgReceiver = (LuaTable)lua.Require("Game.AgentMsgReceiver");
    }
    void OnDestroy() {
        if (agentMsgReceiver != null) {
            agentMsgReceiver.Dispose();
            agentMsgReceiver = null;
        }
        current = null;
    }

    void Start() {
        // Fixed offset from rider to camera, measured once in Start from the scene layout.
        cameraOffset = cam.transform.position - transform.position;

        fxSpark = goMoto.transform.Find("fxSpark");
        if (fxSpark != null) {
            fxSpark.gameObject.SetActive(false);
        }
    }

    void Update() {
        // Grounded when the line from the rider's origin to bottomPoint hits a collider on the
        // Ground layer.
        grounded = Physics.Linecast(transform.position, bottomPoint.position, LayerMask.GetMask("Ground"));

        // The speed lines show only at close to full speed. For example, with moveSpeed 10 they
        // appear once velocity.z reaches 9.
        fxSpeedLine.SetActive(motoState == MotoState.Move && moveMode == MoveMode.MM_Normal && rigidBody.velocity.z >= moveSpeed - 1.0f);

        if (fxSpark != null) {
            fxSpark.gameObject.SetActive(moveMode == MoveMode.MM_Track);
        }

        if (motoState == MotoState.Ready) {
            // Eases the camera toward targetCameraPos, closing about 2*deltaTime of the gap per
            // frame.
            cam.transform.position = Vector3.Lerp(cam.transform.position, targetCameraPos, Time.deltaTime * 2);

            transform.rotation = Quaternion.identity;
        } else if (motoState == MotoState.Move) {
            if (moveMode == MoveMode.MM_Normal) {
                bool fallDown = false;
                // Three ways to lose the run: below y -1, tilted past 90 degrees (up vector
                // pointing down), or forward speed under 1, which means something blocked the
                // rider.
                fallDown = fallDown || transform.localPosition.y < -1;
                fallDown = fallDown || Vector3.Dot(transform.up, Vector3.up) < 0;
                fallDown = fallDown || rigidBody.velocity.z < 1;
                if (fallDown) {
                    // Set before Die so that the respawn puts the rider 16 units back, behind the
                    // spot it fell from.
                    reviveDistance = -16;
                    Die();
                }
            }

            moveTotalDistance += moveSpeed * Time.deltaTime;
        } else if (motoState == MotoState.Die) {
            cam.transform.position = Vector3.Lerp(cam.transform.position, targetCameraPos, Time.deltaTime * 2);
        }
    }

    void FixedUpdate() {
        if (motoState == MotoState.Move) {
            if (moveMode == MoveMode.MM_Normal) {
                Vector3 v = rigidBody.velocity;
                // Resets forward speed every physics step and keeps x and y, which lane changes
                // and jumps control.
                rigidBody.velocity = new Vector3(v.x, v.y, moveSpeed);

                FinishMoveAndJump();

                Vector3 cameraPos = cam.transform.position;

                // The camera's x and y ease back to their start values while z stays locked to the
                // rider at the fixed offset.
                cam.transform.position = new Vector3(Mathf.Lerp(cameraPos.x, oriCameraPos.x, Time.deltaTime * 5), Mathf.Lerp(cameraPos.y, oriCameraPos.y, Time.deltaTime * 5), cameraOffset.z + transform.position.z);
            } else {
                distance += moveSpeed * Time.deltaTime;
                // Wraps once per step. For example, length 100 and distance 101.5 give 1.5.
                if (distance > trackGroup.length) {
                    distance -= trackGroup.length;
                }

                Vector3 position, dir, normal, right;
                trackGroup.GetInterpolatedPointByDist(distance, out position, out dir, out normal, out right);

                transform.position = position;

                Quaternion rot = Quaternion.LookRotation(dir, normal);
                // Turns smoothly toward facing dir with normal as up, instead of snapping to it.
                transform.rotation = Quaternion.Slerp(transform.rotation, rot, Time.deltaTime * rotSpeed);

                // In track mode the camera follows rigidly, with no easing.
                cam.transform.position = cameraOffset + transform.position;
            }
        } else if (motoState == MotoState.Pause) {
            rigidBody.velocity = Vector3.zero;
        } else if (motoState == MotoState.Die) {
            rigidBody.velocity = Vector3.zero;
        } else if (motoState == MotoState.Win) {
            // After a Win the rider keeps rolling forward and finishes any jump or lane change in
            // progress.
            Vector3 v = rigidBody.velocity;
            rigidBody.velocity = new Vector3(v.x, v.y, moveSpeed);

            FinishMoveAndJump();
        }
    }

    private void  FinishMoveAndJump () {
        Vector3 v = rigidBody.velocity;

        if (jumping) {
            float duration = jumpBaseCoolDown;
            // t goes from 0 to 1 over jumpBaseCoolDown seconds.
            float t = Mathf.Clamp01((Time.realtimeSinceStartup - jumpStartTime) / duration);
            float sin = Mathf.Sin(Mathf.Lerp(0, 1, t) * Mathf.PI);

            float sign = Mathf.Sign(0.5f - t);
            // The force is +jumpSpeed at t=0, falls to 0 at t=0.5 and turns downward, reaching
            // -jumpSpeed at t=1. For example, with jumpSpeed 100, t=0.25 gives about +29 and
            // t=0.75 about -29. Past t=1 it keeps pressing down at full strength until the rider
            // is grounded.
            rigidBody.AddForce(Vector3.up * (jumpSpeed * sign * (1.0f - sin)));

            if (t >= 1.0f && grounded) {
                jumping = false;
                animator.SetTrigger("jumpOver");

                SendLuaMessage("AE_JumpOver");

                // Switching the effect off and then on again restarts it on each landing.
                fxLanding.SetActive(false);
                fxLanding.SetActive(true);
            }
        }

        if (horizonMoving) {
            // Lateral speed toward the target lane: raceLine (-1 or 1) times horizonSpeed.
            rigidBody.velocity = new Vector3((int)raceLine * horizonSpeed, v.y, v.z);

            // Snaps when within 0.1 of the lane, or when past it on the same side. For example,
            // with target 1, x=1.05 or x=1.3 both snap. Snapping also zeroes the sideways
            // velocity.
            if (Mathf.Abs(transform.localPosition.x - (int)raceLine) < 0.1f || transform.localPosition.x * (int)raceLine > 0.0f && Mathf.Abs(transform.localPosition.x) > Mathf.Abs((int)raceLine)) {
                Vector3 p = transform.localPosition;
                rigidBody.velocity = new Vector3(0, v.y, v.z);
                transform.localPosition = new Vector3((int)raceLine, p.y, p.z);
                horizonMoving = false;
            }
        }
    }

    void MoveStart() {
        motoState = MotoState.Move;
        rigidBody.velocity = new Vector3(rigidBody.velocity.x, rigidBody.velocity.y, moveSpeed);
    }

    void HorizontalMove(int dir) {
        if (motoState == MotoState.Move) {
            // Any dir that is not positive, including 0, means left. The lane changes only if the
            // rider is in the other lane, but the message is sent either way.
            if (dir > 0) {
                if (raceLine == RaceLine.Left) {
                    raceLine = RaceLine.Right;
                    horizonMoving = true;
                }
            } else {
                if (raceLine == RaceLine.Right) {
                    raceLine = RaceLine.Left;
                    horizonMoving = true;
                }
            }

            SendLuaMessage("AE_HorizontalMove");
        }
    }

    void Jump(float speed) {
        if (motoState == MotoState.Move && !jumping) {
            // The input is clamped to [0.6, 1]. For example, 0.3 gives a jump of 0.6 *
            // jumpBaseSpeed. Calls made mid-jump or outside Move are ignored.
            float s = Mathf.Clamp(speed, 0.6f, 1f);
            jumpSpeed = s * jumpBaseSpeed;
            jumpStartTime = Time.realtimeSinceStartup;
            jumping = true;
            animator.SetTrigger("jump");

            SendLuaMessage("AE_Jump");
        }
    }

    void ForceChangeRaceLine(RaceLine line) {
        raceLine = line;
        // Sets horizonMoving even when the lane is unchanged, so the rider is pulled back to the
        // exact lane x.
        horizonMoving = true;
    }

    // Collision functions

    private void OnTriggerEnter(Collider other) {
        // All triggers are ignored unless the rider is in the Move state.
        if (motoState == MotoState.Move) {
            if (other.tag == "Disk") {
                GameObject fx = Object.Instantiate(fxEatCoin);
                fx.transform.position = other.transform.position;
                Object.Destroy(fx, 1.5f);

                SendLuaMessage("AE_GainCoin");

                Object.Destroy(other.gameObject);
            } else if (other.tag == "Obstacle") {
                if (Time.realtimeSinceStartup - reviveCooldown >= 6) {
                    Die();
                }
            } else if (other.tag == "SpeedUp") {
                // Set to four times the base, not multiplied, so a second pad keeps the same
                // speed.
                moveSpeed = moveBaseSpeed * 4;

                SendLuaMessage("AE_SpeedUp");
            } else if (other.tag == "TrackStart") {
                // The TrackGroup may sit on the trigger or on any parent of it.
                TrackGroup group = other.GetComponentInParent<TrackGroup>();
                if (group != null) {
                    MoveTrackMode(group);

                    if (group.name == "Track_Loop") {
                        goLight.SetActive(false);
                    }
                }
            } else if (other.tag == "TrackEnd") {
                RaceLine dir = RaceLine.Left;
                switch (other.gameObject.name) {
                case "EndLeft":
                    dir = RaceLine.Left;
                    break;
                case "EndRight":
                    dir = RaceLine.Right;
                    break;
                // End triggers with other names keep the current lane.
                default:
                    dir = raceLine;
                    break;
                }

                if (trackGroup != null) {
                    SendLuaMessage("AE_TrackEnd", trackGroup.trackName);

                    if (trackGroup.name == "Track_Loop") {
                        goLight.SetActive(true);
                    }
                }

                MoveNormalMode(dir);
                // Also ends any SpeedUp boost.
                moveSpeed = moveBaseSpeed;
            } else if (other.tag == "Win") {
                motoState = MotoState.Win;

                // The state changes now; Lua hears about the win 1.5 seconds later.
                CommonApplication.DelayExecute(1.5f, () => {
                    SendLuaMessage("AE_Win");
                });
            } else if (other.tag == "Tuto") {
                // Takes the second '_'-separated part of the name. For example, "Tuto_3" gives
                // "3". The name must contain an underscore.
                var tutoIndex = other.gameObject.name.Split(new char[]{'_'})[1];
                
                SendLuaMessage("AE_Tuto", tutoIndex);
            }
        }
    }

    private void MoveNormalMode(RaceLine dir) {
        // Turns physics back on and restores forward speed before the lane snap.
        rigidBody.isKinematic = false;

        Vector3 v = rigidBody.velocity;
        rigidBody.velocity = new Vector3(v.x, v.y, moveSpeed);

        trackGroup = null;
        moveMode = MoveMode.MM_Normal;

        ForceChangeRaceLine(dir);
    }

    private void MoveTrackMode(TrackGroup group) {
        moveMode = MoveMode.MM_Track;
        // Kinematic mode stops physics fighting the per-step position writes in FixedUpdate.
        rigidBody.isKinematic = true;

        trackGroup = group;
        // Every track ride starts from the beginning of the path.
        distance = 0;
    }

    // Game logic functions

    private void Die() {
        GameObject fx = Instantiate(prefabExplosion, transform) as GameObject;
        Destroy(fx, 1.5f);

        motoState = MotoState.Die;
        goMoto.SetActive(false);

        // offset runs from rider to camera, so this moves the camera 20% of the way toward the
        // rider. For example, offset (0,5,-10) moves it by (0,-1,2).
        targetCameraPos = cam.transform.position - cameraOffset * 0.2f;

        SendLuaMessage("AE_Die");

        CommonApplication.DelayExecute(1.5f, () => {
            // Gives the explosion time to play before Lua handles the death.
            SendLuaMessage("AE_DieOver");
        });
    }

    private void ReSpawn() {
        motoState = MotoState.Move;
        rigidBody.velocity = new Vector3(rigidBody.velocity.x, rigidBody.velocity.y, moveSpeed);
    }

    private void ReSpawnReady() {
        goMoto.SetActive(true);

        // A death on a track ends the track ride; the rider comes back in normal mode.
        rigidBody.isKinematic = false;
        trackGroup = null;
        moveMode = MoveMode.MM_Normal;

        Vector3 pos = transform.localPosition;
        // Back in the current lane at height 3, shifted along z by reviveDistance.
        transform.localPosition = new Vector3((int)raceLine, 3, pos.z + reviveDistance);

        transform.rotation = Quaternion.identity;

        reviveDistance = 0;

        // Lines the camera target up with the new position so that Ready eases it back into place.
        targetCameraPos = new Vector3(oriCameraPos.x, oriCameraPos.y, cameraOffset.z + transform.position.z);

        // Ready holds the rider still; ReSpawn is needed to move again.
        motoState = MotoState.Ready;
        reviveCooldown = Time.realtimeSinceStartup;
        reviveAnimator.SetTrigger("revive");
    }

    private void Pause() {
        motoState = MotoState.Pause;
    }

    private void Resume() {
        motoState = MotoState.Move;
        rigidBody.velocity = new Vector3(rigidBody.velocity.x, rigidBody.velocity.y, moveSpeed);
    }

    // lua export

    static public void MoveStart_Lua() {
        current.MoveStart();
    }

    static public void ReSpawnReady_Lua() {
        current.ReSpawnReady();
    }

    static public void ReSpawn_Lua() {
        current.ReSpawn();
    }

    static public void HorizontalMove_Lua(int dir) {
        current.HorizontalMove(dir);
    }

    static public void Jump_Lua(float speed) {
        current.Jump(speed);
    }

    static public Vector3 Position_Lua() {
        return current.transform.position;
    }

    static public void Pause_Lua() {
        current.Pause();
    }

    static public void Resume_Lua() {
        current.Resume();
    }

    static public int TotalDistance_Lua() {
        // Truncated toward zero. For example, 12.9 gives 12.
        return (int)current.moveTotalDistance;
    }

    static public bool CheckJumping_Lua() {
        return current.jumping;
    }

    static public bool CheckMoving_Lua() {
        return current.motoState == Agent.MotoState.Move;
    }

    // message handling

    void SendLuaMessage(string msg, string arg = null) {
        // Calls the module's static OnMessage with the event name and arg, which is null when none
        // is given.
        agentMsgReceiver.InvokeStatic("OnMessage", msg, arg);
    }
}
