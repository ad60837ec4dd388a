// Stand-in for WzComparerR2's Wz_Structure: the value type of GyResourceManager.WZ_CACHE, which nothing fills (the game data is read from xml), so it holds nothing and Clear() has nothing to release.
namespace WzComparerR2.WzLib
{
    public class Wz_Structure
    {
        public void Clear() { }
    }
}
