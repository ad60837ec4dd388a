using System;
using UnityEngine;

namespace PeltaRen
{
    /// <summary>One key binding. keyType: 0 system, 1 item, 2 skill, 3 unused system key.</summary>
    [Serializable]
    public class KeyboardBean
    {
        public string keyName;
        public string keyContent;
        public sbyte keyType;
        public string systemKeyName;

        public override string ToString()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
