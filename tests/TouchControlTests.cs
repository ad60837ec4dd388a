/*
 * Exercises the touch-control layout editor, the upload and download of a layout, and the fold
 * button. EnterTouchControls builds the touch canvas under TCK, attaches CustomUI and
 * FoldShortcut, and empties CharacterLoader.mobileKeyboard. Positions and scales are kept in the
 * ini file under a section named after my uid, and Ini reads them back through
 * IniFile.ReadOrWrite. Confirm answers yes to the confirm alert that both upload and download
 * raise.
 */
using HotFix_Project;
using TouchControlsKit;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using IniFile = PeltaRen.IniFile;

namespace Tests
{
    public class TouchControlTests : ItemsTest
    {
        /// <summary>
        /// This per-character ini section holds Skill_1_x, Skill_1_y, Skill_1_scale and the
        /// Joystick keys that the tests read back.
        /// </summary>
        private const string Section = "_TCKCanvas_" + MyUid;
        private const string Panel = "TCK/_TCKCanvas/Panel/";

        /// <summary>The touch controls as MapLoader.LoadUI puts them under /TCK: the layout editor and the fold button wired.</summary>
        private void EnterTouchControls()
        {
            Enter("UICanvas | Canvas\nUICanvas/CharUI\nTCK");
            // The keyboard is emptied so that the one custom key made in the editor test is the
            // only entry Assert.Single finds.
            CharacterLoader.mobileKeyboard.Clear();
            var tCKCanvas = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/_TCKCanvas.prefab"), GameObject.Find("TCK").transform);
            tCKCanvas.name = "_TCKCanvas";
            tCKCanvas.transform.Find("Panel/Shortcut/CustomUI").gameObject.AddComponent<CustomUI>();
            tCKCanvas.transform.Find("Panel/FoldShortcut").gameObject.AddComponent<FoldShortcut>();
            tCKCanvas.transform.Find("Panel/bg").gameObject.SetActive(false);
            EngineLoop.Step();
        }

        private static GameObject Confirm()
        {
            GameObject confirm = Alert("AlertBlueConfirm");
            // The Yes button's onClick is invoked directly rather than through a pointer event.
            confirm.transform.Find("BtYes").GetComponent<Button>().onClick.Invoke();
            return confirm;
        }

        private static T Ini<T>(System.Func<INIParser, T> read)
        {
            // ReadOrWrite takes a callback, so the result is captured in a local, which stays
            // default if the callback does not run.
            T value = default;
            IniFile.ReadOrWrite(ini => value = read(ini));
            return value;
        }

        [Fact]
        public void LayoutEditorMovesScalesAndUploadsTheKeys()
        {
            EnterTouchControls();
            GameObject skill = GameObject.Find(Panel + "RightBottomPanel/Skill_1");

            // start editing: the stick and keys stop working and can be picked
            PointerDown(GameObject.Find(Panel + "Shortcut/CustomUI"));
            Assert.Equal("停止自定义", TextOf(Panel + "Shortcut/CustomUI/Text").text);
            Assert.True(GameObject.Find(Panel + "CustomUISliderPanel") != null);
            Assert.False(GameObject.Find(Panel + "Joystick").GetComponent<TCKJoystick>().enabled);

            // The pointer event names the key as its raycast target, and afterwards the slider
            // label shows Skill_1.
            var pick = new PointerEventData(EventSystem.current) { pointerCurrentRaycast = new RaycastResult { gameObject = skill } };
            ExecuteEvents.Execute(skill, pick, ExecuteEvents.pointerDownHandler);
            Assert.Equal("Skill_1", TextOf(Panel + "CustomUISliderPanel/SliderLabel").text);

            // the slider scales the picked key; a drag moves it; both are kept for my character
            GameObject.Find(Panel + "CustomUISliderPanel/CustomUISlider").GetComponent<Slider>().value = 1.5f;
            Assert.Equal(1.5f, skill.transform.localScale.x);
            // The scale is stored at once and reads back as the double 1.5.
            Assert.Equal(1.5, Ini(ini => ini.ReadValue(Section, "Skill_1_scale", 0d)));
            // Traced: the drag moves from (0, 0) to (30, 40) and leaves the key at
            // anchoredPosition (330, -30), which is also what Skill_1_x and Skill_1_y hold.
            var drag = new PointerEventData(EventSystem.current) { pointerDrag = skill, position = new Vector2(0, 0) };
            ExecuteEvents.Execute(skill, drag, ExecuteEvents.beginDragHandler);
            drag.position = new Vector2(30, 40);
            ExecuteEvents.Execute(skill, drag, ExecuteEvents.dragHandler);
            ExecuteEvents.Execute(skill, drag, ExecuteEvents.endDragHandler);
            Assert.Equal(new Vector2(330, -30), ((RectTransform)skill.transform).anchoredPosition);
            Assert.Equal(330, Ini(ini => ini.ReadValue(Section, "Skill_1_x", 0)));
            Assert.Equal(-30, Ini(ini => ini.ReadValue(Section, "Skill_1_y", 0)));

            // a custom key is made from the template and kept on this device; only such keys can be deleted
            Click(Panel + "CustomUISliderPanel/NewCustomBtn");
            Assert.Single(CharacterLoader.mobileKeyboard);
            Assert.StartsWith("CustomBtn_", Assert.Single(CharacterLoader.mobileKeyboard).Key);
            // Skill_1 is still the picked key, and deleting it is refused because it was not made
            // in the editor.
            Click(Panel + "CustomUISliderPanel/DeleteCustomBtn");
            GameObject refused = Alert("AlertBlueOK");
            Assert.Equal("只能删除创建的自定义按钮", refused.transform.Find("Text").GetComponent<Text>().text);
            refused.transform.Find("BtOk").GetComponent<Button>().onClick.Invoke();

            // upload: the stick and each key ([has position, x, y] [has scale, scale]), then the custom keys
            Click(Panel + "CustomUISliderPanel/UploadBtn");
            Confirm();
            // The body starts with a long that is skipped, then two false flags for the joystick
            // and a count of 5. Each key then has a position flag, followed by its name-value
            // pairs when set, and a scale flag with its pair. Attack and Jump have neither, while
            // Skill_1 has both.
            var upload = Expect(356).Body();
            upload.ReadLong();
            Assert.False(upload.ReadBool());
            Assert.False(upload.ReadBool());
            Assert.Equal(5, upload.ReadSByte()); // Attack, Jump, Skill_1, Skill_2 and the custom key
            for (int i = 0; i < 2; i++)
            {
                Assert.False(upload.ReadBool());
                Assert.False(upload.ReadBool());
            }
            Assert.True(upload.ReadBool());
            Assert.Equal("Skill_1_x", upload.ReadUTF());
            Assert.Equal(330, upload.ReadInt());
            Assert.Equal("Skill_1_y", upload.ReadUTF());
            Assert.Equal(-30, upload.ReadInt());
            Assert.True(upload.ReadBool());
            Assert.Equal("Skill_1_scale", upload.ReadUTF());
            Assert.Equal(1.5f, upload.ReadFloat());

            // stop editing: the keys work again
            PointerDown(GameObject.Find(Panel + "Shortcut/CustomUI"));
            Assert.Equal("开始自定义", TextOf(Panel + "Shortcut/CustomUI/Text").text);
            Assert.True(GameObject.Find(Panel + "Joystick").GetComponent<TCKJoystick>().enabled);
            AssertNoErrors();
        }

