/*
 * Reacts to collisions on one foothold's collider, using the BoxCollider2D and parent
 * PeltaRen.Foothold cached by Start. A player hitting a wall can turn the collider into a trigger
 * so they pass through, and OnTriggerExit2D turns it back. A player landing on ground is
 * reparented. A falling drop item is frozen and its position is sent over the WebSocket channel.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project {
    /// <summary>
    /// 立足点
    /// </summary>
    public class FootholdCollider {
        PeltaRen.FootholdCollider gyFootholdCollider;
        
        public FootholdCollider(PeltaRen.FootholdCollider gyFootholdCollider) {
            this.gyFootholdCollider = gyFootholdCollider;
        }
        
        private void Start() {
            gyFootholdCollider.fhCollider = gyFootholdCollider.GetComponent<BoxCollider2D>();
            gyFootholdCollider.foothold = gyFootholdCollider.GetComponentInParent<PeltaRen.Foothold>();
        }

        void OnCollisionEnter2D(Collision2D other) {
            switch (other.gameObject.tag) {
                case "Player":
                    var player = other.gameObject;
                    Transform root = gyFootholdCollider.transform.parent.parent.parent;//找到Character根目录，不然不同线/MAP的人看不到
                    // A wall whose collider height is exactly 32767 is never made passable.
                    if (gyFootholdCollider.foothold.isWall) {
                        //越墙 
                        if (gyFootholdCollider.fhCollider.size.y == 32767) {
                            return;
                        }

                        // The wall also stays solid when the player's grandparent is root or is
                        // named layer_7.
                        var playerParent = player.transform.parent.parent;
                        if (playerParent == root) {
                            return;
                        } else {
                            if (playerParent.name == "layer_7") {
                                return;
                            }
                        }

                        // The wall stays passable until OnTriggerExit2D sees the player's foothold
                        // leave.
                        gyFootholdCollider.fhCollider.isTrigger = true;
                    } else {
                        bool isMyPlayer = player.name.Equals(GlobalCache.SelectedCharacterUid);
                        // Reparents by role: the local player, matched by name against
                        // SelectedCharacterUid, goes under myPlayer, and everyone else goes under
                        // otherPlayers.
                        var transform = root.Find(isMyPlayer ? "myPlayer" : "otherPlayers");
                        player.transform.SetParent(transform);
                    }

                    break;
                case "DropItem":
                    Rigidbody2D rigidbody2D = other.gameObject.GetComponent<Rigidbody2D>();
                    if (gyFootholdCollider.foothold.isWall) {
                        return;
                    }

                    // Only items moving down or at rest settle; a rising item keeps its physics.
                    if (rigidbody2D.velocity.y > 0) {
                        return;
                    }

                    // Removing the Rigidbody2D fixes the item in place. The message then carries,
                    // in order: the command, the item's unique id, and its anchored x and y
                    // truncated to int.
                    Object.Destroy(rigidbody2D);
                    DropDataBean dropDataBean = other.gameObject.GetComponent<DropDataBean>();
                    Vector2 position = (other.transform as RectTransform).anchoredPosition;
                    DataOutputStream outputStream = new DataOutputStream();
                    outputStream.WriteShort(ChannelCommandConstants.UPDATE_DROP_ITEM_POSITION);
                    outputStream.WriteUTF(dropDataBean.unique);
                    outputStream.WriteInt((int)position.x);
                    outputStream.WriteInt((int)position.y);
                    WebSocketChannelClient.Send(outputStream.ToByteArray());
                    break;
            }
        }

        void OnTriggerExit2D(Collider2D other) {
            if (other.gameObject.tag == "PlayerFoothold") {
                PeltaRen.CharacterController2D characterController2D = other.GetComponentInParent<PeltaRen.CharacterController2D>();
                if (characterController2D.IsOnLadderRope) { //玩家在梯子/绳梯上，不处理，只有玩家最终落地才算数
                    return;
                }

                gyFootholdCollider.fhCollider.isTrigger = false;//玩家在地面行走或者跳跃，关闭触发器
            }
        }
    }
}
