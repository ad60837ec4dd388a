/*
 * Quest completion needs: item counts to hold and mob kill counts. QuestStateBeanEx groups both
 * lists for a quest state.
 */
using System.Collections.Generic;

namespace HotFix_Project
{
    class QuestEndNeedItemBean
    {
        public int itemId;
        public short needCount;
    }

    class QuestEndKillMobBean
    {
        public int mobId;
        public short killedCount;
        public short needKillCount;
    }

    class QuestStateBeanEx
    {
        /// <summary>
        /// Readonly fixes only the list reference; entries are still added and removed in place.
        /// </summary>
        public readonly List<QuestEndKillMobBean> questEndKillMobList = new List<QuestEndKillMobBean>();
        public readonly List<QuestEndNeedItemBean> questEndNeedItemList = new List<QuestEndNeedItemBean>();
    }
}
