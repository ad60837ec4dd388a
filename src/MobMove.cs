/*
 * Moves one mob along footholds, walking, falling or flying, and keeps other clients in sync over
 * the WebSocket channel. The constructor links the instance to its host, and Start must run before
 * Update or FixedUpdate because it prepares the transform, hit buffers, animation frame and the
 * handlers on moveX, moveY and facing. On the main client, Update and the RandomY coroutine set
 * movement intent and the handlers broadcast each change; other clients request the current
 * values. FixedUpdate runs the ground or fly routine, which applies buffs, stops at limits and
 * walls, translates and lands the mob, and then UpdatePosition reports its position on a timer.
 */
using PeltaRen;
using System.Collections;
using UnityEngine;

namespace HotFix_Project
{
    public class MobMove
    {
        /// <summary>
        /// When either flag is set, the ground and fly routines reset speed to maxSpeed and skip
        /// translation for that step.
        /// </summary>
        public bool isFrozen;
        public bool isDazed;
        /// <summary>
        /// When non-null, Update copies this controller's arrow input into moveX and moveY,
        /// FixedUpdate matches its facing, and RandomY stops picking random heights.
        /// </summary>
        public PlayerMoveController gmController;
        /// <summary>
        /// Last anchored position sent by UpdatePosition.
        /// </summary>
        public Vector2 newPosition;
        public Vector2 footholdWallColliderSize;
        public Vector3 footholdWallCheckOffset;
        public PeltaRen.Mob gyMob;
        public HotFix_Project.Mob mobEx;
        public PeltaRen.MobMove gyMobMove;
        /// <summary>
        /// Prefix of animation node names during which the move routines hold the mob still; set
        /// once in the constructor.
        /// </summary>
        private string stand;
        public MobAnimateFrame mobAnimateFrame;
        /// <summary>
        /// Effective horizontal speed after buffs; CalculateVerticalSpeedFly also reuses it as
        /// vertical speed on the next step.
        /// </summary>
        private float speedX;
        private float gravity;
        private float jumpStartSpeed;
        /// <summary>
        /// Vertical speed while airborne: negative when falling, held near maxFallSpeed, and zeroed
        /// by AmendPosition on landing.
        /// </summary>
        private float verticalSpeed;
        /// <summary>
        /// Starts true, is cleared when no foothold lies under a grounded mob, and is set again
        /// only by AmendPosition.
        /// </summary>
        private bool isGrounded;
        /// <summary>
        /// Shared hit buffer for every ray and box cast here; the NonAlloc calls fill at most its 4
        /// slots, so any further hits are dropped.
        /// </summary>
        private RaycastHit2D[] raycastHit2Ds;
        private Collider2D[] footholdColliders;
        private int groundMask;
        private float maxFallSpeed;
        private RectTransform rt;
        /// <summary>
        /// Per-step displacement in units per second, scaled by fixedDeltaTime at Translate; its x
        /// survives between steps while the mob is airborne.
        /// </summary>
        private Vector3 move;
        /// <summary>
        /// Origin offset for the downward rays; only y is written, by CalculateMove,
        /// CalculateMoveFly and AmendPosition, so each of them sets it before casting.
        /// </summary>
        private Vector3 offsetPosition;
        /// <summary>
        /// Time.time after which UpdatePosition may send again.
        /// </summary>
        private float nextMoveSynchronizationTime;
        private Vector2 velocity;
        /// <summary>
        /// -1左 1右 0 no
        /// </summary>
        public readonly ValueChangeListener<float> moveX = new ValueChangeListener<float>();
        /// <summary>
        /// -1上 1下 0 no
        /// </summary>
        public readonly ValueChangeListener<float> moveY = new ValueChangeListener<float>();
        /// <summary>
        /// Mirrors gyMobMove.isFacingRight; its handler writes the host flag back and, on the main
        /// client, broadcasts the change.
        /// </summary>
        private readonly ValueChangeListener<bool> isFacingRight = new ValueChangeListener<bool>();

        /// <summary>
        /// Registers itself as the host's hotFixEx and starts both axes at 0; the physics setup
        /// waits for Start.
        /// </summary>
        public MobMove(PeltaRen.MobMove gyMobMove)
        {
            this.stand = "stand";
            this.gyMobMove = gyMobMove;
            gyMob = gyMobMove.GetComponent<PeltaRen.Mob>();

            this.gyMobMove.hotFixEx = this;
            this.moveX.Value = 0;
            this.moveY.Value = 0;
        }

