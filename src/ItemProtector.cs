/*
 * Runs the item sealing dialog. On Start the panel attaches its OK and Cancel button behaviours to
 * named children, and in isTw mode it swaps the background sprite. OK reads the item placed in the
 * "ItemProtectorImage" slot, closes the dialog and sends an ITEM_PROTECTOR request carrying that
 * item's inventory uid. Cancel just closes the dialog.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class ItemProtectorPanel : MonoBehaviour
    {
        private RectTransform rt;
        private void Awake()
        {
            rt = transform as RectTransform;
        }

        private void Start()
        {
            // The components are added as children of the panel, so each button reaches the panel
            // through transform.parent.
            rt.Find("ItemProtectorPanelBtOk").gameObject.AddComponent<ItemProtectorPanelBtOk>();
            rt.Find("ItemProtectorPanelBtCancel").gameObject.AddComponent<ItemProtectorPanelBtCancel>();

            if (GyUtils.isTw)
            {
                transform.Find("bg").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI_tw/UIWindow/ItemProtector.backgrnd");
            }
        }
    }
    
    class ItemProtectorPanelBtCancel : BaseButton
    {
        public override void OnClick()
        {
            // DestroyImmediate removes the panel at once rather than at the end of the frame.
            DestroyImmediate(transform.parent.gameObject);
        }
    }
    
    class ItemProtectorPanelBtOk : BaseButton
    {
        public override void OnClick()
        {
            var itemProtectorImage = transform.parent.Find("ItemProtectorImage");
            // An equipment detail in the slot is checked before an item detail; if neither is
            // there, the player is asked to put in the item to seal.
            var equipDetail = itemProtectorImage.GetComponent<PeltaRen.ShowEquipDetail>();
            if (null != equipDetail)
            {
                DestroyImmediate(transform.parent.gameObject);
                var itemEquipBean = equipDetail.itemEquipBean;
                int equipId;
                short position;
                // The equipment bean's id and position take priority; the detail's own equipId and
                // position are used only when no bean is attached.
                if (itemEquipBean != null)
                {
                    equipId = itemEquipBean.equipId;
                    position = itemEquipBean.position;
                }
                else
                {
                    equipId = equipDetail.equipId;
                    position = equipDetail.position;
                }

                var inventoryItem = GyUtils.Instance.GetInventoryItem(equipId, position);
                // Packet layout: short command, then UTF inventory uid, then long server open
                // time.
                DataOutputStream outputStream = new DataOutputStream();
                outputStream.WriteShort(ChannelCommandConstants.ITEM_PROTECTOR);
                outputStream.WriteUTF(inventoryItem.GetUid());
                outputStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(outputStream.ToByteArray());
                return;
            }

            var itemDetail = itemProtectorImage.GetComponent<PeltaRen.ShowItemDetail>();
            if (null != itemDetail)
            {
                DestroyImmediate(transform.parent.gameObject);
                var inventoryItem = GyUtils.Instance.GetInventoryItem(itemDetail.itemId, itemDetail.position);
                DataOutputStream outputStream = new DataOutputStream();
                outputStream.WriteShort(ChannelCommandConstants.ITEM_PROTECTOR);
                outputStream.WriteUTF(inventoryItem.GetUid());
                outputStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(outputStream.ToByteArray());
                return;
            }

            GyUtils.Instance.AlertBlueOK("请放入要封印的物品");
        }
    }
}
