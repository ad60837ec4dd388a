/*
 * Routes left-button presses to click-to-pick, click-to-drop drags for skill icons, quick-key
 * slots, key templates and equipped gear, and falls back to NPC double-click handling. Update
 * tries each drag handler in a fixed order and stops at the first that reports the press as
 * consumed. On pickup each handler creates a half-transparent icon carrying a FollowMouseMove
 * component, and on drop it reads the source back from that component. The instance handlers share
 * one prevClickTime field, so a pickup also restarts the NPC double-click window. Finished desktop
 * actions are written to a DataOutputStream and sent through WebSocketChannelClient, while mobile
 * quick keys are saved locally per character after a 0.5 second delay.
 */
namespace HotFix_Project {
    using System ;
    using System.Collections.Generic ;
    using UnityEngine ;
    using UnityEngine.UI ;
    using CodeStage.AntiCheat.ObscuredTypes ;
    using PeltaRen ;
    using TouchControlsKit ;

    public class GlobalClickHandler : MonoBehaviour
    {
        /// <summary>
        /// Seconds that must pass between a pickup and its drop; for NPCs, two clicks closer than
        /// this count as a double click. Example: pickup at 10.0 s and drop at 10.2 s gives 0.2
        /// &lt; 0.3, so the drop is refused with a red chat warning and the drag stays active.
        /// </summary>
        const float dbClickIntervalTime = 0.3f ;
        /// <summary>
        /// Time of the last pickup or single NPC click, written by every instance handler. NpcClick
        /// sets it to -1 after opening an NPC, so the next click cannot pair with it, since
        /// Time.time - (-1) is at least 1.
        /// </summary>
        float prevClickTime ;
        
        /// <summary>
        /// One flag per drag kind marks that its icon is in flight. Each drop branch runs only when
        /// its own flag is set, which is how the three handlers that all use the "DraggingItem" tag
        /// tell their drags apart.
        /// </summary>
        bool isMoveSkillIconToQuickKey = false ;
        bool isMoveQuickKey = false ;
        bool isReuseQuickKey = false ;
        bool isItemMoveOrDrop = false ;
        bool isEquippedUndress = false ;

        void Update ()
        {
            // Drags are click to pick up and click again to drop, so both phases of the skill and
            // quick-key drags arrive here on presses. The || chain short-circuits: an active skill
            // drag gets the drop before ReuseQuickKey or MoveQuickKey can see it.
            if (Input.GetMouseButtonDown (0)) {
                if (MoveSkillIconToQuickKey () || ReuseQuickKey () || MoveQuickKey () || EquippedUndress ()) {
                    return ;
                }
                // Reached only when no drag handler returned true for this press.
                NpcClick () ;
            } else if (Input.GetMouseButtonUp (0)) {
                // EquippedUndress also runs on release. Its drop branch checks only for a
                // "DraggingEquipped" hit and not its flag, so it can finish a gear drag when the
                // button comes up.
                EquippedUndress () ;
            }
        }

