using System.Collections.Generic;
using UnityEngine;

namespace PeltaRen
{
    /// <summary>One monster (spawn data from cmd 63 or a mob-book copy); hosts HotFix_Project.Mob, which loads it on Start.</summary>
    public class Mob : MonoBehaviour
    {
        public object hotFixEx;

        /// <summary>Map-unique index.</summary>
        public int index;
        /// <summary>Template id; link is the linked template (0 = none).</summary>
        public int id, link;
        public short x, y, fh, cy, rx0, rx1;
        public bool flip, undead;
        public short speed;
        public List<SkillBuffBean> buffs = new List<SkillBuffBean>();

        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project.Mob", this);
        }

        private void Start()
        {
            HotFix.Call(hotFixEx, "Start");
        }
    }
}
