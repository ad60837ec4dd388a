/*
 * Final confirm button of the stat reset. It caches the two chosen stat names at Start. On click
 * it sends a USE_ITEM message for the selected inventory item with the lowered and raised stat
 * names, then destroys the whole panel.
 */
using UnityEngine;
using PeltaRen;
using UnityEngine.UI;

namespace HotFix_Project
{
    class ResetApPanelSubmitBtn : BaseButton
    {
        private ResetApPanel resetApPanel;
        private string downAttrName;
        private string upAttrName;

        /// <summary>
        /// The up button sets upBtn before adding this component, so both names are already in
        /// place when this runs.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            resetApPanel = transform.parent.parent.gameObject.GetComponent<ResetApPanel>();
            downAttrName = resetApPanel.downBtn.Substring(0, 3);
            upAttrName = resetApPanel.upBtn.Substring(0, 3);

            if (GyUtils.isTw)
            {
                GyUtils.ChangeButtonImage_tw(button, "KeyConfig.BtOK.normal.0", "UI_tw/UIWindow/");
                // At most one branch can apply, because the up button rejects raising the stat
                // that was lowered.
                if ("Luk" == downAttrName)
                {
                    transform.parent.Find("Image1").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI_tw/UIWindow/Reset.AP.stat0.5");
                }
                else if ("Luk" == upAttrName)
                {
                    transform.parent.Find("Image2").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI_tw/UIWindow/Reset.AP.stat0.5");
                }
            }
        }

        public override void OnClick()
        {
            IItem item = GyUtils.Instance.GetInventoryItem(resetApPanel.itemId, resetApPanel.position);
            // Layout is the command, the item uid, the server open time, then the two three-letter
            // names, such as Str and Luk.
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.USE_ITEM);
            dos.WriteUTF(item.GetUid());
            dos.WriteLong(GyUtils.GetServerOnOpenTime());
            dos.WriteUTF(downAttrName);
            dos.WriteUTF(upAttrName);
            WebSocketChannelClient.Send(dos.ToByteArray());

            Destroy(resetApPanel.gameObject);
        }

    }
}
