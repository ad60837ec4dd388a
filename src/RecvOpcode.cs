namespace HotFix_Project
{
    /// <summary>
    /// ChannelCommandConstants 里没有的指令
    /// </summary>
    public enum RecvOpcode : short
    {
        /// <summary>
        /// 每日任务记录: long time
        /// </summary>
        ADD_QUEST_DAY = 364,
    }
}
