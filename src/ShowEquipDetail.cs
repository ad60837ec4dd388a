/*
 * Extra data for an equipment detail panel; the constructor attaches the new instance to the given
 * panel through its hotFixEx field.
 */
namespace HotFix_Project
{
    /// <summary>
    /// PeltaRen.ShowEquipDetail的热更数据
    /// </summary>
    public class ShowEquipDetail
    {
        public string shopWillBuyItemUid;
        public bool isShowSuitPanel;

        public ShowEquipDetail(PeltaRen.ShowEquipDetail gyShowEquipDetail)
        {
            gyShowEquipDetail.hotFixEx = this;
        }
    }
}
