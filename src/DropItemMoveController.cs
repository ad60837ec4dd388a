/*
 * Animates a dropped item. It is launched with a horizontal speed and an upward kick, falls under
 * gravity in FixedUpdate, and snaps onto the first non-wall Foothold found below it. Start
 * positions the RectTransform, fetches the icon through MapLoader.Instance.DropSpriteAtlas or
 * plays a meso animation, and schedules an out-of-map cleanup. On landing, the anchored position
 * is sent over WebSocketChannelClient and a trigger collider and ItemFloat are added. This
 * controller then removes itself, and a reactor under the item may be reported.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    class DropItemMoveController : MonoBehaviour
    {
        /// <summary>
        /// Its unique string identifies the item in every position packet, and its itemId selects
        /// the icon.
        /// </summary>
        public PeltaRen.DropDataBean dropDataBean; 

        /// <summary>
        /// x and cy give the starting anchoredPosition. offsetX is both the direction and the speed
        /// of horizontal motion, in units per second.
        /// </summary>
        public int x;
        public int cy;
        public int offsetX;

        RectTransform rt;
        float speedX;
        float gravity;
        float jumpStartSpeed;
        float maxFallSpeed;
        float verticalSpeed;
        bool isGrounded;
        /// <summary>
        /// Both buffers hold four entries, so each NonAlloc query reports at most four results.
        /// </summary>
        RaycastHit2D[] raycastHit2Ds;
        Collider2D[] footholdColliders;
        int groundMask;
        Vector3 move;
        int moveX;
        Vector2 footholdWallColliderSize;
        Vector3 offsetPosition;

        void Start()
        {
            var gameObject = this.gameObject;
            if (offsetX > 0)
            {
                moveX = 1;
            }
            else if (offsetX < 0)
            {
                moveX = -1;
            }
            // Example: offsetX = -40 moves left at 40 units per second, while 0 drops straight
            // down and also plays the drop sound below.
            speedX = offsetX;
            gravity = 700f;
            jumpStartSpeed = 300f;
            maxFallSpeed = -300f;
            raycastHit2Ds = new RaycastHit2D[4];
            footholdColliders = new Collider2D[4];
            groundMask = LayerMask.GetMask("Foothold");
            move = Vector3.zero;
            footholdWallColliderSize = new Vector2(30, 30);
            offsetPosition = Vector3.zero;
            // Starts rising at 300. With gravity 700 it stops rising after about 0.43 s (300 /
            // 700) and then falls no faster than 300.
            verticalSpeed += jumpStartSpeed;
            move.x = speedX;
            rt = gameObject.transform as RectTransform;
            // Anchor and pivot sit at bottom centre, so anchoredPosition and the landing snap
            // refer to the item's bottom edge.
            rt.anchorMin = new Vector2(0.5f, 0);
            rt.anchorMax = new Vector2(0.5f, 0);
            rt.pivot = new Vector2(0.5f, 0);
            rt.anchoredPosition = new Vector2(x, cy);
            if (0 == offsetX)
            {
                GyUtils.Instance.PlayHttpAudio("/Game/DropItem", rt.position);
            }
            // The null check uses Unity's overloaded comparison, so a GameObject destroyed in the
            // meantime counts as null.
            GyUtils.Instance.StartDelayExecute(() => {
                if (null == gameObject)
                {
                    return;
                }
                //沿途放宽掉落物掉落位置Y容错
                if (rt.anchoredPosition.y <= PeltaRen.Foothold.MapLowestY)
                {
                    Destroy(gameObject);
                }
            }, 5);

            int itemId = dropDataBean.itemId;
            string itemType = GyUtils.Instance.GetItemType(itemId);
            // Example: itemId 4000000 becomes 04000000 with childPath 0400, giving
            // /Item/{itemType}/0400/04000000.info.iconRaw.png.
            string itemIdStr = itemId.ToString().PadLeft(8, '0');
            string childPath = itemIdStr.Substring(0, 4);
            var url = "/Item/" + itemType + "/" + childPath + "/" + itemIdStr + ".info.iconRaw.png";
            // Mesos use an animation instead of an icon, so no atlas lookup happens for them.
            if (GyUtils.Instance.IsMeso(itemId))
            {
                GyUtils.PlayMesoAnimation(gameObject, itemType, childPath, itemIdStr, 0);
                return;
            }
            if (GyUtils.Instance.IsEquip(itemId))
            {
                // An equip id may be replaced through GetWzItemInfoOutlinkId before the padded
                // Character path is built. Pets use the unpadded id.
                itemId = GyUtils.GetWzItemInfoOutlinkId(itemId);
                string equipType = GyUtils.Instance.GetEquipType(itemId);
                url = "/Character/" + equipType + "/" + itemId.ToString().PadLeft(8, '0') + "/info.iconRaw.png";
            }
            else if (GyUtils.Instance.IsPet(itemId))
            {
                url = $"/Item/{itemType}/{itemId}/info.iconRaw.png";
            }
            // The callback may run after the item is gone. It also resets the colour to white and
            // the scale to one.
            MapLoader.Instance.DropSpriteAtlas.GetImage(url, (sprite) => {
                if (null == gameObject)
                {
                    return;
                }
                var image = gameObject.GetComponent<Image>();
                image.sprite = sprite;
                image.SetNativeSize();
                image.color = Color.white;
                gameObject.transform.localScale = Vector3.one;
            });
        }

        private void FixedUpdate()
        {
            // Moving first and updating speed second means each step moves with the speed left by
            // the previous step.
            CalculateMove();
            CalculateVerticalSpeed();
        }

        /// <summary>
        /// Gravity applies only while airborne: speed drops by gravity times the step until it
        /// reaches maxFallSpeed. Example at a 0.02 s step: 700 x 0.02 = 14 per step, so 300 reaches
        /// 0 after about 22 steps.
        /// </summary>
        private void CalculateVerticalSpeed()
        {
            if (false == isGrounded)
            {
                if (verticalSpeed > maxFallSpeed)
                {
                    verticalSpeed -= gravity * Time.deltaTime;
                }
                else
                {
                    verticalSpeed = maxFallSpeed;
                }
                if (verticalSpeed < 0)
                {
                    // The lookahead radius is twice this step's fall, so at -300 with a 0.02 s
                    // step it is 12 units. Only the first overlapping collider is inspected.
                    float speedDistance = verticalSpeed * Time.fixedDeltaTime * 2;
                    var pos = rt.position;
                    int num = Physics2D.OverlapCircleNonAlloc(pos, -speedDistance, footholdColliders, groundMask);
                    if (num > 0)
                    {
                        var foothold = footholdColliders[0].transform.GetComponentInParent<PeltaRen.Foothold>();
                        if (false == foothold.isWall)
                        {
                            // Passes zero lift and speedDistance as the ray length.
                            AmendPosition(0, speedDistance);
                        }
                    }
                    // More than 50 units below MapLoader.bottomMost, the item is moved to the
                    // portal named sp over 0.2 and the portal's anchored position is sent. Nothing
                    // happens when that portal is not found.
                    if (pos.y < MapLoader.bottomMost - 50)
                    {
                        var portalTrans = GyUtils.Instance.FindPortal("sp");
                        if (null != portalTrans)
                        {
                            PeltaRen.GyUtils.Instance.StartCoroutine(GyUtils.Instance.MovePosition(rt, portalTrans.position, 0.2f));
                            var portalAnchoredPosition = portalTrans.anchoredPosition;
                            var dropItemPositionPacket = new DataOutputStream();
                            dropItemPositionPacket.WriteShort(ChannelCommandConstants.UPDATE_DROP_ITEM_POSITION);
                            dropItemPositionPacket.WriteUTF(dropDataBean.unique);
                            dropItemPositionPacket.WriteInt((int)portalAnchoredPosition.x);
                            dropItemPositionPacket.WriteInt((int)portalAnchoredPosition.y);
                            WebSocketChannelClient.Send(dropItemPositionPacket.ToByteArray());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While airborne, the vertical component follows verticalSpeed. The translation is then
        /// checked by AmendPosition with its defaults: a ray starting 2 units above the item and 4
        /// units long.
        /// </summary>
        private void CalculateMove()
        {
            if (false == isGrounded)
            {
                move.y = verticalSpeed;
            }
            else
            {
                move.y = 0;
            }
            rt.Translate(move * Time.deltaTime, Space.Self);
            AmendPosition();
        }

        //角色下落并解析出场景幻方数据时, 纠正掉落物的位置脱离在墙壁中, 跳出循环
        private void CheckFootholdWall()
        {
            var playertf = rt.parent.parent;//角色
            var cuur = rt.position;
            offsetPosition.y = 15;
            int num = Physics2D.OverlapBoxNonAlloc((cuur + offsetPosition), footholdWallColliderSize, 0, footholdColliders, 64);
            for (int i = 0; i < num; i++)
            {
                var foothold = footholdColliders[i].GetComponentInParent<PeltaRen.Foothold>();
                if (false == foothold.isWall)
                {
                    //判断如果碰撞的是窗口或其他物体的则下落，如果是场景的窗口是为下落物添加到该场景
                    var parent = foothold.transform.parent.parent;
                    rt.SetParent(parent.Find("drop"));
                    var rtAnchoredPosition = rt.anchoredPosition;
                    DataOutputStream writeUnityBasePacket = new DataOutputStream();
                    writeUnityBasePacket.WriteShort(ChannelCommandConstants.UPDATE_DROP_ITEM_POSITION);
                    writeUnityBasePacket.WriteUTF(dropDataBean.unique);
                    writeUnityBasePacket.WriteInt((int)rtAnchoredPosition.x);
                    writeUnityBasePacket.WriteInt((int)rtAnchoredPosition.y);
                    WebSocketChannelClient.Send(writeUnityBasePacket.ToByteArray());
                    Destroy(this);
                    return;
                }
                var wall = foothold.transform;
                var wallParent = wall.parent.parent;
                if (move.x < 0)
                {
                    if (wall.position.x < rt.position.x)
                    {
                        if (32767 == foothold.height)
                        {
                            move.x = 0;
                            return;
                        }
                        if (playertf == wallParent)
                        {
                            move.x = 0;
                            return;
                        }
                    }
                }
                if (move.x > 0)
                {
                    if (wall.position.x > rt.position.x)
                    {
                        if (32767 == foothold.height)
                        {
                            move.x = 0;
                            return;
                        }
                        if (playertf == wallParent)
                        {
                            move.x = 0;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// First, while airborne and moving sideways, a 20-unit ray ahead stops horizontal motion
        /// at the first wall Foothold among its hits. While rising the method returns there, so
        /// platforms are passed on the way up. Otherwise a downward ray from offsetY above the item
        /// lands it on the first non-wall Foothold.
        /// </summary>
        private void AmendPosition(float offsetY = 2f, float distance = 4)
        {
            int num;
            if (false == isGrounded)
            {
                if (0 != move.x) 
                {
                    num = Physics2D.RaycastNonAlloc(rt.position, (move.x < 0 ? Vector2.left : Vector2.right), raycastHit2Ds, 20, groundMask);
                    for (int i = 0; i < num; i++)
                    {
                        var hitInfo = raycastHit2Ds[i];
                        var foothold = hitInfo.transform.GetComponentInParent<PeltaRen.Foothold>();
                        if (foothold.isWall)
                        {
                            move.x = 0;
                            break;
                        }
                    }
                }
                if (move.y > 0)
                {
                    return;
                }
            }
            offsetPosition.y = offsetY;
            num = Physics2D.RaycastNonAlloc(rt.position + offsetPosition, Vector2.down, raycastHit2Ds, distance, groundMask);
            for (int i = 0; i < num; i++)
            {
                var hitInfo = raycastHit2Ds[i];
                var foothold = hitInfo.transform.GetComponentInParent<PeltaRen.Foothold>();
                if (false == foothold.isWall)
                {
                    // Landing snaps x and y to the hit point, keeps z, and then reports the
                    // anchored position.
                    isGrounded = true;
                    verticalSpeed = 0;
                    Vector2 vector2 = hitInfo.point;
                    Vector3 bethis = rt.position;
                    bethis.x = vector2.x;
                    bethis.y = vector2.y;
                    rt.position = bethis;
                    var dropRtAnchoredPosition = rt.anchoredPosition;
                    //判断如果碰撞的是窗口或其他物体的则下落，如果是场景的窗口是为下落物添加到该场景
                    var dropItemPositionPacket = new DataOutputStream();
                    dropItemPositionPacket.WriteShort(ChannelCommandConstants.UPDATE_DROP_ITEM_POSITION);
                    dropItemPositionPacket.WriteUTF(dropDataBean.unique);
                    dropItemPositionPacket.WriteInt((int)dropRtAnchoredPosition.x);
                    dropItemPositionPacket.WriteInt((int)dropRtAnchoredPosition.y);
                    WebSocketChannelClient.Send(dropItemPositionPacket.ToByteArray());
                    // The offset of half its height puts the trigger's bottom edge at the pivot,
                    // which is the ground point.
                    var boxCollider = gameObject.AddComponent<BoxCollider2D>();
                    boxCollider.size = new Vector2(40, 40);
                    boxCollider.offset = new Vector2(0, boxCollider.size.y / 2);
                    boxCollider.isTrigger = true;
                    // Destroy(this) removes only this controller, and Unity defers it to the end
                    // of the frame, so the rest of this method still runs. ItemFloat then takes
                    // over the motion.
                    Destroy(this);
                    gameObject.AddComponent<ItemFloat>();

                    ContactFilter2D contactFilter2D = new ContactFilter2D();
                    //只允许对撞机碰撞的过滤层。  
                    contactFilter2D.SetLayerMask(1 << (int)EmLayerMask.REACTOR);
                    Collider2D[] collider2Ds = new Collider2D[1];
                    // Only the first reactor-layer collider counts. No overlap, or no Reactor in
                    // its parents, ends the method.
                    if (boxCollider.OverlapCollider(contactFilter2D, collider2Ds) <= 0)
                    {
                        return;
                    }
                    var reactor = collider2Ds[0].GetComponentInParent<Reactor>();
                    if (null == reactor)
                    {
                        return;
                    }
                    // Only the main client sends the trigger, carrying the item's unique, the
                    // reactor index and GyUtils.GetServerOnOpenTime().
                    if (GyUtils.IsMainClient())
                    {
                        DataOutputStream writeReactorRefreshPacket = new DataOutputStream();
                        writeReactorRefreshPacket.WriteShort(ChannelCommandConstants.REACTOR_TRIGGER_BY_DROP_ITEM);
                        writeReactorRefreshPacket.WriteUTF(dropDataBean.unique);
                        writeReactorRefreshPacket.WriteInt(reactor.index);
                        writeReactorRefreshPacket.WriteLong(GyUtils.GetServerOnOpenTime());
                        WebSocketChannelClient.Send(writeReactorRefreshPacket.ToByteArray());
                    }
                    return;
                }
            }
        }
    }
}
