/*
 * Classifies item ids by the arithmetic of their decimal digits: the millions digit gives the
 * inventory kind and the ten-thousands prefix gives the equip slot. It turns those into Wz folder
 * and file paths and fetches JSON nodes for items, maps, mobs, skills, NPCs and quests through
 * GetJSON callbacks. The inventory helpers pick one of a character's five per-kind lists by the
 * millions digit and scan it by id and position. They default to the player's own character from
 * FindMyPlayerData. Lookups report missing data as null, an empty string or 0 instead of throwing,
 * and the buff checks match SkillBuffBean entries by skillId.
 */
using System;
using System.Collections.Generic;
using PeltaRen;

namespace HotFix_Project
{
    /// <summary>
    /// GyUtils: 道具 id 规则, 背包, buff, Wz 名字查询
    /// </summary>
    public partial class GyUtils
    {
        #region 道具 id 规则

        /// <summary>1 装备, 2 消耗, 3 设置, 4 其他, 5 特殊(现金/宠物)</summary>
        public byte GetItemTypeId(int itemId)
        {
            // Integer division keeps the millions digit, so 2000000 gives 2 and 1302000 gives 1;
            // faces and hair below 1000000 give 0.
            return (byte)(itemId / 1000000);
        }

        /// <summary>Item.wz 下的目录名</summary>
        public string GetItemType(int itemId)
        {
            // Pets sit in 5000000–5000999 and also have millions digit 5, so this check must come
            // before the switch or they would map to "Cash".
            if (IsPet(itemId))
            {
                return "Pet";
            }
            switch (itemId / 1000000)
            {
                case 1:
                    return "Equip";
                case 2:
                    return "Consume";
                case 3:
                    return "Install";
                case 4:
                    return "Etc";
                case 5:
                    return "Cash";
                case 9:
                    return "Special";
            }
            // Any other millions digit, such as 0 for faces and hair or 6 to 8, has no Item.wz
            // folder here.
            return null;
        }

        /// <summary>Character.wz 下的目录名</summary>
        public string GetEquipType(int itemId)
        {
            // The ten-thousands prefix: 1302000 gives 130, face 20000 gives 2 and hair 30000 gives
            // 3.
            int type = itemId / 10000;
            switch (type)
            {
                case 2:
                    return "Face";
                case 3:
                    return "Hair";
                case 100:
                    return "Cap";
                case 101:
                case 102:
                case 103:
                case 112:
                case 113:
                case 114:
                case 115:
                    return "Accessory";
                case 104:
                    return "Coat";
                case 105:
                    return "Longcoat";
                case 106:
                    return "Pants";
                case 107:
                    return "Shoes";
                case 108:
                    return "Glove";
                case 109:
                    return "Shield";
                case 110:
                    return "Cape";
                case 111:
                    return "Ring";
                case 180:
                case 181:
                    return "PetEquip";
            }
            // Only prefixes not matched by the switch reach here; 1302000 (130) and 1702000 (170)
            // both count as weapons.
            if (130 <= type && type <= 170)
            {
                return "Weapon";
            }
            // 194–197 lies inside 190–199, so this test must run before the TamingMob range or
            // those ids would be classed as TamingMob.
            if (194 <= type && type <= 197)
            {
                return "Dragon";
            }
            if (190 <= type && type <= 199)
            {
                return "TamingMob";
            }
            return null;
        }

        /// <summary>武器类型(130 单手剑 ... 149 短枪, 170 现金武器)</summary>
        public static int GetEquipTypeId(int itemId)
        {
            return itemId / 10000;
        }

        /// <summary>0 男, 1 女, 2 通用</summary>
        public int GetEquipGender(int itemId)
        {
            // Thousands digit: 1040002 gives 1040 % 10 = 0 (male), 1041002 gives 1 (female), and 2
            // or any higher digit collapses to 2.
            int gender = itemId / 1000 % 10;
            return gender <= 1 ? gender : 2;
        }

        public bool IsEquip(int itemId)
        {
            return 1 == itemId / 1000000;
        }

        public bool IsConsume(int itemId)
        {
            return 2 == itemId / 1000000;
        }

        public bool IsInstall(int itemId)
        {
            return 3 == itemId / 1000000;
        }

        public bool IsCash(int itemId)
        {
            return 5 == itemId / 1000000;
        }

        public bool IsPet(int itemId)
        {
            // Both bounds are inclusive: 5000000 and 5000999 are pets, 5001000 is not.
            return 5000000 <= itemId && itemId <= 5000999;
        }

        /// <summary>金币(Item/Special/0900.img)</summary>
        public bool IsMeso(int itemId)
        {
            // Meso ids 9000000–9009999 give 900; they also have millions digit 9, so GetItemType
            // files them as Special.
            return 900 == itemId / 10000;
        }

