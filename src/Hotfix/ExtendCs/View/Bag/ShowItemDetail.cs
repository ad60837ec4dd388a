using PeltaRen;
using UnityEngine;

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

        private PeltaRen.ShowItemDetail gyShowItemDetail;

        public ShowItemDetail(PeltaRen.ShowItemDetail gyShowItemDetail)
        {
            this.gyShowItemDetail = gyShowItemDetail;
            gyShowItemDetail.hotFixEx = this;
        }
    }
}
