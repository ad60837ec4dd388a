/*
 * Makes a Text label act as an NPC dialogue option: hovering draws a blue row of underscores under
 * it, and pressing records its id and forwards the press to a next button. On press it walks up
 * the hierarchy to the nearest "NpcTalk" ancestor, then searches that ancestor's "b" child for a
 * "BtNext" button.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

namespace HotFix_Project
{
    public class TextButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        public ObscuredString buttonId;
        private Text text;

        private void Start()
        {
            text = GetComponent<Text>();
            // Overflow keeps the label on one line, so the preferredWidth used to size the
            // underline is the full single-line width.
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // The id is set on the static NpcHandler.buttonId before the forwarded press runs.
            NpcHandler.buttonId = buttonId;
            Transform parent = transform.parent;
            // At most 20 ancestors are checked; if none has a name starting with "NpcTalk", the
            // loop ends and a warning is logged.
            for (int i=0; i< 20; i++)
            {
                if (parent.name.StartsWith("NpcTalk"))
                {
                    Transform bNode = parent.Find("b");
                    for (int j=0, jCount=bNode.childCount; j < jCount; j++)
                    {
                        Transform child = bNode.GetChild(j);
                        if (child.name.Contains("BtNext"))
                        {
                            PeltaRen.ButtonEffect buttonEffect = child.GetComponent<PeltaRen.ButtonEffect>();
                            //BindButton的按下按钮事件回调用onClick.Invoke，所以无效，这里调用PointerDownAction回调
                            buttonEffect.PointerDownAction?.Invoke(eventData);
                            return;
                        }
                    }
                    // If the NpcTalk node has no child whose name contains "BtNext", the press is
                    // dropped without a warning.
                    return;
                }
                parent = parent.parent;
            }
            Debug.LogWarning("无法获取NpcTalk系列节点");
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            CreatUnderLine(text);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            RemoveUnderLine(text);
        }

        private void RemoveUnderLine(Text targetText)
        {
            if (targetText == null) { return; }
            Transform textTransform = targetText.transform;
            if (textTransform.childCount <= 0) { return; }
            // Every child of the text is destroyed, not only underlines; Destroy is deferred to
            // the end of the frame, so childCount and the indices stay valid during the loop.
            for (int i=0, childCount= textTransform.childCount; i < childCount; i++)
            {
                Destroy(textTransform.GetChild(i).gameObject);
            }
        }

        private void CreatUnderLine(Text targetText)
        {
            if (targetText == null) { return; }
            Text underline = GyUtils.Instance.LoadTextMeshProUGUINode(targetText.transform, null);
            underline.horizontalOverflow = HorizontalWrapMode.Overflow;
            underline.transform.SetParent(targetText.transform);

            RectTransform underlineRect = underline.rectTransform;
            underlineRect.eulerAngles = Vector3.zero;
            underlineRect.anchoredPosition3D = Vector3.zero;
            underlineRect.anchorMax = Vector2.one;
            underlineRect.anchorMin = Vector2.zero;
            underlineRect.offsetMax = Vector2.zero;
            underlineRect.offsetMin = Vector2.zero;
            underlineRect.transform.localScale = Vector3.one;
            underline.text = "_";
            underline.color = Color.blue;
            underline.alignment = TextAnchor.LowerCenter;

            float underlineWidth = underline.preferredWidth;
            // Counts how many underscores span the label: a label 100 wide with an underscore 7
            // wide gives 14, and since the text already holds one, the row ends with 15.
            int underlineCount = Mathf.RoundToInt(targetText.preferredWidth / underlineWidth);
            for (int i=0; i<underlineCount; i++)
            {
                underline.text += "_";
            }
        }
    }
}
