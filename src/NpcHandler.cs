/*
 * Handles server messages about NPC interactions on the client. Each handler reads its fields from
 * a DataInputStream in a fixed order, then builds or tears down Unity UI: NPC talk boxes, the
 * shop, the trunk, trunk and buyback item lists, and hair, face and skin preview panels. Replies
 * go out through WebSocketChannelClient as DataOutputStream packets that begin with a short
 * command code. Two static fields carry state between calls: buttonId, the chosen dialogue option
 * written into NPC_MORE_TALK and used by quest stop pages, and openedNpcId, which this code only
 * resets to 0. Quest and scripted NPC dialogue are paged on the client from JSON that arrives in
 * GyUtils callbacks. ShowNpcTalkBox and the private OpenNpcWz call themselves again from button
 * callbacks to move between pages.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#pragma warning disable QL0009,QL0005
// ReSharper disable PossibleLossOfFraction
// ReSharper disable MergeConditionalExpression
// ReSharper disable ConvertIfStatementToConditionalTernaryExpression
namespace HotFix_Project
{
    /// <summary>
    /// Holds only static members, so each handler is called directly with the incoming stream and
    /// shares the two static fields.
    /// </summary>
    public class NpcHandler
    {
        /// <summary>
        /// Starts as "0". CloseOpenedNpc sets it to "", and an empty value makes quest stop pages
        /// ask the player to pick an option. Its current value is sent as a UTF string in every
        /// type 1 NPC_MORE_TALK reply.
        /// </summary>
        public static ObscuredString buttonId = "0";
        /// <summary>
        /// In this class it is only ever set back to 0, by NpcDispose and CloseOpenedNpc.
        /// </summary>
        public static ObscuredInt openedNpcId;

        /// <summary>
        /// The private constructor keeps the class from being instantiated, since every member is
        /// static.
        /// </summary>
        private NpcHandler()
        {
        }

        /// <summary>
        /// The stream is not read at all. Only openedNpcId is cleared; no UI is destroyed and no
        /// packet is sent, unlike CloseOpenedNpc.
        /// </summary>
        public static void NpcDispose(DataInputStream dis)
        {
            openedNpcId = 0;
        }
        
        /// <summary>
        /// Closes on the client side: clears the option, removes every talk box, shop panel and
        /// trunk panel, releases the map lock, then sends all three close packets whichever panel
        /// was actually open.
        /// </summary>
        public static void CloseOpenedNpc()
        {
            // With an empty value, a later stop page shows the "please choose an option" prompt
            // until buttonId is set again.
            buttonId = "";
            // 一次对话会生成多个
            var objs = GameObject.FindGameObjectsWithTag("NpcTalkBox");
            foreach (var gameObject in objs)
            {
                // Destroy is deferred to the end of the frame. That is enough here because the
                // tagged objects were collected once beforehand, so nothing is looked up again.
                Object.Destroy(gameObject);
            }

            var shopPanels = GameObject.FindGameObjectsWithTag("ShopPanel");
            foreach (var gameObject in shopPanels)
            {
                Object.Destroy(gameObject);
            }

            // DestroyImmediate is required inside this loop. With a deferred Destroy,
            // GameObject.Find would keep returning the same object until the frame ends, and the
            // loop would never exit.
            while (true)
            {
                var trunkPanel = GameObject.Find("TrunkPanel"); // 可能会重复生成去除多余的
                if (null == trunkPanel)
                {
                    break;
                }

                Object.DestroyImmediate(trunkPanel);
            }

            openedNpcId = 0;
            // Cleared together with the panels, so the flag doesn't stay set after the NPC is
            // closed.
            GlobalCache.ChangeMapLock = false;
            
            //商店关闭消息
            DataOutputStream dos0 = new DataOutputStream();
            // Each of the three close packets carries only the command code, with no payload or
            // timestamp.
            dos0.WriteShort(ChannelCommandConstants.CLOSE_SHOP);
            WebSocketChannelClient.Send(dos0);

            //关闭NPC对话消息
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.NPC_DISPOSE);
            WebSocketChannelClient.Send(dos);

            //钱庄关闭消息
            DataOutputStream dos1 = new DataOutputStream();
            dos1.WriteShort(ChannelCommandConstants.CLOSE_TRUNK);
            WebSocketChannelClient.Send(dos1);
        }

        /// <summary>
        /// Reads an int npcId first and the shop list afterwards, once the panel is built. The list
        /// is a short count followed by that many (UTF uid, int item id, int price) records, in the
        /// order the server writes them.
        /// </summary>
        public static void OpenShop(DataInputStream dis)
        {
            int npcId = dis.ReadInt();

            // Reset before the new panel exists, so every newly opened shop starts on the "Equip"
            // page.
            PeltaRen.ChangeShopItemsPanelContent.CurrentPage = "Equip";
            while (true)
            {
                // Uses the same DestroyImmediate loop as CloseOpenedNpc, for the same reason: a
                // deferred Destroy would make Find return the same panel forever.
                var shopPanel = GameObject.Find("ShopPanel"); // 可能会重复生成去除多余的
                if (null == shopPanel)
                {
                    break;
                }

                Object.DestroyImmediate(shopPanel);
            }

            var resShopPanel =
                GyResourceManager.LoadAsset<GameObject>($"Assets/Editor/HotFixResources/Prefabs/UI/ShopPanel{(GyUtils.isTw ? "_tw" : "")}.prefab");
            var newShopPanel = GyUtils.Instance.InstantiateGameObject(resShopPanel, GameObject.Find("CharUI"));
            // Renamed so that lookups by "ShopPanel", in ShopItemBuyback and in the removal loop
            // above, find this instance.
            newShopPanel.name = "ShopPanel";
            var shopPanelCom = newShopPanel.AddComponent<ShopPanel>();
            var newShopPanelTransform = newShopPanel.transform;

            var movedRect = (RectTransform) newShopPanelTransform;
            // On mobile and in the editor, if the TCK canvas exists, the panel is moved under it,
            // placed at the world origin and scaled by 1.5 on every axis. Otherwise it stays under
            // CharUI at prefab scale.
            if (Application.isMobilePlatform || Application.isEditor)
            {
                var tckCanvas = GameObject.Find("TCK/_TCKCanvas");
                if (null != tckCanvas)
                {
                    movedRect.SetParent(GameObject.Find("TCK/_TCKCanvas").transform);
                    movedRect.position = Vector3.zero;
                    movedRect.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                }
            }
            
            GyUtils.AddBigBackgroundLock(newShopPanel);

            var npcNode = GyUtils.Instance.LoadNodeNotImage(newShopPanelTransform.Find("Left/Npc"));
            // The NPC picture on the left is an Npc component with the incoming id and isCopy set
            // to true.
            var npc = npcNode.AddComponent<PeltaRen.Npc>();
            npc.id = npcId;
            npc.isCopy = true;
            
            // The prefab carries PeltaRen versions of the buy, recharge and sell components. Each
            // one is found, its GameObject is kept, the component is removed immediately and the
            // HotFix_Project class of the same name is added in its place. The prefab must contain
            // all three, or .gameObject is read from null.
            var ssItembuy = newShopPanel.GetComponentInChildren<PeltaRen.ShopItemBuy>();
            var itemBuyNode = ssItembuy.gameObject;
            Object.DestroyImmediate(ssItembuy);
            
            // Only the buy component is given the npcId. Recharge and sell get none.
            itemBuyNode.AddComponent<ShopItemBuy>().npcId = npcId;
            
            var ssItemRecharge = newShopPanel.GetComponentInChildren<PeltaRen.ShopItemRecharge>();
            var itemRechargeNode = ssItemRecharge.gameObject;
            Object.DestroyImmediate(ssItemRecharge);
            itemRechargeNode.AddComponent<ShopItemRecharge>();
            
            var ssItemSell = newShopPanel.GetComponentInChildren<PeltaRen.ShopItemSell>();
            var itemSellNode = ssItemSell.gameObject;
            Object.DestroyImmediate(ssItemSell);
            itemSellNode.AddComponent<ShopItemSell>();

            ShopLeftBuybackBtn invokeComShopLeftBuybackBtn =
                (ShopLeftBuybackBtn) newShopPanelTransform.Find("Left/ShopLeftBuybackBtn").gameObject.AddComponent<ShopLeftBuybackBtn>();
            // The buyback button is given the ShopPanel component, while the select-all button
            // below is given the panel GameObject.
            invokeComShopLeftBuybackBtn.shopPanel = shopPanelCom;

            ShopRightAllSelectBtn invokeComShopRightAllSelectBtn =
                newShopPanelTransform.Find("Right/ShopRightAllSelectBtn").gameObject
                    .AddComponent<ShopRightAllSelectBtn>();
            invokeComShopRightAllSelectBtn.shopPanel = newShopPanel;

            // The count is a signed short, so zero or a negative value adds no items. Items are
            // only collected into shopPanelCom.list here; ReloadShopItemList builds their UI once
            // the loop ends.
            short size = dis.ReadShort();
            for (short i = 0; i < size; ++i)
            {
                string shopWillBuyItemUid = dis.ReadUTF();
                int id = dis.ReadInt();
                int price = dis.ReadInt();

                ShopItemData sid = new ShopItemData();
                sid.shopWillBuyItemUid = shopWillBuyItemUid;
                sid.itemId = id;
                sid.price = price;

                shopPanelCom.list.Add(sid);
            } // for

            shopPanelCom.ReloadShopItemList();

            //商店页面上模型
            CharacterBean character = GyUtils.Instance.FindMyPlayerData();
            // Clones the player's "ActionOffset" child under Right/Player, so the shop shows the
            // current character model.
            GameObject model = Object.Instantiate(character.transform.Find("ActionOffset").gameObject, newShopPanel.transform.Find("Right/Player"));
            model.transform.localRotation = new Quaternion(0, 0, 0, 0);

            var meso = (Text) newShopPanel.transform.Find("Right/Meso").GetComponent<Text>();
            // "N0" gives group separators and no decimals: 1234567 becomes "1,234,567" under a
            // culture that uses commas.
            meso.text = character.meso.ToString("N0");
        }

        // 用于对话时执行的脚本
        public static void OpenNpcWz(DataInputStream dis)
        {
            // Only the npcId is read. The dialogue comes from the NPC's string JSON, delivered
            // later in the callback.
            int npcId = dis.ReadInt();
            GyUtils.Instance.GetWzStringOfNpc(npcId, npcRoot =>
            {
                string name; // Npc 的名字, 用于标签显示
                var ret = npcRoot["name"];
                name = ret;

                // 没有脚本基本就是默认上一句话 ...
                if (1 == npcRoot.Count)
                {
                    // A root with a single entry has no dialogue lines, so a one-page box with
                    // "..." is shown instead.
                    GyUtils.Instance.OpenNpcBoxOk(npcId, "...");
                    return;
                }

                // Paging starts at positional index 1, so the entry at position 0 is never shown
                // as a page.
                OpenNpcWz(npcId, npcRoot, 1);
            });
        }

        public static void OpenQuestWz(DataInputStream dis)
        {
            // Reads int npcId, int questId and an sbyte state, in that order. They are bundled so
            // that every later page and packet uses the same three values.
            var npcId = dis.ReadInt();
            var questId = dis.ReadInt();
            var state = dis.ReadSByte(); // 0 来选任务的, 1 交任务的
            var questStateBean = new QuestStateBean
            {
                npcId = npcId,
                questId = questId,
                state = state
            };
            
            GyUtils.Instance.GetQuestSay(root =>
            {
                // The quest JSON is keyed by the quest id as a string. A missing quest logs a
                // warning and shows an alert instead of a dialogue.
                var quest = root[questId.ToString()];
                if (null == quest)
                {
                    Debug.LogWarning($"没有这个任务: {questId}");
                    GyUtils.Instance.AlertBlueOK(GyUtils.S2T($"没有这个任务: {questId}"));
                    return;
                }

                if (state == 0)
                {
                    var sayInfo = quest["0"];
                    var yes = sayInfo["yes"];
                    var no = sayInfo["no"];
                    var ask = sayInfo["ask"];
                    var stop = sayInfo["stop"];

                    // Count includes the reserved keys, which are then removed. For example, keys
                    // "0", "1", "2", "yes" and "no" give 5 − 2 = 3 numbered pages.
                    var count = sayInfo.Count;
                    if (0 == count)
                    {
                        // An empty "0" section shows an error box with the NPC and quest ids, and
                        // no quest dialogue.
                        GyUtils.Instance.OpenNpcBoxOk(npcId, GyUtils.S2T($"对话不存在, 请联系管理员处理\n\n#rNPC: {npcId}#k\n\n#r任务: {questId}#k"));
                        return;
                    }
                    
                    // 因为前面有几个保留字段, 所以要减去数量
                    if (null != yes)
                    {
                        count -= 1;
                    }
                    
                    if (null != no)
                    {
                        count -= 1;
                    }

                    // Only the presence of "ask" is passed on. Its content is never read.
                    var isAsk = null != ask;
                    if (isAsk)
                    {
                        count -= 1;
                    }

                    if (null != stop)
                    {
                        count -= 1;
                    }
                    
                    // Always starts on page 0. Further pages are reached through the box's own
                    // callbacks.
                    ShowNpcTalkBox(questStateBean,0, count, sayInfo, yes, no, isAsk, stop);
                    return;
                    
                }

                if (1 == state)
                {
                    // The turn-in section uses yes, stop, lost and ask as reserved keys. "lost"
                    // only reduces the page count, and "no" is not read, so null is passed for it.
                    var sayInfo = quest["1"];
                    var yes = sayInfo["yes"];
                    var stop = sayInfo["stop"];
                    var lost = sayInfo["lost"];
                    var ask = sayInfo["ask"];

                    var count = sayInfo.Count;
                    // 因为前面有几个保留字段, 所以要减去数量
                    if (null != yes)
                    {
                        count -= 1;
                    }

                    if (null != stop)
                    {
                        count -= 1;
                    }

                    if (null != lost)
                    {
                        count -= 1;
                    }

                    var isAsk = null != ask;
                    if (isAsk)
                    {
                        count -= 1;
                    }
                    
                    // There is no zero check here. A count of 0 or less reaches ShowNpcTalkBox,
                    // which then ends the quest at once.
                    ShowNpcTalkBox(questStateBean, 0, count, sayInfo, yes, null, isAsk, stop);
                }
            });
        }

        // 充值成功
        public static void ShopItemRechargeSuccess(DataInputStream dis)
        {
            // Reads the new meso total as a long. The total replaces the stored value, and the
            // shop, character and inventory displays are refreshed from it.
            long meso = dis.ReadLong();
            
            CharacterBean character = GyUtils.Instance.FindMyPlayerData();

            ChangeShopItemsPanelContent.RefreshInventory();

            character.meso = meso;

            GyUtils.Instance.UpdateShopMeso(meso);

            GyUtils.Instance.UpdateCharacterMeso(meso);
            ChangeItemsPanelContent.RefreshInventory();

            GyUtils.Instance.AlertBlueOK(GyUtils.S2T("充值成功"));
        }

        public static void EndQuest(DataInputStream dis)
        {
            // Reads npcId and questId, then sends ADD_QUEST_DAY with the server open time, plays
            // the sound and shows the quest title in a red tip.
            var npcId = dis.ReadInt();
            var questId = dis.ReadInt();

            // 每日任务记录
            var reqDay = new DataOutputStream();
            reqDay.WriteShort((short)RecvOpcode.ADD_QUEST_DAY);
			reqDay.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(reqDay.ToByteArray());
            GyUtils.Instance.PlayHttpAudio("/Game/JobChanged");
            
            var title = GyUtils.Instance.GetQuestNameById(questId);
            GyUtils.AlertRedTips(GyUtils.S2T("任务完成") + "\n" + title);
            
            // 检测是否有下一个任务(转职任务)
            GyUtils.Instance.GetQuestAct(root =>
            {
                // Looks in the quest act JSON under the quest id and its "1" section. Only the
                // final nextQuest value is checked for null, so the quest and its "1" section must
                // exist.
                var nextQuest = root[questId.ToString()]["1"]["nextQuest"];
                if (null == nextQuest)
                {
                    return;
                }

                var nextQuestId = nextQuest;
                var reqNextQuest = new DataOutputStream();
                // Asks the server to open the next quest. Like the client's own quest packets, it
                // writes the npcId, the next quest id, state 0 (the accept flow) and the server
                // open time.
                reqNextQuest.WriteShort(ChannelCommandConstants.OPEN_QUEST);
                reqNextQuest.WriteInt(npcId);
                reqNextQuest.WriteInt(nextQuestId);
                reqNextQuest.WriteSByte(0);
                reqNextQuest.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(reqNextQuest.ToByteArray());
            });
        }

        public static void StartQuest(DataInputStream dis)
        {
            // Reads only the quest id, shows its title as a "start quest" tip and reloads the
            // quest list.
            int questId = dis.ReadInt();
            var title = GyUtils.Instance.GetQuestNameById(questId);
            var content = GyUtils.S2T("开始任务") + "\n" + title;
            GyUtils.AlertRedTips(content);
            GyUtils.Instance.ReloadQuest();
        }
        
        /// <summary>
        /// Renders page speakPage of a quest dialogue, out of count numbered pages in sayInfo. Each
        /// button callback calls this method again with the page moved by one. With count 3: page 0
        /// shows Next; page 1 satisfies 1 &lt; 2 and shows Prev/Next; page 2 is the final page.
        /// With count 1, page 0 goes straight to the final-page branch.
        /// </summary>
        private static void ShowNpcTalkBox(QuestStateBean questStateBean, byte speakPage, int count, JSONObject sayInfo, JSONObject yes, JSONObject no, bool isAsk, JSONObject stop)
        {
            var npcId = questStateBean.npcId;
            var state = questStateBean.state;
            
            var npc = GyUtils.Instance.FindNpc(npcId);
            // If the NPC is not found in the scene, nothing is shown and no packet is sent.
            if (!npc)
            {
                return;
            }

            // A turn-in with no pages sends END_QUEST straight away, without showing a box.
            if (1 == state && count <= 0)
            {
                // 如果状态为 1, 并且对话为空, 则可以认为直接强制完成任务
                // 需要发送完成任务数据包
                DataOutputStream dos = new DataOutputStream();
                // END_QUEST layout: short command, int npcId, int questId, sbyte state, long
                // server open time. The final-page OK button below sends the same layout.
                dos.WriteShort(ChannelCommandConstants.END_QUEST);
                dos.WriteInt(npcId);
                dos.WriteInt(questStateBean.questId);
                dos.WriteSByte(questStateBean.state);
				dos.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dos.ToByteArray());
                return;
            }
            
            // On ask dialogues past page 0, the stop entry keyed by the previous page is checked.
            // For example, speakPage 2 reads stop["1"]. If that entry has text for the current
            // buttonId, the text replaces the page in a single OK box; otherwise the normal page
            // is shown.
            if (isAsk && speakPage > 0) // 客服端返回当前显示页面
            {
                var thisStop = stop[$"{speakPage - 1}"];
                if (null != thisStop)
                {
                    // 可能会打开如 shop, trunk 等表单, 所以要先判断
                    if (string.IsNullOrEmpty(buttonId))
                    {
                        GyUtils.Instance.OpenNpcBoxOk(npcId, GyUtils.S2T("请选择一个选项..."));
                        return;
                    }
                    var data = thisStop[buttonId];
                    if (null != data)
                    {
                        var text = (string) data;
                        GyUtils.Instance.OpenNpcBoxOk(npcId, text);
                        return;
                    }
                }
            }

            string text1;
            // Page text is keyed by the page number as a string. A missing page shows an error box
            // with the quest id and page number and stops the paging.
            if (null != sayInfo[speakPage.ToString()])
            {
                text1 = (string) sayInfo[speakPage.ToString()];
            }
            else
            {
                text1 = GyUtils.S2T($"#r没有说明的任务: {questStateBean.questId} {speakPage}#k");
                GyUtils.Instance.OpenNpcBoxOk(npcId, text1);
                return;
            }

            // 正文
            if (0 == speakPage && count > 1)
            {
                // A first page with more pages after it offers only Next. The callback increments
                // the page and renders the next one.
                GyUtils.Instance.OpenNpcBoxNext(npcId, text1, (p) =>
                {
                    ShowNpcTalkBox(questStateBean, ++speakPage, count, sayInfo, yes, no, isAsk, stop);
                });
                return;
            }

            // Middle pages offer both directions. This branch is reached only with speakPage ≥ 1,
            // so the byte decrement on Prev never goes below 0.
            if (speakPage < count - 1) // 在两者之间, 可以显示上一页
            {
                GyUtils.Instance.OpenNpcBoxNextPrev(npcId, text1, (prev) =>
                {
                    ShowNpcTalkBox(questStateBean, --speakPage, count, sayInfo, yes, no, isAsk, stop);
                }, (next) =>
                {
                    ShowNpcTalkBox(questStateBean, ++speakPage, count, sayInfo, yes, no, isAsk, stop);
                });
                return;
            }

            // 最后一页
            if (0 == state)
            {
                // Final page of the accept flow. Accept sends START_QUEST with the same layout as
                // END_QUEST and then shows the first entry of yes. Decline shows the first entry
                // of no when it exists. In the turn-in flow, no is always null.
                GyUtils.Instance.OpenNpcBoxAcceptDecline(npcId, text1, (accepte) =>
                {
                    // 发送同意任务消息
                    DataOutputStream dos0 = new DataOutputStream();
                    dos0.WriteShort(ChannelCommandConstants.START_QUEST);
                    dos0.WriteInt(npcId);
                    dos0.WriteInt(questStateBean.questId);
                    dos0.WriteSByte(questStateBean.state);
					dos0.WriteLong(GyUtils.GetServerOnOpenTime());
                    WebSocketChannelClient.Send(dos0.ToByteArray());

                    // 显示 yes
                    if (null != yes)
                    {
                        GyUtils.Instance.OpenNpcBoxOk(npcId, yes[0]);
                    }
                }, (decline) =>
                {
                    // 什么也不用做, 因为不同意任务无需向服务器发送消息
                    if (null != no)
                    {
                        GyUtils.Instance.OpenNpcBoxOk(npcId, no[0]);
                    }
                });
            }
            else if (1 == state)
            {
                // Final page of the turn-in flow. Its OK button sends END_QUEST and then shows the
                // first entry of yes. A state other than 0 or 1 shows nothing on the final page.
                GyUtils.Instance.OpenNpcBoxOk(npcId, text1, (p) =>
                {
                    DataOutputStream dos = new DataOutputStream();
                    dos.WriteShort(ChannelCommandConstants.END_QUEST);
                    dos.WriteInt(npcId);
                    dos.WriteInt(questStateBean.questId);
                    dos.WriteSByte(questStateBean.state);
					dos.WriteLong(GyUtils.GetServerOnOpenTime());
                    WebSocketChannelClient.Send(dos.ToByteArray());

                    // 显示 yes
                    if (null != yes)
                    {
                        GyUtils.Instance.OpenNpcBoxOk(npcId, yes[0]);
                    }
                });
            }
           
        }

        public static void OpenChangeSkinPreviewPanel(DataInputStream dis)
        {
            // Reads npcId, a UTF message, a short count and that many int skin ids. A count of
            // zero or less gives an empty list.
            var npcId = dis.ReadInt();
            var msg = dis.ReadUTF();
            short size = dis.ReadShort();
            var skins = new System.Collections.Generic.List<int>();
            for (var i = 0; i < size; ++i)
            {
                skins.Add(dis.ReadInt());
            }


            var canvas = GameObject.Find("/UICanvas");
            // Looks only at direct children of the root /UICanvas. All three preview handlers use
            // this same name and the same prefab, so opening any one of them replaces a panel
            // named ChangeHairPreviewPanel whichever kind it is.
            Transform changeSkinPreviewPanel = canvas.transform.Find("ChangeHairPreviewPanel");
            if (null != changeSkinPreviewPanel)
            {
                Object.Destroy(changeSkinPreviewPanel.gameObject);
            }
            var resChangeSkinPreviewPanel =
                GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ChangeHairPreviewPanel.prefab");
            GameObject newChangeSkinPreviewPanel =
                GyUtils.Instance.InstantiateGameObject(resChangeSkinPreviewPanel, canvas);
            // The panel class is chosen only by the component added here. npcId, msg and the id
            // list are assigned right after AddComponent.
            var changeSkinPreviewPanelCom = newChangeSkinPreviewPanel.AddComponent<ChangeSkinPreviewPanel>();

            changeSkinPreviewPanelCom.npcId = npcId;
            changeSkinPreviewPanelCom.msg = msg;
            changeSkinPreviewPanelCom.skins = skins;
        }

        public static void OpenChangeFacePreviewPanel(DataInputStream dis)
        {
            // Same stream layout and panel steps as the skin preview. The id list goes into the
            // faces field of ChangeFacePreviewPanel.
            var npcId = dis.ReadInt();
            var msg = dis.ReadUTF();
            short size = dis.ReadShort();
            var skins = new System.Collections.Generic.List<int>();
            for (var i = 0; i < size; ++i)
            {
                skins.Add(dis.ReadInt());
            }


            var canvas = GameObject.Find("/UICanvas");
            Transform changeSkinPreviewPanel = canvas.transform.Find("ChangeHairPreviewPanel");
            if (null != changeSkinPreviewPanel)
            {
                Object.Destroy(changeSkinPreviewPanel.gameObject);
            }
            var resChangeSkinPreviewPanel =
                GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ChangeHairPreviewPanel.prefab");
            GameObject newChangeSkinPreviewPanel =
                GyUtils.Instance.InstantiateGameObject(resChangeSkinPreviewPanel, canvas);
            var changeSkinPreviewPanelCom = newChangeSkinPreviewPanel.AddComponent<ChangeFacePreviewPanel>();

            changeSkinPreviewPanelCom.npcId = npcId;
            changeSkinPreviewPanelCom.msg = msg;
            changeSkinPreviewPanelCom.faces = skins;
        }

        public static void OpenChangeHairPreviewPanel(DataInputStream dis)
        {
            // Same stream layout and panel steps as the skin preview. The id list goes into the
            // hairs field of ChangeHairPreviewPanel.
            var npcId = dis.ReadInt();
            var msg = dis.ReadUTF();
            short size = dis.ReadShort();
            var hairs = new System.Collections.Generic.List<int>();
            for (var i = 0; i < size; ++i)
            {
                hairs.Add(dis.ReadInt());
            }


            var canvas = GameObject.Find("/UICanvas");
            Transform changeHairPreviewPanel = canvas.transform.Find("ChangeHairPreviewPanel");
            if (null != changeHairPreviewPanel)
            {
                Object.Destroy(changeHairPreviewPanel.gameObject);
            }
            var resChangeHairPreviewPanel =
                GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ChangeHairPreviewPanel.prefab");
            GameObject newChangeHairPreviewPanel =
                GyUtils.Instance.InstantiateGameObject(resChangeHairPreviewPanel, canvas);
            var changeHairPreviewPanelCom = newChangeHairPreviewPanel.AddComponent<ChangeHairPreviewPanel>();

            changeHairPreviewPanelCom.npcId = npcId;
            changeHairPreviewPanelCom.msg = msg;
            changeHairPreviewPanelCom.hairs = hairs;
        }

        // 重置钱庄装备列表
        public static void ReloadTrunkItemList(DataInputStream dis)
        {
            // When the trunk list container is null, the method returns before reading anything
            // from the stream. Otherwise it clears the list and reads four sections in a fixed
            // order, each a short count followed by its items: equips, then three groups of
            // non-equip items read as ItemConsumeBean, ItemInstallBean and ItemEtcBean.
            var trunkListContent = TrunkPanel.leftItemList;
            if (null == trunkListContent)
            {
                return;
            }

            GyUtils.Instance.DeleteAllChildren(trunkListContent);

            var equipItemsSize = dis.ReadShort();
            for (var i = 0; i < equipItemsSize; ++i)
            {
                ItemEquipBean equipData = GyUtils.ReadSingleEquipData(dis);

                var shopItem = GyUtils.Instance.InstantiateGameObject(
                    GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ShopItem.prefab"),
                    trunkListContent);
                var imageNode = shopItem.transform.Find("Icon");

                var showEquipDetail = imageNode.gameObject.AddComponent<PeltaRen.ShowEquipDetail>();
                var itemId = equipData.equipId;
                showEquipDetail.itemEquipBean = equipData;

                var itemType = GyUtils.Instance.GetItemType(itemId);
                // The id is padded to 8 digits and its first 4 digits name the folder. For
                // example, 2000000 becomes "02000000" and gives
                // "/Item/{type}/0200/02000000.info.icon.png". Equip ids use
                // "/Character/{equipType}/{id}/info.icon.png" instead.
                var itemIdString = itemId.ToString().PadLeft(8, '0');
                var itemIdShort = itemIdString.Substring(0, 4);
                var spritePath = $"/Item/{itemType}/{itemIdShort}/{itemIdString}.info.icon.png";
                if (GyUtils.Instance.IsEquip(itemId))
                {
                    var equipType = GyUtils.Instance.GetEquipType(itemId);
                    spritePath = $"/Character/{equipType}/{itemIdString}/info.icon.png";
                }

                // The icon loads asynchronously, and the list may be cleared before it arrives.
                // The Unity liveness check on imageNode skips nodes that have already been
                // destroyed.
                GyUtils.Instance.GetImage(spritePath, sprite =>
                {
                    if (!imageNode)
                    {
                        return;
                    }

                    var image = imageNode.GetComponent<Image>();
                    image.sprite = sprite;
                    image.SetNativeSize();
                });

                GyUtils.Instance.GetItemNameById(itemId, itemName =>
                {
                    if (!imageNode)
                    {
                        return;
                    }

                    shopItem.transform.Find("Detail/ItemName").GetComponent<Text>().text = itemName;
                });

                // Trunk entries reuse the shop item prefab, so the price text is blanked.
                shopItem.transform.Find("Detail/Price").GetComponent<Text>().text = "";
            } // for

            equipItemsSize = dis.ReadShort();
            for (var i = 0; i < equipItemsSize; ++i)
            {
                // The "as" cast yields null when the item read is of another class, so the server
                // must send consume items in this section.
                var itemData = GyUtils.ReadSingleItemNotEquip(dis) as ItemConsumeBean;

                var shopItem = GyUtils.Instance.InstantiateGameObject(
                    GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ShopItem.prefab"),
                    trunkListContent);
                var imageNode = shopItem.transform.Find("Icon").gameObject;

                // The quantity badge is shown only when the quantity is not 1.
                if (1 != itemData.quantity)
                {
                    GyUtils.Instance.ShowQuantity(imageNode.transform, itemData.quantity);
                }
                var itemId = itemData.itemId;

                var showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                showItemDetail.itemId = itemId;
                // expire and uid are set on the HotFix_Project ShowItemDetail reached through
                // hotFixEx, while the PeltaRen component itself only gets itemId.
                var showItemDetailPp = showItemDetail.hotFixEx as ShowItemDetail;
                showItemDetailPp.expire = itemData.expire;
                showItemDetailPp.itemUid = itemData.uid;

                var itemType = GyUtils.Instance.GetItemType(itemId);
                var itemIdString = itemId.ToString().PadLeft(8, '0');
                var itemIdShort = itemIdString.Substring(0, 4);
                var spritePath = $"/Item/{itemType}/{itemIdShort}/{itemIdString}.info.icon.png";
                if (GyUtils.Instance.IsEquip(itemId))
                {
                    var equipType = GyUtils.Instance.GetEquipType(itemId);
                    spritePath = $"/Character/{equipType}/{itemIdString}/info.icon.png";
                }

                GyUtils.Instance.GetImage(spritePath, sprite =>
                {
                    if (!imageNode)
                    {
                        return;
                    }

                    var image = imageNode.GetComponent<Image>();
                    image.sprite = sprite;
                    image.SetNativeSize();
                });

                GyUtils.Instance.GetItemNameById(itemId, itemName =>
                {
                    shopItem.transform.Find("Detail/ItemName").GetComponent<Text>().text = itemName;
                });

                shopItem.transform.Find("Detail/Price").GetComponent<Text>().text = "";
            } // for

            equipItemsSize = dis.ReadShort();
            for (var i = 0; i < equipItemsSize; ++i)
            {
                // Second non-equip section. Its items must be ItemInstallBean for the cast to
                // succeed, and the steps match the consume section.
                var itemData = GyUtils.ReadSingleItemNotEquip(dis) as ItemInstallBean;

                var shopItem = GyUtils.Instance.InstantiateGameObject(
                    GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ShopItem.prefab"),
                    trunkListContent);
                var imageNode = shopItem.transform.Find("Icon").gameObject;

                if (1 != itemData.quantity)
                {
                    GyUtils.Instance.ShowQuantity(imageNode.transform, itemData.quantity);
                }

                var itemId = itemData.itemId;
                var showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                showItemDetail.itemId = itemId;
                var showItemDetailPp = showItemDetail.hotFixEx as ShowItemDetail;
                showItemDetailPp.expire = itemData.expire;
                showItemDetailPp.itemUid = itemData.uid;

                var itemType = GyUtils.Instance.GetItemType(itemId);
                var itemIdString = itemId.ToString().PadLeft(8, '0');
                var itemIdShort = itemIdString.Substring(0, 4);
                var spritePath = $"/Item/{itemType}/{itemIdShort}/{itemIdString}.info.icon.png";
                if (GyUtils.Instance.IsEquip(itemId))
                {
                    var equipType = GyUtils.Instance.GetEquipType(itemId);
                    spritePath = $"/Character/{equipType}/{itemIdString}/info.icon.png";
                }

                GyUtils.Instance.GetImage(spritePath, sprite =>
                {
                    if (!imageNode)
                    {
                        return;
                    }

                    var image = imageNode.GetComponent<Image>();
                    image.sprite = sprite;
                    image.SetNativeSize();
                });

                GyUtils.Instance.GetItemNameById(itemId, itemName =>
                {
                    shopItem.transform.Find("Detail/ItemName").GetComponent<Text>().text = itemName;
                });

                shopItem.transform.Find("Detail/Price").GetComponent<Text>().text = "";
            } // for

            equipItemsSize = dis.ReadShort();
            for (var i = 0; i < equipItemsSize; ++i)
            {
                // Third non-equip section. Its items must be ItemEtcBean for the cast to succeed.
                var itemData = GyUtils.ReadSingleItemNotEquip(dis) as ItemEtcBean;

                var shopItem = GyUtils.Instance.InstantiateGameObject(
                    GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ShopItem.prefab"),
                    trunkListContent);
                var imageNode = shopItem.transform.Find("Icon").gameObject;

                if (1 != itemData.quantity)
                {
                    GyUtils.Instance.ShowQuantity(imageNode.transform, itemData.quantity);
                }

                var itemId = itemData.itemId;
                var showItemDetail = imageNode.AddComponent<PeltaRen.ShowItemDetail>();
                showItemDetail.itemId = itemId;
                var showItemDetailPp = showItemDetail.hotFixEx as ShowItemDetail;
                showItemDetailPp.expire = itemData.expire;
                showItemDetailPp.itemUid = itemData.uid;

                var itemType = GyUtils.Instance.GetItemType(itemId);
                var itemIdString = itemId.ToString().PadLeft(8, '0');
                var itemIdShort = itemIdString.Substring(0, 4);
                var spritePath = $"/Item/{itemType}/{itemIdShort}/{itemIdString}.info.icon.png";
                if (GyUtils.Instance.IsEquip(itemId))
                {
                    var equipType = GyUtils.Instance.GetEquipType(itemId);
                    spritePath = $"/Character/{equipType}/{itemIdString}/info.icon.png";
                }

                GyUtils.Instance.GetImage(spritePath, sprite =>
                {
                    if (!imageNode)
                    {
                        return;
                    }

                    var image = imageNode.GetComponent<Image>();
                    image.sprite = sprite;
                    image.SetNativeSize();
                });

                GyUtils.Instance.GetItemNameById(itemId, itemName =>
                {
                    if (!imageNode)
                    {
                        return;
                    }

                    shopItem.transform.Find("Detail/ItemName").GetComponent<Text>().text = itemName;
                });

                shopItem.transform.Find("Detail/Price").GetComponent<Text>().text = "";
            } // for
        }

        public static void ShopItemBuyback(DataInputStream dis)
        {
            // When no shop is open, or the shop is not on its buyback page, the method returns
            // without reading the stream.
            var panelNode = GameObject.Find("ShopPanel");
            if (null == panelNode)
            {
                return;
            }

            var shopPanel = panelNode.GetComponent<ShopPanel>();
            if (!shopPanel.isBuybackPage)
            {
                return;
            }

            var leftContentRectTransform = shopPanel.leftContent;

            GyUtils.Instance.DeleteAllChildren(leftContentRectTransform);

            // The count is a signed byte. Each entry is a bool isEquip, then either equip data or
            // non-equip item data, then an int price. The price comes after the item data in both
            // branches.
            var size = dis.ReadSByte();
            for (var i = 0; i < size; ++i)
            {
                ItemEquipBean itemEquipBean = null;
                IItem otherItem = null;
                int itemId;
                int price;
                string shopWillBuyItemUid;
                var isEquip = dis.ReadBool();
                if (isEquip)
                {
                    itemEquipBean = GyUtils.ReadSingleEquipData(dis);
                    price = dis.ReadInt();
                    itemId = itemEquipBean.equipId;
                    shopWillBuyItemUid = itemEquipBean.uid;
                }
                else
                {
                    otherItem = GyUtils.ReadSingleItemNotEquip(dis);
                    price = dis.ReadInt();
                    itemId = otherItem.GetItemId();
                    shopWillBuyItemUid = otherItem.GetUid();
                }

                var shopItem = GyUtils.Instance.InstantiateGameObject(
                    GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ShopItem.prefab"),
                    leftContentRectTransform);
                var imageNode = shopItem.transform.Find("Icon");

                var itemType = GyUtils.Instance.GetItemType(itemId);
                var itemIdString = itemId.ToString().PadLeft(8, '0');
                var itemIdShort = itemIdString.Substring(0, 4);
                var spritePath = $"/Item/{itemType}/{itemIdShort}/{itemIdString}.info.icon.png";
                // The icon path and the detail component depend on IsEquip(itemId), while the
                // stream layout above follows the isEquip flag.
                if (GyUtils.Instance.IsEquip(itemId))
                {
                    var equipType = GyUtils.Instance.GetEquipType(itemId);
                    spritePath = $"/Character/{equipType}/{itemIdString}/info.icon.png";
                    var showEquipDetail = imageNode.gameObject.AddComponent<PeltaRen.ShowEquipDetail>();
                    showEquipDetail.itemEquipBean = itemEquipBean;
                    var hotFixEx =
                        showEquipDetail.hotFixEx as ShowEquipDetail;
                    hotFixEx.shopWillBuyItemUid = shopWillBuyItemUid; // 向热更新专用
                    // Equip icons get border, outline, flow and background effects. The border and
                    // background rects are set to 36×36 at offset (1, −1) within the item node.
                    GyUtils.ShowBorderLight(itemEquipBean, imageNode.parent,
                        borderImageRectTransform =>
                        {
                            borderImageRectTransform.anchoredPosition = new Vector2(1, -1);
                            borderImageRectTransform.sizeDelta = new Vector2(36, 36);
                        });
                    GyUtils.ShowOutLight(itemEquipBean, imageNode.GetComponent<Image>());
                    GyUtils.ShowFlowLight(itemEquipBean, imageNode.GetComponent<Image>());
                    GyUtils.ShowBgColor(itemEquipBean, imageNode.parent, bgImageRectTransform =>
                    {
                        bgImageRectTransform.anchoredPosition = new Vector2(1, -1);
                        bgImageRectTransform.sizeDelta = new Vector2(36, 36);
                    });
                }
                else
                {
                    var showItemDetail = imageNode.gameObject.AddComponent<PeltaRen.ShowItemDetail>();
                    showItemDetail.itemId = itemId;
                    var hotFixEx =
                        showItemDetail.hotFixEx as ShowItemDetail;
                    hotFixEx.shopWillBuyItemUid = shopWillBuyItemUid; // 给热更新专用
                    hotFixEx.item = otherItem; // 给热更新专用
                    // As in the trunk list, the quantity badge appears only when the quantity is
                    // not 1.
                    if (1 != otherItem.GetQuantity())
                    {
                        GyUtils.Instance.ShowQuantity(imageNode.transform, otherItem.GetQuantity());
                    }
                }

                GyUtils.Instance.GetImage(spritePath, sprite =>
                {
                    if (!imageNode)
                    {
                        return;
                    }

                    var image = imageNode.GetComponent<Image>();
                    image.sprite = sprite;
                    image.SetNativeSize();
                });

                GyUtils.Instance.GetItemNameById(itemId, itemName =>
                {
                    if (!imageNode)
                    {
                        return;
                    }

                    shopItem.transform.Find("Detail/ItemName").GetComponent<Text>().text = itemName;
                });

                // The price is written with "N0" and a currency suffix chosen by GyUtils.isTw. For
                // example, 1500 becomes "1,500" followed by the suffix.
                shopItem.transform.Find("Detail/Price").GetComponent<Text>().text =
                    (price.ToString("N0") + (GyUtils.isTw ? GyUtils.S2T("枫币") : " 金币"));
            }
        }

        public static void OpenNpcBoxAcceptDecline(DataInputStream dis)
        {
            // Dialogue driven by the server. Accept sends NPC_MORE_TALK type 1 with the current
            // buttonId and the server open time. Decline is passed as null, so nothing is sent for
            // it.
            var npcId = dis.ReadInt();
            var msg = dis.ReadUTF();

            GyUtils.Instance.OpenNpcBoxAcceptDecline(npcId, msg, (accepte) =>
            {
                DataOutputStream dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.NPC_MORE_TALK);
                dos.WriteSByte(1); // 主动(类型 1)
                dos.WriteUTF(buttonId);
				dos.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dos.ToByteArray());
            }, null);
        }

        public static void OpenNpcBoxNext(DataInputStream dis)
        {
            var npcId = dis.ReadInt();
            var msg = dis.ReadUTF();
            // Next sends the same type 1 NPC_MORE_TALK reply as accept, carrying buttonId.
            GyUtils.Instance.OpenNpcBoxNext(npcId, msg, (next) =>
            {
                DataOutputStream dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.NPC_MORE_TALK);
                dos.WriteSByte(1); // 主动(类型 1)
                dos.WriteUTF(buttonId);
				dos.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dos.ToByteArray());
            });
        }

        public static void OpenNpcBoxNextPrev(DataInputStream dis)
        {
            var npcId = dis.ReadInt();
            var msg = dis.ReadUTF();
            // Prev sends type 2 with no buttonId field, so that packet is one UTF string shorter
            // than the type 1 reply that Next sends.
            GyUtils.Instance.OpenNpcBoxNextPrev(npcId, msg, (prev) =>
            {
                DataOutputStream dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.NPC_MORE_TALK);
                dos.WriteSByte(2); // 被动(类型 2)
				dos.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dos.ToByteArray());
            }, (next) =>
            {
                DataOutputStream dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.NPC_MORE_TALK);
                dos.WriteSByte(1); // 主动(类型 1)
                dos.WriteUTF(buttonId);
				dos.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dos.ToByteArray());
            });
        }

        public static void OpenNpcBoxYesNo(DataInputStream dis)
        {
            var npcId = dis.ReadInt();
            var msg = dis.ReadUTF();
            // Yes sends the type 1 reply with buttonId. No is passed as null and sends nothing.
            GyUtils.Instance.OpenNpcBoxYesNo(npcId, msg, (yes) =>
            {
                DataOutputStream dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.NPC_MORE_TALK);
                dos.WriteSByte(1); // 主动(类型 1)
                dos.WriteUTF(buttonId);
				dos.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dos.ToByteArray());
            }, null);
        }

        public static void OpenNpcBoxOk(DataInputStream dis)
        {
            // Shows the message in a plain OK box. No reply packet is built here.
            var npcId = dis.ReadInt();
            var msg = dis.ReadUTF();
            GyUtils.Instance.OpenNpcBoxOk(npcId, msg);
        }

        public static void OpenNpcBoxGetText(DataInputStream dis)
        {
            // Reads npcId and a message and passes them on. Collecting and sending the text input
            // is left to GyUtils.
            var npcId = dis.ReadInt();
            var msg = dis.ReadUTF();
            GyUtils.Instance.OpenNpcBoxGetText(npcId, msg);
        }

        public static void OpenNpcBoxGetNumber(DataInputStream dis)
        {
            // Reads npcId and a message and passes them on. Collecting and sending the number
            // input is left to GyUtils.
            var npcId = dis.ReadInt();
            var msg = dis.ReadUTF();
            GyUtils.Instance.OpenNpcBoxGetNumber(npcId, msg);
        }

        private static void OpenNpcWz(int npcId, JSONObject npcRoot, sbyte index)
        {
            // Pages through the NPC script by position. The last entry (Count − 1) gets OK, index
            // 1 gets Next only, and others get Prev/Next. With Count 4: index 1 shows Next, 2
            // shows Prev/Next, 3 shows OK. With Count 2, index 1 is already last and shows OK.
            // Because index is an sbyte, pages past 127 are out of range.
            if (npcRoot.Count - 1 == index)
            {
                GyUtils.Instance.OpenNpcBoxOk(npcId, npcRoot[index]);
            }
            else
            {
                if (1 == index)
                {
                    GyUtils.Instance.OpenNpcBoxNext(npcId, npcRoot[index], p =>
                    {
                        OpenNpcWz(npcId, npcRoot, ++index);
                    });
                }
                else
                {
                    GyUtils.Instance.OpenNpcBoxNextPrev(npcId, npcRoot[index], prev =>
                    {
                        OpenNpcWz(npcId, npcRoot, --index);
                    }, next =>
                    {
                        OpenNpcWz(npcId, npcRoot, ++index);
                    });
                }
            }
        }

        public static void ShopItemBuySuccess(DataInputStream dis)
        {
            // Same steps as the recharge handler, but with the purchase message.
            long meso = dis.ReadLong();

            CharacterBean character = GyUtils.Instance.FindMyPlayerData();

            ChangeShopItemsPanelContent.RefreshInventory();

            character.meso = meso;

            GyUtils.Instance.UpdateShopMeso(meso);

            GyUtils.Instance.UpdateCharacterMeso(meso);
            ChangeItemsPanelContent.RefreshInventory();
            GyUtils.Instance.AlertBlueOK(GyUtils.S2T("购买成功"));
        }

        public static void ShopItemSellSuccess(DataInputStream dis)
        {
            // Updates the stored meso and the shop and character displays. Unlike the buy and
            // recharge handlers, it doesn't refresh ChangeItemsPanelContent.
            long meso = dis.ReadLong();
            CharacterBean character = GyUtils.Instance.FindMyPlayerData();

            ChangeShopItemsPanelContent.RefreshInventory();

            character.meso = meso;

            GyUtils.Instance.UpdateShopMeso(meso);
            GyUtils.Instance.UpdateCharacterMeso(meso);
            GyUtils.Instance.AlertBlueOK(GyUtils.S2T("出售成功"));
        }

        public static void OpenTrunk(DataInputStream dis)
        {
            // Reads npcId and the trunk meso as a long. Any existing trunk panels are removed with
            // DestroyImmediate before a new one is built.
            int npcId = dis.ReadInt();
            long meso = dis.ReadLong();

            while (true)
            {
                var trunkPanel = GameObject.Find("TrunkPanel"); // 可能会重复生成去除多余的
                if (null == trunkPanel)
                {
                    break;
                }

                Object.DestroyImmediate(trunkPanel);
            }

            // 打开钱庄面板
            var resTrunkPanel =
                GyResourceManager.LoadAsset<GameObject>($"Assets/Editor/HotFixResources/Prefabs/UI/TrunkPanel{(GyUtils.isTw ? "_tw" : "")}.prefab");
            var newTrunkPanel = GyUtils.Instance.InstantiateGameObject(resTrunkPanel, GameObject.Find("CharUI"));
            // Named so that CloseOpenedNpc, TrunkOutCoin and the loop above find it by
            // "TrunkPanel".
            newTrunkPanel.name = "TrunkPanel";

            TrunkPanel panel = newTrunkPanel.AddComponent<TrunkPanel>();
            panel.npcId = npcId;
            // The trunk balance goes into the static TrunkMesoChange rather than into the
            // component instance.
            TrunkPanel.TrunkMesoChange.Value = meso;
        }

        public static void TrunkOutCoin(DataInputStream dis)
        {
            // Reads the player meso first and the trunk meso second. Both values are consumed even
            // when no trunk panel is open.
            long playerMeso = dis.ReadLong();
            long trunkMeso = dis.ReadLong();

            var trunkPanel = GameObject.Find("TrunkPanel");
            if (null == trunkPanel)
            {
                return;
            }

            // The right side shows the player balance and the left side the trunk balance, both
            // formatted with "N0".
            trunkPanel.transform.Find("Right/Coin").GetComponent<Text>().text = playerMeso.ToString("N0");
            trunkPanel.transform.Find("Left/Coin").GetComponent<Text>().text = trunkMeso.ToString("N0");

            TrunkPanel.PlayerMesoChange.Value = playerMeso;
            TrunkPanel.TrunkMesoChange.Value = trunkMeso;
        }

        public static void TrunkInCoin(DataInputStream dis)
        {
            // Deposits use the same two-long layout, so they share this handler.
            TrunkOutCoin(dis);
        }


        public static void TrunkPut(DataInputStream dis)
        {
            // The UTF value is an item uid, and it is removed from the local inventory before the
            // list reload is requested.
            var itemId = dis.ReadUTF();

            var characterData = GyUtils.Instance.FindMyPlayerData();
            if (null == characterData)
            {
                return;
            }

            GyUtils.RemoveInventoryItem(characterData, itemId);
            GyUtils.Instance.CloseAllDetailPanel();

            ChangeItemsPanelContent.RefreshInventory();
            TrunkTab.RefreshInventory();

            //通讯服务器
            DataOutputStream dos = new DataOutputStream();
            // Asks the server for the trunk list, sending only the server open time.
            dos.WriteShort(ChannelCommandConstants.RELOAD_TRUNK_ITEM_LIST);
			dos.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(dos.ToByteArray());

            // The player balance shown by the trunk is taken from the local character, not from
            // the stream.
            TrunkPanel.PlayerMesoChange.Value = characterData.meso;
        }

        public static void TrunkGet(DataInputStream dis)
        {
            // The stream is not read. Only detail panels are closed and a trunk list reload is
            // requested.
            var characterData = GyUtils.Instance.FindMyPlayerData();
            if (null == characterData)
            {
                return;
            }

            GyUtils.Instance.CloseAllDetailPanel();

            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.RELOAD_TRUNK_ITEM_LIST);
			dos.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(dos.ToByteArray());
        }

        public static void SpawnNpc(DataInputStream dis)
        {
            // Builds a new NPC node and fills its Npc component from the stream. The order is int
            // index, int id, six shorts (x, y, fh, cy, rx0, rx1) and a bool flip, which must match
            // the server's write order.
            GameObject go = GyUtils.Instance.LoadNodeNotImage();
            var addComponent = go.AddComponent<PeltaRen.Npc>();
            PeltaRen.Npc npcScirpt = addComponent;
            npcScirpt.index = dis.ReadInt(); // 地图中的编号
            npcScirpt.id = dis.ReadInt(); // 个数唯一的id
            npcScirpt.x = dis.ReadShort(); // 人物相关
            npcScirpt.y = dis.ReadShort();
            npcScirpt.fh = dis.ReadShort();
            npcScirpt.cy = dis.ReadShort();
            npcScirpt.rx0 = dis.ReadShort();
            npcScirpt.rx1 = dis.ReadShort();
            npcScirpt.flip = dis.ReadBool();
        }
    }
}
