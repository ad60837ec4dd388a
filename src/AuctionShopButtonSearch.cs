/*
 * Collects auction search filters from sibling dropdowns, toggles and an input field and sends a
 * search request for the first page. Start subscribes to the dropdowns and turns each selected
 * option index into the value the request carries, keeping it in static fields; OnClick reads the
 * toggles and text, copies all criteria into statics and writes them to the packet in a fixed
 * order. Because the criteria are static, they outlive this component and are shared by every
 * instance.
 */
using PeltaRen;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class AuctionShopButtonSearch : BaseButton
    {
        public static string searchContent;
        public static bool isFuzzySearch;
        public static bool isCashSearch;
        public static bool isCoinSearch;
        public static int dropdownItemJob;
        public static int dropdownItemLevel;
        public static int dropdownItemType;
        /// <summary>
        /// -1 is what option 0 of the gender dropdown maps to, so the default matches that first
        /// option before any change.
        /// </summary>
        public static int dropdownGender = -1;

        /// <summary>
        /// Reset to 0 on each new search.
        /// </summary>
        public static int currentPageIndex;

        protected override void Start()
        {
            base.Start();

            var main = transform.parent;
            // These locals shadow the static fields of the same names, which is why the listeners
            // assign through the fully qualified class name.
            var dropdownItemJob = main.Find("DropdownItemJob").GetComponent<Dropdown>();
            var dropdownItemLevel = main.Find("DropdownItemLevel").GetComponent<Dropdown>();
            var dropdownItemType = main.Find("DropdownItemType").GetComponent<Dropdown>();
            var dropdownGender = main.Find("DropdownGender").GetComponent<Dropdown>();

            dropdownItemJob.onValueChanged.AddListener((v) =>
            {
                // Options 0 to 2 pass through unchanged while 3, 4 and 5 become 4, 8 and 16;
                // picking option 4, for example, stores 8.
                switch (v)
                {
                    case 3:
                        HotFix_Project.AuctionShopButtonSearch.dropdownItemJob = 4;
                        break;
                    case 4:
                        HotFix_Project.AuctionShopButtonSearch.dropdownItemJob = 8;
                        break;
                    case 5:
                        HotFix_Project.AuctionShopButtonSearch.dropdownItemJob = 16;
                        break;
                    default:
                        HotFix_Project.AuctionShopButtonSearch.dropdownItemJob = v;
                        break;
                }
            });

            dropdownItemLevel.onValueChanged.AddListener((v) =>
            {
                HotFix_Project.AuctionShopButtonSearch.dropdownItemLevel = v;
            });

            dropdownItemType.onValueChanged.AddListener((v) =>
            {
                HotFix_Project.AuctionShopButtonSearch.dropdownItemType = v;
            });

            dropdownGender.onValueChanged.AddListener((v) =>
            {
                // The option index is shifted down by one, so option 0 gives -1 and option 2 gives
                // 1; an index above 3 leaves the previous value.
                switch (v)
                {
                    case 0:
                        HotFix_Project.AuctionShopButtonSearch.dropdownGender = -1;
                        break;
                    case 1:
                        HotFix_Project.AuctionShopButtonSearch.dropdownGender = 0;
                        break;
                    case 2:
                        HotFix_Project.AuctionShopButtonSearch.dropdownGender = 1;
                        break;
                    case 3:
                        HotFix_Project.AuctionShopButtonSearch.dropdownGender = 2;
                        break;
                }
            });
        }

        public override void OnClick()
        {
            // Disabled to stop repeated requests and re-enabled after a 2-second delay; the
            // callback checks for a destroyed button first.
            button.interactable = false;
            GyUtils.Instance.StartDelayExecute(() =>
            {
                if (null == button) return;
                button.interactable = true;
            }, 2);

            var main = transform.parent;
            var toggleFuzzySearch = main.Find("ToggleFuzzySearch").GetComponent<Toggle>();
            var toggleCashSearch = main.Find("ToggleCashSearch").GetComponent<Toggle>();
            var toggleCoinSearch = main.Find("ToggleCoinSearch").GetComponent<Toggle>();

            var isFuzzySearch = toggleFuzzySearch.isOn;
            var isCashSearch = toggleCashSearch.isOn;
            var isCoinSearch = toggleCoinSearch.isOn;

            // At least one currency toggle must be on, otherwise only an alert is shown and no
            // request is sent; GyUtils.isTw picks the wording.
            if (!isCashSearch && !isCoinSearch)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.isTw ? GyUtils.S2T("枫币搜索和点数搜索必须勾选一个") : "金币搜索和点券搜索必须勾选一个");
                return;
            }

            var searchContent = transform.parent.Find("SearchContent").GetComponent<InputField>();
            var searchContentWord = searchContent.text.Trim();

            HotFix_Project.AuctionShopButtonSearch.searchContent = searchContentWord;
            HotFix_Project.AuctionShopButtonSearch.isFuzzySearch = isFuzzySearch;
            HotFix_Project.AuctionShopButtonSearch.isCashSearch = isCashSearch;
            HotFix_Project.AuctionShopButtonSearch.isCoinSearch = isCoinSearch;
            HotFix_Project.AuctionShopButtonSearch.currentPageIndex = 0;

            // A new search always asks for page 0.
            int pageIndex = 0;

            // Field order here is the request layout: command, text, three flags, job, level,
            // type, gender, page, server time.
            DataOutputStream dataOut = new DataOutputStream();
            dataOut.WriteShort(ChannelCommandConstants.AUCTION_SHOP_SEARCH_SELLING_ITEMS);
            dataOut.WriteUTF(searchContentWord);
            dataOut.WriteBool(isFuzzySearch);
            dataOut.WriteBool(isCashSearch);
            dataOut.WriteBool(isCoinSearch);
            dataOut.WriteInt(HotFix_Project.AuctionShopButtonSearch.dropdownItemJob);
            dataOut.WriteInt(HotFix_Project.AuctionShopButtonSearch.dropdownItemLevel);
            dataOut.WriteInt(HotFix_Project.AuctionShopButtonSearch.dropdownItemType);
            dataOut.WriteInt(HotFix_Project.AuctionShopButtonSearch.dropdownGender);
            dataOut.WriteInt(pageIndex);
            dataOut.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(dataOut.ToByteArray());
        }
    }
}
