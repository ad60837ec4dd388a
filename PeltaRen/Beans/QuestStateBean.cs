namespace PeltaRen
{
    public class QuestStateBean
    {
        public int questId;
        public int npcId;
        /// <summary>0 = can start, 1 = started, 2 = done.</summary>
        public sbyte state;
        /// <summary>The hot-fix QuestStateBeanEx (kill and item requirements).</summary>
        public object hotFixEx;
    }
}
