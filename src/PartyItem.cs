/*
 * One row of the party list. It shows a member's name, level and job, marks the leader and dims
 * members who are on another map. Together with the other rows it forms a single-selection list
 * through the static preClick, which the party buttons read to know which member to act on.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class PartyItem : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// Shared by all rows, and null until the first row is pressed.
        /// </summary>
        public static PartyItem preClick;
        /// <summary>
        /// These public fields must be set before Start, because Start copies them into the labels
        /// only once.
        /// </summary>
        public string characterName;
        public short characterLevel;
        public int characterJobId;
        public bool isLeader;
        public bool isInSameMap;
        private RectTransform rt;
        private Image selectedBackground;
        private Image leaderIcon;

        private void Awake()
        {
            rt = transform as RectTransform;
        }

        private void Start()
        {
            selectedBackground = rt.Find("SelectedBackground").GetComponent<Image>();
            leaderIcon = rt.Find("LeaderIcon").GetComponent<Image>();
            rt.Find("PlayerName").GetComponent<Text>().text = characterName;
            rt.Find("Level").GetComponent<Text>().text = characterLevel.ToString();
            rt.Find("JobName").GetComponent<Text>().text = GyUtils.GetCharacterJobName(characterJobId);

            // Only the leader's icon is made opaque; the other rows keep the icon's prefab alpha.
            if (isLeader)
            {
                Color color = leaderIcon.color;
                color.a = 1f;
                leaderIcon.color = color;
            }

            if (!isInSameMap)
            {
                //异地修改文字半透
                foreach (Text text in rt.GetComponentsInChildren<Text>())
                {
                    Color color = text.color;
                    color.a = 0.5f;
                    text.color = color;
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            //重复点击
            if (preClick == this)
            {
                return;
            }

            // The old row's highlight is cleared before the selection moves, so only one row is
            // lit at a time. The new row gets alpha 100/255, about 0.39.
            if (null != preClick)
            {
                Color preColor = preClick.selectedBackground.color;
                preColor.a = 0f;
                preClick.selectedBackground.color = preColor;
            }

            Color color = selectedBackground.color;
            color.a = 100f / 255f;
            selectedBackground.color = color;

            preClick = this;
        }
    }
}