        public bool IsAccessoryNecklace(int itemId)
        {
            return 112 == itemId / 10000;
        }

        public bool IsAccessoryBelt(int itemId)
        {
            return 113 == itemId / 10000;
        }

        public bool IsAccessoryMedal(int itemId)
        {
            return 114 == itemId / 10000;
        }

        /// <summary>双手武器(140-149): 不能和盾牌同时装备</summary>
        public bool IsBothHandsWeapon(int itemId)
        {
            int type = itemId / 10000;
            return 140 <= type && type <= 149;
        }

        /// <summary>商城道具: 现金道具, 或 Wz info/cash 为 1 的装备</summary>
        public bool IsCashShopItem(int itemId)
        {
            // Cash-kind ids return true at once without loading Wz data.
            if (IsCash(itemId))
            {
                return true;
            }
            // isCash stays false unless the callback sets it before the return below; a missing
            // root, info or cash node also leaves it false.
            bool isCash = false;
            GetWzItemRootById(itemId, root =>
            {
                JSONObject cash = null == root || null == root["info"] ? null : root["info"]["cash"];
                isCash = null != cash && (bool)cash;
            });
            return isCash;
        }

        public static void IsCashShopItem(int itemId, Action<bool> callback)
        {
            // Calls the returning overload and invokes the callback at once with its result;
            // unlike GetQuestNameById's wrapper, a null callback is not skipped.
            callback(Instance.IsCashShopItem(itemId));
        }

        #endregion

        #region Wz 数据

        private static string Id8(int id)
        {
            // Left-pads to 8 digits, so 1302000 becomes "01302000"; ids of 8 or more digits are
            // left unchanged.
            return id.ToString().PadLeft(8, '0');
        }

        /// <summary>道具的 Wz 根节点(含 info, spec 等); 不存在时回调 null</summary>
        public void GetWzItemRootById(int itemId, Action<JSONObject> callback)
        {
            string id8 = Id8(itemId);
            if (IsEquip(itemId))
            {
                // Each equip has its own img file, named by the padded id, under the folder from
                // GetEquipType; the callback gets that file's root.
                GetJSON($"/Character/{GetEquipType(itemId)}/{id8}.img.xml", callback, true);
            }
            else if (IsPet(itemId))
            {
                // Pets also use one file per item, but the name is the unpadded id.
                GetJSON($"/Item/Pet/{itemId}.img.xml", callback, true);
            }
            else
            {
                // Other kinds share one file per 4-digit padded prefix: 2000000 loads
                // Consume/0200.img.xml and hands the callback the child "02000000", not the file
                // root.
                GetJSON($"/Item/{GetItemType(itemId)}/{id8.Substring(0, 4)}.img.xml", root =>
                {
                    callback(null == root ? null : root[id8]);
                }, true);
            }
        }

        /// <summary>String.wz 中道具的节点(name, desc)</summary>
        public void GetWzStringOfItem(int itemId, Action<JSONObject> callback)
        {
            string key = itemId.ToString();
            // 脸型(2xxxx)和发型(3xxxx)也在 Eqp.img
            if (IsEquip(itemId) || 0 == itemId / 1000000)
            {
                GetJSON("/String/Eqp.img.xml", root =>
                {
                    JSONObject node = null == root ? null : root["Eqp"];
                    // An id with no equip folder is looked up under an empty key rather than a
                    // null one.
                    node = null == node ? null : node[GetEquipType(itemId) ?? ""];
                    callback(null == node ? null : node[key]);
                }, true);
                return;
            }
            string file;
            if (IsPet(itemId))
            {
                file = "Pet";
            }
            else
            {
                // The default also catches digit 5 that is not a pet, and any other digit such as
                // 9, so those read Cash.img.
                switch (itemId / 1000000)
                {
                    case 2:
                        file = "Consume";
                        break;
                    case 3:
                        file = "Ins";
                        break;
                    case 4:
                        file = "Etc";
                        break;
                    default:
                        file = "Cash";
                        break;
                }
            }
            GetJSON($"/String/{file}.img.xml", root =>
            {
                JSONObject node = null == root ? null : root[key];
                // Etc strings may sit directly under the root or under an "Etc" child; the nested
                // lookup is tried only for the Etc file and only after the direct lookup fails.
                if (null == node && null != root && "Etc" == file && null != root["Etc"])
                {
                    node = root["Etc"][key];
                }
                callback(node);
            }, true);
        }

        public void GetItemNameById(int itemId, Action<string> callback)
        {
            GetWzStringOfItem(itemId, node =>
            {
                // A missing node or name gives "" instead of null, so callers always get a string.
                callback(null == node ? "" : (string)node["name"] ?? "");
            });
        }