        /// <summary>
        /// Drags a skill icon into a quick-key slot: one press creates the drag icon and a later
        /// press places it. Returning false leaves the press to the other handlers.
        /// </summary>
        bool MoveSkillIconToQuickKey()
        {
            // Both hits are looked up before any branch is taken; the drop branch below reads the
            // drag icon found here.
            var skillImage = GyUtils.Instance.GetClickRectTransformByTagName ("SkillIcon", false) ;
            var itemImage  = GyUtils.Instance.GetClickRectTransformByTagName ("DraggingItem", false) ;
            // Pickup requires a skill icon with a sprite under the cursor, no drag icon there
            // already, and no skill or item drag in progress.
            if (null != skillImage && null != skillImage.GetComponent<Image> ().sprite && null == itemImage && !isMoveSkillIconToQuickKey && !isItemMoveOrDrop) {
                isMoveSkillIconToQuickKey = true ;
                
                prevClickTime = Time.time ;
                GyUtils.Instance.PlayResourceAudio ("UI/DragStart") ;
                
                var skillImageComponent = skillImage.GetComponent<Image> () ;
                // The drag icon is a 32x32 image under UICanvas, centred on its own pivot and
                // tinted to half alpha. On mobile and in the editor it is scaled by 2, so it spans
                // 64x64 units.
                var imageGameObject     = GyUtils.Instance.LoadImageNode (GameObject.Find ("UICanvas")) ;
                var rTransform          = imageGameObject.transform as RectTransform ;
                rTransform.sizeDelta    = new Vector2 (32, 32) ;
                rTransform.anchorMin    = new Vector2 (0.5f,  0.5f) ;
                rTransform.anchorMax    = new Vector2 (0.5f,  0.5f) ;
                rTransform.pivot        = new Vector2 (0.5f,  0.5f) ;
                imageGameObject.name    = "DraggingItem" ;
                imageGameObject.tag     = "DraggingItem" ;
                var imageComponent      = imageGameObject.GetComponent<Image> () ;
                imageComponent.sprite   = skillImageComponent.sprite ;
                imageComponent.color    = new Color (1.0f,  1.0f,  1.0f,  0.5f) ;
                if (Application.isMobilePlatform || Application.isEditor) {
                    imageGameObject.transform.localScale = new Vector3 (2,  2,  2) ;
                }
                
                // FollowMouseMove keeps the source transform and its position. The drop branch
                // reads originalGameObject back from this component.
                var followMouseMove                     = imageGameObject.AddComponent<FollowMouseMove> () ;
                followMouseMove.originalGameObject      = skillImage ;
                followMouseMove.originalPosition        = skillImage.position ;
                
                return true ;
            } else if (null != itemImage && isMoveSkillIconToQuickKey) {
                // A drop that comes too soon returns true without clearing the flag, so the icon
                // keeps following and a later press can still drop it.
                if (Time.time - prevClickTime < dbClickIntervalTime) {
                    GyUtils.Instance.PushChatBoxMessage (GyUtils.S2T ("操作太快"), Color.red) ;
                    return true ;
                }
                isMoveSkillIconToQuickKey = false ;

                byte[] dataBytes ;
                var stream = new DataOutputStream () ;
                // The source is read from the drag icon before every "DraggingItem" object is
                // destroyed below.
                var originalGameObject = ((FollowMouseMove)itemImage.GetComponent<FollowMouseMove> ()).originalGameObject ;

                // All drag icons are removed before the target checks, so every exit below ends
                // the drag, including a miss that returns false.
                foreach (GameObject draggingItem in GameObject.FindGameObjectsWithTag ("DraggingItem")) {
                    Destroy (draggingItem) ;
                }
                // 移动技能到移动端的快捷键
                if (MoveSkillIconToQuickKeyMobile (itemImage)) {
                    return true ;
                }
                var quickKey = GyUtils.Instance.GetClickRectTransformByTagName ("QuickKey", false) ;
                // Missing the desktop quick keys cancels the drag and returns false, so Update
                // goes on to try the remaining handlers with the same press.
                if (null == quickKey) {
                    return false ;
                }
                var quickKeyComponent = quickKey.GetComponent<Image> () ;
                // An occupied slot is cleared first through RemoveQuickKey. The cache is read with
                // the indexer, so every slot that shows a sprite is expected to have an entry in
                // KeyBoardCache.
                if (null != quickKeyComponent.sprite) {
                    var currentKeyboardBean = GlobalCache.KeyBoardCache[quickKey.name] ;
                    RemoveQuickKey (quickKey, currentKeyboardBean) ;
                }
                var skillItem = originalGameObject.GetComponentInParent<PeltaRen.SkillItem> () ;
                // keyType 2 marks a skill, matching the switch in ShowQuickKeyMobileIcon;
                // keyContent holds the skill id as decimal text.
                var keyboardBean = new KeyboardBean () {
                    systemKeyName = quickKey.name,
                    keyContent    = ((PeltaRen.SkillItem)skillItem).skillId.ToString (),
                    keyType       = 2
                } ;
                
                // The receiver parses the fields in this order: command 111, slot name, source
                // object name, content, type as a signed byte, then the slot name again.
                // MoveQuickKey and ItemMoveToQuickKey write the same layout.
                stream.WriteShort (111) ;
                stream.WriteUTF (keyboardBean.systemKeyName) ;
                stream.WriteUTF (originalGameObject.name) ;
                stream.WriteUTF (keyboardBean.keyContent) ;
                stream.WriteSByte (keyboardBean.keyType) ;
                stream.WriteUTF (quickKey.name) ;
                dataBytes = stream.ToByteArray () ;
                WebSocketChannelClient.Send (dataBytes) ;
                
                GyUtils.Instance.PlayResourceAudio ("UI/DragEnd") ;

                return true ;
            }
            return false ;
        }
        
        /// <summary>
        /// Drags an "UnusedQuickKey" template onto a quick-key slot. It uses the same pickup and
        /// drop flow as MoveSkillIconToQuickKey, with isReuseQuickKey as its flag.
        /// </summary>
        bool ReuseQuickKey () {
            var unusedQuickKey = GyUtils.Instance.GetClickRectTransformByTagName ("UnusedQuickKey", false) ;
            var draggingItem   = GyUtils.Instance.GetClickRectTransformByTagName ("DraggingItem", false) ;
            if (null != unusedQuickKey && null != unusedQuickKey.GetComponent<Image> ().sprite && null == draggingItem && !isReuseQuickKey) {
                isReuseQuickKey = true ;
                
                prevClickTime = Time.time ;
                GyUtils.Instance.PlayResourceAudio ("UI/DragStart") ;
                
                var unusedQuickKeyComponent = unusedQuickKey.GetComponent<Image> () ;
                var imageGameObject         = GyUtils.Instance.LoadImageNode (GameObject.Find ("UICanvas")) ;
                var rTransform              = imageGameObject.transform as RectTransform ;
                rTransform.sizeDelta        = new Vector2 (32, 32) ;
                rTransform.anchorMin        = new Vector2 (0.5f,  0.5f) ;
                rTransform.anchorMax        = new Vector2 (0.5f,  0.5f) ;
                rTransform.pivot            = new Vector2 (0.5f,  0.5f) ;
                imageGameObject.name        = "DraggingItem" ;
                imageGameObject.tag         = "DraggingItem" ;
                var imageComponent          = imageGameObject.GetComponent<Image> () ;
                imageComponent.sprite       = unusedQuickKeyComponent.sprite ;
                imageComponent.color        = new Color (1.0f,  1.0f,  1.0f,  0.5f) ;
                if (Application.isMobilePlatform || Application.isEditor) {
                    imageGameObject.transform.localScale = new Vector3 (2,  2,  2) ;
                }
                
                var followMouseMove                = imageGameObject.AddComponent<FollowMouseMove> () ;
                followMouseMove.originalGameObject = unusedQuickKey ;
                followMouseMove.originalPosition   = unusedQuickKey.position ;
                
                return true ;
            } else if (null != draggingItem && isReuseQuickKey) {
                if (Time.time - prevClickTime < dbClickIntervalTime) {
                    GyUtils.Instance.PushChatBoxMessage (GyUtils.S2T ("操作太快"), Color.red) ;
                    return true ;
                }
                isReuseQuickKey = false ;
                
                var stream = new DataOutputStream () ;
                // The source is taken from the drag icon before all "DraggingItem" objects are
                // destroyed.
                var originalGameObject = ((FollowMouseMove)draggingItem.GetComponent<FollowMouseMove> ()).originalGameObject ;

                foreach (GameObject draggingItemObject in GameObject.FindGameObjectsWithTag ("DraggingItem")) {
                    Destroy (draggingItemObject) ;
                }
                // Dropping back on the template it came from only cancels the drag.
                if (unusedQuickKey == originalGameObject) {
                    return true ;
                }
                var quickKey = GyUtils.Instance.GetClickRectTransformByTagName ("QuickKey", false) ;
                if (null == quickKey) {
                    return false ;
                }
                var quickKeyComponent = quickKey.GetComponent<Image> () ;
                if (null != quickKeyComponent.sprite) {
                    var keyboardBean = GlobalCache.KeyBoardCache[quickKey.name] ;
                    RemoveQuickKey (quickKey, keyboardBean) ;
                }
                // The template's binding comes from the static KEYBOARD_BASE table, keyed by the
                // template object's name, not from the per-character KeyBoardCache.
                var currentKeyboardBean = GlobalConstants.KEYBOARD_BASE[originalGameObject.name] ;
                
                // Command 112 carries only the template's system key name and the target slot
                // name.
                stream.WriteShort (112) ;
                stream.WriteUTF (currentKeyboardBean.systemKeyName) ;
                stream.WriteUTF (quickKey.name) ;
                WebSocketChannelClient.Send (stream.ToByteArray ()) ;
                
                GyUtils.Instance.PlayResourceAudio ("UI/DragEnd") ;

                return true ;
            }
            return false ;
        }