        /// <summary>
        /// Sets physics constants and buffers from the host, then wires the network handlers;
        /// Update and FixedUpdate read rt, mobAnimateFrame and the buffers, so this must run first.
        /// </summary>
        private void Start()
        {
            // Converts the host speed from per frame to per second before it becomes maxSpeed:
            // with FPS 60, a speed of 2 becomes 120. A second call would scale it again.
            gyMobMove.speed *= GlobalConstants.FPS;
            gyMobMove.maxSpeed = gyMobMove.speed;

            rt = gyMobMove.rectTransform = gyMobMove.transform as RectTransform;
            speedX = gyMobMove.speed;

            // Units per second squared: falling speed grows by gravity × fixedDeltaTime per step
            // until it passes maxFallSpeed.
            gravity = 2000;
            jumpStartSpeed = 555;
            maxFallSpeed = -670;
            isGrounded = true;
            raycastHit2Ds = new RaycastHit2D[4];
            footholdColliders = new Collider2D[4];
            // Ground rays and the fall probe see only the Foothold layer; CheckFootholdWall casts
            // against the MAP layer instead.
            groundMask = LayerMask.GetMask("Foothold");
            move = Vector3.zero;
            footholdWallColliderSize = new Vector2(10, 4);
            offsetPosition = Vector3.zero;
            footholdWallCheckOffset = new Vector3(5, -2);
            velocity = Vector2.zero;
            newPosition = rt.anchoredPosition;

            gyMobMove.mob = gyMob;
            // mobEx must be set before IsCanFlipMob runs, because that method reads
            // mobEx.isNoFlip.
            mobEx = gyMobMove.mob.hotFixEx as HotFix_Project.Mob;
            mobAnimateFrame = gyMobMove.gameObject.GetComponent<MobAnimateFrame>();
            mobAnimateFrame.PlayMoveAnimation();
            gyMobMove.mobAnimateEvent = gyMobMove.GetComponentInChildren<PeltaRen.MobAnimateEvent>();
            // FaceToLeft uses rotation 0 and FaceToRight uses 180, so only a right-facing mob
            // needs turning here.
            if (gyMobMove.isFacingRight)
            {
                gyMobMove.rectTransform.Find("Motion").localRotation = Quaternion.Euler(0, gyMobMove.isFacingRight ? 180 : 0, 0);
            }
            // RandomY schedules itself again on the host, so this one call keeps it running every
            // 0.5 s.
            gyMob.StartCoroutine(RandomY());

            // Only the main client broadcasts X intent, as the command, the mob index and the
            // direction as a signed byte (-1, 0 or 1).
            this.moveX.OnVariableChange += delegate (float moveX)
            {
                if (!GyUtils.IsMainClient())
                {
                    return;
                }
                var mob = gyMobMove.mob;
                {
                    DataOutputStream dataOutputStream = new DataOutputStream(16);
                    dataOutputStream.WriteShort(ChannelCommandConstants.MOB_MOVE_X);
                    dataOutputStream.WriteInt(mob.index);
                    dataOutputStream.WriteSByte((sbyte)moveX);
                    WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
                }
            };

            // Same message layout as X, under the Y command.
            this.moveY.OnVariableChange += delegate (float moveY)
            {
                if (!GyUtils.IsMainClient())
                {
                    return;
                }
                var mob = gyMobMove.mob;
                {
                    DataOutputStream dataOutputStream = new DataOutputStream(16);
                    dataOutputStream.WriteShort(ChannelCommandConstants.MOB_MOVE_Y);
                    dataOutputStream.WriteInt(mob.index);
                    dataOutputStream.WriteSByte((sbyte)moveY);
                    WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
                }
            };

            // Seeded before the handler is attached, so this assignment cannot trigger a
            // broadcast.
            this.isFacingRight.Value = gyMobMove.isFacingRight;
            this.isFacingRight.OnVariableChange += delegate (bool isFacingRight)
            {
                // The host flag is updated on every client, before the main-client check, so the
                // rotation code that reads it stays in step.
                gyMobMove.isFacingRight = isFacingRight;
                if (!GyUtils.IsMainClient())
                {
                    return;
                }
                var mob = gyMobMove.mob;
                // The facing message carries the mob's uid before its index, unlike the X and Y
                // messages.
                string uid = (mob.hotFixEx as HotFix_Project.Mob).uid;
                {
                    DataOutputStream dataOutputStream = new DataOutputStream(16);
                    dataOutputStream.WriteShort(ChannelCommandConstants.MOB_MOVE_FACING_CHANGE);
                    dataOutputStream.WriteUTF(uid);
                    dataOutputStream.WriteInt(mob.index);
                    dataOutputStream.WriteBool(isFacingRight);
                    WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
                }
            };

            // A non-main client asks for the current Y, X and facing instead of computing them,
            // and sends the requests in that order.
            if (!GyUtils.IsMainClient())
            {
                var mob = gyMobMove.mob;
                string uid = (mob.hotFixEx as HotFix_Project.Mob).uid;

                {
                    DataOutputStream dataOutputStream = new DataOutputStream();
                    dataOutputStream.WriteShort(ChannelCommandConstants.MOB_MOVE_Y_GET);
                    dataOutputStream.WriteInt(mob.index);
                    WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
                }
                {
                    DataOutputStream dataOutputStream = new DataOutputStream();
                    dataOutputStream.WriteShort(ChannelCommandConstants.MOB_MOVE_X_GET);
                    dataOutputStream.WriteInt(mob.index);
                    WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
                }
                {
                    DataOutputStream dataOutputStream = new DataOutputStream();
                    dataOutputStream.WriteShort(ChannelCommandConstants.MOB_MOVE_FACING_GET);
                    dataOutputStream.WriteUTF(uid);
                    dataOutputStream.WriteInt(mob.index);
                    WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
                }
            }
        }

