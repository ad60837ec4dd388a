namespace HotFix_Project
{
    /// <summary>
    /// 层编号 (与 LayerMask.NameToLayer 一致)
    /// </summary>
    public enum EmLayerMask
    {
        /// <summary>
        /// Values are layer indices, not masks: 1 &lt;&lt; REACTOR gives mask 0x400000.
        /// </summary>
        MAP = 6,           // Foothold
        MAP_OBSTACLE = 19, // Obstacle, 玩家碰到受伤
        REACTOR = 22,      // Reactor
    }
}
