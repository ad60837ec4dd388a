/*
 * Etc item extras. The lock is reached through IItemEx, and sale, trade, share and quest flags are
 * plain public fields.
 */
namespace HotFix_Project
{
    public class ItemEtcBeanEx : IItemEx
    {
        public bool notSale;
        public bool only;
        public bool tradeBlock;
        public bool accountSharable;
        public bool sharableOnce;
        public sbyte tradeAvailable;
        public bool quest;
        public bool pquest;
        public bool isLock;

        public bool GetLock()
        {
            return isLock;
        }

        public void SetLock(bool isLock)
        {
            this.isLock = isLock;
        }
    }
}
