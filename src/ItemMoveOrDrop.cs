/*
 * Finishes a drag started by ItemClick. It sits on the semi-transparent copy and acts when that
 * copy is pressed, reading the item id and slot from the FollowMouseMove placed beside it. Every
 * press first destroys all objects tagged DraggingItem, then picks one outcome from what lies
 * under the pointer, checked in a fixed order. Over an inventory grid box the item moves to that
 * slot. Otherwise it may fill the ItemProtectorPanel or KarmaScissorsPanel, a quick key or a pet
 * potion slot; be applied to an equipped item; be refused while certain panels are open; or be
 * dropped. Every server request is a DataOutputStream sent over WebSocketChannelClient.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    /// <summary>
    /// Added by ItemClick.SingleClick together with FollowMouseMove on the same object, so Start
    /// always finds that component.
    /// </summary>
    class ItemMoveOrDrop : MonoBehaviour, IPointerDownHandler
    {
        private GameObject me;

        private FollowMouseMove followMouseMove;

        void Start()
        {
            me = gameObject;
            
            followMouseMove = me.GetComponent<FollowMouseMove>();
        }
        
        public void OnPointerDown(PointerEventData eventData)
        {
            // One stream serves whichever message is sent. In the quantity prompt, the header is
            // written before the dialog opens and the quantity is appended later inside the
            // callback.
            DataOutputStream dos = new DataOutputStream();

            int itemId = followMouseMove.id;
            byte typeId = GyUtils.Instance.GetItemTypeId(itemId);
            short position = followMouseMove.position;

            // Every copy, this one included, is removed before any branch runs, so the ghost
            // disappears whatever the outcome, even when nothing is sent.
            foreach (GameObject draggingItem in GameObject.FindGameObjectsWithTag("DraggingItem"))
            {
                Destroy(draggingItem);
            }

            // A grid box under the press means a move within the inventory; everything else falls
            // into the long chain below.
            RectTransform inventoryGridBoxClickRT = GyUtils.Instance.GetClickRectTransformByTagName("InventoryGridBox");

            if (null == inventoryGridBoxClickRT)
            {
                if (null != GyUtils.Instance.GetClickRectTransformByName("CharItemsPanel"))
                {
                    // 物品栏打开的时候不能丢弃
                    return ;
                }
            
                RectTransform itemProtectorClickRT = GyUtils.Instance.GetClickRectTransformByName("ItemProtectorPanel");
                
                if (null != itemProtectorClickRT)
                {
                    // A missing item only raises an alert showing the id and slot; the panel stays
                    // unchanged.
                    IItem itemsBean = GyUtils.Instance.GetInventoryItem(typeId, position);

                    if (null == itemsBean)
                    {
                        string format = string.Format("物品不存在, itemId = {0} position = {1}", itemId, position);
                        format = GyUtils.S2T(format);
                        GyUtils.Instance.AlertBlueOK(format);
                        
                        return ;
                    }
                    
                    // Fills the panel's ItemProtectorImage child with the item's icon and detail,
                    // then sets it to full white.
                    Image itemIconImage = itemProtectorClickRT.Find("ItemProtectorImage").GetComponent<Image>();
                    GyUtils.ShowIcon(itemIconImage.gameObject, itemId, 1);
                    GyUtils.ShowEquipOrItemDetail(itemIconImage.gameObject, itemsBean);
                    itemIconImage.color = Color.white;

                    return ;
                }

                RectTransform karmaScissorsClickRT = GyUtils.Instance.GetClickRectTransformByName("KarmaScissorsPanel");

                if (null != karmaScissorsClickRT)
                {
                    IItem itemsBean = GyUtils.Instance.GetInventoryItem(typeId, position);

                    if (null == itemsBean)
                    {
                        string format = string.Format("物品不存在, itemId = {0} position = {1}", itemId, position);
                        format = GyUtils.S2T(format);
                        GyUtils.Instance.AlertBlueOK(format);

                        return;
                    }

                    // Same as the protector branch, but the target is the child named Icon.
                    Image itemIconImage = karmaScissorsClickRT.Find("Icon").GetComponent<Image>();
                    GyUtils.ShowIcon(itemIconImage.gameObject, itemId, 1);
                    GyUtils.ShowEquipOrItemDetail(itemIconImage.gameObject, itemsBean);
                    itemIconImage.color = Color.white;

                    return ;
                }


                // The mobile quick-key handler is tried first, then the desktop one. Each returns
                // true when it has taken the item.
                if (GlobalClickHandler.ItemMoveToQuickKeyMobile(itemId))
                {
                    return ;
                }


                if (GlobalClickHandler.ItemMoveToQuickKey(itemId))
                {
                    return ;
                }


                // The pet methods return true as soon as their slot is under the press and the
                // item is a consumable, before the potion check completes.
                if (PetAutoRecoverHpSetting(itemId))
                {
                    return ;
                }

                if (PetAutoRecoverMpSetting(itemId))
                {
                    return ;
                }

                // The equipped slot under the press, if any, is shared by the scroll and 5570000
                // branches.
                RectTransform equippedRT = GyUtils.Instance.GetClickRectTransformByTagName("EquippedBox");

                if (GyUtils.IsEquipScroll(itemId) && null != equippedRT)
                {
                    int scrollId = itemId;
                    short scrollPosition = position;
                    short equipPosition = equippedRT.GetComponent<PeltaRen.ShowEquipDetail>().position;
                    // Positions below -60 are shifted up by 60; for example -65 becomes -5, while
                    // -60 itself stays unchanged.
                    if (equipPosition < - 60)
                    {
                        equipPosition += 60;
                    }

                    // No equip at the adjusted position means nothing is sent.
                    ItemEquipBean itemEquipBean = GyUtils.Instance.GetInventoryEquipByPosition(equipPosition);

                    if (null == itemEquipBean)
                    {
                        return;
                    }
                    
                    // Layout: command, scroll item id as int, scroll slot, equip slot.
                    dos.WriteShort(ChannelCommandConstants.USE_EQUIP_SCROLL);
                    dos.WriteInt(scrollId);
                    dos.WriteShort(scrollPosition);
                    dos.WriteShort(equipPosition);
                        
                    WebSocketChannelClient.Send(dos.ToByteArray());

                    return ;
                }

                // Item 5570000 on an equipped slot sends USE_GOLD_HAMMER with only the adjusted
                // equip position.
                if (5570000 == itemId && null != equippedRT)
                {
                    short equipPosition = equippedRT.GetComponent<PeltaRen.ShowEquipDetail>().position;
                    if (equipPosition < - 60)
                    {
                        equipPosition += 60;
                    }

                    ItemEquipBean itemEquipBean = GyUtils.Instance.GetInventoryEquipByPosition(equipPosition);

                    if (null == itemEquipBean)
                    {
                        return;
                    }
                    
                    dos.WriteShort(ChannelCommandConstants.USE_GOLD_HAMMER);
                    dos.WriteShort(equipPosition);
                        
                    WebSocketChannelClient.Send(dos.ToByteArray());
                    
                    return ;
                }

                RectTransform charEquippedRT = GyUtils.Instance.GetClickRectTransformByName("CharEquippedPanel");

                // While CharEquippedPanel is under the press, the item is never dropped. One of
                // three messages is chosen by whether it is an equip, an equip scroll or anything
                // else.
                if (null != charEquippedRT)
                {
                    if (GyUtils.Instance.IsEquip(itemId))
                    {
                        GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请双击穿戴装备"));                
                        return ;
                    }
                    if (GyUtils.IsEquipScroll(itemId))
                    {
                        GyUtils.Instance.AlertBlueOK(GyUtils.S2T("砸卷请点击在装备上"));
                        return ;
                    }
                    GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请关闭装备栏再操作"));
                    return ;
                }

                // Reached only when no earlier target matched; everything from here on is the drop
                // path.
                Destroy(me);

                // Cash and cash-shop items are refused here, before any drop message is sent.
                if (GyUtils.Instance.IsCash(itemId) || GyUtils.Instance.IsCashShopItem(itemId))
                {
                    GyUtils.Instance.AlertBlueOK(GyUtils.S2T("无法丢弃商城道具"));

                    return ;
                }

                IItem itemsBean0 = GyUtils.Instance.GetInventoryItem(typeId, position);
                
                // The stack size is both the default in the quantity prompt and its upper bound.
                int maxNumber = itemsBean0.GetQuantity();
                
                dos.WriteShort(ChannelCommandConstants.DROP_ITEM);
                dos.WriteUTF(itemsBean0.GetUid());
                    
                // Darts, equips, installs, bullets and arrows skip the prompt and are always
                // dropped with quantity 1.
                if (GyUtils.IsDart(itemId) || GyUtils.Instance.IsEquip(itemId) || GyUtils.Instance.IsInstall(itemId) || GyUtils.IsBullet(itemId) || GyUtils.IsArrow(itemId))
                {
                    dos.WriteShort(1);
                    dos.WriteLong(GyUtils.GetServerOnOpenTime());
                    WebSocketChannelClient.Send(dos.ToByteArray());

                    return ;
                }

                GyUtils.Instance.AlertBlueInput(GyUtils.S2T("请输入丢弃数量"), delegate (string input) {
                    int q;
                    if (int.TryParse(input, out q))
                    {
                        // Negative input is turned positive. For example, with a stack of 5, "-3"
                        // sends 3, "7" is refused, and "0" passes both checks and is sent as 0.
                        q = Mathf.Abs(q);

                        if (q > maxNumber)
                        {
                            GyUtils.Instance.AlertBlueOK(GyUtils.S2T("不能超过选中物品的数量"));
                            
                            return ;
                        }
                        
                        dos.WriteShort(q);
                        dos.WriteLong(GyUtils.GetServerOnOpenTime());
                        WebSocketChannelClient.Send(dos.ToByteArray());
                        
                        return ;
                    }
                    
                    // Non-numeric input only shows an alert; nothing is sent.
                    GyUtils.Instance.AlertBlueOK(GyUtils.S2T("只能是数字"));
                }, null, maxNumber.ToString());

                return ;
            }

            GyUtils.Instance.PlayResourceAudio("UI/DragEnd");
            
            // Sibling indices are zero-based while slots here are one-based; the fourth box (index
            // 3) is slot 4.
            int x = inventoryGridBoxClickRT.GetSiblingIndex() + 1;

            // Dropping onto the item's own slot sends nothing.
            if (position == x)
            {
                return;
            }

            dos.WriteShort(ChannelCommandConstants.ITEM_MOVE);

            // The move branch looks the item up by its id and slot.
            IItem movedItem = GyUtils.Instance.GetInventoryItem(itemId, position);
                    
            dos.WriteUTF(movedItem.GetUid());
            dos.WriteShort((short) x);
            dos.WriteLong(GyUtils.GetServerOnOpenTime());
            
            WebSocketChannelClient.Send(dos.ToByteArray());
        }

        /// <summary>
        /// 宠物HP自动使用药水的设置
        /// </summary>
        bool PetAutoRecoverHpSetting(int itemId)
        {
            // Applies only when the pet HP slot is under the press; otherwise false lets the chain
            // continue.
            RectTransform petEquippedHpRT = GyUtils.Instance.GetClickRectTransformByName("PetEquippedHp");
            if (null == petEquippedHpRT)
            {
                return false;
            }
            // Non-consumables also return false, so they can still reach the equip and drop
            // branches.
            if (!GyUtils.Instance.IsConsume(itemId))
            {
                return false;
            }
            // The potion check runs in a callback, and the method returns true right away, so the
            // press is treated as handled even if the item turns out to have no hp spec.
            GyUtils.Instance.GetWzItemRootById(itemId, delegate (JSONObject root) {
                JSONObject spec = root["spec"];
                if (null == spec)
                {
                    GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请放入药水"));

                    return ;
                }
                JSONObject hp = spec["hp"];
                if (null == hp)
                {
                    GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请放入HP药水"));

                    return ;
                }
                // 50 is used as the prompt default when the INI file holds no saved percent.
                int defaultPercent = 50;
                IniFile.ReadOrWrite(delegate (INIParser ini) {
                    defaultPercent = ini.ReadValue("Pet", "PetEquippedHpPercent", defaultPercent);
                });
                GyUtils.Instance.AlertBlueInput(GyUtils.S2T("请输入HP百分比, 只能是1-99之间的数"), delegate (string content) {
                    int percent;
                    if (int.TryParse(content, out percent))
                    {
                        // Only 1 to 99 inclusive is accepted; 0 or 100 triggers an alert and
                        // nothing is saved.
                        if (percent < 1 || percent > 99)
                        {
                            GyUtils.Instance.AlertBlueOK(GyUtils.S2T("只能是1-99之间的数"));
                            
                            return ;
                        }
                        
                        // Percent and item id are saved together under the Pet section; the same
                        // keys are read back for the next prompt's default.
                        IniFile.ReadOrWrite(delegate (INIParser ini) {
                            ini.WriteValue("Pet", "PetEquippedHpPercent", percent);
                            ini.WriteValue("Pet", "PetEquippedHpItemId", itemId);
                        });

                        // Clears the slot first, so it only ever shows the latest potion's icon.
                        GyUtils.Instance.DeleteAllChildren(petEquippedHpRT);

                        GameObject go = GyUtils.Instance.LoadImageNode(petEquippedHpRT);
                        GyUtils.Instance.RectTransformCenter(go);
                        Image image = go.GetComponent<Image>();
                        // The icon does not take pointer hits, so presses still land on the slot
                        // itself.
                        image.raycastTarget = false;
                        
                        string path = GyUtils.GetImagePath(itemId);
                        GyUtils.Instance.GetImage(path, delegate (Sprite sprite) {
                            // The sprite loads asynchronously; if the Image has been destroyed in
                            // the meantime, the result is dropped.
                            if (null == image)
                            {
                                return ;
                            }

                            image.sprite = sprite;
                            image.SetNativeSize();
                        });
                        
                        GyUtils.Instance.AlertBlueOK(GyUtils.S2T("设置成功, 重新放出宠物后生效"));
                        
                        return ;
                    }
                    
                    GyUtils.Instance.AlertBlueOK(GyUtils.S2T("只能输入数字"));
                }, null, defaultPercent.ToString());
            });
            return true;
        }

        /// <summary>
        /// 宠物MP自动使用药水的设置
        /// </summary>
        bool PetAutoRecoverMpSetting(int itemId)
        {
            // Mirrors the HP setting but checks spec["mp"] and uses the PetEquippedMp keys.
            RectTransform petEquippedMpRT = GyUtils.Instance.GetClickRectTransformByName("PetEquippedMp");
            if (null == petEquippedMpRT)
            {
                return false;
            }
            if (!GyUtils.Instance.IsConsume(itemId))
            {
                return false;
            }
            GyUtils.Instance.GetWzItemRootById(itemId, delegate (JSONObject root) {
                JSONObject spec = root["spec"];
                if (null == spec)
                {
                    
                    GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请放入药水"));

                    return;
                }
                JSONObject mp = spec["mp"];
                if (null == mp)
                {
                    GyUtils.Instance.AlertBlueOK(GyUtils.S2T("请放入MP药水"));

                    return ;
                }
                int defaultPercent = 50;
                IniFile.ReadOrWrite(delegate (INIParser ini) {
                    defaultPercent = ini.ReadValue("Pet", "PetEquippedMpPercent", defaultPercent);
                });
                GyUtils.Instance.AlertBlueInput(GyUtils.S2T("请输入MP百分比, 只能是1-99之间的数"), delegate (string content) {
                    // The slot may be destroyed while the prompt is open; in that case the answer
                    // is ignored.
                    if (null == petEquippedMpRT)
                    {
                        return ;
                    }
                    int percent;
                    if (int.TryParse(content, out percent))
                    {
                        if (percent < 1 || percent > 99)
                        {
                            GyUtils.Instance.AlertBlueOK(GyUtils.S2T("只能是1-99之间的数"));
                            
                            return ;
                        }
                        
                        IniFile.ReadOrWrite(delegate (INIParser ini) {
                            ini.WriteValue("Pet", "PetEquippedMpPercent", percent);
                            ini.WriteValue("Pet", "PetEquippedMpItemId", itemId);
                        });
                        
                        GyUtils.Instance.DeleteAllChildren(petEquippedMpRT);

                        GameObject go = GyUtils.Instance.LoadImageNode(petEquippedMpRT);
                        GyUtils.Instance.RectTransformCenter(go);
                        Image image = go.GetComponent<Image>();
                        image.raycastTarget = false;
                        
                        string path = GyUtils.GetImagePath(itemId);
                        GyUtils.Instance.GetImage(path, delegate (Sprite sprite) {
                            if (null == image)
                            {
                                return ;
                            }

                            image.sprite = sprite;
                            image.SetNativeSize();
                        });
                        
                        GyUtils.Instance.AlertBlueOK(GyUtils.S2T("设置成功, 重新放出宠物后生效"));
                        
                        return ;
                    }
                    
                    GyUtils.Instance.AlertBlueOK(GyUtils.S2T("只能输入数字"));
                }, null, defaultPercent.ToString());
            });
            // As with HP, true is returned before the asynchronous potion check has run.
            return true;
        }
    }
}
