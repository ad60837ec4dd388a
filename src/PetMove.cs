/*
 * Makes a pet follow its owner with 2D physics. Start adds a rigidbody, a small foothold capsule
 * and a larger pick-up trigger. Update decides each frame whether the pet is falling, waiting or
 * walking toward its owner. Walking sets a fixed horizontal speed and keeps the vertical velocity
 * so gravity still acts, and the collider material is swapped between a slippery one for moving
 * and a static one for standing. Touching a floor moves the pet under that area's "pet" node, and
 * touching a drop sends a pick-up request.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    internal class PetMove : MonoBehaviour
    {
        private Pet pet;
        private Rigidbody2D petRigidbody2D;
        private RectTransform rt;
        private CapsuleCollider2D petCollider2D;
        private bool isGrounded;
        private RaycastHit2D[] raycastHit2Ds;
        /// <summary>
        /// 需要把地板当成障碍物才可平地拦截移动
        /// </summary>
        private Collider2D[] footholdColliders;
        /// <summary>
        /// Limits the ground overlap test to the Foothold layer.
        /// </summary>
        private int groundMask;
        private Vector2 colliderSize;

        private void Start()
        {
            // This size is also used for the ground test box in Update, which is centred on the
            // pet's position without the collider's (0, 2) offset.
            colliderSize = new Vector2(10f, 4f);
            
            GameObject petGameObject = gameObject;
            rt = transform as RectTransform;
            // Requires a Pet component on this object; its characterBean is the owner that Update
            // follows.
            pet = petGameObject.GetComponent<Pet>();
            petRigidbody2D = petGameObject.AddComponent<Rigidbody2D>();
            petRigidbody2D.freezeRotation = true;
            //避免高速碰撞卡地形中，因为宠物身高矮
            petRigidbody2D.collisionDetectionMode = CollisionDetectionMode2D.Continuous;

            //宠物脚底碰撞体 宠物应该永远只能接触Foothold图层
            GameObject petFootholdColliderGameObject = GyUtils.Instance.LoadNodeNotImage(petGameObject, "PetFootholdCollider");
            petFootholdColliderGameObject.layer = LayerMask.NameToLayer("PetFootholdCollider");
            petFootholdColliderGameObject.tag = "PetFootholdCollider";
            petCollider2D = petFootholdColliderGameObject.AddComponent<CapsuleCollider2D>();
            petCollider2D.sharedMaterial = GyUtils.slipperyMaterial2D;//开启宠物跳跃功能为滑盾材质
            petCollider2D.direction = CapsuleDirection2D.Horizontal;
            petCollider2D.size = colliderSize;
            //将2D盒型碰撞体调整到合适的偏移位置
            ((Collider2D)petCollider2D).offset = new Vector2(0, 2f);

            //宠物拾取碰撞体 宠物应该永远只能接触DropItem图层
            GameObject petPickUpGameObject = GyUtils.Instance.LoadNodeNotImage(petGameObject, "PetPickUpTrigger");
            petPickUpGameObject.layer = LayerMask.NameToLayer("PetPickUpTrigger");
            petPickUpGameObject.tag = "PetPickUpTrigger";
            BoxCollider2D petPickUpCollider2D = petPickUpGameObject.AddComponent<BoxCollider2D>();
            petPickUpCollider2D.isTrigger = true;
            petPickUpCollider2D.size = new Vector2(30, 20);
            petPickUpCollider2D.offset = new Vector2(0, 10);

            isGrounded = true;
            raycastHit2Ds = new RaycastHit2D[1];
            // Room for four hits; OverlapBoxNonAlloc drops any further overlaps.
            footholdColliders = new Collider2D[4];
            groundMask = LayerMask.GetMask("Foothold");
        }

        private void Update()
        {
            //地图切换宠物应该删除
            if (null == pet.characterBean)
            {
                // When the owner is gone, the pet object is removed at once and nothing else runs
                // this frame.
                DestroyImmediate(rt.gameObject);
                return;
            }

            Vector2 velocity = petRigidbody2D.velocity;
            //if there are no collision detected on the bottom of the Pet that matches ground
            int footholdColliderCount = Physics2D.OverlapBoxNonAlloc(rt.position, colliderSize, 0f, footholdColliders,
                groundMask);
            // With no Foothold under it, the pet counts as airborne. The jump pose plays and the
            // follow logic is skipped, leaving the rigidbody's gravity to pull it down.
            if (0 == footholdColliderCount)
            {
                //如果没碰到脚底Foothold，那就判定为空中，需要坠落，坠落动画要播放
                isGrounded = false;
                pet.PlayJumpAnimation();
                return;
            }
            else
            {
                //碰撞下方的非Wall的Foothold
                for (int i = 0; i < footholdColliderCount; i++)
                {
                    // Each hit is expected to have a Foothold among its parents, and only non-wall
                    // footholds count as ground.
                    if (false ==
                        footholdColliders[i].transform.GetComponentInParent<PeltaRen.Foothold>().isWall)
                    {
                        isGrounded = true;
                        break;
                    }
                }
            }

            // While the owner is on a ladder or rope, the pet stops horizontally instead of
            // following.
            if (pet.characterBean.GetComponent<PeltaRen.CharacterController2D>().isOnLadderRope)
            {
                //角色在梯子绳子上宠物停止抖动
                pet.PlayStandAnimation();
                petCollider2D.sharedMaterial = GyUtils.staticMaterial2D;
                velocity.x = 0f;
                petRigidbody2D.velocity = velocity;
                return;
            }

            Vector3 owerPosition = pet.characterBean.transform.position;
            Vector3 petPosition = transform.position;
            Vector3 position = owerPosition - petPosition;
            //大于200的高度差就直接瞬移过去吧
            if (position.x < -200 || position.y < -200 || position.x > 200 || position.y > 200)
            {
                // An offset over 200 on either axis teleports the pet 20 units above its owner.
                // For example, an owner at x 500 and a pet at x 250 give an offset of 250, which
                // triggers it.
                rt.position = owerPosition + new Vector3(0, 20, 0);
                return;
            }

            // Two thresholds avoid start-stop jitter. A resting pet waits while within 100 units,
            // but a chasing one keeps going until it is within 50, so at 80 units a resting pet
            // stays put and a moving one continues.
            bool stopFollow = -100 < position.x && position.x < 100;
            if (0 != velocity.x)
            {
                //追逐中，降低临界值获取稳定性
                stopFollow = -50 < position.x && position.x < 50;
            }

            //当玩家和宠物足够近时没必要移动，这时候播放抖动动画
            if (stopFollow)
            {
                pet.PlayStandAnimation();
                petCollider2D.sharedMaterial = GyUtils.staticMaterial2D;
                velocity.x = 0f;
                petRigidbody2D.velocity = velocity;
            }
            else
            {
                pet.PlayMoveAnimation();
                petCollider2D.sharedMaterial = GyUtils.slipperyMaterial2D;//移动过程中是滑盾防止只靠ground摩擦影响移动

                if (position.x < 0 && IsFacingRight())
                {
                    Flip();
                }
                else if (position.x > 0 && false == IsFacingRight())
                {
                    Flip();
                }

                // Speed is a fixed 120 toward the owner, and the y velocity read at the top is
                // written back unchanged.
                velocity.x = position.x < 0 ? -120 : 120;
                petRigidbody2D.velocity = velocity;
            }
        }

        /// <summary>
        /// 判断宠物是否朝右（PetImageNode绕y轴旋转180度）
        /// </summary>
        public bool IsFacingRight()
        {
            // The image node is rotated 180 degrees about y when facing right, so any y angle
            // above 0 counts as right.
            return rt.Find("PetImageNode").localEulerAngles.y > 0;
        }

        public void Flip()
        {
            Transform petImageNode = rt.Find("PetImageNode");
            // Toggles between 0 and 180 degrees, so IsFacingRight flips along with it.
            petImageNode.localEulerAngles =
                new Vector3(0, petImageNode.localEulerAngles.y > 0 ? 0 : 180, 0); // 这样来翻转有些odd但显示正确
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            if (other.gameObject.tag == "Foothold")
            {
                //宠物碰撞到Foothold 为所有宠物都挂在这块面板下增加层次感
                PeltaRen.Foothold foothold = other.gameObject.GetComponentInParent<PeltaRen.Foothold>();
                //不粘连墙壁
                if (false == foothold.isWall)
                {
                    // The foothold's grandparent is taken as the background, and it must have a
                    // child named "pet" to receive the pet.
                    Transform background = foothold.transform.parent.parent;
                    //转移显示层次，放在后背才能紧贴地板，否则在角色身上
                    rt.SetParent(background.Find("pet"));
                }
            }
        }

        //There are no collisions on Triggers, a Collider can enter the trigger and it will start to detect OnTriggerEnter when it overlap is first created.
        private void OnTriggerEnter2D(Collider2D other)
        {
            // Each entry into a DropItem trigger sends one PICK_UP request with the drop's unique
            // string; no local removal happens here.
            if (other.gameObject.tag == "DropItem")
            {
                DropDataBean dropDataBean = other.GetComponent<DropDataBean>();
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.PICK_UP);
                dataOutputStream.WriteUTF(dropDataBean.unique);
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            }
        }
    }
}
