using System;
using System.Collections.Generic;
using System.Linq;
using HotFix_Project;
using CharacterBean = PeltaRen.CharacterBean;
using GlobalCache = PeltaRen.GlobalCache;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The in-game UI the inventory, stat and panel jobs run in: the CharUI nodes a test names (built from layout lines, as the
    /// CharUI prefab would hold them), the channel socket, and my player (uid "1", at no map) with its data.
    /// </summary>
    public abstract class ItemsTest : GameTest
    {
        protected const string MyUid = "1";
        protected CharacterBean me;
        private readonly List<string> errors = new List<string>();

        protected ItemsTest()
        {
            Application.logMessageReceived += OnLog;
        }

        private void OnLog(string message, string stack, LogType type)
        {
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

        /// <summary>Unity's click on an IPointerDownHandler, with the pointer at a screen point.</summary>
        protected static void PointerDown(GameObject go, float x = 0, float y = 0)
        {
            Input.mousePosition = new Vector3(x, y, 0);
            Assert.True(ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler), go.name + " takes no pointer down");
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
            int slash = path.IndexOf('/');
            GameObject root = GameObject.Find(slash < 0 ? path : path.Substring(0, slash));
            Transform t = root == null ? null : slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
            return t == null ? null : t.gameObject;
        }

        protected static Text TextOf(string path) => Node(path).GetComponent<Text>();

        /// <summary>The open alert of that kind (Resources/Prefabs/UI/{kind}.prefab), waiting a few frames for it.</summary>
        protected static GameObject Alert(string kind)
        {
            GameObject alert = null;
            RunUntil(() => (alert = GameObject.Find("UICanvas/" + kind)) != null, 30);
            Assert.True(alert != null, "no " + kind);
            return alert;
        }

        protected static DataOutputStream Packet(short command)
        {
            var dos = new DataOutputStream();
            dos.WriteShort(command);
            return dos;
        }

        /// <summary>One equip as the server writes it (GyUtils.ReadSingleEquipData): no potentials, no lights.</summary>
        protected static void WriteEquip(DataOutputStream dos, string uid, int equipId, short position)
        {
            dos.WriteUTF(uid);
            dos.WriteInt(equipId);
            dos.WriteShort(position);
            dos.WriteLong(0);
            for (int i = 0; i < 3; i++) dos.WriteInt(0);
            dos.WriteShort(0);
            for (int i = 0; i < 7; i++) dos.WriteUTF("");
            for (int i = 0; i < 5; i++) dos.WriteBool(false);
            dos.WriteSByte(0);
            for (int i = 0; i < 3; i++) dos.WriteBool(false);
            for (int i = 0; i < 14; i++) dos.WriteShort(0);
            for (int i = 0; i < 3; i++) dos.WriteInt(0);
        }

        /// <summary>One non-equip item (GyUtils.ReadSingleItemNotEquip).</summary>
        protected static void WriteItem(DataOutputStream dos, string uid, int itemId, short position, short quantity = 1)
        {
            dos.WriteUTF(uid);
            dos.WriteInt(itemId);
            dos.WriteShort(position);
            dos.WriteShort(quantity);
            dos.WriteLong(0);
        }

        /// <summary>←125 slot counts (4 per tab) and ←65 the whole inventory: equips (uid, id, position) and items (uid, id, position, quantity).</summary>
        protected void ReceiveInventory((string uid, int id, short pos)[] equips, (string uid, int id, short pos, short qty)[] items)
        {
            var slots = Packet(125);
            for (int i = 0; i < 5; i++) slots.WriteShort(4);
            Receive(slots, () => ItemMaxSlotBean.cashMaxSlot == 4);
            var all = Packet(65);
            all.WriteShort((short)equips.Length);
            foreach (var e in equips) WriteEquip(all, e.uid, e.id, e.pos);
            all.WriteShort((short)items.Length);
            foreach (var i in items) WriteItem(all, i.uid, i.id, i.pos, i.qty);
            int count = equips.Length + items.Length;
            Receive(all, () => me.itemEquipList.Count + me.itemConsumeList.Count + me.itemInstallList.Count + me.itemEtcList.Count + me.itemCashList.Count == count);
        }

        /// <summary>No exception or error was logged by the code the test ran.</summary>
        protected void AssertNoErrors() => Assert.True(errors.Count == 0, string.Join("\n", errors));

        public override void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            GlobalCache.SelectedCharacterUid = null;
            PeltaRen.ChangeItemsPanelContent.CurrentPage = "Equip";
            ItemMaxSlotBean.cashMaxSlot = 0;
            base.Dispose();
        }
    }
}
