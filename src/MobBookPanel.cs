/*
 * Builds and drives the monster card book window. The left side pages through a grid of card items
 * for the chosen tab, and the right side shows details of the card picked there across four tabbed
 * pages. The static dictionaries hold the collected cards and the item-to-mob mapping. The panel
 * only reads them, to count the collection, decide which cards can be clicked and gate the detail
 * tabs. Picking a card sets selectedItemId and selectedMobId, plus the episode, reward and map
 * JSON that the right tabs then render. Small button classes page the reward list, and
 * OpenMobBookPanel creates the window from a prefab, replacing any that is already open.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Collections.Generic;
using System;

namespace HotFix_Project
{
    /// <summary>
    /// 怪物图鉴视窗
    /// </summary>
    public class MobBookPanel : MonoBehaviour
    {
        /// <summary>
        /// Collected cards grouped by card item id. A group's size is what unlocks right tabs 1 to
        /// 3, and the total across all groups feeds the collection counts.
        /// </summary>
        public static readonly Dictionary<int, List<MobBookBean>> cardDictionary = new Dictionary<int, List<MobBookBean>>();
        public static readonly Dictionary<int, int> mobIdAndItemIdDictionary = new Dictionary<int, int>();
        /// <summary>
        /// Maps a card item id to its mob id. The left grid stops filling at the first item id
        /// missing from here, so it also marks where a tab's cards end.
        /// </summary>
        public static readonly Dictionary<int, int> itemIdAndMobIdDictionary = new Dictionary<int, int>();
        public static JSONObject mobBook0238;
        /// <summary>
        /// Book text per mob, keyed by the mob id as a string. Each entry supplies the episode,
        /// reward and map nodes used by the right pages.
        /// </summary>
        public static JSONObject mobBookString;
        public int leftPageIndex;
        /// <summary>
        /// 999 means no last page is known yet. LeftCardPageChange lowers it to the current page
        /// once a page runs out of items.
        /// </summary>
        public int leftPageIndexMax;
        public int rewardPageIndex;
        /// <summary>
        /// The same 999 sentinel for the reward pages. MobBookRewardPageBtnArrowRight refuses to
        /// advance once the index equals it.
        /// </summary>
        public int rewardPageIndexMax;
        private RectTransform rt;
        private Transform leftTabSelected;
        private Transform rightTabSelected;
        private Image selectBorder;
        private Text mobName;
        private Text hp;
        private Text mp;
        private Text story;
        private Text appearMap;
        private RectTransform mobIcon;
        /// <summary>
        /// Name of the clicked left tab. LeftCardPageChange parses it as the tab number, so it must
        /// hold a numeric name other than "0" by then.
        /// </summary>
        private string leftTabSelectedName;
        private MobBookRewardPageBtnArrowLeft rewardPageBtnArrowLeft;
        private MobBookRewardPageBtnArrowRight rewardPageBtnArrowRight;
        private JSONObject episode;
        private JSONObject rewardList;
        private JSONObject mapList;
        /// <summary>
        /// Set when a card is clicked. The right tab handler ignores clicks while this id has no
        /// entry in cardDictionary.
        /// </summary>
        private int selectedItemId;
        private int selectedMobId;

        /// <summary>
        /// Resets left paging before Start wires up the UI.
        /// </summary>
        private void Awake ()
        {
            rt = transform as RectTransform;
            leftPageIndex = 0;
            leftPageIndexMax = 999;
        }

        private void Start ()
        {
            // Children of LeftTab are the tabs, and the first is taken as selected at the start.
            // Each tab needs "normal" and "selected" children, which are toggled on click.
            Transform leftTab = rt.Find("LeftTab");
            leftTabSelected = leftTab.GetChild(0);

            rt.Find("MobListPage/SearchBtn").GetComponent<Button>().interactable = false;

            selectBorder = rt.Find("MobListPage/SelectBorder").GetComponent<Image>();
            mobName = rt.Find("MobName").GetComponent<Text>();
            hp = rt.Find("RightPage_0/hp").GetComponent<Text>();
            mp = rt.Find("RightPage_0/mp").GetComponent<Text>();
            // Story and map text are the first Text inside each page's ScrollRect content.
            story = rt.Find("RightPage_1").GetComponentInChildren<ScrollRect>().content.GetComponentInChildren<Text>();
            appearMap = rt.Find("RightPage_3").GetComponentInChildren<ScrollRect>().content.GetComponentInChildren<Text>();
            mobIcon = rt.Find("RightPage_0/mobIcon") as RectTransform;

            // Arrow components are added at runtime and given this panel, so they can change the
            // page indexes and call the page methods back.
            rt.Find("MobListPage/BtnArrowLeft").gameObject.AddComponent<MobBookBtnArrowLeft>().mobBookPanel = this;
            rt.Find("MobListPage/BtnArrowRight").gameObject.AddComponent<MobBookBtnArrowRight>().mobBookPanel = this;
            rewardPageBtnArrowLeft = rt.Find("RightPage_2/BtnArrowLeft").gameObject.AddComponent<MobBookRewardPageBtnArrowLeft>();
            rewardPageBtnArrowLeft.mobBookPanel = this;
            rewardPageBtnArrowRight = rt.Find("RightPage_2/BtnArrowRight").gameObject.AddComponent<MobBookRewardPageBtnArrowRight>();
            rewardPageBtnArrowRight.mobBookPanel = this;

            for (int i = 0, childCount = leftTab.childCount; i < childCount; i++)
            {
                Transform child = leftTab.GetChild(i);
                // Each click closure captures its own child, and clicking the current tab does
                // nothing. Tab "0" shows the info page; any other tab resets paging to page 0 and
                // fills the grid from that tab's item range.
                GyUtils.AddEventTriggerEvent(child, EventTriggerType.PointerClick, (BaseEventData e) =>
                {
                    if (child == leftTabSelected)
                    {
                        return;
                    }
                    leftTabSelected.Find("normal").gameObject.SetActive(true);
                    leftTabSelected.Find("selected").gameObject.SetActive(false);
                    child.Find("normal").gameObject.SetActive(false);
                    child.Find("selected").gameObject.SetActive(true);

                    leftTabSelectedName = child.name;
                    if ("0" == leftTabSelectedName)
                    {
                        rt.Find("InfoPage").gameObject.SetActive(true);
                        rt.Find("MobListPage").gameObject.SetActive(false);
                    }
                    else
                    {
                        leftPageIndex = 0;
                        leftPageIndexMax = 999;
                        LeftCardPageChange();
                    }
                    GyUtils.Instance.PlayResourceAudio("UI/BtMouseClick");
                    // Updated after the switch, so the next click can restore this tab's normal
                    // look.
                    leftTabSelected = child;
                });
            }

            Transform rightTab = rt.Find("RightTab");
            rightTabSelected = rightTab.GetChild(0);
            for (int i = 0, childCount = rightTab.childCount; i < childCount; i++)
            {
                Transform child = rightTab.GetChild(i);
                // A right tab only opens when a card is selected and its group holds enough cards:
                // tab 1 needs 2, tab 2 needs 3 and tab 3 needs 4. Otherwise an alert is shown and
                // nothing changes. For example, a group of 3 opens tabs 0 to 2 but not tab 3.
                GyUtils.AddEventTriggerEvent(child, EventTriggerType.PointerClick, (BaseEventData e) =>
                {
                    if (child == rightTabSelected)
                    {
                        return;
                    }
                    List<MobBookBean> cardGroup;
                    if (!cardDictionary.TryGetValue(selectedItemId, out cardGroup))
                    {
                        return;
                    }
                    if ("1" == child.name && cardGroup.Count < 2)
                    {
                        GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请收集更多卡片解锁怪物信息2"));
                        return;
                    }
                    if ("2" == child.name && cardGroup.Count < 3)
                    {
                        GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请收集更多卡片解锁怪物信息3"));
                        return;
                    }
                    if ("3" == child.name && cardGroup.Count < 4)
                    {
                        GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请收集更多卡片解锁怪物信息4"));
                        return;
                    }

                    rightTabSelected.Find("normal").gameObject.SetActive(true);
                    rightTabSelected.Find("selected").gameObject.SetActive(false);
                    child.Find("normal").gameObject.SetActive(false);
                    child.Find("selected").gameObject.SetActive(true);

                    // Pages are matched to tabs by name, so tab "n" shows RightPage_n and hides
                    // the page of the tab being left.
                    rt.Find("RightPage_" + rightTabSelected.name).gameObject.SetActive(false);
                    rt.Find("RightPage_" + child.name).gameObject.SetActive(true);

                    GyUtils.Instance.PlayResourceAudio("UI/BtMouseClick");
                    if ("0" == child.name)
                    {
                        ReloadMobIcon();
                    }
                    else if ("1" == child.name)
                    {
                        story.text = GyUtils.Instance.ParseAllTextColorAndId(episode);
                    }
                    else if ("2" == child.name)
                    {
                        // Opening the reward tab restarts at the first page with the 999 sentinel.
                        rewardPageIndex = 0;
                        rewardPageIndexMax = 999;
                        RewardPageChange();
                    }
                    else if ("3" == child.name)
                    {
                        // Cleared first because each map lookup appends one line in its callback,
                        // "[street] map" when both names exist.
                        appearMap.text = "";
                        foreach (string key in mapList.keys)
                        {
                            int mapId = (int)mapList[key];
                            GyUtils.Instance.GetStringMapInfoById(mapId, (JSONObject mapNode)=> {
                                JSONObject streetName = mapNode["streetName"];
                                JSONObject mapName = mapNode["mapName"];
                                string result = "";
                                if (null != streetName)
                                {
                                    string streetNameString = streetName;
                                    result += "[" + streetNameString + "] ";
                                }
                                if (null != mapName)
                                {
                                    string mapNameString = mapName;
                                    result += mapNameString;
                                }
                                appearMap.text += result + "\r\n";
                            });
                        }
                    }
                    rightTabSelected = child;
                });
            }

            // Reward slots start invisible until RewardPageChange fills them.
            foreach (Image tmp in rt.Find("RightPage_2/Grid").GetComponentsInChildren<Image>())
            {
                tmp.color = Color.clear;
            }

            // 收集数量统计
            int totalCount = 0;
            int specialCount = 0;
            int commonCount = 0;
            foreach (KeyValuePair<int, List<MobBookBean>> pair in cardDictionary)
            {
                foreach (MobBookBean bean in pair.Value)
                {
                    totalCount++;
                    if (bean.isSpecial)
                    {
                        specialCount++;
                    }
                }
            }
            rt.Find("InfoPage/CollectCount").GetComponent<Text>().text = totalCount.ToString();
            commonCount = totalCount - specialCount;
            rt.Find("InfoPage/SpecialCollectCount").GetComponent<Text>().text = specialCount.ToString();
            rt.Find("InfoPage/CommonCollectCount").GetComponent<Text>().text = commonCount.ToString();
            // Each full 100 cards adds one level, up to 4, counted separately for common and
            // special cards; the sum is then held to 1..8. For example, 250 common and 130 special
            // give 2 + 1 = 3, and the icon loaded is index 2, since icons are numbered from 0.
            int commonLevel = Mathf.Min(commonCount / 100, 4);
            int specialLevel = Mathf.Min(specialCount / 100, 4);
            int level = commonLevel + specialLevel;
            if (level <= 1)
            {
                level = 1;
            }
            if (level >= 8)
            {
                level = 8;
            }
            rt.Find("InfoPage/Level").GetComponent<Text>().text = level.ToString();
            string item = string.Format("Assets/Editor/HotFixResources/WzImage/UI_tw/UIWindow/MonsterBook.icon.{0}.png", level - 1);
            // A copy of the loaded sprite is assigned.
            rt.Find("InfoPage/LevelIcon").GetComponent<Image>().sprite = GameObject.Instantiate(GyResourceManager.LoadAsset<Sprite>(item));
        }

        /// <summary>
        /// Shows the card grid for the current tab and leftPageIndex. Every slot is first cleared
        /// of colour, material and click handler, then up to 25 slots are filled from consecutive
        /// item ids.
        /// </summary>
        public void LeftCardPageChange ()
        {
            Transform mobListPage = rt.Find("MobListPage");
            rt.Find("InfoPage").gameObject.SetActive(false);
            mobListPage.gameObject.SetActive(true);
            selectBorder.gameObject.SetActive(false);
            Image[] gridImages = mobListPage.Find("Grid").GetComponentsInChildren<Image>();
            foreach (Image image in gridImages)
            {
                image.color = Color.clear;
                image.material = null;
                GyUtils.RemoveEventTriggerEvent(image);
            }
            // First item id of the page is 2380000, plus 1000 per tab after tab 1, plus 25 per
            // page. Tab "2" page 1 gives 2380000 + 1000 + 25 = 2381025, so the slots hold 2381025
            // to 2381049. The grid must have at least 25 images.
            int tmpItemId = 2380000 + (int.Parse(leftTabSelectedName) - 1) * 1000 + leftPageIndex * 25;
            for (int index = 0; index < 25; index++)
            {
                Image image = gridImages[index];
                int itemId = tmpItemId++;

                // The first id with no mob ends the page and records this page as the last one;
                // the remaining slots stay cleared.
                if (!itemIdAndMobIdDictionary.ContainsKey(itemId))
                {
                    leftPageIndexMax = leftPageIndex;
                    break;
                }
                string itemType = GyUtils.Instance.GetItemType(itemId);
                // The icon path comes from the zero-padded eight-digit id and its first four
                // digits: 2381025 becomes 02381025 in folder 0238.
                string itemName = (itemId).ToString().PadLeft(8, '0');
                string itemPackageName = itemName.Substring(0, 4);
                string imagePath = "/Item/" + itemType + "/" + itemPackageName + "/" + itemName + ".info.iconRaw.png";
                // The icon loads through a callback, and the slot becomes visible only then.
                GyUtils.Instance.GetImage(imagePath,
                    (Sprite sprite) =>
                    {
                        image.sprite = sprite;
                        image.color = Color.white;
                        
                    });

                // Only collected cards can be clicked; the rest are drawn with a fresh copy of the
                // grey material.
                if (cardDictionary.ContainsKey(itemId))
                {
                    GyUtils.AddEventTriggerEvent(image, EventTriggerType.PointerClick, (BaseEventData e) =>
                    {
                        // The border is reparented onto the clicked slot and centred there.
                        selectBorder.transform.SetParent(image.transform);
                        selectBorder.rectTransform.anchoredPosition = Vector2.zero;
                        selectBorder.gameObject.SetActive(true);

                        // Fires the first right tab's trigger directly, so the right side returns
                        // to page 0 for the new card.
                        rt.Find("RightTab/0").GetComponent<EventTrigger>().OnPointerClick(null);
                        selectedItemId = itemId;
                        selectedMobId = itemIdAndMobIdDictionary[itemId];
                        // Name and HP/MP arrive through callbacks and may fill in after the rest
                        // of the selection.
                        GyUtils.Instance.GetMobNameById(selectedMobId, (string n)=> {
                            mobName.text = n;
                        });
                        GyUtils.Instance.GetWzMobInfoById(selectedMobId, (JSONObject info)=> {
                            long mhp = (long)info["maxHP"];
                            long mmp = (long)info["maxMP"];
                            hp.text = "hp: " + mhp;
                            mp.text = "mp: " + mmp;
                        });
                        // Stores the book nodes that tabs 1, 2 and 3 read later.
                        JSONObject bookInfo = mobBookString[selectedMobId.ToString()];
                        episode = bookInfo["episode"];
                        rewardList = bookInfo["reward"];
                        mapList = bookInfo["map"];
                        ReloadMobIcon();
                    });
                }
                else
                {
                    Material material = GyResourceManager.LoadAsset<Material>("Assets/Editor/HotFixResources/Material/GreyColor.mat");
                    image.material = GameObject.Instantiate(material);
                }
            }
        }

        /// <summary>
        /// Replaces the preview under mobIcon with a new node carrying a Mob for selectedMobId,
        /// marked as a copy through its hotFixEx.
        /// </summary>
        private void ReloadMobIcon ()
        {
			GyUtils.Instance.DeleteAllChildren(mobIcon, true);
            GameObject iconObj = GyUtils.Instance.LoadNodeNotImage(mobIcon);
            PeltaRen.Mob mob = iconObj.AddComponent<PeltaRen.Mob>();
            mob.id = selectedMobId;
            (mob.hotFixEx as Mob).isCopy = true;
        }

        /// <summary>
        /// Shows page rewardPageIndex of rewardList, 20 items per page. All slots are cleared
        /// first: hidden, parent renamed "0" and any detail component removed, so a slot keeps
        /// nothing from an earlier page.
        /// </summary>
        public void RewardPageChange ()
        {
            Image[] rewardImages = rt.Find("RightPage_2/Grid").GetComponentsInChildren<Image>();
            foreach (Image image in rewardImages)
            {
                image.color = Color.clear;
                image.transform.parent.name = "0";
                PeltaRen.ShowEquipDetail showEquipDetail = image.gameObject.GetComponent<PeltaRen.ShowEquipDetail>();
                if (null != showEquipDetail)
                {
                    Destroy(showEquipDetail);
                }
                PeltaRen.ShowItemDetail showItemDetail = image.gameObject.GetComponent<PeltaRen.ShowItemDetail>();
                if (null != showItemDetail)
                {
                    Destroy(showItemDetail);
                }
            }
            // Walks list indexes from 20*page up to 20*page+19, and reaching the list's end
            // records this page as the last. With 45 rewards, page 2 shows indexes 40 to 44 and
            // sets rewardPageIndexMax to 2.
            for (int beginIndex = 20 * rewardPageIndex, endIndex = 20 * (rewardPageIndex + 1); beginIndex < endIndex; beginIndex++)
            {
                if (beginIndex >= rewardList.Count)
                {
                    rewardPageIndexMax = rewardPageIndex;
                    break;
                }
                Image image = rewardImages[beginIndex % 20];
                int itemId = (int)rewardList[beginIndex];
                // The slot's parent is renamed to the item id.
                image.transform.parent.name = itemId.ToString();
                GyUtils.ShowIcon(image.gameObject, itemId, 1, true);
                image.color = Color.white;
                // Equipment gets an equip detail component; anything else gets an item detail
                // component.
                if (GyUtils.Instance.IsEquip(itemId))
                {
                    PeltaRen.ShowEquipDetail showEquipDetail = image.gameObject.AddComponent<PeltaRen.ShowEquipDetail>();
                    showEquipDetail.equipId = itemId;
                    showEquipDetail.isShowOriginalXmlData = true;
                }
                else
                {
                    image.gameObject.AddComponent<PeltaRen.ShowItemDetail>().itemId = itemId;
                }
            }
        }
    }

    /// <summary>
    /// Steps the reward list back one page, stopping at page 0.
    /// </summary>
    public class MobBookRewardPageBtnArrowLeft : BaseButton
    {
        public MobBookPanel mobBookPanel;

        public override void OnClick ()
        {
            if (mobBookPanel.rewardPageIndex <= 0)
            {
                return;
            }
            mobBookPanel.rewardPageIndex--;
            mobBookPanel.RewardPageChange();
        }
    }

    /// <summary>
    /// Steps forward one page unless the current page is recorded as the last.
    /// </summary>
    public class MobBookRewardPageBtnArrowRight : BaseButton
    {
        public MobBookPanel mobBookPanel;

        public override void OnClick ()
        {
            if (mobBookPanel.rewardPageIndex == mobBookPanel.rewardPageIndexMax)
            {
                return;
            }
            mobBookPanel.rewardPageIndex++;
            mobBookPanel.RewardPageChange();
        }
    }

	/// <summary>
	/// Opens the card book window. Any object named MobBookPanel is destroyed first, and the prefab
	/// is placed under _TCKCanvas or, if that is absent, under UICanvas/CharUI. The panel
	/// components are then added.
	/// </summary>
	public class OpenMobBookPanel : BaseButton
	{

		/// <summary>
		/// 打开怪物图鉴窗口
		/// </summary>
		public override void OnClick()
		{
            GameObject mobBookPanel = GameObject.Find("MobBookPanel");
            if (null != mobBookPanel)
            {
                GameObject.Destroy(mobBookPanel);
            }
            Transform TCK = GameObject.Find("TCK").transform.Find("_TCKCanvas");
            if (null == TCK)
            {
                TCK = GameObject.Find("UICanvas").transform.Find("CharUI");
            }
            GameObject MobBookPanel = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/MobBookPanel.prefab");
            GameObject go = GyUtils.Instance.InstantiateGameObject(MobBookPanel, TCK);
            go.AddComponent<PanelScaleInMobile>();
            go.transform.Find("BtnClose").gameObject.AddComponent<MobBookBtnClose>();
            // MobBookPanel is added after the close button is set up, and its Start then runs
            // against the instantiated prefab.
            go.AddComponent<MobBookPanel>();

            // Triggers the pointer-down action of the ButtonEffect above this button's parent.
            PeltaRen.ButtonEffect ButtonEffect = transform.parent.GetComponentInParent<PeltaRen.ButtonEffect>();
            ButtonEffect.PointerDownAction.Invoke(null);
        }
    }
}