        /// <summary>商店售价(Wz info/price)</summary>
        public void GetItemPriceById(int itemId, Action<long> callback)
        {
            GetWzItemRootById(itemId, root =>
            {
                JSONObject price = null == root || null == root["info"] ? null : root["info"]["price"];
                // An item with no info/price node is reported as price 0.
                callback(null == price ? 0 : (long)price);
            });
        }

        /// <summary>String/Map.img 中地图的节点(streetName, mapName, mapDesc)</summary>
        public void GetStringMapInfoById(int mapId, Action<JSONObject> callback)
        {
            GetJSON("/String/Map.img.xml", root =>
            {
                JSONObject found = null;
                if (null != root)
                {
                    string key = mapId.ToString();
                    // Map.img groups maps under area children; each area is checked in order, the
                    // first one holding the map id key wins, and found stays null if none does.
                    foreach (JSONObject area in root.list)
                    {
                        found = area[key];
                        if (null != found)
                        {
                            break;
                        }
                    }
                }
                callback(found);
            }, true);
        }

        public void GetMapNameById(int mapId, Action<string> callback)
        {
            GetStringMapInfoById(mapId, node =>
            {
                // A missing map or mapName gives "", in the same way as the other name lookups.
                callback(null == node ? "" : (string)node["mapName"] ?? "");
            });
        }

        public void GetMobNameById(int mobId, Action<string> callback)
        {
            GetJSON("/String/Mob.img.xml", root =>
            {
                JSONObject node = null == root ? null : root[mobId.ToString()];
                callback(null == node ? "" : (string)node["name"] ?? "");
            }, true);
        }

        public void GetSkillNameById(int skillId, Action<string> callback)
        {
            GetJSON("/String/Skill.img.xml", root =>
            {
                // Skill keys are 7 digits: 1001004 is unchanged and 1004 becomes "0001004".
                JSONObject node = null == root ? null : root[skillId.ToString().PadLeft(7, '0')];
                callback(null == node ? "" : (string)node["name"] ?? "");
            }, true);
        }

        public void GetSkillBookNameByJobId(int jobId, Action<string> callback)
        {
            GetJSON("/String/Skill.img.xml", root =>
            {
                // Job keys are 3 digits: 0 becomes "000" and 100 stays "100".
                JSONObject node = null == root ? null : root[jobId.ToString().PadLeft(3, '0')];
                callback(null == node ? "" : (string)node["bookName"] ?? "");
            }, true);
        }

        /// <summary>String/Npc.img 中 NPC 的节点(name, 以及对话 n0, n1 ...)</summary>
        public void GetWzStringOfNpc(int npcId, Action<JSONObject> callback)
        {
            GetJSON("/String/Npc.img.xml", root =>
            {
                callback(null == root ? null : root[npcId.ToString()]);
            }, true);
        }

        /// <summary>Quest.wz: QuestInfo(名字等), Act, Check, Say, 以任务 id 为键</summary>
        public void GetQuestInfo(Action<JSONObject> callback)
        {
            GetJSON("/Quest/QuestInfo.img.xml", callback, true);
        }

        public void GetQuestAct(Action<JSONObject> callback)
        {
            GetJSON("/Quest/Act.img.xml", callback, true);
        }

        public void GetQuestCheck(Action<JSONObject> callback)
        {
            GetJSON("/Quest/Check.img.xml", callback, true);
        }

        public void GetQuestSay(Action<JSONObject> callback)
        {
            GetJSON("/Quest/Say.img.xml", callback, true);
        }

        public string GetQuestNameById(int questId)
        {
            string name = "";
            GetQuestInfo(root =>
            {
                JSONObject node = null == root ? null : root[questId.ToString()];
                // name is only set inside the callback; until it runs, the method returns the
                // initial "".
                name = null == node ? "" : (string)node["name"] ?? "";
            });
            return name;
        }

        public void GetQuestNameById(int questId, Action<string> callback)
        {
            string name = GetQuestNameById(questId);
            // Unlike the cash-shop wrapper, a null callback is skipped here.
            callback?.Invoke(name);
        }

        #endregion

        #region 背包

        private static bool IsInBag(short position)
        {
            // Only positive positions other than 30000 count as in the bag; 0 and negative
            // positions are excluded.
            return position > 0 && position != 30000;
        }

