/*
 * Drives the cash shop canvas against a scripted server. ShopWorld holds the steps both shop
 * suites share: it gives my character fixed meso, points and inventory sizes, presses nodes by
 * pointer-down or click, finds page buttons and builds equips. Each case opens the shop with ←123
 * and waits for a full first page of ten rows and the 128 request. It then works tabs, pages, the
 * avatar, the inventory and the top buttons, checking the packets sent and the labels shown. Every
 * press steps the engine one frame, so its effects are visible to the next assert.
 */
using System.Linq;
using HotFix_Project;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The shops' common steps.</summary>
    internal static class ShopWorld
    {
        /// <summary>My character in the game, with points, meso and inventory sizes.</summary>
        public static PeltaRen.CharacterBean Me()
        {
            // Fixed numbers the shop labels then show: meso 12345 as "12,345" and points 5000 as
            // "5,000".
            var cb = GyUtils.Instance.FindMyPlayer().GetComponent<PeltaRen.CharacterBean>();
            cb.meso = 12345;
            ((CharacterBeanEx)cb.hotFixEx).cashPoint = 5000;
            // These sizes are static, so every case sets them again; 24 is why the cash shop
            // inventory opens with 24 slots.
            ItemMaxSlotBean.equipMaxSlot = ItemMaxSlotBean.consumeMaxSlot = ItemMaxSlotBean.installMaxSlot = 24;
            ItemMaxSlotBean.etcMaxSlot = ItemMaxSlotBean.cashMaxSlot = 24;
            return cb;
        }

        public static void PointerDown(Transform node)
        {
            // Runs the node's pointer-down handlers directly, with no raycast, then steps one
            // frame so that whatever they start takes effect before the caller checks.
            ExecuteEvents.Execute(node.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            EngineLoop.Step();
        }

        public static void Click(string path)
        {
            // Invoking onClick runs its listeners even when the button is not interactable; a path
            // that finds nothing throws NullReferenceException.
            GameObject.Find(path).GetComponent<Button>().onClick.Invoke();
            EngineLoop.Step();
        }

        /// <summary>The button of the page list that shows this caption.</summary>
        public static Transform PageButton(Transform pages, string caption) =>
            Enumerable.Range(0, pages.childCount).Select(pages.GetChild).First(t => t.GetComponent<Text>().text == caption);

        /// <summary>The open confirm box's yes button.</summary>
        public static void Confirm()
        {
            Click("UICanvas/AlertBlueConfirm/BtYes");
        }

        public static PeltaRen.ItemEquipBean Equip(string uid, int equipId, short position)
        {
            // Only uid, id and position are set; hotFixEx gets an ItemEquipBeanEx built on the
            // same bean.
            var equip = new PeltaRen.ItemEquipBean { uid = uid, equipId = equipId, position = position };
            equip.hotFixEx = new ItemEquipBeanEx(equip);
            return equip;
        }
    }

    public class CashShopTests : InGameTest
    {
        private const string Shop = "CashShopCanvas/Panel/";
        private const string Items = Shop + "CashShopPanel/ItemsPanel";

        private static Transform Node(string path) => FindNode(path);

        private static string Text(string path) => GameObject.Find(path).GetComponent<Text>().text;

        /// <summary>
        /// ItemPrice texts of the rows in child order; empty when the panel has no rows.
        /// </summary>
        private static string[] Prices() =>
            Enumerable.Range(0, Node(Items).childCount).Select(i => Node(Items).GetChild(i).Find("ItemPrice").GetComponent<Text>().text).ToArray();

        /// <summary>The page bar's button with this caption ("首页", "&lt;", "2", "&gt;").</summary>
        private static Transform PageButton(string caption) => ShopWorld.PageButton(Node(Shop + "CashShopPanel/Pages"), caption);

        /// <summary>
        /// The shop counts as open once ItemsPanel holds 10 rows, a full first page; the client's
        /// 128 request for the bought list is then consumed.
        /// </summary>
        private PeltaRen.CharacterBean EnterShop()
        {
            EnterGame();
            PeltaRen.CharacterBean cb = ShopWorld.Me();
            Receive(Packet(123), () => GameObject.Find(Items) != null && Node(Items).childCount == 10);
            Expect(128);
            return cb;
        }

        [Fact]
        public void EnterShowsTheFirstTabAndBuysAnItem()
        {
            EnterShop();
            Assert.Equal("Maple", Text(Shop + "PlayerName"));
            Assert.Equal("5,000", Text(Shop + "CashPoint"));
            Assert.Equal("12,345", Text(Shop + "Coin"));
            Assert.Equal("1,000 点券", Prices()[0]);
            Assert.Equal("透明帽子", Text(Items + "/CashShopItem/ItemName"));

            ShopWorld.Click(Items + "/CashShopItem/BuyBtn");
            ShopWorld.Confirm();
            // The buy request holds a long, then false for cash points rather than vouchers, the
            // count 1 and the number 10000000 of the first row.
            DataInputStream buy = Expect(126).Body();
            buy.ReadLong();
            Assert.False(buy.ReadBool());
            Assert.Equal(1, buy.ReadShort());
            Assert.Equal(10000000, buy.ReadInt());

            // ←127 (paid in cash points) shows what is left and asks for the bought list again
            var bought = Packet(127);
            // Flag false picks the cash point balance, which becomes 4000 and shows as "4,000".
            bought.WriteBool(false);
            bought.WriteInt(4000);
            Receive(bought, () => Text(Shop + "CashPoint") == "4,000");
            Expect(128);
        }

        [Fact]
        public void PagesStopAtTheirEnds()
        {
            EnterShop();
            // The first tab holds twelve items: ten on page 1, and 2,000 and 2,100 on page 2. < on
            // page 1 and > on page 2 change nothing, and the current page's button turns cyan.
            ShopWorld.PointerDown(PageButton("<"));
            Assert.Equal("1,000 点券", Prices()[0]);

            ShopWorld.PointerDown(PageButton(">"));
            Assert.Equal(new[] { "2,000 点券", "2,100 点券" }, Prices());
            ShopWorld.PointerDown(PageButton(">"));
            Assert.Equal(2, Prices().Length);
            Assert.Equal(Color.cyan, PageButton("2").GetComponent<Text>().color);

            // 首页 jumps straight back to the first page.
            ShopWorld.PointerDown(PageButton("首页"));
            Assert.Equal(10, Prices().Length);
            Assert.Equal("1,000 点券", Prices()[0]);
        }

        [Fact]
        public void TabsShowOnlyWhatIsForSale()
        {
            EnterShop();
            // of category 500 only the dearer of two same pets and the item priced 500 are sold
            ShopWorld.PointerDown(Node(Shop + "CashShopPanel/TabKinds/500"));
            Assert.Equal(new[] { "3,000 点券", "500 点券" }, Prices());
            // NoItem is hidden while rows exist and shown for an empty list.
            Assert.False(Node(Shop + "CashShopPanel/NoItem").gameObject.activeSelf);

            // the reserve list is empty
            ShopWorld.PointerDown(Node(Shop + "CashShopPanel/TabKinds/7000"));
            Assert.Empty(Prices());
            Assert.True(Node(Shop + "CashShopPanel/NoItem").gameObject.activeSelf);

            // a row's reserve button keeps its item there, also for the next visit
            ShopWorld.PointerDown(Node(Shop + "CashShopPanel/TabKinds/500"));
            ShopWorld.Click(Items + "/CashShopItem/ReserveBtn");
            // Push sends ←123 with no wait condition; the 128 that follows marks the shop as
            // reopened.
            server.Push(Packet(123).ToByteArray());
            Expect(128);
            ShopWorld.PointerDown(Node(Shop + "CashShopPanel/TabKinds/7000"));
            Assert.Equal(new[] { "3,000 点券" }, Prices());
        }

        [Fact]
        public void TriedOnItemsAreBoughtTogether()
        {
            EnterShop();
            Transform avatar = Node(Shop + "Player/CashShopPlayer/ActionOffset");
            // Clicking a row's icon dresses the shop avatar in it. The cap's sprite name carries
            // 01002186, and the first item of page 2 adds a coat with 01042003.
            ShopWorld.Click(Items + "/CashShopItem/Icon");
            Assert.Contains("01002186", avatar.Find("cap").GetComponent<Image>().sprite.name);

            ShopWorld.PointerDown(PageButton(">"));
            ShopWorld.Click(Items + "/CashShopItem/Icon");
            Assert.Contains("01042003", avatar.Find("coat").GetComponent<Image>().sprite.name);

            // Buying the avatar sends all tried-on items in one request: count 2, then their
            // numbers in the order they were tried on.
            ShopWorld.Click(Shop + "BtBuyAvatar");
            ShopWorld.Confirm();
            DataInputStream buy = Expect(126).Body();
            buy.ReadLong();
            buy.ReadBool();
            Assert.Equal(2, buy.ReadShort());
            Assert.Equal(new[] { 10000000, 10000010 }, new[] { buy.ReadInt(), buy.ReadInt() });

            // back to what the character wears
            ShopWorld.Click(Shop + "BtDefaultAvatar");
            // The removal happens over frames, so RunUntil waits for it, bounded by 5.
            Assert.True(RunUntil(() => avatar.Find("cap") == null && avatar.Find("coat") == null, 5));
        }

        [Fact]
        public void PayingWithVouchers()
        {
            EnterShop();
            // With the voucher toggle on, the flag after the long becomes true.
            GameObject.Find(Shop + "UseVoucherPoint").GetComponent<Toggle>().isOn = true;
            ShopWorld.Click(Items + "/CashShopItem/BuyBtn");
            ShopWorld.Confirm();
            DataInputStream buy = Expect(126).Body();
            buy.ReadLong();
            Assert.True(buy.ReadBool());

            // Flag true updates only the voucher balance: 700 shows in VoucherPoint while
            // CashPoint stays "5,000".
            var bought = Packet(127);
            bought.WriteBool(true);
            bought.WriteInt(700);
            Receive(bought, () => Text(Shop + "VoucherPoint") == "700");
            Assert.Equal("5,000", Text(Shop + "CashPoint"));
        }

        [Fact]
        public void BoughtItemsMoveToTheInventoryAndBack()
        {
            PeltaRen.CharacterBean cb = EnterShop();
            Transform inventory = Node(Shop + "PlayerInventory/ItemsPanel/InventoryScrollView/Viewport/Content");
            // 24 slots come from the sizes set in Me().
            Assert.Equal(24, inventory.childCount);

            // ←128 lists bought items as a count, then a uid, an item id and an int per entry; one
            // entry gives one BoughtItems row.
            var list = Packet(128);
            list.WriteShort(1);
            list.WriteUTF("cap-1");
            list.WriteInt(1002186);
            list.WriteInt(1);
            Receive(list, () => Node(Shop + "BoughtItems").childCount == 1);
            RunUntil(() => Time.time > 1); // a click within 0.5 s of the last (at 0) is ignored
            ShopWorld.PointerDown(Node(Shop + "BoughtItems").GetChild(0));
            // Pressing the row sends 129 to move it into the inventory, naming its uid and item
            // id.
            DataInputStream move = Expect(129).Body();
            Assert.Equal("cap-1", move.ReadUTF());
            Assert.Equal(1002186, move.ReadInt());

            // the server put it in the first equip slot; ←129 redraws the equip tab
            cb.itemEquipList.Add(ShopWorld.Equip("cap-1", 1002186, 1));
            // Slot children follow position minus one: the cap at position 1 lands in child 0,
            // which is named by its item id.
            var moved = Packet(129);
            moved.WriteByte(1);
            Receive(moved, () => inventory.GetChild(0).GetComponentInChildren<CashShopInventoryItem>() != null);
            Assert.Equal("1002186", inventory.GetChild(0).name);

            // Pressing it sends 130 with its uid. ←130 with status 1 and that uid removes it from
            // both the equip list and the slots.
            ShopWorld.PointerDown(inventory.GetChild(0).GetComponentInChildren<CashShopInventoryItem>().transform);
            Assert.Equal("cap-1", Expect(130).Body().ReadUTF());
            var back = Packet(130);
            back.WriteByte(1);
            back.WriteUTF("cap-1");
            Receive(back, () => cb.itemEquipList.Count == 0 && inventory.GetComponentInChildren<CashShopInventoryItem>() == null);
        }

        [Fact]
        public void InventoryTabsShowTheirItems()
        {
            PeltaRen.CharacterBean cb = EnterShop();
            // The potion is added straight to the bean, and the consume tab reads it when pressed;
            // position 2 puts it in child 1.
            cb.itemConsumeList.Add(new PeltaRen.ItemConsumeBean { uid = "potion-1", itemId = 2000000, position = 2, quantity = 30 });
            Transform inventory = Node(Shop + "PlayerInventory/ItemsPanel/InventoryScrollView/Viewport/Content");
            Transform tabs = Node(Shop + "PlayerInventory/Tab");

            // The pressed tab shows its Selected child, and the others show their Normal child.
            ShopWorld.PointerDown(tabs.Find("Consume"));
            Assert.Equal("2000000", inventory.GetChild(1).name);
            Assert.Equal("potion-1", inventory.GetChild(1).GetComponentInChildren<CashShopInventoryItem>().itemUid);
            Assert.True(tabs.Find("Consume/Selected").gameObject.activeSelf);
            Assert.False(tabs.Find("Equip/Selected").gameObject.activeSelf);
            Assert.True(tabs.Find("Equip/Normal").gameObject.activeSelf);

            // Back on the equip tab no item shows, since the equip list is empty.
            ShopWorld.PointerDown(tabs.Find("Equip"));
            Assert.Null(inventory.GetComponentInChildren<CashShopInventoryItem>());
        }

        [Fact]
        public void SlotExpansionAndRebateAskFirst()
        {
            EnterShop();
            // Each expansion asks first, and on yes sends 225 with a kind byte: 0 for the trunk
            // button and 5 for the pet button.
            ShopWorld.Click(Shop + "BtExTrunk");
            ShopWorld.Confirm();
            Assert.Equal(0, Expect(225).Body().ReadByte());
            ShopWorld.Click(Shop + "BtExPet");
            ShopWorld.Confirm();
            Assert.Equal(5, Expect(225).Body().ReadByte());

            // saying no sends nothing
            ShopWorld.Click(Shop + "BtRebate");
            ShopWorld.Click("UICanvas/AlertBlueConfirm/BtNo");
            EngineLoop.Run(20);
            Assert.DoesNotContain(server.Received, r => r.Command == 131);

            // ←131 sets cash points to its first int, 4300, shown as "4,300".
            var rebate = Packet(131);
            rebate.WriteInt(4300);
            rebate.WriteInt(300);
            Receive(rebate, () => Text(Shop + "CashPoint") == "4,300");
        }

        [Fact]
        public void ChargingIsClosedButTheServerMayTopUp()
        {
            EnterShop();
            // The charge button only shows a closed notice, yet ←132 still sets cash points, here
            // to 9000.
            ShopWorld.Click(Shop + "Charge");
            Assert.Equal("暂时关闭充值入口", GameObject.Find("UICanvas/AlertBlueOK/Text").GetComponent<Text>().text);

            var charge = Packet(132);
            charge.WriteInt(9000);
            Receive(charge, () => Text(Shop + "CashPoint") == "9,000");
        }

        [Fact]
        public void ExitLeavesTheShop()
        {
            EnterShop();
            // The click only sends 124; the canvas is removed when ←124 comes back.
            ShopWorld.Click(Shop + "BtExit");
            Expect(124);
            Receive(Packet(124), () => GameObject.Find("CashShopCanvas") == null);
        }
    }
}
