using System.Collections.Generic;
using UnityEngine;

namespace PeltaRen
{
    public static class GlobalConstants
    {
        /// <summary>Offset from Wz map coordinates to UI anchored positions.</summary>
        public static readonly Vector2 VIEW_CENTER = new Vector2(400, 300);
        /// <summary>Frames per second the Wz speeds are given for.</summary>
        public const int FPS = 60;
        /// <summary>Client version of this main assembly, read by the hot-fix at run time (not a const, so that a newer
        /// hot-fix sees an older client's value); the boot check accepts "V079.5." and "V079.6.".</summary>
        public static string VERSION = "V079.6.0";
        /// <summary>Region suffix of the Wz patch archive (xmlPatch_{AREA}.zip).</summary>
        public const string AREA = "cn";
        /// <summary>iOS store review build: skip downloads and pool prefill.</summary>
        public static readonly bool IS_IOS_AUDIT = false;

        /// <summary>Default key map: every system function as an unused key (keyType 3), keyed by its system key name.
        /// keyContent is its icon under /UI/UIWindow/. The server's key list then binds them to keys.</summary>
        public static readonly IDictionary<string, KeyboardBean> KEYBOARD_BASE = BuildKeyboardBase();

        /// <summary>Default new-character parts: [face, hair, coat, pants, shoes, weapon][choice]["id"].</summary>
        public static readonly JSONObject NEW_CHAR_INFO_FEMALE = new JSONObject(
            "[[{\"id\":21000},{\"id\":21001},{\"id\":21002}]," +
            "[{\"id\":31000},{\"id\":31040},{\"id\":31050}]," +
            "[{\"id\":1041002},{\"id\":1041006},{\"id\":1041010},{\"id\":1041011}]," +
            "[{\"id\":1061002},{\"id\":1061008}]," +
            "[{\"id\":1072001},{\"id\":1072005},{\"id\":1072037},{\"id\":1072038}]," +
            "[{\"id\":1302000},{\"id\":1322005},{\"id\":1312004}]]");

        /// <summary>Pet id -> skills the pet owns (filled as the own pets' skills become known).</summary>
        public static readonly Dictionary<int, HashSet<int>> PET_OWN_SKILL = new Dictionary<int, HashSet<int>>();

        static IDictionary<string, KeyboardBean> BuildKeyboardBase()
        {
            // system function name -> KeyConfig icon index
            var functions = new (string name, int icon)[]
            {
                ("Equip", 0), ("Item", 1), ("Stat", 2), ("Skill", 3), ("Buddy", 4), ("WorldMap", 5),
                ("MiniMap", 7), ("Quest", 8), ("KeyConfig", 9), ("ChatAll", 10),
                ("Whisper", 11), ("ChatParty", 12), ("ChatBuddy", 13), ("Menu", 14), ("QuickSlot", 15),
                ("ChatWindow", 16), ("Guild", 17), ("ChatGuild", 18), ("Party", 19), ("MonsterBook", 22),
                ("CashShop", 23), ("PickUp", 50), ("Attack", 52), ("Jump", 53), ("NpcChat", 54),
                ("Face1", 100), ("Face2", 101), ("Face3", 102), ("Face4", 103), ("Face5", 104), ("Face6", 105), ("Face7", 106),
            };
            var map = new Dictionary<string, KeyboardBean>();
            foreach (var f in functions)
            {
                map.Add(f.name, new KeyboardBean { keyName = f.name, systemKeyName = f.name, keyContent = "KeyConfig.icon." + f.icon, keyType = 3 });
            }
            return map;
        }
    }
}
