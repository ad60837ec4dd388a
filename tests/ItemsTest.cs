using System;
using System.Collections.Generic;
using System.Linq;
using HotFix_Project;
using CharacterBean = PeltaRen.CharacterBean;
using GlobalCache = PeltaRen.GlobalCache;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The in-game UI the inventory, stat and panel jobs run in: the CharUI nodes a test names (built from layout lines, as the
    /// CharUI prefab would hold them), the channel socket, and my player (uid "1", at no map) with its data.
    /// </summary>
    public abstract class ItemsTest : GameTest
    {
        /// <summary>
        /// My player's uid. It is also the suffix of the pet ini key and of the local touch key
        /// cache.
        /// </summary>
        protected const string MyUid = "1";
        protected CharacterBean me;
        private readonly List<string> errors = new List<string>();

        protected ItemsTest()
        {
            // Subscribed before any setup so that errors from Enter count as well; removed in
            // Dispose.
            Application.logMessageReceived += OnLog;
        }

        private void OnLog(string message, string stack, LogType type)
        {
            // Only exceptions and errors are kept; warnings, asserts and plain logs are not.
            if (type == LogType.Exception || type == LogType.Error)
            {
                errors.Add(message);
            }
        }

        /// <summary>Resources loaded, my player made, the layout lines (paths from the scene root) built, the channel joined.</summary>
        protected void Enter(string layout = "UICanvas | Canvas\nUICanvas/CharUI")
        {
            LoadResources();
            GameObject player = GyUtils.Instance.CreatePlayer(MyUid);
            // The bean is added here and handed to the player's loader, so both hold the same
            // data.
            me = player.AddComponent<CharacterBean>();
            me.uid = MyUid;
            me.characterName = "me";
            me.level = 10;
            me.characterStatsBean.hp = me.characterStatsBean.maxHp = 100;
            me.characterStatsBean.mp = me.characterStatsBean.maxMp = 100;
            player.GetComponent<PeltaRen.CharacterLoader>().characterBean = me;
            GlobalCache.SelectedCharacterUid = MyUid;
            LayoutLoader.Parse(layout, "test layout", true);
            ConnectChannel();
        }

        // the inventory window of CharUI: five tabs over one grid
        protected const string ItemsPanel = @"
UICanvas | Canvas
UICanvas/CharUI/CharItemsPanel | RectTransform sizeDelta=200,300 | Image
UICanvas/CharUI/CharItemsPanel/Tab/Equip | PeltaRen.ChangeItemsPanelContent
UICanvas/CharUI/CharItemsPanel/Tab/Equip/Selected | Image
UICanvas/CharUI/CharItemsPanel/Tab/Equip/Normal inactive | Image
UICanvas/CharUI/CharItemsPanel/Tab/Consume | PeltaRen.ChangeItemsPanelContent
UICanvas/CharUI/CharItemsPanel/Tab/Consume/Selected inactive | Image
UICanvas/CharUI/CharItemsPanel/Tab/Consume/Normal | Image
UICanvas/CharUI/CharItemsPanel/Tab/Install | PeltaRen.ChangeItemsPanelContent
UICanvas/CharUI/CharItemsPanel/Tab/Install/Selected inactive | Image
UICanvas/CharUI/CharItemsPanel/Tab/Install/Normal | Image
UICanvas/CharUI/CharItemsPanel/Tab/Etc | PeltaRen.ChangeItemsPanelContent
UICanvas/CharUI/CharItemsPanel/Tab/Etc/Selected inactive | Image
UICanvas/CharUI/CharItemsPanel/Tab/Etc/Normal | Image
UICanvas/CharUI/CharItemsPanel/Tab/Cash | PeltaRen.ChangeItemsPanelContent
UICanvas/CharUI/CharItemsPanel/Tab/Cash/Selected inactive | Image
UICanvas/CharUI/CharItemsPanel/Tab/Cash/Normal | Image
UICanvas/CharUI/CharItemsPanel/ItemsPanel/InventoryScrollView/Viewport/Content
UICanvas/CharUI/CharItemsPanel/BtCoin | Image | Button
UICanvas/CharUI/CharItemsPanel/SortOutInventoryItemBtn | Image | Button
UICanvas/CharUI/CharEquippedPanel | RectTransform anchoredPosition=-400,0 | Image
UICanvas/CharUI/CharEquippedPanel/-11 tag=EquippedBox | RectTransform sizeDelta=32,32 | Image
UICanvas/CharUI/CharEquippedPanel/PetEquippedPanel/PetEquippedHp | RectTransform sizeDelta=32,32 | Image
";

        /// <summary>
        /// FindNode also finds hidden nodes, which GameObject.Find does not.
        /// </summary>
        internal static Transform Grid => FindNode("UICanvas/CharUI/CharItemsPanel/ItemsPanel/InventoryScrollView/Viewport/Content");

        internal static string[] GridNames() => Enumerable.Range(0, Grid.childCount).Select(i => Grid.GetChild(i).name).ToArray();

        /// <summary>The inventory window and the inventory: a sword in equip box 2 and a worn one, 5 red potions in box 1, a scroll in box 2, a pet in cash box 1.</summary>
        protected void EnterWithInventory()
        {
            Enter(ItemsPanel);
            ReceiveInventory(new[] { ("e1", 1302000, (short)2), ("e2", 1302000, (short)-11) },
                new[] { ("c1", 2000000, (short)1, (short)5), ("s1", 2040000, (short)2, (short)1), ("p1", 5000000, (short)1, (short)1) });
            // Four boxes plus the sword's icon in box 2 mean the equip tab is drawn.
            RunUntil(() => Grid.childCount == 4 && Grid.GetChild(1).childCount > 0);
            EngineLoop.Run(30); // past the double-click interval since the start
        }

        protected static void OpenTab(string tab)
        {
            PointerDown(GameObject.Find("UICanvas/CharUI/CharItemsPanel/Tab/" + tab));
            // The tab's grid is redrawn on the next frame.
            EngineLoop.Step();
        }

        /// <summary>The icon in a grid box (1-based), as the player presses it.</summary>
        protected static GameObject Icon(int box) => Grid.GetChild(box - 1).Find(box.ToString()).gameObject;

        protected static void DoubleClick(GameObject icon)
        {
            // Both presses land in the same frame, so they always count as a double click.
            PointerDown(icon);
            PointerDown(icon);
        }

        /// <summary>In the game: opens a CharUI window from the short menu, each button tapped (down, up, click).</summary>
        internal static void OpenFromShortMenu(string entry)
        {
            // The empty suffix taps the short menu button itself, then the entry under its menu.
            foreach (string path in new[] { "", "/Panel/Menus/" + entry })
            {
                GameObject go = GameObject.Find("UICanvas/CharUI/BottomStat/Right/BtShort.normal.0" + path);
                var e = new PointerEventData(EventSystem.current);
                ExecuteEvents.Execute(go, e, ExecuteEvents.pointerDownHandler);
                ExecuteEvents.Execute(go, e, ExecuteEvents.pointerUpHandler);
                ExecuteEvents.Execute(go, e, ExecuteEvents.pointerClickHandler);
                EngineLoop.Step();
            }
        }

        /// <summary>A single click (after a pause, so not a double click) lifts the item: the half-clear icon follows the pointer.</summary>
        protected static GameObject Lift(GameObject icon)
        {
            // Waits out the double-click interval of any earlier press, so this press lifts
            // instead of using.
            EngineLoop.Run(30);
            // Pressed far from every window; the pointer point is read from Input.mousePosition.
            PointerDown(icon, 5000, 5000);
            GameObject dragging = null;
            // Up to 30 frames for the drag icon to appear.
            Assert.True(RunUntil(() => (dragging = GameObject.FindWithTag("DraggingItem")) != null, 30), "nothing is dragged");
            EngineLoop.Step();
            return dragging;
        }

        /// <summary>
        /// Each PutOn moves its target to a new point, 800,800 first, then 900,900, so no earlier
        /// target lies under the pointer.
        /// </summary>
        private int freeSpot = 700;

        /// <summary>Puts the dragged item down with the pointer over this node (moved to a free spot, as the grid layout would place it).</summary>
        protected void PutOn(GameObject dragging, Transform target)
        {
            freeSpot += 100;
            // The target is moved under the pointer because the drop is found by position, not
            // through the event.
            target.position = new Vector3(freeSpot, freeSpot, 0);
            PointerDown(dragging, freeSpot, freeSpot);
        }

        /// <summary>Unity's click on an IPointerDownHandler, with the pointer at a screen point.</summary>
        protected static void PointerDown(GameObject go, float x = 0, float y = 0)
        {
            Input.mousePosition = new Vector3(x, y, 0);
            // Execute returns false when the object has no pointer down handler, so a wrong node
            // fails here by name.
            Assert.True(ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler), go.name + " takes no pointer down");
        }

        /// <summary>Runs the action inside the next frame's Update, where Unity's event system delivers input: what it destroys is gone before any Start of the next frame.</summary>
        protected static void DuringFrame(Action action)
        {
            var go = new GameObject("InputStep");
            // The action runs once, in the Update of the stepped frame; the object is destroyed
            // afterwards.
            go.AddComponent<FrameAction>().action = action;
            EngineLoop.Step();
            Object.Destroy(go);
        }

        private class FrameAction : MonoBehaviour
        {
            public Action action;

            private void Update()
            {
                action?.Invoke();
                // Cleared so that a later Update before the destroy takes effect does not run it
                // again.
                action = null;
            }
        }

        protected static void Click(string path)
        {
            GameObject go = GameObject.Find(path);
            Assert.True(go != null, path + " is not shown");
            go.GetComponent<Button>().onClick.Invoke();
        }

        /// <summary>A node by its path from a scene root, shown or hidden.</summary>
        protected static GameObject Node(string path)
        {
            Transform t = FindNode(path);
            return t == null ? null : t.gameObject;
        }

        protected static Text TextOf(string path) => Node(path).GetComponent<Text>();

        /// <summary>The open alert of that kind (Resources/Prefabs/UI/{kind}.prefab), waiting a few frames for it.</summary>
        protected static GameObject Alert(string kind)
        {
            GameObject alert = null;
            // Found only while active under UICanvas, named as its prefab.
            RunUntil(() => (alert = GameObject.Find("UICanvas/" + kind)) != null, 30);
            Assert.True(alert != null, "no " + kind);
            return alert;
        }

        /// <summary>One equip as the server writes it (GyUtils.ReadSingleEquipData): no lights, the potentials as JSON.</summary>
        internal static void WriteEquip(DataOutputStream dos, string uid, int equipId, short position, string potentials = "{}")
        {
            dos.WriteUTF(uid);
            dos.WriteInt(equipId);
            dos.WriteShort(position);
            // Field order and count must match the reader exactly, or every later item in the
            // packet is misread.
            dos.WriteLong(0);
            for (int i = 0; i < 3; i++) dos.WriteInt(0);
            dos.WriteShort(0);
            for (int i = 0; i < 6; i++) dos.WriteUTF("");
            dos.WriteUTF(potentials);
            for (int i = 0; i < 5; i++) dos.WriteBool(false);
            dos.WriteSByte(0);
            for (int i = 0; i < 3; i++) dos.WriteBool(false);
            // 14 shorts, then 3 ints, close the equip.
            for (int i = 0; i < 14; i++) dos.WriteShort(0);
            for (int i = 0; i < 3; i++) dos.WriteInt(0);
        }

        /// <summary>One non-equip item (GyUtils.ReadSingleItemNotEquip).</summary>
        internal static void WriteItem(DataOutputStream dos, string uid, int itemId, short position, short quantity = 1)
        {
            dos.WriteUTF(uid);
            dos.WriteInt(itemId);
            dos.WriteShort(position);
            dos.WriteShort(quantity);
            // A trailing long, always 0 here.
            dos.WriteLong(0);
        }

        /// <summary>←125 slot counts (4 per tab) and ←65 the whole inventory: equips (uid, id, position) and items (uid, id, position, quantity).</summary>
        protected void ReceiveInventory((string uid, int id, short pos)[] equips, (string uid, int id, short pos, short qty)[] items)
        {
            var slots = Packet(125);
            // One short of 4 per tab, for all five tabs.
            for (int i = 0; i < 5; i++) slots.WriteShort(4);
            // cashMaxSlot is reset to 0 in Dispose, so reaching 4 shows this packet was applied.
            Receive(slots, () => ItemMaxSlotBean.cashMaxSlot == 4);
            var all = Packet(65);
            all.WriteShort((short)equips.Length);
            foreach (var e in equips) WriteEquip(all, e.uid, e.id, e.pos);
            all.WriteShort((short)items.Length);
            foreach (var i in items) WriteItem(all, i.uid, i.id, i.pos, i.qty);
            // The wait ends when the five lists together hold every equip and item sent.
            int count = equips.Length + items.Length;
            Receive(all, () => me.itemEquipList.Count + me.itemConsumeList.Count + me.itemInstallList.Count + me.itemEtcList.Count + me.itemCashList.Count == count);
        }

        /// <summary>No exception or error was logged by the code the test ran.</summary>
        protected void AssertNoErrors() => Assert.True(errors.Count == 0, string.Join("\n", errors));

        public override void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            GlobalCache.SelectedCharacterUid = null;
            // The next test expects the equip tab open first.
            PeltaRen.ChangeItemsPanelContent.CurrentPage = "Equip";
            // Without this, the wait in ReceiveInventory would pass before the next ←125 is
            // handled.
            ItemMaxSlotBean.cashMaxSlot = 0;
            base.Dispose();
        }
    }
}
