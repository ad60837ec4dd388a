/*
 * The cash shop window's root component. On Start it attaches button and tab behaviours to named
 * child nodes and resets the voucher toggle. It then builds a copy of the local player's avatar
 * inside the panel and fills in the name, cash point and meso texts. The toggle is kept in a
 * static field, so isUseVoucherPoint can be read without a reference to the window. The avatar
 * copy takes its equipment fields from both the player's CharacterLoader and that loader's hot-fix
 * extension.
 */
using UnityEngine;
using UnityEngine.UI;
using PeltaRen;

namespace HotFix_Project
{
    /// <summary>
    /// 商城界面 (对应 AuctionShopCanvas)
    /// </summary>
    class CashShopCanvas : MonoBehaviour
    {
        private static Toggle useVoucherPoint;

        /// <summary>
        /// 是否使用抵用券购买
        /// </summary>
        public static bool isUseVoucherPoint
        {
            // False until a window's Start has stored its toggle; after that it follows the
            // toggle's current state.
            get { return null != useVoucherPoint && useVoucherPoint.isOn; }
        }

        private RectTransform rt;

        private void Start()
        {
            this.rt = this.transform as RectTransform;

            rt.Find("Panel/BtExit").gameObject.AddComponent<CashShopButtonExit>();
            rt.Find("Panel/Charge").gameObject.AddComponent<CashShopButtonCharge>();
            rt.Find("Panel/BtBuyAvatar").gameObject.AddComponent<CashShopButtonBuyAvatar>();
            rt.Find("Panel/BtDefaultAvatar").gameObject.AddComponent<CashShopButtonDefaultAvatar>();
            rt.Find("Panel/BtRebate").gameObject.AddComponent<CashShopButtonRebate>();
            rt.Find("Panel/BtExTrunk").gameObject.AddComponent<CashShopButtonExTrunk>();
            rt.Find("Panel/BtExEquip").gameObject.AddComponent<CashShopButtonExEquip>();
            rt.Find("Panel/BtExConsume").gameObject.AddComponent<CashShopButtonExConsume>();
            rt.Find("Panel/BtExInstall").gameObject.AddComponent<CashShopButtonExInstall>();
            rt.Find("Panel/BtExEtc").gameObject.AddComponent<CashShopButtonExEtc>();
            rt.Find("Panel/BtExPet").gameObject.AddComponent<CashShopButtonExPet>();

            // Each Start overwrites the static toggle with this window's own toggle and switches
            // it off, so every opening begins without voucher use.
            useVoucherPoint = rt.Find("Panel/UseVoucherPoint").GetComponent<Toggle>();
            useVoucherPoint.isOn = false;

            // 商品分类, 节点名为分类id (sn / 100000), 第一个默认选中
            CashShopTabKind.prevClickTabKind = null;
            // With the previous selection cleared just above, every child of TabKinds gets a
            // CashShopTabKind holding the window's RectTransform.
            Transform tabKinds = rt.Find("Panel/CashShopPanel/TabKinds");
            for (int i = 0; i < tabKinds.childCount; i++)
            {
                tabKinds.GetChild(i).gameObject.AddComponent<CashShopTabKind>().cashShopCanvas = rt;
            }

            // The avatar copy is built before the texts are filled. The name, cash point and meso
            // all come from the same player bean.
            this.LoadCharacter();
            var player = GyUtils.Instance.FindMyPlayerData();
            rt.Find("Panel/PlayerName").GetComponent<Text>().text = player.characterName;
            this.LoadInventory();

            // The cash point is a field of the bean's hot-fix extension, not of the bean itself,
            // so it is read through hotFixEx.
            CharacterBeanEx playerEx = player.hotFixEx as CharacterBeanEx;
            // "N0" adds group separators and no decimals, so 1234567 shows as "1,234,567" under an
            // English culture.
            rt.Find("Panel/CashPoint").GetComponent<Text>().text = playerEx.cashPoint.ToString("N0");
            rt.Find("Panel/Coin").GetComponent<Text>().text = player.meso.ToString("N0");
        }

        /// <summary>
        /// All five inventory tabs get the same component type, and nothing here tells each one
        /// which tab it sits on.
        /// </summary>
        private void LoadInventory()
        {
            rt.Find("Panel/PlayerInventory/Tab/Equip").gameObject.AddComponent<ChangeCashShopItemsPanelContent>();
            rt.Find("Panel/PlayerInventory/Tab/Consume").gameObject.AddComponent<ChangeCashShopItemsPanelContent>();
            rt.Find("Panel/PlayerInventory/Tab/Install").gameObject.AddComponent<ChangeCashShopItemsPanelContent>();
            rt.Find("Panel/PlayerInventory/Tab/Etc").gameObject.AddComponent<ChangeCashShopItemsPanelContent>();
            rt.Find("Panel/PlayerInventory/Tab/Pet").gameObject.AddComponent<ChangeCashShopItemsPanelContent>();
        }

        /// <summary>
        /// Creates a second avatar named CashShopPlayer at the origin of Panel/Player and gives it
        /// the local player's look. Base slots come from the main-assembly CharacterLoader;
        /// longcoat, glove, shield, accessories and every cash slot come from its hot-fix
        /// CharacterLoader, on both sides.
        /// </summary>
        private void LoadCharacter()
        {
            var charLoader = GyUtils.Instance.FindMyPlayer().GetComponent<PeltaRen.CharacterLoader>();
            var charLoaderEx = charLoader.hotFixEx as global::HotFix_Project.CharacterLoader;

            var cashPlayer = GyUtils.Instance.CreatePlayer("CashShopPlayer");
            // This local rt is the new avatar's transform and shadows the field. this.rt still
            // refers to the window.
            var rt = cashPlayer.transform as RectTransform;
            rt.SetParent(this.rt.Find("Panel/Player"));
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

            // Cash slots are copied too, so the copy wears the same cash items as the player.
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
