/*
 * One row of the quest list. On pointer down it stores its questId in the shared static
 * selectedQuestId and copies its name and explanation to the right-panel texts.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    /// <summary>
    /// 任务列表的一行, 点击后在右边显示任务名和说明
    /// </summary>
    public class QuestItem : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// 右边显示中的任务 (0 = 没有)
        /// </summary>
        public static int selectedQuestId;

        public int questId;
        public string questName;
        public string questExplain;
        public Text rightPanelQuestName;
        public Text rightPanelQuestLimit;

        private void Start()
        {
            // Uses the first Text found on this object or its children, so the label must come
            // first in hierarchy order.
            GetComponentInChildren<Text>().text = questName;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            selectedQuestId = questId;
            rightPanelQuestName.text = questName;
            rightPanelQuestLimit.text = questExplain;
            GyUtils.Instance.PlayResourceAudio("UI/BtMouseClick");
        }
    }
}
