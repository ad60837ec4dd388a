/*
 * Lets the player rearrange the on-screen touch controls of the selected character. Each press on
 * this object toggles edit mode, which is read from the start or stop prefix of its label.
 * Entering shows the slider panel, disables the joystick and right-bottom buttons, and gives them
 * event triggers so a press selects one, a drag moves it and the drag end saves its position;
 * leaving undoes this. Positions and scales go to an INI section named _TCKCanvas_ plus the
 * character uid, which reset, upload and delete read or clear. Custom button definitions live in
 * CharacterLoader.mobileKeyboard and the local cache.
 */
using System.Collections.Generic;
using PeltaRen;
using TouchControlsKit;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

#pragma warning disable CS0109

namespace HotFix_Project
{
    internal class CustomUI : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// 自定义按钮的名字
        /// </summary>
        private Text customUIButtonName;
        private Transform customUISliderPanel;
        private Text sliderLabel;
        private Slider customUISlider;
        /// <summary>
        /// Pointer position of the previous drag event, so each drag step moves the control only by
        /// the change since then.
        /// </summary>
        private Vector2 prevPosition;
        /// <summary>
        /// Control picked in edit mode; it is null until a press selects one and is reset when edit
        /// mode ends, so the slider and delete action do nothing then.
        /// </summary>
        private GameObject selectedObject;

        /// <summary>
        /// Finds the slider panel's label, slider and buttons by fixed child names and attaches
        /// each handler once, since Start runs a single time per component.
        /// </summary>
        void Start()
        {
            customUIButtonName = transform.Find("Text").GetComponent<Text>();
            customUISliderPanel = transform.parent.parent.Find("CustomUISliderPanel");
            sliderLabel = customUISliderPanel.Find("SliderLabel").GetComponent<Text>();
            customUISlider = customUISliderPanel.Find("CustomUISlider").GetComponent<Slider>();
            //增加滑动条事件监听
            customUISlider.onValueChanged.AddListener(OnValueChanged);
            //增加重置按钮
            customUISliderPanel.Find("ResetButton").GetComponent<Button>().onClick.AddListener(OnReset);
            //增加上传按钮
            customUISliderPanel.Find("UploadBtn").GetComponent<Button>().onClick.AddListener(UploadBtn);
            //增加下载按钮
            customUISliderPanel.Find("DownloadBtn").GetComponent<Button>().onClick.AddListener(DownloadBtn);
            //增加创建自定义按钮
            customUISliderPanel.Find("NewCustomBtn").GetComponent<Button>().onClick.AddListener(NewCustomBtn);
            //增加删除自定义按钮
            customUISliderPanel.Find("DeleteCustomBtn").GetComponent<Button>().onClick.AddListener(DeleteCustomBtn);

            GyUtils.S2T(customUISliderPanel);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // The label is the only record of the mode: a start prefix means editing is off, so
            // this press turns it on and swaps the prefix.
            if (customUIButtonName.text.StartsWith("开始"))
            {
                //将按钮名字改为停止
                customUIButtonName.text = customUIButtonName.text.Replace("开始", "停止");
                customUISliderPanel.gameObject.SetActive(true);
                //禁用虚拟摇杆和按键
                Transform keyboard = transform.parent.parent;

                //禁用左下的虚拟摇杆
                TCKJoystick tckJoystick = keyboard.Find("Joystick").GetComponent<TCKJoystick>();
                // Disabled controls stop acting as input, but the event triggers added next still
                // receive presses and drags on them, which is what lets them be edited.
                tckJoystick.enabled = false;
                AddEventTriggerEvent(tckJoystick);
                //禁用右下的角色按钮
                var tckButtons = keyboard.Find("RightBottomPanel").GetComponentsInChildren<TCKButton>();
                foreach (var tckButton in tckButtons)
                {
                    tckButton.enabled = false;
                    AddEventTriggerEvent(tckButton);
                }
            }
            else
            {
                // Dropping the selection makes slider changes ignored until a control is picked in
                // a later edit session.
                selectedObject = null;
                //将按钮名字改为开始
                customUIButtonName.text = customUIButtonName.text.Replace("停止", "开始");
                customUISliderPanel.gameObject.SetActive(false);

                Transform keyboard = transform.parent.parent;

                {
                    //打开左下的虚拟摇杆
                    TCKJoystick tckJoystick = keyboard.Find("Joystick").GetComponent<TCKJoystick>();
                    tckJoystick.enabled = true;
                    RemoveEventTriggerEvent(tckJoystick);
                    //打开右下的角色按钮
                    var tckButtons = keyboard.Find("RightBottomPanel").GetComponentsInChildren<TCKButton>();
                    foreach (var tckButton in tckButtons)
                    {
                        tckButton.enabled = true;
                        RemoveEventTriggerEvent(tckButton);
                    }
                }
            }
        }

