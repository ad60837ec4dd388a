/*
 * Spends one ability point on the stat named by the parent object when its button is pressed.
 * Start hooks PointerDownAction into the ButtonEffect on the same object. Presses are limited to
 * one every half second. Each accepted press checks that the selected character still has points,
 * then sends the matching UP_PLAYER_STATS request.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class StatUpByAp : MonoBehaviour
    {
        private float nextClickTime = 0;
        private float timeInterval; //间隔时间
        void Start()
        {
            timeInterval = 0.5f;
            var effect = gameObject.GetComponent<ButtonEffect>();
            // Requires a ButtonEffect on the same GameObject.
            effect.PointerDownAction = PointerDownAction;
            nextClickTime = Time.time + nextClickTime;
        }

        void PointerDownAction(PointerEventData eventData)
        {
            // For example, a press at 10.0 s sets nextClickTime to 10.5, so a press at 10.3 s is
            // ignored.
            if (Time.time < nextClickTime) return;
            nextClickTime = Time.time + timeInterval;
            var character = GyUtils.Instance.FindPlayer(GlobalCache.SelectedCharacterUid);
            // Unity's bool conversion is false for a missing or destroyed object.
            if (!character)
            {
                return;
            }

            // The ap check uses the locally cached CharacterBean; with no points left, an error
            // alert replaces the request.
            if (character.GetComponent<CharacterBean>().ap <= 0)
            {
                GyUtils.Instance.AlertError(GyUtils.S2T("能力点数不足"), null);
                return;
            }

            DataOutputStream outputStream = new DataOutputStream();
            string typeStr = transform.parent.name;
            // The parent's name picks the command; any other name returns without sending.
            switch (typeStr)
            {
                case "Strength":
                    outputStream.WriteShort(ChannelCommandConstants.UP_PLAYER_STATS_STRENGTH);
                    break;
                case "Dexterity":
                    outputStream.WriteShort(ChannelCommandConstants.UP_PLAYER_STATS_DEXTERITY);
                    break;
                case "Intelligence":
                    outputStream.WriteShort(ChannelCommandConstants.UP_PLAYER_STATS_INTELLIGENCE);
                    break;
                case "Luck":
                    outputStream.WriteShort(ChannelCommandConstants.UP_PLAYER_STATS_LUCK);
                    break;
                default:
                    return;
            }

            WebSocketChannelClient.Send(outputStream.ToByteArray());
        }
    }
}
