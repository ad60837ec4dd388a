/*
 * Runs the client side of the channel-server WebSocket connection. ConnectServer stores the host
 * and port on a PeltaRen.WebSocketChannelClient component, attaches one-shot connected and timeout
 * callbacks to it, and opens the socket through a lazily created instance of this class. Outgoing
 * packets are built with DataOutputStream as a short command id followed by fields, and Send
 * AES-encodes them. Incoming binary frames are AES-decoded, and MessageHandle reads the command id
 * and offers it to a chain of category handlers until one claims it. OnError maps known error
 * texts to alerts, timeout callbacks or reconnect flows, and each reconnect reuses the stored host
 * and port through InitWebSocket with fresh callbacks.
 */
using BestHTTP.WebSocket;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{

    public partial class WebSocketChannelClient
    {
        /// <summary>
        /// Set by ConnectServer and invoked by OnError when the error text contains the
        /// connection-refused message. It is static and is replaced on every ConnectServer call, so
        /// only the latest loading panel is affected.
        /// </summary>
        static Action connectFailAction;

        /// <summary>
        /// Created on the first ConnectServer call and reused afterwards. It is the target of every
        /// InitWebSocket call, including reconnects, so the event handlers below always belong to
        /// this one object.
        /// </summary>
        private static WebSocketChannelClient instance;
        

        /// <summary>
        /// The socket is stored on PeltaRen.WebSocketChannelClient, not here. Every read and write
        /// in this class goes through that static, so replacing it in InitWebSocket affects any
        /// other code that reads it there.
        /// </summary>
        public static WebSocket Ws { get => PeltaRen.WebSocketChannelClient.Ws; set => PeltaRen.WebSocketChannelClient.Ws = value; }
        /// <summary>
        /// Stays null until ConnectServer has run once.
        /// </summary>
        public static WebSocketChannelClient Instance { get => instance; }


        /// <summary>
        /// Returns true only in the Closed state. Connecting, Open and Closing all return false, so
        /// a false result does not mean the socket can send yet.
        /// </summary>
        public static bool IsClose()
        {
            return Ws.State == WebSocketStates.Closed;
        }

        /// <summary>
        /// Each call adds a new PeltaRen.WebSocketChannelClient component to the "Init" object. It
        /// keeps ip and port there so that GetIp, GetPort and the reconnect flows in OnError can
        /// read them back later.
        /// </summary>
        public static void ConnectServer(GameObject loadingPanel, string ip, int port)
        {
            // This local shadows the static instance field. The last line of the method reaches
            // the field through the class name, which is why it writes
            // WebSocketChannelClient.instance explicitly.
            var instance = GameObject.Find("Init").AddComponent<PeltaRen.WebSocketChannelClient>();
            instance.ip = ip;
            instance.port = port;

            // Runs once from OnOpen, which clears it afterwards. On first connect it asks the
            // server for all characters of the account in GlobalCache.AccountUid.
            instance.connectedAction = () =>
            {
                var dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.GET_ACCOUNT_ALL_CHARACTERS);
                dos.WriteUTF(PeltaRen.GlobalCache.AccountUid);

                Send(dos.ToByteArray());
            };
            // Only called by OnError on the timeout and mono-io error branches. The null check
            // lets it run harmlessly after the panel has already been destroyed elsewhere, since
            // Unity reports destroyed objects as equal to null.
            instance.connectTimeoutAction = () =>
            {
                if (null == loadingPanel)
                {
                    return;
                }

                UnityEngine.Object.Destroy(loadingPanel);
            };

            // Destroys the loading panel first, then shows the failure alert. If the panel is
            // already gone, no alert is shown at all.
            connectFailAction = () =>
            {
                if (null == loadingPanel)
                {
                    return;
                }

                UnityEngine.Object.Destroy(loadingPanel);
                GyUtils.Instance.AlertError(GyUtils.S2T("频道服务器连接失败"));
            };

            (WebSocketChannelClient.instance ??= new WebSocketChannelClient()).InitWebSocket(ip, port);

        }

        public void InitWebSocket(string ip, int port)
        {
            Ws = new WebSocket(new Uri(string.Format("ws://{0}:{1}/channel", ip, port)));
            // All handlers are attached before Open is called, so no event can fire before its
            // handler is in place.
            Ws.OnOpen += OnOpen;
            Ws.OnMessage += OnMessageRecv;
            Ws.OnBinary += OnBinaryRecv;
            Ws.OnClosed += OnClosed;
            Ws.OnError += OnError;
            Ws.Open();
        }

        /// <summary>
        /// Closes the current Ws only. The event handlers stay attached, so OnClosed will still
        /// run.
        /// </summary>
        public void Close()
        {
            Ws.Close();
        }

        /// <summary>
        /// Fires on each successful open, including reconnects. It first runs the pending
        /// connectedAction, then sends the device id and the platform packets.
        /// </summary>
        private void OnOpen(WebSocket ws)
        {
            Debug.Log("频道服务器连接成功");

            // The action is cleared right after it runs, so it fires once per connection. Each
            // reconnect path must assign a new one before calling InitWebSocket.
            PeltaRen.WebSocketChannelClient.Instance.connectedAction?.Invoke();
            PeltaRen.WebSocketChannelClient.Instance.connectedAction = null;

            // Resets the shared send-timeout counter in GyUtils now that the link is up.
            GyUtils.clientSendTimeoutStep = 0;

            var dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.DEVICE_UID);
            dos.WriteUTF(SystemInfo.deviceUniqueIdentifier);
            Send(dos.ToByteArray());

            // The platform code is sent as one signed byte: 2 for Android, 3 for iPhone, and 1 for
            // every other platform, including the editor and desktop.
            sbyte platId;
            if (Application.platform == RuntimePlatform.Android)
            {
                platId = 2;
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                platId = 3;
            }
            else
            {
                platId = 1;
            }

            var dos2 = new DataOutputStream();
            dos2.WriteShort(ChannelCommandConstants.PLATFORM);
            dos2.WriteSByte(platId);
            Send(dos2.ToByteArray());
        }

        /// <summary>
        /// Text frames are only logged. All game traffic arrives as binary frames through
        /// OnBinaryRecv.
        /// </summary>
        private void OnMessageRecv(WebSocket ws, string message)
        {
            Debug.LogFormat("OnMessageRecv: msg={0}", message);
        }

        /// <summary>
        /// Each binary frame is AES-decoded before MessageHandle parses it. This mirrors Send,
        /// which encodes every outgoing buffer.
        /// </summary>
        private void OnBinaryRecv(WebSocket ws, byte[] data)
        {
            MessageHandle(AESUtils.DecodeAES(data));
        }

        /// <summary>
        /// Any close drops this client's main-client role. MobSkillAreaCheck uses
        /// GyUtils.IsMainClient to decide whether to run hit checks.
        /// </summary>
        private void OnClosed(WebSocket ws, ushort code, string message)
        {
            Debug.LogFormat("OnClosed: code={0}, msg={1}", code, message);
            PeltaRen.MobMove.isMainClient = false;
        }

        /// <summary>
        /// The error text is matched by substring or exact value to choose a reaction. Texts that
        /// match none of the known cases are only logged.
        /// </summary>
        private void OnError(WebSocket ws, string ex)
        {
            // On a refused connection it runs connectFailAction and fades out. When
            // MapLoader.mapId is -1 it stops there; otherwise it shows a dialog that returns to
            // the login page. Afterwards, execution still continues into the checks below.
            if (ex.Contains("计算机积极拒绝"))
            {
                connectFailAction?.Invoke();

                GyUtils.Instance.FadeOut();

                if (-1 == MapLoader.mapId)
                {
                    return;
                }

                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("频道服务器连接失败, 请重新进入游戏"), ok => {
                    GyUtils.GoBackLoginPage();
                });
            }

            // Exact match for a connect timeout. It shows an alert, clears the main-client flag,
            // and runs the pending timeout action once before clearing it.
            if ("Connection Timed Out!".Equals(ex))
            {
                GyUtils.Instance.AlertError(GyUtils.S2T("频道服务器连接超时"));
                PeltaRen.MobMove.isMainClient = false;

                PeltaRen.WebSocketChannelClient.Instance.connectTimeoutAction?.Invoke();
                PeltaRen.WebSocketChannelClient.Instance.connectTimeoutAction = null;
            }
            else if (ex.Contains("Processing the request Timed Out!"))
            {
                GyUtils.Instance.AlertError(GyUtils.S2T("频道服务器请求超时"));
                PeltaRen.MobMove.isMainClient = false;

                PeltaRen.WebSocketChannelClient.Instance.connectTimeoutAction?.Invoke();
                PeltaRen.WebSocketChannelClient.Instance.connectTimeoutAction = null;
            }
            else if (ex.Contains("mono-io-laver-error"))
            {
                GyUtils.Instance.AlertError(GyUtils.S2T("频道服务器连接失败(mono-io-laver-error), 请重新连接"));
                PeltaRen.MobMove.isMainClient = false;

                PeltaRen.WebSocketChannelClient.Instance.connectTimeoutAction?.Invoke();
                PeltaRen.WebSocketChannelClient.Instance.connectTimeoutAction = null;

                Debug.LogError(ex ?? "");
            }
            else if(ex.Contains("TCP Stream closed") || ex.Contains("the transport connection:"))
            {
                PeltaRen.MobMove.isMainClient = false;

                Debug.LogError(ex);

                // Closes the broken socket before any reconnect. InitWebSocket will replace Ws
                // with a new one.
                Ws.Close();

                if (MapLoader.mapId < 0)
                {
                    GyUtils.Instance.AlertError(GyUtils.S2T("频道服务器连接断开, 请重新进入游戏"), ok =>
                    {
                        GyUtils.GoBackLoginPage();

                    });

                    return;
                }

                GyUtils.Instance.FadeOut();

                // XXX peer关闭了导致TCP Stream closed
                if (ex.Contains("peer"))
                {
                    // Reconnects automatically after 5 seconds without asking the user. The host
                    // and port come from the stored component.
                    GyUtils.Instance.PushChatBoxMessage(GyUtils.S2T("连接断开, 5秒后自动重连"), Color.red);

                    GyUtils.Instance.StartDelayExecute(() => {
                        var instance = PeltaRen.WebSocketChannelClient.Instance;

                        // Assigned before InitWebSocket, so OnOpen picks it up on the new
                        // connection. It fades in, removes a leftover own-player object after
                        // saving its anchored position into
                        // PlayerMoveController.oldAnchoredPosition, and re-enters the game with
                        // GlobalCache.SelectedCharacterUid.
                        instance.connectedAction = () =>
                        {
                            GyUtils.Instance.FadeIn(() =>
                            {
                                var my = GyUtils.Instance.FindMyPlayer();
                                // XXX 有可能连接的时候他没有断开, 这个时候会有角色留在地图上, 所以删除
                                if (null != my)
                                {
                                    PlayerMoveController.oldAnchoredPosition = (my.transform as RectTransform).anchoredPosition;

                                    UnityEngine.Object.Destroy(my);
                                }

                                var dos = new DataOutputStream();
                                dos.WriteShort(ChannelCommandConstants.ENTER_GAME_AGAIN);
                                dos.WriteUTF(PeltaRen.GlobalCache.SelectedCharacterUid);
                                Send(dos.ToByteArray());

                                GyUtils.Instance.PushChatBoxMessage(GyUtils.S2T("重连成功"), Color.green);
                            });
                        };
                        // If the new connection times out, OnError runs this action: it alerts and
                        // returns to the login page instead of retrying again.
                        instance.connectTimeoutAction = () =>
                        {
                            GyUtils.Instance.AlertError(GyUtils.S2T("频道服务器连接超时"), ok => {
                                GyUtils.GoBackLoginPage();
                            });
                        };

                        InitWebSocket(instance.ip, instance.port);
                    }, 5);
                }
                else
                {
                    // Schedules ExitRoom on the GME context after 60 seconds and keeps the
                    // coroutine in UserConfig.delayExitRoomCoroutine, so other code can find it
                    // there. The confirm dialog is then shown.
                    UserConfig.delayExitRoomCoroutine = GyUtils.Instance.StartDelayExecute(() =>
                    {
                        GME.ITMGContext.GetInstance().ExitRoom();

                    }, 60);

                    // On yes it sets up the same kind of reconnect as the peer branch, but does
                    // not save the old anchored position and pushes no success message. On no it
                    // returns to the login page.
                    GyUtils.Instance.AlertConfirm(GyUtils.S2T("频道服务器连接断开, 是否重连?"), yes =>
                    {
                        var instance = PeltaRen.WebSocketChannelClient.Instance;

                        instance.connectedAction = () =>
                        {
                            GyUtils.Instance.FadeIn(() =>
                            {
                                var my = GyUtils.Instance.FindMyPlayer();
                                // XXX 有可能连接的时候他没有断开, 这个时候会有角色留在地图上, 所以删除
                                if (null != my)
                                {
                                    UnityEngine.Object.Destroy(my);
                                }

                                var dos = new DataOutputStream();
                                dos.WriteShort(ChannelCommandConstants.ENTER_GAME_AGAIN);
                                dos.WriteUTF(PeltaRen.GlobalCache.SelectedCharacterUid);
                                Send(dos.ToByteArray());
                            });
                        };
                        instance.connectTimeoutAction = () =>
                        {
                            GyUtils.Instance.AlertError(GyUtils.S2T("频道服务器连接超时"), ok => {
                                GyUtils.GoBackLoginPage();
                            });
                        };

                        InitWebSocket(instance.ip, instance.port);
                    }, no =>
                    {
                        GyUtils.GoBackLoginPage();

                    });
                }
            }
            else
            {
                Debug.LogError("WebSocketChannelClientOnError:\n" + ex);
            }
        }

        /// <summary>
        /// Convenience overload that serialises the stream and forwards it to the byte-array Send.
        /// </summary>
        public static void Send(DataOutputStream dos)
        {
            Send(dos.ToByteArray());
        }

        /// <summary>
        /// Every outgoing packet is AES-encoded here, so callers pass plain DataOutputStream bytes.
        /// OnBinaryRecv applies the matching DecodeAES to incoming data.
        /// </summary>
        public static void Send(byte[] buffer)
        {
            Ws.Send(AESUtils.EncodeAES(buffer));
        }

        /// <summary>
        /// Returns the host stored by the most recent ConnectServer on the component held in
        /// PeltaRen.WebSocketChannelClient.Instance.
        /// </summary>
        public static string GetIp()
        {
            return PeltaRen.WebSocketChannelClient.Instance.ip;
        }

        public static int GetPort()
        {
            return PeltaRen.WebSocketChannelClient.Instance.port;
        }

        /// <summary>
        /// Reads the 2-byte command id, then offers the same stream, positioned just after the id,
        /// to each category handler in turn. The first handler that returns true has consumed the
        /// message. Because the order is fixed, a command id listed in an earlier group never
        /// reaches a later one. Ids that no group claims are logged as unknown commands.
        /// </summary>
        private void MessageHandle(byte[] data)
        {
            var dis = new DataInputStream(data);
            var cmd = dis.ReadShort();

            if (NewCharHandle(cmd, dis))
            {
                return;
            }
            if (ChannelHandle(cmd, dis))
            {
                return;
            }
            if (PlayerHandle(cmd, dis))
            {
                return;
            }
            if (MobHandle(cmd, dis))
            {
                return;
            }
            if (MapHandle(cmd, dis))
            {
                return;
            }
            if (NpcHandle(cmd, dis))
            {
                return;
            }
            if (CashShopHandle(cmd, dis))
            {
                return;
            }
            if (AuctionShopHandle(cmd, dis))
            {
                return;
            }
            if (PetHandle(cmd, dis))
            {
                return;
            }
            if (PartyHandle(cmd, dis))
            {
                return;
            }
            if (GuildHandle(cmd, dis))
            {
                return;
            }

            Debug.LogWarning(string.Format("未知指令: {0}", cmd));
        }

        /// <summary>
        /// Like the other category methods below, it returns true only when cmd is one of its
        /// cases, after passing the rest of the stream to the matching handler. Otherwise it
        /// returns false so MessageHandle can try the next group.
        /// </summary>
        private bool GuildHandle(short cmd, DataInputStream dis)
        {
            switch(cmd)
            {
                case ChannelCommandConstants.GUILD_RELOAD:
                    GuildHandler.GuildReload(dis);
                    return true;
                case ChannelCommandConstants.GUILD_INVITE:
                    GuildHandler.GuildInvite(dis);
                    return true;
                case ChannelCommandConstants.GUILD_MEMBER_OFFLINE_TO_ONLINE:
                    GuildHandler.GuildMemberOfflineToOnline(dis);
                    return true;
                case ChannelCommandConstants.GUILD_MEMBER_ONLINE_TO_OFFLINE:
                    GuildHandler.GuildMemberOnlineToOffline(dis);
                    return true;
                case ChannelCommandConstants.OPEN_GUILD_MAKE_MARK_PANEL:
                    GuildHandler.OpenGuildMakeMarkPanel(dis);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Party commands go to PartyHandler; anything else returns false.
        /// </summary>
        private bool PartyHandle(short cmd, DataInputStream dis)
        {
            switch (cmd)
            {
                case ChannelCommandConstants.PARTY_CREATE:
                    PartyHandler.PartyCreate(dis);
                    return true;
                case ChannelCommandConstants.PARTY_RELOAD:
                    PartyHandler.PartyReload(dis);
                    return true;
                case ChannelCommandConstants.PARTY_INVITE:
                    PartyHandler.PartyInvite(dis);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Pet spawn, movement, motion, warp and skill commands go to PetHandler.
        /// </summary>
        private bool PetHandle(short cmd, DataInputStream dis)
        {
            switch (cmd)
            {
                case ChannelCommandConstants.PET_SPAWN:
                    PetHandler.PetSpawn(dis);
                    return true;
                case ChannelCommandConstants.PET_UNSPAWN:
                    PetHandler.PetUnspawn(dis);
                    return true;
                case ChannelCommandConstants.PET_MOVE:
                    PetHandler.PetMove(dis);
                    return true;
                case ChannelCommandConstants.PET_CHANGE_MOTION:
                    PetHandler.PetChangeMotion(dis);
                    return true;
                case ChannelCommandConstants.PET_UPDATE_POSITION:
                    PetHandler.PetUpdatePosition(dis);
                    return true;
                case ChannelCommandConstants.PLAY_PET_WARP_ANIMATION:
                    PetHandler.PlayPetWarpAnimation(dis);
                    return true;
                case ChannelCommandConstants.PET_NOT_PICK_UP_MASTER_DROP_LITTER:
                    PetHandler.PetNotPickUpMasterDropLitter(dis);
                    return true;
                case ChannelCommandConstants.PET_RELOAD_ALL_SKILL:
                    PetHandler.PetReloadAllSkill(dis);
                    return true;
                case ChannelCommandConstants.GET_ALL_PET_SKILL_FOR_SHOW_ITEM_DETAIL:
                    PetHandler.GetAllPetSkillForShowItemDetail(dis);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Cash shop entry, exit, purchase, inventory moves, rebate, charge and voucher reload all
        /// go to CashShopHandler.
        /// </summary>
        private bool CashShopHandle(short cmd, DataInputStream dis)
        {
            switch (cmd)
            {
                case ChannelCommandConstants.ENTER_CASH_SHOP:
                    CashShopHandler.EnterCashShop(dis);
                    return true;
                case ChannelCommandConstants.EXIT_CASH_SHOP:
                    CashShopHandler.ExitCashShop(dis);
                    return true;
                case ChannelCommandConstants.CASH_SHOP_ITEM_BUY_SUCCESS:
                    CashShopHandler.CashShopItemBuySuccess(dis);
                    return true;
                case ChannelCommandConstants.CASH_SHOP_RELOAD_BOUGHT_INVENTORY:
                    CashShopHandler.CashShopReloadBoughtInventory(dis);
                    return true;
                case ChannelCommandConstants.CASH_SHOP_BOUGHT_ITEM_MOVE_TO_INVENTORY:
                    CashShopHandler.CashShopBoughtItemMoveToInventory(dis);
                    return true;
                case ChannelCommandConstants.CASH_SHOP_INVENTORY_ITEM_MOVE_TO_BOUGHT:
                    CashShopHandler.CashShopInventoryItemMoveToBought(dis);
                    return true;
                case ChannelCommandConstants.CASH_SHOP_REBATE:
                    CashShopHandler.CashShopRebate(dis);
                    return true;
                case ChannelCommandConstants.CASH_SHOP_CHARGE:
                    CashShopHandler.CashShopCharge(dis);
                    return true;
                case ChannelCommandConstants.CASH_SHOP_RELOAD_VOUCHER_POINT:
                    CashShopHandler.CashShopReloadVoucherPoint(dis);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Auction shop commands go to AuctionShopHandler.
        /// </summary>
        private bool AuctionShopHandle(short cmd, DataInputStream dis)
        {
            switch (cmd)
            {
                case ChannelCommandConstants.ENTER_AUCTION_SHOP:
                    AuctionShopHandler.EnterAuctionShop(dis);
                    return true;
                case ChannelCommandConstants.EXIT_AUCTION_SHOP:
                    AuctionShopHandler.ExitAuctionShop(dis);
                    return true;
                case ChannelCommandConstants.AUCTION_SHOP_SELL_REGISTRATION_SUCCESS:
                    AuctionShopHandler.AuctionShopSellRegistrationSuccess(dis);
                    return true;
                case ChannelCommandConstants.AUCTION_SHOP_RELOAD_SELLING_INVENTORY:
                    AuctionShopHandler.AuctionShopReloadSellingInventory(dis);
                    return true;
                case ChannelCommandConstants.AUCTION_SHOP_CANCEL_SELL_SUCCESS:
                    AuctionShopHandler.AuctionShopCancelSellSuccess(dis);
                    return true;
                case ChannelCommandConstants.AUCTION_SHOP_SEARCH_SELLING_ITEMS:
                    AuctionShopHandler.AuctionShopSearchSellingItems(dis);
                    return true;
                case ChannelCommandConstants.AUCTION_SHOP_ITEM_BUY:
                    AuctionShopHandler.AuctionShopItemBuy(dis);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Shop, dialog-box, quest, trunk, NPC spawn and appearance-preview commands all go to
        /// NpcHandler.
        /// </summary>
        private bool NpcHandle(short cmd, DataInputStream dis)
        {
            switch (cmd)
            {
                case ChannelCommandConstants.OPEN_SHOP:
                    NpcHandler.OpenShop(dis);
                    return true;
                case ChannelCommandConstants.SHOP_ITEM_BUY_SUCCESS:
                    NpcHandler.ShopItemBuySuccess(dis);
                    return true;
                case ChannelCommandConstants.SHOP_ITEM_SELL_SUCCESS:
                    NpcHandler.ShopItemSellSuccess(dis);
                    return true;
                case ChannelCommandConstants.OPEN_NPC_WZ:
                    NpcHandler.OpenNpcWz(dis);
                    return true;
                case ChannelCommandConstants.OPEN_NPC_BOX_OK:
                    NpcHandler.OpenNpcBoxOk(dis);
                    return true;
                case ChannelCommandConstants.OPEN_NPC_BOX_GET_TEXT:
                    NpcHandler.OpenNpcBoxGetText(dis);
                    return true;
                case ChannelCommandConstants.OPEN_NPC_BOX_GET_NUMBER:
                    NpcHandler.OpenNpcBoxGetNumber(dis);
                    return true;
                case ChannelCommandConstants.OPEN_NPC_BOX_YES_NO:
                    NpcHandler.OpenNpcBoxYesNo(dis);
                    return true;
                case ChannelCommandConstants.OPEN_NPC_BOX_NEXT:
                    NpcHandler.OpenNpcBoxNext(dis);
                    return true;
                case ChannelCommandConstants.OPEN_NPC_BOX_NEXT_PREV:
                    NpcHandler.OpenNpcBoxNextPrev(dis);
                    return true;
                case ChannelCommandConstants.OPEN_NPC_BOX_ACCEPT_DECLINE:
                    NpcHandler.OpenNpcBoxAcceptDecline(dis);
                    return true;
                case ChannelCommandConstants.OPEN_QUEST_WZ:
                    NpcHandler.OpenQuestWz(dis);
                    return true;
                case ChannelCommandConstants.START_QUEST:
                    NpcHandler.StartQuest(dis);
                    return true;
                case ChannelCommandConstants.END_QUEST:
                    NpcHandler.EndQuest(dis);
                    return true;
                case ChannelCommandConstants.SHOP_ITEM_RECHARGE_SUCCESS:
                    NpcHandler.ShopItemRechargeSuccess(dis);
                    return true;
                case ChannelCommandConstants.OPEN_TRUNK:
                    NpcHandler.OpenTrunk(dis);
                    return true;
                case ChannelCommandConstants.TRUNK_IN_COIN:
                    NpcHandler.TrunkInCoin(dis);
                    return true;
                case ChannelCommandConstants.TRUNK_OUT_COIN:
                    NpcHandler.TrunkOutCoin(dis);
                    return true;
                case ChannelCommandConstants.TRUNK_PUT:
                    NpcHandler.TrunkPut(dis);
                    return true;
                case ChannelCommandConstants.TRUNK_GET:
                    NpcHandler.TrunkGet(dis);
                    return true;
                case ChannelCommandConstants.RELOAD_TRUNK_ITEM_LIST:
                    NpcHandler.ReloadTrunkItemList(dis);
                    return true;
                case ChannelCommandConstants.SPAWN_NPC:
                    NpcHandler.SpawnNpc(dis);
                    return true;
                case ChannelCommandConstants.NPC_DISPOSE:
                    NpcHandler.NpcDispose(dis);
                    return true;
                case ChannelCommandConstants.OPEN_CHANGE_HAIR_PREVIEW_PANEL:
                    NpcHandler.OpenChangeHairPreviewPanel(dis);
                    return true;
                case ChannelCommandConstants.OPEN_CHANGE_FACE_PREVIEW_PANEL:
                    NpcHandler.OpenChangeFacePreviewPanel(dis);
                    return true;
                case ChannelCommandConstants.OPEN_CHANGE_SKIN_PREVIEW_PANEL:
                    NpcHandler.OpenChangeSkinPreviewPanel(dis);
                    return true;
                case ChannelCommandConstants.SHOP_ITEM_BUYBACK:
                    NpcHandler.ShopItemBuyback(dis);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Drop, pickup-removal and player enter/leave commands are handled by methods in this
        /// class. Effect, sound, environment and NPC removal go to MapHandler.
        /// </summary>
        private bool MapHandle(short cmd, DataInputStream dis)
        {
            switch (cmd)
            {
                case ChannelCommandConstants.DROP_ITEM:
                    DropItem(dis);
                    return true;
                case ChannelCommandConstants.REMOVE_DROP_ITEM:
                    RemoveDropItem(dis);
                    return true;
                case ChannelCommandConstants.OTHER_PLAYER_ENTER_MAP:
                    OtherPlayerEnterMap(dis);
                    return true;
                case ChannelCommandConstants.OTHER_PLAYER_LEAVE_MAP:
                    OtherPlayerLeaveMap(dis);
                    return true;
                case ChannelCommandConstants.SHOW_MAP_EFFECT:
                    MapHandler.ShowMapEffect(dis);
                    return true;
                case ChannelCommandConstants.PLAY_SOUND:
                    MapHandler.PlaySound(dis);
                    return true;
                case ChannelCommandConstants.ENVIRONMENT_CHANGE:
                    MapHandler.EnvironmentChange(dis);
                    return true;
                case ChannelCommandConstants.REMOVE_NPC:
                    MapHandler.RemoveNpc(dis);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the leaving player's uid and destroys whatever GyUtils.FindPlayer returns for it.
        /// </summary>
        private void OtherPlayerLeaveMap(DataInputStream dis)
        {
            var playerUid = dis.ReadUTF();

            UnityEngine.Object.Destroy(GyUtils.Instance.FindPlayer(playerUid));
        }

        /// <summary>
        /// Enter events can arrive while the map is still loading. In that case the same call is
        /// retried after 1 second with the same stream. This works only because the check comes
        /// before anything is read, so the stream position is unchanged.
        /// </summary>
        private void OtherPlayerEnterMap(DataInputStream dis)
        {
            if (!MapLoader.Instance.IsLoaded)
            {
                GyUtils.Instance.StartDelayExecute(() =>
                {
                    OtherPlayerEnterMap(dis);
                }, 1);

                return;
            }

            GameObject newChar;

            // A non-negative spawn point is also stored in GlobalCache.MapSpawnPoint. A negative
            // one skips that step. After this, both branches read the character data and then one
            // facing flag.
            var spawnPoint = dis.ReadShort();
            if (spawnPoint >= 0)
            {
                PeltaRen.GlobalCache.MapSpawnPoint = spawnPoint;

                newChar = ReadCharDataAndCreateCharNode(dis, false);

                if (dis.ReadBool())
                {
                    // Facing is applied 0.5 seconds after the character node is created. The null
                    // check covers a node destroyed in the meantime, since Unity's == treats
                    // destroyed objects as null.
                    GyUtils.Instance.StartDelayExecute(() =>
                    {
                        if (null == newChar)
                        {
                            return;
                        }

                        newChar.GetComponent<PeltaRen.CharacterLoader>().FaceToRight();
                    }, 0.5f);
                }
                else
                {
                    GyUtils.Instance.StartDelayExecute(() =>
                    {
                        if (null == newChar)
                        {
                            return;
                        }

                        newChar.GetComponent<PeltaRen.CharacterLoader>().FaceToLeft();
                    }, 0.5f);
                }
            }
            else
            {
                // Same character read and delayed facing as above, without touching
                // GlobalCache.MapSpawnPoint.
                newChar = ReadCharDataAndCreateCharNode(dis, false);

                if (dis.ReadBool())
                {
                    GyUtils.Instance.StartDelayExecute(() =>
                    {
                        if (null == newChar)
                        {
                            return;
                        }

                        newChar.GetComponent<PeltaRen.CharacterLoader>().FaceToRight();
                    }, 0.5f);
                }
                else
                {
                    GyUtils.Instance.StartDelayExecute(() =>
                    {
                        if (null == newChar)
                        {
                            return;
                        }

                        newChar.GetComponent<PeltaRen.CharacterLoader>().FaceToLeft();
                    }, 0.5f);
                }
            }
        }

        /// <summary>
        /// Reads a count and then that many unique ids. Every object tagged "DropItem" whose
        /// DropDataBean.unique is in that list is faded out and returned to the pool.
        /// </summary>
        private void RemoveDropItem(DataInputStream dis)
        {
            var listTemp = new List<string>();

            var remover = dis.ReadInt();
            for (var i = 0; i < remover; i++)
            {
                var drop = dis.ReadUTF();
                listTemp.Add(drop);
            }

            var dropingList = GameObject.FindGameObjectsWithTag("DropItem");
            for (var j = 0; j < dropingList.Length; j++)
            {
                var dropNode = dropingList[j];
                var dataBean = dropNode.GetComponent<PeltaRen.DropDataBean>();

                if (listTemp.Contains(dataBean.unique))
                {
                    // The collider is removed immediately, not at the end of the fade, so the item
                    // can no longer be collided with during the 0.5 second fade.
                    UnityEngine.Object.DestroyImmediate(dropNode.GetComponent<BoxCollider2D>());

                    var dropNodeTemp = dropNode;

                    // Alpha goes from 1 to 0 over 0.5 seconds. When the transition finishes, the
                    // node is handed to DeleteGameObjectToPool, unless it was destroyed first.
                    GyUtils.Instance.Transition(time =>
                    {
                        if (null == dropNodeTemp)
                        {
                            return;
                        }

                        var img = dropNodeTemp.GetComponent<Image>();
                        var color = img.color;
                        color.a = Mathf.Lerp(1, 0, time);
                        img.color = color;

                    }, 0.5f, () =>
                    {
                        if (null == dropNode)
                        {
                            return;
                        }

                        GyUtils.Instance.DeleteGameObjectToPool(dropNode);
                    });
                }
            }
        }

        /// <summary>
        /// Reads a count, two ints passed to each move controller as x and cy, and then one entry
        /// per drop: item id, unique id and quantity. Each entry gets a node under layer_7/drop.
        /// </summary>
        private void DropItem(DataInputStream dis)
        {
            var dropDown = GameObject.Find("layer_7/drop");

            var totalDrop = dis.ReadShort();
            var ownId = dis.ReadInt();
            var ownIdFinal = dis.ReadInt();

            var index = 0;
            var centerSpacing = 0;
            for (; index < totalDrop; index++)
            {
                var itemId = dis.ReadInt();
                var unique = dis.ReadUTF();
                var quantity = dis.ReadShort();

                GameObject dropNode;

                // A child named "Idle" is reused when present. It is renamed to the item id right
                // away, so the next entry's Find("Idle") cannot return the same node. Without an
                // Idle child, a node comes from the image pool and gets a new DropDataBean.
                var dropNum = dropDown.transform.Find("Idle");
                var sample = dropDown.transform.Find(itemId.ToString());

                PeltaRen.DropDataBean dataBean;
                if (null != dropNum)
                {
                    dropNode = dropNum.gameObject;
                    dataBean = dropNode.GetComponent<PeltaRen.DropDataBean>();

                    dropNode.name = itemId.ToString();
                    dataBean.itemId = itemId;
                    dataBean.unique = unique;
                    dataBean.quantity = quantity;
                }
                else
                {
                    dropNode = GyUtils.Instance.LoadImageNodeFromPool(dropDown, "Image");
                    dataBean = dropNode.AddComponent<PeltaRen.DropDataBean>();
                    dataBean.itemId = itemId;
                    dataBean.unique = unique;
                    dataBean.quantity = quantity;
                }

                dropNode.name = itemId.ToString();

                dropNode.tag = "DropItem";
                dropNode.layer = LayerMask.NameToLayer("DropItem");

                // When a sibling is already named after this item id, the new node takes that
                // sibling's index in the draw order.
                if (null != sample)
                {
                    dropNode.transform.SetSiblingIndex(sample.GetSiblingIndex());
                }

                var moveCtrl = dropNode.AddComponent<DropItemMoveController>();
                moveCtrl.dropDataBean = dataBean;
                moveCtrl.x = ownId;
                moveCtrl.cy = ownIdFinal;

                // Spreads drops around the centre, alternating sides. For indices 0, 1, 2, 3, 4
                // the offsets are 0, -40, 40, -80, 80, because centerSpacing grows by 40 only on
                // odd indices.
                if (1 == index % 2)
                {
                    centerSpacing += 40;
                    moveCtrl.offsetX = -centerSpacing;
                }
                else
                {
                    moveCtrl.offsetX = centerSpacing;
                }
            }
        }

        /// <summary>
        /// Mob damage, death, spawn, movement, buff, motion, reactor, skill and HP commands are
        /// handled by methods in this class.
        /// </summary>
        private bool MobHandle(short cmd, DataInputStream dis)
        {
            switch (cmd)
            {
                case ChannelCommandConstants.MOB_SHOW_DAMAGE:
                    MobShowDamage(dis);
                    return true;
                case ChannelCommandConstants.MOB_DIED:
                    MobDied(dis);
                    return true;
                case ChannelCommandConstants.SPAWN_MOB:
                    SpawnMob(dis);
                    return true;
                case ChannelCommandConstants.MOB_MOVE:
                    MobMoveAction(dis);
                    return true;
                case ChannelCommandConstants.MOB_MOVE_X:
                    MobMoveX(dis);
                    return true;
                case ChannelCommandConstants.MOB_MOVE_Y:
                    MobMoveY(dis);
                    return true;
                case ChannelCommandConstants.MOB_MOVE_FACING_CHANGE:
                    MobMoveFacingChange(dis);
                    return true;
                case ChannelCommandConstants.MOB_ADD_BUFF:
                    MobAddBuff(dis);
                    return true;
                case ChannelCommandConstants.MOB_CANCEL_BUFF:
                    MobCancelBuff(dis);
                    return true;
                case ChannelCommandConstants.MOB_SHOW_DAMAGE_POISON:
                    MobShowDamagePoison(dis);
                    return true;
                case ChannelCommandConstants.MOB_TRIGGER_FINAL_ATTACK:
                    MobTriggerFinalAttack(dis);
                    return true;
                case ChannelCommandConstants.CHANGE_MOB_MOTION:
                    ChangeMobMotion(dis);
                    return true;
                case ChannelCommandConstants.SPAWN_REACTOR:
                    SpawnReactor(dis);
                    return true;
                case ChannelCommandConstants.MOB_SHOOT_SKILL_BALL:
                    MobShootSkillBall(dis);
                    return true;
                case ChannelCommandConstants.MOB_SKILL_AREA_CHECK:
                    MobSkillAreaCheck(dis);
                    return true;
                case ChannelCommandConstants.MOB_HP_CHANGE:
                    MobHpChange(dis);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Reads a mob index plus new HP and max HP as longs. A mob index that is not found drops
        /// the update.
        /// </summary>
        private void MobHpChange(DataInputStream dis)
        {
            var mobIndex = dis.ReadInt();
            var newMobHp = dis.ReadLong();
            var newMaxMobHp = dis.ReadLong();

            var mob = GyUtils.Instance.FindMob(mobIndex);
            if (null == mob)
            {
                return;
            }

            // The gauge panel is reloaded only when it is disabled or currently shows a different
            // mob. When the HP is positive, the reload happens before the new values are stored;
            // at zero or below, the values are stored first and the reload comes after.
            if (newMobHp > 0)
            {
                var panel2 = UnityEngine.GameObject.Find("/UICanvas/CharUI/MobGagePanel").GetComponent<MobGagePanel>();
                if (!panel2.enabled || panel2.Mob.index != mob.index)
                {
                    panel2.Reload(mob);
                }
                var mobData = mob.hotFixEx as Mob;
                mobData.hp = newMobHp;
                mobData.maxHp = newMaxMobHp;
            }
            else
            {
                var mobData = mob.hotFixEx as Mob;
                mobData.hp = newMobHp;
                mobData.maxHp = newMaxMobHp;

                var panel2 = UnityEngine.GameObject.Find("/UICanvas/CharUI/MobGagePanel").GetComponent<MobGagePanel>();
                if (!panel2.enabled || panel2.Mob.index != mob.index)
                {
                    panel2.Reload(mob);
                }
            }

        }

        /// <summary>
        /// Delays arrive in milliseconds and are divided by 1000 for StartDelayExecute, so a
        /// placeDelay of 1500 plays the warning after 1.5 seconds. Every client plays the warning,
        /// but only the main client runs the hit check after checkDelay.
        /// </summary>
        private void MobSkillAreaCheck(DataInputStream dis)
        {
            var mobIndex = dis.ReadInt();
            var motion = dis.ReadUTF();
            var sizeX = dis.ReadInt();
            var sizeY = dis.ReadInt();
            var placeDelay = dis.ReadInt();
            var checkDelay = dis.ReadInt();
            var worldPosX = dis.ReadInt();
            var worldPosY = dis.ReadInt();

            var mob = GyUtils.Instance.FindMob(mobIndex);
            if (null == mob)
            {
                return;
            }

            GyUtils.Instance.StartDelayExecute(() => {
                if (null == mob)
                {
                    return;
                }

                // A positive mob.link is used in place of mob.id to choose the animation, here and
                // in the hit packet below.
                var linkId = mob.link > 0 ? mob.link : mob.id;
                GyUtils.Instance.PlayMobSkillAreaWarningAnimate(linkId, motion, worldPosX, worldPosY);
            }, placeDelay / 1000f);

            if (!GyUtils.IsMainClient())
            {
                return;
            }

            GyUtils.Instance.StartDelayExecute(() => {
                if (null == mob)
                {
                    return;
                }

                var mobMove = mob.GetComponent<PeltaRen.MobMove>().hotFixEx as MobMove;

                var worldPos = new Vector2(worldPosX, worldPosY);
                var rayCastHits = new RaycastHit2D[20];
                // Casts a box sizeX wide and 1 high upward for a distance of sizeY from the given
                // world point, collecting at most 20 hits in the preallocated array. Only the
                // first rootCount entries are valid.
                var rootCount = Physics2D.BoxCastNonAlloc(worldPos, new Vector2(sizeX, 1), 0, Vector2.up, rayCastHits, sizeY, 262144);
                for (var i = 0; i < rootCount; i++)
                {
                    var hit = rayCastHits[i];

                    // Hits without a CharacterBean in their parents are skipped. Hits are also
                    // skipped when GyUtils.IsGmAndVisibleFlagFalse is true, or when
                    // IsSkillInRect_4221006 is true for the player's anchored position.
                    var player = hit.collider.GetComponentInParent<PeltaRen.CharacterBean>();
                    if(null == player)
                    {
                        continue;
                    }

                    if (GyUtils.IsGmAndVisibleFlagFalse())
                    {
                        continue;
                    }

                    if(GyUtils.IsSkillInRect_4221006((player.transform as RectTransform).anchoredPosition))
                    {
                        continue;
                    }

                    var point = hit.point;

                    // Each remaining hit sends two packets: a hit-animation broadcast at the
                    // truncated hit point, and a player-attacked packet carrying the player uid,
                    // the mob's uid, its index and the motion, both stamped with
                    // GyUtils.GetServerOnOpenTime.
                    var dos = new DataOutputStream();
                    dos.WriteShort(ChannelCommandConstants.PLAY_MOB_SKILL_HIT_ANIMATION);
                    dos.WriteInt(mob.link > 0 ? mob.link : mob.id);
                    dos.WriteUTF(motion);
                    dos.WriteInt((int)point.x);
                    dos.WriteInt((int)point.y);
                    dos.WriteBool(mobMove.IsFacingRight());
                    dos.WriteLong(GyUtils.GetServerOnOpenTime());
                    Send(dos.ToByteArray());

                    var targetUid = (mob.hotFixEx as Mob).uid;
                    var dos2 = new DataOutputStream();
                    dos2.WriteShort(ChannelCommandConstants.PLAYER_ATTACKED_BY_MOB_SKILL);
                    dos2.WriteUTF(player.uid);
                    dos2.WriteUTF(targetUid);
                    dos2.WriteInt(mob.index);
                    dos2.WriteUTF(motion);
                    dos2.WriteLong(GyUtils.GetServerOnOpenTime());
                    Send(dos2.ToByteArray());
                }

            }, checkDelay / 1000f);
        }

        /// <summary>
        /// Reads an id, a mob index and a motion. It attaches a MobSkillCollisionCheck to a new
        /// "Panel" node under GameCanvas/GamePanel/effect. The message is dropped when either the
        /// mob or the effect container is missing.
        /// </summary>
        private void MobShootSkillBall(DataInputStream dis)
        {
            var uniqueId = dis.ReadInt();
            var mobIndex = dis.ReadInt();
            var motion = dis.ReadUTF();

            var mob = GyUtils.Instance.FindMob(mobIndex);
            if (null == mob)
            {
                return;
            }

            var effect = GameObject.Find("GameCanvas/GamePanel/effect");
            if (!effect)
            {
                return;
            }

            var mobSkillCollisionCheckCompo = GyUtils.Instance.LoadNodeNotImage(effect, "Panel").AddComponent<MobSkillCollisionCheck>();
            mobSkillCollisionCheckCompo.mob = mob;
            mobSkillCollisionCheckCompo.shootSkillCollisionCheckId = uniqueId;
            mobSkillCollisionCheckCompo.motion = motion;
        }

        /// <summary>
        /// Plays the given motion on the mob's MobAnimateFrame. It does nothing if the mob or that
        /// component is missing.
        /// </summary>
        private void ChangeMobMotion(DataInputStream dis)
        {
            var mobIndex = dis.ReadInt();
            var motion = dis.ReadUTF();

            var mob = GyUtils.Instance.FindMob(mobIndex);
            if (null == mob)
            {
                return;
            }

            var mobAnimateFrameComp = mob.GetComponent<MobAnimateFrame>();
            if(null == mobAnimateFrameComp)
            {
                return;
            }

            mobAnimateFrameComp.PlayAnimation(motion);
        }

        /// <summary>
        /// Reads a skill id, a signed-byte level and a facing flag. The skill effect is played 0.2
        /// seconds later at the mob's position captured now, so mob movement during the delay is
        /// not followed.
        /// </summary>
        private void MobTriggerFinalAttack(DataInputStream dis)
        {
            var mobIndex = dis.ReadInt();
            var skillId = dis.ReadInt();
            var skillLevel = dis.ReadSByte();
            var isFacingRight = dis.ReadBool();

            var mob = GyUtils.Instance.FindMob(mobIndex);
            if (null == mob)
            {
                return;
            }

            var mobTransform = mob.transform;
            var position = mobTransform.position;
            var rectTransform = mobTransform as RectTransform;

            GyUtils.Instance.StartDelayExecute(() => {
                // If the mob's transform is not a RectTransform, the as-cast gives null and
                // nothing is played.
                if (null == rectTransform)
                {
                    return;
                }

                var boxCollider2D = rectTransform.GetComponentInChildren<BoxCollider2D>();

                // XXX 冰矛角色动画部分有帧数偏移(比怪物晚动画1帧, 因为角色动画执起来会有明显间隔, 所以单独处理)
                if(3110001 == skillId || 3210001 == skillId)
                {
                    // The effect is raised by half the height of the mob's first child
                    // BoxCollider2D; a collider 80 high lifts it by 40.
                    GyUtils.Instance.PlaySkillNodeAnimate(skillId, skillLevel, position.x, position.y + boxCollider2D.size.y * 0.5f, "special", isFacingRight);

                }
                else
                {
                    GyUtils.Instance.PlaySkillHitAnimate(skillId, skillLevel, position.x, position.y + boxCollider2D.size.y * 0.5f, isFacingRight);
                }

            }, 0.2f);
        }
    }
}
