namespace HotFix_Project
{
    /// <summary>
    /// 物品扩展数据(锁定状态)
    /// </summary>
    public interface IItemEx
    {
        /// <summary>
        /// Implemented by item extension data to show or clear the item's locked state.
        /// </summary>
        void SetLock(bool isLock);
    }
}
