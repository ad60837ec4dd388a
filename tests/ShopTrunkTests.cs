using System.Linq;
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using NpcHandler = HotFix_Project.NpcHandler;

namespace Tests
{
    /// <summary>NPC shop and trunk. My bag holds two chairs (Install slots 1 and 2).</summary>
    public class ShopTrunkTests : InMapTest
    {
        /// <summary>
        /// Grocer is sent as the shop's NPC and read back as the first int of every →74; Keeper
        /// opens the trunk.
        /// </summary>
        private const int Grocer = 1011100, Keeper = 1012009;

        /// <summary>
        /// Both shop and trunk list these two on their Install tab in position order. Tests that
        /// sell or put pick row 0, so "chair-1" is the uid expected on the wire.
        /// </summary>
        public ShopTrunkTests()
        {
            me.itemInstallList.Add(new ItemInstallBean { uid = "chair-1", itemId = 3010000, position = 1, quantity = 1 });
            me.itemInstallList.Add(new ItemInstallBean { uid = "chair-2", itemId = 3010001, position = 2, quantity = 1 });
        }

        /// <summary>
        /// Both panels keep the NPC's side (goods or stored items) on Left and my bag on Right.
        /// Each side's ScrollRect content holds one child per row.
        /// </summary>
        private static Transform List(string panel, string side) =>
            GameObject.Find($"CharUI/{panel}/{side}").GetComponentInChildren<ScrollRect>().content;

