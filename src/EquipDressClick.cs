/*
 * Tells single from double presses on an equipment icon and acts on each. A single press either
 * offers the item to an open trading room or starts dragging a half-transparent copy of the icon,
 * and a double press asks the server to equip the item. OnPointerDown records press times: the
 * first press schedules SingleClick after the interval through a delay helper, and a press within
 * that interval fires DoubleClick, which stops that pending call. The ShowEquipDetail component on
 * the same object supplies the item id and inventory position for every request.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PeltaRen;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.Events;


namespace HotFix_Project
{
    class EquipDressClick : MonoBehaviour, IPointerDownHandler
    {
        private UnityEvent singleClick; // 单击
        private UnityEvent doubleClick; // 双击

        private float interval; // 单击和双击的时间间隔
        private float firstClicked; // 第一次点击时间
        private float secondClicked; // 第二次击时间
        /// <summary>
        /// Handle of the delayed single-click call, kept so DoubleClick can cancel it; SingleClick
        /// clears it when it runs.
        /// </summary>
        private Coroutine coroutine;

        private GameObject me;

        private PeltaRen.ShowEquipDetail showEquipDetail;

        private void Start()
        {
            me = this.gameObject;
            singleClick = new UnityEvent();
            doubleClick = new UnityEvent();

            interval = 0.5F;

            showEquipDetail = me.GetComponent<PeltaRen.ShowEquipDetail>();

            singleClick.AddListener(SingleClick);
            doubleClick.AddListener(DoubleClick);
        }

        private void SingleClick()
        {

            // Cleared first because the delayed call has now fired and there is nothing left for
            // DoubleClick to cancel.
            this.coroutine = null;

            if (null == me) { return; }

            GameObject tradingRoomPanelGameObject = GameObject.Find("TradingRoomPanel");
            // While a TradingRoomPanel exists anywhere in the scene, a single press sends
            // TRADE_ITEM_ADD with the item's uid instead of starting a drag.
            if (null != tradingRoomPanelGameObject)
            {
                IItem itemBean = GyUtils.Instance.GetInventoryItem(showEquipDetail.equipId, showEquipDetail.position, null);
                DataOutputStream dataOutput = new DataOutputStream();
                dataOutput.WriteShort(ChannelCommandConstants.TRADE_ITEM_ADD);    // 客户端请求查询商店寄卖系统价格
                dataOutput.WriteUTF(itemBean.GetUid());
                WebSocketChannelClient.Send(dataOutput.ToByteArray());
                return;
            }

            RectTransform draggingRectTransform = GyUtils.Instance.GetClickRectTransformByTagName("DraggingItem");
            // Only one dragged copy may exist at a time, so an object already tagged DraggingItem
            // ends the press here.
            if (null != draggingRectTransform)
            {
                return;
            }

            GyUtils.Instance.PlayResourceAudio("UI/DragStart");


            Image image = me.GetComponent<Image>();

            GameObject canvasGameObject;
            // Mobile and editor builds put the drag copy under a different canvas than desktop
            // builds and later scale it to double size.
            if (Application.isMobilePlatform || Application.isEditor)
            {
                canvasGameObject = GameObject.Find("TCK/_TCKCanvas");
            }
            else
            {
                canvasGameObject = GameObject.Find("UICanvas");
            }


            GameObject itemUI = GyUtils.Instance.LoadImageNode(canvasGameObject);
            RectTransform rectTransform = itemUI.transform as RectTransform;
            rectTransform.anchorMin = new Vector2(0.5F, 0.5F);
            rectTransform.anchorMax = new Vector2(0.5F, 0.5F);
            rectTransform.pivot = new Vector2(0.5F, 0.5F);


            itemUI.name = "DraggingItem"; // 打标签, 避免拖拽两次
            itemUI.tag = "DraggingItem";

            Image itemUIImage = itemUI.GetComponent<Image>();
            itemUIImage.sprite = image.sprite;
            itemUIImage.color = new Color(1, 1, 1, 0.5F);
            itemUIImage.SetNativeSize();

            if (Application.isMobilePlatform || Application.isEditor)
            {
                itemUI.transform.localScale = new Vector3(2F, 2F, 2F);
            }

            FollowMouseMove followMouseMove = itemUI.AddComponent<FollowMouseMove>();
            Vector3 originalPosition = me.transform.position;
            if (Application.isMobilePlatform || Application.isEditor)
            {
                // On mobile and editor builds the start position handed to FollowMouseMove has its
                // z set to 0.
                originalPosition.z = 0;
            }
            followMouseMove.originalPosition = originalPosition;


            followMouseMove.originalPosition = originalPosition;

            // The item id and inventory position travel with the copy so the components added to
            // it can tell which inventory item is being moved.
            followMouseMove.id = showEquipDetail.equipId;
            followMouseMove.position = showEquipDetail.position;

            itemUI.AddComponent<ItemMoveOrDrop>();

        }

        private void DoubleClick()
        {
            // Cancels the pending single-click call so a double press does not also start a drag
            // or a trading offer.
            if (null != coroutine)
            {
                GyUtils.Instance.StopCoroutine(coroutine);
            }

            // No equip request is sent when there is no own player, the player's hp is 0 or below,
            // or the character is attacking.
            CharacterBean characterBean = GyUtils.Instance.FindMyPlayerData();
            if (null == characterBean)
            {
                return;
            }

            if (characterBean.characterStatsBean.hp <= 0)
            {
                return;
            }

            PeltaRen.CharacterLoader characterLoader = characterBean.GetComponent<PeltaRen.CharacterLoader>();
            if (characterLoader.isAttacking)
            {
                return;
            }

            // While buff 1004 is active, a double press only calls CancelSkillBuffIcon(1004) and
            // equips nothing.
            if (GyUtils.Instance.HaveBuff(characterBean, 1004))
            {
                GyUtils.CancelSkillBuffIcon(1004);
                return;
            }

            if (!GlobalClickHandler.CheckEquipRequire(showEquipDetail.equipId, showEquipDetail.position))
            {
                return;
            }

            string _equipType = GyUtils.Instance.GetEquipType(showEquipDetail.equipId);
            bool isCashShopItem = GyUtils.Instance.IsCashShopItem(showEquipDetail.equipId);


            // Weapons get extra checks: a cash-shop weapon must have data matching the held
            // weapon's subtype, and a normal weapon is refused while item 1 is found at inventory
            // position -71.
            if ("Weapon" == _equipType)
            {
                if (isCashShopItem)
                {
                    // Ids are zero-padded to eight digits to form the data path; for example, id
                    // 1702000 becomes "01702000" and loads /Character/Weapon/01702000.img.xml.
                    string id = showEquipDetail.equipId.ToString().PadLeft(8, '0');
                    GyUtils.Instance.GetJSON("/Character/Weapon/" + id + ".img.xml", delegate (JSONObject weaponRoot)
                    {
                        if (null == characterBean)
                        {
                            return;
                        }

                        // The lookup key is the held weapon's equip type id minus 100; for
                        // example, a type id of 130 looks up key "30".
                        int subType = GyUtils.GetEquipTypeId(characterLoader.weapon) - 100;

                        JSONObject weaponInfo = weaponRoot[subType.ToString()];
                        // The request goes out if the subtype key exists or
                        // IsHighVersionCashWeapon accepts the item; if neither holds, an alert is
                        // shown instead.
                        if (null == weaponInfo && !GyUtils.IsHighVersionCashWeapon(showEquipDetail.equipId, weaponRoot))
                        {
                            // 装备类型不符, 无法穿戴
                            GyUtils.Instance.AlertBlueOK(GyUtils.S2T("装备类型不符, 无法穿戴"));
                            return;
                        }

                        // Runs inside the JSON callback, so the request is sent only after the
                        // weapon data has loaded.
                        SendEquipDressData();
                    }, true);

                }
                else
                {
                    IItem commonWeaponItem = GyUtils.Instance.GetInventoryItem(1, -71, null);
                    if (commonWeaponItem != null)
                    {
                        GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请先卸下现金武器再穿戴普通武器"));
                        return;
                    }

                    SendEquipDressData();
                }

            }
            else
            {
                SendEquipDressData();
            }
        }

        private void SendEquipDressData()
        {
            // Looks the item up again by id and position so its uid can be sent, followed by the
            // value from GetServerOnOpenTime.
            IItem itemBean = GyUtils.Instance.GetInventoryItem(showEquipDetail.equipId, showEquipDetail.position, null);
            DataOutputStream dataOutput = new DataOutputStream();
            dataOutput.WriteShort(ChannelCommandConstants.EQUIP_DRESS);
            dataOutput.WriteUTF(itemBean.GetUid());
            dataOutput.WriteLong(GyUtils.GetServerOnOpenTime());
            WebSocketChannelClient.Send(dataOutput.ToByteArray());
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Uses the realtime clock, so press timing is not affected by Time.timeScale.
            secondClicked = Time.realtimeSinceStartup;

            // With an interval of 0.5, presses at 10.0 and 10.3 differ by 0.3 and fire
            // doubleClick; firstClicked is not updated then, so a press at 10.4 also counts as a
            // double, while one at 10.6 becomes a new first press.
            if (secondClicked - firstClicked < interval)
            {
                doubleClick.Invoke();

            }
            else
            {
                firstClicked = secondClicked;
                // The single action is deferred by the interval so that a following press can
                // cancel it.
                coroutine = GyUtils.Instance.StartDelayExecute(delegate ()
                {
                    singleClick.Invoke();
                }, interval);



            }


        }
    }
}
