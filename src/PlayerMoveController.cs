/*
 * Moves a player character across a map built from Foothold colliders. The local player is driven
 * by keyboard or touch-joystick input, while remote players are only eased toward a target
 * position. Update turns input into arrowX, arrowY, jump and the canDownLie/canChangeMap flags,
 * and it also detects a quick double tap of one horizontal direction. FixedUpdate then uses those
 * values. It first runs CalculateMove or CalculateMoveSwim, which set the horizontal part of move
 * and apply the ladder, wall, portal and damage probes before translating. Next,
 * CalculateVerticalSpeed or its swim variant handles jumping and gravity, and finally
 * PlayerMoveSynchronization sends the position over the WebSocket channel at a throttled rate. All
 * these steps share the fields move, verticalSpeed, isGrounded, isOnLadderRope, the reusable
 * offsetPosition vector and the preallocated NonAlloc hit buffers.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using TouchControlsKit;
using UnityEngine;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    /// <summary>
    /// Implements IPointerDownHandler so that a click on the character either forwards to an NPC
    /// under the pointer or opens the user info panel for this character.
    /// </summary>
    public class PlayerMoveController : MonoBehaviour, IPointerDownHandler
    {
        public short index;
        /// <summary>
        /// While true, the vertical methods return before applying gravity, AmendPosition does not
        /// snap to ground, and the Play*Animation methods other than ladder and rope do nothing.
        /// </summary>
        public ObscuredBool isOnLadderRope;
        public PeltaRen.CharacterLoader characterLoader;
        public CharacterLoader characterLoaderEx;
        public PeltaRen.CharacterBean characterBean;
        public float arrowX;
        public float arrowY;
        /// <summary>
        /// Set true by AmendPosition when a non-wall foothold is hit under the feet, and set false
        /// by jumping, knockback or walking off an edge.
        /// </summary>
        public ObscuredBool isGrounded;
        /// <summary>
        /// Per-second velocity consumed by rt.Translate(move * Time.fixedDeltaTime); x is
        /// horizontal speed and y is copied from verticalSpeed while airborne or set from speedY
        /// while climbing.
        /// </summary>
        public Vector3 move;
        public RectTransform rt;
        /// <summary>
        /// For the local player it holds the last position that was sent; for a remote player it is
        /// the target that FixedUpdate eases toward.
        /// </summary>
        public Vector2 newPosition;
        /// <summary>
        /// Last non-wall foothold stood on; CheckFootholdWall uses it while airborne to block walls
        /// that share its layer group.
        /// </summary>
        public PeltaRen.Foothold prevFoothold;
        public ObscuredBool jump;
        /// <summary>
        /// Set by ChangeMap; while true PlayerMoveSynchronization returns without sending.
        /// </summary>
        public ObscuredBool isTeleportLock;
        private ObscuredFloat speedX;
        private ObscuredFloat speedY;
        private ObscuredFloat gravity;
        private ObscuredFloat jumpStartSpeed;
        /// <summary>
        /// Positive means rising; while airborne CalculateMove copies it into move.y.
        /// </summary>
        private ObscuredFloat verticalSpeed;
        /// <summary>
        /// Hit buffers are sized in Awake and reused every step, so each query can return at most
        /// that many results (4, 4, 1 and 1).
        /// </summary>
        private RaycastHit2D[] raycastHit2Ds;
        private Collider2D[] footholdColliders;
        private Collider2D[] ladderRopeColliders;
        /// <summary>
        /// Layer mask for the "Foothold" layer, used by every ground probe and fall probe.
        /// </summary>
        private int groundMask;
        /// <summary>
        /// Negative cap on falling speed; the swim code uses a quarter of it.
        /// </summary>
        private ObscuredFloat maxFallSpeed;
        private Vector2 footholdColliderSize;
        private Vector2 ladderRopeColliderSize;
        public static Vector2 oldAnchoredPosition = Vector2.zero;
        private string uid;
        private CameraMove cameraMove;
        /// <summary>
        /// True only when this object's name equals the selected character uid, which Awake checks;
        /// most input, damage and network code runs only in that case.
        /// </summary>
        private ObscuredBool isMyPlayer;
        private ObscuredBool canClimb;
        /// <summary>
        /// Container under layer_7 that a climbing character is reparented to when grabbing a
        /// ladder or rope.
        /// </summary>
        private Transform playerParent;
        /// <summary>
        /// 地基
        /// </summary>
        private Transform groundFoothold;
        /// <summary>
        /// Parent transform of the foothold collider that AmendPosition last snapped to; it is
        /// cleared while on a ladder and compared with a ladder's top foothold in CheckLadderRope.
        /// </summary>
        public Transform GroundFoothold
        {
            get { return groundFoothold; }
        }
        /// <summary>
        /// Shared cooldown deadline: jumps, ladder jumps and knockback set it jumpIntervalTime
        /// ahead, and CheckLadderRope refuses a new grab until it passes.
        /// </summary>
        private float nextCanJumpTime;
        private float jumpIntervalTime;
        /// <summary>
        /// Scratch vector whose y alone is ever set; each probe that adds it to rt.position assigns
        /// y first, because another probe may have left a different value.
        /// </summary>
        private Vector3 offsetPosition;
        /// <summary>
        /// Returns the base speed of 125, without the bonuses that SpeedAddition computes.
        /// </summary>
        public float SpeedX
        {
            get { return speedX; }
        }

        private Vector2 footholdWallColliderSize;
        /// <summary>
        /// 玩家受攻击一段时间内不接受攻击
        /// </summary>
        public ObscuredBool isAlreadyAttacked;
        /// <summary>
        /// 30 by 60 hit box used by CheckPlayerInjured; its height is halved while the character is
        /// prone.
        /// </summary>
        private Vector2 playerInjuredColliderSize;
        /// <summary>
        /// 玩家受攻击碰撞盒
        /// </summary>
        private Collider2D[] playerInjuredColliders;
        /// <summary>
        /// Earliest Time.time at which PlayerMoveSynchronization may send again.
        /// </summary>
        private float nextMoveSynchronizationTime;
        /// <summary>
        /// Delayed call that clears isAlreadyAttacked; CheckPlayerInjured stops the previous one
        /// before starting a new one, so the 2 s window restarts on each hit.
        /// </summary>
        public Coroutine playerInjuredCoroutine;
        /// <summary>
        /// Set to rt.position by PlayJumpAnimation the first time it runs while this is still
        /// Vector3.zero.
        /// </summary>
        private Vector3 startFallPosition;
        public ObscuredFloat VerticalSpeed
        {
            get { return verticalSpeed; }
        }

        /// <summary>
        /// isMyPlayer must be settled before playerParent is looked up, because the lookup path
        /// depends on it.
        /// </summary>
        private void Awake()
        {
            // The GameObject name doubles as the player uid; it is compared with the selected uid
            // here and passed to UserInfoPanel on click.
            uid = name;
            //地基碰撞盒子长和高
            footholdColliderSize = new Vector2(30, 4);
            //天梯碰撞盒子长和高
            ladderRopeColliderSize = new Vector2(10, 34);
            
            //地基碰撞盒子长和高
            footholdWallColliderSize = new Vector2(30, 10);
            //玩家受攻击后碰撞盒子长和高
            playerInjuredColliderSize = new Vector2(30, 60);
            // Positions are read from anchoredPosition for networking and from world position for
            // physics, so the object must carry a RectTransform.
            rt = transform as RectTransform;
            // Starting with newPosition equal to the current position means a remote player stays
            // still until newPosition changes.
            newPosition = rt.anchoredPosition;
            characterLoader = rt.GetComponent<PeltaRen.CharacterLoader>();
            // The cast gives null when hotFixEx is not this namespace's CharacterLoader, and
            // Update and the animation methods read this field without a null check.
            characterLoaderEx = characterLoader.hotFixEx as CharacterLoader;
            characterBean = rt.GetComponent<PeltaRen.CharacterBean>();
            //移动速度
            speedX = 125;
            //天梯攀爬速度
            speedY = 90;
            //重力
            gravity = 2000f;
            //跳跃起始速率
            jumpStartSpeed = 555;
            //最大下落速度
            maxFallSpeed = -670;
            //是否接触到地面
            isGrounded = true;
            groundMask = LayerMask.GetMask("Foothold");
            move = Vector3.zero;
            // Buffer sizes bound the results: up to 4 ray hits and 4 foothold overlaps, and only
            // the first ladder or damaging collider.
            raycastHit2Ds = new RaycastHit2D[4];
            footholdColliders = new Collider2D[4];
            ladderRopeColliders = new Collider2D[1];
            playerInjuredColliders = new Collider2D[1];
            // 0.3 s between jumps, also used as the no-regrab delay after leaving a ladder.
            jumpIntervalTime = 0.3f;
            offsetPosition = Vector3.zero;
            // Only the selected character gets the camera reference and isMyPlayer = true.
            if (uid == PeltaRen.GlobalCache.SelectedCharacterUid)
            {
                cameraMove = GameObject.Find("GameCamera").GetComponent<CameraMove>();
                isMyPlayer = true;
            }

            velocity = Vector3.zero;
            // Resolves "layer_7/myPlayer" or "layer_7/otherPlayers" by ownership.
            playerParent = GameObject.Find("layer_7/" + (isMyPlayer ? "myPlayer" : "otherPlayers")).transform;
            // The joystick is looked up on mobile and in the editor, but Update reads it only when
            // Application.isMobilePlatform is true.
            if (Application.isMobilePlatform || Application.isEditor)
            {
                Transform tck = GameObject.Find("/TCK").transform;
                joystick = tck.Find("_TCKCanvas/Panel/Joystick/JoystickBack/Joystick") as RectTransform;
            }

            if (isMyPlayer)
            {
                // Three double-tap slots where 127 means empty; they are created only for the
                // local player, which is the only one whose Update gets past the first check.
                arrowClickStatusArr = new sbyte[] { 127, 127, 127 };
            }
        }

        /// <summary>
        /// Sends position at most every 0.05 s, and an unchanged position only as a heartbeat.
        /// Example: a send at t = 10.00 sets the next allowed time to 10.05. If the player then
        /// stands still, a call at t = 10.5 returns because 10.5 &lt; 10.05 + 1, and a call at t =
        /// 11.06 sends again, so an idle player is re-sent about every 1.05 s.
        /// </summary>
        public void PlayerMoveSynchronization()
        {
            if (isTeleportLock)
            {
                return;
            }
            float time = Time.time;
            if (time < nextMoveSynchronizationTime)
            {
                return;
            }

            Vector2 anchoredPosition = rt.anchoredPosition;
            if (anchoredPosition == this.newPosition && time < nextMoveSynchronizationTime + 1)
            {
                return;
            }
            // Recording the sent position is what makes the unchanged-position test above work on
            // later calls.
            this.newPosition = anchoredPosition;
            nextMoveSynchronizationTime = time + 0.05f;
            DataOutputStream dsStream = new DataOutputStream(8 + 1 + 1);
            dsStream.WriteShort(ChannelCommandConstants.PLAYER_MOVE);
            dsStream.WriteFloat(anchoredPosition.x);
            dsStream.WriteFloat(anchoredPosition.y);
            WebSocketChannelClient.Send(dsStream.ToByteArray());
        }
        
        private void PlayerMoveSynchronization(float newValue)
        {
            Vector2 anchoredPosition = rt.anchoredPosition;
            DataOutputStream dsStream = new DataOutputStream(32);
            dsStream.WriteShort(ChannelCommandConstants.PLAYER_MOVE);
            dsStream.WriteSByte((sbyte)arrowX);
            dsStream.WriteSByte((sbyte)arrowY);
            dsStream.WriteBool(jump);
            dsStream.WriteBool(isOnLadderRope);
            dsStream.WriteBool(characterLoader.isAttacking);
            dsStream.WriteBool(isGrounded);
            dsStream.WriteFloat(anchoredPosition.x);
            dsStream.WriteFloat(anchoredPosition.y);
            WebSocketChannelClient.Send(dsStream.ToByteArray());
        }
        
        private void PlayerMoveSynchronization(bool newValue)
        {
            Vector2 anchoredPosition = rt.anchoredPosition;
            DataOutputStream dsStream = new DataOutputStream(32);
            dsStream.WriteShort(ChannelCommandConstants.PLAYER_MOVE);
            dsStream.WriteSByte((sbyte)arrowX);
            dsStream.WriteSByte((sbyte)arrowY);
            dsStream.WriteBool(jump);
            dsStream.WriteBool(isOnLadderRope);
            dsStream.WriteBool(characterLoader.isAttacking);
            dsStream.WriteBool(isGrounded);
            dsStream.WriteFloat(anchoredPosition.x);
            dsStream.WriteFloat(anchoredPosition.y);
            WebSocketChannelClient.Send(dsStream.ToByteArray());
        }

        /// <summary>
        /// SmoothDamp's running velocity for remote interpolation; it must survive between steps
        /// for the easing to be continuous.
        /// </summary>
        private Vector2 velocity;

        private RectTransform joystick;
        /// <summary>
        /// Double-tap tracker: slot 0 holds the first tapped direction (0 means idle after reset),
        /// slot 1 becomes 0 once that tap is released, and slot 2 holds a second tap in the same
        /// direction.
        /// </summary>
        private sbyte[] arrowClickStatusArr;
        /// <summary>
        /// Deadline one second after the first tap; a second tap after it resets the tracker
        /// without effect.
        /// </summary>
        private float arrowClickStatusNextTime;
        /// <summary>
        /// Request to lie prone: on the joystick it needs y below -60, on the keyboard any down
        /// input.
        /// </summary>
        private ObscuredBool canDownLie;
        /// <summary>
        /// Request to enter a portal: on the joystick it needs y above 60, on the keyboard any up
        /// input.
        /// </summary>
        private ObscuredBool canChangeMap;
        public Pet pet;
        private LadderRope preLadderRope;

        /// <summary>
        /// Gathers input for the local player; each blocking state below zeroes the arrows so
        /// FixedUpdate neither walks nor climbs.
        /// </summary>
        private void Update()
        {
            if (!isMyPlayer)
            {
                return;
            }
            //处于冰冻或炫晕状态不能移动
            if (characterLoaderEx.isFrozen || characterLoaderEx.isDazed)
            {
                // Frozen or dazed: the arrows are cleared before returning, so the last direction
                // does not keep moving the character.
                arrowX = 0;
                arrowY = 0;
                return;
            }
            // Movement is accepted only once FadeInOut.IsFadeOut reports true.
            if (!PeltaRen.FadeInOut.IsFadeOut)
            {
                arrowX = 0;
                arrowY = 0;
                return;
            }
            if (!MapLoader.Instance.IsLoaded)
            {
                arrowX = 0;
                arrowY = 0;
                return;
            }
            if (!CharacterLoader.isInitedMyPlayerBody)
            {
                arrowX = 0;
                arrowY = 0;
                return;
            }
            //如果打开NPC对话面板，禁止玩家移动
            if (GyUtils.IsOpenNpc() || GyUtils.IsOpenTrade())
            {
                arrowX = 0;
                arrowY = 0;
                return;
            }
            if (GyUtils.Instance.IsChatInputFocus())
            {
                arrowX = 0;
                arrowY = 0;
                return;
            }
            if (Application.isMobilePlatform)
            {
                // The joystick knob offset has a ±20 dead zone on each axis.
                Vector2 joystickPosition = joystick.anchoredPosition;
                //方向键X
                if (-20f <= joystickPosition.x && joystickPosition.x <= 20f)
                {
                    arrowX = 0;
                }
                else if (joystickPosition.x < -20f)
                {
                    arrowX = -1;
                    // Flip-move inverts the chosen direction, so pushing left walks right.
                    if (characterLoaderEx.isMobSkillFlipMove)
                    {
                        arrowX *= -1;
                    }
                }
                else if (joystickPosition.x > 20f)
                {
                    arrowX = 1;
                    if (characterLoaderEx.isMobSkillFlipMove)
                    {
                        arrowX *= -1;
                    }
                }

                // Forced movement overrides both input and the flip. Time.time % 7 below 3 walks
                // left and above 3 walks right; for example t = 15.5 gives 1.5 (left) and t = 18
                // gives 4 (right).
                if (characterLoaderEx.isMobSkillControlMove)
                {
                    float time = Time.time % 7;
                    if (time < 3)
                    {
                        arrowX = -1;
                    }
                    else if (time > 3)
                    {
                        arrowX = 1;
                    }
                    else
                    {
                        arrowX = 0;
                    }
                }
                
                //方向键Y
                if (-20f <= joystickPosition.y && joystickPosition.y <= 20f)
                {
                    canDownLie = false;
                    canChangeMap = false;
                    arrowY = 0;
                }
                // 下
                else if (joystickPosition.y < -20f)
                {
                    canChangeMap = false;
                    if (joystickPosition.y < -60f)
                    {
                        canDownLie = true;
                    }
                    else
                    {
                        canDownLie = false;
                    }

                    arrowY = -1;
                }
                // 上
                else if (joystickPosition.y > 20f)
                {
                    canDownLie = false;
                    if (joystickPosition.y > 60f)
                    {
                        canChangeMap = true;
                    }
                    else
                    {
                        canChangeMap = false;
                    }

                    arrowY = 1;
                }

                //触屏按键: 按住跳跃键跳跃, 按下攻击键和自定义按键同键盘按键
                jump = TCKInput.GetAction("Jump", EActionEvent.Press);
                if (TCKInput.GetAction("Attack", EActionEvent.Down))
                {
                    SystemKey.Use(PeltaRen.GlobalConstants.KEYBOARD_BASE["Attack"], characterLoaderEx);
                }
                // Each mobile key fires on the frame its touch button goes down.
                foreach (PeltaRen.KeyboardBean bean in CharacterLoader.mobileKeyboard.Values)
                {
                    if (TCKInput.GetAction(bean.keyName, EActionEvent.Down))
                    {
                        SystemKey.Use(bean, characterLoaderEx);
                    }
                }
            }
            else
            {
                // GetAxisRaw gives unsmoothed -1, 0 or 1, which matches the integer directions the
                // joystick branch produces.
                Vector2 arrow = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
                arrowX = arrow.x;
                arrowY = arrow.y;
                if (characterLoaderEx.isMobSkillFlipMove)
                {
                    arrowX *= -1;
                }
                if (characterLoaderEx.isMobSkillControlMove)
                {
                    float time = Time.time % 7;
                    if (time < 3)
                    {
                        arrowX = -1;
                    }
                    else if (time > 3)
                    {
                        arrowX = 1;
                    }
                    else
                    {
                        arrowX = 0;
                    }
                }

                // Unlike the joystick, any up input requests portal entry and any down input
                // requests prone.
                if (arrowY > 0)
                {
                    canChangeMap = true;
                }
                else
                {
                    canChangeMap = false;
                }

                if (arrowY < 0)
                {
                    canDownLie = true;
                }
                else
                {
                    canDownLie = false;
                }

                //键盘: 按住跳跃键跳跃, 按下其他键执行其功能(消耗品/技能/系统功能); 键盘锁定时不响应
                jump = false;
                foreach (PeltaRen.KeyboardBean bean in PeltaRen.GlobalCache.KeyBoardCache.Values)
                {
                    KeyCode key;
                    // Bindings are skipped while the keyboard is locked, when keyType is 3, or
                    // when keyName does not parse as a KeyCode; the parse is case-sensitive.
                    if (KeyboardLock.isLock || 3 == bean.keyType || !System.Enum.TryParse(bean.keyName, out key))
                    {
                        continue;
                    }
                    // Jump uses GetKey (held) while every other binding uses GetKeyDown, so those
                    // fire once per press.
                    if (0 == bean.keyType && "Jump" == bean.systemKeyName && Input.GetKey(key))
                    {
                        jump = true;
                    }
                    else if (Input.GetKeyDown(key))
                    {
                        SystemKey.Use(bean, characterLoaderEx);
                    }
                }
            }

            // No horizontal input. From the empty state this moves to idle (slot 0 = 0); after a
            // first tap it marks the release in slot 1.
            if (0.1 > arrowX && arrowX > -0.1)
            {
                if (arrowClickStatusArr[0] == 127)
                {
                    arrowClickStatusArr[0] = 0;
                }
                else if (arrowClickStatusArr[0] != 0)
                {
                    if (arrowClickStatusArr[1] == 127)
                    {
                        arrowClickStatusArr[1] = 0;
                    }
                }
            }
            else
            {
                // Horizontal input from idle records the first tap's direction and opens the
                // one-second window.
                if (arrowClickStatusArr[0] == 0)
                {
                    if (arrowClickStatusArr[1] == 127)
                    {
                        arrowClickStatusArr[0] = (sbyte)arrowX;
                        arrowClickStatusNextTime = Time.time + 1f;
                    }
                }
                else
                {
                    // The same direction after a release completes the double tap; the opposite
                    // direction after a release abandons the sequence.
                    if (arrowX == arrowClickStatusArr[0] && arrowClickStatusArr[1] == 0)
                    {
                        arrowClickStatusArr[2] = (sbyte)arrowX;
                    }
                    else if (-arrowX == arrowClickStatusArr[0] && arrowClickStatusArr[1] == 0)
                    {
                        ResetArrowClickStatusArr();
                        arrowClickStatusNextTime = 0;
                    }
                }
            }

            // Example: right is tapped at t = 5.0, released, and tapped again at 5.6, giving slots
            // {1, 0, 1}. Since 5.6 < 6.0 the skill fires if it is learned with a level above 0.
            // Either way the tracker resets, and it returns to idle after the key is released.
            if (arrowClickStatusArr[0] == arrowClickStatusArr[2] && arrowClickStatusArr[1] == 0)
            {
                if (Time.time < arrowClickStatusNextTime)
                {
                    int skillId = 5001005;
                    PeltaRen.SkillItem skillItem = GyUtils.Instance.FindSkillItem(skillId);
                    if (null != skillItem && skillItem.skillLevel > 0)
                    {
                        characterLoaderEx.UseSkill(skillId);
                    }
                }
                ResetArrowClickStatusArr();
                arrowClickStatusNextTime = 0;
            }
        }

        private void ResetArrowClickStatusArr()
        {
            for (int i = 0, count = arrowClickStatusArr.Length; i < count; i++)
            {
                arrowClickStatusArr[i] = 127;
            }
        }

        /// <summary>
        /// Remote players only ease toward newPosition; the local player runs the physics steps
        /// below.
        /// </summary>
        private void FixedUpdate()
        {
            //如果是其他玩家
            if (!isMyPlayer)
            {
                Vector2 anchoredPosition = rt.anchoredPosition;
                if (anchoredPosition == newPosition)
                {
                    return;
                }

                // A smooth time of 0.05 s closes most of the gap in a few fixed steps.
                rt.anchoredPosition = Vector2.SmoothDamp(anchoredPosition, newPosition, ref velocity, .05f);
                // Snapping within 0.01 ends the easing, so the equality test above can return
                // early on later steps.
                if (Vector2.Distance(newPosition, rt.anchoredPosition) < 0.01f)
                {
                    rt.anchoredPosition = newPosition;
                }
                return;
            }
            
            // A dead player stops horizontal motion but keeps sending position.
            if (characterBean.characterStatsBean.hp <= 0)
            {
                move.x = 0;
                PlayerMoveSynchronization();
                return;
            }

            // While a mob is being controlled, input only turns the character; no movement or sync
            // happens.
            if (MobSkillBtnControl.IsControlMob())
            {
                if (arrowX < 0 && characterLoader.IsFacingRight())
                {
                    characterLoader.FaceToLeft();
                }
                else if (arrowX > 0 && !characterLoader.IsFacingRight())
                {
                    characterLoader.FaceToRight();
                }
                return;
            }
            // Horizontal movement runs before the vertical update, so CalculateMove moves by the
            // verticalSpeed left from the previous step.
            if (MapLoader.isSwim)
            {
                CalculateMoveSwim();
                CalculateVerticalSpeedSwim();
            }
            else
            {
                CalculateMove();
                CalculateVerticalSpeed();                
            }
            PlayerMoveSynchronization();
        }

        /// <summary>
        /// Water variant of CalculateVerticalSpeed: a jump needs no ground contact, the fall cap is
        /// a quarter of maxFallSpeed, and turning mid-water reverses momentum.
        /// </summary>
        private void CalculateVerticalSpeedSwim()
        {
            //在碰撞盒地面上，如果按了下方向键
            if (isGrounded && !jump && canDownLie)
            {
                PlayProneAnimation();
                return;
            }
            //按了跳跃键
            if (jump && Time.time > nextCanJumpTime && rt.anchoredPosition.y < MapLoader.mapHeight)
            {
                // The cooldown is set before the skill check, so a jump refused because of a
                // running skill still uses up the 0.3 s interval.
                nextCanJumpTime = Time.time + jumpIntervalTime;
                UsingSkill usingSkill = characterLoaderEx.usingSkill;
                if (null != usingSkill)
                {
                    if (!GyUtils.IsJumpAndUseSkill(usingSkill.skillId))
                    {
                        return;
                    }
                }
                // The ray starts 2 units below the feet so it skips the foothold being stood on
                // and looks up to 300 units down for one beneath. With down held and such a
                // foothold found, the character drops 6 units through its current foothold instead
                // of jumping.
                offsetPosition.y = -2;
                int nonAllocCount = Physics2D.RaycastNonAlloc(rt.position + offsetPosition, Vector2.down, raycastHit2Ds, 300f, groundMask);
                //如果能够下落
                if (arrowY < 0 && nonAllocCount > 0)
                {
                    rt.position += new Vector3(0, -6f, 0);
                }
                else
                {
                    ResetVerticalSpeed();
                }
                isGrounded = false;
                isOnLadderRope = false;
                PlayJumpAnimation();
                if (isMyPlayer && !MapLoader.isSwim)
                {
                    GyUtils.Instance.PlayHttpAudio("/Game/Jump");
                }
                return;
            }
            Vector3 pos = rt.position;
            //位于天梯上
            if (isOnLadderRope)
            {
                //方向跳
                if (jump)
                {
                    if (Time.time < nextCanJumpTime)
                    {
                        return;
                    }
                    if (0 == arrowX)
                    {
                        return;
                    }
                    nextCanJumpTime = Time.time + jumpIntervalTime;
                    if (arrowX < 0 && characterLoader.IsFacingRight())
                    {
                        characterLoader.FaceToLeft();
                    }
                    else if (arrowX > 0 && !characterLoader.IsFacingRight())
                    {
                        characterLoader.FaceToRight();
                    }

                    ObscuredFloat speed = speedX;
                    if (0 != arrowX)
                    {
                        speed = SpeedAddition(speed);
                    }
                    move.x = arrowX * speed;
                    verticalSpeed = 400;
                    isGrounded = false;
                    isOnLadderRope = false;
                    PlayJumpAnimation();
                    if (isMyPlayer)
                    {
                        GyUtils.Instance.PlayHttpAudio("/Game/Jump");
                    }
                }
                return;
            }
            // 正在空中
            if (!isGrounded)
            {
                PlayJumpAnimation();
            }
            // Turning mid-water also mirrors move.x, so a swimmer can reverse direction in the
            // air, unlike on land.
            if (arrowX < 0 && characterLoader.IsFacingRight())
            {
                if (!characterLoader.isAttacking)
                {
                    characterLoader.FaceToLeft();
                }
                if (!isGrounded && move.x > 0)
                {
                    move.x = -move.x;
                }
            }
            else if (arrowX > 0 && !characterLoader.IsFacingRight())
            {
                if (!characterLoader.isAttacking)
                {
                    characterLoader.FaceToRight();
                }
                if (!isGrounded && move.x < 0)
                {
                    move.x = -move.x;
                }
            }
            // The cap is -670 / 4 = -167.5. With a 0.02 s fixed step gravity removes 40 per step,
            // so falling from 0 goes -40, -80, -120, -160, -200. The next step clamps it to
            // -167.5, so speed can pass the cap for one step.
            float swimMinFallSpeed = maxFallSpeed / 4;
            if (verticalSpeed > swimMinFallSpeed)
            {
                verticalSpeed -= gravity * Time.fixedDeltaTime;
            }
            else
            {
                verticalSpeed = swimMinFallSpeed;
            }
            //下落
            if (verticalSpeed < 0)
            {
                // offset is twice this step's fall distance and is negative. The overlap radius is
                // its absolute value, for example 670 × 0.02 × 2 = 26.8, and every non-wall
                // foothold inside that circle triggers AmendPosition.
                float offset = verticalSpeed * Time.fixedDeltaTime * 2;
                int num = Physics2D.OverlapCircleNonAlloc(pos, -offset, footholdColliders, groundMask);
                for (int i = 0; i < num; i++)
                {
                    Collider2D footholdCollider = footholdColliders[i];
                    PeltaRen.Foothold foothold = footholdCollider.transform.GetComponentInParent<PeltaRen.Foothold>();
                    if (foothold.isWall)
                    {
                        continue;
                    }
                    AmendPosition(0, offset);
                }
                // Falling below the map's lowest foothold sends the local player back to the spawn
                // point.
                if (rt.anchoredPosition.y < PeltaRen.Foothold.MapLowestY && isMyPlayer)
                {
                    //更新玩家位置到出生点
                    GyUtils.Instance.UpdatePositionToSpawnPoint(rt);
                }                
            }
        }

        /// <summary>
        /// Three cases in order: grounded (prone or start a jump), on a ladder (side jump only),
        /// otherwise airborne (gravity).
        /// </summary>
        private void CalculateVerticalSpeed()
        {
            //在碰撞盒地面上
            if (isGrounded)
            {
                //如果按了下方向键
                if (!jump && canDownLie)
                {
                    PlayProneAnimation();
                    return;
                }
                if (!jump)
                {
                    return;
                }
                //按了跳跃键
                if (Time.time < nextCanJumpTime)
                {
                    return;
                }
                // Refusing while the motion is still "jump" stops a new jump on the same step the
                // landing happens.
                if ("jump" == characterLoader.characterMotion)
                {
                    return;
                }
                nextCanJumpTime = Time.time + jumpIntervalTime;
                UsingSkill usingSkill = characterLoaderEx.usingSkill;
                if (null != usingSkill)
                {
                    if (!GyUtils.IsJumpAndUseSkill(usingSkill.skillId))
                    {
                        return;
                    }                    
                }
                // Same drop-through test as in the swim code: the ray from 2 units under the feet
                // skips the current foothold.
                offsetPosition.y = -2;
                int nonAllocCount = Physics2D.RaycastNonAlloc(rt.position + offsetPosition, Vector2.down, raycastHit2Ds, 300f, groundMask);
                //如果能够下落
                if (arrowY < 0 && nonAllocCount > 0)
                {
                    rt.position += new Vector3(0, -6f, 0);
                }
                else
                {
                    // This only sets the upward speed; the character rises on later steps, when
                    // CalculateMove copies verticalSpeed into move.y because isGrounded is now
                    // false.
                    ResetVerticalSpeed();
                }
                isGrounded = false;
                isOnLadderRope = false;
                PlayJumpAnimation();
                if (isMyPlayer)
                {
                    GyUtils.Instance.PlayHttpAudio("/Game/Jump");
                }
                return;
            }
            Vector3 pos = rt.position;
            //位于天梯上
            if (isOnLadderRope)
            {
                //方向跳
                if (jump)
                {
                    if (Time.time < nextCanJumpTime)
                    {
                        return;
                    }
                    if (0 == arrowX)
                    {
                        return;
                    }
                    nextCanJumpTime = Time.time + jumpIntervalTime;
                    if (arrowX < 0 && characterLoader.IsFacingRight())
                    {
                        characterLoader.FaceToLeft();
                    }
                    else if (arrowX > 0 && !characterLoader.IsFacingRight())
                    {
                        characterLoader.FaceToRight();
                    }

                    ObscuredFloat speed = speedX;
                    if (0 != arrowX)
                    {
                        speed = SpeedAddition(speed);
                    }
                    move.x = arrowX * speed;
                    verticalSpeed = 400;
                    isGrounded = false;
                    isOnLadderRope = false;
                    PlayJumpAnimation();
                    if (isMyPlayer)
                    {
                        GyUtils.Instance.PlayHttpAudio("/Game/Jump");
                    }
                }
                return;
            }
            // 正在空中
            PlayJumpAnimation();
            if (!characterLoader.isAttacking)
            {
                if (arrowX < 0 && characterLoader.IsFacingRight())
                {
                    characterLoader.FaceToLeft();
                }
                else if (arrowX > 0 && !characterLoader.IsFacingRight())
                {
                    characterLoader.FaceToRight();
                }
            }
            // fallSpeed is captured by the callback, so the buff's override (for example x = 100
            // gives a -100 cap) counts only if HaveBuff calls it before the comparison below.
            ObscuredFloat fallSpeed = maxFallSpeed;
            //如果有飞行技能，在没有达到最大飞行速度以前减速
            GyUtils.Instance.HaveBuff(characterBean, 5201005, buff =>
            {
                SkillBuffBeanEx buffEx = buff.hotFixEx as SkillBuffBeanEx;
                fallSpeed = -buffEx.x;
            });
            // With a 0.02 s step, gravity removes 40 per step, so a 555 jump peaks after about 14
            // steps and the fall then speeds up to the -670 cap.
            if (verticalSpeed > fallSpeed)
            {
                verticalSpeed -= gravity * Time.fixedDeltaTime;
            }
            else
            {
                verticalSpeed = fallSpeed;
            }
            //下落
            if (verticalSpeed < 0)
            {
                // The same foothold catch as in the swim code, sized to twice this step's fall.
                float offset = verticalSpeed * Time.fixedDeltaTime * 2;
                int num = Physics2D.OverlapCircleNonAlloc(pos, -offset, footholdColliders, groundMask);
                for (int i = 0; i < num; i++)
                {
                    Collider2D footholdCollider = footholdColliders[i];
                    PeltaRen.Foothold foothold = footholdCollider.transform.GetComponentInParent<PeltaRen.Foothold>();
                    if (foothold.isWall)
                    {
                        continue;
                    }
                    AmendPosition(0, offset);
                }
                if (rt.anchoredPosition.y < PeltaRen.Foothold.MapLowestY && isMyPlayer)
                {
                    //更新玩家位置到出生点
                    GyUtils.Instance.UpdatePositionToSpawnPoint(rt);
                }
            }
        }
        
        /// <summary>
        /// 重置垂直速度
        /// </summary>
        /// <param name="isUseSkill_4111006">是否使用2级轻身术</param>
        public void ResetVerticalSpeed(bool isUseSkill_4111006 = false)
        {
            verticalSpeed = jumpStartSpeed;

            if (GyUtils.IsFieldLimit(FieldLimit.MOVE))
            {
                return;
            }

            //物品增加跳跃速度
            float addition = GyUtils.CalcEquippedJumpAddition(characterBean);
            verticalSpeed += addition;
            
            //计算buff增加的跳跃速度
            List<PeltaRen.SkillBuffBean> buffs = characterBean.buffs;
            for (int i = 0, count = buffs.Count; i < count; i++)
            {
                PeltaRen.SkillBuffBean skillBuffBean = buffs[i];
                SkillBuffBeanEx skillBuffBeanEx = skillBuffBean.hotFixEx as SkillBuffBeanEx;
                if (4101004 == skillBuffBean.skillId)
                {
                    // Percent bonuses are taken from the base jumpStartSpeed, so they add up and
                    // do not compound.
                    verticalSpeed += jumpStartSpeed * skillBuffBeanEx.jump / 100;
                }
                else if (5001005 == skillBuffBean.skillId)
                {
                    verticalSpeed += jumpStartSpeed * skillBuffBeanEx.y / 100;
                }
                else if (1004 == skillBuffBean.skillId)
                {
                    verticalSpeed += jumpStartSpeed * 20 / 100;
                }
                else if (5111005 == skillBuffBean.skillId)
                {
                    verticalSpeed += jumpStartSpeed * skillBuffBeanEx.jump / 100;
                }
                else if (5121003 == skillBuffBean.skillId)
                {
                    verticalSpeed += jumpStartSpeed * skillBuffBeanEx.jump / 100;
                }
            }
            verticalSpeed = Mathf.Min(verticalSpeed, jumpStartSpeed * 1.23f);
            if (isUseSkill_4111006)
            {
                verticalSpeed /= 2;
            }
        }

        /// <summary>
        /// In water an airborne swimmer gets the full base speed every step from arrowX, without
        /// bonuses, so it follows input directly.
        /// </summary>
        private void CalculateMoveSwim()
        {
            //如果在空中
            if (!isGrounded)
            {
                move.x = (float)(arrowX * speedX);
                move.y = verticalSpeed;
            }
            //如果在碰撞盒地面上
            else
            {
                // A sitting character does not move and skips the ladder, wall and portal checks,
                // but can still take damage.
                if ("sit" == characterLoader.characterMotion)
                {
                    //检测玩家是否受到伤害
                    CheckPlayerInjured();
                    return;
                }

                ObscuredFloat speed = speedX;
                if (0 != arrowX)
                {
                    speed = SpeedAddition(speed);
                }
                move.x = (float)(arrowX * speed);
                move.y = 0;
                // The ray runs from 1 unit above the feet down 2 units, so it only finds a
                // foothold within 1 unit of the feet.
                offsetPosition.y = 1;
                if (Physics2D.RaycastNonAlloc(rt.position + offsetPosition, Vector2.down, raycastHit2Ds, 2f, groundMask) > 0)
                {
                    Transform trans = raycastHit2Ds[0].transform;
                    // Rotating move by the foothold's transform makes walking follow a sloped
                    // foothold.
                    move = trans.TransformDirection(move);
                    if (characterLoader.isAttacking)
                    {
                        move.x = 0;
                    }
                    if ("prone" == characterLoader.characterMotion)
                    {
                        move.x = 0;
                    }
                    PeltaRen.Foothold foothold = trans.GetComponentInParent<PeltaRen.Foothold>();
                    // Standing on a non-wall foothold moves the character into the myPlayer or
                    // otherPlayers container under that foothold's grandparent; SetParent keeps
                    // the world position.
                    if (!foothold.isWall)
                    {
                        Transform parent = foothold.transform.parent.parent;
                        Transform parent2 = isMyPlayer ? parent.Find("myPlayer") : parent.Find("otherPlayers");
                        if (rt.parent != parent2)
                        {
                            rt.SetParent(parent2);
                        }
                        prevFoothold = foothold;
                    }
                    //静止不动
                    if (0 == arrowX)
                    {
                        if (arrowY >= 0)
                        {
                            PlayStandAnimation();
                        }
                    }
                    else
                    {
                        if (!characterLoader.isAttacking)
                        {
                            if (arrowX < 0 && characterLoader.IsFacingRight())
                            {
                                characterLoader.FaceToLeft();
                            }
                            else if (arrowX > 0 && !characterLoader.IsFacingRight())
                            {
                                characterLoader.FaceToRight();
                            }
                        }
                        PlayMoveAnimation();
                    }
                }
                else
                {
                    // No foothold within reach means the character walked off an edge, so it
                    // starts falling.
                    move = rt.TransformDirection(move);
                    if (characterLoader.isAttacking)
                    {
                        move.x = 0;
                    }
                    isGrounded = false;
                    isOnLadderRope = false;
                    PlayJumpAnimation();
                }
            }

            //人物不移动, 只在天梯上上升或下降
            CheckLadderRope();
            //碰撞地基左右两侧
            CheckFootholdWall();
            //传送地图
            ChangeMap();
            //检测玩家是否受到伤害
            CheckPlayerInjured();
            // Example: a speed of 125 moves 2.5 units per 0.02 s step.
            rt.Translate(move * Time.fixedDeltaTime);
            // The default probe runs from 4 above the feet down 8 units, so feet that ended up to
            // 4 units on either side of a foothold are snapped onto it.
            AmendPosition();
        }

        /// <summary>
        /// On land, airborne control only applies when there is no horizontal momentum. For
        /// example, a straight-up jump followed by pressing right sets move.x to 62.5 once and
        /// keeps it, while a running jump keeps its ground speed.
        /// </summary>
        private void CalculateMove()
        {
            if (!isGrounded)
            {
                if (0 != arrowX && 0 == move.x)
                {
                    move.x = (float)(arrowX * speedX) * 0.5f;
                }
                move.y = verticalSpeed;
            }
            else
            {
                if ("sit" == characterLoader.characterMotion)
                {
                    //检测玩家是否受到伤害
                    CheckPlayerInjured();
                    return;
                }
                ObscuredFloat speed = speedX;
                if (0 != arrowX)
                {
                    speed = SpeedAddition(speed);
                }
                move.x = (float)(arrowX * speed);
                move.y = 0;
                offsetPosition.y = 1;
                // Same 1-unit-below ground probe as the swim version; all later steps match
                // CalculateMoveSwim.
                if (Physics2D.RaycastNonAlloc(rt.position + offsetPosition, Vector2.down, raycastHit2Ds, 2f, groundMask) > 0)
                {
                    Transform trans = raycastHit2Ds[0].transform;
                    move = trans.TransformDirection(move);
                    if (characterLoader.isAttacking)
                    {
                        move.x = 0;
                    }
                    if ("prone" == characterLoader.characterMotion)
                    {
                        move.x = 0;
                    }
                    PeltaRen.Foothold foothold = trans.GetComponentInParent<PeltaRen.Foothold>();
                    if (!foothold.isWall)
                    {
                        Transform parent = foothold.transform.parent.parent;
                        Transform parent2 = isMyPlayer ? parent.Find("myPlayer") : parent.Find("otherPlayers");
                        if (rt.parent != parent2)
                        {
                            rt.SetParent(parent2);
                        }
                        prevFoothold = foothold;
                    }
                    //静止不动
                    if (0 == arrowX)
                    {
                        if (arrowY >= 0)
                        {
                            PlayStandAnimation();
                        }
                    }
                    else
                    {
                        if (!characterLoader.isAttacking)
                        {
                            if (arrowX < 0 && characterLoader.IsFacingRight())
                            {
                                characterLoader.FaceToLeft();
                            }
                            else if (arrowX > 0 && !characterLoader.IsFacingRight())
                            {
                                characterLoader.FaceToRight();
                            }
                        }
                        PlayMoveAnimation();
                    }
                }
                else
                {
                    move = rt.TransformDirection(move);
                    if (characterLoader.isAttacking)
                    {
                        move.x = 0;
                    }
                    isGrounded = false;
                    isOnLadderRope = false;
                    PlayJumpAnimation();
                }
            }

            //人物不移动, 只在天梯上上升或下降
            CheckLadderRope();
            //碰撞地基左右两侧
            CheckFootholdWall();
            //传送地图
            ChangeMap();
            //检测玩家是否受到伤害
            CheckPlayerInjured();
            rt.Translate(move * Time.fixedDeltaTime);
            AmendPosition();
        }

        /// <summary>
        /// The parameter shadows the field: this.speedX is the base of 125 and every percent bonus
        /// is taken from it, while halving acts on the running total, so buff order matters.
        /// Example: poison, then a 30 % buff gives 125 / 2 + 37.5 = 100; the reverse order gives
        /// (125 + 37.5) / 2 = 81.25. The total is capped at 1.5× base (187.5) with buff 1004, and
        /// at 1.4× (175) without it.
        /// </summary>
        private float SpeedAddition(float speedX)
        {
            // On field-limited maps the passed-in speed is returned with no bonus or cap.
            if (GyUtils.IsFieldLimit(FieldLimit.MOVE))
            {
                return speedX;
            }

            //计算物品增加的移动速度
            speedX += GyUtils.CalcEquippedSpeedAddition(characterBean);
            //计算buff增加的速度
            List<PeltaRen.SkillBuffBean> buffs = characterBean.buffs;
            for (int i = 0, count = buffs.Count; i < count; i++)
            {
                PeltaRen.SkillBuffBean skillBuffBean = buffs[i];
                SkillBuffBeanEx skillBuffBeanEx = skillBuffBean.hotFixEx as SkillBuffBeanEx;
                if (4001003 == skillBuffBean.skillId)
                {
                    speedX += this.speedX * skillBuffBeanEx.speed / 100;
                }
                else if (2101003 == skillBuffBean.skillId)
                {
                    speedX += this.speedX * skillBuffBeanEx.x / 100;
                }
                else if (4101004 == skillBuffBean.skillId)
                {
                    speedX += this.speedX * skillBuffBeanEx.speed / 100;
                }
                else if (5001005 == skillBuffBean.skillId)
                {
                    speedX += this.speedX * skillBuffBeanEx.x / 100;
                }
                else if (1004 == skillBuffBean.skillId)
                {
                    speedX += this.speedX * 50 / 100;
                }
                else if (5111005 == skillBuffBean.skillId)
                {
                    speedX += this.speedX * skillBuffBeanEx.speed / 100;
                }
                else if (5121003 == skillBuffBean.skillId)
                {
                    speedX += this.speedX * skillBuffBeanEx.speed / 100;
                }
                //中毒状态角色速度减半
                else if (2311005 == skillBuffBean.skillId)
                {
                    speedX /= 2;
                }
                //寒冰箭召唤术该玩家放在区域内，速度减半
                else if (5101007 == skillBuffBean.skillId)
                {
                    speedX /= 2;
                }
                //金刚霸体速度变为0
                else if (4111003 == skillBuffBean.skillId)
                {
                    // The break skips the remaining buffs, but the bonuses from the two skill
                    // blocks and the cap below still run afterwards.
                    speedX = 0;
                    break;
                }
                else
                {
                    //从wz文件中获取技能buff值
                    if (skillBuffBean.skillLevel <= 0)
                    {
                        // Only buffs with skillLevel of 0 or less read item data. A flat "speed"
                        // is added, then "speedRate" is a percent of the running total. speedX is
                        // captured, so these changes count only if the callback runs before the
                        // return.
                        GyUtils.Instance.GetWzItemRootById((int)skillBuffBean.skillId, root =>
                        {
                            JSONObject spec = root["spec"];
                            if (null == spec)
                            {
                                return;
                            }
                            JSONObject speedJson = spec["speed"];
                            if (null != speedJson)
                            {
                                int speed = (int)speedJson;
                                speedX += speed;
                            }
                            JSONObject speedRateJson = spec["speedRate"];
                            if (null != speedRateJson)
                            {
                                int speedRate = (int)speedRateJson;
                                speedX += speedX * speedRate / 100;
                            }
                        });
                    }
                }
            }
            
            {
                //黄色豆(吃豆时赠送3110000技能)，移动速度增加
                PeltaRen.SkillItem skillItem = GyUtils.Instance.FindSkillItem(3110000);
                // This block and the next add a per-level "speed" percent of the base, under the
                // same callback timing rule.
                if (null != skillItem)
                {
                    GyUtils.Instance.GetWzSkillSingleLevelData(skillItem.skillId, skillItem.skillLevel, singleLevel =>
                    {
                        speedX += this.speedX * (float)singleLevel["speed"] / 100;
                    });
                }
            }

            {
                //橙色豆(吃豆时赠送3210000技能)，移动速度增加
                PeltaRen.SkillItem skillItem = GyUtils.Instance.FindSkillItem(3210000);
                if (null != skillItem)
                {
                    GyUtils.Instance.GetWzSkillSingleLevelData(skillItem.skillId, skillItem.skillLevel, singleLevel =>
                    {
                        speedX += this.speedX * (float)singleLevel["speed"] / 100;
                    });
                }
            }

            // Example: 125 + 20 from equipment + 37.5 from a 30 % buff = 182.5, which is capped to
            // 175 unless buff 1004 is active.
            if (GyUtils.Instance.HaveBuff(characterBean, 1004))
            {
                speedX = Mathf.Min(speedX, this.speedX * 1.5f);   
            }
            else
            {
                speedX = Mathf.Min(speedX, this.speedX * 1.4f);
            }
            return speedX;
        }
        
        /// <summary>
        /// 检测玩家是否受到伤害(如果在2秒以内 碰撞到多个怪物只触发第一个怪物的碰撞事件)
        /// </summary>
        private void CheckPlayerInjured()
        {
            if (!isMyPlayer)
            {
                return;
            }
            if (null == characterBean)
            {
                return;
            }
            if (null == characterLoader)
            {
                return;
            }
            //自己死亡了
            if (characterBean.characterStatsBean.hp <= 0)
            {
                return;
            }
            //如果在2秒内受到过伤害
            if (isAlreadyAttacked)
            {
                return;
            }
            //如果有金钟罩不会受任何伤害
            if (GyUtils.Instance.HaveBuff(characterBean, 4001003))
            {
                return;
            }
            int num;
            // Prone gives a 30×30 box centred 15 above the feet, covering 0 to 30; standing gives
            // 30×60 centred 30 above, covering 0 to 60.
            if ("prone" == characterLoader.characterMotion)
            {
                offsetPosition.y = 15f;
                Vector2 size = playerInjuredColliderSize;
                size.y /= 2;
                num = Physics2D.OverlapBoxNonAlloc(rt.position + offsetPosition, size, 0, playerInjuredColliders, (1 << 12) | (1 << (int)EmLayerMask.MAP_OBSTACLE));
            }
            else
            {
                offsetPosition.y = 30f;
                num = Physics2D.OverlapBoxNonAlloc(rt.position + offsetPosition, playerInjuredColliderSize, 0, playerInjuredColliders, (1 << 12) | (1 << (int)EmLayerMask.MAP_OBSTACLE));
            }
            if (0 == num)
            {
                return;
            }
            Collider2D playerInjuredCollider = playerInjuredColliders[0];
            PeltaRen.MobAnimateEvent mobAnimateEvent = playerInjuredCollider.GetComponent<PeltaRen.MobAnimateEvent>();
            //如果有怪物碰到了玩家
            if (null != mobAnimateEvent)
            {
                PeltaRen.MobMove mobMove = mobAnimateEvent.mobMove;
                if (null == mobMove)
                {
                    return;
                }
                if (mobMove.isDied)
                {
                    return;
                }
                bool isSkillInRect_4221006 = GyUtils.IsSkillInRect_4221006(((characterBean.transform) as RectTransform).anchoredPosition);
                if (isSkillInRect_4221006)
                {
                    return;
                }
                // Sets the 2 s immunity before sending, so later steps ignore further contacts.
                isAlreadyAttacked = true;
                if (null != playerInjuredCoroutine)
                {
                    PeltaRen.GyUtils.Instance.StopCoroutine(playerInjuredCoroutine);
                }

                playerInjuredCoroutine = GyUtils.Instance.StartDelayExecute(() =>
                {
                    isAlreadyAttacked = false;
                    playerInjuredCoroutine = null;
                }, 2f);
                // For a mob only the report is sent here; the trap case below also applies
                // knockback locally.
                PeltaRen.Mob mob = mobMove.mob;
                string uid = (mob.hotFixEx as Mob).uid;
                DataOutputStream dsStream = new DataOutputStream();
                dsStream.WriteShort(ChannelCommandConstants.PLAYER_ATTACKED_BY_MOB);
                dsStream.WriteUTF(uid);
                dsStream.WriteInt(mob.index);
                dsStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dsStream.ToByteArray());
            }
            else
            {
                Trap trap = playerInjuredCollider.GetComponent<Trap>();
                if (null != trap)
                {
                    isAlreadyAttacked = true;
                    if (null != playerInjuredCoroutine)
                    {
                        PeltaRen.GyUtils.Instance.StopCoroutine(playerInjuredCoroutine);
                    }

                    playerInjuredCoroutine = GyUtils.Instance.StartDelayExecute(() =>
                    {
                        isAlreadyAttacked = false;
                        playerInjuredCoroutine = null;
                    }, 2f);
                    RectTransform parent = trap.transform.parent as RectTransform;
                    // The knockback side comes from the trap's parent position: a player left of
                    // it is pushed left.
                    bool isPlayerOnTrapLeft = rt.anchoredPosition.x < parent.anchoredPosition.x;
                    // Knockback goes through StartDelayExecute with zero delay instead of a direct
                    // call.
                    GyUtils.Instance.StartDelayExecute(() =>
                    {
                        PlayerInjured(isPlayerOnTrapLeft);
                    }, 0);
                    DataOutputStream dsStream = new DataOutputStream();
                    dsStream.WriteShort(ChannelCommandConstants.PLAYER_ATTACKED_BY_TRAP);
                    dsStream.WriteInt(trap.damage);
                    dsStream.WriteLong(GyUtils.GetServerOnOpenTime());
                    WebSocketChannelClient.Send(dsStream.ToByteArray());
                }                
            }
        }
        
        /// <summary>
        /// 玩家受到攻击震动效果
        /// </summary>
        /// <param name="isPlayerOnMobLeft">玩家是否位于怪物左侧</param>
        public void PlayerInjured(bool isPlayerOnMobLeft, bool isFarDistanceRepel = false)
        {
            if (isPlayerOnMobLeft)
            {
                move.x = -speedX;
            }
            else
            {
                move.x = speedX;
            }

            if (isFarDistanceRepel)
            {
                move.x *= 10;
                verticalSpeed = jumpStartSpeed;
            }
            else
            {
                verticalSpeed = 300;
            }
            isGrounded = false;
            isOnLadderRope = false;
            PlayJumpAnimation();
            (characterLoader.hotFixEx as CharacterLoader).ChangeFace("hit");
            nextCanJumpTime = Time.time + jumpIntervalTime;
        }
        
        /// <summary>
        /// 刚传送进地图，无敌5秒
        /// </summary>
        public void EnterMapInvincible()
        {
            this.isAlreadyAttacked = true;
            this.playerInjuredCoroutine = GyUtils.Instance.StartDelayExecute(() =>
            {
                this.isAlreadyAttacked = false;
            }, 5f);
        }
        
        /// <summary>
        /// 传送地图
        /// </summary>
        private void ChangeMap()
        {
            if (!isMyPlayer)
            {
                return;
            }
            if (PeltaRen.GlobalCache.ChangeMapLock)
            {
                return;
            }
            
            int nonAllocCount = Physics2D.RaycastNonAlloc(rt.position, Vector2.up, raycastHit2Ds, 1f, 1 << 8);
            if (nonAllocCount == 0)
            {
                return;
            }
            Portal portal = raycastHit2Ds[0].transform.GetComponent<Portal>();
            // Without an up request, only portals whose pt is 3 trigger, so they work on touch
            // alone.
            if (!canChangeMap)
            {
                if (3 != portal.pt)
                {
                    return;
                }
            }
            // Both locks are set before any message is sent, so repeated contacts send nothing
            // further and position sync pauses.
            PeltaRen.GlobalCache.ChangeMapLock = true;
            isTeleportLock = true;
            //传送到同一个地图，主要用于船只传送到另一个船只
            if (portal.tm == PeltaRen.GlobalCache.MapId)
            {
                //1秒之后解锁传送地图事件
                GyUtils.Instance.StartDelayExecute(() =>
                {
                    PeltaRen.GlobalCache.ChangeMapLock = false;
                }, 1f);
                RectTransform targetPortal = GyUtils.Instance.FindPortal(portal.tn);
                Vector2 targetAnchoredPosition = targetPortal.anchoredPosition;
                DataOutputStream dosStream = new DataOutputStream();
                dosStream.WriteShort(ChannelCommandConstants.MAP_INNER_TELEPORT);
                dosStream.WriteFloat(targetAnchoredPosition.x);
                dosStream.WriteFloat(targetAnchoredPosition.y);
                dosStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dosStream.ToByteArray());
            }
            else
            {
                // Portals with pt 6 send their target map id; all other portals send their own
                // name.
                if (6 == portal.pt)
                {
                    DataOutputStream dosStream = new DataOutputStream();
                    dosStream.WriteShort(ChannelCommandConstants.CHANGE_MAP_BY_DOOR_SKILL_2311002);
                    dosStream.WriteInt(portal.tm);
                    dosStream.WriteLong(GyUtils.GetServerOnOpenTime());
                    WebSocketChannelClient.Send(dosStream.ToByteArray());
                }
                else
                {
                    DataOutputStream dosStream = new DataOutputStream();
                    dosStream.WriteShort(ChannelCommandConstants.CHANGE_MAP_BY_PORTAL);
                    dosStream.WriteUTF(portal.pn);
                    dosStream.WriteLong(GyUtils.GetServerOnOpenTime());
                    WebSocketChannelClient.Send(dosStream.ToByteArray());
                }
            }
        }

        //方向键左右键时，检测是否碰到地基边上的墙
        private void CheckFootholdWall()
        {
            if (0 == move.x)
            {
                return;
            }
            Transform parent2 = rt.parent.parent;
            Vector3 position = rt.position;
            offsetPosition.y = 7;
            int num = Physics2D.OverlapBoxNonAlloc(position + offsetPosition, footholdWallColliderSize, 0, footholdColliders, 1 << (int)EmLayerMask.MAP);
            for (int i = 0; i < num; i++)
            {
                Collider2D footholdCollider = footholdColliders[i];
                PeltaRen.Foothold foothold = footholdCollider.GetComponentInParent<PeltaRen.Foothold>();
                if (!foothold.isWall || (foothold.hotFixEx as Foothold).isPlatformEdgeWall)
                {
                    continue;
                }
                Transform trans = foothold.transform;
                Transform parent = trans.parent.parent;
                if (move.x < 0 && trans.position.x < rt.position.x)
                {
                    if (!isGrounded && null != prevFoothold)
                    {
                        //直角石墙挨着本层
                        if (prevFoothold.transform.parent.parent == parent)
                        {
                            move.x = 0;
                            break;
                        }
                    }
                    if (foothold.height > 30000)
                    {
                        move.x = 0;
                        break;
                    }
                    //墙体和玩家在同一个层
                    if (parent2 == parent)
                    {
                        move.x = 0;
                        break;
                    }                       
                }
                else if (move.x > 0 && trans.position.x > rt.position.x)
                {
                    if (!isGrounded && null != prevFoothold)
                    {
                        //直角石墙挨着本层
                        if (prevFoothold.transform.parent.parent == parent)
                        {
                            move.x = 0;
                            break;
                        }
                    }
                    if (foothold.height > 30000)
                    {
                        move.x = 0;
                        break; 
                    }
                    //墙体和玩家在同一个层
                    if (parent2 == parent)
                    {
                        move.x = 0;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 检查是否在天梯上移动
        /// </summary>
        private void CheckLadderRope()
        {
            if (characterLoader.isAttacking)
            {
                return;
            }
            //如果是攻击动作
            if (characterLoader.IsAttackMotion())
            {
                return;
            }
            Vector3 pos = rt.position;
            offsetPosition.y = 6;
            //方向键上
            if (arrowY > 0)
            {
                // The box is 16 wide when pressing up and 40 when pressing down; with no vertical
                // input the last width stays, because the field keeps it.
                ladderRopeColliderSize.x = 16;
            }
            //方向键下
            else if (arrowY < 0)
            {
                ladderRopeColliderSize.x = 40;
            }

            // A 34-tall box centred 6 above the feet on layer 17; only the first ladder or rope
            // counts.
            int num = Physics2D.OverlapBoxNonAlloc(pos + offsetPosition, ladderRopeColliderSize, 0, ladderRopeColliders, 1 << 17);
            canClimb = 0 < num;
            if (!canClimb)
            {
                isOnLadderRope = false;
                return;
            }
            //3级轻身术隐身6秒不受伤害
            if (GyUtils.Instance.HaveBuff(characterBean, 5221006))
            {
                isOnLadderRope = false;
                return;
            }
            for (int i = 0; i < num; i++)
            {
                LadderRope ladderRope = ladderRopeColliders[i].gameObject.GetComponentInParent<LadderRope>();
                // A character not yet climbing cannot grab during the jump cooldown, which stops
                // it re-grabbing right after jumping off.
                if (!isOnLadderRope && Time.time < nextCanJumpTime)
                {
                    isOnLadderRope = false;
                    return;
                }
                PeltaRen.Foothold topFoothold = ladderRope.topFoothold;
                PeltaRen.Foothold bottomFoothold = ladderRope.bottomFoothold;
                preLadderRope = ladderRope;
                //按上方向键，角色在天梯上
                if (arrowY > 0)
                {
                    //朝上的天梯上方如果有平台
                    if (null != topFoothold)
                    {
                        //角色当前的平台和顶部平台相同
                        if (topFoothold.transform == groundFoothold)
                        {
                            isOnLadderRope = false;
                            isGrounded = true;
                            move.y = arrowY * speedY;
                            AmendPosition();
                            return;
                        }
                        //如果角色超过梯子中点(防止角色上到平台后弹跳回天梯)
                        if (pos.y >= ladderRope.transform.position.y)
                        {
                            isOnLadderRope = false;
                            isGrounded = true;
                            move.y = arrowY * speedY;
                            AmendPosition();
                            return;
                        }
                    }
                    //防止角色上到平台后弹跳回天梯
                    else if (isOnLadderRope && pos.y >= ladderRope.transform.position.y - 30)
                    {
                        move.x = 0;
                        //天梯上只有一个Foothold
                        move.y = num > 1 ? arrowY * speedY : 0;
                        return;
                    }
                }
                //按下方向键，角色在天梯上
                if (arrowY < 0)
                {
                    if (null != bottomFoothold)
                    {
                        //如果达到底部地面就停下
                        if (pos.y <= bottomFoothold.transform.position.y)
                        {
                            isOnLadderRope = false;
                            move.y = 0;
                            pos.y = bottomFoothold.transform.position.y;
                            rt.position = pos;
                            AmendPosition();
                            return;
                        }
                    }
                    else
                    {
                        // With no bottom foothold the climb ends 20 units above the lower end.
                        // Example: a pivot at y = 500 with height 200 releases at y ≤ 320.
                        if (pos.y <= ladderRope.transform.position.y - ladderRope.height + 20)
                        {
                            isOnLadderRope = false;
                            return;
                        }
                    }
                }
                //如果按上下键让角色在天梯上移动
                if (!isOnLadderRope && 0 != arrowY)
                {
                    isOnLadderRope = true;
                    move.x = 0;
                    move.y = 0;
                    pos.x = ladderRope.transform.position.x;
                    rt.position = pos;
                    //如果在船上， x, y坐标已经归零
                    rt.SetParent(playerParent);
                    //宠物每10毫秒发送移动消息
                    if (null != pet && null != pet.petMoveController)
                    {
                        pet.petMoveController.PetUpdatePosition();                        
                    }
                }
                //如果角色在天梯上
                if (isOnLadderRope)
                {
                    groundFoothold = null;
                    //爬梯子
                    if (ladderRope.isLadder)
                    {
                        PlayLadderAnimation();
                    }
                    //爬绳子
                    else
                    {
                        PlayRopeAnimation();
                    }
                    move.x = 0;
                    // Hanging still pauses the motion and reports it once, guarded by the flag;
                    // moving again reloads the motion and reports that.
                    if (0 == arrowY)
                    {
                        //暂停动作(其他玩家和怪物的动作)
                        if (isMyPlayer && !characterLoader.isPauseMotionAnimate)
                        {
                            characterLoader.isPauseMotionAnimate = true;
                            DataOutputStream dsStream = new DataOutputStream();
                            dsStream.WriteShort(ChannelCommandConstants.PLAYER_PAUSE_MOTION_ANIMATE);
                            dsStream.WriteLong(GyUtils.GetServerOnOpenTime());
                            WebSocketChannelClient.Send(dsStream.ToByteArray());
                        }
                        move.y = 0;
                    }
                    else
                    {
                        move.y = arrowY * speedY;
                        //恢复动作(其他玩家和怪物的动作)
                        if (characterLoader.isPauseMotionAnimate)
                        {
                            characterLoader.ReloadAll();
                            if (isMyPlayer)
                            {
                                DataOutputStream dsStream = new DataOutputStream();
                                dsStream.WriteShort(ChannelCommandConstants.PLAYER_RELOAD_ALL);
                                dsStream.WriteLong(GyUtils.GetServerOnOpenTime());
                                WebSocketChannelClient.Send(dsStream.ToByteArray());
                            }
                        }                        
                    }
                    //如果角色在天梯上
                    return;
                }
            }
        }
        
        /// <summary>
        /// 角色在天梯上播放动作
        /// </summary>
        public void PlayLadderAnimation()
        {
            if (characterBean.characterStatsBean.hp <= 0)
            {
                return;
            }
            characterLoaderEx.ChangeMotion("ladder", false, true);
        }
        
        /// <summary>
        /// 角色在绳子上播放动作
        /// </summary>
        public void PlayRopeAnimation()
        {
            if (characterBean.characterStatsBean.hp <= 0)
            {
                return;
            }
            characterLoaderEx.ChangeMotion("rope", false, true);
        }
        
        /// <summary>
        /// 播放跳跃动作
        /// </summary>
        public void PlayJumpAnimation()
        {
            // The start position is recorded before the guards, so it is set even when no motion
            // change follows.
            if (isMyPlayer && Vector3.zero == startFallPosition)
            {
                startFallPosition = rt.position;                
            }
            if (characterLoader.isAttacking)
            {
                return;
            }
            if (isOnLadderRope)
            {
                return;
            }
            if (characterBean.characterStatsBean.hp <= 0)
            {
                return;
            }
            // In water the airborne motion is "fly" instead of "jump".
            if (MapLoader.isSwim)
            {
                characterLoaderEx.ChangeMotion("fly", false, true);
            }
            else
            {
                characterLoaderEx.ChangeMotion("jump", false, true);
            }
        }
        
        /// <summary>
        /// 播放趴下动作
        /// </summary>
        public void PlayProneAnimation()
        {
            if (characterLoader.isAttacking)
            {
                return;
            }
            if (isOnLadderRope)
            {
                return;
            }
            if (characterBean.characterStatsBean.hp <= 0)
            {
                return;
            }
            characterLoaderEx.ChangeMotion("prone", false, true);
        }
        
        /// <summary>
        /// 播放移动动作
        /// </summary>
        public void PlayMoveAnimation()
        {
            if (characterLoader.isAttacking)
            {
                return;
            }
            if (isOnLadderRope)
            {
                return;
            }
            if (characterBean.characterStatsBean.hp <= 0)
            {
                return;
            }
            characterLoaderEx.ChangeMotion("walk", false, true);
        }
        
        /// <summary>
        /// 播放站立动作
        /// </summary>
        public void PlayStandAnimation()
        {
            if (characterLoader.isAttacking)
            {
                return;
            }
            if (isOnLadderRope)
            {
                return;
            }
            if (characterBean.characterStatsBean.hp <= 0)
            {
                return;
            }
            characterLoaderEx.ChangeMotion("stand", false, true);
        }
        
        /// <summary>
        /// 坐标值修正
        /// </summary>
        /// <param name="offsetY">检测脚底的网格的Y偏移值</param>
        /// <param name="distance">网格的长度</param>
        private void AmendPosition(float offsetY = 4f, float distance = 8f)
        {
            if (!isGrounded && !isOnLadderRope)
            {
                if (move.y > 0)
                {
                    return;
                }
            }
            Vector3 pos = rt.position;
            offsetPosition.y = offsetY;
            int num = Physics2D.RaycastNonAlloc(pos + offsetPosition, Vector2.down, raycastHit2Ds, distance, groundMask);
            for (int i = 0; i < num; i++)
            {
                RaycastHit2D raycastHit2D = raycastHit2Ds[i];
                Transform trans = raycastHit2D.transform;
                PeltaRen.Foothold foothold = trans.GetComponentInParent<PeltaRen.Foothold>();
                //如果是墙体则依次检测多个地基
                if (foothold.isWall)
                {
                    continue;
                }
                // While climbing, a foothold hit leaves the position alone.
                if (isOnLadderRope)
                {
                    return;
                }
                // Landing sets groundFoothold, grounds the character, stops vertical speed and
                // moves the feet to the hit point.
                groundFoothold = trans.parent;
                isGrounded = true;
                verticalSpeed = 0;
                Vector2 point = raycastHit2D.point;
                Vector3 pos2 = rt.position;
                pos2.x = point.x;
                pos2.y = point.y;
                rt.position = pos2;
                if (isMyPlayer)
                {
                    if (GyUtils.Instance.HaveBuff(characterBean, 5201005))
                    {
                        GyUtils.CancelSkillBuffIcon(5201005);
                    }
                }
                return;
            }
        }

        /// <summary>
        /// An Npc-tagged element under the pointer takes priority. Otherwise the UserInfoPanel for
        /// this character's uid is opened under UICanvas/CharUI, unless one already exists there;
        /// the prefab variant is chosen by GyUtils.isTw.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            RectTransform clickRectTransform = GyUtils.Instance.GetClickRectTransformByTagName("Npc");
            if (null != clickRectTransform)
            {
                clickRectTransform.GetComponentInParent<PeltaRen.Npc>().gameObject.GetComponent<NpcClick>().OnPointerDown(null);
                return;
            }
            
            GameObject uiCanvas = GameObject.Find("UICanvas/CharUI");
            if (null == uiCanvas)
            {
                return;
            }
            Transform userInfoPanel = uiCanvas.transform.Find("UserInfoPanel");
            if (null != userInfoPanel)
            {
                return;
            }
            GameObject obj = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/UserInfoPanel" + (GyUtils.isTw ? "_tw" : "") + ".prefab");
            GameObject gameObject = GyUtils.Instance.InstantiateGameObject(obj, uiCanvas);
            gameObject.name = "UserInfoPanel";
            gameObject.AddComponent<UserInfoPanel>().uid = name;
        }
    }
}
