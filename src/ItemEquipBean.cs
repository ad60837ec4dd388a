/*
 * Equipment extras that keep a link to their ItemEquipBean, a potential-stat bean and a JSON
 * string of potential entries. Each Get…FromJson method sums one stat over all entries on first
 * call and caches the total in a field that starts at -1.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    public class ItemEquipBeanEx : IItemEx
    {
        public int bossDamage;
        public int criticalStrikeRate;
        public int criticalStrikeDamage;
        public short usedGoldHammer;
        public string itemNameUp;
        public string itemNameDown;
        public string borderLightColor;
        public string outLightColor;
        public string flowLightColor;
        public string bgColor;
        /// <summary>
        /// Expected to be a JSON object whose values are objects of stat fields; GetDataFromJson
        /// reads one stat from each.
        /// </summary>
        public string json;
        public bool notSale;
        public bool only;
        public bool tradeBlock;
        public bool accountSharable;
        public bool sharableOnce;
        public sbyte tradeAvailable;
        public bool quest;
        public bool pquest;
        public bool isLock;
        public ItemEquipPotentialBean potentialBean;
        public ItemEquipBean gyItemEquipBean;

        /// <summary>
        /// -1 means not read yet. A total that is really -1 looks the same, so it is parsed again
        /// on every call. The caches are not reset if json changes later.
        /// </summary>
        private short strengthFromJson = -1;
        private short dexterityFromJson = -1;
        private short intelligenceFromJson = -1;
        private short luckFromJson = -1;
        private short hpFromJson = -1;
        private short mpFromJson = -1;
        private short watkFromJson = -1;
        private short matkFromJson = -1;
        private short criticalStrikeRateFromJson = -1;
        private short criticalStrikeDamageFromJson = -1;

        public ItemEquipBeanEx(ItemEquipBean bean)
        {
            this.gyItemEquipBean = bean;
            // The potential bean gets a back-reference to this object, so the two are created
            // together.
            potentialBean = new ItemEquipPotentialBean(this);
        }

        // json中力量属性
        public short GetStrengthFromJson()
        {
            // Returns the cached total after the first successful read; the other getters follow
            // the same pattern with their own field.
            if (-1 != strengthFromJson)
            {
                return strengthFromJson;
            }

            strengthFromJson = GetDataFromJson("strength");
            return strengthFromJson;
        }

        // json中敏捷属性
        public short GetDexterityFromJson()
        {
            if (-1 != dexterityFromJson)
            {
                return dexterityFromJson;
            }

            dexterityFromJson = GetDataFromJson("dexterity");
            return dexterityFromJson;
        }

        // json中智力属性
        public short GetIntelligenceFromJson()
        {
            if (-1 != intelligenceFromJson)
            {
                return intelligenceFromJson;
            }

            intelligenceFromJson = GetDataFromJson("intelligence");
            return intelligenceFromJson;
        }

        // json中幸运属性
        public short GetLuckFromJson()
        {
            if (-1 != luckFromJson)
            {
                return luckFromJson;
            }

            luckFromJson = GetDataFromJson("luck");
            return luckFromJson;
        }

        // json中hp属性
        public short GetHpFromJson()
        {
            if (-1 != hpFromJson)
            {
                return hpFromJson;
            }

            hpFromJson = GetDataFromJson("hp");
            return hpFromJson;
        }

        // json中mp属性
        public short GetMpFromJson()
        {
            if (-1 != mpFromJson)
            {
                return mpFromJson;
            }

            mpFromJson = GetDataFromJson("mp");
            return mpFromJson;
        }

        // json中物理攻击属性
        public short GetWatkFromJson()
        {
            if (-1 != watkFromJson)
            {
                return watkFromJson;
            }

            watkFromJson = GetDataFromJson("watk");
            return watkFromJson;
        }

        // json中魔法攻击属性
        public short GetMatkFromJson()
        {
            if (-1 != matkFromJson)
            {
                return matkFromJson;
            }

            matkFromJson = GetDataFromJson("matk");
            return matkFromJson;
        }

        // json中爆击率
        public short GetCriticalStrikeRateFromJson()
        {
            if (-1 != criticalStrikeRateFromJson)
            {
                return criticalStrikeRateFromJson;
            }

            criticalStrikeRateFromJson = GetDataFromJson("criticalStrikeRate");
            return criticalStrikeRateFromJson;
        }

        // json中爆伤
        public short GetCriticalStrikeDamageFromJson()
        {
            if (-1 != criticalStrikeDamageFromJson)
            {
                return criticalStrikeDamageFromJson;
            }

            criticalStrikeDamageFromJson = GetDataFromJson("criticalStrikeDamage");
            return criticalStrikeDamageFromJson;
        }

        /// <summary>
        /// Returns 0 when json is null, and logs and returns 0 when it is empty. Otherwise it adds
        /// the stat from every entry that has it. For example,
        /// {"a":{"strength":3},"b":{"strength":5}} gives 8 for "strength".
        /// </summary>
        private short GetDataFromJson(string statName)
        {
            short data = 0;

            if (null != json)
            {
                if (string.IsNullOrEmpty(json))
                {
                    Debug.LogError(string.Format("装备json属性IsNullOrEmpty, 位置: {0}", gyItemEquipBean.position));
                }
                else
                {
                    // If parsing throws, the error is logged with the item position, and any total
                    // added before the throw is still returned.
                    try
                    {
                        var jsonObject = new JSONObject(json);
                        foreach (var potentialTitleCode in jsonObject.keys)
                        {
                            var potentialObject = jsonObject[potentialTitleCode];
                            if (potentialObject.HasField(statName))
                            {
                                // Each value goes through int to short, and the sum is a short, so
                                // totals above 32767 wrap.
                                data += (short)(int)potentialObject[statName];
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(string.Format("装备json属性解析异常, 位置: {0}\n{1}", gyItemEquipBean.position, e));
                    }
                }
            }

            return data;
        }

        public bool GetLock()
        {
            return isLock;
        }

        public void SetLock(bool isLock)
        {
            this.isLock = isLock;
        }
    }

    /// <summary>
    /// Potential stat values for one equipment item, with a back-reference to the owning
    /// ItemEquipBeanEx set at construction.
    /// </summary>
    public class ItemEquipPotentialBean
    {
        public short strength;
        public short dexterity;
        public short intelligence;
        public short luck;
        public short hp;
        public short mp;
        public short watk;
        public short matk;
        public short wdef;
        public short mdef;
        public short accuracy;
        public short evade;
        public short speed;
        public short jump;

        public int bossDamage;
        public int criticalStrikeRate;
        public int criticalStrikeDamage;
        public ItemEquipBeanEx itemEquipBeanEx;

        public ItemEquipPotentialBean(ItemEquipBeanEx itemEquipBeanEx)
        {
            this.itemEquipBeanEx = itemEquipBeanEx;
        }
    }
}
