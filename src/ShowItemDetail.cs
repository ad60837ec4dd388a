/*
 * Extra data for an item detail panel; the constructor attaches the new instance to the given
 * panel through its hotFixEx field, where the panel can reach it.
 */
using PeltaRen;

namespace HotFix_Project
{
    /// <summary>
    /// PeltaRen.ShowItemDetail的热更数据
    /// </summary>
    public class ShowItemDetail
    {
        public long expire;
        public string itemUid;
        public IItem item;
        public string shopWillBuyItemUid;

        public ShowItemDetail(PeltaRen.ShowItemDetail gyShowItemDetail)
        {
            gyShowItemDetail.hotFixEx = this;
        }
    }
}
