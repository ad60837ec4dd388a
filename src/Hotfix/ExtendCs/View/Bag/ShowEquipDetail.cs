namespace HotFix_Project
{
    /// <summary>
    /// PeltaRen.ShowEquipDetail的热更数据
    /// </summary>
    public class ShowEquipDetail
    {
        public string shopWillBuyItemUid;
        public bool isShowSuitPanel;

        private PeltaRen.ShowEquipDetail gyShowEquipDetail;

        public ShowEquipDetail(PeltaRen.ShowEquipDetail gyShowEquipDetail)
        {
            this.gyShowEquipDetail = gyShowEquipDetail;
            gyShowEquipDetail.hotFixEx = this;
        }
    }
}
