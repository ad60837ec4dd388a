/*
 * Toggles the sibling Shortcut panel by moving its anchored y. A y above 10000 counts as folded,
 * so a press sets y to 0, relabels the control as fold and plays the up sound. Otherwise y becomes
 * 32767, with the label set to expand and the down sound played.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#pragma warning disable CS0109

namespace HotFix_Project
{
    class FoldShortcut : MonoBehaviour, IPointerDownHandler
    {
        private RectTransform shortcut;

        void Start()
        {
            shortcut = transform.parent.Find("Shortcut") as RectTransform;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            Text content = gameObject.GetComponentInChildren<Text>(true);
            Vector2 vec = shortcut.anchoredPosition;
            if (vec.y > 10000)
            {
                content.text = "折叠";
                vec.y = 0;
                shortcut.anchoredPosition = vec;
                GyUtils.Instance.PlayResourceAudio("UI/MenuUp");
            }
            else
            {
                content.text = "展开";
                vec.y = 32767;
                shortcut.anchoredPosition = vec;
                GyUtils.Instance.PlayResourceAudio("UI/MenuDown");
            }
        }
    }
}