        /// <summary>
        /// y每0.5秒偏移
        /// </summary>
        /// <returns></returns>
        private IEnumerator RandomY()
        {
            yield return new WaitForSeconds(0.5f);
            // Non-main clients and mobs that do not fly leave here without rescheduling, so the
            // coroutine stops for good.
            if (!GyUtils.IsMainClient())
            {
                yield break;
            }

            if (!mobAnimateFrame.isFly)
            {
                yield break;
            }

            // Under a controller the random pick is skipped, but the chain keeps polling every 0.5
            // s.
            if (gmController != null)
            {
                gyMob.StartCoroutine(RandomY());
                yield break;
            }

            // Compares world y with MapLoader.bottomMost; below it the mob is forced to moveY 1.
            if (rt.position.y < MapLoader.bottomMost)
            {
                moveY.Value = 1;
            }
            else
            {
                // The integer Range excludes its upper bound, so this yields -1, 0 or 1 with equal
                // chance.
                moveY.Value = UnityEngine.Random.Range(-1, 2);
            }
            gyMob.StartCoroutine(RandomY());
        }

        /// <summary>
        /// Sets movement intent on the main client only; FixedUpdate on every client then acts on
        /// moveX and moveY.
        /// </summary>
        private void Update()
        {
            if (!GyUtils.IsMainClient())
            {
                return;
            }

            // An attacking mob has both axes zeroed and skips the patrol and controller logic.
            if (mobAnimateFrame.IsAttacking())
            {
                moveX.Value = 0;
                moveY.Value = 0;
                return;
            }

            if (gmController == null)
            {
                // Without a controller the mob patrols in its facing direction; edge and wall
                // checks turn it, which reverses this value on the next Update.
                moveX.Value = (gyMobMove.isFacingRight ? 1 : -1);
            }
            else
            {
                moveX.Value = (gmController.arrowX);
                moveY.Value = (gmController.arrowY);
            }
        }

        /// <summary>
        /// Runs the physics step on every client: face the controller, refresh the move animation,
        /// run fly or ground movement, then sync the position. Dead mobs skip it entirely.
        /// </summary>
        private void FixedUpdate()
        {
            if (gyMobMove.isDied)
            {
                return;
            }

            if (gmController != null)
            {
                bool isFacingRight = gmController.characterLoaderEx.IsFacingRight();
                if (isFacingRight == true && !gyMobMove.isFacingRight)
                {
                    FaceToRight();
                }
                else if (!isFacingRight && gyMobMove.isFacingRight == true)
                {
                    FaceToLeft();
                }
            }

            if (moveX.Value != 0 || moveY.Value != 0)
            {
                // Restarts the move animation only when the mob has one and is neither attacking
                // nor playing a hit animation.
                if (mobAnimateFrame.IsHaveMoveAction() && !mobAnimateFrame.IsAttacking() && !mobAnimateFrame.playingAni.StartsWith("hit"))
                {
                    mobAnimateFrame.PlayMoveAnimation();
                }
            }
            // A mob without a move action never moves horizontally, whatever Update set.
            if (!mobAnimateFrame.IsHaveMoveAction())
            {
                moveX.Value = 0;
            }

            if (mobAnimateFrame.isFly)
            {
                CalculateVerticalSpeedFly();
                CalculateMoveFly();
            }
            else
            {
                CalculateVerticalSpeed();
                CalculateMove();
            }

            UpdatePosition();
        }

