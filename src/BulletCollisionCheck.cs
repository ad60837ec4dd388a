/*
 * Drives one fired bullet drawn on a UI RectTransform. Start places it beside the shooter, loads
 * the item's bullet frames and starts PlayAnimate, whose first loaded sprite sets size and,
 * through CalcShootEulerAngles, the aim rotation. FixedUpdate stays idle until size is set, then
 * moves the bullet a fixed step along its local negative x axis each physics step until it has
 * covered range. Only the local player's copy tests overlaps and reports new mob or player hits
 * over the websocket until the mobCount budget runs out. Destroying the component, on range or
 * budget, lets OnDestroy park and hide the rect.
 */
using PeltaRen;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class BulletCollisionCheck : MonoBehaviour
    {
        /// <summary>
        /// The shooter's node; its name is compared with the selected character uid to decide
        /// whether this copy does hit detection.
        /// </summary>
        public GameObject playerNode;
        public int bulletId;
        public int itemId;
        /// <summary>
        /// Remaining hit budget, set to 1 in Awake. Each counted hit lowers it, zero destroys the
        /// component, and a negative value stops all further work.
        /// </summary>
        public sbyte mobCount;
        /// <summary>
        /// Maximum distance travelled along the path, also used as the cast distance when aiming.
        /// </summary>
        public short range;

        private int layerMask;
        /// <summary>
        /// Size of the current sprite; it stays zero until the first sprite arrives, and
        /// FixedUpdate treats zero as not ready.
        /// </summary>
        private Vector2 size;
        /// <summary>
        /// Mob indexes and player uids already struck, so each target is hit at most once per
        /// bullet.
        /// </summary>
        private List<int> attackedMobIndexs;
        private List<string> attackedPlayerList;

        private PlayerMoveController playerMoveController;
        private PeltaRen.CharacterBean characterBean;
        private PeltaRen.CharacterLoader characterLoader;
        private HotFix_Project.CharacterLoader characterLoaderEx;

        private float distanceEachFrame;
        private float distanceEachSecond;
        private float movedDistanceX;
        private bool isMyPlayer;
        private bool isBulletFacingRight;

        private Collider2D[] colliders;
        private RectTransform rt;
        private Coroutine playAnimateCoroutine;
        private float shootEulerAngle;
        private RaycastHit2D[] hits;

        private int cashDartId;

        private void Awake()
        {
            rt = this.transform as RectTransform;
            size = Vector2.zero;
            attackedMobIndexs = new List<int>();
            attackedPlayerList = new List<string>();
            // 600 units per second; at Unity's default fixedDeltaTime of 0.02 this gives 12 units
            // per physics step.
            distanceEachSecond = 600;
            distanceEachFrame = distanceEachSecond * Time.fixedDeltaTime;
            mobCount = 1;
            // Shared buffers for the non-alloc queries, so one query reports at most 20 colliders
            // or hits.
            colliders = new Collider2D[20];
            hits = new RaycastHit2D[20];
        }

        public void Start()
        {
            playerMoveController = playerNode.GetComponent<PlayerMoveController>();
            characterBean = playerMoveController.characterBean;
            characterLoader = playerNode.GetComponent<PeltaRen.CharacterLoader>();
            characterLoaderEx = characterLoader.hotFixEx as HotFix_Project.CharacterLoader;
            isMyPlayer = playerNode.name == GlobalCache.SelectedCharacterUid;
            isBulletFacingRight = characterLoaderEx.IsFacingRight();
            // Starts from the bit for layer 12 and lets GyUtils adjust it by the attack pattern.
            layerMask = GyUtils.AttachLayerMaskByAttackPattern(1 << 12);

            // A centred pivot makes the rotation and the overlap box centre on the bullet's
            // position.
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.name = $"Bullet_{bulletId}";

            // Spawns 30 units ahead of the shooter in the facing direction and 30 units up.
            rt.position = playerNode.transform.position + new Vector3(isBulletFacingRight ? 30 : -30, 30);

            // Works as a range check: itemId from 2070000 to 2070019 inclusive plays the attack
            // sound once.
            for (int i = 2070019; i >= 2070000; i--)
            {
                if (i == itemId)
                {
                    GyUtils.Instance.PlayHttpAudio("/Weapon/tGlove.Attack2", rt.position);
                    break;
                }
            }

            if (GyUtils.IsCashDart(itemId))
            {
                cashDartId = itemId;
            }

            // With buff 4111002 a second image is loaded 50 units behind, kept at zero scale, and
            // shown with the sound again after 0.1 seconds; the null checks cover a bullet
            // destroyed during the delay.
            if (GyUtils.Instance.HaveBuff(characterBean, 4111002, null))
            {
                var bullet = GyUtils.Instance.LoadImageNode(rt).transform;
                bullet.Translate(-50, 0, 0);
                bullet.localScale = Vector3.zero;
                GyUtils.Instance.StartDelayExecute(() =>
                {
                    if (null == rt) { return; }
                    if (null == bullet) { return; }

                    GyUtils.Instance.PlayHttpAudio("/Weapon/tGlove.Attack2", rt.position);

                    bullet.localScale = Vector3.one;
                }, 0.1f);
            }

            var dartId = cashDartId > 0 ? cashDartId : itemId;
            // The item data loads asynchronously, so rt is checked again; frame 0 with a zero
            // prevOrigin means the first frame applies no offset.
            GyUtils.Instance.GetWzItemRootById(dartId, (root) =>
            {
                if (null == rt) { return; }
                var bullet = root["bullet"];
                StartCoroutine(PlayAnimate(rt, bullet, dartId, 0, Vector2.zero));
            });
        }

        /// <summary>
        /// Shows one frame, then starts a fresh coroutine for the next index after that frame's
        /// delay, carrying this frame's origin forward.
        /// </summary>
        private IEnumerator PlayAnimate(RectTransform t, JSONObject bullets, int arrowId, int index, Vector2 prevOrigin)
        {
            if (null == t) yield break;

            JSONObject node;
            // A node with its own origin is a single frame that is reused; otherwise frames are
            // keyed "0", "1" and so on, a missing index wraps back to 0 to loop, and a missing
            // frame 0 ends the animation.
            if (bullets.HasField("origin"))
            {
                node = bullets;
            }
            else
            {
                node = bullets[index.ToString()];
                if (null == node)
                {
                    index = 0;
                    node = bullets[index.ToString()];
                }
                if (null == node) yield break;
            }

            var origin = (Vector2)node["origin"];
            // Shifts the rect by the change in origin so frames stay aligned, e.g. prevOrigin
            // (10,5) and origin (12,7) translate by (2,2).
            if (Vector2.zero != prevOrigin)
            {
                var offset = origin - prevOrigin;
                t.Translate(offset.x, offset.y, 0);
            }

            string itemType = GyUtils.Instance.GetItemType(arrowId);
            // For arrowId 2070005 and index 0 the folder is 0207 and the file
            // 02070005.bullet.0.png; the post-increment hands the next index to the following
            // call.
            string iconPath = string.Format("/Item/{0}/{1:D4}/{2:D8}.bullet.{3}.png", itemType, arrowId / 10000, arrowId, index++);
            if (GyUtils.Instance.HaveBuff(characterLoader.characterBean, 3101004, null))
            {
                iconPath = "/Skill/310/skill.3101004.ball.0.png";
            }
            // The sprite arrives in a callback, so t may already be destroyed.
            MapLoader.Instance.AnimationSpriteAtlas.GetImage(iconPath, sprite =>
            {
                if (null == t) return;
                var image = t.GetComponent<Image>();
                image.sprite = sprite;
                image.SetNativeSize();
                // A first child, such as the extra image added under buff 4111002, shows the same
                // sprite.
                if (t.childCount > 0)
                {
                    var image2 = t.GetChild(0).GetComponent<Image>();
                    image2.sprite = sprite;
                    image2.SetNativeSize();
                }
                var prevSize = size;
                size = new Vector2(image.preferredWidth, image.preferredHeight);
                // The height floor of 10 keeps size non-zero after the first load, which both lets
                // FixedUpdate start moving and keeps the aiming block from running again.
                if (size.y < 10) size.y = 10;

                // Facing right adds a 180 degree yaw so that local negative x points right; the z
                // rotation then tilts the path by the aim angle in either direction.
                if (Vector2.zero == prevSize)
                {
                    shootEulerAngle = CalcShootEulerAngles(t.position, isBulletFacingRight);
                    if (isBulletFacingRight)
                    {
                        rt.localEulerAngles = new Vector3(0, 180, -shootEulerAngle);
                    }
                    else
                    {
                        rt.localEulerAngles = new Vector3(0, 0, -shootEulerAngle);
                    }
                }
            });

            // Without a delay the current frame simply stays on screen.
            var delayNode = node["delay"];
            if (null == delayNode) yield break;

            var delayTime = (float)delayNode;
            // The delay is in milliseconds, e.g. 80 becomes 0.08 seconds.
            delayTime /= 1000f;

            yield return new WaitForSeconds(delayTime);

            StartCoroutine(PlayAnimate(t, bullets, arrowId, index, origin));
        }

        /// <summary>
        /// Returns the tilt in degrees, positive when the target is above the bullet in both facing
        /// directions, or 0 for a straight shot.
        /// </summary>
        private float CalcShootEulerAngles(Vector3 position, bool isFacingRight)
        {
            if (null == rt) return 0;

            var ap = AttackPattern.AttackPatternId;
            if (!isMyPlayer)
            {
                var characterBeanEx = playerNode.GetComponent<PeltaRen.CharacterBean>().hotFixEx as HotFix_Project.CharacterBeanEx;
                ap = (int)characterBeanEx.attackPatternId;
            }

            // Any attack pattern other than 0 fires straight.
            if (ap != 0)
            {
                return 0;
            }

            // A target already straight ahead within range needs no tilt.
            int hitCount = Physics2D.RaycastNonAlloc(position, isFacingRight ? Vector2.right : Vector2.left, hits, range, layerMask);
            if (hitCount > 0)
            {
                return 0;
            }

            if (GyUtils.isTw)
            {
                // In the isTw variant a thin 1 by 150 box starts 180 units ahead and sweeps 200
                // units forward, so only targets in that band are aimed at.
                hitCount = Physics2D.BoxCastNonAlloc(position + new Vector3(isFacingRight ? 180 : -180, 0, 0), new Vector2(1, 150), 0, isFacingRight ? Vector2.right : Vector2.left, hits, 200, layerMask);
                if (hitCount > 0)
                {
                    var hit = hits[0];

                    if (isFacingRight)
                    {
                        var x1 = position.x;
                        var y1 = position.y;
                        var x2 = hit.point.x;
                        var y2 = hit.point.y;
                        // Hit 100 right and 100 up gives atan2(100,100), which is 45 degrees.
                        return Mathf.Atan2(y2 - y1, x2 - x1) * 180 / 3.1415926f;
                    }
                    else
                    {
                        var x1 = position.x;
                        var y1 = position.y;
                        var x2 = hit.point.x;
                        var y2 = hit.point.y;
                        // Mirrored for the left: a hit 100 left and 100 up gives -atan2(-100,100),
                        // which is also 45 degrees.
                        return -Mathf.Atan2(y1 - y2, x1 - x2) * 180 / 3.1415926f;
                    }
                }
                return 0;
            }

            // 先试负角度
            for (int i = 1; i <= 9; i++)
            {
                // Offsets alternate -5, +5, -10, +10 up to ±45. The direction is not normalised,
                // so i = 9 adds ±0.5 to y, about 26.6 degrees, and the lower side wins when both
                // would hit.
                int offset = -i * 5;

                // Sweeps the bullet's own size over the full range; the first result supplies the
                // hit point.
                hitCount = Physics2D.BoxCastNonAlloc(position, size, 0, (isFacingRight ? Vector2.right : Vector2.left) + new Vector2(0, offset / 90f), hits, range, layerMask);
                if (hitCount > 0)
                {
                    var hit = hits[0];


                    if (isFacingRight)
                    {
                        var x1 = position.x;
                        var y1 = position.y;
                        var x2 = hit.point.x;
                        var y2 = hit.point.y;
                        return Mathf.Atan2(y2 - y1, x2 - x1) * 180 / 3.1415926f;
                    }
                    else
                    {
                        var x1 = position.x;
                        var y1 = position.y;
                        var x2 = hit.point.x;
                        var y2 = hit.point.y;
                        return -Mathf.Atan2(y1 - y2, x1 - x2) * 180 / 3.1415926f;
                    }
                }

                // 再试正角度
                offset = i * 5;

                hitCount = Physics2D.BoxCastNonAlloc(position, size, 0, (isFacingRight ? Vector2.right : Vector2.left) + new Vector2(0, offset / 90f), hits, range, layerMask);
                if (hitCount > 0)
                {
                    var hit = hits[0];

                    if (isFacingRight)
                    {
                        var x1 = position.x;
                        var y1 = position.y;
                        var x2 = hit.point.x;
                        var y2 = hit.point.y;
                        return Mathf.Atan2(y2 - y1, x2 - x1) * 180 / 3.1415926f;
                    }
                    else
                    {
                        var x1 = position.x;
                        var y1 = position.y;
                        var x2 = hit.point.x;
                        var y2 = hit.point.y;
                        return -Mathf.Atan2(y1 - y2, x1 - x2) * 180 / 3.1415926f;
                    }
                }
            }
            // No target found in any direction, so the bullet flies straight.
            return 0;
        }

        public void FixedUpdate()
        {
            if (Vector2.zero == size)
            {
                return;
            }

            // DestroyImmediate removes only this component; OnDestroy then parks the GameObject.
            if (movedDistanceX > range)
            {
                UnityEngine.Object.DestroyImmediate(this);
                return;
            }

            if (mobCount < 0) { return; }

            // Local space, so the yaw and tilt set during aiming turn this into travel right or
            // left along the aimed line.
            this.transform.Translate(-distanceEachFrame, 0, 0);
            movedDistanceX += distanceEachFrame;

            // Other players' bullets are only visual; their own clients report their hits.
            if (!isMyPlayer)
            {
                return;
            }

            var pos = this.transform.position;
            // The box is axis-aligned and uses the current sprite size, even when the bullet is
            // tilted.
            int count = Physics2D.OverlapBoxNonAlloc(pos, size, 0, colliders, layerMask);
            for (int i = 0; i < count; i++)
            {
                var collider = colliders[i];
                var mobMove = collider.GetComponentInParent<PeltaRen.MobMove>();

                // 捡到了怪物
                if (null != mobMove)
                {
                    if (mobMove.isDied) continue;
                    var mob = mobMove.mob;
                    int index = mob.index;
                    var mobUid = (mob.hotFixEx as Mob).uid;
                    if (attackedMobIndexs.Contains(index)) continue;

                    attackedMobIndexs.Add(index);

                    // A mob facing the same way as the bullet is flipped so it faces back toward
                    // where the shot came from.
                    if (isBulletFacingRight == mobMove.isFacingRight)
                    {
                        var mobMoveEx = mobMove.hotFixEx as HotFix_Project.MobMove;
                        mobMoveEx.Flip();
                    }

                    // With the default budget of 1, the first hit drops it to 0, destroys the
                    // component and deletes the bullet, yet still reports the hit; a second target
                    // in the same loop drops it to -1 and returns unreported.
                    mobCount--;
                    if (mobCount == 0)
                    {
                        UnityEngine.Object.DestroyImmediate(this);
                        GyUtils.DeleteBulletOrSkillBall(bulletId);
                    }

                    if (mobCount < 0) { return; }
                    if (cashDartId > 0)
                    {
                        GyUtils.Instance.PlayDartHitAnimate(cashDartId, pos.x, pos.y, isBulletFacingRight);
                    }
                    if (isMyPlayer)
                    {
                        // Packet layout: command short, mob uid, mob index, then the server time.
                        DataOutputStream dos = new DataOutputStream();
                        dos.WriteShort(ChannelCommandConstants.HIT_MOB);
                        dos.WriteUTF(mobUid);
                        dos.WriteInt(mob.index);
                        dos.WriteLong(GyUtils.GetServerOnOpenTime());
                        WebSocketChannelClient.Send(dos.ToByteArray());
                    }

                    continue;
                }

                // 捡到了别的玩家
                var characterBean = collider.GetComponentInParent<PeltaRen.CharacterBean>();
                // Uses a local characterBean for the struck player, distinct from the shooter's
                // field.
                if (null == characterBean) continue;
                if (characterBean.characterStatsBean.hp <= 0) continue;

                string uid = (string)characterBean.uid;
                if (GyUtils.IsMyPlayer(uid)) continue;
                if (attackedPlayerList.Contains(uid)) continue;
                // The uid is recorded before the 4221006 area check, so a player skipped there is
                // never tested again by this bullet.
                attackedPlayerList.Add(uid);

                if (GyUtils.IsSkillInRect_4221006((characterBean.transform as RectTransform).anchoredPosition)) continue;

                // 可以打
                if (GyUtils.CanHitPlayerPVP(characterBean))
                {
                    // Shares the same budget rules as mob hits.
                    mobCount--;
                    if (mobCount == 0)
                    {
                        UnityEngine.Object.DestroyImmediate(this);
                        GyUtils.DeleteBulletOrSkillBall(bulletId);
                    }

                    if (mobCount < 0) { return; }
                    if (cashDartId > 0)
                    {
                        GyUtils.Instance.PlayDartHitAnimate(cashDartId, pos.x, pos.y, isBulletFacingRight);
                    }
                    if (isMyPlayer)
                    {
                        DataOutputStream dos = new DataOutputStream();
                        dos.WriteShort(ChannelCommandConstants.HIT_PLAYER);
                        dos.WriteUTF(uid);
                        dos.WriteLong(GyUtils.GetServerOnOpenTime());
                        WebSocketChannelClient.Send(dos.ToByteArray());

                        // A reported player hit also deletes the bullet by id, whatever budget
                        // remains.
                        GyUtils.DeleteBulletOrSkillBall(bulletId);
                    }
                }
            }
        }

        private void OnDestroy()
        {
            if (null != playAnimateCoroutine)
            {
                PeltaRen.GyUtils.Instance.StopCoroutine(playAnimateCoroutine);
            }
            // The GameObject outlives this component, so it is moved far off-screen, shrunk to
            // zero, emptied of child nodes and renamed.
            rt.position = Vector3.one * 32767;
            rt.localScale = Vector3.zero;
            GyUtils.Instance.DeleteAllChildren(rt, true);
            this.name = "Bullet_Idle";
        }
    }
}
