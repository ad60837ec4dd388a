/*
 * Handles the drop of an equip icon that EquipUndressClick turned into a floating drag clone. The
 * next press on the clone reads the item id and equipped position from its FollowMouseMove and
 * removes the dragging clones. It then either cancels or asks the server to move the item to the
 * grid box under the pointer. A move is sent only when that box is empty, the Equip tab is open,
 * the target differs from the source, and buff 1004 is absent.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    class EquipUndress : MonoBehaviour,IPointerDownHandler
    {
        private GameObject me;
        private FollowMouseMove followMouseMove;

        // Start is called before the first frame update
        void Start()
        {
            me = gameObject;
            // FollowMouseMove is added and filled before this component, so it is present when
            // Start runs.
            followMouseMove = me.GetComponent<FollowMouseMove>();
        }

        //当用户松开鼠标的时候，会优先走这个PointerDown流程，如果删除了那个TargetNode，那么后续的EquipUndress不会被触发
        //所以决定不销毁这个Node，剥下来后再销毁
        public void OnPointerDown(PointerEventData eventData)
        {
            DataOutputStream dataOutputStream = new DataOutputStream();

            int itemId = followMouseMove.id;
            int itemTypeId = GyUtils.Instance.GetItemTypeId(itemId);

            short position = followMouseMove.position;


            GameObject[] draggingItemGameObjectList = GameObject.FindGameObjectsWithTag("DraggingItem");
            foreach (GameObject draggingItemGameObject in draggingItemGameObjectList)
            {
                // The clone carries the DraggingItem tag itself, so it is destroyed here too.
                // Unity defers Destroy to the end of the frame, so the rest of this method still
                // runs.
                GameObject.Destroy(draggingItemGameObject);
            }

            //先找出包裹内第一个空的包裹格
            RectTransform firstSpaceRectTransform = GyUtils.Instance.GetClickRectTransformByTagName("InventoryGridBox", false);

            if(null == firstSpaceRectTransform)
            {
                //没找到第一个空格，这时候销毁此Node，本流程结束
                GameObject.Destroy(me);
                return;
            }

            if (firstSpaceRectTransform.childCount > 0)
            {
                //此包裹格有装备，这时候销毁此Node
                GameObject.Destroy(me);
                return;
            }

            if (PeltaRen.ChangeItemsPanelContent.CurrentPage != "Equip")
            {
                //当前简易装栏不在装备栏，则销毁节点，本流程结束
                GameObject.Destroy(me);
                return;
            }
            // This is the inverse of GetChild(position - 1) in ChangeContent: sibling index 0 is
            // position 1.
            int futurePosition = firstSpaceRectTransform.GetSiblingIndex() + 1;

            if (position == futurePosition)
            {
                //要穿的格子和要脱的格子是同一个，销毁，本流程结束
                GameObject.Destroy(me);
                return;
            }

            //检查是否浮空
            if (GyUtils.Instance.HaveBuff(GyUtils.Instance.FindMyPlayerData(),1004))
            {
                // While buff 1004 is active, the drop only cancels that buff's icon and sends
                // nothing.
                GyUtils.CancelSkillBuffIcon(1004);
                return;
            }

            GyUtils.Instance.PlayResourceAudio("UI/DragEnd");


            IItem equip = GyUtils.Instance.GetInventoryItem(itemId, position);

            //协议
            dataOutputStream.WriteShort(ChannelCommandConstants.ITEM_MOVE);
            // Packet order: command, item uid, target 1-based position, then the server open time.
            dataOutputStream.WriteUTF(equip.GetUid());
            dataOutputStream.WriteShort((short)futurePosition);
            dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());

            WebSocketChannelClient.Send(dataOutputStream.ToByteArray());

        }
    }
}