        /// <summary>
        /// Reads facing from the first child's rotation: FaceToRight sets y to 180 and FaceToLeft
        /// sets it to 0, so y &gt; 0 means right.
        /// </summary>
        public bool IsFacingRight()
        {
            return gyMobMove.rectTransform.GetChild(0).localEulerAngles.y > 0;
        }

        public void Flip()
        {
            if (!IsCanFlipMob(gyMob.id))
            {
                return;
            }

            // The rotation below reads gyMobMove.isFacingRight, which the isFacingRight handler
            // sets when this value changes.
            isFacingRight.Value = !isFacingRight.Value;
            gyMobMove.rectTransform.GetChild(0).localRotation = Quaternion.Euler(0, gyMobMove.isFacingRight ? 180 : 0, 0);
        }

        public void FaceToLeft()
        {
            if (!IsCanFlipMob(gyMob.id))
            {
                return;
            }

            isFacingRight.Value = false;
            gyMobMove.rectTransform.GetChild(0).localEulerAngles = new Vector3(0, 0, 0);

        }

        public void FaceToRight()
        {
            if (!IsCanFlipMob(gyMob.id))
            {
                return;
            }

            isFacingRight.Value = true;
            gyMobMove.rectTransform.GetChild(0).localEulerAngles = new Vector3(0, 180, 0);

        }

        /// <summary>
        /// Returns false for ids 8800000–8800010, 8800100–8800110 and the five listed ids, and
        /// otherwise the inverse of mobEx.isNoFlip. When a turn is refused, the edge checks still
        /// zero move.x, so the mob halts at the limit.
        /// </summary>
        private bool IsCanFlipMob(int mobId)
        {
            for (int i = 8800000; i <= 8800010; ++i)
            {
                if (mobId == i)
                {
                    return false;
                }
            }
            for (int i = 8800100; i <= 8800110; ++i)
            {
                if (mobId == i)
                {
                    return false;
                }
            }
            if (8510000 == mobId || 8520000 == mobId)
            {
                return false;
            }
            if (9420520 == mobId || 9420521 == mobId || 9420522 == mobId)
            {
                return false;
            }
            return !mobEx.isNoFlip;
        }

        /// <summary>
        /// Sends the anchored position at most once per interval: every 1.0 s when the host's
        /// static isMainClient is false, every 0.2 s when it is true. The int cast truncates toward
        /// zero, so (123.9, -4.7) is sent as (123, -4).
        /// </summary>
        public void UpdatePosition()
        {
            if (!PeltaRen.MobMove.isMainClient)
            {
                float time1 = Time.time;
                if (time1 < nextMoveSynchronizationTime)
                {
                    return;
                }
                Vector2 anchoredPosition1 = rt.anchoredPosition;
                newPosition = anchoredPosition1;
                // The next send is scheduled from now rather than from the old deadline, so one
                // late step pushes later sends back too.
                nextMoveSynchronizationTime = time1 + 1.0f;

                PeltaRen.Mob mob1 = gyMobMove.mob;
                {
                    DataOutputStream dataOutputStream = new DataOutputStream(16);
                    dataOutputStream.WriteShort(ChannelCommandConstants.MOB_MOVE);
                    dataOutputStream.WriteInt(mob1.index);
                    dataOutputStream.WriteInt((int)anchoredPosition1.x);
                    dataOutputStream.WriteInt((int)anchoredPosition1.y);
                    dataOutputStream.WriteBool(gyMobMove.isFacingRight);
                    WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
                }
                return;
            }
            float time = Time.time;
            if (time < nextMoveSynchronizationTime)
            {
                return;
            }
            Vector2 anchoredPosition = rt.anchoredPosition;
            newPosition = anchoredPosition;
            nextMoveSynchronizationTime = time + 0.2f;

            PeltaRen.Mob mob = gyMobMove.mob;
            {
                DataOutputStream dataOutputStream = new DataOutputStream(16);
                dataOutputStream.WriteShort(ChannelCommandConstants.MOB_MOVE);
                dataOutputStream.WriteInt(mob.index);
                dataOutputStream.WriteInt((int)anchoredPosition.x);
                dataOutputStream.WriteInt((int)anchoredPosition.y);
                dataOutputStream.WriteBool(gyMobMove.isFacingRight);
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            }
        }


