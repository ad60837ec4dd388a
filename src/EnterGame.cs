/*
 * Handles the press on the enter-game control. Without a selected character it shows an error and
 * stops. Otherwise it blocks further clicks, plays an audio clip and starts a fade-in. Once the
 * fade-in finishes, it sends an ENTER_GAME message carrying the character uid, two resource MD5
 * strings and the server open time.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
#pragma warning disable CS0109
namespace HotFix_Project
{
    public class EnterGame : MonoBehaviour
    {
        private ButtonEffect buttonEffect;

        /// <summary>
        /// Registers the press handler on the ButtonEffect, which must sit on the same object.
        /// </summary>
        void Start() {
            buttonEffect = GetComponent<ButtonEffect>();
            buttonEffect.PointerDownAction = PointerDownAction;
        }

        private void PointerDownAction(PointerEventData eventData)
        {
            if (GlobalCache.SelectedCharacterUid == null)
            {
                GyUtils.Instance.AlertError(GyUtils.S2T("请先选择角色"), null);
                return;
            }

            buttonEffect.NotAllowClick();
            GyUtils.Instance.PlayHttpAudio("/Game/GameIn");
            GyUtils.Instance.FadeIn(delegate {
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.ENTER_GAME);
                dataOutputStream.WriteUTF(GlobalCache.SelectedCharacterUid);
                dataOutputStream.WriteUTF(GyResourceManager.XML_ZIP_MD5);
                dataOutputStream.WriteUTF(GyResourceManager.XML_PATCH_ZIP_MD5);
                dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            });
        }
    }
}
