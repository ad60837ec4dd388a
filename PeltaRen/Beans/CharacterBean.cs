using System.Collections.Generic;
using UnityEngine;

namespace PeltaRen
{
    /// <summary>Data of one character; sits on every character root (the GameObject is named by uid).</summary>
    public class CharacterBean : MonoBehaviour
    {
        public string uid;
        public string characterName;
        public short level;
        public int jobId;
        public byte gender;
        public short ap, sp, fame;
        public long meso;
        public CharacterStatsBean characterStatsBean = new CharacterStatsBean();
        public List<SkillBuffBean> buffs = new List<SkillBuffBean>();
        /// <summary>position &lt; 0 = equipped, 1..n = bag, 30000 = trunk.</summary>
        public List<ItemEquipBean> itemEquipList = new List<ItemEquipBean>();
        public List<ItemConsumeBean> itemConsumeList = new List<ItemConsumeBean>();
        public List<ItemInstallBean> itemInstallList = new List<ItemInstallBean>();
        public List<ItemEtcBean> itemEtcList = new List<ItemEtcBean>();
        public List<ItemCashBean> itemCashList = new List<ItemCashBean>();
        /// <summary>The hot-fix CharacterBeanEx (cash point, attack pattern), made on Awake.</summary>
        public object hotFixEx;

        void Awake()
        {
            // As ILRuntime did: the hot-fix class is built by name; its ctor sets hotFixEx.
            if (hotFixEx == null) HotFix.New("HotFix_Project.CharacterBeanEx", this);
        }
    }
}
