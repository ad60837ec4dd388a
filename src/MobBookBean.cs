/*
 * One monster-book entry: an item id and a flag for special entries.
 */
namespace HotFix_Project
{
    public class MobBookBean
    {
        public int itemId;
        public bool isSpecial;
    }
}