        [Fact]
        public void DownloadedLayoutReplacesTheKeptOne()
        {
            EnterTouchControls();
            // Skill_1_x is stored beforehand so the test can see whether the download removes it.
            IniFile.ReadOrWrite(ini => ini.WriteValue(Section, "Skill_1_x", 5));
            PointerDown(GameObject.Find(Panel + "Shortcut/CustomUI"));
            Click(Panel + "CustomUISliderPanel/DownloadBtn");
            Confirm();
            // Download first sends 357 and shows a waiting alert, which is dismissed before any
            // answer arrives.
            Expect(357);
            GameObject waiting = Alert("AlertBlueOK");
            Assert.Equal("下载中...", waiting.transform.Find("Text").GetComponent<Text>().text);
            waiting.transform.Find("BtOk").GetComponent<Button>().onClick.Invoke();
            EngineLoop.Step();

            // ←357 with nothing stored
            var none = Packet(357);
            // A single false flag means nothing is stored, and the client reports that in an
            // alert.
            none.WriteBool(false);
            Receive(none, () => GameObject.Find("UICanvas/AlertBlueOK/Text") != null && TextOf("UICanvas/AlertBlueOK/Text").text == "云端没有方案");
            GameObject.Find("UICanvas/AlertBlueOK/BtOk").GetComponent<Button>().onClick.Invoke();

            // ←357: the stick moved, no keys, one custom key
            var layout = Packet(357);
            // The layout body holds a has-data flag, then the joystick's position flag with
            // Joystick_x 10 and Joystick_y 20, no scale and zero keys. It ends with a custom-key
            // flag, a count of 1, and the key's name with its KeyboardBean text.
            layout.WriteBool(true);
            layout.WriteBool(true);
            layout.WriteUTF("Joystick_x");
            layout.WriteInt(10);
            layout.WriteUTF("Joystick_y");
            layout.WriteInt(20);
            layout.WriteBool(false);
            layout.WriteSByte(0);
            layout.WriteBool(true);
            layout.WriteSByte(1);
            layout.WriteUTF("CustomBtn_1");
            layout.WriteUTF(new PeltaRen.KeyboardBean { keyName = "CustomBtn_1", keyContent = "", keyType = 0 }.ToString());
            Receive(layout, () => Ini(ini => ini.ReadValue(Section, "Joystick_x", 0)) == 10);
            Assert.Equal(20, Ini(ini => ini.ReadValue(Section, "Joystick_y", 0)));
            // The earlier Skill_1_x is gone after the download, so the downloaded layout replaces
            // the section rather than adding to it.
            Assert.False(Ini(ini => ini.IsKeyExists(Section, "Skill_1_x")));
            // The custom key is saved in the local cache under "mobileKeyboard" plus my uid.
            var saved = (System.Collections.Generic.Dictionary<string, string>)GyUtils.LoadCacheDataFromLocal("mobileKeyboard" + MyUid);
            Assert.True(saved.ContainsKey("CustomBtn_1"));
            Assert.Equal("下载成功, 重启游戏后生效", Alert("AlertBlueOK").transform.Find("Text").GetComponent<Text>().text);
            AssertNoErrors();
        }

        [Fact]
        public void FoldHidesAndShowsTheShortcutBar()
        {
            EnterTouchControls();
            GameObject fold = GameObject.Find(Panel + "FoldShortcut");
            // Each pointer-down toggles the fold: the first moves Shortcut to y 32767 and relabels
            // the button, and the second brings it back to y 0.
            PointerDown(fold);
            Assert.Equal(32767, ((RectTransform)GameObject.Find(Panel + "Shortcut").transform).anchoredPosition.y);
            Assert.Equal("展开", TextOf(Panel + "FoldShortcut/Text").text);
            PointerDown(fold);
            Assert.Equal(0, ((RectTransform)GameObject.Find(Panel + "Shortcut").transform).anchoredPosition.y);
            Assert.Equal("折叠", TextOf(Panel + "FoldShortcut/Text").text);
            AssertNoErrors();
        }
    }
}
