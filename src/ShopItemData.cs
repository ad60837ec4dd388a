/*
 * Plain record of one shop entry: uid, item id and price.
 */
namespace HotFix_Project
{
    public class ShopItemData
    {
        public string shopWillBuyItemUid;
        public int itemId;
        public int price;
    }

}
