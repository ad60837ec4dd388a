namespace PeltaRen
{
    public static class NpcHandler
    {
        /// <summary>Id of the NPC whose dialog is open; 0 = none.</summary>
        public static int openedNpcId;
    }
}
