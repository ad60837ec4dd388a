/*
 * Gives up the quest selected in the quest window after a confirmation. The selected id must be in
 * GlobalCache.AllQuestState with state 1, or a prompt is shown instead. On Yes it sends the
 * give-up command with the quest id and the server time.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    /// <summary>
    /// 放弃任务 (替换 PeltaRen.GiveUpQuest): 放弃右边显示中的进行中任务, 回复 95
    /// </summary>
    public class GiveUpQuest : MonoBehaviour, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            int questId = QuestItem.selectedQuestId;
            QuestStateBean questStateBean;
            // A missing entry and any state other than 1 both get the same prompt.
            if (!GlobalCache.AllQuestState.TryGetValue(questId, out questStateBean) || 1 != questStateBean.state)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请先选择进行中的任务"));
                return;
            }

            GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T("真要放弃任务吗?"), delegate (PointerEventData yes)
            {
                DataOutputStream dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.GIVE_UP_QUEST);
                dos.WriteInt(questId);
                dos.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dos.ToByteArray());
            });
        }
    }
}
