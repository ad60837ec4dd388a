/*
 * Helpers behind the in-game UI: EventTrigger wiring, pop-up alerts, a parser that turns # codes
 * in NPC and item text into color-tagged rich text, hit-testing of UI under the mouse, and
 * refreshes of the character, shop and auction views. Most view updates look up their nodes by
 * path under UICanvas/CharUI, or under a named canvas, on every call and skip any node that is
 * absent. Shop, auction and NPC actions write a command id and its fields to a DataOutputStream
 * and send the bytes through WebSocketChannelClient. NPC dialogs are instantiated from a prefab
 * and fill their Msg node through ParseAllTextColorAndId, while FadeIn and FadeOut bracket map
 * loads such as the one in GoBackLoginPage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using PeltaRen;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace HotFix_Project
{
    /// <summary>
    /// GyUtils: 界面. 事件, 提示, 文本解析, 指针下的节点, 角色面板刷新, 商城/拍卖分页, NPC 对话框, 淡入淡出, 移动.
    /// 角色界面节点都在 UICanvas/CharUI 下(见各方法的注释), 找不到的节点跳过
    /// </summary>
    public partial class GyUtils
    {
        #region 事件

        /// <summary>给节点的 EventTrigger(没有时添加)加一个事件</summary>
        public static void AddEventTriggerEvent(Component target, EventTriggerType eventType, UnityAction<BaseEventData> action)
        {
            // Each call appends a new entry, so registering the same action twice makes it fire
            // twice; RemoveEventTriggerEvent clears all entries at once.
            EventTrigger trigger = target.GetComponent<EventTrigger>();
            if (null == trigger)
            {
                trigger = target.gameObject.AddComponent<EventTrigger>();
            }
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = eventType;
            entry.callback.AddListener(action);
            trigger.triggers.Add(entry);
        }

        /// <summary>清除节点 EventTrigger 上的所有事件</summary>
        public static void RemoveEventTriggerEvent(Component target)
        {
            EventTrigger trigger = target.GetComponent<EventTrigger>();
            if (null != trigger)
            {
                trigger.triggers.Clear();
            }
        }

        #endregion

        #region 提示

        /// <summary>面板后面的全屏透明遮挡(面板的第一个子节点, 随面板销毁), 挡住面板外的点击</summary>
        public static void AddBigBackgroundLock(GameObject panel)
        {
            GameObject lockNode = Instance.LoadImageNode(panel.transform, "BigBackgroundLock");
            // As the first sibling it is drawn before the panel's other children, so it sits
            // behind them while still catching clicks outside them. A new Image has raycastTarget
            // on, and alpha 0 keeps it invisible.
            lockNode.transform.SetAsFirstSibling();
            Instance.RectTransformCenter(lockNode);
            ((RectTransform)lockNode.transform).sizeDelta = new Vector2(10000, 10000);
            lockNode.GetComponent<Image>().color = new Color(0, 0, 0, 0);
        }

        /// <summary>邀请提示(组队/家族): 同意时执行 onOk</summary>
        public static void AlertBlueTips(string text, Action onOk)
        {
            Instance.AlertBlueConfirm(text, yes => onOk?.Invoke());
        }

        /// <summary>屏幕中间的红字提示(任务开始/完成), 3 秒后淡出</summary>
        public static void AlertRedTips(string msg)
        {
            // GameObject.Find returns only active objects; without an active UICanvas the label is
            // created at the scene root.
            GameObject uiCanvas = GameObject.Find("UICanvas");
            Text text = Instance.LoadTextMeshProUGUINode(null == uiCanvas ? null : uiCanvas.transform, msg);
            text.name = "AlertRedTips";
            Instance.RectTransformCenter(text.gameObject);
            text.alignment = TextAnchor.MiddleCenter;
            // CreateNode leaves the node with zero size; horizontal overflow lets the line extend
            // beyond that width instead of wrapping.
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.fontSize = 16;
            text.fontStyle = FontStyle.Bold;
            text.color = Color.red;
            // Alpha stays at 1 until t reaches 0.8 and then falls linearly: at t = 0.9 it is (1 -
            // 0.9) / 0.2 = 0.5. The null checks cover the label being destroyed elsewhere before
            // the transition ends.
            Instance.Transition(t =>
            {
                if (null != text)
                {
                    text.color = new Color(1, 0, 0, t < 0.8f ? 1 : (1 - t) / 0.2f);
                }
            }, 3f, () =>
            {
                if (null != text)
                {
                    Object.Destroy(text.gameObject);
                }
            });
        }

        /// <summary>窗口上方的提示文字(WindowTopMessage)</summary>
        public void ShowWindowTopMessage(string msg, Color color)
        {
            WindowTopMessage.ShowWindowTopMessage(msg, color);
        }

        #endregion

        #region 文本

        private const string COLOR_BLUE = "blue";
        private const string COLOR_RED = "red";
        private const string COLOR_GREEN = "green";
        private const string COLOR_PURPLE = "purple";
        private const string COLOR_ORANGE = "orange";

        /// <summary>
        /// 解析 NPC/道具文本中的代码, 返回富文本:
        /// #b #r #g #d 颜色, #c 橙色(#c道具id# 为背包中的数量), #k 或单独的 # 恢复默认颜色;
        /// #t #z 道具名, #p NPC 名, #m 地图名, #o 怪物名, #q 技能名, #h # 角色名, #v 同 #i, #s 技能图标(#f), #B 进度条(去掉);
        /// #i #f #L #l #e #n 原样保留给 TextParser.
        /// target 不为空时清空 target 并用 TextParser 显示在 target 中
        /// </summary>
        public string ParseAllTextColorAndId(string msg, Transform target = null)
        {
            StringBuilder sb = new StringBuilder();
            // Holds the name of the color tag currently open in sb, or null. SetTextColor closes
            // the open tag before opening another, so tags are never nested.
            string color = null;
            // #L...#l 选项中不插入颜色标签(TextParser 要求选项在同一段中), 颜色在 #l 之后生效
            bool inButton = false;
            string colorAfterButton = null;
            // Color changes met between #L and #l are only remembered, and they are applied when
            // the option ends.
            void ChangeColor(string newColor)
            {
                if (inButton)
                {
                    colorAfterButton = newColor;
                    return;
                }
                SetTextColor(sb, ref color, newColor);
            }
            msg = msg ?? "";
            int i = 0;
            while (i < msg.Length)
            {
                char c = msg[i];
                // Example: "#rA\nB" becomes "<color=red>A</color>\n<color=red>B</color>".
                if ('\n' == c && null != color)
                {
                    // TextParser 会去掉颜色段中的换行, 所以颜色段在换行处断开
                    sb.Append("</color>\n<color=").Append(color).Append('>');
                    i++;
                    continue;
                }
                if ('#' != c)
                {
                    sb.Append(c);
                    i++;
                    continue;
                }
                // code is the character after '#', or '#' when the '#' ends the string. arg is the
                // text up to the next '#' after the code: for "#t4000000# x", code is 't', arg is
                // "4000000" and end points at the closing '#'. When no closing '#' follows, end is
                // -1 and arg is null.
                char code = i + 1 < msg.Length ? msg[i + 1] : '#';
                int end = i + 2 <= msg.Length ? msg.IndexOf('#', i + 2) : -1;
                string arg = end < 0 ? null : msg.Substring(i + 2, end - i - 2);
                int id;
                // id stays 0 when arg has no leading digits.
                bool isId = ParseLeadingId(arg, out id);
                switch (code)
                {
                    // Color codes consume only the '#' and the code letter; the text after them is
                    // output normally.
                    case 'b':
                        ChangeColor(COLOR_BLUE);
                        i += 2;
                        continue;
                    case 'r':
                        ChangeColor(COLOR_RED);
                        i += 2;
                        continue;
                    case 'g':
                        ChangeColor(COLOR_GREEN);
                        i += 2;
                        continue;
                    case 'd':
                        ChangeColor(COLOR_PURPLE);
                        i += 2;
                        continue;
                    case 'k':
                        ChangeColor(null);
                        i += 2;
                        continue;
                    case 'e':
                    case 'n':
                        sb.Append('#').Append(code);
                        i += 2;
                        continue;
                    case 'l':
                        // Closing an option applies any color change that was deferred while
                        // inside it.
                        sb.Append("#l");
                        i += 2;
                        if (inButton)
                        {
                            inButton = false;
                            SetTextColor(sb, ref color, colorAfterButton);
                        }
                        continue;
                    case 'c':
                        // Any argument that starts with digits counts as an item id: "#c4000000#"
                        // becomes the bag count of that item, while "#cText" with no digits
                        // switches to orange and leaves the following text in place.
                        if (isId)
                        {
                            sb.Append(CountInventoryItem(id));
                            i = end + 1;
                        }
                        else
                        {
                            ChangeColor(COLOR_ORANGE);
                            i += 2;
                        }
                        continue;
                }
                // Reached only for codes not handled above. Without a closing '#', only the '#' is
                // dropped and the code letter is output as text on the next pass, so "#t123"
                // yields "t123".
                if (null == arg)
                {
                    // 没有结束的 #: 恢复默认颜色
                    ChangeColor(null);
                    i++;
                    continue;
                }
                switch (code)
                {
                    case 't':
                    case 'z':
                        // The names are appended by the lookup callbacks; id is 0 when the
                        // argument is not numeric.
                        GetItemNameById(id, name => sb.Append(name));
                        break;
                    case 'p':
                        // A missing NPC entry or name gives an empty string.
                        GetWzStringOfNpc(id, node => sb.Append(null == node ? "" : (string)node["name"] ?? ""));
                        break;
                    case 'm':
                        GetMapNameById(id, name => sb.Append(name));
                        break;
                    case 'o':
                        GetMobNameById(id, name => sb.Append(name));
                        break;
                    case 'q':
                        GetSkillNameById(id, name => sb.Append(name));
                        break;
                    case 'h':
                        // The argument is ignored, so "#h #" and "#h0#" both give the player's own
                        // character name.
                        CharacterBean cb = FindMyPlayerData();
                        sb.Append(null == cb ? "" : cb.characterName);
                        break;
                    case 'i':
                    case 'v':
                        // Only the parsed id is kept: "#i4000000:#" becomes "#i4000000#", and a
                        // non-numeric argument becomes "#i0#".
                        sb.Append("#i").Append(id).Append('#');
                        break;
                    case 's':
                        // For id 1001004, 1001004 / 10000 = 100, which gives
                        // "#fSkill/100/skill.1001004.icon#". D3 and D7 pad with leading zeros, so
                        // id 12 gives "Skill/000/skill.0000012.icon".
                        sb.Append(string.Format("#fSkill/{0:D3}/skill.{1:D7}.icon#", id / 10000, id));
                        break;
                    case 'f':
                        // #f and #L keep their whole argument, not just the id.
                        sb.Append("#f").Append(arg).Append('#');
                        break;
                    case 'L':
                        sb.Append("#L").Append(arg).Append('#');
                        // Only the first #L records the color to restore, so a second #L before #l
                        // does not overwrite it.
                        if (!inButton)
                        {
                            inButton = true;
                            colorAfterButton = color;
                        }
                        break;
                    case 'B':
                        break;
                    default:
                        // 单独的 #: 恢复默认颜色
                        ChangeColor(null);
                        i++;
                        continue;
                }
                // Skips past the closing '#' so that the argument is not output a second time.
                i = end + 1;
            }
            // An option left open at the end still gets its deferred color, and the final
            // SetTextColor closes any open tag, so the output always ends with its tags balanced.
            if (inButton)
            {
                inButton = false;
                ChangeColor(colorAfterButton);
            }
            SetTextColor(sb, ref color, null);
            string text = sb.ToString();
            if (null != target)
            {
                // Immediate deletion, so the old text nodes are gone before TextParser builds the
                // new ones under target.
                DeleteAllChildren(target, true);
                new TextParser(target.gameObject, text);
            }
            return text;
        }

        /// <summary>参数开头的数字(如 "#i4000000:#" 中的 4000000)</summary>
        private static bool ParseLeadingId(string arg, out int id)
        {
            // Spaces are trimmed first. " 4000000:" gives 4000000. "abc" or "" gives false. Digits
            // beyond the int range make TryParse fail, so the result is false with id 0.
            id = 0;
            if (null == arg)
            {
                return false;
            }
            arg = arg.Trim();
            int length = 0;
            while (length < arg.Length && char.IsDigit(arg[length]))
            {
                length++;
            }
            return length > 0 && int.TryParse(arg.Substring(0, length), out id);
        }

        private static void SetTextColor(StringBuilder sb, ref string color, string newColor)
        {
            // Closing the open tag before opening the new one keeps tags flat, and a null newColor
            // only closes. Example: with color "red" and newColor "blue", this appends
            // "</color><color=blue>".
            if (null != color)
            {
                sb.Append("</color>");
            }
            color = newColor;
            if (null != color)
            {
                sb.Append("<color=").Append(color).Append('>');
            }
        }

        /// <summary>自己背包里该道具的总数</summary>
        private static int CountInventoryItem(int itemId)
        {
            // Items from GetInventoryList are still matched by id and by IsInBag on their position
            // before their quantities are summed. Without the player's own character the count is
            // 0.
            CharacterBean cb = Instance.FindMyPlayerData();
            int count = 0;
            if (null == cb)
            {
                return count;
            }
            foreach (IItem item in GetInventoryList(cb, itemId))
            {
                if (itemId == item.GetItemId() && IsInBag(item.GetPosition()))
                {
                    count += item.GetQuantity();
                }
            }
            return count;
        }

        /// <summary>文字宽度(像素): 全角字符为字号, 其余为半个字号, 粗体每字加 1</summary>
        public int CalculateLengthOfText(string text, Text textComponent, bool isBold)
        {
            float width = 0;
            int fontSize = textComponent.fontSize;
            foreach (char c in text ?? "")
            {
                // Code points from U+2E80 up count as full width. Example at font size 12, bold:
                // "ab" plus one CJK character gives 6 + 6 + 12 + 3 = 27.
                width += c >= '\u2E80' ? fontSize : fontSize * 0.5f;
                if (isBold)
                {
                    width += 1;
                }
            }
            return Mathf.CeilToInt(width);
        }

        public static string FirstLetterToUpper(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            return char.ToUpper(str[0]) + str.Substring(1);
        }

        /// <summary>冒险家职业名(职业 id → 名字)</summary>
        private static readonly Dictionary<int, string> JOB_NAMES = new Dictionary<int, string>
        {
            { 0, "新手" }, { 900, "GM" }, { 910, "超级GM" },
            { 100, "战士" }, { 110, "剑客" }, { 111, "勇士" }, { 112, "英雄" }, { 120, "准骑士" }, { 121, "骑士" }, { 122, "圣骑士" },
            { 130, "枪战士" }, { 131, "龙骑士" }, { 132, "黑骑士" },
            { 200, "魔法师" }, { 210, "火毒法师" }, { 211, "火毒巫师" }, { 212, "火毒魔导师" }, { 220, "冰雷法师" }, { 221, "冰雷巫师" },
            { 222, "冰雷魔导师" }, { 230, "牧师" }, { 231, "祭司" }, { 232, "主教" },
            { 300, "弓箭手" }, { 310, "猎人" }, { 311, "射手" }, { 312, "神射手" }, { 320, "弩弓手" }, { 321, "游侠" }, { 322, "箭神" },
            { 400, "飞侠" }, { 410, "刺客" }, { 411, "无影人" }, { 412, "隐士" }, { 420, "侠客" }, { 421, "独行客" }, { 422, "侠盗" },
            { 500, "海盗" }, { 510, "拳手" }, { 511, "斗士" }, { 512, "冲锋队长" }, { 520, "火枪手" }, { 521, "大副" }, { 522, "船长" },
        };

        /// <summary>骑士团和战神各转职同名(职业 id / 100 → 名字)</summary>
        private static readonly Dictionary<int, string> JOB_LINE_NAMES = new Dictionary<int, string>
        {
            { 10, "初心者" }, { 11, "魂骑士" }, { 12, "炎术士" }, { 13, "风灵使者" }, { 14, "夜行者" }, { 15, "奇袭者" },
            { 20, "战童" }, { 21, "战神" },
        };

        /// <summary>职业名</summary>
        public static string GetCharacterJobName(int jobId)
        {
            string name;
            // The exact id is tried first, then the table keyed by id / 100: 1111 is not in
            // JOB_NAMES, so it falls back to key 11 of JOB_LINE_NAMES. The result goes through
            // S2T.
            if (!JOB_NAMES.TryGetValue(jobId, out name) && !JOB_LINE_NAMES.TryGetValue(jobId / 100, out name))
            {
                name = "未知职业";
            }
            return S2T(name);
        }

        #endregion

        #region 指针下的节点

        /// <summary>
        /// 指针(Input.mousePosition)下的节点: tag 为 tagName 的节点(或其父节点).
        /// onlyTopmost 时只看最上层的那个节点, 否则看指针下的所有节点(最上层优先)
        /// </summary>
        public RectTransform GetClickRectTransformByTagName(string tagName, bool onlyTopmost = false)
        {
            // Checks the tag of each hit and each of its ancestors. onlyTopmost restricts the
            // search to the topmost hit and its ancestors.
            return FindUnderPointer(t => t.CompareTag(tagName), onlyTopmost);
        }

        /// <summary>指针下名为 name 的节点(或其父节点)</summary>
        public RectTransform GetClickRectTransformByName(string name)
        {
            return FindUnderPointer(t => name == t.name, false);
        }

        private static RectTransform FindUnderPointer(Func<Transform, bool> match, bool onlyTopmost)
        {
            foreach (RectTransform hit in RaycastAllUI())
            {
                // Walks from the hit up through its parents, so a click on any of a node's
                // Graphics returns the matching enclosing node.
                for (Transform t = hit; null != t; t = t.parent)
                {
                    if (match(t))
                    {
                        // The matching node may be a plain Transform, in which case the cast
                        // yields null and null is returned.
                        return t as RectTransform;
                    }
                }
                if (onlyTopmost)
                {
                    break;
                }
            }
            return null;
        }

        /// <summary>指针下所有可点击的 Graphic(raycastTarget), 按绘制顺序最上层在前</summary>
        private static List<RectTransform> RaycastAllUI()
        {
            // Scans every active Graphic in the scene on each call, skipping disabled ones and
            // those with raycastTarget off. An empty list means nothing is under the pointer.
            Vector3 pointer = Input.mousePosition;
            List<RectTransform> hits = new List<RectTransform>();
            List<Graphic> graphics = new List<Graphic>();
            foreach (Graphic graphic in Object.FindObjectsOfType<Graphic>())
            {
                if (graphic.enabled && graphic.raycastTarget && IsScreenPointInRect(graphic.rectTransform, pointer))
                {
                    graphics.Add(graphic);
                }
            }
            graphics.Sort(CompareTopmostFirst);
            foreach (Graphic graphic in graphics)
            {
                hits.Add(graphic.rectTransform);
            }
            return hits;
        }

        private static int CompareTopmostFirst(Graphic a, Graphic b)
        {
            // A higher canvas sortingOrder comes first. Within the same order, a higher
            // Graphic.depth, which is drawn later, comes first. A Graphic without a canvas counts
            // as order 0.
            int orderA = null == a.canvas ? 0 : a.canvas.sortingOrder;
            int orderB = null == b.canvas ? 0 : b.canvas.sortingOrder;
            return orderA != orderB ? orderB.CompareTo(orderA) : b.depth.CompareTo(a.depth);
        }

        /// <summary>屏幕坐标是否在节点内: 画布有 worldCamera 时经它换算, 否则屏幕坐标即世界坐标</summary>
        private static bool IsScreenPointInRect(RectTransform rt, Vector3 screenPoint)
        {
            // Uses the nearest Canvas up the hierarchy. A Screen Space Overlay canvas has no
            // worldCamera, and there screen and world coordinates coincide. The point is brought
            // into the node's local space and tested against its rect.
            Canvas canvas = rt.GetComponentInParent<Canvas>();
            Camera camera = null == canvas ? null : canvas.worldCamera;
            Vector3 world = null == camera ? screenPoint : camera.ScreenToWorldPoint(screenPoint);
            return rt.rect.Contains(rt.InverseTransformPoint(world));
        }

        /// <summary>聊天输入框是否正在输入</summary>
        public bool IsChatInputFocus()
        {
            foreach (PeltaRen.PlayerChat playerChat in Object.FindObjectsOfType<PeltaRen.PlayerChat>())
            {
                if (null != playerChat.inputField && playerChat.inputField.isFocused)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region 面板

        private static Transform FindCharUI(string path)
        {
            // GameObject.Find sees only active objects, while Transform.Find also finds inactive
            // children. Hidden CharUI panels are therefore still found, but an inactive UICanvas
            // is not.
            GameObject uiCanvas = GameObject.Find("UICanvas");
            return null == uiCanvas ? null : uiCanvas.transform.Find("CharUI/" + path);
        }

        private static void SetText(Transform node, string text)
        {
            // A missing node, or a node without a Text, is ignored; this is how absent nodes are
            // skipped throughout.
            Text t = null == node ? null : node.GetComponent<Text>();
            if (null != t)
            {
                t.text = text;
            }
        }

        /// <summary>显示/隐藏 CharUI 下的面板, 显示时放到最上层</summary>
        public void ShowOrHidePanel(string name)
        {
            Transform panel = FindCharUI(name);
            if (null == panel)
            {
                return;
            }
            // Toggles on activeSelf. Showing moves the panel to the last sibling so it draws above
            // its siblings, and the sound plays in both directions.
            bool show = !panel.gameObject.activeSelf;
            panel.gameObject.SetActive(show);
            if (show)
            {
                panel.SetAsLastSibling();
            }
            PlayResourceAudio(show ? "UI/MenuUp" : "UI/MenuDown");
        }

        /// <summary>台服按钮图片: Resources/{folder}{spriteName}</summary>
        public static void ChangeButtonImage_tw(Button button, string spriteName, string folder = "UI_tw/UIWindow/")
        {
            Image image = button.GetComponent<Image>();
            if (null != image)
            {
                image.sprite = Resources.Load<Sprite>(folder + spriteName);
            }
        }

        /// <summary>各面板的当前页回到第一页(回到登录页时)</summary>
        public static void ResetAllTabIndex()
        {
            PeltaRen.ChangeItemsPanelContent.CurrentPage = "Equip";
            PeltaRen.ChangeShopItemsPanelContent.CurrentPage = "Equip";
            SkillTab.CurrentPage = "0";
            ResetSpPanelSkillTab.ResetCurrentPage();
        }

        /// <summary>重画背包当前页</summary>
        public void RefreshInventoryPanel()
        {
            ChangeItemsPanelContent.RefreshInventory();
        }

        /// <summary>关闭所有物品/装备详情(带 ItemDetailPanel 的节点)</summary>
        public void CloseAllDetailPanel()
        {
            // Destroy takes effect at the end of the frame, so the panels still exist for the rest
            // of this frame.
            foreach (ItemDetailPanel panel in Object.FindObjectsOfType<ItemDetailPanel>())
            {
                Object.Destroy(panel.gameObject);
            }
        }

        /// <summary>刷新当前地图所有 NPC 头上的任务图标</summary>
        public void RefreshAllNpcQuestIconInCurrentMap()
        {
            foreach (NpcAnimateFrame npcAnimateFrame in Object.FindObjectsOfType<NpcAnimateFrame>())
            {
                npcAnimateFrame.ShowQuestStateAnimate();
            }
        }

        #endregion

        #region 角色面板

        /// <summary>
        /// 更新 HP: 保存新值; 头上的 HpMpBar 和(自己的)CharUI/BottomStat/Gauge/HpBar(fillAmount) 从旧比例过渡到新比例,
        /// BottomStat/Gauge/HpText 为 "[hp/maxHp]", CharStatPanel/Hp 为 "hp / maxHp". oldMaxHp 不传时为当前 maxHp
        /// </summary>
        public void UpdateCharacterHp(CharacterBean cb, long oldHp, long newHp, long oldMaxHp = 0)
        {
            if (null == cb)
            {
                return;
            }
            CharacterStatsBean stats = cb.characterStatsBean;
            stats.hp = newHp;
            // stats.maxHp is read after the new hp is stored, and it serves as the old maximum too
            // unless oldMaxHp is positive. Example: oldHp 50, newHp 30 and maxHp 100 animate the
            // bar from 0.5 to 0.3.
            UpdateHpMp(cb, true, oldHp, newHp, oldMaxHp > 0 ? oldMaxHp : stats.maxHp, stats.maxHp);
        }

        /// <summary>更新 MP, 同 UpdateCharacterHp(MpBar, MpText, CharStatPanel/Mp)</summary>
        public void UpdateCharacterMp(CharacterBean cb, long oldMp, long newMp, long oldMaxMp = 0)
        {
            if (null == cb)
            {
                return;
            }
            CharacterStatsBean stats = cb.characterStatsBean;
            stats.mp = newMp;
            UpdateHpMp(cb, false, oldMp, newMp, oldMaxMp > 0 ? oldMaxMp : stats.maxMp, stats.maxMp);
        }

        private void UpdateHpMp(CharacterBean cb, bool isHp, long oldValue, long newValue, long oldMax, long max)
        {
            // Ratios are clamped to 0..1, and a maximum of 0 or less gives 0. Overhealing
            // therefore never overfills the bar, and a zero maximum is never divided by.
            float from = oldMax > 0 ? Mathf.Clamp01((float)oldValue / oldMax) : 0;
            float to = max > 0 ? Mathf.Clamp01((float)newValue / max) : 0;
            // The overhead bar, found even when inactive, updates for any character. The CharUI
            // gauges below update only for the selected character.
            HpMpBar hpMpBar = cb.GetComponentInChildren<HpMpBar>(true);
            if (null != hpMpBar)
            {
                if (isHp)
                {
                    hpMpBar.UpdateCharacterHp(from, to);
                }
                else
                {
                    hpMpBar.UpdateCharacterMp(from, to);
                }
            }
            if (cb.uid != GlobalCache.SelectedCharacterUid)
            {
                return;
            }
            string key = isHp ? "Hp" : "Mp";
            Transform bar = FindCharUI("BottomStat/Gauge/" + key + "Bar");
            Image image = null == bar ? null : bar.GetComponent<Image>();
            if (null != image)
            {
                // The fill animates over 0.3 seconds; the null check covers the image being
                // destroyed before the transition ends.
                Transition(t =>
                {
                    if (null != image)
                    {
                        image.fillAmount = Mathf.Lerp(from, to, t);
                    }
                }, 0.3f);
            }
            // Example: newValue 30 and max 100 give "[30/100]" in the gauge and "30 / 100" in the
            // stat panel.
            SetText(FindCharUI("BottomStat/Gauge/" + key + "Text"), $"[{newValue}/{max}]");
            SetText(FindCharUI("CharStatPanel/" + key), $"{newValue} / {max}");
        }

        /// <summary>技能点: 保存到自己的角色并显示在 CharUI/SkillPanel/Sp</summary>
        public void UpdateCharacterSp(short sp)
        {
            CharacterBean cb = FindMyPlayerData();
            if (null != cb)
            {
                cb.sp = sp;
            }
            SetText(FindCharUI("SkillPanel/Sp"), sp.ToString());
        }

        /// <summary>职业名: CharUI/CharStatPanel/Job 和 CharUI/BottomStat/Job</summary>
        public void UpdateCharacterJob(int jobId)
        {
            string jobName = GetCharacterJobName(jobId);
            SetText(FindCharUI("CharStatPanel/Job"), jobName);
            SetText(FindCharUI("BottomStat/Job"), jobName);
        }

        /// <summary>金币: CharUI/CharItemsPanel/Coin</summary>
        public void UpdateCharacterMeso(long meso)
        {
            // N0 groups thousands according to the current culture and shows no decimals.
            SetText(FindCharUI("CharItemsPanel/Coin"), meso.ToString("N0"));
        }

        /// <summary>
        /// 四项属性和能力点: CharUI/CharStatPanel/{Strength,Dexterity,Intelligence,Luck} 为 "基础 (+装备加成)", Ap.
        /// 参数不用(调用方传 null)
        /// </summary>
        public void UpdateCharacter4StatePanel(object unused = null)
        {
            CharacterBean cb = FindMyPlayerData();
            if (null == cb)
            {
                return;
            }
            CharacterStatsBean stats = cb.characterStatsBean;
            // Each stat shows its base value plus the equipped bonus: the Wz inc values summed
            // over worn equipment, plus the potential value from ItemEquipBeanEx.
            SetStatText("Strength", stats.strength, EquippedBonus(cb, "incSTR", ex => ex.GetStrengthFromJson()));
            SetStatText("Dexterity", stats.dexterity, EquippedBonus(cb, "incDEX", ex => ex.GetDexterityFromJson()));
            SetStatText("Intelligence", stats.intelligence, EquippedBonus(cb, "incINT", ex => ex.GetIntelligenceFromJson()));
            SetStatText("Luck", stats.luck, EquippedBonus(cb, "incLUK", ex => ex.GetLuckFromJson()));
            SetText(FindCharUI("CharStatPanel/Ap"), cb.ap.ToString());
        }

        private static void SetStatText(string node, int baseValue, int bonus)
        {
            // A bonus of 0 shows only the base, for example "50"; otherwise the text is "50 (+7)".
            SetText(FindCharUI("CharStatPanel/" + node), 0 == bonus ? baseValue.ToString() : $"{baseValue} (+{bonus})");
        }

        /// <summary>
        /// 角色详情: CharUI/CharStatPanel/{Name,Job,Level,Fame,Hp,Mp}, 以及装备合计 CharStatPanel/Detail/{Attack,MagicAttack,
        /// Defence,MagicDefence,Accuracy,Avoid,Speed,Jump}(Wz info.incXXX 加潜能). 参数不用(调用方传 0)
        /// </summary>
        public void UpdateCharacterDetailPanel(int unused = 0)
        {
            CharacterBean cb = FindMyPlayerData();
            if (null == cb)
            {
                return;
            }
            CharacterStatsBean stats = cb.characterStatsBean;
            SetText(FindCharUI("CharStatPanel/Name"), cb.characterName);
            SetText(FindCharUI("CharStatPanel/Job"), GetCharacterJobName(cb.jobId));
            SetText(FindCharUI("CharStatPanel/Level"), cb.level.ToString());
            SetText(FindCharUI("CharStatPanel/Fame"), cb.fame.ToString());
            SetText(FindCharUI("CharStatPanel/Hp"), $"{stats.hp} / {stats.maxHp}");
            SetText(FindCharUI("CharStatPanel/Mp"), $"{stats.mp} / {stats.maxMp}");
            // Attack and magic attack add potentials; the other detail values pass null and use Wz
            // inc values only.
            SetText(FindCharUI("CharStatPanel/Detail/Attack"), EquippedBonus(cb, "incPAD", ex => ex.GetWatkFromJson()).ToString());
            SetText(FindCharUI("CharStatPanel/Detail/MagicAttack"), EquippedBonus(cb, "incMAD", ex => ex.GetMatkFromJson()).ToString());
            SetText(FindCharUI("CharStatPanel/Detail/Defence"), EquippedBonus(cb, "incPDD", null).ToString());
            SetText(FindCharUI("CharStatPanel/Detail/MagicDefence"), EquippedBonus(cb, "incMDD", null).ToString());
            SetText(FindCharUI("CharStatPanel/Detail/Accuracy"), EquippedBonus(cb, "incACC", null).ToString());
            SetText(FindCharUI("CharStatPanel/Detail/Avoid"), EquippedBonus(cb, "incEVA", null).ToString());
            // Speed and jump are shown as a percentage on top of 100: a total incSpeed of 10 gives
            // "110%".
            SetText(FindCharUI("CharStatPanel/Detail/Speed"), (100 + EquippedBonus(cb, "incSpeed", null)) + "%");
            SetText(FindCharUI("CharStatPanel/Detail/Jump"), (100 + EquippedBonus(cb, "incJump", null)) + "%");
        }

        /// <summary>已穿戴装备(position &lt; 0)的 Wz info[wzKey] 合计, 加上潜能(potential 不为空时)</summary>
        private int EquippedBonus(CharacterBean cb, string wzKey, Func<ItemEquipBeanEx, short> potential)
        {
            int sum = 0;
            // Only worn items count, and those are the ones with a position below 0.
            foreach (ItemEquipBean itemEquipBean in cb.itemEquipList)
            {
                if (itemEquipBean.position >= 0)
                {
                    continue;
                }
                // The value is added inside the GetWzItemRootById callback; a missing root, info
                // or key adds nothing.
                GetWzItemRootById(itemEquipBean.equipId, root =>
                {
                    JSONObject info = null == root ? null : root["info"];
                    JSONObject value = null == info ? null : info[wzKey];
                    if (null != value)
                    {
                        // Relies on JSONObject converting to int.
                        sum += value;
                    }
                });
                ItemEquipBeanEx ex = itemEquipBean.hotFixEx as ItemEquipBeanEx;
                if (null != ex && null != potential)
                {
                    sum += potential(ex);
                }
            }
            return sum;
        }

        /// <summary>
        /// 装备栏: CharUI/CharEquippedPanel 下 tag 为 EquippedBox、以装备位置命名的格子("-1" 帽子, "-11" 武器 ...),
        /// 有装备时放一个 "Icon" 节点(图标, PeltaRen.ShowEquipDetail, EquipUndressClick)
        /// </summary>
        public void UpdateCharacterEquippedPanel()
        {
            CharacterBean cb = FindMyPlayerData();
            Transform panel = FindCharUI("CharEquippedPanel");
            if (null == cb || null == panel)
            {
                return;
            }
            // Passing true includes inactive slots. The array is a snapshot, so Icon nodes
            // destroyed below stay in it and then compare equal to null, which the null check
            // skips.
            foreach (RectTransform box in panel.GetComponentsInChildren<RectTransform>(true))
            {
                short position;
                // Only slots tagged EquippedBox whose name parses as a short position are handled.
                if (null == box || !box.CompareTag("EquippedBox") || !short.TryParse(box.name, out position))
                {
                    continue;
                }
                Transform oldIcon = box.Find("Icon");
                if (null != oldIcon)
                {
                    // DestroyImmediate removes the old icon before a new Icon child is added, so a
                    // later Find("Icon") cannot return the old one.
                    Object.DestroyImmediate(oldIcon.gameObject);
                }
                ItemEquipBean itemEquipBean = FindByPosition(cb.itemEquipList, position);
                // 格子自身也带该位置的 ShowEquipDetail(空格子 equipId 为 0, 不响应指针): 拖动卸下(GlobalClickHandler)和卷轴(ItemMoveOrDrop)读的是格子
                PeltaRen.ShowEquipDetail boxDetail = box.GetComponent<PeltaRen.ShowEquipDetail>();
                // The slot's own ShowEquipDetail is added once, disabled and with its position
                // set; later refreshes only update equipId and itemEquipBean.
                if (null == boxDetail)
                {
                    boxDetail = box.gameObject.AddComponent<PeltaRen.ShowEquipDetail>();
                    boxDetail.position = position;
                    boxDetail.enabled = false;
                }
                boxDetail.equipId = null == itemEquipBean ? 0 : itemEquipBean.equipId;
                boxDetail.itemEquipBean = itemEquipBean;
                if (null == itemEquipBean)
                {
                    continue;
                }
                // The icon, with its own ShowEquipDetail and EquipUndressClick, is rebuilt on
                // every refresh.
                GameObject icon = LoadImageNode(box, "Icon");
                RectTransformCenter(icon);
                ShowIcon(icon, itemEquipBean.equipId);
                PeltaRen.ShowEquipDetail showEquipDetail = icon.AddComponent<PeltaRen.ShowEquipDetail>();
                showEquipDetail.equipId = itemEquipBean.equipId;
                showEquipDetail.position = position;
                showEquipDetail.itemEquipBean = itemEquipBean;
                icon.AddComponent<EquipUndressClick>();
            }
        }

        #endregion

        #region 商店

        /// <summary>NPC 商店中的金币: ShopPanel/Right/Meso</summary>
        public void UpdateShopMeso(long meso)
        {
            GameObject shopPanel = GameObject.Find("ShopPanel");
            if (null != shopPanel)
            {
                SetText(shopPanel.transform.Find("Right/Meso"), meso.ToString("N0"));
            }
        }

        /// <summary>商城/拍卖行中的点券: /CashShopCanvas 和 /AuctionShopCanvas 的 Panel/CashPoint</summary>
        public static void UpdateCashShopOrAuctionShopCashPoint(int cashPoint)
        {
            // A name starting with "/" matches only root objects of that name.
            foreach (string canvasName in new[] { "/CashShopCanvas", "/AuctionShopCanvas" })
            {
                GameObject canvas = GameObject.Find(canvasName);
                if (null != canvas)
                {
                    SetText(canvas.transform.Find("Panel/CashPoint"), cashPoint.ToString("N0"));
                }
            }
        }

        /// <summary>拍卖行: 以保存的搜索条件重新搜索(→197)当前页</summary>
        public static void ChangePageInAuctionShop()
        {
            // The fields must follow the order the channel command expects: the query text, three
            // flags, four filter ints, the page index and then the time value.
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.AUCTION_SHOP_SEARCH_SELLING_ITEMS);
            dos.WriteUTF(AuctionShopButtonSearch.searchContent ?? "");
            dos.WriteBool(AuctionShopButtonSearch.isFuzzySearch);
            dos.WriteBool(AuctionShopButtonSearch.isCashSearch);
            dos.WriteBool(AuctionShopButtonSearch.isCoinSearch);
            dos.WriteInt(AuctionShopButtonSearch.dropdownItemJob);
            dos.WriteInt(AuctionShopButtonSearch.dropdownItemLevel);
            dos.WriteInt(AuctionShopButtonSearch.dropdownItemType);
            dos.WriteInt(AuctionShopButtonSearch.dropdownGender);
            dos.WriteInt(AuctionShopButtonSearch.currentPageIndex);
            dos.WriteLong(GetServerOnOpenTime());
            WebSocketChannelClient.Send(dos.ToByteArray());
        }

        /// <summary>拍卖行: 搜索第 pageIndex0 页(从 0 开始)</summary>
        public static void ChangePageInAuctionShop(int pageIndex0)
        {
            // Negative page indexes are clamped to 0 before the saved search is sent again.
            AuctionShopButtonSearch.currentPageIndex = Math.Max(0, pageIndex0);
            ChangePageInAuctionShop();
        }

        private const int CASH_SHOP_PAGE_SIZE = 10;
        private const string CASH_SHOP_ITEM_PREFAB = "Assets/Editor/HotFixResources/Prefabs/UI/CashShop/CashShopItem.prefab";

        /// <summary>
        /// 商城: 在 /CashShopCanvas 的 Panel/CashShopPanel/ItemsPanel 显示第 page 页(从 1 开始, 每页 10 个)的商品,
        /// 每个商品一个 CashShopItem.prefab(Icon, ItemName, ItemPrice, BuyBtn, ReserveBtn)
        /// </summary>
        public static void ChangePageInCashShop(int page, HashSet<CashShopItemBean> cashShopItemBeans)
        {
            GameObject ui = GameObject.Find("/CashShopCanvas");
            if (null == ui)
            {
                return;
            }
            Transform itemsPanel = ui.transform.Find("Panel/CashShopPanel/ItemsPanel");
            // Old entries are removed at once, even when the bean set is null, which leaves the
            // panel empty in that case.
            Instance.DeleteAllChildren(itemsPanel, true);
            if (null == cashShopItemBeans)
            {
                return;
            }
            // Example for page 2: start = 10. index counts the items seen: items 0–9 are skipped
            // and items 10–19 are shown; at the 21st item index becomes 21 > 20 and the loop
            // stops. A page of 0 or below is treated as page 1.
            int start = (Math.Max(1, page) - 1) * CASH_SHOP_PAGE_SIZE;
            int index = 0;
            foreach (CashShopItemBean bean in cashShopItemBeans)
            {
                if (index++ < start)
                {
                    continue;
                }
                if (index > start + CASH_SHOP_PAGE_SIZE)
                {
                    break;
                }
                // Each entry is a fresh prefab instance, which must contain Icon (with a Button),
                // ItemName, ItemPrice, BuyBtn and ReserveBtn for the lookups below.
                Transform itemNode = Instance.InstantiateGameObject(CASH_SHOP_ITEM_PREFAB, itemsPanel).transform;
                ShowIcon(itemNode.Find("Icon").gameObject, bean.itemId, bean.count);
                Text itemName = itemNode.Find("ItemName").GetComponent<Text>();
                // The name arrives through a callback; the null check covers the entry being
                // destroyed before the callback runs.
                Instance.GetItemNameById(bean.itemId, name =>
                {
                    if (null != itemName)
                    {
                        itemName.text = name;
                    }
                });
                // The label word depends on isTw and goes through S2T.
                SetText(itemNode.Find("ItemPrice"), bean.price.ToString("N0") + " " + S2T(isTw ? "点数" : "点券"));
                Button buyBtn = itemNode.Find("BuyBtn").GetComponent<Button>();
                if (isTw)
                {
                    ChangeButtonImage_tw(buyBtn, "CSList.BtBuy.normal.0", "UI_tw/CashShop/");
                }
                Button reserveBtn = itemNode.Find("ReserveBtn").GetComponent<Button>();
                if (isTw)
                {
                    ChangeButtonImage_tw(reserveBtn, "CSList.BtReserve.normal.0", "UI_tw/CashShop/");
                }
                CashShopItemBean item = bean;
                // Buy asks for confirmation, reserve saves the item locally, and clicking the icon
                // tries the item on.
                buyBtn.onClick.AddListener(() => BuyCashShopItem(item));
                reserveBtn.onClick.AddListener(() => ReserveCashShopItem(item));
                itemNode.Find("Icon").GetComponent<Button>().onClick.AddListener(() => TryOnCashShopItem(item));
            }
        }

        /// <summary>试穿: 商城角色(Panel/Player/CashShopPlayer)的对应部位换成该商品, 重建外观; 不是可试穿的装备时不变</summary>
        private static void TryOnCashShopItem(CashShopItemBean item)
        {
            CharacterLoader characterLoader = FindCashShopCharacterLoader();
            if (null == characterLoader)
            {
                return;
            }
            // The category is itemId / 10000: 1002000 / 10000 = 100 sets the cap slot. A category
            // not listed is tried on as a weapon only when GetEquipType reports "Weapon";
            // otherwise the preview is left unchanged.
            switch (item.itemId / 10000)
            {
                case 100: characterLoader.tryOnCashCap = item; break;
                case 101: characterLoader.tryOnCashAccessoryFrontlet = item; break;
                case 102: characterLoader.tryOnCashAccessoryEye = item; break;
                case 103: characterLoader.tryOnCashAccessoryEar = item; break;
                case 104: characterLoader.tryOnCashCoat = item; break;
                case 105: characterLoader.tryOnCashLongcoat = item; break;
                case 106: characterLoader.tryOnCashPants = item; break;
                case 107: characterLoader.tryOnCashShoes = item; break;
                case 108: characterLoader.tryOnCashGlove = item; break;
                case 110: characterLoader.tryOnCashCape = item; break;
                default:
                    if ("Weapon" != Instance.GetEquipType(item.itemId))
                    {
                        return;
                    }
                    characterLoader.tryOnCashWeapon = item;
                    break;
            }
            // ReloadAll rebuilds the preview with every try-on field set so far.
            characterLoader.ReloadAll();
        }

        /// <summary>预约: 商品放进预约页(7000), 预约的商品(JSON)保存在本地 CASH_SHOP_RESERVE_ITEM_LIST, 进入商城时读回</summary>
        private static void ReserveCashShopItem(CashShopItemBean item)
        {
            // Page 7000 holds the reserved items, and adding to the HashSet ignores an item equal
            // to one already there. The whole set is written again, as a list of ToString()
            // values, on every call.
            HashSet<CashShopItemBean> reserveItems = CashShopHandler.cashShopItems[7000];
            reserveItems.Add(item);
            List<string> list = new List<string>();
            foreach (CashShopItemBean reserveItem in reserveItems)
            {
                list.Add(reserveItem.ToString());
            }
            SaveCacheDataToLocal("CASH_SHOP_RESERVE_ITEM_LIST", list);
        }

        /// <summary>确认后购买一个商品: →126 (long 时间, bool 使用抵用券, short 1, int sn)</summary>
        private static void BuyCashShopItem(CashShopItemBean item)
        {
            string point = isTw ? "点数" : "点券";
            // The message uses the # codes that ParseAllTextColorAndId understands: #t for the
            // item name, #g for a green price and #k to return to the default color.
            string content = S2T($"#t{item.itemId}# #g{item.price}#k{point}\n确定购买?");
            Instance.AlertBlueConfirm(content, yes =>
            {
                DataOutputStream dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.CASH_SHOP_ITEM_BUY);
                // Field order: time, voucher flag, quantity 1, item sn.
                dos.WriteLong(GetServerOnOpenTime());
                dos.WriteBool(CashShopCanvas.isUseVoucherPoint);
                dos.WriteShort(1);
                dos.WriteInt(item.sn);
                WebSocketChannelClient.Send(dos.ToByteArray());
            });
        }

        #endregion

        #region NPC 对话框

        /// <summary>快捷 NPC(@kj): 关闭已打开的对话, 请求 NPC 对话 →72 (int npcId, long 时间)</summary>
        public static void OpenNpc(int npcId)
        {
            // The previous conversation is closed before the new NPC id is recorded, and then the
            // open request is sent.
            NpcHandler.CloseOpenedNpc();
            NpcHandler.openedNpcId = npcId;
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.OPEN_NPC);
            dos.WriteInt(npcId);
            dos.WriteLong(GetServerOnOpenTime());
            WebSocketChannelClient.Send(dos.ToByteArray());
        }

        private const string NPC_TALK_PREFAB = "Assets/Editor/HotFixResources/Prefabs/UI/NpcTalk.prefab";
        /// <summary>
        /// These button names match child names under the prefab's "b" node. OpenNpcBox keeps only
        /// the buttons passed in, plus the close button.
        /// </summary>
        private const string NPC_BT_OK = "UtilDlgEx.BtOK.normal.0";
        private const string NPC_BT_NEXT = "UtilDlgEx.BtNext.normal.0";
        private const string NPC_BT_PREV = "UtilDlgEx.BtPrev.normal.0";
        private const string NPC_BT_YES = "UtilDlgEx.BtYes.normal.0";
        private const string NPC_BT_NO = "UtilDlgEx.BtNo.normal.0";
        private const string NPC_BT_ACCEPT = "UtilDlgEx.BtQYes.normal.0";
        private const string NPC_BT_DECLINE = "UtilDlgEx.BtQNo.normal.0";
        private const string NPC_BT_CLOSE = "UtilDlgEx.BtClose.normal.0";

        public void OpenNpcBoxOk(int npcId, string msg, Action<PointerEventData> ok = null)
        {
            GameObject box = OpenNpcBox(npcId, msg, false, NPC_BT_OK);
            // With ok left null, pressing OK ends the conversation through OnNpcBoxButton.
            OnNpcBoxButton(box, NPC_BT_OK, ok);
        }

        public void OpenNpcBoxNext(int npcId, string msg, Action<PointerEventData> next)
        {
            GameObject box = OpenNpcBox(npcId, msg, false, NPC_BT_NEXT);
            OnNpcBoxButton(box, NPC_BT_NEXT, next);
        }

        public void OpenNpcBoxNextPrev(int npcId, string msg, Action<PointerEventData> prev, Action<PointerEventData> next)
        {
            GameObject box = OpenNpcBox(npcId, msg, false, NPC_BT_PREV, NPC_BT_NEXT);
            OnNpcBoxButton(box, NPC_BT_PREV, prev);
            OnNpcBoxButton(box, NPC_BT_NEXT, next);
        }

        public void OpenNpcBoxAcceptDecline(int npcId, string msg, Action<PointerEventData> accept, Action<PointerEventData> decline)
        {
            GameObject box = OpenNpcBox(npcId, msg, false, NPC_BT_ACCEPT, NPC_BT_DECLINE);
            OnNpcBoxButton(box, NPC_BT_ACCEPT, accept);
            OnNpcBoxButton(box, NPC_BT_DECLINE, decline);
        }

        public void OpenNpcBoxYesNo(int npcId, string msg, Action<PointerEventData> yes, Action<PointerEventData> no)
        {
            GameObject box = OpenNpcBox(npcId, msg, false, NPC_BT_YES, NPC_BT_NO);
            OnNpcBoxButton(box, NPC_BT_YES, yes);
            OnNpcBoxButton(box, NPC_BT_NO, no);
        }

        /// <summary>输入文字: 确定时 →86 NPC_MORE_TALK (sbyte 1, UTF 输入的文字, long 时间)</summary>
        public void OpenNpcBoxGetText(int npcId, string msg)
        {
            GameObject box = OpenNpcBox(npcId, msg, true, NPC_BT_OK);
            InputField inputField = box.transform.Find("InputField").GetComponent<InputField>();
            // OnNpcBoxButton destroys the box before the callback, but Destroy takes effect at the
            // end of the frame, so inputField.text can still be read.
            OnNpcBoxButton(box, NPC_BT_OK, ok => SendNpcInput(inputField.text));
        }

        /// <summary>输入数字: 确定时 →86 NPC_MORE_TALK (sbyte 1, UTF 数字, long 时间); 不是数字时提示</summary>
        public void OpenNpcBoxGetNumber(int npcId, string msg)
        {
            GameObject box = OpenNpcBox(npcId, msg, true, NPC_BT_OK);
            InputField inputField = box.transform.Find("InputField").GetComponent<InputField>();
            // Set directly instead of through OnNpcBoxButton, so non-numeric input shows a message
            // and keeps the box open. The number is sent in normalized form: " 007 " becomes "7".
            box.transform.Find("b/" + NPC_BT_OK).GetComponent<ButtonEffect>().PointerDownAction = ok =>
            {
                long number;
                if (!long.TryParse(inputField.text.Trim(), out number))
                {
                    AlertBlueOK(S2T("只能是数字"));
                    return;
                }
                Object.Destroy(box);
                SendNpcInput(number.ToString());
            };
        }

        private static void SendNpcInput(string text)
        {
            // Field order: sbyte 1, the text (null is sent as empty), then the time value.
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.NPC_MORE_TALK);
            dos.WriteSByte(1);
            dos.WriteUTF(text ?? "");
            dos.WriteLong(GetServerOnOpenTime());
            WebSocketChannelClient.Send(dos.ToByteArray());
        }

        /// <summary>
        /// NPC 对话框(NpcTalk.prefab, tag NpcTalkBox, 放在 UICanvas/CharUI 下; 之前的对话框关闭):
        /// "Npc" 下放 NPC 肖像, "NpcName" 为 NPC 名字, "Msg" 中显示解析后的正文, "b/" 下只保留 buttons 和关闭按钮,
        /// "InputField" 只在 withInput 时保留. 关闭按钮结束对话(NpcHandler.CloseOpenedNpc)
        /// </summary>
        private GameObject OpenNpcBox(int npcId, string msg, bool withInput, params string[] buttons)
        {
            // Destroy is deferred, but the new box is tagged only after this search, so the search
            // never catches it.
            foreach (GameObject old in GameObject.FindGameObjectsWithTag("NpcTalkBox"))
            {
                Object.Destroy(old);
            }
            GameObject uiCanvas = GameObject.Find("UICanvas");
            // Falls back to UICanvas itself when it has no CharUI child, and to the scene root
            // when UICanvas is not found.
            Transform parent = null == uiCanvas ? null : uiCanvas.transform.Find("CharUI") ?? uiCanvas.transform;
            GameObject box = InstantiateGameObject(NPC_TALK_PREFAB, parent);
            box.tag = "NpcTalkBox";
            box.transform.SetAsLastSibling();
            Transform t = box.transform;

            // The portrait is an Npc component marked isCopy on a bare node under "Npc".
            GameObject npcNode = LoadNodeNotImage(t.Find("Npc"));
            PeltaRen.Npc npc = npcNode.AddComponent<PeltaRen.Npc>();
            npc.id = npcId;
            npc.isCopy = true;

            Text npcName = t.Find("NpcName").GetComponent<Text>();
            GetWzStringOfNpc(npcId, node => npcName.text = null == node ? "" : (string)node["name"] ?? "");

            Transform buttonsNode = t.Find("b");
            // Iterates backwards with DestroyImmediate, since each removal shifts the following
            // indexes.
            for (int i = buttonsNode.childCount - 1; i >= 0; i--)
            {
                GameObject button = buttonsNode.GetChild(i).gameObject;
                if (NPC_BT_CLOSE != button.name && Array.IndexOf(buttons, button.name) < 0)
                {
                    Object.DestroyImmediate(button);
                }
            }
            Transform inputField = t.Find("InputField");
            if (!withInput && null != inputField)
            {
                Object.DestroyImmediate(inputField.gameObject);
            }
            // The close button ends the conversation; the other kept buttons get their actions
            // from the caller after this method returns.
            buttonsNode.Find(NPC_BT_CLOSE).GetComponent<ButtonEffect>().PointerDownAction = close => NpcHandler.CloseOpenedNpc();

            // The children of Msg are replaced with TextParser output.
            ParseAllTextColorAndId(msg, t.Find("Msg"));
            return box;
        }

        /// <summary>按下按钮: 关闭对话框再执行回调; 没有回调时结束对话</summary>
        private static void OnNpcBoxButton(GameObject box, string buttonName, Action<PointerEventData> callback)
        {
            box.transform.Find("b/" + buttonName).GetComponent<ButtonEffect>().PointerDownAction = eventData =>
            {
                // A null callback ends the conversation without destroying the box here; otherwise
                // the box is queued for destruction before the callback runs.
                if (null == callback)
                {
                    NpcHandler.CloseOpenedNpc();
                    return;
                }
                Object.Destroy(box);
                callback(eventData);
            };
        }

        #endregion

        #region 淡入淡出, 回到登录页

        /// <summary>全屏变黑(PeltaRen.FadeInOut, 新的 "FadeInOut" 根节点), 黑屏后执行 onBlack; FadeOut 时恢复</summary>
        public void FadeIn(Action onBlack)
        {
            // A separate root with its own Canvas. A new Canvas defaults to Screen Space Overlay,
            // so the mask covers the screen no matter which other canvases exist.
            GameObject root = new GameObject("FadeInOut");
            root.AddComponent<Canvas>();
            GameObject mask = LoadImageNode(root.transform, "Mask");
            RectTransform rt = (RectTransform)mask.transform;
            // Anchors from 0 to 1 with a zero sizeDelta stretch the mask over the whole canvas.
            // The mask starts fully transparent, and PeltaRen.FadeInOut receives onBlack and the
            // root.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            mask.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            PeltaRen.FadeInOut fadeInOut = mask.AddComponent<PeltaRen.FadeInOut>();
            fadeInOut.fadeInCompleted = onBlack;
            fadeInOut.parent = root;
        }

        /// <summary>所有淡入的黑屏淡出(地图准备好后)</summary>
        public void FadeOut()
        {
            foreach (PeltaRen.FadeInOut fadeInOut in Object.FindObjectsOfType<PeltaRen.FadeInOut>())
            {
                // Only FadeInOut components whose hotFixEx is a FadeInOut of this namespace are
                // faded out; the others are left alone.
                FadeInOut hotFixFadeInOut = fadeInOut.hotFixEx as FadeInOut;
                if (null != hotFixFadeInOut)
                {
                    hotFixFadeInOut.FadeOut();
                }
            }
        }

        /// <summary>回到登录页: 黑屏后取消选中的角色, 关闭商城/拍卖行, 载入登录地图(-1), 载入后淡出</summary>
        public static void GoBackLoginPage()
        {
            // The steps run inside the black-screen callback, so the teardown is hidden, and
            // FadeOut waits for the completion callback of LoadAll.
            Instance.FadeIn(() =>
            {
                GlobalCache.SelectedCharacterUid = null;
                foreach (string canvasName in new[] { "/CashShopCanvas", "/AuctionShopCanvas" })
                {
                    GameObject canvas = GameObject.Find(canvasName);
                    if (null != canvas)
                    {
                        Object.Destroy(canvas);
                    }
                }
                new MapLoader(-1).LoadAll(() => Instance.FadeOut());
            });
        }

        #endregion

        #region 移动

        /// <summary>seconds 秒内把 anchoredPosition 移到 target</summary>
        public IEnumerator MoveAnchoredPosition(RectTransform rt, Vector2 target, float seconds)
        {
            // Runs as a coroutine with one step per frame, at fraction time / seconds. A seconds
            // value of 0 or less skips the loop and snaps to target at once. It stops quietly if
            // the node is destroyed.
            Vector2 start = rt.anchoredPosition;
            for (float time = 0; time < seconds; time += Time.deltaTime)
            {
                if (null == rt)
                {
                    yield break;
                }
                rt.anchoredPosition = Vector2.Lerp(start, target, time / seconds);
                yield return null;
            }
            if (null != rt)
            {
                rt.anchoredPosition = target;
            }
        }

        /// <summary>seconds 秒内把世界坐标移到 target, 结束后执行 done</summary>
        public IEnumerator MovePosition(Transform transform, Vector3 target, float seconds, Action done = null)
        {
            // Steps like MoveAnchoredPosition, but in world space. done runs after the final snap
            // and is skipped only when the transform is destroyed during the loop.
            Vector3 start = transform.position;
            for (float time = 0; time < seconds; time += Time.deltaTime)
            {
                if (null == transform)
                {
                    yield break;
                }
                transform.position = Vector3.Lerp(start, target, time / seconds);
                yield return null;
            }
            if (null != transform)
            {
                transform.position = target;
            }
            done?.Invoke();
        }

        #endregion
    }
}
