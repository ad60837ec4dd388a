// Stand-in for WzComparerR2's Wz_Structure: a loaded Wz file set (the value type of GyResourceManager.WZ_CACHE); Clear() releases what it holds.
using System.Collections.Generic;

namespace WzComparerR2.WzLib
{
    public class Wz_Structure
    {
        // Paths of the Wz files opened into this structure.
        public readonly List<string> wz_files = new List<string>();

        public void Clear()
        {
            wz_files.Clear();
        }
    }
}
