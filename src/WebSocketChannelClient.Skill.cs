/*
 * Handlers on the partial channel client that each read one server message from a DataInputStream
 * and apply it to characters, effects and UI; each handler must read its fields in exactly the
 * order the sender wrote them, or every later field is misread. Buff messages add or remove icons
 * in the shared BuffIconPanel and undo the visual state a buff set on a character. UseSkill plays
 * skill effects and, for the locally selected character only, some skills box-cast for a foothold,
 * move the character there and send UPDATE_PLAYER_POSITION back over the socket. The remaining
 * handlers update the skill panel, HP/MP, SP, job, map and quest state.
 */
using BestHTTP.WebSocket;
using CodeStage.AntiCheat.ObscuredTypes;
using PeltaRen;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace HotFix_Project {
    public partial class WebSocketChannelClient {
        /// <summary>
        /// Ends one skill or item buff on a character: drops it from the character's buff list,
        /// undoes the flags, colors and child effect nodes it set, and for the selected character
        /// also removes the panel icon and refreshes the panels.
        /// </summary>
        private void CancelSkillBuffIcon(DataInputStream dis) {
            var objectId = dis.ReadUTF();
            var skillId = dis.ReadInt();
            // Ids below 1000 count as isDeath; for them the skill-data lookup and
            // CancelSkillAction below are skipped.
            var isDeath = skillId < 1000;
            var characterBean = GyUtils.Instance.FindPlayerData(objectId);
            if (null != characterBean) {
                var characterLoader = characterBean.GetComponent<PeltaRen.CharacterLoader>();
                var ex = characterLoader.hotFixEx as CharacterLoader;
                // The matching buff is captured before RemoveAll so its skillLevel can still be
                // checked after it is gone from the list; it stays null when the character had no
                // such buff.
                SkillBuffBean iconSkillBuffBean = null;
                foreach (var skillBuffBean in characterBean.buffs) {
                    if (skillId != skillBuffBean.skillId) {
                        continue;
                    }

                    iconSkillBuffBean = skillBuffBean;
                    break;
                }

                // Removes every entry with this id, duplicates included, so all the Exists checks
                // further down see the list without it.
                characterBean.buffs.RemoveAll((skillBuffBean => {
                    return skillId == skillBuffBean.skillId;
                }));
                if (null != iconSkillBuffBean && iconSkillBuffBean.skillLevel > 0 && !isDeath) {
                    // CancelSkillAction runs from the skill-data callback, so it runs only if
                    // GetWzSkillData invokes that callback.
                    GyUtils.Instance.GetWzSkillData(skillId,
                        data => { CancelSkillAction(characterBean, skillId, characterLoader, ex); });
                }

                // Five ids get special cleanup here; any other id removes the child node named
                // Buff_{skillId}, for example Buff_2101005 for id 2101005.
                if (1004 == skillId || 5221006 == skillId) {
                    GyUtils.Instance.PlaySkillEffectAnimate(characterBean.gameObject, skillId, 1);
                    ex.ReloadAll(false);
                } else if (4001003 == skillId) {
                    GyUtils.Instance.PlaySkillEffectAnimate(characterBean.gameObject, skillId, 1);
                    var npcController = characterLoader.actionOffset.GetComponent<CanvasGroup>();
                    if (null != npcController) {
                        UnityEngine.Object.Destroy(npcController);
                    }
                } else if (5101007 == skillId) {
                    GyUtils.Instance.PlaySkillAffectedAnimate(characterBean.gameObject, skillId, 1);
                } else if (1311006 == skillId) {
                    // Ending 1311006 removes the Buff_1111008 node rather than one named after its
                    // own id.
                    var t = characterBean.transform.Find(string.Format("Buff_{0}", 1111008));
                    if (null != t) {
                        UnityEngine.Object.Destroy(t.gameObject);
                    }
                } else {
                    var t = characterBean.transform.Find(string.Format("Buff_{0}", skillId));
                    if (null != t) {
                        UnityEngine.Object.Destroy(t.gameObject);
                    }
                }

                // The skin color is rebuilt from the buffs that remain after the removal above,
                // checked in a fixed priority; while the first listed buff is still present the
                // color is left as it is.
                if (2101005 == skillId) {
                    if (!characterBean.buffs.Exists(skillBuffBean => 2101004 == skillBuffBean.skillId)) {
                        if (characterBean.buffs.Exists(skillBuffBean => 2101005 == skillBuffBean.skillId)) {
                            ex.skinColor.color = new Color(0f, 200f / 255f, 1f, 1f);
                        } else if (characterBean.buffs.Exists(skillBuffBean => 2111006 == skillBuffBean.skillId)) {
                            ex.skinColor.color = Color.gray;
                        } else {
                            ex.skinColor.color = Color.white;
                        }
                    }
                } else if (4120005 == skillId || 4220005 == skillId) {
                    if (!characterBean.buffs.Exists(skillBuffBean =>
                            4120002 == skillBuffBean.skillId || 4220002 == skillBuffBean.skillId)) {
                        if (characterBean.buffs.Exists(skillBuffBean =>
                                4120005 == skillBuffBean.skillId || 4220005 == skillBuffBean.skillId)) {
                            ex.skinColor.color = new Color(0f, 200f / 255f, 1f, 1f);
                        } else if (characterBean.buffs.Exists(skillBuffBean =>
                                4121008 == skillBuffBean.skillId || 4221008 == skillBuffBean.skillId)) {
                            ex.skinColor.color = Color.gray;
                        } else {
                            ex.skinColor.color = Color.white;
                        }
                    }
                } else if (2201004 == skillId) {
                    // The freeze flag is cleared before the color is recomputed, so the character
                    // is unfrozen whatever color it ends up with.
                    ex.isFrozen = false;
                    if (characterBean.buffs.Exists(skillBuffBean => 2201005 == skillBuffBean.skillId)) {
                        ex.skinColor.color = Color.green;
                    } else if (characterBean.buffs.Exists(skillBuffBean => 2201004 == skillBuffBean.skillId)) {
                        ex.skinColor.color = Color.gray;
                    } else {
                        ex.skinColor.color = Color.white;
                    }
                } else if (2121006 == skillId) {
                    ex.isFrozen = false;
                    if (characterBean.buffs.Exists(skillBuffBean => 2121007 == skillBuffBean.skillId)) {
                        ex.skinColor.color = Color.green;
                    } else if (characterBean.buffs.Exists(skillBuffBean => 2111006 == skillBuffBean.skillId)) {
                        ex.skinColor.color = new Color(0f, 200f / 255f, 1f, 1f);
                    } else {
                        ex.skinColor.color = Color.white;
                    }
                } else if (132 == skillId) {
                    ex.isMobSkillFlipMove = false;
                } else if (128 == skillId) {
                    ex.isMobSkillControlMove = false;
                } else {
                    // Any id not handled above falls through here; the listed ids, 123 included,
                    // all clear isDazed.
                    var isStunning = false;
                    switch (skillId) {
                        case 1111005:
                        case 1111006:
                        case 1111008:
                        case 1211002:
                        case 1311006:
                        case 3101005:
                        case 4211002:
                        case 4221007:
                        case 5121004:
                        case 123:
                            isStunning = true;
                            break;
                    }

                    if (isStunning) {
                        ex.isDazed = false;
                    } else if (1111002 == skillId) {
                        var t = characterBean.transform.Find("Skill_1111002_State");
                        if (null != t) {
                            UnityEngine.Object.Destroy(t.gameObject);
                        }
                    } else if (5110001 == skillId) {
                        // Both nodes are looked for under the AnimationEffect child and removed
                        // with DestroyImmediate, so they are gone before anything else in the same
                        // frame searches for them.
                        var ae = characterBean.transform.Find("AnimationEffect") as RectTransform;
                        var t = ae.Find(string.Format("PlaySkillEffectAnimate_{0}_0", skillId));
                        var t2 = ae.Find(string.Format("PlaySkillEffectAnimate_{0}_1", skillId));
                        if (null != t) {
                            UnityEngine.Object.DestroyImmediate(t.gameObject);
                        }

                        if (null != t2) {
                            UnityEngine.Object.DestroyImmediate(t2.gameObject);
                        }
                    }
                }
            }

            // Runs even when the character was not found, so the selected player's icon and panels
            // are still cleared.
            if (objectId == GlobalCache.SelectedCharacterUid) {
                CancelSkillBuffIcon(skillId);
                GyUtils.Instance.UpdateCharacter4StatePanel();
                GyUtils.Instance.UpdateCharacterDetailPanel();
            }
        }

        /// <summary>
        /// Removes every icon in BuffIconPanel whose id equals the argument, ItemBuffIcon by itemId
        /// and SkillBuffIcon by skillId, so one number is matched against both kinds.
        /// </summary>
        private void CancelSkillBuffIcon(int skillId) {
            var buffIconPanel = GameObject.Find("/UICanvas").transform.Find("CharUI/BuffIconPanel");
            var arrayOfItemBuffIcon = buffIconPanel.GetComponentsInChildren<ItemBuffIcon>();
            foreach (var item in arrayOfItemBuffIcon) {
                if (skillId == item.itemId) {
                    // DestroyImmediate removes the icon at once, so the Show handlers below, which
                    // cancel and then add a new icon, never leave two icons for one id within the
                    // same frame.
                    UnityEngine.Object.DestroyImmediate(item.gameObject);
                }
            }

            var arrayOfSkillBuffIcon = buffIconPanel.GetComponentsInChildren<SkillBuffIcon>();
            foreach (var item in arrayOfSkillBuffIcon) {
                if (skillId == item.skillId) {
                    UnityEngine.Object.DestroyImmediate(item.gameObject);
                }
            }
        }

        /// <summary>
        /// Reads id, level and duration in that order, replaces any existing icon for the id, and
        /// adds a fresh SkillBuffIcon built from the shared prefab.
        /// </summary>
        private void ShowSkillBuffIcon(DataInputStream dis) {
            var skillId = dis.ReadInt();
            var skillLevel = dis.ReadSByte();
            var durationTime = dis.ReadInt();
            CancelSkillBuffIcon(skillId);
            var buffIconPanel = GameObject.Find("UICanvas").transform.Find("CharUI/BuffIconPanel");
            var prefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/Skill/SkillBuffIcon.prefab");
            // The SkillBuffIcon component is added after instantiation, so its fields are set only
            // after AddComponent returns.
            var item = GyUtils.Instance.InstantiateGameObject(prefab, buffIconPanel).AddComponent<SkillBuffIcon>();
            item.skillId = skillId;
            item.skillLevel = skillLevel;
            item.durationTime = durationTime;
        }

        /// <summary>
        /// Same flow as ShowSkillBuffIcon, but reads an item id, a duration and a float start
        /// percent and attaches an ItemBuffIcon to the same prefab.
        /// </summary>
        private void ShowItemBuffIcon(DataInputStream dis) {
            var itemId = dis.ReadInt();
            var durationTime = dis.ReadInt();
            var startPercent = dis.ReadFloat();
            // Cancelling by the item id also removes any skill icon whose skillId has the same
            // value.
            CancelSkillBuffIcon(itemId);
            var buffIconPanel = GameObject.Find("UICanvas").transform.Find("CharUI/BuffIconPanel");
            var prefab =
                GyResourceManager.LoadAsset<GameObject>(
                    "Assets/Editor/HotFixResources/Prefabs/Skill/SkillBuffIcon.prefab");
            var item = GyUtils.Instance.InstantiateGameObject(prefab, buffIconPanel).AddComponent<ItemBuffIcon>();
            item.itemId = itemId;
            item.durationTime = durationTime;
            item.startPercent = startPercent;
        }

        /// <summary>
        /// Reads a string and then eight bytes forming two RGBA colors, each byte divided by 255;
        /// bytes 255, 128, 0, 255 give the color (1, about 0.502, 0, 1).
        /// </summary>
        private void PushChatBoxMessage(DataInputStream dis) {
            var content = dis.ReadUTF();
            var x1 = dis.ReadByte();
            var x2 = dis.ReadByte();
            var x3 = dis.ReadByte();
            var x4 = dis.ReadByte();
            var x5 = dis.ReadByte();
            var x6 = dis.ReadByte();
            var x7 = dis.ReadByte();
            var x8 = dis.ReadByte();
            GyUtils.Instance.PushChatBoxMessage(content, new Color(x1 / 255f, x2 / 255f, x3 / 255f, x4 / 255f),
                new Color(x5 / 255f, x6 / 255f, x7 / 255f, x8 / 255f));
        }

        /// <summary>
        /// Reads a string and three bytes as RGB, each divided by 255, with alpha fixed at 1.
        /// </summary>
        private void ShowWindowTopMessage(DataInputStream dis) {
            var content = dis.ReadUTF();
            var x1 = dis.ReadByte();
            var x2 = dis.ReadByte();
            var x3 = dis.ReadByte();
            GyUtils.Instance.ShowWindowTopMessage(content, new Color(x1 / 255f, x2 / 255f, x3 / 255f, 1f));
        }

        /// <summary>
        /// Applies a skill use by any character: plays the cast effect, records the skill being
        /// used, then runs per-skill movement or effects; the foothold-moving branches only
        /// continue for the locally selected character.
        /// </summary>
        private void UseSkill(DataInputStream dis) {
            var userId = dis.ReadUTF();
            var skillId = dis.ReadInt();
            var skillLevel = dis.ReadSByte();
            var isFirstTime = dis.ReadBool();
            var characterBean = GyUtils.Instance.FindPlayerData(userId);
            if (null == characterBean) {
                return;
            }

            // The cast effect is played only on the first use message, and never for 5110001.
            if (isFirstTime && 5110001 != skillId) {
                GyUtils.Instance.PlaySkillEffectAnimate(characterBean.gameObject, skillId, skillLevel);
            }

            var characterLoader = characterBean.GetComponent<PeltaRen.CharacterLoader>();
            if (null == characterLoader) {
                return;
            }

            var ex = characterLoader.hotFixEx as CharacterLoader;
            // usingSkill is set before the PlayerMoveController check, so characters without a
            // move controller still record the skill.
            ex.usingSkill = new UsingSkill(skillId, skillLevel);
            var playerMoveController = characterBean.GetComponent<PlayerMoveController>();
            if (null == playerMoveController) {
                return;
            }

            // Skill 4111006 used mid-jump clears vertical speed and gives a horizontal push of 450
            // in the facing direction (-450 facing left), plus a Flying effect at the character's
            // position.
            if (4111006 == skillId && "jump" == characterLoader.characterMotion) {
                var rt = characterBean.transform as RectTransform;
                var isFacingRight = ex.IsFacingRight();
                playerMoveController.ResetVerticalSpeed(true);
                playerMoveController.move.x = isFacingRight ? 450 : -450;
                GyUtils.PlayRootEffectFolderAnimation("BasicEff", "Flying", rt.anchoredPosition, isFacingRight);
                return;
            } else if (1121006 == skillId || 1221007 == skillId || 1321003 == skillId) {
                var isFacingRight = ex.IsFacingRight();
                // Other clients' characters stop here; only the local player casts for a foothold
                // and reports its position.
                if (GlobalCache.SelectedCharacterUid != userId) {
                    return;
                }

                var hits = new RaycastHit2D[10];
                var range = 160;
                // The callback overwrites the default 160 with the negated lt.x of this level's
                // data, so lt.x = -200 gives range 200.
                GyUtils.Instance.GetWzSkillSingleLevelData(skillId, skillLevel, data => {
                    range = (int)data["lt"]["x"];
                    range = -range;
                });
                // The box starts range units ahead in the facing direction and is swept back
                // toward the character; facing right at x = 1000 with range 160, it starts at x =
                // 1160 and sweeps toward smaller x for 150 units.
                var downVector3 = new Vector3(isFacingRight ? 1 : -1, 0) * range;
                var castOrigin =
                    new Vector2(characterBean.transform.position.x, characterBean.transform.position.y) +
                    (Vector2)downVector3;
                var castDirection = new Vector2(-downVector3.x, 0);
                var size = new Vector2(1, range);
                var angle = 0;
                var castDistance = range - 10;
                // The box is 1 wide and range tall, and mask 64 selects only layer 6; results go
                // into the preallocated 10-element hits array, so at most 10 hits are read.
                var n = Physics2D.BoxCastNonAlloc(castOrigin, size, angle, castDirection, hits,
                    castDistance, 64);
                if (0 == n) {
                    return;
                }

                for (var i = 0; i < n; ++i) {
                    var hit = hits[i];
                    var hpt = hit.transform;
                    var foothold = hpt.GetComponentInParent<PeltaRen.Foothold>();
                    // A wall taller than 10000 cancels the move outright, without checking later
                    // hits.
                    if (foothold.isWall && foothold.height > 10000f) {
                        return;
                    }

                    if (!foothold.isWall) {
                        var position = characterBean.transform.position;
                        var hitPosition = (Vector2)hpt.position;
                        // x moves to the hit only when the hit lies on the facing side of the
                        // character; y always snaps to the hit's y.
                        if (downVector3.x < 0 && hitPosition.x < position.x ||
                            downVector3.x > 0 && hitPosition.x > position.x) {
                            position.x = hitPosition.x;
                        }

                        position.y = hitPosition.y;
                        characterBean.transform.position = position;

                        var pos = (characterBean.transform as RectTransform).anchoredPosition;
                        // The teleport lock is set before the position message is sent, with the
                        // anchored position and server time.
                        playerMoveController.isTeleportLock = true;
                        var dos = new DataOutputStream();
                        dos.WriteShort(ChannelCommandConstants.UPDATE_PLAYER_POSITION);
                        dos.WriteFloat(pos.x);
                        dos.WriteFloat(pos.y);
                        dos.WriteLong(GyUtils.GetServerOnOpenTime());
                        Send(dos.ToByteArray());
                        // Only the first non-wall foothold is used.
                        break;
                    }
                }
            } else if (4211002 == skillId) {
                // Both effects play for every character, one attached to the character and one
                // left at its position; the foothold cast afterwards is limited to the local
                // player.
                var rt = characterBean.transform as RectTransform;
                var isFacingRight = ex.IsFacingRight();
                GyUtils.PlayRootEffectFolderAnimation(characterBean.gameObject, "BasicEff", "Assaulter.effect",
                    isFacingRight);
                GyUtils.PlayRootEffectFolderAnimation("BasicEff", "Assaulter.remain", rt.anchoredPosition,
                    isFacingRight);
                if (GlobalCache.SelectedCharacterUid != userId) {
                    return;
                }

                var hits = new RaycastHit2D[10];
                var range = 120;
                // Same cast as above with a fixed range of 120.
                var downVector3 = new Vector3(isFacingRight ? 1 : -1, 0) * range;
                var castOrigin =
                    new Vector2(characterBean.transform.position.x, characterBean.transform.position.y) +
                    (Vector2)downVector3;
                var castDirection = new Vector2(-downVector3.x, 0);
                var size = new Vector2(1, range);
                var angle = 0;
                var castDistance = range - 10;
                var n = Physics2D.BoxCastNonAlloc(castOrigin, size, angle, castDirection, hits,
                    castDistance, 64);
                if (0 == n) {
                    return;
                }

                for (var i = 0; i < n; ++i) {
                    var hit = hits[i];
                    var hpt = hit.transform;
                    var foothold = hpt.GetComponentInParent<PeltaRen.Foothold>();
                    if (foothold.isWall && foothold.height > 10000f) {
                        return;
                    }

                    if (!foothold.isWall) {
                        var position = characterBean.transform.position;
                        var hitPosition = (Vector2)hpt.position;
                        if (downVector3.x < 0 && hitPosition.x < position.x ||
                            downVector3.x > 0 && hitPosition.x > position.x) {
                            position.x = hitPosition.x;
                        }

                        position.y = hitPosition.y;
                        characterBean.transform.position = position;

                        var pos = (characterBean.transform as RectTransform).anchoredPosition;
                        playerMoveController.isTeleportLock = true;
                        var dos = new DataOutputStream();
                        dos.WriteShort(ChannelCommandConstants.UPDATE_PLAYER_POSITION);
                        dos.WriteFloat(pos.x);
                        dos.WriteFloat(pos.y);
                        dos.WriteLong(GyUtils.GetServerOnOpenTime());
                        Send(dos.ToByteArray());
                        break;
                    }
                }
            } else if (5101002 == skillId) {
                var isFacingRight = ex.IsFacingRight();
                if (GlobalCache.SelectedCharacterUid != userId) {
                    return;
                }

                var hits = new RaycastHit2D[10];
                var range = 120;
                // Unlike the other branches, the direction is flipped, so the box starts 120 units
                // behind the character and is swept forward.
                var downVector3 = new Vector3(isFacingRight ? -1 : 1, 0) * range;
                var castOrigin =
                    new Vector2(characterBean.transform.position.x, characterBean.transform.position.y) +
                    (Vector2)downVector3;
                var castDirection = new Vector2(-downVector3.x, 0);
                var size = new Vector2(1, range);
                var angle = 0;
                var castDistance = range - 10;
                var n = Physics2D.BoxCastNonAlloc(castOrigin, size, angle, castDirection, hits,
                    castDistance, 64);
                if (0 == n) {
                    return;
                }

                for (var i = 0; i < n; ++i) {
                    var hit = hits[i];
                    var hpt = hit.transform;
                    var foothold = hpt.GetComponentInParent<PeltaRen.Foothold>();
                    if (foothold.isWall && foothold.height > 10000f) {
                        return;
                    }

                    if (!foothold.isWall) {
                        var position = characterBean.transform.position;
                        var hitPosition = (Vector2)hpt.position;
                        if (downVector3.x < 0 && hitPosition.x < position.x ||
                            downVector3.x > 0 && hitPosition.x > position.x) {
                            position.x = hitPosition.x;
                        }

                        position.y = hitPosition.y;
                        // The move and position message are delayed 0.5 in StartDelayExecute;
                        // position is computed now, so the character lands on the foothold found
                        // at cast time.
                        GyUtils.Instance.StartDelayExecute(() => {
                            // The check guards against the character being destroyed during the
                            // delay.
                            if (null == characterBean) {
                                return;
                            }

                            characterBean.transform.position = position;
                            var pos = (characterBean.transform as RectTransform).anchoredPosition;
                            playerMoveController.isTeleportLock = true;
                            var dos = new DataOutputStream();
                            dos.WriteShort(ChannelCommandConstants.UPDATE_PLAYER_POSITION);
                            dos.WriteFloat(pos.x);
                            dos.WriteFloat(pos.y);
                            dos.WriteLong(GyUtils.GetServerOnOpenTime());
                            Send(dos.ToByteArray());
                        }, 0.5f);
                        break;
                    }
                }
            } else if (5101004 == skillId && isFirstTime) {
                var isFacingRight = ex.IsFacingRight();
                if (GlobalCache.SelectedCharacterUid != userId) {
                    return;
                }

                var hits = new RaycastHit2D[10];
                var range = 120;
                // The range becomes the width between the level's lt and rb points; lt.x = -100
                // and rb.x = 20 give 120, replacing the default 120.
                GyUtils.Instance.GetWzSkillSingleLevelData(skillId, skillLevel, levelInfo => {
                    var LT = (Vector2)levelInfo["lt"];
                    var RB = (Vector2)levelInfo["rb"];
                    var rangeV2 = RB - LT;
                    range = (int)rangeV2.x;
                });

                var downVector3 = new Vector3(isFacingRight ? 1 : -1, 0) * range;
                var castOrigin =
                    new Vector2(characterBean.transform.position.x, characterBean.transform.position.y) +
                    (Vector2)downVector3;
                var castDirection = new Vector2(-downVector3.x, 0);
                var size = new Vector2(1, range);
                var angle = 0;
                var castDistance = range - 10;
                var n = Physics2D.BoxCastNonAlloc(castOrigin, size, angle, castDirection, hits,
                    castDistance, 64);
                if (0 == n) {
                    return;
                }

                for (var i = 0; i < n; ++i) {
                    var hit = hits[i];
                    var hpt = hit.transform;
                    var foothold = hpt.GetComponentInParent<PeltaRen.Foothold>();
                    if (foothold.isWall && foothold.height > 10000f) {
                        return;
                    }

                    if (!foothold.isWall) {
                        var position = characterBean.transform.position;
                        var hitPosition = (Vector2)hpt.position;
                        if (downVector3.x < 0 && hitPosition.x < position.x ||
                            downVector3.x > 0 && hitPosition.x > position.x) {
                            position.x = hitPosition.x;
                        }

                        position.y = hitPosition.y;
                        characterBean.transform.position = position;
                        var pos = (characterBean.transform as RectTransform).anchoredPosition;
                        playerMoveController.isTeleportLock = true;
                        var dos = new DataOutputStream();
                        dos.WriteShort(ChannelCommandConstants.UPDATE_PLAYER_POSITION);
                        dos.WriteFloat(pos.x);
                        dos.WriteFloat(pos.y);
                        dos.WriteLong(GyUtils.GetServerOnOpenTime());
                        Send(dos.ToByteArray());
                        break;
                    }
                }
            } else if (5201005 == skillId) {
                // The remaining branches only spawn effects and run for every character.
                GyUtils.Instance.PlaySkillSpecialAnimate(characterBean.gameObject, skillId, skillLevel);
            } else if (2111002 == skillId) {
                ShowSkillEffect("Skill_2111002_Spacial", typeof(Skill_2111002_Spacial), characterBean);
            } else if (2111003 == skillId || 4221006 == skillId) {
                // The tile node is chosen by skill id, and each id gets its own component type.
                var tile = ShowSkillEffect($"Skill_{skillId}_Tile", 2111003 == skillId ? typeof(Skill_2111003_Tile) : typeof(Skill_4221006_Tile), characterBean);
                // The tile is hidden after a delay read from the level data's time field; hiding
                // it rather than destroying it keeps the node for ShowSkillEffect to find again.
                GyUtils.Instance.GetWzSkillSingleLevelData(skillId, skillLevel, data => GyUtils.Instance.StartDelayExecute(() => {
                    if (null != tile) {
                        tile.SetActive(false);
                    }
                }, (int)data["time"]));
            }
        }

        /*技能特效节点(放在角色的位置): 重用空闲的, 没有时从预制体生成*/
        private GameObject ShowSkillEffect(string name, Type component, CharacterBean characterBean) {
            // The node is parented under GamePanel/effect, and its anchored position is copied
            // from the character each time it is shown.
            var effect = GameObject.Find("GameCanvas/GamePanel/effect");
            var skillEffect = effect.transform.Find(name + "_Idle") as RectTransform;
            if (null == skillEffect) {
                skillEffect = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>($"Assets/Editor/HotFixResources/Prefabs/Skill/{name}.prefab"), effect).transform as RectTransform;
                // A new node is given the component and deactivated before the shared
                // SetActive(true) below, so the new and reused paths reach that call in the same
                // inactive state.
                skillEffect.gameObject.AddComponent(component);
                skillEffect.gameObject.SetActive(false);
            }

            skillEffect.gameObject.SetActive(true);
            skillEffect.anchoredPosition = (characterBean.transform as RectTransform).anchoredPosition;
            return skillEffect.gameObject;
        }

        /// <summary>
        /// Sets a character's HP and MP to the received absolute values and shows a number when HP
        /// rose.
        /// </summary>
        private void FixedRateHealHpMpByStandMotion(DataInputStream dis) {
            var uid = dis.ReadUTF();
            var hp = dis.ReadLong();
            var mp = dis.ReadLong();
            var characterBean = GyUtils.Instance.FindPlayerData(uid);
            if (null == characterBean) {
                return;
            }

            // The old values are taken before the overwrite so the HP/MP displays get both old and
            // new.
            var oldHp = (long)characterBean.characterStatsBean.hp;
            var oldMp = (long)characterBean.characterStatsBean.mp;
            var diffValue = hp - (long)characterBean.characterStatsBean.hp;
            // Only an HP gain is shown: HP 500 to 620 shows 120, and a drop or an MP change shows
            // nothing.
            if (diffValue > 0) {
                var rt = characterBean.transform as RectTransform;
                GyUtils.Instance.ShowBlueDamage(diffValue, rt.anchoredPosition, 64, true);
            }

            characterBean.characterStatsBean.hp = hp;
            characterBean.characterStatsBean.mp = mp;
            GyUtils.Instance.UpdateCharacterHp(characterBean, oldHp, hp);
            GyUtils.Instance.UpdateCharacterMp(characterBean, oldMp, mp);
        }

        /// <summary>
        /// Updates one skill's level in the skill panel, then the SP and detail displays.
        /// </summary>
        private void SkillLevelUp(DataInputStream dis) {
            var skillId = dis.ReadInt();
            var skillLevel = dis.ReadSByte();
            var sp = dis.ReadShort();
            var canvas = GameObject.Find("UICanvas").transform;
            // The job index picks which ScrollView_{idx} holds the skill; if that path is missing,
            // only SP and the detail panel update.
            var idx = GyUtils.GetJobIndex(skillId);
            var t = canvas.Find($"CharUI/SkillPanel/ScrollView_{idx}/Viewport/Content");
            if (null != t) {
                var arrayOfSkillItem = t.GetComponentsInChildren<PeltaRen.SkillItem>();
                foreach (var item in arrayOfSkillItem) {
                    // Every item with the id is updated, not just the first.
                    if (skillId == item.skillId) {
                        item.skillLevel = skillLevel;
                        item.ReloadSkillLevel();
                    }
                }
            }

            GyUtils.Instance.UpdateCharacterSp(sp);
            GyUtils.Instance.UpdateCharacterDetailPanel();
        }

        /// <summary>
        /// Rebuilds all skill lists: clears every scroll view content, then reads a count and that
        /// many id/level pairs, in that order.
        /// </summary>
        private void ReloadAllSkill(DataInputStream dis) {
            var t = GyUtils.FindSkillPanelScrollViewContents();
            foreach (var item in t) {
                // Null contents are skipped while clearing, but t[index] below is used as a parent
                // without a check.
                if (null == item) {
                    continue;
                }

                GyUtils.Instance.DeleteAllChildren(item, true);
            }

            var count = dis.ReadShort();
            for (var i = 0; i < count; ++i) {
                var skillId = dis.ReadInt();
                var skillLevel = dis.ReadSByte();
                var index = GyUtils.GetJobIndex(skillId);
                var prefab = GyUtils.Instance.InstantiateGameObject(
                    "Assets/Resources/Prefabs/Skill/SkillItem.prefab", t[index]);
                var skillItem = prefab.GetComponent<PeltaRen.SkillItem>();
                skillItem.skillId = skillId;
                skillItem.skillLevel = skillLevel;
                // The prefab's PeltaRen.SkillLevelUp is removed at once and replaced on the same
                // GameObject by the SkillLevelUp type of this namespace, which is linked to the
                // item.
                var oldSkillLevelUp = prefab.GetComponentInChildren<PeltaRen.SkillLevelUp>(true);
                var skillLevelUpObject = oldSkillLevelUp.gameObject;
                UnityEngine.Object.DestroyImmediate(oldSkillLevelUp);
                skillLevelUpObject.AddComponent<SkillLevelUp>().skillItem = skillItem;
                // Having 5110001 at level above 0 ensures a single KeyDownBarPanel exists under
                // CharUI; placing it first among siblings draws it before the other CharUI
                // children.
                if (5110001 == skillId && skillLevel > 0) {
                    var charUI = GameObject.Find("/UICanvas").transform.Find("CharUI");
                    if (null == charUI.Find("KeyDownBarPanel")) {
                        GyUtils.Instance.InstantiateGameObject(
                            GyResourceManager.LoadAsset<GameObject>(
                                "Assets/Editor/HotFixResources/Prefabs/UI/KeyDownBar/KeyDownBarPanel.prefab"),
                            charUI).transform.SetAsFirstSibling();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the received SP on the local player's data and refreshes its display.
        /// </summary>
        private void GainSp(DataInputStream dis) {
            var sp = dis.ReadShort();
            var characterBean = GyUtils.Instance.FindMyPlayerData();
            characterBean.sp = sp;
            GyUtils.Instance.UpdateCharacterSp(sp);
        }

        /// <summary>
        /// Applies a job change with new max HP/MP; current HP/MP stay, while the displays get the
        /// old max so they can show the change.
        /// </summary>
        private void ChangeJobSuccess(DataInputStream dis) {
            var uid = dis.ReadUTF();
            var jobId = dis.ReadInt();
            var maxHp = dis.ReadLong();
            var maxMp = dis.ReadLong();
            var characterBean = GyUtils.Instance.FindPlayerData(uid);
            if (null == characterBean) {
                return;
            }

            // The old max values are read before they are overwritten below.
            var hp = (long)characterBean.characterStatsBean.hp;
            var mp = (long)characterBean.characterStatsBean.mp;
            var oldMaxHp = (long)characterBean.characterStatsBean.maxHp;
            var oldMaxMp = (long)characterBean.characterStatsBean.maxMp;
            characterBean.jobId = jobId;
            characterBean.characterStatsBean.maxHp = maxHp;
            characterBean.characterStatsBean.maxMp = maxMp;

            GyUtils.Instance.PlayHttpAudio("/Game/JobChanged", characterBean.transform.position);

            GyUtils.Instance.UpdateCharacterHp(characterBean, hp, hp, oldMaxHp);
            GyUtils.Instance.UpdateCharacterMp(characterBean, mp, mp, oldMaxMp);

            // Job and detail panels change only when the character is the selected one; the sound
            // and HP/MP bars update for anyone.
            if (uid != GlobalCache.SelectedCharacterUid) {
                return;
            }

            GyUtils.Instance.UpdateCharacterJob(jobId);
            GyUtils.Instance.UpdateCharacterDetailPanel();
        }

        /// <summary>
        /// Reads the target map id and name, and changes the map only in the callback of FadeIn.
        /// </summary>
        private void ChangeMapByNpc(DataInputStream dis) {
            var mapId = dis.ReadInt();
            var toName = dis.ReadUTF();
            GyUtils.Instance.FadeIn(() => { GyUtils.ChangeMap(mapId, toName); });
        }

        /// <summary>
        /// Reads nothing from the stream; shows a fixed alert converted by S2T and reloads quests.
        /// </summary>
        private void GiveUpQuest(DataInputStream dis) {
            GyUtils.Instance.AlertBlueOK(GyUtils.S2T("放弃任务成功"), null);
            GyUtils.Instance.ReloadQuest();
        }
    }
}