        /// <summary>
        /// Moves an existing binding from one quick-key slot to another or, when dropped outside
        /// every slot, clears it.
        /// </summary>
        bool MoveQuickKey ()
        {
            // This pickup lookup passes true, while the drop lookup below passes false.
            var quickKey    = GyUtils.Instance.GetClickRectTransformByTagName ("QuickKey", true) ;
            var draggingItem = GyUtils.Instance.GetClickRectTransformByTagName ("DraggingItem", false) ;
            if (null != quickKey && null != quickKey.GetComponent<Image> ().sprite && null == draggingItem && !isMoveQuickKey) {
                isMoveQuickKey = true ;

                prevClickTime = Time.time ;
                GyUtils.Instance.PlayResourceAudio ("UI/DragStart") ;

                var quickKeyComponent = quickKey.GetComponent<Image> () ;
                var imageGameObject   = GyUtils.Instance.LoadImageNode (GameObject.Find ("UICanvas")) ;
                var rTransform        = imageGameObject.transform as RectTransform ;
                rTransform.sizeDelta    = new Vector2 (32,  32) ;
                rTransform.anchorMin    = new Vector2 (0.5f,  0.5f) ;
                rTransform.anchorMax    = new Vector2 (0.5f,  0.5f) ;
                rTransform.pivot        = new Vector2 (0.5f,  0.5f) ;
                imageGameObject.name    = "DraggingItem" ;
                imageGameObject.tag     = "DraggingItem" ;
                var imageComponent      = imageGameObject.GetComponent<Image> () ;
                imageComponent.sprite   = quickKeyComponent.sprite ;
                imageComponent.color    = new Color (1.0f,  1.0f,  1.0f,  0.5f) ;
                if (Application.isMobilePlatform || Application.isEditor) {
                    imageGameObject.transform.localScale = new Vector3 (2,  2,  2) ;
                }

                var followMouseMove                = imageGameObject.AddComponent<FollowMouseMove> () ;
                followMouseMove.originalGameObject = quickKey ;
                followMouseMove.originalPosition   = quickKey.position ;

                return true ;
            } else if (null != draggingItem && isMoveQuickKey) {
                // The target is looked up again at drop time, because quickKey at the top of the
                // method came from the pickup query.
                quickKey = GyUtils.Instance.GetClickRectTransformByTagName ("QuickKey", false) ;
                if (Time.time - prevClickTime < dbClickIntervalTime) {
                    GyUtils.Instance.PushChatBoxMessage (GyUtils.S2T ("操作太快"), Color.red) ;
                    return true ;
                }
                isMoveQuickKey = false ;
                
                foreach (GameObject draggingItemObject in GameObject.FindGameObjectsWithTag ("DraggingItem")) {
                    Destroy (draggingItemObject) ;
                }
                // 移动移动端快捷键
                if (MoveQuickKeyMobile (draggingItem)) {
                    return true ;
                }
                var stream              = new DataOutputStream () ;
                var followMouseMove     = draggingItem.GetComponent<FollowMouseMove> () ;
                var originalGameObject  = followMouseMove.originalGameObject ;

                // Releasing outside any quick-key slot removes the dragged slot's own binding, so
                // dragging a key off the bar unbinds it.
                if (null == quickKey) {
                    quickKey = followMouseMove.originalGameObject ;
                    var keyboardBean = GlobalCache.KeyBoardCache[quickKey.name] ;
                    RemoveQuickKey (quickKey, keyboardBean) ;
                    return true ;
                }
                // Dropping onto the slot it came from changes nothing.
                if (quickKey == originalGameObject) {
                    return true ;
                }

                var quickKeyComponent = quickKey.GetComponent<Image> () ;
                // An occupied target is cleared first; then the source slot's cached binding is
                // sent for the target slot.
                if (null != quickKeyComponent.sprite) {
                    var keyboardBean = GlobalCache.KeyBoardCache[quickKey.name] ;
                    RemoveQuickKey (quickKey, keyboardBean) ;
                }

                // The system key name, content and type are copied from the source slot's
                // KeyBoardCache entry to the new slot.
                var currentKeyboardBean = GlobalCache.KeyBoardCache[originalGameObject.name] ;
                
                stream.WriteShort (111) ;
                stream.WriteUTF (currentKeyboardBean.systemKeyName) ;
                stream.WriteUTF (originalGameObject.name) ;
                stream.WriteUTF (currentKeyboardBean.keyContent) ;
                stream.WriteSByte (currentKeyboardBean.keyType) ;
                stream.WriteUTF (quickKey.name) ;
                WebSocketChannelClient.Send (stream.ToByteArray ()) ;

                GyUtils.Instance.PlayResourceAudio ("UI/DragEnd") ;
                
                return true ;
            }
            return false ;
        }

