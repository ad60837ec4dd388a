/*
 * Runs the action bound to a pressed keyboard or touch key. Use branches on the bean's key type: 1
 * uses the inventory item that keyContent resolves to, 2 casts the skill whose id is in
 * keyContent, and any other type goes by systemKeyName. A system key name is tried first against
 * the named cases of the switch, then against the window, chat-type and face tables. PickUp asks
 * the server to pick up the closest drop in a box above the player and fills a shared collider
 * buffer to do so.
 */
using System.Collections.Generic;
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    /// <summary>
    /// 按键功能: 键盘按键和手机触屏按键按下时, 按绑定的内容执行(消耗品, 技能, 系统功能 GlobalConstants.KEYBOARD_BASE)
    /// </summary>
    public static class SystemKey
    {
        /// <summary>打开/关闭的视窗(CharUI下的路径)</summary>
        private static readonly Dictionary<string, string> windows = new Dictionary<string, string>
        {
            { "Equip", "CharEquippedPanel" }, { "Item", "CharItemsPanel" }, { "Stat", "CharStatPanel" }, { "Skill", "SkillPanel" },
            { "Quest", "QuestPanel" }, { "KeyConfig", "KeyConfigPanel" }, { "MiniMap", "MiniMapPanel" },
            { "Menu", "BottomStat/Right/BtMenu.normal.0/Panel" }, { "QuickSlot", "BottomStat/QuickSlot" }
        };
        /// <summary>聊天方式, 下标同 ChatType.chatTypeId</summary>
        private static readonly string[] chatTypes = { "ChatAll", "ChatParty", "Whisper", "ChatGuild", "ChatBuddy" };
        /// <summary>表情 Face1-7</summary>
        private static readonly string[] faces = { "hit", "smile", "troubled", "cry", "angry", "bewildered", "stunned" };
        /// <summary>
        /// A preallocated result buffer for OverlapBoxNonAlloc, so a pick-up allocates nothing; one
        /// query sees at most 32 colliders, and any more are not returned.
        /// </summary>
        private static readonly Collider2D[] dropColliders = new Collider2D[32];

        public static void Use(KeyboardBean bean, CharacterLoader characterLoaderEx)
        {
            if (1 == bean.keyType)
            {
                // keyContent must hold a number here, since int.Parse throws otherwise; nothing is
                // used if no inventory item matches.
                var item = GyUtils.GetInventoryItem(int.Parse(bean.keyContent));
                if (null != item)
                {
                    GyUtils.Instance.UseItem(item.GetItemId(), item.GetPosition());
                }
                return;
            }
            if (2 == bean.keyType)
            {
                characterLoaderEx.UseSkill(int.Parse(bean.keyContent));
                return;
            }
            string name = bean.systemKeyName;
            if (string.IsNullOrEmpty(name))
            {
                return; //还没有放入内容的自定义按键
            }
            // CharUI is looked up before the switch, so every system key needs UICanvas/CharUI to
            // exist, even keys that don't use it.
            Transform charUI = GameObject.Find("UICanvas/CharUI").transform;
            switch (name)
            {
                case "Attack":
                    //普通攻击, 同自动打怪
                    if (null == characterLoaderEx.usingSkill)
                    {
                        // The attack motion only plays while usingSkill is null, so the key does
                        // nothing during a skill.
                        characterLoaderEx.PlayAttackMotion(0, 1);
                    }
                    return;
                case "PickUp":
                    PickUp(characterLoaderEx.gyCharacterLoader.GetComponent<CharacterBean>());
                    return;
                case "NpcChat":
                    //同点击最近的NPC
                    Vector3 position = characterLoaderEx.gyCharacterLoader.transform.position;
                    PeltaRen.Npc nearestNpc = null;
                    foreach (PeltaRen.Npc npc in Object.FindObjectsOfType<PeltaRen.Npc>())
                    {
                        // Linear scan for the smallest 2D distance, with z dropped; on a tie the
                        // NPC found first is kept.
                        if (null == nearestNpc || Vector2.Distance(npc.transform.position, position) < Vector2.Distance(nearestNpc.transform.position, position))
                        {
                            nearestNpc = npc;
                        }
                    }
                    if (null != nearestNpc)
                    {
                        // Calling the pointer handler with a null event acts like tapping that
                        // NPC.
                        nearestNpc.GetComponent<NpcClick>().OnPointerDown(null);
                    }
                    return;
                case "Buddy":
                case "Party":
                case "Guild":
                    //好友列表打开到该页, 已在该页则关闭
                    Transform userList = charUI.Find("UserListPanel");
                    // The Buddy key maps to the tab named Friend; Party and Guild use their own
                    // names.
                    Transform tab = userList.Find("Tab/" + ("Buddy" == name ? "Friend" : name));
                    bool isOpen = userList.gameObject.activeSelf;
                    // Three cases: if the panel is closed, it is opened and then switched to the
                    // tab. If it is open on this tab, it is only closed. If it is open on another
                    // tab, it stays open and only the tab changes.
                    if (!isOpen || tab.Find("Selected").gameObject.activeSelf)
                    {
                        GyUtils.Instance.ShowOrHidePanel("UserListPanel");
                    }
                    if (!isOpen || !tab.Find("Selected").gameObject.activeSelf)
                    {
                        //标签的Start之后再切换
                        GyUtils.Instance.StartDelayExecute(() => tab.GetComponent<UserListTab>().OnPointerDown(null), 0f);
                    }
                    return;
                case "WorldMap":
                    charUI.Find("MiniMapPanel/MapBtWorldMap").GetComponent<MapBtWorldMap>().OnClick();
                    return;
                case "MonsterBook":
                    GameObject mobBookPanel = GameObject.Find("MobBookPanel");
                    // A second press closes the monster book by destroying the open panel.
                    if (null != mobBookPanel)
                    {
                        Object.Destroy(mobBookPanel);
                        return;
                    }
                    //同菜单中的按钮, 按下后会收起菜单
                    var openMobBookPanel = charUI.GetComponentInChildren<OpenMobBookPanel>(true);
                    // The button's grandparent is activated first, so the click runs as if the
                    // menu had been opened.
                    openMobBookPanel.transform.parent.parent.gameObject.SetActive(true);
                    openMobBookPanel.OnClick();
                    return;
                case "CashShop":
                    charUI.GetComponentInChildren<OpenCashShop>(true).OnPointerDown(null);
                    return;
                case "ChatWindow":
                    Transform btHideChat = charUI.Find("BottomStat/Left/CharTarget/BtHideChat");
                    (btHideChat.gameObject.activeSelf ? btHideChat : btHideChat.parent.Find("BtShowChat")).GetComponent<BaseButton>().OnClick();
                    return;
            }
            string window;
            // Names the switch doesn't handle are tried in order: window toggles, then chat types,
            // then faces.
            if (windows.TryGetValue(name, out window))
            {
                GyUtils.Instance.ShowOrHidePanel(window);
            }
            else if (System.Array.IndexOf(chatTypes, name) >= 0)
            {
                // The array position is the chat type id; for example ChatGuild gives 3.
                ChatType.SetChatType(System.Array.IndexOf(chatTypes, name));
            }
            else if (name.StartsWith("Face"))
            {
                // The fifth character is the face digit: Face3 gives '3' - '1' = 2, which selects
                // "troubled".
                characterLoaderEx.ChangeFace(faces[name[4] - '1']);
            }
        }

        /// <summary>
        /// 拾取范围内最近的掉落物, 同宠物拾取
        /// </summary>
        private static void PickUp(CharacterBean characterBean)
        {
            Vector3 position = characterBean.transform.position;
            // The box is 60 wide and 30 tall, centred 15 units above the player, so it spans from
            // the player's position up to 30 units above it; 8192 is the layer mask passed to the
            // query.
            int cnt = Physics2D.OverlapBoxNonAlloc(position + new Vector3(0f, 15f), new Vector2(60f, 30f), 0f, dropColliders, 8192);
            DropDataBean nearest = null;
            for (int i = 0; i < cnt; ++i)
            {
                DropDataBean dropDataBean = dropColliders[i].GetComponent<DropDataBean>();
                // Keeps the drop nearest to the player's position; on a tie the collider found
                // first is kept.
                if (null == nearest || Vector2.Distance(dropDataBean.transform.position, position) < Vector2.Distance(nearest.transform.position, position))
                {
                    nearest = dropDataBean;
                }
            }
            // Stops when no drop was found, or when the drop is not meso and the inventory has no
            // free space for it; meso is requested whether or not there is space.
            if (null == nearest || !GyUtils.Instance.IsMeso(nearest.itemId) && GyUtils.GetInventoryRemainSpace(characterBean, nearest.itemId) < 1)
            {
                return;
            }
            // The request carries the pick-up command and the drop's unique id, then false and 0
            // in the positions where the pick-up reply carries its by-pet flag and pet index.
            DataOutputStream dataOutputStream = new DataOutputStream();
            dataOutputStream.WriteShort(ChannelCommandConstants.PICK_UP);
            dataOutputStream.WriteUTF(nearest.unique);
            dataOutputStream.WriteBool(false);
            dataOutputStream.WriteShort(0);
            WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
        }
    }
}
