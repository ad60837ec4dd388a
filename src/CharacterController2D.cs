/*
 * Runs a 2D platformer character's ground detection, motion changes, climbing, jumping and portal
 * use by reading and writing the fields of a wrapped PeltaRen.CharacterController2D component.
 * Awake adds the Rigidbody2D and hooks ChangeMotionOnLand and ChangeMotionOnAir to the component's
 * land and air events; Start then fetches PlayerMove and the foothold capsule, so both must run
 * before FixedUpdate or Move. FixedUpdate probes the Foothold layer each physics step and fires
 * those events when grounding changes. Move turns input into velocity, climb state, jumps and map
 * changes. For the selected character it also sends facing changes and spawn point updates over
 * the WebSocket channel.
 */
#region 

using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using PeltaRen;

#endregion

namespace HotFix_Project
{
    /// <summary>
    /// Most state lives on the wrapped component. The fields here hold that component, an id taken
    /// from its object name, a portal cache tagged with the map it was built for, and two reusable
    /// physics hit buffers.
    /// </summary>
    public class CharacterController2D
    {
        private PeltaRen.CharacterController2D gyCharacterController2D;
        /// <summary>
        /// Captured once from the game object name and compared with
        /// GlobalCache.SelectedCharacterUid to decide whether this is the locally selected
        /// character. That check gates jump sounds, network messages and map changes.
        /// </summary>
        private readonly string uid;
        private List<Portal> portals;
        private int currrentMapId;
        /// <summary>
        /// OverlapBoxNonAlloc fills at most this many entries, so each ground check looks at no
        /// more than five overlapping footholds.
        /// </summary>
        Collider2D[] colliders=new Collider2D[5];
        /// <summary>
        /// One slot is enough because the head-room check during a jump only needs to know whether
        /// any non-wall foothold is there.
        /// </summary>
        Collider2D[] colliders1=new Collider2D[1];
        public CharacterController2D(PeltaRen.CharacterController2D gyCharacterController2D)
        {
            this.gyCharacterController2D = gyCharacterController2D;
            this.uid = gyCharacterController2D.gameObject.name;
            
    
        }

     


        public void Awake()
        {

            gyCharacterController2D.characterBean = gyCharacterController2D.GetComponent<CharacterBean>();
            gyCharacterController2D.characterLoader = gyCharacterController2D.GetComponent<PeltaRen.CharacterLoader>();

            // Each call adds a new body. Frozen rotation keeps the character upright, and
            // continuous detection helps keep fast falls from passing through thin foothold
            // colliders.
            gyCharacterController2D.CharRigidbody2D = gyCharacterController2D.gameObject.AddComponent<Rigidbody2D>();
            gyCharacterController2D.CharRigidbody2D.freezeRotation = true;
            gyCharacterController2D.CharRigidbody2D.collisionDetectionMode = CollisionDetectionMode2D.Continuous;

            // The events are only created when missing, so listeners already attached to existing
            // events are kept alongside the two added below.
            if (gyCharacterController2D.OnLandEvent == null)
                gyCharacterController2D.OnLandEvent = new UnityEngine.Events.UnityEvent();
            if (gyCharacterController2D.OnAirEvent == null)
                gyCharacterController2D.OnAirEvent = new UnityEngine.Events.UnityEvent();

            gyCharacterController2D.OnLandEvent.AddListener(ChangeMotionOnLand);
            gyCharacterController2D.OnAirEvent.AddListener(ChangeMotionOnAir);

            // Ground queries only see the Foothold layer. groundCheck and myTransform both refer
            // to the character's own RectTransform, so the probe is centred on the character.
            gyCharacterController2D.groundMask = LayerMask.GetMask("Foothold");
            gyCharacterController2D.groundCheck = gyCharacterController2D.transform as RectTransform;
            gyCharacterController2D.myTransform = gyCharacterController2D.transform as RectTransform;


        }


