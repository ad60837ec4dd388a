/*
 * Moves a pet that follows its owner across 2D footholds. On the owning client, FixedUpdate runs
 * CalculateMove, CalculateVerticalSpeed and UpdatePosition in that order each physics step. The
 * pet walks toward the player or a chosen drop, jumps and falls under its own gravity, and snaps
 * onto footholds. It warps beside the player when it strays over 200 units, and it reports its
 * position at most every 0.2 seconds. On other clients it only eases toward the public
 * newPosition. A PickUp coroutine polls for nearby drops and sends pick-up requests, with two uid
 * lists keeping uids from being requested again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using PeltaRen;
using System.Collections;

namespace HotFix_Project
{
    public class PetMoveController : MonoBehaviour
    {

        public RectTransform           rt;
        public Vector2                 newPosition;

        /// <summary>
        /// Set in three places: from the player's jump flag while grounded, by CalculateMove when
        /// the target is over 20 units higher, and by CheckFootholdWall at a blocking wall. It is
        /// consumed by CalculateVerticalSpeed.
        /// </summary>
        public bool                    jump;
        /// <summary>
        /// A uid in either list makes both PickUp and CalculateMove skip that drop. Update clears
        /// the temp list every 60 seconds and trims the other list from the front once it holds
        /// over 120 entries.
        /// </summary>
        public List<string>            pickUpUidTempFilter;
        public List<string>            pickUpUidFilter;

        private float                  nextCanJumpTime;
        private float                  jumpIntervalTime;
        private float                  speedX;
        private float                  gravity;
        private float                  jumpStartSpeed;
        private float                  verticalSpeed;

        private bool                   isGrounded;
        /// <summary>
        /// Buffers preallocated for the NonAlloc physics queries. Results beyond a buffer's length
        /// are dropped, so one query sees at most 1 ray hit, 4 footholds, 128 drops near the player
        /// or 32 drops near the pet.
        /// </summary>
        private           RaycastHit2D[]     raycastHit2Ds;
        private           Collider2D[]       footholdColliders;
        private           Collider2D[]       dropItemColliders;
        private           Collider2D[]       pickUpItemColliders;
        private           int                groundMask;
        private float                  moveX;
        private float                  maxFallSpeed;
        private Pet                    pet;
        private Vector2                colliderSize;
        private Vector3                move;
        private Vector2                footholdWallColliderSize;
        private PlayerMoveController   playerMoveController;
        private Vector3                offsetPosition;
        private WaitForSeconds         pickUpWaitForSeconds;

        private bool                   isMyPlayer;
        private float                  nextMoveSynchronizationTime;
        private Vector2                velocity;
        private float                  synchronizationIntervalTime;
        /// <summary>
        /// Enables the wide drop search in CalculateMove. Update recomputes it every 3 seconds, and
        /// ReloadAllSkill may also switch it on.
        /// </summary>
        private bool                   isBigMoveRect;
        private float                  nextClearPickUpUidTempFilterTime;
        private float                  nextCheckPickUpStateTime;
        private bool                   isCanPickUp;

        private void Awake()
        {
            // The first clear of the temp filter comes 30 seconds after creation; later clears
            // come every 60 seconds.
            nextClearPickUpUidTempFilterTime = Time.time + 30f;
            pickUpUidTempFilter              = new List<string>(128);
            pickUpUidFilter                  = new List<string>(128);
            colliderSize                     = new Vector2(10, 4);
            footholdWallColliderSize         = new Vector2(20, 20);
            rt                               = transform as RectTransform;
            pet                              = gameObject.GetComponent<Pet>();
            var         characterBean        = pet.characterBean;
            isMyPlayer                       = pet.isMyPlayer;
            velocity                         = Vector2.zero;
            newPosition                      = rt.anchoredPosition;
            synchronizationIntervalTime      = 0.2f;
            jumpIntervalTime                 = 1f;
            // The owner's player object must already exist at Awake. Its PlayerMoveController
            // supplies the jump, ladder and grounded state read on every step.
            var         player               = GyUtils.Instance.FindPlayer(characterBean.uid);
            playerMoveController             = player.GetComponent<PlayerMoveController>();
        }

        private void Start()
        {
            // Units are canvas units per second: walking speed is 125, jump start speed is 555 and
            // gravity is 2000 per second squared. Falling is capped at -670.
            speedX                 = 125;
            gravity                = 2000;
            jumpStartSpeed         = 555f;
            maxFallSpeed           = -670;
            isGrounded             = true;

            raycastHit2Ds          = new RaycastHit2D[1];
            footholdColliders      = new Collider2D[4];
            dropItemColliders      = new Collider2D[128];
            pickUpItemColliders    = new Collider2D[32];
            groundMask             = LayerMask.GetMask("Foothold");
            move                   = Vector3.zero;
            offsetPosition         = Vector3.zero;
            pickUpWaitForSeconds   = new WaitForSeconds(0.3f);

            // Only the owner's pet asks the server to reload pet skills and starts the pick-up
            // loop.
            if (pet.isMyPlayer)
            {
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.PET_RELOAD_ALL_SKILL);
                dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
                StartCoroutine(PickUp());
            }
        }

        /// <summary>
        /// This can only switch isBigMoveRect on. It reads isCanPickUp from the last 3-second check
        /// in Update, and the next check may switch it off again.
        /// </summary>
        public void ReloadAllSkill()
        {
            if ((bool)pet.skills.Contains(5190002) && isCanPickUp)
            {
                isBigMoveRect = true;
            }
        }

        private void Update()
        {
            float now = Time.time;
            if (now >= nextCheckPickUpStateTime)
            {
                // Every 3 seconds, isCanPickUp is set only when the owner holds inventory item
                // 5251004. isBigMoveRect is reset and then needs skill 5190002, an owned pet and
                // isCanPickUp.
                nextCheckPickUpStateTime = now + 3f;
                isCanPickUp = GyUtils.GetInventoryItem(pet.characterBean, 5251004) != null;
                isBigMoveRect = false;
                if ((bool)pet.isMyPlayer && (bool)pet.skills.Contains(5190002) && isCanPickUp)
                {
                    isBigMoveRect = true;
                }
            }
            // A remote pet eases toward newPosition using SmoothDamp with 0.2 seconds of
            // smoothing. Once it is within 0.2 units it snaps exactly, so the inequality test
            // stops further work.
            if (!isMyPlayer)
            {
                var prevPosition = rt.anchoredPosition;
                if (prevPosition != newPosition)
                {
                    rt.anchoredPosition = Vector2.SmoothDamp(prevPosition, newPosition, ref velocity, synchronizationIntervalTime);
                    float distance = Vector2.Distance(rt.anchoredPosition, newPosition);
                    if (distance < 0.2f)
                    {
                        rt.anchoredPosition = newPosition;
                    }
                }
                return;
            }
            if (now >= nextClearPickUpUidTempFilterTime)
            {
                nextClearPickUpUidTempFilterTime = now + 60f;
                pickUpUidTempFilter.Clear();
            }
            // Only the oldest entry is removed per frame, so a list holding 125 uids takes five
            // frames to get back to 120.
            if (pickUpUidFilter.Count > 120)
            {
                pickUpUidFilter.Remove(pickUpUidFilter[0]);
            }
        }

        private void FixedUpdate()
        {
            // A pet whose owner bean is gone destroys its own object. No movement runs while the
            // owner's hp is 0 or less, or on a client that does not own the pet.
            if (null == pet.characterBean)
            {
                DestroyImmediate(rt.gameObject);
                return;
            }
            if ((long)pet.characterBean.characterStatsBean.hp <= 0L)
            {
                return;
            }
            if (!isMyPlayer)
            {
                return;
            }
            // The order matters. CalculateMove builds move from the current verticalSpeed and
            // translates. CalculateVerticalSpeed then updates the speed for the next step and may
            // land the pet. UpdatePosition reports the result last.
            CalculateMove();
            CalculateVerticalSpeed();
            UpdatePosition();
        }

        /// <summary>
        /// Sends at most one packet per 0.2 seconds. When the pet has not moved since the last
        /// send, it waits a further second past the due time, so an idle pet still reports about
        /// every 1.2 seconds.
        /// </summary>
        private void UpdatePosition()
        {
            float now = Time.time;
            if (now < nextMoveSynchronizationTime)
            {
                return;
            }
            var anchoredPosition = rt.anchoredPosition;
            if (anchoredPosition == newPosition && now < nextMoveSynchronizationTime + 1f)
            {
                return;
            }
            newPosition = anchoredPosition;
            nextMoveSynchronizationTime = now + synchronizationIntervalTime;
            // Packet layout: command, pet index as a short, x and y truncated to ints, then the
            // facing flag.
            DataOutputStream dataOutputStream = new DataOutputStream(16);
            dataOutputStream.WriteShort(ChannelCommandConstants.PET_MOVE);
            dataOutputStream.WriteShort(pet.index);
            dataOutputStream.WriteInt((int)anchoredPosition.x);
            dataOutputStream.WriteInt((int)anchoredPosition.y);
            dataOutputStream.WriteBool(IsFacingRight());
            WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
        }

        private void CalculateVerticalSpeed()
        {
            if (isGrounded)
            {
                // A requested jump starts at most once per second (jumpIntervalTime) and sets the
                // speed to 555.
                if (jump && Time.time > nextCanJumpTime)
                {
                    nextCanJumpTime = Time.time + jumpIntervalTime;
                    verticalSpeed   = jumpStartSpeed;
                    isGrounded      = false;
                    jump            = false;
                }
                // This overwrites the flag on every grounded step. A jump set by CalculateMove or
                // CheckFootholdWall therefore takes effect only within the same step, and the
                // player's flag carries over to the next step.
                jump = playerMoveController.jump;
            }
            else
            {
                if (!playerMoveController.isOnLadderRope)
                {
                    pet.PlayJumpAnimation();
                }
                // Gravity applies until the speed reaches -670, after which it is clamped. With a
                // 0.02 fixed step, each step removes 40, so starting from 555 the speed turns
                // negative after 14 steps.
                if (verticalSpeed > maxFallSpeed)
                {
                    verticalSpeed -= gravity * Time.fixedDeltaTime;
                }
                else
                {
                    verticalSpeed = maxFallSpeed;
                }
                // While falling, the code looks for footholds within twice this step's fall
                // distance; at -670 and a 0.02 step, that radius is 26.8. Only the first
                // overlapped foothold is checked, and a wall foothold causes no landing.
                if (verticalSpeed < 0f)
                {
                    float fallDistance = verticalSpeed * Time.fixedDeltaTime * 2;
                    int cnt = Physics2D.OverlapCircleNonAlloc(rt.position, -fallDistance, footholdColliders, groundMask);
                    if (cnt > 0)
                    {
                        var foothold = footholdColliders[0].transform.GetComponentInParent<PeltaRen.Foothold>();
                        if (!foothold.isWall)
                        {
                            AmendPosition(0f, fallDistance);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each pass waits 0.3 seconds and then starts a fresh copy of itself, so polling continues
        /// for as long as this component runs coroutines. While isCanPickUp is false, the pass
        /// scans nothing.
        /// </summary>
        private IEnumerator PickUp()
        {
            yield return pickUpWaitForSeconds;
            if (!isCanPickUp)
            {
                StartCoroutine(PickUp());
                yield break;
            }
            Vector2 pickUpRectSize;
            Vector3 rectOffset;
            if (pet.skills.Contains(5190003))
            {
                pickUpRectSize = new Vector2(100f, 30f);
                rectOffset = new Vector3(0f, 15f);
            }
            else
            {
                pickUpRectSize = new Vector2(30f, 30f);
                rectOffset = new Vector3(0f, 15f);
            }
            // The box is 30 by 30, or 100 by 30 with skill 5190003, centred 15 units above the
            // pet. It is queried on layer mask 8192 and holds at most 32 drops.
            int cnt = Physics2D.OverlapBoxNonAlloc(rt.position + rectOffset, pickUpRectSize, 0f, pickUpItemColliders, 8192);
            for (int i = 0; i < cnt; ++i)
            {
                DropDataBean dropDataBean = pickUpItemColliders[i].GetComponent<DropDataBean>();
                // Non-meso drops are taken only with skill 5190000. CalculateMove applies the same
                // filter when it chooses a drop to walk to.
                if (false == GyUtils.Instance.IsMeso(dropDataBean.itemId) && false == pet.skills.Contains(5190000))
                {
                    continue;
                }
                if (pickUpUidFilter.Contains(dropDataBean.unique) ||
                    pickUpUidTempFilter.Contains(dropDataBean.unique))
                {
                    continue;
                }
                // The uid enters the temp filter even when the inventory has no room, so that drop
                // is skipped until the next 60-second clear.
                pickUpUidTempFilter.Add(dropDataBean.unique);
                if (GyUtils.Instance.IsMeso(dropDataBean.itemId) || 
                    GyUtils.GetInventoryRemainSpace(pet.characterBean, dropDataBean.itemId) >= 1)
                {
                    // Requests are staggered by 0.2 seconds per position in the hit list: the
                    // first goes at once and the third after 0.4 seconds. The callback tests
                    // dropDataBean for null first, and Unity's overloaded equality also treats a
                    // destroyed component as null.
                    GyUtils.Instance.StartDelayExecute(() => 
                    {
                        if (null == dropDataBean)
                        {
                            return;
                        }
                        DataOutputStream dataOutputStream = new DataOutputStream();
                        dataOutputStream.WriteShort(ChannelCommandConstants.PICK_UP);
                        dataOutputStream.WriteUTF(dropDataBean.unique);
                        dataOutputStream.WriteBool(true);
                        dataOutputStream.WriteShort(pet.index);
                        WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
                    }, i * 0.2f);
                }
            }
            StartCoroutine(PickUp());
        }

        /// <summary>
        /// Picks a target, normally the player, walks toward it, lands or leaves the ground, and
        /// moves the pet. On a ladder or rope, the pet hangs 4 units above the player and skips
        /// everything else.
        /// </summary>
        private void CalculateMove()
        {
            var playerPosition = pet.characterBean.transform.position;
            var petPosition = pet.transform.position;
            if (playerMoveController.isOnLadderRope)
            {
                pet.PlayAnimation("hang");
                rt.SetParent(pet.characterBean.transform.parent.parent.Find("pet"));
                rt.position = playerPosition + new Vector3(0f, 4f);
                return;
            }
            // Pet ids 5000030 to 5000035 widen the drop search box from 1000 to 1800 units.
            bool isCanPickUpDropItem = 5000030 <= pet.petId && pet.petId <= 5000035;
            bool canPickUpDropItem = false;
            // The wide search runs only while the player stands still and lacks buffs 4001003 and
            // 5101007. The first drop found in neither uid filter replaces the player as the
            // target.
            if (this.isBigMoveRect && 
                Vector3.zero == playerMoveController.move && 
                !GyUtils.Instance.HaveBuff(playerMoveController.characterBean, 4001003) && 
                !GyUtils.Instance.HaveBuff(playerMoveController.characterBean, 5101007))
            {
                Vector2 bigRectSize = isCanPickUpDropItem ? new Vector2(1800f, 100f) : new Vector2(1000f, 100f);
                var cnt = Physics2D.OverlapBoxNonAlloc(playerPosition, bigRectSize, 0f, dropItemColliders, 8192);
                for (int i = 0; i < cnt; ++i)
                {
                    DropDataBean dropDataBean = dropItemColliders[i].GetComponent<DropDataBean>();
                    if (false == GyUtils.Instance.IsMeso(dropDataBean.itemId) && false == pet.skills.Contains(5190000))
                    {
                        continue;
                    }
                    if (!pickUpUidFilter.Contains(dropDataBean.unique) &&
                        false == pickUpUidTempFilter.Contains(dropDataBean.unique))
                    {
                        playerPosition = dropDataBean.transform.position;
                        canPickUpDropItem = true;
                        break;
                    }
                }
            }
            var diff = playerPosition - petPosition;
            // When the target is not a drop and lies over 200 units away on either axis, the pet
            // warps to the player. This happens only while the player is grounded and off ladders;
            // otherwise the pet stays put this step.
            if ((diff.x < -200f || diff.y < -200f || diff.x > 200f || diff.y > 200f) && !canPickUpDropItem)
            {
                if (false == playerMoveController.isOnLadderRope && playerMoveController.isGrounded)
                {
                    PetUpdatePosition();
                }
                return;
            }
            // The stop zone is 100 units either side while idle and 50 while walking. A pet 80
            // units away therefore stays still, but if already walking it continues until it is
            // within 50.
            bool isCanStop = (-100f < diff.x && diff.x < 100f);
            if (0f != moveX)
            {
                isCanStop = (-50f < diff.x && diff.x < 50f);
                // While walking, a target more than 100 units higher warps the pet, and a target
                // more than 20 units higher requests a jump.
                if (diff.y > 100f)
                {
                    PetUpdatePosition();
                }
                jump = diff.y > 20f;
            }
            if (isCanStop && false == canPickUpDropItem)
            {
                moveX = 0f;
            }
            else
            {
                if (diff.x < 0f && IsFacingRight())
                {
                    Flip();
                }
                else if (diff.x > 0f && false == IsFacingRight())
                {
                    Flip();
                }
                moveX = diff.x < 0f ? -1 : 1;
            }
            // In the air, the x speed is set to half the walking speed only when move.x is 0;
            // otherwise the previous step's x carries over.
            if (false == isGrounded)
            {
                if (0f == move.x)
                {
                    move.x = moveX * speedX * 0.5f;
                }
                move.y = verticalSpeed;
            }
            else
            {
                move.x          = moveX * speedX;
                move.y          = 0;
                offsetPosition.y = 1f;
                // A ray of length 2, cast downward from 1 unit above the pet, finds the floor.
                // move is rotated by the foothold's transform so walking follows slopes, and a
                // non-wall foothold moves the pet under that map's pet node.
                int cnt = Physics2D.RaycastNonAlloc(rt.position + offsetPosition, Vector2.down, raycastHit2Ds, 2f, groundMask);
                if (cnt > 0)
                {
                    var result      = raycastHit2Ds[0];
                    var transform   = result.transform;
                    move            = transform.TransformDirection(move);
                    var foothold    = transform.GetComponentInParent<PeltaRen.Foothold>();
                    if (!foothold.isWall)
                    {
                        var map = foothold.transform.parent.parent;
                        rt.SetParent(map.Find("pet"));
                    }
                    if (0f == moveX)
                    {
                        pet.PlayStandAnimation();
                    }
                    else
                    {
                        pet.PlayMoveAnimation();
                        if (moveX < 0f && IsFacingRight())
                        {
                            Flip();
                        }
                        else if (moveX > 0f && false == IsFacingRight())
                        {
                            Flip();
                        }
                    }
                }
                else
                {
                    // With no floor below, the pet becomes airborne, and CalculateVerticalSpeed
                    // applies gravity from this step on.
                    move        = rt.TransformDirection(move);
                    isGrounded  = false;
                    pet.PlayJumpAnimation();
                }
            }
            // Walls can zero move.x before the translate. AmendPosition then snaps onto any floor
            // within 4 units below a point 2 units up.
            CheckFootholdWall();
            rt.Translate(move * Time.fixedDeltaTime);
            AmendPosition(2f, 4f);
        }

        /// <summary>
        /// Places the pet 20 units above the player, faces it the same way as the player and stops
        /// its walking. It then sends the new anchored position, followed by a separate packet with
        /// the pet id and the old position for the warp animation.
        /// </summary>
        public void PetUpdatePosition()
        {
            if ((playerMoveController.characterLoader.hotFixEx as CharacterLoader).IsFacingRight())
            {
                FaceToRight();
            }
            else
            {
                FaceToLeft();
            }
            Vector2 prevAnchoredPosition = rt.anchoredPosition;
            var playerPosition = pet.characterBean.transform.position;
            rt.position = playerPosition + new Vector3(0, 20, 0);
            Vector2 moveAnchoredPosition = rt.anchoredPosition;
            
            move  = Vector3.zero;
            moveX = 0f;

            DataOutputStream dataOutputStream = new DataOutputStream(16);
            dataOutputStream.WriteShort(ChannelCommandConstants.PET_UPDATE_POSITION);
            dataOutputStream.WriteShort(pet.index);
            dataOutputStream.WriteInt((int)moveAnchoredPosition.x);
            dataOutputStream.WriteInt((int)moveAnchoredPosition.y);
            dataOutputStream.WriteBool(IsFacingRight());
            WebSocketChannelClient.Send(dataOutputStream.ToByteArray());

            DataOutputStream dataOutputStream2 = new DataOutputStream(16);
            dataOutputStream2.WriteShort(ChannelCommandConstants.PLAY_PET_WARP_ANIMATION);
            dataOutputStream2.WriteInt(pet.petId);
            dataOutputStream2.WriteInt((int)prevAnchoredPosition.x);
            dataOutputStream2.WriteInt((int)prevAnchoredPosition.y);
            WebSocketChannelClient.Send(dataOutputStream2.ToByteArray());
        }

        /// <summary>
        /// Checks a 20 by 20 box, 12 units above the pet, on layer mask 64, for walls on the side
        /// the pet is moving toward. A wall whose height is short.MaxValue just stops the pet. A
        /// wall under the same map stops it and sets jump, and other walls are ignored.
        /// </summary>
        private void CheckFootholdWall()
        {
            if (0f == move.x)
            {
                return;
            }
            var map                 = rt.parent.parent;
            var petRectPosition     = rt.position;
            offsetPosition.y        = 12f;
            int cnt                 = Physics2D.OverlapBoxNonAlloc(petRectPosition + offsetPosition, footholdWallColliderSize, 0f, footholdColliders, 64);
            for (int i = 0; i < cnt; ++i)
            {
                var         foothold    = footholdColliders[i].GetComponentInParent<PeltaRen.Foothold>();
                if (false == foothold.isWall)
                {
                    continue;
                }
                var         fTransform  = foothold.transform;
                var         fMap        = fTransform.parent.parent;
                if (moveX < 0f && fTransform.position.x < rt.position.x)
                {
                    if (short.MaxValue == foothold.height)
                    {
                        move.x = 0;
                        return;
                    }
                    if (map == fMap)
                    {
                        move.x = 0;
                        jump   = true;

                        return;
                    }
                }
                else if (moveX > 0f && fTransform.position.x > rt.position.x)
                {
                    if (short.MaxValue == foothold.height)
                    {
                        move.x = 0;
                        return;
                    }
                    if (map == fMap)
                    {
                        move.x = 0;
                        jump   = true;

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// On a hit, this lands the pet: isGrounded becomes true, verticalSpeed becomes 0, and x
        /// and y take the hit point while z is kept. With no hit, nothing changes.
        /// </summary>
        private void AmendPosition(float offsetY = 2f, float distance = 4f)
        {
            offsetPosition.y                                    = offsetY;
            int                            cnt                  = Physics2D.RaycastNonAlloc(rt.position + offsetPosition, Vector2.down, raycastHit2Ds, distance, groundMask);
            if (0 == cnt)
            {
                return;
            }
            isGrounded                                          = true;
            verticalSpeed                                       = 0f;
            Vector2 hitpoint                                    = raycastHit2Ds[0].point;
            Vector3 position                                    = rt.position;
            position.x                                          = hitpoint.x;
            position.y                                          = hitpoint.y;
            rt.position                                         = position;
        }

        /// <summary>
        /// Facing is stored as the y rotation of PetImageNode: 180 means right and 0 means left.
        /// Flip toggles between the two values.
        /// </summary>
        public bool IsFacingRight()
        {
            return rt.Find("PetImageNode").localEulerAngles.y > 0f;
        }

        public void Flip()
        {
            var tran = rt.Find("PetImageNode");
            tran.localEulerAngles = new Vector3(0f, tran.localEulerAngles.y > 0f ? 0f : 180f, 0f);
        }

        public void FaceToLeft()
        {
            rt.Find("PetImageNode").localEulerAngles = new Vector3(0f, 0f, 0f);
        }

        public void FaceToRight()
        {
            rt.Find("PetImageNode").localEulerAngles = new Vector3(0f, 180f, 0f);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
        }
    }
}