        /// <summary>
        /// Applies gravity while airborne and, when falling, probes for footholds. With
        /// fixedDeltaTime 0.02 the speed drops by 40 per step, reaches -680 after 17 steps, and is
        /// clamped to -670 on the next.
        /// </summary>
        private void CalculateVerticalSpeed()
        {
            if (!isGrounded)
            {
                float deltaTime = Time.fixedDeltaTime;
                if (verticalSpeed > maxFallSpeed)
                {
                    verticalSpeed -= gravity * deltaTime;
                }
                else
                {
                    verticalSpeed = maxFallSpeed;
                }

                if (verticalSpeed < 0)
                {
                    // The probe radius is twice this step's fall distance: -670 × 0.02 × 2 = -26.8
                    // gives a circle of radius 26.8.
                    float distance = verticalSpeed * deltaTime * 2;
                    if (Physics2D.OverlapCircleNonAlloc(rt.position, -distance, footholdColliders, groundMask) > 0)
                    {
                        // Only the first collider is checked; a wall there leaves the mob falling.
                        if (!footholdColliders[0].transform.GetComponentInParent<PeltaRen.Foothold>().isWall)
                        {
                            AmendPosition(0, distance);
                        }
                    }
                    //到达地图绝对最下边缘 强制传至出生点
                    if (rt.anchoredPosition.y < PeltaRen.Foothold.MapLowestY)
                    {
                        GyUtils.Instance.UpdatePositionToSpawnPointRandom(rt);
                    }
                }
            }
        }