        /// <summary>按 id 和位置找背包里的道具; id 也可以是种类 id(1-5, 该种类中那个位置的道具); cb 为空时是自己的角色</summary>
        public IItem GetInventoryItem(int itemId, short position, CharacterBean cb = null)
        {
            if (null == cb)
            {
                cb = FindMyPlayerData();
            }
            if (null == cb)
            {
                return null;
            }
            // An id below 1000000 is treated as a kind: 2 becomes 2000000, which selects the
            // consume list, and then any item at that position matches. Neither branch applies
            // IsInBag.
            bool byType = itemId < 1000000;
            foreach (IItem item in GetInventoryList(cb, byType ? itemId * 1000000 : itemId))
            {
                if ((byType || itemId == item.GetItemId()) && position == item.GetPosition())
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>背包里第一个该 id 的道具(没有时 null)</summary>
        public static IItem GetInventoryItem(CharacterBean cb, int itemId)
        {
            if (null == cb)
            {
                return null;
            }
            // Returns the first matching item in list order among bag positions; items outside the
            // bag are skipped.
            foreach (IItem item in GetInventoryList(cb, itemId))
            {
                if (itemId == item.GetItemId() && IsInBag(item.GetPosition()))
                {
                    return item;
                }
            }
            return null;
        }

        public static IItem GetInventoryItem(int itemId)
        {
            return GetInventoryItem(Instance.FindMyPlayerData(), itemId);
        }

        /// <summary>
        /// An unknown millions digit yields an empty array, so callers' loops run zero times
        /// instead of failing.
        /// </summary>
        private static IEnumerable<IItem> GetInventoryList(CharacterBean cb, int itemId)
        {
            switch (itemId / 1000000)
            {
                case 1:
                    return cb.itemEquipList;
                case 2:
                    return cb.itemConsumeList;
                case 3:
                    return cb.itemInstallList;
                case 4:
                    return cb.itemEtcList;
                case 5:
                    return cb.itemCashList;
            }
            return new IItem[0];
        }

        /// <summary>
        /// The first item with that position wins; with no match, default is returned, which is
        /// null for the bean classes used here.
        /// </summary>
        private static T FindByPosition<T>(List<T> list, short position) where T : IItem
        {
            foreach (T item in list)
            {
                if (position == item.GetPosition())
                {
                    return item;
                }
            }
            return default;
        }

        public ItemEquipBean GetInventoryEquipByPosition(short position, CharacterBean cb = null)
        {
            // The equip lookup takes an optional character; the other kinds always use the
            // player's own character.
            cb = cb ?? FindMyPlayerData();
            return null == cb ? null : FindByPosition(cb.itemEquipList, position);
        }

        public ItemConsumeBean GetInventoryConsumeByPosition(short position)
        {
            CharacterBean cb = FindMyPlayerData();
            return null == cb ? null : FindByPosition(cb.itemConsumeList, position);
        }

        public ItemInstallBean GetInventoryInstallByPosition(short position)
        {
            CharacterBean cb = FindMyPlayerData();
            return null == cb ? null : FindByPosition(cb.itemInstallList, position);
        }

        public ItemEtcBean GetInventoryEtcByPosition(short position)
        {
            CharacterBean cb = FindMyPlayerData();
            return null == cb ? null : FindByPosition(cb.itemEtcList, position);
        }

        public ItemCashBean GetInventoryCashByPosition(short position)
        {
            CharacterBean cb = FindMyPlayerData();
            return null == cb ? null : FindByPosition(cb.itemCashList, position);
        }

        /// <summary>自己背包里该道具的总数是否 >= count</summary>
        public bool HaveItem(int itemId, int count = 1)
        {
            CharacterBean cb = FindMyPlayerData();
            if (null == cb)
            {
                return false;
            }
            int total = 0;
            // Adds the quantity of every bag stack with this id: stacks of 100 and 50 with count
            // 120 give 150 ≥ 120, so true. A count of 0 or less is true whenever a character
            // exists.
            foreach (IItem item in GetInventoryList(cb, itemId))
            {
                if (itemId == item.GetItemId() && IsInBag(item.GetPosition()))
                {
                    total += item.GetQuantity();
                }
            }
            return total >= count;
        }

        #endregion

        #region buff

        /// <summary>角色是否有该技能的 buff, 有时回调 found</summary>
        public bool HaveBuff(CharacterBean cb, int skillId, Action<SkillBuffBean> found = null)
        {
            if (null == cb)
            {
                return false;
            }
            // Takes the first buff with a matching skillId; any further buffs for the same skill
            // are ignored.
            SkillBuffBean buff = cb.buffs.Find(b => skillId == b.skillId);
            if (null == buff)
            {
                return false;
            }
            // found runs only when a buff exists, and it runs before true is returned.
            found?.Invoke(buff);
            return true;
        }

        /// <summary>怪物 buff 列表中是否有该技能</summary>
        public static bool HaveBuff(List<SkillBuffBean> buffs, int skillId)
        {
            // A null list counts as having no buff rather than throwing.
            return null != buffs && buffs.Exists(b => skillId == b.skillId);
        }

        #endregion
    }
}