        public void Start()
        {
            gyCharacterController2D.playerMove = gyCharacterController2D.GetComponent<PeltaRen.PlayerMove>();
            // Requires a child named CharacterFootholdCollider carrying a CapsuleCollider2D.
            // Climbing makes it a trigger so footholds don't block the character, and FixedUpdate
            // and Move make it solid again.
            gyCharacterController2D.FhCollider2D = gyCharacterController2D.transform.Find("CharacterFootholdCollider").GetComponent<CapsuleCollider2D>();
        }


        /// <summary>
        /// Dead, climbing or attacking characters keep their current motion; only otherwise does
        /// leaving the ground switch to the jump motion.
        /// </summary>
        private void ChangeMotionOnAir()
        {
            if (gyCharacterController2D.characterBean.characterStatsBean.hp <= 0)
                return;
            if (gyCharacterController2D.IsOnLadderRope)
                return;
            if (gyCharacterController2D.characterLoader.IsAttacking)
                return;
            gyCharacterController2D.characterLoader.ChangeMotion("jump");
        }

        private void ChangeMotionOnLand()
        {
            // Cleared before the hp check, so even a dead character that lands ends its jump
            // state. FixedUpdate reads this flag to decide whether to run the head-room test.
            gyCharacterController2D.isJumping = false;
            if (gyCharacterController2D.characterBean.characterStatsBean.hp <= 0)
                return;
            if (gyCharacterController2D.characterLoader.IsAttacking)
                return;
            if (gyCharacterController2D.isWalking)
            {
                gyCharacterController2D.characterLoader.ChangeMotion("walk");
            }
            else
            {
                gyCharacterController2D.characterLoader.ChangeMotion("stand");
            }
        }


        public void FixedUpdate()
        {
            // isGrounded is reset every step and set again only when a qualifying foothold is
            // found. wasGrounded keeps the previous result so the land and air transitions can be
            // detected.
            bool wasGrounded = gyCharacterController2D.isGrounded;
            gyCharacterController2D.isGrounded = false;

            // Jumps set nextGroundCheckTime to Time.time plus nextGroundCheckLag, so the foothold
            // being left can't immediately re-ground the character. For example, with a lag of 0.2
            // and a jump at t=10, no checks run until t is past 10.2, and isGrounded stays false
            // meanwhile.
            if (Time.time > gyCharacterController2D.nextGroundCheckTime)
            {
                int colliderSize = Physics2D.OverlapBoxNonAlloc((Vector2) gyCharacterController2D.groundCheck.position,
                    gyCharacterController2D.groundedBox, 0, colliders, gyCharacterController2D.groundMask);

                for (int i = 0, length = colliderSize; i < length; i++)
                {
                    // Every hit must have a Foothold on itself or a parent. Walls never count as
                    // ground, and while on a ladder or rope no foothold does.
                    PeltaRen.Foothold foothold = colliders[i].GetComponentInParent<PeltaRen.Foothold>();
                    if (foothold.isWall)
                        continue;
                    if (gyCharacterController2D.isOnLadderRope)
                        continue;

                    if (foothold.isSlope)
                    {
                        // On a slope the foot collider takes the rotation of the slope's first
                        // child, so the capsule lies along the incline.
                        gyCharacterController2D.transform.Find("CharacterFootholdCollider").localEulerAngles =
                            foothold.transform.GetChild(0).localEulerAngles;
                    }

                    if (gyCharacterController2D.isJumping)
                    {
                        // While jumping, a capsule 2.5 units above the probe looks for a non-wall
                        // foothold. If one is there, the character is still rising through a
                        // platform, so this hit is skipped instead of landing. colliders1[0] is
                        // only read when the query returned at least one hit.
                        if (Physics2D.OverlapCapsuleNonAlloc(
                            (Vector2)gyCharacterController2D.groundCheck.position + new Vector2(0f, 2.5f),
                            gyCharacterController2D.groundedBox, CapsuleDirection2D.Vertical, 0f,
                            colliders1, gyCharacterController2D.groundMask) > 0 && !colliders1[0].GetComponentInParent<PeltaRen.Foothold>().isWall) 
                        {
                            continue;
                        }
                    }

                    gyCharacterController2D.isGrounded = true;
                    // The land event fires only when the previous step was airborne.
                    if (!wasGrounded)
                    {
                        gyCharacterController2D.OnLandEvent.Invoke();
                    }
                }

            }

            // This fires on the step grounding is lost, including a step where the ground check
            // was deferred, since isGrounded was already cleared above.
            if (wasGrounded && !gyCharacterController2D.isGrounded)
            {
                gyCharacterController2D.OnAirEvent.Invoke();
            }

            //向下跳
            if (gyCharacterController2D.CharRigidbody2D.velocity.y < 0 && !gyCharacterController2D.isOnLadderRope)
            {
                // Climbing makes the foot collider a trigger. Once the character is falling and
                // off the ladder, it is made solid again so the character can land.
                gyCharacterController2D.FhCollider2D.isTrigger = false;
            }

            // Caps fall speed and keeps horizontal speed. For example, a velocity of (40, -450)
            // becomes (40, -300). Only while capped does the selected character get moved back to
            // a spawn point once below Foothold.MapLowestY; other characters are only clamped.
            if (gyCharacterController2D.CharRigidbody2D.velocity.y < -300)
            {
                gyCharacterController2D.CharRigidbody2D.velocity = new Vector2(gyCharacterController2D.CharRigidbody2D.velocity.x,-300);
                if (gyCharacterController2D.myTransform.anchoredPosition.y < PeltaRen.Foothold.MapLowestY && gyCharacterController2D.characterBean.uid == (ObscuredString)GlobalCache.SelectedCharacterUid)
                {
                    GyUtils.Instance.UpdatePositionToSpawnPoint(gyCharacterController2D.myTransform);
                }
            }




        }