        /// <summary>
        /// Ground movement for one step: hold still in stand, attack, skill, frozen or dazed
        /// states; otherwise apply speed buffs, follow the foothold underneath, stop and turn at
        /// patrol limits, foothold ends and walls, then translate and land.
        /// </summary>
        private void CalculateMove()
        {
            // These early returns also skip Translate and AmendPosition, so the mob does not move
            // this step, and speed is reset so that movement resumes at full speed.
            if (isFrozen || isDazed)
            {
                gyMobMove.speed = gyMobMove.maxSpeed;
                return;
            }
            if (gyMobMove.mobAnimateEvent.nodeName.StartsWith(stand))
            {
                gyMobMove.speed = gyMobMove.maxSpeed;
                return;
            }
            if (gyMobMove.mobAnimateEvent.nodeName.StartsWith("attack"))
            {
                gyMobMove.speed = gyMobMove.maxSpeed;
                return;
            }
            if (gyMobMove.mobAnimateEvent.nodeName.StartsWith("skill"))
            {
                gyMobMove.speed = gyMobMove.maxSpeed;
                return;
            }

            // Buffs apply in list order. With maxSpeed 100, buff 2101003 with x 20 adds 20 (120)
            // and 2311005 then halves it (60); 4111003 sets 0 and ends the scan.
            speedX = gyMobMove.speed;
            if (speedX > 0)
            {
                var buffs = gyMob.buffs;
                for (int i = 0, count = buffs.Count; i < count; ++i)
                {
                    var skillBuffBean = buffs[i];
                    if (2101003 == skillBuffBean.skillId)
                    {
                        var hotFix = skillBuffBean.hotFixEx as SkillBuffBeanEx;
                        speedX += gyMobMove.maxSpeed * hotFix.x / 100;

                    }
                    else if (2311005 == skillBuffBean.skillId)
                    {
                        speedX /= 2f;
                    }
                    else if (4111003 == skillBuffBean.skillId)
                    {
                        speedX = 0;
                        break;
                    }
                }
            }

            float deltaTime = Time.fixedDeltaTime;
            // Airborne, only y is replaced by verticalSpeed; x keeps the last grounded value and
            // carries horizontal momentum through the fall.
            if (!isGrounded)
            {
                move.y = verticalSpeed;
            }
            else
            {
                move.x = moveX.Value * speedX;
                move.y = 0;
                // The ray starts 1 unit above the mob and reaches 2 units down, so it finds
                // footholds up to 1 unit below.
                offsetPosition.y = 1;
                int count = Physics2D.RaycastNonAlloc(rt.position + offsetPosition, Vector2.down, raycastHit2Ds, 2f, groundMask);
                if (count > 0)
                {
                    // Only the first non-wall hit is used, because every path through the loop
                    // body ends in break.
                    for (int i = 0; i < count; ++i)
                    {
                        Transform hitInfo = raycastHit2Ds[i].transform;
                        PeltaRen.Foothold currentFoothold = hitInfo.GetComponentInParent<PeltaRen.Foothold>();
                        if (currentFoothold.isWall)
                        {
                            continue;
                        }
                        // On a slope the move vector is rotated into the foothold's local frame so
                        // the mob follows the incline.
                        if (currentFoothold.isSlope)
                        {
                            move = hitInfo.TransformDirection(move);
                        }
                        Transform mobMapTransform = currentFoothold.transform.parent;
                        Transform parentTransform = mobMapTransform.parent;
                        // Moves the mob into the mob container of the foothold's layer when it
                        // steps onto a foothold of another layer.
                        if (gyMobMove.transform.parent.parent != parentTransform)
                        {
                            gyMobMove.transform.SetParent(parentTransform.Find("mob"));
                            // Mobs with ids 8810010–8810017 are reordered among their siblings in
                            // the fixed order of mobIds, which sets their UI draw order.
                            if (gyMob.id >= 8810010 && gyMob.id <= 8810017)
                            {
                                int[] mobIds = new int[]{ 8810017, 8810015, 8810016, 8810014,
                                8810013, 8810010, 8810012, 8810011};
                                for (int j = 0; j < mobIds.Length; ++j)
                                {
                                    PeltaRen.Mob anotherMob = GyUtils.Instance.FindMobById(mobIds[j]);
                                    if (null != anotherMob)
                                    {
                                        anotherMob.transform.SetSiblingIndex(j);
                                    }
                                }
                            }
                        }
                        if (0 == moveX.Value)
                        {
                            mobAnimateFrame.PlayStandAnimation();
                            break;
                        }
                        else
                        {
                            // Accelerates by 4 per step up to maxSpeed; the move animation
                            // restarts once full speed is reached after a fall set
                            // canPlayMoveAnimation.
                            if (gyMobMove.speed < gyMobMove.maxSpeed)
                            {
                                gyMobMove.speed += 4;
                            }
                            if (gyMobMove.canPlayMoveAnimation && gyMobMove.speed >= gyMobMove.maxSpeed)
                            {
                                gyMobMove.canPlayMoveAnimation = false;
                                mobAnimateFrame.PlayMoveAnimation();
                            }

                            Vector2 anchoredPosition2_1 = gyMobMove.rectTransform.anchoredPosition;
                            Vector2 anchoredPosition2_2 = (currentFoothold.transform as RectTransform).anchoredPosition;
                            // moveRect.x and moveRect.y serve as the left and right patrol limits;
                            // reaching one zeroes move.x and turns the mob back.
                            if (move.x < 0 && anchoredPosition2_1.x <= gyMobMove.moveRect.x)
                            {
                                move.x = 0;
                                FaceToRight();
                                break;
                            }
                            else if (move.x > 0 && anchoredPosition2_1.x >= gyMobMove.moveRect.y)
                            {
                                move.x = 0;
                                FaceToLeft();
                                break;
                            }
                            else if (move.x < 0 && currentFoothold.prev <= 0 && currentFoothold.prev != currentFoothold.next && anchoredPosition2_1.x <= anchoredPosition2_2.x - move.x * deltaTime * 2)
                            {
                                move.x = 0;
                                FaceToRight();
                                break;
                            }
                            else if (move.x > 0 && currentFoothold.next <= 0 && currentFoothold.prev != currentFoothold.next && anchoredPosition2_1.x >= anchoredPosition2_2.x + currentFoothold.width - move.x * deltaTime * 2)
                            {
                                move.x = 0;
                                FaceToLeft();
                                break;
                            }
                        }
                        break;
                    }
                }
                else
                {
                    // No foothold below, so the mob starts to fall; the jump animation plays and
                    // canPlayMoveAnimation is set so the move animation can resume after landing.
                    move = rt.TransformDirection(move);
                    isGrounded = false;
                    mobAnimateFrame.PlayJumpAnimation();
                    gyMobMove.canPlayMoveAnimation = true;
                }
            }

            // The wall check runs before Translate so it can cancel move.x; AmendPosition then
            // snaps the mob onto a foothold up to 2 units below.
            CheckFootholdWall();
            rt.Translate(move * deltaTime);
            AmendPosition();
        }

        /// <summary>
        /// A flying mob moves vertically at the speedX left by the previous step's buffs. Height
        /// stays within gyMob.cy - 300 to cy + 150: with cy 500, y below 200 sets moveY to 1, above
        /// 650 to -1, and in between RandomY decides.
        /// </summary>
        private void CalculateVerticalSpeedFly()
        {
            verticalSpeed = speedX;
            if (rt.anchoredPosition.y < PeltaRen.Foothold.MapLowestY)
            {
                moveY.Value = 1;
            }
            else if (rt.anchoredPosition.y < gyMob.cy - 300)
            {
                moveY.Value = 1;
            }
            else if (rt.anchoredPosition.y > gyMob.cy + 150)
            {
                moveY.Value = -1;
            }
        }

