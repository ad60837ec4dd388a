/*
 * Shows alert boxes built from prefabs loaded by name. Each box is placed last under UICanvas,
 * centered, and its text is parsed for color and id codes. Every button gets a listener that
 * destroys the box first and then runs the caller's callback. The input variant reads the field's
 * text before destroying the box. Each method returns the box's ConfirmImp as a handle.
 */
using System;
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace HotFix_Project
{
    /// <summary>
    /// GyUtils: 提示框. 布局 Assets/Resources/Prefabs/UI/{名字}.prefab(启动时热更资源包还没加载),
    /// 根节点同名, 子节点 "Text" 显示内容, 按钮 "BtOk" / "BtYes" / "BtNo" / "BtCancel", 输入框 "InputField"
    /// </summary>
    public partial class GyUtils
    {
        private const string ALERT_PREFAB_PATH = "Assets/Resources/Prefabs/UI/";

        /// <summary>在 UICanvas(没有时在根)上显示提示框, 设置内容(颜色和道具名等代码经 ParseAllTextColorAndId 解析)</summary>
        private ConfirmImp ShowAlert(string alertName, string text)
        {
            GameObject prefab = LoadPrefab(ALERT_PREFAB_PATH + alertName + ".prefab");
            GameObject uiCanvas = GameObject.Find("UICanvas");
            GameObject alert = InstantiateGameObject(prefab, null == uiCanvas ? null : uiCanvas.transform);
            // As the last sibling, the box draws on top of the canvas's other children.
            alert.transform.SetAsLastSibling();
            RectTransformCenter(alert);
            alert.transform.Find("Text").GetComponent<Text>().text = ParseAllTextColorAndId(text);
            return alert.GetComponent<ConfirmImp>();
        }

        /// <summary>点击按钮: 关闭提示框, 再执行回调</summary>
        private static void OnAlertButton(ConfirmImp confirmImp, string buttonName, Action<PointerEventData> callback)
        {
            Button button = confirmImp.transform.Find(buttonName).GetComponent<Button>();
            // A null callback still closes the box.
            button.onClick.AddListener(() =>
            {
                CloseAlert(confirmImp);
                // The callback gets a new PointerEventData for the current EventSystem, not the
                // click's own event data.
                callback?.Invoke(new PointerEventData(EventSystem.current));
            });
        }

        private static void CloseAlert(ConfirmImp confirmImp)
        {
            // Deactivated first so it vanishes at once, since Destroy only takes effect at the end
            // of the frame.
            confirmImp.gameObject.SetActive(false);
            Object.Destroy(confirmImp.gameObject);
        }

        /// <summary>蓝色确定框</summary>
        public ConfirmImp AlertBlueOK(string text, Action<PointerEventData> ok = null)
        {
            ConfirmImp confirmImp = ShowAlert("AlertBlueOK", text);
            OnAlertButton(confirmImp, "BtOk", ok);
            return confirmImp;
        }

        /// <summary>错误提示框</summary>
        public ConfirmImp AlertError(string text, Action<PointerEventData> ok = null)
        {
            ConfirmImp confirmImp = ShowAlert("AlertError", text);
            OnAlertButton(confirmImp, "BtOk", ok);
            return confirmImp;
        }

        /// <summary>蓝色是/否框</summary>
        public ConfirmImp AlertBlueConfirm(string text, Action<PointerEventData> yes, Action<PointerEventData> no = null)
        {
            ConfirmImp confirmImp = ShowAlert("AlertBlueConfirm", text);
            OnAlertButton(confirmImp, "BtYes", yes);
            OnAlertButton(confirmImp, "BtNo", no);
            return confirmImp;
        }

        /// <summary>是/否框</summary>
        public ConfirmImp AlertConfirm(string text, Action<PointerEventData> yes, Action<PointerEventData> no)
        {
            ConfirmImp confirmImp = ShowAlert("AlertConfirm", text);
            OnAlertButton(confirmImp, "BtYes", yes);
            OnAlertButton(confirmImp, "BtNo", no);
            return confirmImp;
        }

        /// <summary>蓝色输入框: 确定时回调输入内容</summary>
        public ConfirmImp AlertBlueInput(string title, Action<string> ok, Action<PointerEventData> cancel = null, string defaultText = null)
        {
            ConfirmImp confirmImp = ShowAlert("AlertBlueInput", title);
            InputField inputField = confirmImp.transform.Find("InputField").GetComponent<InputField>();
            // A null default gives an empty field.
            inputField.text = defaultText ?? "";
            confirmImp.transform.Find("BtOk").GetComponent<Button>().onClick.AddListener(() =>
            {
                // The text is captured before the box is destroyed, so ok receives the typed
                // value.
                string input = inputField.text;
                CloseAlert(confirmImp);
                ok?.Invoke(input);
            });
            OnAlertButton(confirmImp, "BtCancel", cancel);
            return confirmImp;
        }
    }
}
