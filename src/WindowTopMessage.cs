/*
 * Shows short colored messages near the top of the window. Start renames its object, moves it to
 * the parent's center and 50 units up, removes its Image, and creates a Panel whose layout stacks
 * text children from the bottom center; that Panel is stored in the static messageBox.
 * ShowWindowTopMessage reuses an idle text child, recycles the oldest once five exist, or creates
 * a new one, then schedules it to hide after three seconds. Calls made before any instance has
 * started are dropped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PeltaRen;


namespace HotFix_Project
{
    /**
     * 窗口上方的提示文字，和右上角的系统公告（GmBroadCastEffect）不一样
     */
    class WindowTopMessage : MonoBehaviour
    {
        /// <summary>
        /// Maps a text object's instance id to its pending hide coroutine, so showing the same text
        /// again restarts its timer instead of letting the earlier one hide it.
        /// </summary>
        static Dictionary<int, Coroutine> map = new Dictionary<int, Coroutine>();
        static public GameObject messageBox;

        void Start()
        {
            var sourceObj = gameObject;
            gameObject.name = "WindowTopMessage";
            var rootRectTransform = transform as RectTransform;
            rootRectTransform.SetAsFirstSibling();
            rootRectTransform.position = rootRectTransform.parent.position; //坐标移动到父级的中间
            rootRectTransform.sizeDelta = Vector2.zero;
            rootRectTransform.anchoredPosition = new Vector2(0, 50); //微向上浮动
            Destroy(rootRectTransform.GetComponent<Image>());
            LoadMessageBox(sourceObj);
        }

        private void LoadMessageBox(GameObject parent)
        {
            messageBox = GyUtils.Instance.LoadNodeNotImage(parent, "Panel");
            var messageBoxRtf = messageBox.transform as RectTransform;
            messageBoxRtf.anchorMin = new Vector2(0.5f, 0.5f);
            messageBoxRtf.anchorMax = new Vector2(0.5f, 0.5f);
            // With a bottom-center pivot and preferred-size fitting, the box grows upward as lines
            // are added.
            messageBoxRtf.pivot = new Vector2(0.5f, 0);
            messageBoxRtf.position = messageBoxRtf.parent.position;
            messageBoxRtf.sizeDelta = Vector2.zero;
            messageBoxRtf.anchoredPosition = Vector2.zero;

            ContentSizeFitter contentSizeFitter = messageBox.AddComponent<ContentSizeFitter>();
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            VerticalLayoutGroup verticalLayoutGroup = messageBox.AddComponent<VerticalLayoutGroup>();
            verticalLayoutGroup.childAlignment = TextAnchor.LowerCenter;
            verticalLayoutGroup.childForceExpandWidth = false;
            verticalLayoutGroup.childForceExpandHeight = false;
        }

        static public void ShowWindowTopMessage(string msg, Color color)
        {
            if (null == messageBox)
            {
                return;
            }
            msg = GyUtils.Instance.ParseAllTextColorAndId(msg, null);
            //速度优化，通过名字取得还停用着的对象，优先使用
            Transform idleTrans = messageBox.transform.Find("Idle");
            Text textMeshProUGUI;
            // Idle texts are found by name: the hide callback renames a text to Idle and shrinks
            // it to zero scale, and reuse renames it back to Text.
            if (null == idleTrans)
            {
                //当用户多次调用时，最多为5个SysMsg用于显示，第6次利用第一个位置的SysMsg
                if (messageBox.transform.childCount >= 5)
                {
                    // With five or more children and none idle, child 0 is the one shown longest
                    // ago, because each shown text moves to the end.
                    textMeshProUGUI = messageBox.transform.GetChild(0).GetComponent<Text>();
                }
                else
                {
                    //新建SysMsg
                    textMeshProUGUI = CreateTextMeshPro(messageBox);
                }
            }
            else
            {
                textMeshProUGUI = idleTrans.GetComponent<Text>();
                textMeshProUGUI.name = "Text";
            }
            RectTransform textMeshProUGUIRtf = textMeshProUGUI.transform as RectTransform;
            textMeshProUGUIRtf.SetAsLastSibling(); //移动到队尾，使得后显示的文字覆盖在上面
            // Hidden texts stay in the layout at zero scale, so scale one makes this one visible
            // again.
            textMeshProUGUIRtf.localScale = Vector3.one; //开始显示
            textMeshProUGUI.fontSize = 18;
            textMeshProUGUI.text = msg;
            textMeshProUGUI.color = color;
            int instanceId = textMeshProUGUI.GetInstanceID();
            if (map.TryGetValue(instanceId, out Coroutine autoCoroutine))
            {
                PeltaRen.GyUtils.Instance.StopCoroutine(autoCoroutine);
            }
            // Example: a message shown at t = 0 hides at 3; showing the same text again at t = 2
            // stops that timer and hides it at 5.
            map[instanceId] = GyUtils.Instance.StartDelayExecute(() =>
            {
                if (null == textMeshProUGUI)
                {
                    return;
                }
                textMeshProUGUI.name = "Idle";
                (textMeshProUGUI.transform as RectTransform).localScale = Vector3.zero;
                map.Remove(instanceId);
            }, 3.0f);
        }

        static private Text CreateTextMeshPro(GameObject parent)
        {
            // New texts are built from the default UI text control and aligned to upper center;
            // their size is left to the layout group.
            GameObject go = DefaultControls.CreateText(new DefaultControls.Resources());
            var rootNcRectTransform = go.transform as RectTransform;
            rootNcRectTransform.SetParent(parent.transform);
            rootNcRectTransform.position = new Vector3(0, 0, rootNcRectTransform.parent.position.z);
            Text textMeshProUGUI = go.GetComponent<Text>();
            textMeshProUGUI.alignment = TextAnchor.UpperCenter;
            return textMeshProUGUI;
        }

    }
}
