/*
 * Switches quest tabs. Each of the three scroll views under the parent QuestPanel is shown only
 * when it matches this object's name, so a tab with any other name hides all three.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    /// <summary>
    /// 任务面板的分页 (替换 PeltaRen.QuestTab): 节点名 CanStart/Starting/Ended, 显示对应的 {名字}ScrollView
    /// </summary>
    public class QuestTab : MonoBehaviour, IPointerDownHandler
    {
        static readonly string[] tabNames = { "CanStart", "Starting", "Ended" };

        public void OnPointerDown(PointerEventData eventData)
        {
            Transform questPanel = GetComponentInParent<QuestPanel>().transform;
            foreach (string tabName in tabNames)
            {
                // Each named ScrollView must exist, because the result of Find is used without a
                // check.
                questPanel.Find(tabName + "ScrollView").gameObject.SetActive(tabName == name);
            }
            GyUtils.Instance.PlayResourceAudio("UI/Tab");
        }
    }
}
