namespace HotFix_Project
{
    /// <summary>
    /// Wz 传送门类型 (portal/pt)
    /// 0 sp 出生点, 6 tp 时空门 (不建碰撞体, 不在这里)
    /// </summary>
    public enum PortalType : byte
    {
        AREA_USE_BUTTON = 1,          // pi 隐藏, 按上键
        AREA_USE_BUTTON_ANIMATED = 2, // pv 可见, 按上键
        AREA = 3,                     // pc 碰到即传送
        AREA_EFFECT_1 = 4,            // pg 可见, 可开关
        TIMING_OPEN_WALL = 5,         // pgi 隐藏, 定时开放
        AREA_EFFECT = 7,              // ps 可见, 脚本
        AREA_USE_BUTTON_1 = 8,        // psi 隐藏, 脚本, 按上键
        /// <summary>
        /// Values must match the pt field, so they are not renumbered; 6 and 0 are deliberately
        /// absent.
        /// </summary>
        UPRIGHT_USE_BUTTON = 12,      // pcj 垂直跳跃
    }
}