        /// <summary>
        /// moveX is used directly as horizontal velocity. The sign of moveY chooses climbing up or
        /// down, dropping through, or entering a portal. isGroundedFlip set to false keeps the
        /// current facing while moving. A dead character is stopped, and an attacking one ignores
        /// all input, portals included.
        /// </summary>
        public void Move(float moveX, float moveY, bool jump, bool isPlayJumpMusic=true,bool isGroundedFlip=true)
        {
            if (gyCharacterController2D.characterBean.characterStatsBean.hp <= 0)
            {
                gyCharacterController2D.CharRigidbody2D.velocity = Vector2.zero;
                return;
            }

            if (gyCharacterController2D.characterLoader.isAttacking)
                return;


            if (0 != moveX)
            {
                // Only the first buff with skill id 4001003 is used because of the break. It
                // scales moveX by 1 - |speed/100|; with speed 30, a moveX of 200 becomes 140. The
                // scaling happens inside the callback, so it only changes this call's velocity if
                // the callback runs before the lines below read moveX.
                for (int i = 0, length = gyCharacterController2D.characterBean.buffs.Count; i < length; i++)
                {
                    SkillBuffBean sbf = gyCharacterController2D.characterBean.buffs[i];
                    if (4001003 == sbf.skillId)
                    {
                        GyUtils.Instance.GetWzSkillSingleLevelData(sbf.skillId, sbf.skillLevel, skill =>
                        {
                            int speed = (int) skill["speed"];
                            moveX *= 1 - Mathf.Abs(speed / 100f);
                        });
                        break;
                    }
                }
            }

            if (gyCharacterController2D.canClimb)
            {
                // Pressing down from above a climbable spot drops the character 10 world units so
                // it reaches the ladder or rope below the foothold. The call then carries on into
                // the checks below.
                if (gyCharacterController2D.canClimbDown && !gyCharacterController2D.isOnLadderRope && moveY < 0)
                {
                    Vector3 charPosition = gyCharacterController2D.transform.position;
                    charPosition.y -= 10;
                    gyCharacterController2D.transform.position = charPosition;
                }

                // At the top, pressing up ends the climb, restoring gravity and a solid foot
                // collider. With no horizontal input the call ends with walking cleared; otherwise
                // it falls through to normal movement.
                if (!gyCharacterController2D.canClimbUp && moveY > 0)
                {
                    gyCharacterController2D.isOnLadderRope = false;
                    gyCharacterController2D.isClimbing = false;
                    gyCharacterController2D.CharRigidbody2D.isKinematic = false;
                    gyCharacterController2D.FhCollider2D.isTrigger = false;
                    if (moveX == 0)
                    {
                        gyCharacterController2D.isWalking = false;
                        return;
                    }
                }
                else
                {
                    
                    // At the bottom, pressing down ends the climb and returns. The foot collider
                    // stays a trigger until FixedUpdate sees the fall.
                    if (!gyCharacterController2D.canClimbDown && moveY<0)
                    {
                        gyCharacterController2D.isOnLadderRope = false;
                        gyCharacterController2D.isClimbing = false;
                        gyCharacterController2D.CharRigidbody2D.isKinematic = false;
                        return;
                    }


                    // Starting a climb turns the foot collider into a trigger and makes the body
                    // kinematic so gravity stops acting. Vertical speed becomes moveY, and
                    // isLadderOrRope true picks "ladder", false "rope". The reparenting needs
                    // layer_7/myPlayer or layer_7/otherPlayers to exist.
                    if (0 != moveY && !gyCharacterController2D.isClimbing)
                    {
                        gyCharacterController2D.FhCollider2D.isTrigger = true;
                        gyCharacterController2D.isOnLadderRope = true;
                        gyCharacterController2D.isClimbing = true;
                        gyCharacterController2D.CharRigidbody2D.isKinematic = true;
                        gyCharacterController2D.CharRigidbody2D.velocity = new Vector2(0, moveY);
                        string motionId = gyCharacterController2D.isLadderOrRope ? "ladder" : "rope";
                        gyCharacterController2D.characterLoader.ChangeMotion(motionId);

                        bool isMy = uid == GlobalCache.SelectedCharacterUid;
                        GameObject parent = GameObject.Find("layer_7/" + (isMy ? "myPlayer" : "otherPlayers"));
                        gyCharacterController2D.transform.SetParent(parent.transform);
                    }
                    else if (0 == moveY && gyCharacterController2D.isClimbing)
                    {
                        // Stopping mid-climb keeps isOnLadderRope set and zeroes vertical speed
                        // (moveY is 0 here). It also pauses the animation and syncs the position
                        // through PlayerMove.
                        gyCharacterController2D.isClimbing = false;
                        gyCharacterController2D.CharRigidbody2D.velocity =new Vector2(gyCharacterController2D.CharRigidbody2D.velocity.x, moveY);
                        gyCharacterController2D.characterLoader.IsPauseMotionAnimate = true;
                        gyCharacterController2D.playerMove.PlayerMoveSynchronization();
                    }

                    if (!gyCharacterController2D.isGrounded)
                    {
                        string motionId = gyCharacterController2D.IsLadderOrRope
                            ? "ladder"
                            : "rope";

                        // Restarts the climb motion when moving and the current motion differs.
                        if (motionId != gyCharacterController2D.characterLoader.characterMotion &&
                            0 != moveY && gyCharacterController2D.isClimbing)
                        {
                            gyCharacterController2D.characterLoader.ChangeMotion(motionId);
                        }


                        // Jumping off a ladder needs horizontal input and the ground-check lag to
                        // have passed. The character launches with velocity (moveX, 500), turns to
                        // face moveX, and restarts the lag so FixedUpdate won't re-ground it at
                        // once. The return skips normal movement and the portal check.
                        if (gyCharacterController2D.isOnLadderRope && jump &&
                            Time.time > gyCharacterController2D.nextGroundCheckTime && 0 != moveX)
                        {
                            gyCharacterController2D.isOnLadderRope = false;
                            gyCharacterController2D.isClimbing = false;

                            gyCharacterController2D.OnAirEvent.Invoke();
                            gyCharacterController2D.CharRigidbody2D.isKinematic = false;

                            gyCharacterController2D.CharRigidbody2D.velocity = new Vector2(moveX, 500);
                            if (moveX > 0 && !gyCharacterController2D.isFacingRight)
                            {
                                Flip();
                            }
                            else if (moveX < 0 && gyCharacterController2D.isFacingRight)
                            {
                                Flip();
                            }

                            gyCharacterController2D.nextGroundCheckTime = Time.time +
                                                                          gyCharacterController2D.nextGroundCheckLag;


                            if (isPlayJumpMusic && uid == GlobalCache.SelectedCharacterUid)
                            {
                                GyUtils.Instance.PlayHttpAudio("/Game/Jump");
                            }

                            gyCharacterController2D.isJumping = true;
                            return;
                        }
                    }
                }
            }

            if (gyCharacterController2D.isGrounded || gyCharacterController2D.canAirControl)
            {
                // On the ground the horizontal velocity is replaced by moveX, so zero input stops
                // at once. In the air with air control, zero input keeps the current horizontal
                // speed.
                if (gyCharacterController2D.isGrounded)
                {
                    gyCharacterController2D.CharRigidbody2D.velocity = new Vector2(moveX,
                        gyCharacterController2D.CharRigidbody2D.velocity.y);
                }
                else
                {
                    gyCharacterController2D.CharRigidbody2D.velocity = new Vector2(
                        0 == moveX ? gyCharacterController2D.CharRigidbody2D.velocity.x : moveX,
                        gyCharacterController2D.CharRigidbody2D.velocity.y);
                }


                if (moveX > 0 && !gyCharacterController2D.IsFacingRight && isGroundedFlip)
                {
                    Flip();
                }
                else if (moveX < 0 && gyCharacterController2D.IsFacingRight && isGroundedFlip)
                {
                    Flip();
                }
            }

            if (gyCharacterController2D.isGrounded)
            {
                // Motion only changes when walking starts or stops, so the animation isn't
                // restarted on every call.
                if (0 != moveX && !gyCharacterController2D.isWalking)
                {
                    gyCharacterController2D.isWalking = true;
                    gyCharacterController2D.characterLoader.ChangeMotion("walk");
                }
                else if (0 == moveX && gyCharacterController2D.isWalking)
                {
                    gyCharacterController2D.isWalking = false;
                    gyCharacterController2D.characterLoader.ChangeMotion("stand");
                }
            }


            if (gyCharacterController2D.isGrounded && jump)
            {
                // The jump motion is triggered directly and isGrounded cleared. FixedUpdate's next
                // step then sees wasGrounded false and doesn't raise the air event a second time.
                gyCharacterController2D.OnAirEvent.Invoke();
                gyCharacterController2D.isGrounded = false;
                gyCharacterController2D.isJumping = true;
                if (isPlayJumpMusic && uid == GlobalCache.SelectedCharacterUid)
                {
                    GyUtils.Instance.PlayHttpAudio("/Game/Jump");
                }


                gyCharacterController2D.nextGroundCheckTime = Time.time + gyCharacterController2D.nextGroundCheckLag;

                // Down plus jump with canJumpDown drops the character 10 units through the
                // foothold instead of giving it jumpVelocity.
                if (moveY < 0 && gyCharacterController2D.canJumpDown)
                {
                    Vector3 charPosition = gyCharacterController2D.transform.position;
                    charPosition.y -= 10;
                    gyCharacterController2D.transform.position = charPosition;
                }
                else
                {
                    gyCharacterController2D.CharRigidbody2D.velocity= new Vector2(gyCharacterController2D.CharRigidbody2D.velocity.x,gyCharacterController2D.jumpVelocity);
                }
            }

            // Called on every move that gets this far; ChangeMap returns unless moveY is positive.
            ChangeMap(moveY);
        }

