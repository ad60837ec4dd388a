/*
 * Sets up the auction shop window once, from Start. It attaches click handlers to the buttons and
 * inventory tabs, places a copy of the player's character in the preview slot, and fills the name,
 * cash point and coin labels. It then resets the shared search filters and sends a request for the
 * first page of listings. LoadCharacter and LoadInventory depend on rt being set first.
 */
using UnityEngine;
using UnityEngine.UI;
using PeltaRen;


namespace HotFix_Project
{
    class AuctionShopCanvas : MonoBehaviour
    {
        /// <summary>
        /// Root of the window. Each lookup uses a path under it, so a renamed or moved node makes
        /// Find return null and the chained call throw.
        /// </summary>
        private RectTransform rt;

        private void Start()
        {
            this.rt = this.transform as RectTransform;

            rt.Find("Panel/BtExit").gameObject.AddComponent<AuctionShopButtonExit>();
            rt.Find("Panel/BtSellRegistration").gameObject.AddComponent<AuctionShopButtonSellRegistration>();
            rt.Find("Panel/BtCancelSell").gameObject.AddComponent<AuctionShopButtonCancelSell>();
            rt.Find("Panel/Charge").gameObject.AddComponent<CashShopButtonCharge>();
            rt.Find("Panel/MainPanel/Top/BtSearch").gameObject.AddComponent<AuctionShopButtonSearch>();

            this.LoadCharacter();
            var player = GyUtils.Instance.FindMyPlayerData();
            rt.Find("Panel/PlayerName").GetComponent<Text>().text = player.characterName;
            this.LoadInventory();

            // The as cast gives null if hotFixEx holds another type, and reading cashPoint then
            // throws.
            CharacterBeanEx playerEx = player.hotFixEx as CharacterBeanEx;
            // "N0" adds group separators and no decimals, so 1234567 shows as 1,234,567 in an
            // English culture.
            rt.Find("Panel/CashPoint").GetComponent<Text>().text = playerEx.cashPoint.ToString("N0");
            rt.Find("Panel/Coin").GetComponent<Text>().text = player.meso.ToString("N0");

            bool isFuzzySearch = false;
            bool isCashSearch = true;
            bool isCoinSearch = true;
            int dropdownItemJob = 0;
            int dropdownItemLevel = 0;
            int dropdownItemType = 0;
            string searchContent = "";
            // The filter fields on AuctionShopButtonSearch are static, so they keep their values
            // between openings of the window. They are reset here to the same defaults that this
            // opening request sends.
            AuctionShopButtonSearch.searchContent = searchContent;
            AuctionShopButtonSearch.isFuzzySearch = isFuzzySearch;
            AuctionShopButtonSearch.isCashSearch = isCashSearch;
            AuctionShopButtonSearch.isCoinSearch = isCoinSearch;
            AuctionShopButtonSearch.dropdownItemJob = dropdownItemJob;
            AuctionShopButtonSearch.dropdownItemLevel = dropdownItemLevel;
            AuctionShopButtonSearch.dropdownItemType = dropdownItemType;
            AuctionShopButtonSearch.dropdownGender = -1;
            int pageIndex = 0;
            // Fields go out in order with no tags, so their order and widths form the message
            // layout: short, UTF string, three bools, five ints, then a long.
            var outputStream = new DataOutputStream();
            outputStream.WriteShort(ChannelCommandConstants.AUCTION_SHOP_SEARCH_SELLING_ITEMS);
            outputStream.WriteUTF(searchContent);
            outputStream.WriteBool(isFuzzySearch);
            outputStream.WriteBool(isCashSearch);
            outputStream.WriteBool(isCoinSearch);
            outputStream.WriteInt(AuctionShopButtonSearch.dropdownItemJob);
            outputStream.WriteInt(dropdownItemLevel);
            outputStream.WriteInt(dropdownItemType);
            outputStream.WriteInt(AuctionShopButtonSearch.dropdownGender);
            outputStream.WriteInt(pageIndex);
            outputStream.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(outputStream.ToByteArray());

        }

