/*
 * Turns server packets into inventory item objects and keeps a character's five per-kind item
 * lists in step with them. It also sends item-use requests, classifies items by the leading digits
 * of their ids, fetches Wz nodes by path and stores small string values in a local cache folder.
 * The id prefix (id / 1000000 or id / 10000) drives parsing, list choice and slot limits, so
 * ReadSingleItemNotEquip, AddInventoryItem and GetInventoryRemainSpace must agree on which kind an
 * id belongs to. Wz lookups go through GetJSON with callbacks that are skipped when a node is
 * missing. Helpers that return a value captured inside such a callback only see data delivered
 * before the call returns. Cache files hold one kind byte followed by BinaryWriter values, and
 * LoadCacheDataFromLocal reads them back in exactly that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using PeltaRen;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace HotFix_Project
{
    /// <summary>
    /// GyUtils: 从数据包读取道具, 背包增删, 使用道具, 道具种类, Wz 数据(技能/怪物/链接节点), 资源, 本地缓存
    /// </summary>
    public partial class GyUtils
    {
        #region 从数据包读取道具

        // ←装备: UTF uid, int equipId, short position, long expire; Ex: int bossDamage, int criticalStrikeRate, int criticalStrikeDamage, short usedGoldHammer, UTF itemNameUp, UTF itemNameDown, UTF borderLightColor, UTF outLightColor, UTF flowLightColor, UTF bgColor, UTF json, bool notSale, bool only, bool tradeBlock, bool accountSharable, bool sharableOnce, sbyte tradeAvailable, bool quest, bool pquest, bool isLock; 潜能: short strength, short dexterity, short intelligence, short luck, short hp, short mp, short watk, short matk, short wdef, short mdef, short accuracy, short evade, short speed, short jump, int bossDamage, int criticalStrikeRate, int criticalStrikeDamage
        public static ItemEquipBean ReadSingleEquipData(DataInputStream dis)
        {
            // Fields are read strictly in the server's write order: base fields, then the
            // extension, then potential. A single read of the wrong size or in the wrong place
            // shifts every later field and the rest of the packet.
            ItemEquipBean bean = new ItemEquipBean();
            bean.uid = dis.ReadUTF();
            bean.equipId = dis.ReadInt();
            bean.position = dis.ReadShort();
            bean.expire = dis.ReadLong();

            // The extension is created with a back reference to the bean and stored in hotFixEx.
            // The equipment light helpers reach it through an as-cast on that field, so a bean
            // without it shows no lights.
            ItemEquipBeanEx ex = new ItemEquipBeanEx(bean);
            bean.hotFixEx = ex;
            ex.bossDamage = dis.ReadInt();
            ex.criticalStrikeRate = dis.ReadInt();
            ex.criticalStrikeDamage = dis.ReadInt();
            ex.usedGoldHammer = dis.ReadShort();
            ex.itemNameUp = dis.ReadUTF();
            ex.itemNameDown = dis.ReadUTF();
            ex.borderLightColor = dis.ReadUTF();
            ex.outLightColor = dis.ReadUTF();
            ex.flowLightColor = dis.ReadUTF();
            ex.bgColor = dis.ReadUTF();
            ex.json = dis.ReadUTF();
            ex.notSale = dis.ReadBool();
            ex.only = dis.ReadBool();
            ex.tradeBlock = dis.ReadBool();
            ex.accountSharable = dis.ReadBool();
            ex.sharableOnce = dis.ReadBool();
            ex.tradeAvailable = dis.ReadSByte();
            ex.quest = dis.ReadBool();
            ex.pquest = dis.ReadBool();
            ex.isLock = dis.ReadBool();

            // Potential is filled in place on the object the extension already holds, so it must
            // exist after the ItemEquipBeanEx constructor. Fourteen shorts come first, then three
            // ints close the record.
            ItemEquipPotentialBean potential = ex.potentialBean;
            potential.strength = dis.ReadShort();
            potential.dexterity = dis.ReadShort();
            potential.intelligence = dis.ReadShort();
            potential.luck = dis.ReadShort();
            potential.hp = dis.ReadShort();
            potential.mp = dis.ReadShort();
            potential.watk = dis.ReadShort();
            potential.matk = dis.ReadShort();
            potential.wdef = dis.ReadShort();
            potential.mdef = dis.ReadShort();
            potential.accuracy = dis.ReadShort();
            potential.evade = dis.ReadShort();
            potential.speed = dis.ReadShort();
            potential.jump = dis.ReadShort();
            potential.bossDamage = dis.ReadInt();
            potential.criticalStrikeRate = dis.ReadInt();
            potential.criticalStrikeDamage = dis.ReadInt();
            return bean;
        }

        // ←道具(非装备): UTF uid, int itemId, short position, short quantity, long expire; 按 itemId 得到 ItemConsumeBean(2)/ItemInstallBean(3)/ItemEtcBean(4)/ItemCashBean(5, 宠物)
        public static IItem ReadSingleItemNotEquip(DataInputStream dis)
        {
            // uid and itemId are read before anything else because the id decides which concrete
            // bean to build before the remaining fields are read into it.
            string uid = dis.ReadUTF();
            int itemId = dis.ReadInt();
            ItemBean bean;
            // Integer division by one million keeps only the leading digit: 2000000 gives 2
            // (consume) and 4031234 gives 4 (etc). Every other value, including 5xxxxxx and an
            // unexpected 1, falls through to a cash bean.
            switch (itemId / 1000000)
            {
                case 2:
                    bean = new ItemConsumeBean();
                    break;
                case 3:
                    bean = new ItemInstallBean();
                    break;
                case 4:
                    bean = new ItemEtcBean();
                    break;
                default:
                    bean = new ItemCashBean();
                    break;
            }
            bean.uid = uid;
            bean.itemId = itemId;
            bean.position = dis.ReadShort();
            bean.quantity = dis.ReadShort();
            bean.expire = dis.ReadLong();
            return bean;
        }

        #endregion

        #region 背包增删

        /// <summary>加入对应种类的道具列表(同 uid 的旧道具被替换)</summary>
        public static void AddInventoryItem(CharacterBean cb, IItem item)
        {
            // A null character or item is ignored without effect.
            if (null == cb || null == item)
            {
                return;
            }
            // Removing by uid first across all five lists makes this an upsert, so an updated copy
            // of an item replaces its old entry instead of being added twice.
            RemoveInventoryItem(cb, item.GetUid());
            // Type tests pick the target list. An IItem of any other type is still removed above
            // but is not added anywhere.
            if (item is ItemEquipBean equip)
            {
                cb.itemEquipList.Add(equip);
            }
            else if (item is ItemConsumeBean consume)
            {
                cb.itemConsumeList.Add(consume);
            }
            else if (item is ItemInstallBean install)
            {
                cb.itemInstallList.Add(install);
            }
            else if (item is ItemEtcBean etc)
            {
                cb.itemEtcList.Add(etc);
            }
            else if (item is ItemCashBean cash)
            {
                cb.itemCashList.Add(cash);
            }
        }

        /// <summary>按 uid 从各道具列表中移除, 返回被移除的道具(没有时 null)</summary>
        public static IItem RemoveInventoryItem(CharacterBean cb, string uid)
        {
            if (null == cb || null == uid)
            {
                return null;
            }
            // The ?? chain stops at the first list that held the uid, so at most one entry is
            // removed per call. The search order is equip, consume, install, etc, cash.
            return RemoveByUid(cb.itemEquipList, uid) ?? RemoveByUid(cb.itemConsumeList, uid) ?? RemoveByUid(cb.itemInstallList, uid)
                ?? RemoveByUid(cb.itemEtcList, uid) ?? RemoveByUid(cb.itemCashList, uid);
        }

        /// <summary>
        /// Removes only the first entry whose uid matches and returns it as IItem, or null when
        /// there is none. The list is modified in place.
        /// </summary>
        private static IItem RemoveByUid<T>(List<T> list, string uid) where T : IItem
        {
            int index = list.FindIndex(item => uid == item.GetUid());
            if (index < 0)
            {
                return null;
            }
            T removed = list[index];
            list.RemoveAt(index);
            return removed;
        }

        /// <summary>该道具所属背包栏的空格数(背包格子 1..最大格数)</summary>
        public static int GetInventoryRemainSpace(CharacterBean cb, int itemId)
        {
            if (null == cb)
            {
                return 0;
            }
            short maxSlot;
            // Uses the same prefix rule as parsing: 1 is equip, 2 consume, 3 install, 4 etc, and
            // anything else cash. For example, itemId 2000000 uses consumeMaxSlot.
            switch (itemId / 1000000)
            {
                case 1:
                    maxSlot = ItemMaxSlotBean.equipMaxSlot;
                    break;
                case 2:
                    maxSlot = ItemMaxSlotBean.consumeMaxSlot;
                    break;
                case 3:
                    maxSlot = ItemMaxSlotBean.installMaxSlot;
                    break;
                case 4:
                    maxSlot = ItemMaxSlotBean.etcMaxSlot;
                    break;
                default:
                    maxSlot = ItemMaxSlotBean.cashMaxSlot;
                    break;
            }
            // Only items whose position lies in 1..maxSlot count as occupying a slot, so equipped
            // gear (negative positions) and position 0 never reduce free space. With a limit of 24
            // and items at positions 1, 2 and 30, used is 2 and the result is 22.
            int used = 0;
            foreach (IItem item in GetInventoryList(cb, itemId))
            {
                if (0 < item.GetPosition() && item.GetPosition() <= maxSlot)
                {
                    used++;
                }
            }
            // Clamped at 0 so a list holding more in-range items than the limit still reports no
            // free space rather than a negative number.
            return Math.Max(0, maxSlot - used);
        }

        #endregion

        #region 使用道具

        /// <summary>使用背包中的道具: →55 UTF uid, long 时间</summary>
        public void UseItem(int itemId, short position)
        {
            // Looks the item up by id and position. When nothing is found, no packet is sent.
            IItem item = GetInventoryItem(itemId, position);
            if (null == item)
            {
                return;
            }
            // The packet is the command short, the item uid, then the server-open-time long that
            // ends every request sent from these files.
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.USE_ITEM);
            dos.WriteUTF(item.GetUid());
            dos.WriteLong(GetServerOnOpenTime());
            WebSocketChannelClient.Send(dos.ToByteArray());
        }

        private const string RESET_AP_PANEL_PREFAB = "Assets/Editor/HotFixResources/Prefabs/UI/ResetAp/ResetApPanel.prefab";
        private const string RESET_SP_PANEL_PREFAB = "Assets/Editor/HotFixResources/Prefabs/UI/ResetSp/ResetSpPanel.prefab";

        /// <summary>使用现金道具: 5050000 打开能力值重置面板, 5050001-5050004 打开技能点重置面板(面板提交时发 55), 其余直接使用</summary>
        public static void UseCashItem(int itemId, short position)
        {
            // Checked in order: 5050000 first, then the 5050001..5050004 range, and everything
            // else is used directly.
            if (5050000 == itemId)
            {
                // If a panel with this name already exists in the scene, the click is ignored so a
                // second panel is never opened.
                if (null != GameObject.Find("ResetApPanel"))
                {
                    return;
                }
                // The prefab is instantiated under UICanvas/CharUI and the panel component is
                // added at runtime. The panel keeps itemId and position so it can issue the use
                // request itself when submitted.
                ResetApPanel panel = Instance.InstantiateGameObject(RESET_AP_PANEL_PREFAB, GameObject.Find("UICanvas/CharUI")).AddComponent<ResetApPanel>();
                panel.itemId = itemId;
                panel.position = position;
                return;
            }
            if (5050001 <= itemId && itemId <= 5050004)
            {
                if (null != GameObject.Find("ResetSpPanel"))
                {
                    return;
                }
                ResetSpPanel panel = Instance.InstantiateGameObject(RESET_SP_PANEL_PREFAB, GameObject.Find("UICanvas/CharUI")).AddComponent<ResetSpPanel>();
                panel.itemId = itemId;
                panel.position = position;
                return;
            }
            // Goes through Instance because UseItem is an instance method while this helper is
            // static.
            Instance.UseItem(itemId, position);
        }

        #endregion

        #region 道具种类

        /// <summary>飞镖 207xxxx</summary>
        public static bool IsDart(int itemId)
        {
            // Dividing by 10000 keeps the first three digits of a seven-digit id: 2070000 / 10000
            // = 207.
            return 207 == itemId / 10000;
        }

        /// <summary>子弹 233xxxx</summary>
        public static bool IsBullet(int itemId)
        {
            return 233 == itemId / 10000;
        }

        /// <summary>弓箭/弩箭 206xxxx</summary>
        public static bool IsArrow(int itemId)
        {
            return 206 == itemId / 10000;
        }

        /// <summary>商城飞镖(飞镖外观) 5021xxx</summary>
        public static bool IsCashDart(int itemId)
        {
            // Divides by 1000 to keep four digits: 5021003 / 1000 = 5021.
            return 5021 == itemId / 1000;
        }

        /// <summary>装备卷轴 204xxxx</summary>
        public static bool IsEquipScroll(int itemId)
        {
            return 204 == itemId / 10000;
        }

        /// <summary>高版本商城武器(170xxxx): Wz 中没有按武器类型(30, 31 ...)分的节点, 任何武器都能穿</summary>
        public static bool IsHighVersionCashWeapon(int equipId, JSONObject weaponRoot)
        {
            // Ids outside 170xxxx and a missing weapon root are never treated as high-version.
            if (170 != equipId / 10000 || null == weaponRoot)
            {
                return false;
            }
            // Any key that parses as an integer (a per-weapon-type node) disqualifies the weapon.
            // It counts as high-version only when no key is numeric.
            foreach (string key in weaponRoot.keys)
            {
                if (int.TryParse(key, out _))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>道具图标路径(与 ShowIcon 相同)</summary>
        public static string GetImagePath(int itemId)
        {
            // Three path shapes are used. Equips use an id8 folder under their equip type, pets
            // use a folder named by the plain item id, and other items use the first four
            // characters of id8 as folder with an id8-prefixed node name.
            string id8 = Id8(itemId);
            if (Instance.IsEquip(itemId))
            {
                return $"/Character/{Instance.GetEquipType(itemId)}/{id8}/info.icon.png";
            }
            if (Instance.IsPet(itemId))
            {
                return $"/Item/{Instance.GetItemType(itemId)}/{itemId}/info.icon.png";
            }
            return $"/Item/{Instance.GetItemType(itemId)}/{id8.Substring(0, 4)}/{id8}.info.icon.png";
        }

        /// <summary>Wz info/outlink 指向的道具 id(没有时是自己), 同步返回, 也回调</summary>
        public static int GetWzItemInfoOutlinkId(int itemId, Action<int> callback = null)
        {
            // linkId starts as the item id, so the fallback holds when the root, info or outlink
            // is missing.
            int linkId = itemId;
            // The lambda overwrites linkId. The caller and callback see the outlink only if
            // GetWzItemRootById ran the callback before returning; otherwise both receive the
            // original id.
            Instance.GetWzItemRootById(itemId, root =>
            {
                JSONObject outlink = null == root || null == root["info"] ? null : root["info"]["outlink"];
                if (null != outlink)
                {
                    linkId = ParseLinkId((string)outlink, itemId);
                }
            });
            // The callback receives exactly the value that is returned.
            callback?.Invoke(linkId);
            return linkId;
        }

        /// <summary>链接值: 数字 id, 或路径("Character/Weapon/01702000.img/info/icon")中的 .img 名</summary>
        private static int ParseLinkId(string link, int defaultId)
        {
            int id;
            // A plain number wins outright. Otherwise the path is split on '/' and the first
            // segment ending in .img whose stem parses is used. For example,
            // "Character/Weapon/01702000.img/info/icon" yields 1702000, since int parsing drops
            // the leading zero.
            if (int.TryParse(link, out id))
            {
                return id;
            }
            foreach (string name in link.Split('/'))
            {
                if (name.EndsWith(".img") && int.TryParse(name.Substring(0, name.Length - 4), out id))
                {
                    return id;
                }
            }
            // With no usable segment, the caller's id is returned unchanged.
            return defaultId;
        }

        #endregion

        #region Wz 数据

        /// <summary>启动时读入 String.wz 的名字表(缓存)</summary>
        public static void LoadAllStringXml()
        {
            // Each String.wz table is requested with no callback, so the only effect is that
            // GetJSON loads the table ahead of later name lookups.
            foreach (string name in new[] { "Eqp", "Consume", "Ins", "Etc", "Cash", "Pet", "Map", "Mob", "Npc", "Skill" })
            {
                Instance.GetJSON($"/String/{name}.img.xml", null, true);
            }
        }

        /// <summary>链接节点("../stand/0", 相对于链接所在的父节点)指向的真实节点; 不是链接时返回自己</summary>
        public static JSONObject GetRealNode(JSONObject link)
        {
            // Throwaway holders for the motion and frame outputs that this overload does not
            // return.
            string motion = null;
            short frame = 0;
            return GetRealNode(link, ref motion, ref frame);
        }

        /// <summary>同上, 并给出真实节点的动作名(倒数第二段)和帧号(最后一段)</summary>
        public static JSONObject GetRealNode(JSONObject link, ref string motion, ref short frame)
        {
            // A link may point to another string node, so the loop keeps resolving until it
            // reaches a non-string node or null.
            JSONObject node = link;
            while (null != node && node.IsString)
            {
                string[] names = ((string)node).Split('/');
                // Resolution starts at the link's parent. For a link stored at move/3 with value
                // "../stand/0", target starts at move, ".." climbs to the root, and then stand and
                // 0 select root/stand/0.
                JSONObject target = node.ParentNode;
                foreach (string name in names)
                {
                    // A missing step leaves target null, which also ends the outer loop, so the
                    // method returns null.
                    if (null == target)
                    {
                        break;
                    }
                    target = ".." == name ? target.ParentNode : target[name];
                }
                // Motion is only overwritten when the second-to-last segment is a real name. For a
                // path ending in "../0", the caller's previous motion is kept.
                if (names.Length >= 2 && ".." != names[names.Length - 2])
                {
                    motion = names[names.Length - 2];
                }
                // TryParse sets frame to 0 when the last segment is not a number, overwriting the
                // caller's value. For "../stand/0", motion becomes "stand" and frame 0.
                short.TryParse(names[names.Length - 1], out frame);
                node = target;
            }
            return node;
        }

        /// <summary>Map/Effect.img; 不存在时不回调</summary>
        public void GetWzMapEffect(Action<JSONObject> callback)
        {
            // The callback never runs when the file is absent, so callers must not depend on being
            // called back.
            GetJSON("/Map/Effect.img.xml", root =>
            {
                if (null != root)
                {
                    callback(root);
                }
            }, true);
        }

        /// <summary>怪物 info 节点(maxHP, maxMP ...); 不存在时不回调</summary>
        public void GetWzMobInfoById(int mobId, Action<JSONObject> callback)
        {
            // D7 pads the mob id to seven digits, so 100100 reads /Mob/0100100.img.xml.
            GetJSON($"/Mob/{mobId:D7}.img.xml", root =>
            {
                JSONObject info = null == root ? null : root["info"];
                if (null != info)
                {
                    callback(info);
                }
            }, true);
        }

        /// <summary>Skill/MobSkill.img 中怪物技能某一级的数据; 不存在时不回调</summary>
        public void GetWzMobSkillSingleLevelData(int skillId, byte level, Action<JSONObject> callback)
        {
            GetJSON("/Skill/MobSkill.img.xml", root =>
            {
                // Each level of the path is null-checked in turn. A missing skill, level table or
                // single level skips the callback.
                JSONObject skill = null == root ? null : root[skillId.ToString()];
                JSONObject levels = null == skill ? null : skill["level"];
                JSONObject data = null == levels ? null : levels[level.ToString()];
                if (null != data)
                {
                    callback(data);
                }
            }, true);
        }

        /// <summary>Skill/{职业}.img 中技能的节点(skill/{7位id}); 不存在时不回调</summary>
        public void GetWzSkillData(int skillId, Action<JSONObject> callback)
        {
            // The file is chosen by id / 10000 padded to three digits, and the node key pads the
            // id to seven. Skill 1001004 reads /Skill/100.img.xml and its node skill/1001004.
            GetJSON($"/Skill/{skillId / 10000:D3}.img.xml", root =>
            {
                JSONObject skills = null == root ? null : root["skill"];
                JSONObject skill = null == skills ? null : skills[skillId.ToString("D7")];
                if (null != skill)
                {
                    callback(skill);
                }
            }, true);
        }

        /// <summary>技能某一级的数据(level/{level}); 不存在时不回调; 已缓存时同步</summary>
        public void GetWzSkillSingleLevelData(int skillId, sbyte level, Action<JSONObject> callback)
        {
            // Built on GetWzSkillData, so a missing skill never reaches the level lookup. The
            // level is keyed by its decimal text, so level 10 reads level/10.
            GetWzSkillData(skillId, skill =>
            {
                JSONObject levels = skill["level"];
                JSONObject data = null == levels ? null : levels[level.ToString()];
                if (null != data)
                {
                    callback(data);
                }
            });
        }

        #endregion

        #region 资源

        /// <summary>HP/MP 条上的刻度框(UI/StatusBar.img gauge/graduation)</summary>
        public static Sprite GetGraduationBoxSprite()
        {
            Sprite graduation = null;
            // graduation is only set if GetImage delivers the sprite before returning. Otherwise
            // this method returns null.
            Instance.GetImage("/UI/StatusBar/gauge.graduation.png", sprite => graduation = sprite);
            return graduation;
        }

        /// <summary>从 Resources 读取(图集等), 不存在时回调 null</summary>
        public static void LoadResourcesAsync<T>(string path, Action<T> callback) where T : Object
        {
            // Resources.Load is synchronous, so the callback runs before this method returns even
            // though the name says async.
            callback(Resources.Load<T>(path));
        }

        /// <summary>是否把网络图片打包进动态图集(默认关闭)</summary>
        public static bool isOpenDenamicSpriteAtlas = false;

        /// <summary>客户端发包超时计数(连接频道时归零)</summary>
        public static int clientSendTimeoutStep;

        /// <summary>文件的 MD5(32 位小写十六进制)</summary>
        public static string GetMD5HashFromFile(string path)
        {
            // Both the hasher and the file stream are disposed on exit. File.OpenRead throws for a
            // missing file, and that exception reaches the caller.
            using (MD5 md5 = MD5.Create())
            using (FileStream file = File.OpenRead(path))
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(file))
                {
                    // The "x2" format gives two lowercase hex digits per byte, so the 16-byte MD5
                    // becomes 32 characters.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>远程文件大小(下载得到的字节数), 失败时 -1</summary>
        public static IEnumerator GetHttpFileSize_1(string url, Action<long> callback)
        {
            // A null or empty url reports -1 immediately without sending a request.
            if (string.IsNullOrEmpty(url))
            {
                callback(-1);
                yield break;
            }
            // This is a full GET, not a HEAD request. The size comes from downloadedBytes after
            // the whole body has been fetched.
            UnityWebRequest www = UnityWebRequest.Get(url);
            yield return www.SendWebRequest();
            // Any non-success result, such as a connection or protocol error, reports -1. The
            // request is disposed only after the callback runs.
            callback(UnityWebRequest.Result.Success == www.result ? www.downloadedBytes : -1);
            www.Dispose();
        }

        #endregion

        #region 本地缓存

        /// <summary>缓存文件: {本地资源根目录}/Cache/{key}</summary>
        private static string GetCacheFile(string key)
        {
            // Path.Combine uses the platform separator. A key containing folder parts maps to
            // subfolders, which SaveCacheDataToLocal creates.
            return Path.Combine(Instance.resourcePath, "Cache", key);
        }

        /// <summary>保存 string, List&lt;string&gt; 或 Dictionary&lt;string, string&gt;</summary>
        public static void SaveCacheDataToLocal(string key, object data)
        {
            string file = GetCacheFile(key);
            // Creates the Cache folder and any folders named in the key before writing. Folders
            // that already exist cause no error.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // File.Create truncates an existing file, so each save fully replaces the previous
            // value stored under the same key.
            using (BinaryWriter writer = new BinaryWriter(File.Create(file)))
            {
                // Layout is one kind byte (2 dictionary, 1 list, 0 string), then for collections
                // an Int32 count and length-prefixed strings. Null values and list entries are
                // written as empty strings, so they read back as "" rather than null.
                if (data is Dictionary<string, string> dict)
                {
                    writer.Write((byte)2);
                    writer.Write(dict.Count);
                    foreach (KeyValuePair<string, string> kv in dict)
                    {
                        writer.Write(kv.Key);
                        writer.Write(kv.Value ?? "");
                    }
                }
                else if (data is List<string> list)
                {
                    writer.Write((byte)1);
                    writer.Write(list.Count);
                    foreach (string s in list)
                    {
                        writer.Write(s ?? "");
                    }
                }
                else
                {
                    // Any other object is stored through ToString and always reads back as a
                    // string.
                    writer.Write((byte)0);
                    writer.Write(data.ToString());
                }
            }
        }

        /// <summary>读取保存的数据(string, List&lt;string&gt; 或 Dictionary&lt;string, string&gt;), 没有时 null</summary>
        public static object LoadCacheDataFromLocal(string key)
        {
            string file = GetCacheFile(key);
            if (!File.Exists(file))
            {
                return null;
            }
            using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
            {
                // The kind byte chooses the shape. Any value other than 0 or 1 is read as a
                // dictionary.
                byte kind = reader.ReadByte();
                if (0 == kind)
                {
                    return reader.ReadString();
                }
                // The count exists only for lists and dictionaries, so it is read after the string
                // case has returned.
                int count = reader.ReadInt32();
                if (1 == kind)
                {
                    List<string> list = new List<string>(count);
                    for (int i = 0; i < count; i++)
                    {
                        list.Add(reader.ReadString());
                    }
                    return list;
                }
                Dictionary<string, string> dict = new Dictionary<string, string>(count);
                for (int i = 0; i < count; i++)
                {
                    string k = reader.ReadString();
                    // Indexer assignment means a repeated key keeps its last value instead of
                    // throwing.
                    dict[k] = reader.ReadString();
                }
                return dict;
            }
        }

        /// <summary>
        /// Deletes the file for key if it exists. A missing file is not treated as an error.
        /// </summary>
        public static void DeleteCacheDataFromLocal(string key)
        {
            string file = GetCacheFile(key);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }

        #endregion
    }
}