        /// <summary>
        /// Places a binding dragged from a desktop slot onto a touch-control slot. It returns false
        /// when no mobile slot was hit or the source has no cached binding, and the caller then
        /// continues with the desktop path.
        /// </summary>
        public static bool MoveQuickKeyMobile (RectTransform draggingItem)
        {
            RectTransform quickKeyMobile = GyUtils.Instance.GetClickRectTransformByTagName ("QuickKeyMobile", false) ;
            if (null == quickKeyMobile) {
                return false ;
            }
            var followMouseMove    = draggingItem.GetComponent<FollowMouseMove> () ;
            var originalGameObject = followMouseMove.originalGameObject ;
            KeyboardBean keyboardBean ;
            // 从字典里获取原始数据
            if (!GlobalCache.KeyBoardCache.TryGetValue (originalGameObject.name, out keyboardBean)) {
                return false ;
            }
            // 赋值新的keyName
            var quickKeyMobileName = quickKeyMobile.name ;
            // The mobile slot name is assigned to the fetched bean before it is shown and stored.
            keyboardBean.keyName   = quickKeyMobileName ;
            ShowQuickKeyMobileIcon (quickKeyMobile, keyboardBean) ;
            // The slot's entry is removed now and re-added only inside the delayed action, so for
            // 0.5 seconds mobileKeyboard has no entry for this slot.
            CharacterLoader.mobileKeyboard.Remove (quickKeyMobileName) ;

            // 组装数据保存到本地
            GyUtils.Instance.StartDelayExecute(() => {
                // After 0.5 s the whole mobileKeyboard map is rebuilt as strings, using each
                // bean's ToString, and saved under "mobileKeyboard" plus the selected character
                // uid, so each character keeps its own layout.
                CharacterLoader.mobileKeyboard [quickKeyMobileName] = keyboardBean ;
                var dict = new  Dictionary<string, string> () ;
                foreach (var entry in CharacterLoader.mobileKeyboard) {
                    dict [entry.Key] = entry.Value.ToString () ;
                }
                GyUtils.SaveCacheDataToLocal ("mobileKeyboard" + GlobalCache.SelectedCharacterUid, dict) ;
            }, 0.5f) ;

            return true ;
        }

        /// <summary>
        /// Works like MoveQuickKeyMobile but builds a new skill binding, keyType 2, from the
        /// SkillItem that owns the dragged icon, and it also plays the drop sound.
        /// </summary>
        public static bool MoveSkillIconToQuickKeyMobile (RectTransform draggingItem)
        {
            RectTransform quickKeyMobile = GyUtils.Instance.GetClickRectTransformByTagName ("QuickKeyMobile", false) ;
            if (null == quickKeyMobile) {
                return false ;
            }
            var followMouseMove    = draggingItem.GetComponent<FollowMouseMove> () ;
            var originalGameObject = followMouseMove.originalGameObject ;

            // The SkillItem is searched from the dragged source upward through its parents, so the
            // icon must sit inside a SkillItem.
            var skillItem = (PeltaRen.SkillItem)originalGameObject.GetComponentInParent<PeltaRen.SkillItem> () ;
            // 赋值新的keyName
            var quickKeyMobileName  = quickKeyMobile.name ;
            var keyboardBean        = new PeltaRen.KeyboardBean () {
                    keyName       = quickKeyMobileName,
                    keyContent    = skillItem.skillId.ToString (),
                    keyType       = 2
                } ;
            ShowQuickKeyMobileIcon (quickKeyMobile, keyboardBean) ;
            CharacterLoader.mobileKeyboard.Remove (quickKeyMobileName) ;

            // 组装数据保存到本地
            GyUtils.Instance.StartDelayExecute(() => {
                CharacterLoader.mobileKeyboard [quickKeyMobileName] = keyboardBean ;
                var dict = new  Dictionary<string, string> () ;
                foreach (var entry in CharacterLoader.mobileKeyboard) {
                    dict [entry.Key] = entry.Value.ToString () ;
                }
                GyUtils.SaveCacheDataToLocal ("mobileKeyboard" + GlobalCache.SelectedCharacterUid, dict) ;

            }, 0.5f) ;

            GyUtils.Instance.PlayResourceAudio ("UI/DragEnd") ;

            return true ;
        }