        /// <summary>
        /// Each tab gets the same handler with no settings, so nothing here tells the tabs apart
        /// beyond the node the handler sits on.
        /// </summary>
        private void LoadInventory()
        {
            rt.Find("Panel/PlayerInventory/Tab/Equip").gameObject.AddComponent<ChangeAuctionShopInventoryPanelContent>();
            rt.Find("Panel/PlayerInventory/Tab/Consume").gameObject.AddComponent<ChangeAuctionShopInventoryPanelContent>();
            rt.Find("Panel/PlayerInventory/Tab/Install").gameObject.AddComponent<ChangeAuctionShopInventoryPanelContent>();
            rt.Find("Panel/PlayerInventory/Tab/Etc").gameObject.AddComponent<ChangeAuctionShopInventoryPanelContent>();
            rt.Find("Panel/PlayerInventory/Tab/Pet").gameObject.AddComponent<ChangeAuctionShopInventoryPanelContent>();
        }

        /// <summary>
        /// Copies the player's look onto a new "CashShopPlayer" under Panel/Player, slot by slot.
        /// Base slots come from PeltaRen.CharacterLoader and the rest from the
        /// HotFix_Project.CharacterLoader behind hotFixEx. A slot not copied here is not carried
        /// over to the preview.
        /// </summary>
        private void LoadCharacter()
        {
            var charLoader = GyUtils.Instance.FindMyPlayer().GetComponent<PeltaRen.CharacterLoader>();
            var charLoaderEx = charLoader.hotFixEx as global::HotFix_Project.CharacterLoader;

            var cashPlayer = GyUtils.Instance.CreatePlayer("CashShopPlayer");
            // This local rt shadows the field, which is why the parent lookup uses this.rt.
            var rt = cashPlayer.transform as RectTransform;
            rt.SetParent(this.rt.Find("Panel/Player"));
            // SetParent keeps world position by default, so localPosition is zeroed to place the
            // character on the Panel/Player anchor.
            rt.localPosition = Vector3.zero;

            var cashCharLoader = cashPlayer.GetComponent<PeltaRen.CharacterLoader>();
            var cashCharLoaderEx = cashCharLoader.hotFixEx as global::HotFix_Project.CharacterLoader;

            cashCharLoader.skin = charLoader.skin;
            cashCharLoader.face = charLoader.face;
            cashCharLoader.hair = charLoader.hair;
            cashCharLoader.cap = charLoader.cap;
            cashCharLoader.coat = charLoader.coat;
            cashCharLoader.pants = charLoader.pants;
            cashCharLoader.shoes = charLoader.shoes;
            cashCharLoader.weapon = charLoader.weapon;

            cashCharLoaderEx.longcoat = charLoaderEx.longcoat;
            cashCharLoaderEx.glove = charLoaderEx.glove;
            cashCharLoaderEx.shield = charLoaderEx.shield;
            cashCharLoaderEx.accessoryFrontlet = charLoaderEx.accessoryFrontlet;
            cashCharLoaderEx.accessoryEye = charLoaderEx.accessoryEye;
            cashCharLoaderEx.accessoryEar = charLoaderEx.accessoryEar;

            cashCharLoaderEx.cashCap = charLoaderEx.cashCap;
            cashCharLoaderEx.cashCape = charLoaderEx.cashCape;
            cashCharLoaderEx.cashCoat = charLoaderEx.cashCoat;
            cashCharLoaderEx.cashPants = charLoaderEx.cashPants;
            cashCharLoaderEx.cashShoes = charLoaderEx.cashShoes;
            cashCharLoaderEx.cashWeapon = charLoaderEx.cashWeapon;
            cashCharLoaderEx.cashLongcoat = charLoaderEx.cashLongcoat;
            cashCharLoaderEx.cashGlove = charLoaderEx.cashGlove;
            cashCharLoaderEx.cashShield = charLoaderEx.cashShield;
            cashCharLoaderEx.cashAccessoryFrontlet = charLoaderEx.cashAccessoryFrontlet;
            cashCharLoaderEx.cashAccessoryEye = charLoaderEx.cashAccessoryEye;
            cashCharLoaderEx.cashAccessoryEar = charLoaderEx.cashAccessoryEar;
            cashCharLoaderEx.cashAccessoryNecklace = charLoaderEx.cashAccessoryNecklace;

        }
    }
}
