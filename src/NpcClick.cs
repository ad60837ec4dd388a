/*
 * Handles a press on an NPC. It refuses while an NPC is marked open or while the player is more
 * than 500 units away; otherwise it destroys existing talk boxes and shop panels, marks this NPC
 * as open, and asks the server for either a quest or the plain NPC dialogue, depending on the
 * NPC's quest state. NpcHandler.openedNpcId acts as a shared lock that CloseNpc and CloseShop
 * reset to 0. Start must run first to fetch the Npc and NpcAnimateFrame components.
 */
using UnityEngine;
using PeltaRen;
using UnityEngine.EventSystems;
using CodeStage.AntiCheat.ObscuredTypes;

namespace HotFix_Project
{
    public class NpcClick : MonoBehaviour, IPointerDownHandler
    {

        private PeltaRen.Npc npc;
        private NpcAnimateFrame npcAnimateFrame;

        public void OnPointerDown(PointerEventData eventData)
        {
            // A positive id means another dialogue is still marked open; when
            // IsGmAndVisibleFlagFalse returns true, the chat hint also carries that id.
            if (NpcHandler.openedNpcId > 0)
            {
                if (GyUtils.IsGmAndVisibleFlagFalse())
                {
                    GyUtils.Instance.PushChatBoxMessage(GyUtils.S2T($"请不要操作太快, 如果NPC被锁定请输入@jk解锁_{NpcHandler.openedNpcId}"), Color.cyan);
                }
                else
                {
                    GyUtils.Instance.PushChatBoxMessage(GyUtils.S2T($"请不要操作太快, 如果NPC被锁定请输入@jk解锁"), Color.cyan);
                }
                return;
            }

            GameObject myPlayer = GyUtils.Instance.FindMyPlayer();
            if (null == myPlayer)
            {
                return;
            }

            // The distance is measured in 2D, so z is ignored; beyond 500 the NPC box shows a
            // message and no request is sent.
            float ofset = Vector2.Distance(myPlayer.transform.position, npc.transform.position); // 判断npc是否距离当前玩家较远
            if (ofset > 500F)
            {
                GyUtils.Instance.OpenNpcBoxOk(npc.id, GyUtils.S2T("离我近一点, 你说什么我听不见."), null);
                return;
            }

            // 销毁之前对话框和商店
            GameObject[] npcTalkBoxGameObjects = GameObject.FindGameObjectsWithTag("NpcTalkBox");
            for (int i = 0, l = npcTalkBoxGameObjects.Length; i < l; i++)
            {
                UnityEngine.Object.Destroy(npcTalkBoxGameObjects[i]);
            }
            GameObject[] shopPanelGameObjects = GameObject.FindGameObjectsWithTag("ShopPanel");
            for (int i = 0, l = shopPanelGameObjects.Length; i < l; i++)
            {
                UnityEngine.Object.Destroy(shopPanelGameObjects[i]);
            }

            int npcId = npc.id;
            // Set before the request is sent, so later presses are refused until something resets
            // the id to 0.
            NpcHandler.openedNpcId = npcId;

            Transform npcClosedBook = npcAnimateFrame.transform.Find("QuestClosedBook");


            QuestStateBean questStateBean = npcAnimateFrame.questState;
            DataOutputStream dataOutput = new DataOutputStream();
            // A quest state not yet in GlobalCache.AllQuestState sends OPEN_QUEST with the quest
            // state's own npcId rather than this NPC's id.
            if (null != questStateBean && !GlobalCache.AllQuestState.ContainsKey(questStateBean.questId))
            {
                dataOutput.WriteShort(ChannelCommandConstants.OPEN_QUEST);     // 客户端请求服务器发送NPC信息数据 
                dataOutput.WriteInt(questStateBean.npcId);
                dataOutput.WriteInt(questStateBean.questId);
                dataOutput.WriteSByte(questStateBean.state);
                dataOutput.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dataOutput.ToByteArray());
            }
            else if (null == questStateBean || null == npcClosedBook)
            {
                dataOutput.WriteShort(ChannelCommandConstants.OPEN_NPC);     // 客户端请求服务器发送NPC信息数据 
                dataOutput.WriteInt(npcId);
                dataOutput.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dataOutput.ToByteArray());
            }
            else
            {
                // Reached only when the quest is already cached and the QuestClosedBook child
                // exists; OPEN_QUEST then carries this NPC's id.
                dataOutput.WriteShort(ChannelCommandConstants.OPEN_QUEST);     // 客户端请求服务器发送NPC信息数据 
                dataOutput.WriteInt(npcId);
                dataOutput.WriteInt(questStateBean.questId);
                dataOutput.WriteSByte(questStateBean.state);
                dataOutput.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dataOutput.ToByteArray());
            }
        }

        // Use this for initialization
        public void Start()
        {
            // Start must run before any press, because OnPointerDown reads both components without
            // null checks.
            this.npc = GetComponent<PeltaRen.Npc>();
            this.npcAnimateFrame = GetComponent<NpcAnimateFrame>();
        }
    }
}