        /// <summary>
        /// Binds a consumable item, keyType 1, to the touch slot under the cursor. Items whose type
        /// id is not 2 raise an alert and still return true, so the caller treats the drop as
        /// handled.
        /// </summary>
        public static bool ItemMoveToQuickKeyMobile (int itemId)
        {
            RectTransform quickKeyMobile = GyUtils.Instance.GetClickRectTransformByTagName ("QuickKeyMobile", false) ;
            if (null == quickKeyMobile) {
                return false ;
            }
            if (2 != GyUtils.Instance.GetItemTypeId (itemId)) {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T ("只支持消耗物品"), null) ;
                return true ;
            }
            // 赋值新的keyName
            var quickKeyMobileName  = quickKeyMobile.name ;
            var keyboardBean        = new PeltaRen.KeyboardBean () {
                    keyName       = quickKeyMobileName,
                    keyContent    = itemId.ToString (),
                    keyType       = 1
                } ;
            ShowQuickKeyMobileIcon (quickKeyMobile, keyboardBean) ;
            // As in the other mobile paths, the entry is re-added and saved only after the 0.5
            // second delay.
            CharacterLoader.mobileKeyboard.Remove (quickKeyMobileName) ;

            // 组装数据保存到本地
            GyUtils.Instance.StartDelayExecute(() => {
                CharacterLoader.mobileKeyboard [quickKeyMobileName] = keyboardBean ;
                var dict = new  Dictionary<string, string> () ;
                foreach (var entry in CharacterLoader.mobileKeyboard) {
                    dict [entry.Key] = entry.Value.ToString () ;
                }
                GyUtils.SaveCacheDataToLocal ("mobileKeyboard" + GlobalCache.SelectedCharacterUid, dict) ;
            }, 0.5f) ;

            GyUtils.Instance.PlayResourceAudio ("UI/DragEnd") ;

            return true ;
        }

        /// <summary>
        /// Rebuilds a touch slot's visuals from a binding, by keyType: 1 attaches a
        /// ShowConsumeItemIconAndAmount for the item id, 2 loads the skill icon, and any other
        /// value loads a window icon named by keyContent.
        /// </summary>
        public static void ShowQuickKeyMobileIcon (RectTransform quickKeyMobile, KeyboardBean keyboardBean)
        {
            // 先清空资源和图标
            GyUtils.Instance.DeleteAllChildren (quickKeyMobile, true) ;
            // Object.Destroy takes effect at the end of the frame. If the slot already held an
            // item, the old component therefore still exists while case 1 adds the new one.
            UnityEngine.Object.Destroy (quickKeyMobile.gameObject.GetComponent<ShowConsumeItemIconAndAmount> ()) ;

            // 给快捷键设置图片
            switch (keyboardBean.keyType) {
                case 1:
                    // 物品类型
                    var itemId = Int32.Parse (keyboardBean.keyContent) ;
                    var itemData = quickKeyMobile.gameObject.AddComponent<ShowConsumeItemIconAndAmount> () ;
                    itemData.itemId = itemId ;
                    break ;
                case 2:
                    // 技能类型
                    var skillId           = Int32.Parse (keyboardBean.keyContent) ;
                    // Integer division picks the folder: skill id 2001002 gives 200, and the
                    // format builds "/Skill/200/skill.2001002.icon.png". Skill id 1234 gives
                    // folder "000" and file name "skill.0001234.icon.png".
                    var zNumber           = skillId / 10000 ;
                    var skillResourcePath = String.Format ("/Skill/{0:D3}/skill.{1:D7}.icon.png", zNumber, skillId) ;
                    GyUtils.Instance.GetImage (skillResourcePath, ((sprite) => {
                        // Unity's == reports a destroyed object as null, so an image that arrives
                        // after the slot is gone is ignored. The sprite is set on the Image and on
                        // both TCKButton states, so pressing shows the same icon.
                        if (null == quickKeyMobile) {
                            return ;
                        }
                        quickKeyMobile.GetComponent<Image> ().sprite = sprite ;
                        var button           = quickKeyMobile.GetComponent<TCKButton> () ;
                        button.normalSprite  = sprite ;
                        button.pressedSprite = sprite ;
                    })) ;
                    break ;
                default:
                    // 功能类型
                    if (!String.IsNullOrEmpty (keyboardBean.keyContent)) {
                        GyUtils.Instance.GetImage ("/UI" + (GyUtils.isTw ? "_tw" : "") + "/UIWindow/" + keyboardBean.keyContent + ".png", ((sprite) => {
                            if(null == quickKeyMobile) {
                                return ;
                            }
                            quickKeyMobile.GetComponent<Image> ().sprite = sprite ;
                            var button           = quickKeyMobile.GetComponent<TCKButton> () ;
                            button.normalSprite  = sprite ;
                            button.pressedSprite = sprite ;
                        })) ;
                    }
                    break ;
            }
        }

        /// <summary>
        /// Overload that uses the slot object's name as the key name.
        /// </summary>
        public static void RemoveQuickKey (RectTransform quickKey, KeyboardBean keyboardBean) {
            RemoveQuickKey (quickKey.name, keyboardBean) ;
        }

