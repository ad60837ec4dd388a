/*
 * Turns presses on an inventory item icon into single- or double-click actions. OnPointerDown
 * timestamps each press. A press outside the window schedules SingleClick on the GyUtils delay
 * runner, and a press inside it fires DoubleClick, which cancels that pending call. SingleClick
 * either offers the item to an open trading room or spawns a semi-transparent drag copy carrying
 * FollowMouseMove and ItemMoveOrDrop, which handle the next step. DoubleClick walks a fixed chain
 * of item handlers and stops at the first that applies. Start must run before any press, because
 * it creates both events and fetches ShowItemDetail.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    /// <summary>
    /// Placed on an item icon that also carries PeltaRen.ShowItemDetail, which supplies the item id
    /// and inventory slot for every action.
    /// </summary>
    public class ItemClick : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// Both events are created and wired in Start and are invoked only from OnPointerDown.
        /// </summary>
        private UnityEngine.Events.UnityEvent singleClick;
        private UnityEngine.Events.UnityEvent doubleClick;
        /// <summary>
        /// Window in seconds, set to 0.5 in Start. It serves both as the double-click threshold and
        /// as the delay before a single click fires.
        /// </summary>
        private float interval;

        /// <summary>
        /// Time of the press that opened the current click window. It starts at 0, so a press
        /// within the first half second after startup takes the double-click path.
        /// </summary>
        private float firstClicked;
        private float secondClicked;

        /// <summary>
        /// Handle of the pending single-click call. SingleClick clears it when it runs, and
        /// DoubleClick stops it.
        /// </summary>
        private Coroutine coroutine;

        private GameObject me;

        private PeltaRen.ShowItemDetail showItemDetail;

        void Start()
        {
            me = gameObject;
            
            singleClick = new UnityEngine.Events.UnityEvent();
            doubleClick = new UnityEngine.Events.UnityEvent();
            interval = 0.5f;
            
            showItemDetail = me.GetComponent<PeltaRen.ShowItemDetail>();
            
            singleClick.AddListener(SingleClick);
            doubleClick.AddListener(DoubleClick);
        }

        void SingleClick()
        {
            if (null == me)
            {
                return ;
            }
            
            // The delayed call has already run, so it is cleared here; a later DoubleClick then
            // has nothing to stop.
            coroutine = null;
            
            IItem itemsBean = GyUtils.Instance.GetInventoryItem(showItemDetail.itemId, showItemDetail.position);

            GameObject go = GameObject.Find("TradingRoomPanel");

            // While a panel named TradingRoomPanel exists, a single click only sends
            // TRADE_ITEM_ADD with the item's uid and starts no drag.
            if (null != go)
            {
                DataOutputStream dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.TRADE_ITEM_ADD);
                dos.WriteUTF(itemsBean.GetUid());
                        
                WebSocketChannelClient.Send(dos.ToByteArray());

                return;
            }
            
            string draggingItemTag = "DraggingItem";
                    
            RectTransform draggingItemClickRT = GyUtils.Instance.GetClickRectTransformByTagName(draggingItemTag);

            // Only one drag copy at a time: if a DraggingItem is already under the click, nothing
            // new is created.
            if (null == draggingItemClickRT)
            {
                GyUtils.Instance.PlayResourceAudio("UI/DragStart");
                        
                Image image = me.GetComponent<Image>();

                GameObject dragObj;
                // On mobile and in the editor the copy is parented to TCK/_TCKCanvas; elsewhere it
                // goes under UICanvas.
                if (Application.isMobilePlatform || Application.isEditor)
                {
                    dragObj = GameObject.Find("TCK/_TCKCanvas");
                }
                else
                {
                    dragObj = GameObject.Find("UICanvas");
                }
                        
                GameObject tmpObj = GyUtils.Instance.LoadImageNode(dragObj);

                RectTransform tmpRT = tmpObj.transform as RectTransform;
                        
                // Centered anchors and pivot make the copy's position refer to its middle.
                tmpRT.anchorMin = new Vector2(0.5f, 0.5f);
                tmpRT.anchorMax = new Vector2(0.5f, 0.5f);
                tmpRT.pivot = new Vector2(0.5f, 0.5f);
                        
                // Name and tag are both set. The tag lets ItemMoveOrDrop find and destroy every
                // copy, and lets GetClickRectTransformByTagName detect one under a click.
                tmpObj.name = draggingItemTag;
                tmpObj.tag = draggingItemTag;

                Image tmpImage = tmpObj.GetComponent<Image>();

                tmpImage.sprite = image.sprite;
                // Same sprite at half alpha, so the copy reads as a ghost of the icon.
                tmpImage.color = new Color(1, 1, 1, 0.5f);
                        
                tmpImage.SetNativeSize();


                if (Application.isMobilePlatform || Application.isEditor)
                {
                    tmpObj.transform.localScale = new Vector3(2, 2, 2);
                }
                        
                FollowMouseMove followMouseMove = tmpObj.AddComponent<FollowMouseMove>();
                Vector3 v = me.transform.position;
                if (Application.isMobilePlatform || Application.isEditor)
                {
                    // On mobile and in the editor the start position is flattened to z = 0 before
                    // FollowMouseMove receives it.
                    v.z = 0;
                }
                // FollowMouseMove carries the original position, id and slot; ItemMoveOrDrop reads
                // id and slot back from it.
                followMouseMove.originalPosition = v;
                followMouseMove.id = showItemDetail.itemId;
                followMouseMove.position = showItemDetail.position;

                tmpObj.AddComponent<ItemMoveOrDrop>();
                        
                
            }
        }
        
        void DoubleClick()
        {
            if (null == me)
            {
                return ;
            }
            
            // Cancels the single click scheduled by the first press, so a double click never also
            // runs single-click work. The stop goes through GyUtils.Instance because that
            // behaviour started the coroutine.
            if (null != coroutine)
            {
                GyUtils.Instance.StopCoroutine(coroutine);
            }

            // Nothing happens without the player's own data, or when its hp is 0 or below.
            CharacterBean characterBean = GyUtils.Instance.FindMyPlayerData();
            
            if (null == characterBean)
            {
                return ;
            }

            if (characterBean.characterStatsBean.hp <= 0)
            {
                return ;
            }

            // The loader is used only for the usingSkill check in the last branch.
            CharacterLoader characterLoader = characterBean.gameObject.GetComponent<PeltaRen.CharacterLoader>().hotFixEx as CharacterLoader;

            int id = showItemDetail.itemId;

            // Item 2190000 asks for a player name. OPEN_MACRO_PANEL is sent only from the input
            // callback, with whatever name is typed.
            if (2190000 == id)
            {
                string title = GyUtils.S2T("请输入玩家名称");

                GyUtils.Instance.AlertBlueInput(title, delegate (string characterName) {
                    DataOutputStream dos = new DataOutputStream();
                    dos.WriteShort(ChannelCommandConstants.OPEN_MACRO_PANEL);
                    dos.WriteUTF(characterName);
                        
                    WebSocketChannelClient.Send(dos.ToByteArray());
                });

                return ;
            }

            // OpenPanel also returns true when its panel is already open, so those ids never reach
            // the later branches.
            if (OpenPanel(id, showItemDetail.position))
            {
                return ;
            }

            // Branch order matters: an id for which IsPet is true never reaches the IsCash check.
            if (GyUtils.Instance.IsPet(id))
            {

                ItemCashBean itemCashBean = GyUtils.Instance.GetInventoryCashByPosition(showItemDetail.position);
                
                DataOutputStream dos0 = new DataOutputStream();
                dos0.WriteShort(ChannelCommandConstants.PET_SPAWN);
                dos0.WriteUTF(itemCashBean.uid);
                WebSocketChannelClient.Send(dos0.ToByteArray());
                
                // Stores the pet's uid and expiry under the Pet section, keyed by the selected
                // character's uid, so each character keeps its own entry.
                IniFile.ReadOrWrite(delegate (INIParser ini) {
                    ini.WriteValue("Pet", "uid_" + GlobalCache.SelectedCharacterUid, itemCashBean.uid);
                    ini.WriteValue("Pet", "expire_" + GlobalCache.SelectedCharacterUid, itemCashBean.expire);
                });
                
                return ;
            }

            if (GyUtils.Instance.IsCash(id))
            {

                GyUtils.UseCashItem(id, showItemDetail.position);
                
                return ;
            }

            // Type id 2 is used directly. Type id 3 sends SIT_SEAT with uid and server time only
            // while no skill is in use; otherwise, and for any other type, the double click does
            // nothing.
            if (GyUtils.Instance.GetItemTypeId(id) == 2)
            {
                GyUtils.Instance.UseItem(id, showItemDetail.position);
                
                return ;
            }
            
            // 发射技能道具
            if (GyUtils.Instance.GetItemTypeId(showItemDetail.itemId) == 3 && characterLoader.usingSkill == null)
            {
                IItem itemsBean = GyUtils.Instance.GetInventoryItem(id, showItemDetail.position, characterBean);
                
                DataOutputStream dos1 = new DataOutputStream();
                dos1.WriteShort(ChannelCommandConstants.SIT_SEAT);
                dos1.WriteUTF(itemsBean.GetUid());
                dos1.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dos1.ToByteArray());

                return ;
            }
        }

        /// <summary>
        /// 是不是打开了UI
        /// </summary>
        bool OpenPanel(int itemId, short position)
        {
            // Each case returns true whether it creates the panel or finds it already open.
            // Looking the panel up by name first keeps a second copy from being created.
            switch (itemId)
            {
                
                // 瞬移之石 瞬移之邮
                case 5040000:
                case 5041000:
                {
                    GameObject go = GameObject.Find("TeleportPanel");
                    if (null != go)
                    {
                        return true;
                    }

                    GameObject prefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/Teleport/TeleportPanel.prefab");

                    // New panels go under UICanvas/CharUI and, on mobile and in the editor, are
                    // then moved to _TCKCanvas, placed at world zero and scaled 1.5.
                    go = GyUtils.Instance.InstantiateGameObject(prefab, GameObject.Find("UICanvas/CharUI"));

                    TeleportPanel panel = go.AddComponent<TeleportPanel>();
                    panel.useItemId = itemId;
                    panel.position = position;
                
                    RectTransform rt = go.transform as RectTransform;

                    if (Application.isMobilePlatform || Application.isEditor)
                    {
                        GameObject tck = GameObject.Find("TCK");
                        
                        rt.SetParent(tck.transform.Find("_TCKCanvas"));

                        rt.position = Vector3.zero;
                        
                        rt.localScale = new Vector3(1.5f, 1.5f, 1.5f);

                        // The close button is scaled 2 on top of the panel's 1.5, so it ends up
                        // three times its prefab size.
                        rt.GetComponentInChildren<CloseBtn>().transform.localScale = new Vector3(2, 2, 2);
                    }

                    return true;
                }

                case 5060001:
                {
                    GameObject go = GameObject.Find("ItemProtectorPanel");
                    if (null != go)
                    {
                        return true;
                    }

                    GameObject prefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/ItemProtector/ItemProtectorPanel.prefab");

                    go = GyUtils.Instance.InstantiateGameObject(prefab, GameObject.Find("UICanvas/CharUI"));

                    go.AddComponent<ItemProtectorPanel>();
                
                    RectTransform rt = go.transform as RectTransform;

                    if (Application.isMobilePlatform || Application.isEditor)
                    {
                        GameObject tck = GameObject.Find("TCK");
                        
                        rt.SetParent(tck.transform.Find("_TCKCanvas"));

                        rt.position = Vector3.zero;
                        
                        rt.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                    }

                    return true;
                }

                case 5520000:
                case 5520001:
                {
                    GameObject go = GameObject.Find("KarmaScissorsPanel");
                    if (null != go)
                    {
                        return true;
                    }

                    GameObject prefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/KarmaScissors/KarmaScissorsPanel.prefab");

                    go = GyUtils.Instance.InstantiateGameObject(prefab, GameObject.Find("UICanvas/CharUI"));
                    
                    // The button's flag is true only for 5520001; 5520000 shares the panel with
                    // the flag false.
                    go.transform.Find("KarmaScissorsBtOk").gameObject.AddComponent<KarmaScissorsBtOk>().is_5520001 = 5520001 == itemId;
                
                    RectTransform rt = go.transform as RectTransform;

                    if (Application.isMobilePlatform || Application.isEditor)
                    {
                        GameObject tck = GameObject.Find("TCK");
                        
                        rt.SetParent(tck.transform.Find("_TCKCanvas"));

                        rt.position = Vector3.zero;
                        
                        rt.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                    }

                    return true;
                }
            }

            // Any other id returns false, and DoubleClick continues down its chain.
            return false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // realtimeSinceStartup ignores Time.timeScale, so the window keeps working while the
            // game is paused or slowed.
            secondClicked = Time.realtimeSinceStartup;
            
            // Example: first press at 10.0, second at 10.3; 0.3 < 0.5, so DoubleClick fires. A
            // press at 10.6 instead opens a new window.
            if (secondClicked - firstClicked < interval)
            {
                doubleClick.Invoke();
            }
            else
            {
                // firstClicked changes only here, so a third press still within 0.5 s of the first
                // press also counts as a double click.
                firstClicked = secondClicked;
                coroutine = GyUtils.Instance.StartDelayExecute(() =>
                {
                    singleClick.Invoke();
                }, interval);
            }
        }
    }
}