        /// <summary>
        /// Both helpers work on the EventTrigger component. This one adds press, begin drag, drag
        /// and end drag handlers through GyUtils, and RemoveEventTriggerEvent destroys the
        /// component, which drops all four handlers at once.
        /// </summary>
        private void AddEventTriggerEvent(Component component)
        {
            GyUtils.AddEventTriggerEvent(component, EventTriggerType.PointerDown, OnDown);
            GyUtils.AddEventTriggerEvent(component, EventTriggerType.BeginDrag, OnBeginDrag);
            GyUtils.AddEventTriggerEvent(component, EventTriggerType.Drag, OnDrag);
            GyUtils.AddEventTriggerEvent(component, EventTriggerType.EndDrag, OnEndDrag);
        }
        private void RemoveEventTriggerEvent(Component component)
        {
            UnityEngine.Object.Destroy(component.GetComponent<EventTrigger>());
        }

        /// <summary>
        /// Clears the highlight of the previous selection, hiding a joystick's touch zone or
        /// dimming a button to alpha 165/255. It then selects the joystick or button found above
        /// the hit object, so a press on a child graphic still finds its control.
        /// </summary>
        private void OnDown(BaseEventData eventData)
        {
            var pointerEventData = eventData as PointerEventData;
            if (null != selectedObject)
            {
                var rect = selectedObject.GetComponent<TCKJoystick>();
                if (null != rect)
                {
                    rect.ShowTouchZone = false;
                }
                else
                {
                    var selectedButton = selectedObject.GetComponent<TCKButton>();
                    if (null != selectedButton)
                    {
                        selectedButton.GetComponent<Image>().color = new Color(1, 1, 1, 165 / 255f);
                    }
                }
            }
            // The joystick is checked first and returns early, so it wins when both a joystick and
            // a button are above the hit object.
            var joystick = pointerEventData.pointerCurrentRaycast.gameObject.GetComponentInParent<TCKJoystick>();
            if (null != joystick)
            {
                selectedObject = joystick.gameObject;
                joystick.ShowTouchZone = true;
                sliderLabel.text = joystick.name;
                sliderLabel.fontSize = 12;
                // selectedObject is already the new control here, so if this changes the slider
                // value, the raised onValueChanged rewrites the same x scale for it.
                customUISlider.value = joystick.gameObject.transform.localScale.x;
                return;
            }
            var button = pointerEventData.pointerCurrentRaycast.gameObject.GetComponentInParent<TCKButton>();
            if (null != button)
            {
                selectedObject = button.gameObject;
                // Opaque white marks the selected button; the 165/255 alpha above restores it when
                // another control is picked.
                button.GetComponent<Image>().color = Color.white;
                sliderLabel.text = button.name;
                sliderLabel.fontSize = 12;
                customUISlider.value = button.gameObject.transform.localScale.x;
            }
        }
        private void OnBeginDrag(BaseEventData eventData)
        {
            var pointerEventData = eventData as PointerEventData;
            prevPosition = pointerEventData.position;
        }
        private void OnDrag(BaseEventData eventData)
        {
            var pointerEventData = eventData as PointerEventData;
            var currentPosition = pointerEventData.position;
            var delta = currentPosition - prevPosition;
            // The dragged object moves by the pointer delta, and prevPosition then advances so the
            // same movement is not applied again on the next event.
            pointerEventData.pointerDrag.transform.Translate(delta);
            prevPosition = currentPosition;
        }
        /// <summary>
        /// Saves the dropped control's anchoredPosition as name_x and name_y in the character's
        /// section. The int cast truncates toward zero, so (120.7, -35.2) is stored as 120 and -35.
        /// </summary>
        private void OnEndDrag(BaseEventData eventData)
        {
            var pointerEventData = eventData as PointerEventData;
            var gameObject = pointerEventData.pointerDrag;
            var mousePosition = (gameObject.transform as RectTransform).anchoredPosition;
            IniFile.ReadOrWrite((INIParser f) => {
                var gameObjectName = gameObject.name;
                f.WriteValue("_TCKCanvas_" + GlobalCache.SelectedCharacterUid, gameObjectName + "_x", (int)mousePosition.x);
                f.WriteValue("_TCKCanvas_" + GlobalCache.SelectedCharacterUid, gameObjectName + "_y", (int)mousePosition.y);
            });
        }
        /// <summary>
        /// After confirmation, deletes the character's whole INI section and its cached
        /// mobileKeyboard entry. The controls on screen are not moved here, which is why the
        /// message asks for a restart.
        /// </summary>
        private void OnReset()
        {
            GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T("确定将全部按键恢复初始默认界面吗?"), (PointerEventData yes) => {
                IniFile.ReadOrWrite((INIParser f) => {
                    f.SectionDelete("_TCKCanvas_" + GlobalCache.SelectedCharacterUid);
                });
                GyUtils.DeleteCacheDataFromLocal("mobileKeyboard" + GlobalCache.SelectedCharacterUid);
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("操作成功, 重启游戏后生效"), null);
            }, null);
        }

        //滑动条响应
        private void OnValueChanged(float scale)
        {
            // A slider move with nothing selected is ignored. Otherwise x and y get the same
            // scale, z stays 1, and the value is saved as a double under name_scale.
            if (null == selectedObject)
            {
                return;
            }
            selectedObject.transform.localScale = new Vector3(scale, scale, 1);
            IniFile.ReadOrWrite((INIParser f) => {
                var gameObjectName = selectedObject.name;
                f.WriteValue("_TCKCanvas_" + GlobalCache.SelectedCharacterUid, gameObjectName + "_scale", (double)scale);
            });
        }

        //上传响应
        private void UploadBtn()
        {
            // After confirmation, builds a CUSTOM_UI_UPLOAD message from the character's INI
            // section in this order: command, server open time, the joystick's entry, a
            // signed-byte count of right-bottom buttons, one entry per button, then the
            // mobileKeyboard map. Each entry is a bool for whether name_x exists, followed by the
            // x and y keys with ints, then a bool for whether name_scale exists, followed by that
            // key with a float.
            GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T("确定上传方案吗?"), (PointerEventData yes) => {
                IniFile.ReadOrWrite((INIParser f) => {
                    var customUI = GameObject.Find("TCK/_TCKCanvas").transform.Find("Panel");
                    var gameObjectName = "_TCKCanvas_" + GlobalCache.SelectedCharacterUid;

                    DataOutputStream dataOutputStream = new DataOutputStream();
                    dataOutputStream.WriteShort(ChannelCommandConstants.CUSTOM_UI_UPLOAD);
                    dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());

                    var keyName = customUI.Find("Joystick").GetComponent<TCKJoystick>().name;

                    var exists = f.IsKeyExists(gameObjectName, keyName + "_x");
                    dataOutputStream.WriteBool(exists);
                    if (exists)
                    {
                        // Only name_x is checked; name_y is read with default 0, and OnEndDrag
                        // always writes the two together.
                        var x = f.ReadValue(gameObjectName, keyName + "_x", 0);
                        var y = f.ReadValue(gameObjectName, keyName + "_y", 0);
                        dataOutputStream.WriteUTF(keyName + "_x");
                        dataOutputStream.WriteInt(x);
                        dataOutputStream.WriteUTF(keyName + "_y");
                        dataOutputStream.WriteInt(y);
                    }

                    exists = f.IsKeyExists(gameObjectName, keyName + "_scale");
                    dataOutputStream.WriteBool(exists);
                    if (exists)
                    {
                        // The scale is stored in the file as a double and narrowed to float for
                        // the message.
                        var scale = (float)f.ReadValue(gameObjectName, keyName + "_scale", 0d);
                        dataOutputStream.WriteUTF(keyName + "_scale");
                        dataOutputStream.WriteFloat(scale);
                    }

                    var buttons = customUI.Find("RightBottomPanel").GetComponentsInChildren<TCKButton>();
                    // The button count goes out as a signed byte, which holds values up to 127.
                    dataOutputStream.WriteSByte((sbyte)buttons.Length);
                    foreach (TCKButton button in buttons)
                    {
                        keyName = button.name;

                        exists = f.IsKeyExists(gameObjectName, keyName + "_x");
                        dataOutputStream.WriteBool(exists);
                        if (exists)
                        {
                            var x = f.ReadValue(gameObjectName, keyName + "_x", 0);
                            var y = f.ReadValue(gameObjectName, keyName + "_y", 0);
                            dataOutputStream.WriteUTF(keyName + "_x");
                            dataOutputStream.WriteInt(x);
                            dataOutputStream.WriteUTF(keyName + "_y");
                            dataOutputStream.WriteInt(y);
                        }

                        exists = f.IsKeyExists(gameObjectName, keyName + "_scale");
                        dataOutputStream.WriteBool(exists);
                        if (exists)
                        {
                            var scale = (float)f.ReadValue(gameObjectName, keyName + "_scale", 0d);
                            dataOutputStream.WriteUTF(keyName + "_scale");
                            dataOutputStream.WriteFloat(scale);
                        }
                    }

                    Dictionary<string, string> temp = new Dictionary<string, string>();
                    // Each KeyboardBean is sent in its ToString form, the same form saved to the
                    // local cache when buttons are created or deleted. The map is written as a
                    // signed-byte count followed by key and value strings.
                    foreach (var kv in CharacterLoader.mobileKeyboard)
                    {
                        temp[kv.Key] = kv.Value.ToString();
                    }

                    bool notnull = temp != null;
                    dataOutputStream.WriteBool(notnull);
                    if (notnull)
                    {
                        dataOutputStream.WriteSByte((sbyte)temp.Count);
                        foreach (var kv in temp)
                        {
                            dataOutputStream.WriteUTF(kv.Key);
                            dataOutputStream.WriteUTF(kv.Value);
                        }
                    }

                    WebSocketChannelClient.Send(dataOutputStream);
                });
            }, null);
        }

        //下载响应
        private void DownloadBtn()
        {
            // After confirmation, this only sends the CUSTOM_UI_DOWNLOAD request with the server
            // open time and shows a downloading notice; the reply is not handled here.
            GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T("确定从云端下载方案吗?"), (PointerEventData yes) =>
            {
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.CUSTOM_UI_DOWNLOAD);
                dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dataOutputStream);
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("下载中..."), null);
            }, null);
        }

        //创建自定义按钮
        private void NewCustomBtn()
        {
            // Clones the child named temp under the right-bottom panel and names the copy
            // CustomBtn_ plus a generated id. That name becomes its TCKButton identifier and its
            // mobileKeyboard key, with an empty type 0 KeyboardBean. The method then saves the
            // whole map to the local cache and gives the copy edit triggers so it can be dragged
            // straight away.
            var rightBottomPanel = GameObject.Find("/TCK/_TCKCanvas/Panel/RightBottomPanel");
            var temp = rightBottomPanel.transform.Find("temp");
            var newInstance = GyUtils.Instance.InstantiateGameObject(temp.gameObject, rightBottomPanel);
            newInstance.name = string.Format("CustomBtn_{0}", GyUtils.GuidToLongID());
            newInstance.GetComponent<TCKButton>().identifier = newInstance.name;
            newInstance.SetActive(true);
            AddEventTriggerEvent(newInstance.transform);
            var keyboardBean = new KeyboardBean()
            {
                keyName = newInstance.name,
                keyContent = "",
                keyType = 0
            };
            CharacterLoader.mobileKeyboard[newInstance.name] = keyboardBean;

            Dictionary<string, string> temp2 = new Dictionary<string, string>();
            foreach (var kv in CharacterLoader.mobileKeyboard)
            {
                temp2[kv.Key] = kv.Value.ToString();
            }
            GyUtils.SaveCacheDataToLocal("mobileKeyboard" + GlobalCache.SelectedCharacterUid, temp2);
            //禁用并再次启用，使新创建的控件有效
            TCKInput.SetActive(false);
            TCKInput.SetActive(true);
        }

        //删除自定义按钮
        private void DeleteCustomBtn()
        {
            // Deletion needs a selected control whose name starts with CustomBtn_, so only buttons
            // made by NewCustomBtn can be removed; the joystick and built-in buttons are refused
            // with a message.
            if (null == selectedObject)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请选择一个自定义按钮"), null);
                return;
            }
            var btnName = selectedObject.name;
            if (!btnName.StartsWith("CustomBtn_"))
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("只能删除创建的自定义按钮"), null);
                return;
            }
            // On confirmation, removes the button's _x, _y and _scale keys, its mobileKeyboard
            // entry and cached copy, and then the object itself.
            GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T("确定删除吗?"), (PointerEventData yes) => {
                IniFile.ReadOrWrite((INIParser f) => {
                    f.KeyDelete("_TCKCanvas_" + GlobalCache.SelectedCharacterUid, btnName + "_x");
                    f.KeyDelete("_TCKCanvas_" + GlobalCache.SelectedCharacterUid, btnName + "_y");
                    f.KeyDelete("_TCKCanvas_" + GlobalCache.SelectedCharacterUid, btnName + "_scale");
                });
                CharacterLoader.mobileKeyboard.Remove(selectedObject.name);

                Dictionary<string, string> temp2 = new Dictionary<string, string>();
                foreach (var kv in CharacterLoader.mobileKeyboard)
                {
                    temp2[kv.Key] = kv.Value.ToString();
                }
                GyUtils.SaveCacheDataToLocal("mobileKeyboard" + GlobalCache.SelectedCharacterUid, temp2);
                // DestroyImmediate removes the object now rather than at the end of the frame, so
                // the TCKInput restart below no longer sees it.
                UnityEngine.Object.DestroyImmediate(selectedObject);
                //禁用并再次启用，使新创建的控件有效
                TCKInput.SetActive(false);
                TCKInput.SetActive(true);
            }, null);
        }
    }
}
