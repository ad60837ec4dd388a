namespace HotFix_Project
{
    /// <summary>
    /// 地图 info/fieldLimit 的限制位
    /// </summary>
    [System.Flags]
    public enum FieldLimit
    {
        /// <summary>
        /// Test with (limit &amp; FieldLimit.MOVE) != 0; other bits have no names here.
        /// </summary>
        MOVE = 0x2, // 不计装备和 buff 的移动/跳跃加成
    }
}