        public static void RemoveQuickKey (string quickKeyName, KeyboardBean keyboardBean)
        {
            // 类型为0的快捷键发送109指令, 其他发送110指令移除快捷键
            if (null != keyboardBean && 0 == keyboardBean.keyType) {
                var stream = new DataOutputStream () ;
                byte[] dataBytes ;
                stream.WriteShort (109) ;
                stream.WriteUTF (keyboardBean.systemKeyName) ;
                stream.WriteUTF (keyboardBean.keyContent) ;
                dataBytes = stream.ToByteArray () ;
                WebSocketChannelClient.Send (dataBytes) ;
            } else {
                var stream = new DataOutputStream () ;
                byte[] dataBytes ;
                stream.WriteShort (110) ;
                stream.WriteUTF (quickKeyName) ;
                dataBytes = stream.ToByteArray () ;
                WebSocketChannelClient.Send (dataBytes) ;
            }
        }

        /// <summary>
        /// Opens an NPC on a double click: the first click on an NPC only records the time, and a
        /// second click within 0.3 s sends a request. Any hit on an NPC returns true; a miss
        /// returns false.
        /// </summary>
        bool NpcClick ()
        {
            var npcs = GyUtils.Instance.GetClickRectTransformByTagName ("Npc", false) ;
            if (null == npcs) {
                return false ;
            }
            if (Time.time - prevClickTime < dbClickIntervalTime) {
                // While openedNpcId is positive, further double clicks only print a cyan chat
                // hint, so no new request is sent until it drops back to zero or below.
                if ((int)NpcHandler.openedNpcId > 0) {
                    GyUtils.Instance.PushChatBoxMessage (GyUtils.S2T ("请不要操作太快, 如果NPC被锁定请输入@jk解锁"), Color.cyan) ;
                    return true ;
                }
                // Resetting to -1 makes the next click a fresh first click. openedNpcId is set
                // before any request goes out.
                prevClickTime   = -1 ;
                var id           = ((PeltaRen.Npc)npcs.GetComponentInParent<PeltaRen.Npc> ()).id ;
                NpcHandler.openedNpcId = id ;
                // An NpcAnimateFrame must exist on an ancestor; its questState and its
                // "QuestClosedBook" child decide which of three requests is sent.
                var npcAnimateFrame = (NpcAnimateFrame)npcs.gameObject.GetComponentInParent<NpcAnimateFrame> () ;
                var questClosedBook = npcAnimateFrame.transform.Find ("QuestClosedBook") ;
                var questState      = npcAnimateFrame.questState ;

                DataOutputStream stream ;
                byte[] dataBytes ;
                // 任务完成选择
                if (null != questState && !GlobalCache.AllQuestState.ContainsKey (questState.questId)) {
                    stream = new DataOutputStream () ;
                    stream.WriteShort (90) ;
                    stream.WriteInt (questState.npcId) ;
                    stream.WriteInt (questState.questId) ;
                    stream.WriteSByte (questState.state) ;
                    stream.WriteLong(GyUtils.GetServerOnOpenTime()) ;
                    dataBytes = stream.ToByteArray () ;
                    WebSocketChannelClient.Send (dataBytes) ;

                    return true ;
                }
                // 任务交付
                if (null != questState && null != questClosedBook) {
                    stream = new DataOutputStream () ;
                    stream.WriteShort (90) ;
                    stream.WriteInt (id) ;
                    stream.WriteInt (questState.questId) ;
                    stream.WriteSByte (questState.state) ;
                    stream.WriteLong(GyUtils.GetServerOnOpenTime()) ;
                    dataBytes = stream.ToByteArray () ;
                    WebSocketChannelClient.Send (dataBytes) ;

                    return true ;
                }
                // 请求NPC数据
                stream = new DataOutputStream () ;
                // With no quest action, command 72 asks for the NPC by id.
                stream.WriteShort (72) ;
                stream.WriteInt (id) ;
                stream.WriteLong(GyUtils.GetServerOnOpenTime()) ;
                dataBytes = stream.ToByteArray () ;
                WebSocketChannelClient.Send (dataBytes) ;

                return true ;
            } else {
                // A single click only starts the double-click window, yet it still returns true.
                prevClickTime = Time.time ;
                return true ;
            }
        }
        
