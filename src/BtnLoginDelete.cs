/*
 * Asks for confirmation, then sends a delete-character request for the selected character.
 */
using UnityEngine.EventSystems;
using PeltaRen;

namespace HotFix_Project
{
    class BtnLoginDelete : BaseButton
    {
        public override void OnClick()
        {

            string selectedCharacterUid = GlobalCache.SelectedCharacterUid;

            // With no character selected, an error is shown and nothing is sent.
            if (null == selectedCharacterUid)
            {

                GyUtils.Instance.AlertError(GyUtils.S2T("请选择一个角色"), null);

                return;
            }

            CharacterBean characterBean = GyUtils.Instance.FindPlayerData(selectedCharacterUid);

            string messageText = $"{GyUtils.S2T("确定删除角色名为")} #r{characterBean.characterName}#k {GyUtils.S2T("的角色吗?")}";
            GyUtils.Instance.AlertConfirm(messageText, (PointerEventData) =>
            {

                // 发送请求
                DataOutputStream dataOutputStream = new DataOutputStream();
                // Payload: the command as a short, then the account uid, then the character uid,
                // both UTF; the receiver expects this order.
                dataOutputStream.WriteShort(ChannelCommandConstants.DELETE_CHARACTER);

                dataOutputStream.WriteUTF(GlobalCache.AccountUid);
                dataOutputStream.WriteUTF(selectedCharacterUid);

                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            }, null);
        }
    }
}
