/*
 * Drives the auction shop canvas against a scripted server. Each case enters the game, opens the
 * shop with ←190, and then clicks buttons, edits fields and feeds reply packets. It then checks
 * the requests the client sends and the rows, labels and alerts it shows. EnterShop waits until
 * the opening search (197) has been sent but leaves it unread, so cases that inspect it call
 * Expect(197) first. The packets are built field by field, so WriteEquip and Results must keep the
 * exact order the client reads.
 */
using System.Linq;
using HotFix_Project;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class AuctionShopTests : InGameTest
    {
        /// <summary>
        /// Paths are full scene paths; Top holds the search controls and Items the result rows.
        /// </summary>
        private const string Shop = "AuctionShopCanvas/Panel/";
        private const string Top = Shop + "MainPanel/Top/";
        private const string Items = Shop + "MainPanel/Center/ItemsPanel";

        /// <summary>An equip as the server writes it (see GyUtils.ReadSingleEquipData).</summary>
        private static void WriteEquip(DataOutputStream dos, string uid, int equipId, short position)
        {
            // Every field is written even when it is zero, because the reader takes them in this
            // order. One missing or extra value shifts every later field, including the next entry
            // of a result list.
            dos.WriteUTF(uid);
            dos.WriteInt(equipId);
            dos.WriteShort(position);
            dos.WriteLong(0);
            dos.WriteInt(0);
            dos.WriteInt(0);
            dos.WriteInt(0);
            dos.WriteShort(0);
            for (int i = 0; i < 7; i++) dos.WriteUTF("");
            for (int i = 0; i < 5; i++) dos.WriteBool(false);
            dos.WriteSByte(0);
            for (int i = 0; i < 3; i++) dos.WriteBool(false);
            for (int i = 0; i < 14; i++) dos.WriteShort(0);
            for (int i = 0; i < 3; i++) dos.WriteInt(0);
        }

        /// <summary>←197: page (from 0), pages, then a cap for meso and 5 ETC items for points.</summary>
        private static DataOutputStream Results(int page, int pages)
        {
            var dos = Packet(197);
            // Page number first, then the page count; PagesStopAtTheirEnds uses 3 pages so that >
            // can move on from page 0.
            dos.WriteInt(page);
            dos.WriteInt(pages);
            // Two entries follow. Each starts with a flag choosing the equip layout (true) or the
            // plain item layout (false), and ends with a price and a currency byte. Currency 0
            // shows as 金币 and 1 as 点券, giving "1,000 金币" and "50 点券" for these rows.
            dos.WriteInt(2);
            dos.WriteBool(true);
            WriteEquip(dos, "cap-9", 1002186, 0);
            dos.WriteInt(1000);
            dos.WriteSByte(0);
            dos.WriteBool(false);
            // Plain item layout: uid, item id, a short, the count 5, a long, then price and
            // currency.
            dos.WriteUTF("etc-9");
            dos.WriteInt(4000000);
            dos.WriteShort(0);
            dos.WriteShort(5);
            dos.WriteLong(0);
            dos.WriteInt(50);
            dos.WriteSByte(1);
            return dos;
        }

        private static Transform Node(string path) => FindNode(path);

        /// <summary>
        /// Throws NullReferenceException when no alert box of that name is open, since
        /// GameObject.Find then returns null.
        /// </summary>
        private static string AlertText(string alert) => GameObject.Find("UICanvas/" + alert + "/Text").GetComponent<Text>().text;

        private static Transform PageButton(string caption) => ShopWorld.PageButton(Node(Shop + "MainPanel/Center/Pages"), caption);

        /// <summary>
        /// An owned equip is added to the bean before ←190, so the shop's inventory is built with
        /// it. The 194 request sent on entering is consumed here, and two frames run before the
        /// caller looks at the panels.
        /// </summary>
        private PeltaRen.CharacterBean EnterShop(PeltaRen.ItemEquipBean owned = null)
        {
            EnterGame();
            PeltaRen.CharacterBean cb = ShopWorld.Me();
            if (owned != null)
            {
                cb.itemEquipList.Add(owned);
            }
            Receive(Packet(190), () => server.Received.Exists(r => r.Command == 197));
            Expect(194);
            EngineLoop.Run(2);
            return cb;
        }

        [Fact]
        public void EnterSearchesEverythingThenByWords()
        {
            EnterShop();
            Assert.Equal("Maple", Node(Shop + "PlayerName").GetComponent<Text>().text);
            // The opening search has no words, the first flag off and the other two on, and the
            // ints 0, 0, 0, -1, 0. The -1 comes from the gender dropdown's first entry, and the
            // last int is the page.
            DataInputStream all = Expect(197).Body();
            Assert.Equal("", all.ReadUTF());
            Assert.Equal(new[] { false, true, true }, new[] { all.ReadBool(), all.ReadBool(), all.ReadBool() });
            Assert.Equal(new[] { 0, 0, 0, -1, 0 }, new[] { all.ReadInt(), all.ReadInt(), all.ReadInt(), all.ReadInt(), all.ReadInt() });

            // The words are trimmed before sending and the fuzzy toggle sets the first flag; the
            // chosen job and gender appear as the first and fourth ints.
            Node(Top + "SearchContent").GetComponent<InputField>().text = " 帽子 ";
            Node(Top + "ToggleFuzzySearch").GetComponent<Toggle>().isOn = true;
            Node(Top + "DropdownItemJob").GetComponent<Dropdown>().value = 3; // 弓箭手: job flag 4
            Node(Top + "DropdownGender").GetComponent<Dropdown>().value = 2; // 女: gender 1
            ShopWorld.Click(Top + "BtSearch");
            DataInputStream search = Expect(197).Body();
            Assert.Equal("帽子", search.ReadUTF());
            Assert.Equal(new[] { true, true, true }, new[] { search.ReadBool(), search.ReadBool(), search.ReadBool() });
            Assert.Equal(new[] { 4, 0, 0, 1, 0 }, new[] { search.ReadInt(), search.ReadInt(), search.ReadInt(), search.ReadInt(), search.ReadInt() });

            // NoItem stays hidden while there are rows, and prices get thousands separators plus
            // the currency word.
            Receive(Results(0, 3), () => Node(Items).childCount == 2);
            Assert.Equal("1,000 金币", Node(Items).GetChild(0).Find("ItemPrice").GetComponent<Text>().text);
            Assert.Equal("50 点券", Node(Items).GetChild(1).Find("ItemPrice").GetComponent<Text>().text);
            Assert.False(Node(Shop + "MainPanel/Center/NoItem").gameObject.activeSelf);
        }

        [Fact]
        public void SearchNeedsMesoOrPoints()
        {
            EnterShop();
            Expect(197);
            Node(Top + "ToggleCashSearch").GetComponent<Toggle>().isOn = false;
            Node(Top + "ToggleCoinSearch").GetComponent<Toggle>().isOn = false;
            ShopWorld.Click(Top + "BtSearch");
            Assert.Equal("金币搜索和点券搜索必须勾选一个", AlertText("AlertBlueOK"));
            // Both currency toggles off gives only the alert; after 20 frames the single 197 is
            // still the opening one.
            EngineLoop.Run(20);
            Assert.Equal(1, server.Received.Count(r => r.Command == 197));
        }

        [Fact]
        public void PagesSearchAgainAndStopAtTheFirst()
        {
            EnterShop();
            Expect(197);
            Receive(Results(0, 3), () => Node(Items).childCount == 2);
            // On page 0, < has nothing before it and sends no request. > repeats the search with
            // the fifth int set to 1, and the count of 2 proves < sent none.
            ShopWorld.PointerDown(PageButton("<"));
            ShopWorld.PointerDown(PageButton(">"));
            DataInputStream next = Expect(197).Body();
            next.ReadUTF();
            next.ReadBool(); next.ReadBool(); next.ReadBool();
            next.ReadInt(); next.ReadInt(); next.ReadInt(); next.ReadInt();
            Assert.Equal(1, next.ReadInt());
            Assert.Equal(2, server.Received.Count(r => r.Command == 197));

            // a page with nothing found
            var none = Packet(197);
            // Page 0 of 0 with no entries clears every row and shows NoItem.
            none.WriteInt(0);
            none.WriteInt(0);
            none.WriteInt(0);
            Receive(none, () => Node(Shop + "MainPanel/Center/NoItem").gameObject.activeSelf);
            Assert.Equal(0, Node(Items).childCount);
        }

        [Fact]
        public void SellingAnOwnItemNeedsAPrice()
        {
            // The owned cap sits at equip position 1; pressing sell with nothing chosen only
            // raises an alert.
            EnterShop(ShopWorld.Equip("cap-1", 1002186, 1));
            ShopWorld.Click(Shop + "BtSellRegistration");
            Assert.Equal("请选择一个要卖出的物品", AlertText("AlertBlueOK"));
            ShopWorld.Click("UICanvas/AlertBlueOK/BtOk");

            Transform inventory = Node(Shop + "PlayerInventory/ItemsPanel/InventoryScrollView/Viewport/Content");
            // The inventory rows appear over later frames, so RunUntil waits, bounded by 5, before
            // the first row is pressed to choose it.
            Assert.True(RunUntil(() => inventory.GetComponentInChildren<AuctionShopInventoryItem>() != null, 5));
            ShopWorld.PointerDown(inventory.GetComponentInChildren<AuctionShopInventoryItem>().transform);
            ShopWorld.Click(Shop + "BtSellRegistration");
            Transform sell = Node(Shop + "SellPanel");
            // One step lets the sell panel fill in its count before it is read.
            EngineLoop.Step();
            Assert.Equal("1", sell.Find("Count").GetComponent<Text>().text);

            // A price of 0 is refused with an alert and nothing is sent.
            sell.Find("Price").GetComponent<InputField>().text = "0";
            ShopWorld.Click(Shop + "SellPanel/BtRegistration");
            Assert.Equal("价格必须大于0", AlertText("AlertBlueOK"));
            ShopWorld.Click("UICanvas/AlertBlueOK/BtOk");

            sell.Find("Price").GetComponent<InputField>().text = "1500";
            sell.Find("Dropdown").GetComponent<Dropdown>().value = 1; // 点券
            ShopWorld.Click(Shop + "SellPanel/BtRegistration");
            // The request ends with the price 1500 and the currency byte taken from the dropdown
            // index 1.
            DataInputStream registration = Expect(192).Body();
            registration.ReadUTF();
            Assert.Equal(1, registration.ReadByte());
            Assert.Equal(1, registration.ReadShort());
            Assert.Equal(1500, registration.ReadInt());
            Assert.Equal(1, registration.ReadSByte());
            // Uses == rather than Assert.Null, because a destroyed Unity object equals null only
            // through UnityEngine.Object's overloaded operator. This checks that the sell panel
            // was destroyed once the request went out.
            Assert.True(sell == null);

            // ←193: on sale; the lists are asked for again
            var done = Packet(193);
            done.WriteByte(1);
            // A status byte of 1 gives the success alert, after which the client sends one 194 and
            // two 197 requests.
            Receive(done, () => GameObject.Find("UICanvas/AlertBlueOK") != null);
            Assert.Equal("上架成功", AlertText("AlertBlueOK"));
            Expect(194);
            Expect(197);
            Expect(197);
        }

        [Fact]
        public void BuyingAsksThenAddsTheItem()
        {
            PeltaRen.CharacterBean cb = EnterShop();
            Expect(197);
            Receive(Results(0, 1), () => Node(Items).childCount == 2);
            // GameObject.Find takes the first row with this path, the cap, so the yes button sends
            // 198 with its uid.
            ShopWorld.Click(Items + "/AuctionShopItem/BuyBtn");
            ShopWorld.Click("UICanvas/AlertBlueConfirm/BtYes");
            Assert.Equal("cap-9", Expect(198).Body().ReadUTF());

            // Two true flags mark my own purchase. The equip that follows joins my equip list, the
            // alert shows, and the client asks for 194 and 197 again.
            var bought = Packet(198);
            bought.WriteBool(true);
            bought.WriteBool(true);
            WriteEquip(bought, "cap-9", 1002186, 1);
            Receive(bought, () => cb.itemEquipList.Exists(e => e.uid == "cap-9"));
            Assert.Equal("购买成功", AlertText("AlertBlueOK"));
            Expect(194);
            Expect(197);
        }

        [Fact]
        public void OwnItemSoldIsTakenFromTheInventory()
        {
            PeltaRen.CharacterBean cb = EnterShop(ShopWorld.Equip("cap-1", 1002186, 1));
            // A first flag of false reports one of my listed items as sold, naming its uid. The
            // alert shows the second int, 1900, as "[1,900]金币", and the cap leaves itemEquipList.
            var sold = Packet(198);
            sold.WriteBool(false);
            sold.WriteUTF("cap-1");
            sold.WriteSByte(0);
            sold.WriteInt(2000);
            sold.WriteInt(1900);
            Receive(sold, () => cb.itemEquipList.Count == 0);
            Assert.Contains("[1,900]金币", AlertText("AlertBlueOK"));
            Expect(194);
        }

        [Fact]
        public void CancellingASaleNeedsAChosenItem()
        {
            EnterShop();
            ShopWorld.Click(Shop + "BtCancelSell");
            Assert.Equal("请选择一个要下架的物品", AlertText("AlertBlueOK"));
            ShopWorld.Click("UICanvas/AlertBlueOK/BtOk");

            var selling = Packet(194);
            selling.WriteShort(1);
            selling.WriteBool(true);
            WriteEquip(selling, "cap-5", 1002190, 0);
            Receive(selling, () => Node(Shop + "SellingItems").childCount == 1);
            // Choosing the row and pressing cancel sends 195 with its uid and a byte 1.
            ShopWorld.PointerDown(Node(Shop + "SellingItems").GetChild(0));
            ShopWorld.Click(Shop + "BtCancelSell");
            DataInputStream cancel = Expect(195).Body();
            Assert.Equal("cap-5", cancel.ReadUTF());
            Assert.Equal(1, cancel.ReadByte());

            // Status 1 shows the alert and makes the client ask for 194 again, the second one
            // after the request sent on entering.
            var done = Packet(196);
            done.WriteByte(1);
            Receive(done, () => server.Received.Count(r => r.Command == 194) == 2);
            Assert.Equal("下架成功", AlertText("AlertBlueOK"));
        }

        [Fact]
        public void ExitLeavesTheShop()
        {
            EnterShop();
            // The click only sends 191; the canvas goes away once ←191 comes back.
            ShopWorld.Click(Shop + "BtExit");
            Expect(191);
            Receive(Packet(191), () => GameObject.Find("AuctionShopCanvas") == null);
        }
    }
}
