/*
 * Static slot limits for each inventory type. The private constructor means it is only used
 * through these static fields.
 */
namespace HotFix_Project
{
    class ItemMaxSlotBean
    {
        public static short equipMaxSlot;
        public static short consumeMaxSlot;
        public static short installMaxSlot;
        public static short etcMaxSlot;
        public static short cashMaxSlot;

        private ItemMaxSlotBean()
        {
        }
    }
}