        private static string[] Names(Transform list) =>
            Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).Find("Detail/ItemName").GetComponent<Text>().text).ToArray();

        /// <summary>Answers the open input box with a value.</summary>
        private static string Input(string value)
        {
            // The box can appear a few frames after the click, so this waits up to 100 frames. A
            // missing box fails with a message instead of a null reference.
            Assert.True(RunUntil(() => GameObject.Find("UICanvas/AlertBlueInput") != null, 100), "no input box");
            GameObject.Find("UICanvas/AlertBlueInput/InputField").GetComponent<InputField>().text = value;
            return Alert("AlertBlueInput", "BtOk");
        }

        private void OpenShop()
        {
            NpcHandler.openedNpcId = Grocer;
            // ←73 is the NPC id, a short row count, then per row a shop uid, an item id and a
            // price. Row 1 is "s-2" at 800.
            Receive(Packet(73, Grocer, (short)2, "s-1", 3010000, 500, "s-2", 3010001, 800), () => GameObject.Find("CharUI/ShopPanel") != null);
            EngineLoop.Run(2);
        }

        [Fact]
        public void ShopBuysAndSells()
        {
            OpenShop();
            Transform goods = List("ShopPanel", "Left");
            // Rows keep the packet's order.
            Assert.Equal(new[] { "蓝色木椅", "红色木椅" }, Names(goods));
            Assert.Equal("800 金币", goods.GetChild(1).Find("Detail/Price").GetComponent<Text>().text);
            // Meso is shown with thousands separators: 10000 becomes "10,000".
            Assert.Equal("10,000", GameObject.Find("ShopPanel/Right/Meso").GetComponent<Text>().text);

            // buy: pick a row, Buy, say how many: →74 npc, shop uid, count
            Press(goods.GetChild(1).gameObject);
            Click("ShopPanel/Left/BtBuy");
            Assert.Equal("请输入购买数量", Input("3"));
            DataInputStream buy = Expect(74).Body();
            // →74 carries the shop row's uid, not the item id, and the typed count as a short.
            Assert.Equal((Grocer, "s-2", (short)3), (buy.ReadInt(), buy.ReadUTF(), buy.ReadShort()));
            // ←75 carries the meso left as a long: 10,000 − 3 × 800 = 7,600.
            Receive(Packet(75, 7600L), () => GameObject.Find("ShopPanel/Right/Meso").GetComponent<Text>().text == "7,600");
            Assert.Equal(7600, me.meso);
            Assert.Equal("购买成功", Alert("AlertBlueOK", "BtOk"));
            EngineLoop.Run(15); // the bag side is redrawn 0.2 s after a deal

            // sell: my Install tab lists the chairs at their Wz price; pick one, Sell, confirm: →76 count, uids
            Press(GameObject.Find("ShopPanel/Right/Tab/Install"));
            Transform bag = List("ShopPanel", "Right");
            Assert.Equal(new[] { "蓝色木椅", "红色木椅" }, Names(bag));
            Assert.Equal("500 金币", bag.GetChild(0).Find("Detail/Price").GetComponent<Text>().text);
            EngineLoop.Step();
            bag.GetChild(0).GetComponent<Button>().onClick.Invoke();
            Click("ShopPanel/Right/BtSell");
            Assert.Equal("真要出售吗?", Alert("AlertBlueConfirm", "BtYes"));
            DataInputStream sell = Expect(76).Body();
            // →76 is a short count followed by that many uids; one selected row gives (1,
            // "chair-1").
            Assert.Equal(((short)1, "chair-1"), (sell.ReadShort(), sell.ReadUTF()));
            // The client shows the total from ←77, not one it works out from the row's price.
            Receive(Packet(77, 7850L), () => GameObject.Find("ShopPanel/Right/Meso").GetComponent<Text>().text == "7,850");
            Assert.Equal("出售成功", Alert("AlertBlueOK"));
        }

        [Fact]
        public void ShopRefusesWhatDoesNotFit()
        {
            OpenShop();

            // With nothing selected, Buy and Sell only alert. The check at the end of this test
            // proves nothing was sent.
            Click("ShopPanel/Left/BtBuy");
            Assert.Equal("请选择要购买的物品", Alert("AlertBlueOK", "BtOk"));
            Click("ShopPanel/Right/BtSell");
            Assert.Equal("请选择要出售的物品", Alert("AlertBlueOK", "BtOk"));

            // a count that is no number buys nothing
            Press(List("ShopPanel", "Left").GetChild(0).gameObject);
            Click("ShopPanel/Left/BtBuy");
            Input("很多");
            Assert.Equal("只能是数字", Alert("AlertBlueOK", "BtOk"));

            // only darts and bullets are recharged; "select all" picks every row of the tab
            Press(GameObject.Find("ShopPanel/Right/Tab/Install"));
            EngineLoop.Step();
            GameObject.Find("ShopPanel/Right/ShopRightAllSelectBtn").GetComponent<Button>().onClick.Invoke();
            // Select-all puts both Install rows into the static selectedItems.
            Assert.Equal(2, HotFix_Project.ShopItem.selectedItems.Count);
            Click("ShopPanel/Right/BtRecharge");
            Assert.Equal("请选择要充值的飞镖或子弹", Alert("AlertBlueOK", "BtOk"));
            // Settle runs enough frames that a wrongly sent request would reach the server before
            // the check below.
            Settle();
            // No buy (74), sell (76) or recharge (120) request may have gone out.
            Assert.DoesNotContain(server.Received, r => r.Command == 74 || r.Command == 76 || r.Command == 120);

            // the exit button closes the shop: →343
            Press(GameObject.Find("ShopPanel/Left/Shop.BtExit.normal.0"));
            Expect(343);
            // After →343 the panel must be gone within 5 frames.
            Assert.True(RunUntil(() => GameObject.Find("CharUI/ShopPanel") == null, 5));
        }

        [Fact]
        public void ShopBuysBackWhatWasSold()
        {
            OpenShop();

            // the buy-back page asks for the sold items (→355) and lists them at their price
            Click("ShopPanel/Left/ShopLeftBuybackBtn");
            // The request goes out at once, before any reply, and the button's label changes while
            // the buy-back page shows.
            Expect(355);
            Assert.Equal("全部", GameObject.Find("ShopPanel/Left/ShopLeftBuybackBtn/Text").GetComponent<Text>().text);
            // The last field of each ←355 row is the buy-back price, here 250, which the row
            // shows.
            Receive(Packet(355, (sbyte)1, false, "chair-9", 3010000, (short)0, (short)1, 0L, 250),
                () => Names(List("ShopPanel", "Left")).SequenceEqual(new[] { "蓝色木椅" }));
            Transform row = List("ShopPanel", "Left").GetChild(0);
            Assert.Equal("250 金币", row.Find("Detail/Price").GetComponent<Text>().text);

            // buying back takes the whole stack after a yes: →74 with its uid and quantity
            Press(row.gameObject);
            Click("ShopPanel/Left/BtBuy");
            Alert("AlertBlueConfirm", "BtYes");
            DataInputStream buy = Expect(74).Body();
            // Buy-back reuses →74 with the sold uid and its whole quantity (1). No count is asked
            // for.
            Assert.Equal((Grocer, "chair-9", (short)1), (buy.ReadInt(), buy.ReadUTF(), buy.ReadShort()));

            // the button again (after a second) shows the shop's goods
            Click("ShopPanel/Left/ShopLeftBuybackBtn");
            // A second press inside a second only alerts. The 60 frames that follow wait out that
            // guard.
            Assert.Equal("请不要操作太快", Alert("AlertBlueOK", "BtOk"));
            EngineLoop.Run(60);
            Click("ShopPanel/Left/ShopLeftBuybackBtn");
            Assert.Equal(new[] { "蓝色木椅", "红色木椅" }, Names(List("ShopPanel", "Left")));
        }

        private void OpenTrunk()
        {
            // ←169 is the keeper and the stored meso as a long. Opening the trunk sends →274 for
            // the stored items.
            Receive(Packet(169, Keeper, 5000L), () => GameObject.Find("CharUI/TrunkPanel") != null);
            Expect(274);
            EngineLoop.Run(2);
        }

        /// <summary>←274: the stored items by kind (equip, consume, install, etc); here one chair.</summary>
        private static DataOutputStream StoredChair() =>
            Packet(274, (short)0, (short)0, (short)1, "chair-5", 3010001, (short)30000, (short)1, 0L, (short)0);

        [Fact]
        public void TrunkPutsAndGetsItems()
        {
            OpenTrunk();
            Assert.Equal("5,000", GameObject.Find("TrunkPanel/Left/Coin").GetComponent<Text>().text);
            Assert.Equal("10,000", GameObject.Find("TrunkPanel/Right/Coin").GetComponent<Text>().text);
            Receive(StoredChair(), () => List("TrunkPanel", "Left").childCount == 1);
            Assert.Equal(new[] { "红色木椅" }, Names(List("TrunkPanel", "Left")));

            // get: pick the stored chair, Get, confirm: →173 uid, kind 3; ←173 asks for the list again
            Press(List("TrunkPanel", "Left").GetChild(0).gameObject);
            Click("TrunkPanel/Left/BtGet");
            Alert("AlertBlueConfirm", "BtYes");
            DataInputStream get = Expect(173).Body();
            // Kind 3 is the Install tab, the same for get (→173) and put (→172).
            Assert.Equal(("chair-5", (sbyte)3), (get.ReadUTF(), get.ReadSByte()));
            // ←173 does not edit the lists itself. The client sends a second →274 to refresh them.
            Receive(Packet(173), () => server.Received.Count(r => r.Command == 274) == 2);

            // put: my Install tab, pick a chair, Put, confirm: →172 uid, kind 3
            Press(GameObject.Find("TrunkPanel/Right/Tab/Install"));
            Assert.Equal(new[] { "蓝色木椅", "红色木椅" }, Names(List("TrunkPanel", "Right")));
            Press(List("TrunkPanel", "Right").GetChild(0).gameObject);
            Click("TrunkPanel/Right/BtPut");
            // Storing costs 100 meso. The confirm text shows the amount in red.
            Assert.Equal("保管一次需要<color=red>100</color>金币\n真要保管吗?", Alert("AlertBlueConfirm", "BtYes"));
            DataInputStream put = Expect(172).Body();
            Assert.Equal(("chair-1", (sbyte)3), (put.ReadUTF(), put.ReadSByte()));

            // ←172: the chair leaves my bag and the tab, and the stored list is asked again
            Receive(Packet(172, "chair-1"), () => server.Received.Count(r => r.Command == 274) == 3);
            Assert.DoesNotContain(me.itemInstallList, i => i.uid == "chair-1");
            Assert.Equal(new[] { "红色木椅" }, Names(List("TrunkPanel", "Right")));
        }

        [Fact]
        public void TrunkKeepsMeso()
        {
            OpenTrunk();

            // in: the box offers all my meso; →170 the amount
            Click("TrunkPanel/Right/BtInCoin");
            Assert.True(RunUntil(() => GameObject.Find("UICanvas/AlertBlueInput") != null, 10));
            // The box is prefilled with all my meso without separators: "10000".
            Assert.Equal("10000", GameObject.Find("AlertBlueInput/InputField").GetComponent<InputField>().text);
            Input("3000");
            Assert.Equal(3000, Expect(170).Body().ReadInt());
            // ←170 is my meso, then the stored meso, both longs: 10,000 − 3,000 = 7,000 and 5,000
            // + 3,000 = 8,000.
            Receive(Packet(170, 7000L, 8000L), () => GameObject.Find("TrunkPanel/Left/Coin").GetComponent<Text>().text == "8,000");
            Assert.Equal("7,000", GameObject.Find("TrunkPanel/Right/Coin").GetComponent<Text>().text);

            // out: the box offers all the stored meso; →171 the amount; no number sends nothing
            Click("TrunkPanel/Left/BtOutCoin");
            Assert.True(RunUntil(() => GameObject.Find("UICanvas/AlertBlueInput") != null, 10));
            Assert.Equal("8000", GameObject.Find("AlertBlueInput/InputField").GetComponent<InputField>().text);
            Input("五百");
            Assert.Equal("只能是数字", Alert("AlertBlueOK", "BtOk"));
            Click("TrunkPanel/Left/BtOutCoin");
            Input("500");
            Assert.Equal(500, Expect(171).Body().ReadInt());
            Settle();
            // The non-numeric try sent nothing, so there is exactly one →171.
            Assert.Single(server.Received, r => r.Command == 171);

            // exit: →344 and the panel closes
            Click("TrunkPanel/Left/BtExit");
            Expect(344);
            Assert.True(RunUntil(() => GameObject.Find("CharUI/TrunkPanel") == null, 5));
        }

        [Fact]
        public void TrunkButtonsNeedASideToActOn()
        {
            OpenTrunk();
            Receive(StoredChair(), () => List("TrunkPanel", "Left").childCount == 1);

            Click("TrunkPanel/Left/BtGet");
            Assert.Equal("请选择要取出的物品", Alert("AlertBlueOK", "BtOk"));

            // a stored row cannot be put, a bag row cannot be got
            Press(List("TrunkPanel", "Left").GetChild(0).gameObject);
            // The selection is a stored row, so Put on the bag side refuses it.
            Click("TrunkPanel/Right/BtPut");
            Assert.Equal("请选择要保管的物品", Alert("AlertBlueOK", "BtOk"));
            Press(GameObject.Find("TrunkPanel/Right/Tab/Install"));
            Press(List("TrunkPanel", "Right").GetChild(0).gameObject);
            // A bag row is selected now, so Get refuses in the same way.
            Click("TrunkPanel/Left/BtGet");
            Assert.Equal("请选择要取出的物品", Alert("AlertBlueOK", "BtOk"));
            Settle();
            Assert.DoesNotContain(server.Received, r => r.Command == 172 || r.Command == 173);
        }
    }
}
