/*
 * Builds the shop's left scroll list, one prefab row per entry with icon, name, price and a detail
 * component. Awake caches the scroll content and creates the empty list. ReloadShopItemList
 * deletes all rows and rebuilds them from whatever list holds at that moment. Icon and name arrive
 * through callbacks, so a row exists before they are filled in.
 */
using UnityEngine;
using System.Collections.Generic;
using PeltaRen;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class ShopPanel : MonoBehaviour
    {
        public List<ShopItemData> list;
        public RectTransform leftContent;
        public bool isBuybackPage;

        void Awake()
        {
            list = new List<ShopItemData>();
            ScrollRect leftScrollRect = transform.Find("Left/ScrollView").GetComponent<ScrollRect>();
            leftContent = leftScrollRect.content;
        }

        public void ReloadShopItemList()
        {
            // 清除所有子物体
            GyUtils.Instance.DeleteAllChildren(leftContent, true);

            int length = list.Count;
            for (short i = 0; i < length; i++)
            {
                var item = list[i];
                string shopWillBuyItemUid = item.shopWillBuyItemUid;
                int itemId = item.itemId;
                int price = item.price;

                // Entries with item id 0 produce no row.
                if (itemId == 0)
                    continue;

                JSONObject itemNode = null;
                // itemNode is tested right after the call, so an entry gets a row only if the
                // callback has already run by then.
                GyUtils.Instance.GetWzStringOfItem(itemId, (JSONObject n) => { itemNode = n; });
                if (null == itemNode)
                    continue;

                GameObject shopItem = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ShopItem.prefab"), leftContent);
                var imageNode = shopItem.transform.Find("Icon");

                string itemType = GyUtils.Instance.GetItemType(itemId);
                // Ids are padded to eight digits and the first four name the folder, so 2000000
                // gives 02000000 and /Item/<type>/0200/02000000.info.icon.png.
                string strItemId = itemId.ToString().PadLeft(8, '0');
                string a = strItemId.Substring(0, 4);
                string url = "/Item/" + itemType + "/" + a + "/" + strItemId + ".info.icon.png";
                if (GyUtils.Instance.IsEquip(itemId))
                {
                    string equipType = GyUtils.Instance.GetEquipType(itemId);
                    // Equipment icons use a folder per item instead, such as
                    // /Character/<equipType>/01302000/info.icon.png.
                    url = "/Character/" + equipType + "/" + strItemId + "/info.icon.png";

                    // 装备详情
                    PeltaRen.ShowEquipDetail showEquip = imageNode.gameObject.AddComponent<PeltaRen.ShowEquipDetail>();
                    showEquip.equipId = itemId;
                    // position receives the entry's index in list.
                    showEquip.position = i;
                    showEquip.isShowOriginalXmlData = true;
                    (showEquip.hotFixEx as ShowEquipDetail).shopWillBuyItemUid = shopWillBuyItemUid;
                }
                else
                {
                    // 道具详情
                    PeltaRen.ShowItemDetail showItem = imageNode.gameObject.AddComponent<PeltaRen.ShowItemDetail>();
                    showItem.itemId = itemId;
                    showItem.position = i;
                    (showItem.hotFixEx as ShowItemDetail).shopWillBuyItemUid = shopWillBuyItemUid;
                }

                // 图标
                GyUtils.Instance.GetImage(url, (Sprite sprite) =>
                {
                    // Unity's null check skips the update if the row was destroyed, for example by
                    // another reload, before the sprite arrived.
                    if (!imageNode)
                        return;

                    var imageComponent = imageNode.GetComponent<Image>();
                    imageComponent.sprite = sprite;
                    imageComponent.SetNativeSize();
                });

                // 名称
                GyUtils.Instance.GetItemNameById(itemId, (string itemName) =>
                {
                    // Checks imageNode, a child of the row, so a destroyed row also skips the
                    // name.
                    if (!imageNode)
                        return;

                    shopItem.transform.Find("Detail/ItemName").GetComponent<Text>().text = itemName;
                });

                // 价钱
                shopItem.transform.Find("Detail/Price").GetComponent<Text>().text = price.ToString("N0") + GyUtils.S2T( GyUtils.isTw ? " 枫币" : " 金币" );
            }
        }

    }
}