        /// <summary>
        /// Drags gear out of an equipped-slot box into an empty inventory cell. Unlike the other
        /// drags it uses the "DraggingEquipped" tag and SetNativeSize, and Update calls it on both
        /// press and release.
        /// </summary>
        bool EquippedUndress ()
        {
            var equippedBox    = GyUtils.Instance.GetClickRectTransformByTagName ("EquippedBox", false) ;
            var draggingItem   = GyUtils.Instance.GetClickRectTransformByTagName ("DraggingEquipped", false) ;
            // 鼠标按下时并且装备栏有装备
            if (null != equippedBox && ((PeltaRen.ShowEquipDetail)equippedBox.GetComponentInChildren<PeltaRen.ShowEquipDetail> ()).equipId > 0 && null == draggingItem && !isEquippedUndress) {
                isEquippedUndress = true ;

                prevClickTime = Time.time ;
                GyUtils.Instance.PlayResourceAudio ("UI/DragStart") ;

                // The box's last child is taken as the shown equipment; its ShowEquipDetail
                // supplies the id and slot position that are copied into FollowMouseMove.
                var showEquipDetail     = equippedBox.GetChild (equippedBox.childCount - 1) ;
                var childImage          = showEquipDetail.GetComponent<Image> () ;
                var imageGameObject     = GyUtils.Instance.LoadImageNode (GameObject.Find ("UICanvas")) ;
                var rTransform          = imageGameObject.transform as RectTransform ;
                rTransform.anchorMin    = new Vector2 (0.5f,   0.5f) ;
                rTransform.anchorMax    = new Vector2 (0.5f,   0.5f) ;
                rTransform.pivot        = new Vector2 (0.5f,   0.5f) ;
                imageGameObject.name    = "DraggingEquipped" ;
                imageGameObject.tag     = "DraggingEquipped" ;
                var imageComponent      = imageGameObject.GetComponent<Image> () ;
                imageComponent.sprite   = childImage.sprite ;
                imageComponent.color    = new Color (1.0f,  1.0f,  1.0f,  0.5f) ;
                imageComponent.SetNativeSize () ;
                if (Application.isMobilePlatform || Application.isEditor) {
                    imageGameObject.transform.localScale = new Vector3 (2,  2,  2) ;
                }

                var followMouseMove                  = imageGameObject.AddComponent<FollowMouseMove> () ;
                followMouseMove.originalPosition     = showEquipDetail.position ;
                var equipData = showEquipDetail.GetComponent<PeltaRen.ShowEquipDetail> () ;
                followMouseMove.id       = equipData.equipId ;
                followMouseMove.position = equipData.position ;
            
                return true ;
            // 鼠标抬起时
            } else if (null != draggingItem) {
                // This branch does not check isEquippedUndress, so any hit on a "DraggingEquipped"
                // object ends the drag here.
                isEquippedUndress = false ;
                var dataStream     = new DataOutputStream () ;
                var followMouseMove = draggingItem.GetComponent<FollowMouseMove> () ;

                // The id and position are read from FollowMouseMove before the drag objects are
                // destroyed below.
                int equipId   = followMouseMove.id ;
                GyUtils.Instance.GetItemTypeId (equipId) ;
                short position  = followMouseMove.position ;

                foreach (GameObject draggingItemObject in GameObject.FindGameObjectsWithTag ("DraggingEquipped")) {
                    Destroy (draggingItemObject) ;
                }
                var invenotryItemBox = GyUtils.Instance.GetClickRectTransformByTagName ("InventoryGridBox", false) ;
                // 如果没有背包格子点击
                if (null == invenotryItemBox) {
                    // Releasing outside the inventory grid only discards the drag icon, with no
                    // sound.
                    return true ;
                }
                
                // The drop sound plays once a grid cell is hit, even if a check below then cancels
                // the move.
                GyUtils.Instance.PlayResourceAudio ("UI/DragEnd") ;

                // Inventory positions are 1-based sibling indexes: the first grid cell, at index
                // 0, is position 1.
                var inventoryPosition = invenotryItemBox.GetSiblingIndex () + 1 ;
                // The move is skipped when the target equals the equip's own position, when the
                // cell already has a child, or when the items panel is not on the "Equip" page.
                if (position == inventoryPosition) {
                    return true ;
                }
                if (invenotryItemBox.childCount > 0) {
                    return true ;
                }
                if (PeltaRen.ChangeItemsPanelContent.CurrentPage != "Equip") {
                    return true ;
                }

                // Command 68 sends the inventory uid found for the equip id and its old position,
                // then the target position as a short.
                var inventoryData = GyUtils.Instance.GetInventoryItem (equipId, position, null) ;
                var uid = inventoryData.GetUid () ;
                dataStream.WriteShort (68) ;
                dataStream.WriteUTF (uid) ;
                dataStream.WriteShort ((short)inventoryPosition) ;
                dataStream.WriteLong(GyUtils.GetServerOnOpenTime()) ;

                WebSocketChannelClient.Send (dataStream.ToByteArray ()) ;
                return true ;
            }
            return false ;
        }

        /// <summary>
        /// Desktop counterpart of ItemMoveToQuickKeyMobile. Only item type 2 is accepted and an
        /// occupied slot is cleared first. Command 111 is then sent with keyType 1 in the skill
        /// layout, with the slot name in the source-name field. It returns false when no quick key
        /// was hit.
        /// </summary>
        public static bool ItemMoveToQuickKey (int itemId)
        {
            var quickKey = GyUtils.Instance.GetClickRectTransformByTagName ("QuickKey", false) ;
            if (null == quickKey) {
                return false ;
            }
            if (2 != GyUtils.Instance.GetItemTypeId (itemId)) {
                GyUtils.Instance.AlertBlueOK (GyUtils.S2T ("只支持消耗物品."), null) ;
                return true ;
            }
            
            // 移除原有的物品信息
            var quickKeyComponent = quickKey.GetComponent<Image> () ;
            if (null != quickKeyComponent.sprite) {
                var keyboardBean = GlobalCache.KeyBoardCache[quickKey.name] ;
                RemoveQuickKey (quickKey, keyboardBean) ;
            }
            var keyboardBeanItem = new KeyboardBean () {
                systemKeyName = quickKey.name,
                keyContent    = itemId.ToString (),
                keyType       = 1
            } ;
            
            var stream = new DataOutputStream () ;
            stream.WriteShort (111) ;
            stream.WriteUTF (keyboardBeanItem.systemKeyName) ;
            stream.WriteUTF (quickKey.name) ;
            stream.WriteUTF (keyboardBeanItem.keyContent) ;
            stream.WriteSByte (keyboardBeanItem.keyType) ;
            stream.WriteUTF (quickKey.name) ;
            WebSocketChannelClient.Send (stream.ToByteArray ()) ;

            GyUtils.Instance.PlayResourceAudio ("UI/DragEnd") ;
            return true ;
        }
        
