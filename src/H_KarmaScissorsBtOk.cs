/*
 * Confirm button of the karma-scissors window. On click it looks at the sibling "Icon" slot for
 * either an equipment or an item detail component, closes the window and sends a KARMA_SCISSORS
 * command carrying the is_5520001 flag and that object's uid. With neither component present it
 * shows an alert and keeps the window open. When GyUtils.isTw is set, Start swaps the background
 * sprite and the button images for the UI_tw variants.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class KarmaScissorsBtOk : BaseButton
    {
        /// <summary>
        /// Sent as the bool right after the command id, so the receiver reads it before the uid.
        /// </summary>
        public bool is_5520001 = false;

        protected override void Start()
        {
            base.Start();
            if (GyUtils.isTw)
            {
                transform.parent.Find("bg").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI_tw/UIWindow/KarmaScissors.backgrnd");
                GyUtils.ChangeButtonImage_tw(button, "KeyConfig.BtOK.normal.0", "UI_tw/UIWindow/");
            }
        }
        public override void OnClick()
        {
            Transform icon = transform.parent.Find("Icon");
            PeltaRen.ShowEquipDetail equipDetail = icon.GetComponent<PeltaRen.ShowEquipDetail>();
            if (null != equipDetail)
            {
                Object.DestroyImmediate(transform.parent.gameObject);

                ItemEquipBean itemBean = equipDetail.itemEquipBean;
                DataOutputStream dos = new DataOutputStream();
                // Message layout is a short command id, a bool flag and a UTF uid; both branches
                // write this same layout and differ only in where the uid comes from.
                dos.WriteShort(ChannelCommandConstants.KARMA_SCISSORS);   //指令: 角色解除宿命羁绊
                dos.WriteBool(is_5520001);
                dos.WriteUTF(itemBean.uid);
                WebSocketChannelClient.Send(dos.ToByteArray());
            }
            else
            {
                PeltaRen.ShowItemDetail showItemDetail = icon.GetComponent<PeltaRen.ShowItemDetail>();
                if (null != showItemDetail)
                {
                    // For plain items the uid lives on the hot-fix side object, reached by casting
                    // hotFixEx to this namespace's ShowItemDetail.
                    var hotFixShowItemDetail = showItemDetail.hotFixEx as ShowItemDetail;
                    Object.DestroyImmediate(transform.parent.gameObject);
                    
                    DataOutputStream dos = new DataOutputStream();
                    dos.WriteShort(ChannelCommandConstants.KARMA_SCISSORS);   //指令: 角色解除宿命羁绊
                    dos.WriteBool(is_5520001);
                    dos.WriteUTF(hotFixShowItemDetail.itemUid);
                    WebSocketChannelClient.Send(dos.ToByteArray());
                }
                else
                {
                    // Reached when the Icon slot holds neither an equipment nor an item detail
                    // component.
                    GyUtils.Instance.AlertBlueOK("请放入需要剪开宿命羁绊的物品");
                }
            }
        }
    }
}