        //换地图
        private void ChangeMap(float moveY)
        {
            // Only the selected character, standing near a portal, pressing up, with no change
            // already under way, can use a portal.
            if (uid != GlobalCache.SelectedCharacterUid)
                return;
            if (null == gyCharacterController2D.ClosestPortal)
                return;

            if (moveY <= 0)
                return;

            if (GlobalCache.ChangeMapLock)
            {
                return;
            }

            // The lock is set before anything else, so pressing up on the following frames doesn't
            // start another change.
            GlobalCache.ChangeMapLock = true;

            Portal portal = gyCharacterController2D.ClosestPortal.GetComponent<Portal>();
            // A portal whose target map is the current one teleports the character to the portal
            // named tn and releases the lock after the delay of 1 passed to StartDelayExecute. Any
            // other target fades out and loads map tm at portal tn.
            if (portal.tm == GlobalCache.MapId)
            {
                GyUtils.Instance.StartDelayExecute(()=> { GlobalCache.ChangeMapLock = false; },1);
                

                RectTransform toRectTransform = GyUtils.Instance.FindPortal(portal.tn);
                gyCharacterController2D.myTransform.anchoredPosition = (toRectTransform.anchoredPosition);

                gyCharacterController2D.playerMove.PlayerMoveSynchronization();
            }
            else
            {
                GyUtils.Instance.PlayHttpAudio("/Game/Portal");
                GyUtils.Instance.FadeIn(() => { GyUtils.ChangeMap(portal.tm, portal.tn); });
            }
        }
        
