using System.Collections.Generic;

namespace PeltaRen
{
    /// <summary>Session state shared by the main assembly and the hot-fix code.</summary>
    public static class GlobalCache
    {
        /// <summary>Uid of the own (selected) character; null while none is selected.</summary>
        public static string SelectedCharacterUid { get; set; }
        public static string AccountUid;
        /// <summary>Current map: -1 = login, -3 = cash or auction shop.</summary>
        public static int MapId = -1;
        public static short MapSpawnPoint;
        public static bool ChangeMapLock;
        public static string BgmPath;
        public static readonly Dictionary<int, QuestStateBean> AllQuestState = new Dictionary<int, QuestStateBean>();
        public static readonly Dictionary<string, KeyboardBean> KeyBoardCache = new Dictionary<string, KeyboardBean>();
    }
}