        /// <summary>
        /// Flying counterpart of CalculateMove: both axes follow intent, a foothold below only
        /// steers and reparents the mob, and nothing snaps it to the ground.
        /// </summary>
        private void CalculateMoveFly()
        {
            if (isFrozen || isDazed)
            {
                gyMobMove.speed = gyMobMove.maxSpeed;
                return;
            }
            if (gyMobMove.mobAnimateEvent.nodeName.StartsWith(stand))
            {
                gyMobMove.speed = gyMobMove.maxSpeed;
                return;
            }
            if (gyMobMove.mobAnimateEvent.nodeName.StartsWith("attack"))
            {
                gyMobMove.speed = gyMobMove.maxSpeed;
                return;
            }
            if (gyMobMove.mobAnimateEvent.nodeName.StartsWith("skill"))
            {
                gyMobMove.speed = gyMobMove.maxSpeed;
                return;
            }

            speedX = gyMobMove.speed;
            if (speedX > 0)
            {
                var buffs = gyMob.buffs;
                for (int i = 0, count = buffs.Count; i < count; ++i)
                {
                    var skillBuffBean = buffs[i];
                    if (2101003 == skillBuffBean.skillId)
                    {
                        var hotFix = skillBuffBean.hotFixEx as SkillBuffBeanEx;
                        speedX += gyMobMove.maxSpeed * hotFix.x / 100;
                    }
                    else if (2311005 == skillBuffBean.skillId)
                    {
                        speedX /= 2f;
                    }
                    else if (4111003 == skillBuffBean.skillId)
                    {
                        speedX = 0;
                        break;
                    }
                }
            }

            float deltaTime = Time.fixedDeltaTime;
            move.x = moveX.Value * speedX;
            move.y = moveY.Value * verticalSpeed;
            offsetPosition.y = 1;
            int count1 = Physics2D.RaycastNonAlloc(rt.position + offsetPosition, Vector2.down, raycastHit2Ds, 2f, groundMask);
            if (count1 > 0)
            {
                for (int i = 0; i < count1; ++i)
                {
                    Transform hitInfo = raycastHit2Ds[i].transform;
                    // The move vector is rotated by the hit's transform before the wall test, so
                    // even a wall hit changes it.
                    move = hitInfo.TransformDirection(move);


                    PeltaRen.Foothold currentFoothold = hitInfo.GetComponentInParent<PeltaRen.Foothold>();
                    if (currentFoothold.isWall)
                    {
                        continue;
                    }
                    Transform mobMapTransform = currentFoothold.transform.parent;
                    Transform parentTransform = mobMapTransform.parent;
                    // The mob is reparented on every step over a foothold, not only when the layer
                    // changes.
                    gyMobMove.transform.SetParent(parentTransform.Find("mob"));
                    // The mob stands only when both axes are idle; any vertical intent keeps the
                    // move animation.
                    if (0 == moveX.Value && 0 == moveY.Value)
                    {
                        mobAnimateFrame.PlayStandAnimation();
                        break;
                    }
                    else
                    {
                        if (gyMobMove.speed < gyMobMove.maxSpeed)
                        {
                            gyMobMove.speed += 4;
                        }
                        if (gyMobMove.canPlayMoveAnimation && gyMobMove.speed >= gyMobMove.maxSpeed)
                        {
                            gyMobMove.canPlayMoveAnimation = false;
                            mobAnimateFrame.PlayMoveAnimation();
                        }

                        Vector2 anchoredPosition2_1 = gyMobMove.rectTransform.anchoredPosition;
                        Vector2 anchoredPosition2_2 = (currentFoothold.transform as RectTransform).anchoredPosition;
                        if (move.x < 0 && anchoredPosition2_1.x <= gyMobMove.moveRect.x)
                        {
                            move.x = 0;
                            FaceToRight();
                            break;
                        }
                        else if (move.x > 0 && anchoredPosition2_1.x >= gyMobMove.moveRect.y)
                        {
                            move.x = 0;
                            FaceToLeft();
                            break;
                        }
                        else if (move.x < 0 && currentFoothold.prev <= 0 && anchoredPosition2_1.x <= anchoredPosition2_2.x - move.x * deltaTime * 2)
                        {
                            move.x = 0;
                            FaceToRight();
                            break;
                        }
                        else if (move.x > 0 && currentFoothold.next <= 0 && anchoredPosition2_1.x >= anchoredPosition2_2.x + currentFoothold.width - move.x * deltaTime * 2)
                        {
                            move.x = 0;
                            FaceToLeft();
                            break;
                        }
                    }
                    break;
                }
            }
            else
            {
                // With no foothold below, only the patrol limits apply.
                if (0 == moveX.Value && 0 == moveY.Value)
                {
                    mobAnimateFrame.PlayStandAnimation();
                }
                else
                {
                    if (gyMobMove.speed < gyMobMove.maxSpeed)
                    {
                        gyMobMove.speed += 4;
                    }
                    if (gyMobMove.canPlayMoveAnimation && gyMobMove.speed >= gyMobMove.maxSpeed)
                    {
                        gyMobMove.canPlayMoveAnimation = false;
                        mobAnimateFrame.PlayMoveAnimation();
                    }

                    Vector2 anchoredPosition2_1 = gyMobMove.rectTransform.anchoredPosition;
                    if (move.x < 0 && anchoredPosition2_1.x <= gyMobMove.moveRect.x)
                    {
                        move.x = 0;
                        FaceToRight();
                    }
                    else if (move.x > 0 && anchoredPosition2_1.x >= gyMobMove.moveRect.y)
                    {
                        move.x = 0;
                        FaceToLeft();
                    }
                }
            }
            // There is no AmendPosition here, so a flying mob never lands.
            CheckFootholdWall();
            rt.Translate(move * deltaTime);
        }

