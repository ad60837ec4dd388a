using UnityEngine;

namespace PeltaRen
{
    /// <summary>One NPC (spawn data, or a display copy in shop/trunk panels); hosts HotFix_Project.Npc, which places and loads it on Start.</summary>
    public class Npc : MonoBehaviour
    {
        public object hotFixEx;
        public int id;
        public int index;
        public short x, y, fh, cy, rx0, rx1;
        public bool flip;
        /// <summary>Display-only copy.</summary>
        public bool isCopy;

        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project.Npc", this);
        }

        private void Start()
        {
            HotFix.Call(hotFixEx, "Start");
        }
    }
}