        // 双击物品执行事件
        void DoubleClick (int itemId, short position) {
            // Nothing happens without a player record or when its hp is 0 or below.
            var characterBean = GyUtils.Instance.FindMyPlayerData () ;
            if (null == characterBean) {
                return ;
            }
            if (characterBean.characterStatsBean.hp <= 0) {
                return ;
            }
            DataOutputStream stream = new DataOutputStream () ;
            // Equipment is worn with command 69 only after CheckEquipRequire passes and while the
            // character is not attacking; any other item goes to UseItem.
            if (GyUtils.Instance.IsEquip (itemId)) {
                // 校验装备
                if (!CheckEquipRequire (itemId, position)) {
                    return ;
                }
                // 角色正在攻击时不穿戴装备
                if (characterBean.GetComponent<PeltaRen.CharacterLoader> ().isAttacking) {
                    return ;
                }
                var inventory = GyUtils.Instance.GetInventoryItem(itemId, position, null);
                stream.WriteShort (69) ;
                stream.WriteUTF (inventory.GetUid ()) ;
                stream.WriteLong(GyUtils.GetServerOnOpenTime()) ;
                WebSocketChannelClient.Send (stream.ToByteArray ()) ;
                
            } else {
                // 使用消耗品
                GyUtils.Instance.UseItem (itemId, position) ;
            }
        }

        /// <summary>
        /// Shows an alert and returns false for the first rule the equipment breaks. Rules are
        /// checked in order: gender, weapon against shield, coat or pants against longcoat, then
        /// longcoat against pants and coat. A slot field of -1 counts as empty.
        /// </summary>
        public static bool CheckEquipRequire (int equipId, short position) {
            var characterBean = GyUtils.Instance.FindMyPlayerData () ;
            if (null == characterBean) {
                return false ;
            }
            GyUtils.Instance.GetInventoryEquipByPosition (position, null) ;
            var gender       = (byte)characterBean.gender ;
            var equipGender  = GyUtils.Instance.GetEquipGender (equipId) ;
            var type         = GyUtils.Instance.GetEquipType(equipId) ;
            var isHuman      = "Coat" == type || "Pants" == type || "Longcoat" == type ;
            // Gender applies only to Coat, Pants and Longcoat, and equipGender 2 and cash shop
            // items skip it. Example: a character with gender 0 is refused a Coat with equipGender
            // 1, but the same coat with equipGender 2 passes.
            if (equipGender != 2 && gender != equipGender && isHuman && !GyUtils.Instance.IsCashShopItem (equipId)) {
                GyUtils.Instance.AlertBlueOK (GyUtils.S2T ("性别不符"), null) ;
                return false ;
            }

            var characterLoader = characterBean.GetComponent<PeltaRen.CharacterLoader> () ;
            // Slot fields come from two objects: weapon, pants and coat from the PeltaRen loader,
            // and shield, longcoat and the cash slots from its hotFixEx cast to this namespace's
            // CharacterLoader.
            var characterLoaderEx = characterLoader.hotFixEx as CharacterLoader ;
            // 武器盾牌互斥
            if ("Weapon" == type) {
                // A two-handed weapon is refused while a base or cash shield is worn; one-handed
                // weapons pass.
                if (-1 != characterLoaderEx.shield || -1 != characterLoaderEx.cashShield) {
                    if (GyUtils.Instance.IsBothHandsWeapon(equipId)) {
                        GyUtils.Instance.AlertBlueOK (GyUtils.S2T ("请先卸下盾牌再穿戴双手武器"), null) ;
                        return false ;
                    }
                }
            }
            if ("Shield" == type) {
                // For a shield, two-handedness is tested on the base weapon id,
                // characterLoader.weapon.
                if (-1 != characterLoader.weapon || -1 != characterLoaderEx.cashWeapon) {
                    if (GyUtils.Instance.IsBothHandsWeapon(characterLoader.weapon)) {
                        GyUtils.Instance.AlertBlueOK (GyUtils.S2T ("请先卸下双手武器再穿戴盾牌"), null) ;
                        return false ;
                    }
                }
            }

            // Only the wording of the alerts depends on isTw.
            var longcoatName = GyUtils.isTw ? "套服" : "长袍" ;
            // 长袍套服互斥
            if ("Coat" == type) {
                if (-1 != characterLoaderEx.longcoat || -1 != characterLoaderEx.cashLongcoat) {
                    GyUtils.Instance.AlertBlueOK (GyUtils.S2T ("请先卸下" + longcoatName + "再穿戴上衣"), null) ;
                    return false ;
                }
            }
            if ("Pants" == type) {
                if (-1 != characterLoaderEx.longcoat || -1 != characterLoaderEx.cashLongcoat) {
                    GyUtils.Instance.AlertBlueOK (GyUtils.S2T ("请先卸下" + longcoatName + "再穿戴裤裙"), null) ;
                    return false ;
                }
            }
            // 套服不能穿戴上衣裤裙
            if ("Longcoat" == type) {
                // Pants are checked before the coat, so when both are worn the alert asks for the
                // pants first.
                if (-1 != characterLoader.pants || -1 != characterLoaderEx.cashPants) {
                    GyUtils.Instance.AlertBlueOK (GyUtils.S2T ("请先卸下裤裙再穿戴" + longcoatName), null) ;
                    return false ;
                }
                if (-1 != characterLoader.coat || -1 != characterLoaderEx.cashCoat) {
                    GyUtils.Instance.AlertBlueOK (GyUtils.S2T ("请先卸下上衣再穿戴" + longcoatName), null) ;
                    return false ;
                }
            }

            return true ;
        }
    }
}