        /// <summary>
        /// 检查墙壁
        /// </summary>
        private void CheckFootholdWall()
        {
            // Box-casts a 10 by 4 box from 7 units beside the mob, 10 units along the move
            // direction on the MAP layer; when move.x is 0 it casts to the right.
            Transform fatherTransform = rt.parent.parent;
            Vector3 worldPosition = rt.position;
            bool left = move.x < 0;
            int num = Physics2D.BoxCastNonAlloc(worldPosition + (left ? Vector3.left : Vector3.right) * 7f, new Vector2(10, 4), 0f, left ? Vector2.left : Vector2.right, raycastHit2Ds, 10f, 1 << (int)EmLayerMask.MAP);
            if (num == 0)
            {
                return;
            }
            for (int i = 0; i < num; ++i)
            {
                RaycastHit2D raycast = raycastHit2Ds[i];
                PeltaRen.Foothold currentFoothold = raycast.transform.GetComponentInParent<PeltaRen.Foothold>();
                // Only wall footholds stop the mob.
                if (false == currentFoothold.isWall)
                {
                    continue;
                }
                Transform mapTransform = currentFoothold.transform.parent.parent;
                // Walls taller than 10000 block on any layer, shorter walls only when they belong
                // to the mob's own map layer (rt.parent.parent); blocking zeroes move.x and turns
                // the mob away.
                if (currentFoothold.height > 10000)
                {
                    move.x = 0;
                    if (left)
                    {
                        FaceToRight();
                    }
                    else
                    {
                        FaceToLeft();
                    }
                }
                else if (fatherTransform == mapTransform)
                {
                    move.x = 0;
                    if (left)
                    {
                        FaceToRight();
                    }
                    else
                    {
                        FaceToLeft();
                    }
                }
            }
        }

        /// <summary>
        /// Casts down from offsetY above the mob for distance units; on a hit the mob lands, with
        /// isGrounded set, vertical speed zeroed, the position snapped to the hit point and the
        /// foothold stored as fhCurrent. The defaults cover 2 units below. With no hit, nothing
        /// changes.
        /// </summary>
        private void AmendPosition(float offsetY = 2, float distance = 4)
        {
            offsetPosition.y = offsetY;
            var count = Physics2D.RaycastNonAlloc(rt.position + offsetPosition, Vector2.down, raycastHit2Ds, distance, groundMask);
            if (count == 0)
            {
                return;
            }
            isGrounded = true;
            verticalSpeed = 0;
            //不用循环，取第一个射线撞的物体
            var raycast = raycastHit2Ds[0];
            mobAnimateFrame.fhCurrent = raycast.transform;
            Vector2 point = raycast.point;
            Vector3 position = rt.position;
            // Both x and y are snapped to the hit point, and z is kept.
            position.x = point.x;
            position.y = point.y;
            rt.position = position;
        }
    }
}