        //出生点位置改变检查
        private void MapSpawnPointCheck()
        {
            // Only the selected character reports its spawn point.
            if (uid != GlobalCache.SelectedCharacterUid)
                return;

            int sp = 0;
            // The portal cache is rebuilt when the map id differs from the one it was built for.
            if (currrentMapId != GlobalCache.MapId)
            {
                portals = null;
            }

            if (portals == null)
            {
                portals = new List<Portal>();
                GameObject[] gos = GameObject.FindGameObjectsWithTag("Portal");
                for (int i = 0, length = gos.Length; i < length; i++)
                {
                    Portal p = gos[i].GetComponent<Portal>();
                    portals.Add(p);
                }

                currrentMapId = GlobalCache.MapId;
            }

            // sp is an index into the full portal list, in FindGameObjectsWithTag order, of the
            // nearest portal named "sp". With no such portal it stays 0. For example, with [a
            // "tp", b "sp" at 300, c "sp" at 120], sp becomes 2.
            float minDistance = float.MaxValue;
            for (int i = 0, length = portals.Count; i < length; i++)
            {
                Portal p = portals[i];

                if ("sp" != p.pn)
                    continue;
                RectTransform charTransform = gyCharacterController2D.transform as RectTransform;
                RectTransform transform2 = p.transform as RectTransform;
                float distance = Vector2.Distance(charTransform.anchoredPosition, transform2.anchoredPosition);
                distance = Mathf.Abs(distance);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    sp = i;
                }
            }

            // The server is only told when the nearest index changes. The message is a command
            // short followed by the index short, which is four bytes.
            if (sp == GlobalCache.MapSpawnPoint)
                return;

            GlobalCache.MapSpawnPoint = (short) sp;
            DataOutputStream dataOutputStream = new DataOutputStream(4);
                dataOutputStream.WriteShort(ChannelCommandConstants.UPDATE_MAP_SPAWN_POINT);
                dataOutputStream.WriteShort((short) sp);
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());

        }

        private void Flip()
        {
            // The sprite faces the new direction for every character. Only the selected character
            // sends FACE_TO_RIGHT or FACE_TO_LEFT together with the long from GetServerOnOpenTime.
            gyCharacterController2D.IsFacingRight = !gyCharacterController2D.IsFacingRight;
            if (gyCharacterController2D.IsFacingRight)
            {
                gyCharacterController2D.characterLoader.FaceToRight();
                if (uid != GlobalCache.SelectedCharacterUid)
                    return;
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.FACE_TO_RIGHT);
                dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            }
            else
            {
                gyCharacterController2D.characterLoader.FaceToLeft();
                if (uid != GlobalCache.SelectedCharacterUid)
                    return;
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.FACE_TO_LEFT);
                dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            }
        }



    }

}
