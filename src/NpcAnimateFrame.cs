/*
 * Builds and runs what is shown for one map NPC: legacy Animation clips made from its JSON frame
 * data, a fade-in, a name label, timed speech bubbles, a minimap marker and a quest icon above its
 * head. The static constructor indexes quest-check data by NPC id into quests, which
 * ShowQuestStateAnimate reads on a repeating delay. Start creates the child nodes and calls
 * PlayAnimates. The clips it builds carry AnimationEvents that call ChangeImage on the
 * NpcAnimateEvent added beside the Animation. NPCs marked isCopy get the animation only, with no
 * name, speech, quest icon, repositioning, fade or minimap marker.
 */
using System.Collections.Generic;
using UnityEngine;
using PeltaRen;
using UnityEngine.UI;


namespace HotFix_Project
{
    class NpcAnimateFrame : MonoBehaviour
    {
        /// <summary>
        /// Maps an NPC id to the quest nodes it starts or completes. It is filled by the static
        /// constructor's callback, so lookups made before that callback runs find nothing.
        /// </summary>
        public static readonly Dictionary<int, List<JSONObject>> quests = new ();

        // 显示任务动画 可新可继续可完成 -- 在地图中？
        public QuestStateBean questState;
        public PeltaRen.Npc npc;

        public RectTransform animateContainerTransform;
        public GameObject questIcon;

        /// <summary>
        /// The pending delayed call to ShowQuestStateAnimate. Each run stops it before scheduling a
        /// new one, so only the latest scheduled refresh stays pending.
        /// </summary>
        Coroutine showQuestStateAnimateCoroutine;

        static NpcAnimateFrame()
        {
            GyUtils.Instance.GetQuestNameById(1, null);

            // Each quest key is indexed under the npc of its "0" child and again under the npc of
            // its "1" child, which falls back to the first id when absent. Quests whose "0" child
            // has no npc are left out. The key is copied into gy_questId because
            // ShowQuestStateAnimate gets only the node from the list.
            GyUtils.Instance.GetQuestCheck(delegate (JSONObject root)
            {
                List<string> keys = root.keys;
                for (int j = 0, jcnt = keys.Count; j < jcnt; j++)
                {
                    string questId = keys[j];
                    JSONObject quest = root[questId];
                    JSONObject survep = quest["0"];
                    JSONObject complete = quest["1"];

                    JSONObject npcIdNode1 = survep["npc"];

                    if (null != npcIdNode1)
                    {
                        int npcId1 = (int)npcIdNode1;

                        JSONObject npcIdNode2 = complete["npc"];
                        int npcId2;
                        if (null == npcIdNode2)
                        {
                            npcId2 = npcId1;
                        }
                        else
                        {
                            npcId2 = (int)npcIdNode2;
                        }

                        quest.SetField("gy_questId", questId);

                        List<JSONObject> questArr;

                        quests.TryGetValue(npcId1, out questArr);

                        if (null == questArr)
                        {
                            questArr = new List<JSONObject>();
                            quests[npcId1] = questArr;
                        }

                        questArr.Add(quest);

                        quests.TryGetValue(npcId2, out questArr);

                        if (null == questArr)
                        {
                            questArr = new List<JSONObject>();
                            quests[npcId2] = questArr;
                        }

                        questArr.Add(quest);
                    }
                }

                Debug.Log("GetQuestCheck完毕");
            });
        }

        // Use this for initialization
        void Start()
        {
            // Created before PlayAnimates, whose callback fills it; NpcSpeak later picks random
            // clip names from it.
            aniNames = new List<string>();

            GameObject thiz = GyUtils.Instance.LoadNodeNotImage(this.transform);

            GameObject animateContainer = GyUtils.Instance.LoadImageNode(thiz);


            npc = this.GetComponent<PeltaRen.Npc>();

            RectTransform rt = this.transform as RectTransform;
            animateContainerTransform = animateContainer.transform as RectTransform;

            // The 180-degree turn about y is applied to the outer node, so it mirrors the
            // animation container and everything inside it.
            if (npc.flip)
            {
                thiz.transform.Rotate(0, 180, 0);
            }

            // 排除人物克隆
            if (!npc.isCopy)
            {
                animateContainer.tag = "Npc";

                ShowNpcName();

                showQuestStateAnimateCoroutine = GyUtils.Instance.StartDelayExecute(delegate ()
                {
                    ShowQuestStateAnimate();
                }, 1);

                // Same map-to-UI conversion as for ladders: add VIEW_CENTER, then negate y. For
                // example, npc.x = 50 and cy = 120 give (50 + VIEW_CENTER.x, -(120 +
                // VIEW_CENTER.y)).
                rt.anchoredPosition = new Vector2(npc.x + GlobalConstants.VIEW_CENTER.x, -(npc.cy + GlobalConstants.VIEW_CENTER.y));

                Image image = animateContainer.GetComponent<Image>();
                // Fades alpha from 0 to 1 as the transition time runs; the null check covers an
                // image destroyed mid-fade.
                GyUtils.Instance.Transition(delegate (float time)
                {
                    if (null == image)
                    {
                        return;
                    }

                    Color color = image.color;
                    color.a = Mathf.Lerp(0, 1, time);
                    image.color = color;
                }, 2);
            }

            // NpcAnimateEvent sits on the same object as the Animation, which is where Unity sends
            // the clips' ChangeImage and NoAction events.
            animateContainer.AddComponent<PeltaRen.NpcAnimateEvent>();

            Animation animation = animateContainer.AddComponent<Animation>();

            PlayAnimates(npc.id, animation);
        }

        /// <summary>
        /// Clip names, in the order PlayAnimates added them.
        /// </summary>
        private List<string> aniNames;

        void PlayAnimates(int npcId, Animation animation)
        {
            // Ids are padded to seven digits, so 12 becomes 0000012; the same string is used in
            // every image path built here.
            string idStr = npcId.ToString().PadLeft(7, '0');
            GyUtils.Instance.GetJSON("/Npc/" + idStr + ".img.xml", delegate (JSONObject detail)
            {
                // If the Npc has been destroyed by the time the JSON arrives, nothing is built.
                if (null == npc)
                {
                    return;
                }

                LoadMiniMapNpc();

                int i = 0;
                foreach (string aniName in detail.keys)
                {
                    // An info node with a link hands the whole job to the linked NPC's data,
                    // including its id in the image paths, and stops this loop. Clips from keys
                    // before info have already been added. An info node without a link is simply
                    // skipped.
                    if ("info" == aniName)
                    {
                        JSONObject linkNode = detail[aniName]["link"];

                        if (null != linkNode)
                        {
                            int link = (int)linkNode;
                            PlayAnimates(link, animation);
                            break;
                        }
                        continue;
                    }

                    // 用不到的名字
                    if ("default" == aniName || aniName.StartsWith("condition"))
                    {
                        continue;
                    }

                    // Clips hold no curves, only events; legacy mode is required for clips played
                    // by the Animation component.
                    AnimationClip clip = new AnimationClip();

                    clip.name = aniName;

                    clip.legacy = true;
                    clip.wrapMode = WrapMode.Loop;

                    // Running time in seconds for the next frame's event; each frame starts where
                    // the previous frame's delay ends.
                    float aniStartTime = 0;

                    JSONObject frameNode = detail[aniName];
                    foreach (string frameName in frameNode.keys)
                    {
                        if ("speak" == frameName || "width" == frameName || "height" == frameName)
                        {
                            continue;
                        }

                        NpcSingleAnimateFrameData aniFrameData = new NpcSingleAnimateFrameData();

                        JSONObject aniFrameDataNode = frameNode[frameName];

                        // A string node is a relative path, resolved starting at the parent of the
                        // string node. A .. segment climbs one parent and any other segment
                        // descends by key. The first non-numeric segment names the animation and
                        // the first numeric one names the frame for the image path. Example:
                        // ../stand/0 at move/2 starts at move, goes up to the root, then stand,
                        // then 0, giving /Npc/<id>/stand.0.png. The loop repeats while the target
                        // is itself a string.
                        string anitionName = aniName;
                        string frameNameStr = frameName;
                        // 判断是否有相对路径
                        
                        while (null != aniFrameDataNode && aniFrameDataNode.IsString)
                        {
                            string parsePath = (string)aniFrameDataNode;
                            aniFrameDataNode = aniFrameDataNode.ParentNode;

                            string[] parsePathArr = parsePath.Split('/');

                            anitionName = null;
                            frameNameStr = null;
                            foreach (string path in parsePathArr)
                            {
                                if (".." == path)
                                {
                                    aniFrameDataNode = aniFrameDataNode.ParentNode;
                                }
                                else
                                {
                                    // 2017.11.25.
                                    // /Npc/0010000.img/device/24006/Shock
                                    if (null == anitionName && !int.TryParse(path, out _))
                                    {
                                        anitionName = path;
                                    }
                                    if (null == frameNameStr && int.TryParse(path, out _))
                                    {
                                        frameNameStr = path;
                                    }

                                    aniFrameDataNode = aniFrameDataNode[path];
                                }
                            }

                            if (string.IsNullOrEmpty(anitionName))
                            {
                                anitionName = aniName;
                            }
                        }

                        // A path that does not resolve ends this animation's frame list rather
                        // than skipping one frame; the clip is still added with the frames
                        // gathered so far.
                        if (null == aniFrameDataNode)
                        {
                            break;
                        }

                        // nodeName keeps the unresolved key pair, while imagePath uses the
                        // resolved animation and frame names.
                        aniFrameData.nodeName = aniName + "." + frameName;

                        aniFrameData.imagePath = "/Npc/" + idStr + "/" + anitionName + "." + frameNameStr + ".png";

                        aniFrameData.origin = (Vector2)(aniFrameDataNode["origin"]);
                        // Only x is mirrored: origin (20, 70) becomes (-20, 70).
                        aniFrameData.origin.x = -aniFrameData.origin.x;

                        // An AnimationEvent carries one string parameter, so the frame data
                        // travels as a JSON string, with originX and originY as separate fields.
                        JSONObject objParam = JSONObject.Create();

                        objParam.AddField("nodeName", aniFrameData.nodeName);
                        objParam.AddField("imagePath", aniFrameData.imagePath);
                        objParam.AddField("originX", aniFrameData.origin.x);
                        objParam.AddField("originY", aniFrameData.origin.y);

                        string aniFrameDataStr = objParam.ToString();

                        AnimationEvent evt = new AnimationEvent();
                        evt.time = aniStartTime;
                        evt.functionName = "ChangeImage";
                        evt.stringParameter = aniFrameDataStr;

                        clip.AddEvent(evt);

                        // Delays are in milliseconds, with 100 as the default. Frames with delays
                        // of 100, 150 and 200 get events at 0, 0.1 and 0.25 seconds, leaving
                        // aniStartTime at 0.45.
                        float delay = 100;
                        if (aniFrameDataNode.HasField("delay"))
                        {
                            delay = (float)aniFrameDataNode["delay"];
                        }
                        delay = delay / 1000f;
                        aniStartTime += delay;
                    }


                    // Counted before the NoAction event is added, so a clip with zero or one frame
                    // plays once instead of looping.
                    if (clip.events.Length <= 1)
                    {
                        clip.wrapMode = WrapMode.Once;
                    }

                    // 动画有多个 NoAction（动画开始后执行第一个）事件干扰
                    AnimationEvent evt1 = new AnimationEvent();
                    // Placed where the last frame's delay ends, 0.45 in the example above.
                    evt1.time = aniStartTime;
                    evt1.functionName = "NoAction";

                    clip.AddEvent(evt1);

                    animation.AddClip(clip, clip.name);
                    aniNames.Add(clip.name);

                    // Only the first clip built is queued to play; i counts clips added, not keys,
                    // so skipped keys do not change which clip that is.
                    if (i <= 0)
                    {
                        animation.PlayQueued(clip.name);
                    }
                    i++;
                }
            }, true);
        }

        private void LoadMiniMapNpc()
        {
            // Adds a marker named by the npc id under MiniMapImage.
            if (npc.isCopy)
            {
                return;
            }

            if (!MapLoader.isHaveMiniMap)
            {
                return;
            }

            Transform uiNode = GameObject.Find("UICanvas").transform.Find("CharUI");

            if (null == uiNode)
            {
                return;
            }

            RectTransform rt = uiNode.Find("MiniMapPanel").Find("MapMask/MiniMapImage") as RectTransform;


            RectTransform rt2 = GyUtils.Instance.LoadImageNode(rt, npc.id.ToString()).transform as RectTransform;
            rt2.pivot = new Vector2(0.5f, 0);
            // The map position is scaled per axis with y negated, then shifted by -miniMapOrigin.
            // With x = 400, cy = 200, both scales 0.1 and origin (20, -10): (-20, 10) + (40, -20)
            // = (20, -10). The bottom-centre pivot puts the marker's base on that point.
            rt2.anchoredPosition = -MapLoader.miniMapOrigin + new Vector2(npc.x * MapLoader.miniMapScaleX, -npc.cy * MapLoader.miniMapScaleY);

            Image image = rt2.GetComponent<Image>();
            // The sprite loads asynchronously, so the image is rechecked before use.
            MapLoader.minimapSpriteAtlas.GetImage("/Map/MapHelper/minimap.npc.png", delegate (Sprite sprite)
            {
                if (null == image)
                {
                    return;
                }

                image.sprite = sprite;
                image.SetNativeSize();
            });
        }


        /// <summary>
        /// Refreshes the quest icon and keeps itself running. It retries after 1 while the
        /// animation container still has zero height. Otherwise it removes the old icon and
        /// schedules the next refresh after 3 before deciding what to show. An available new quest
        /// beats a completable one, which beats one in progress; within each kind the last match in
        /// list order wins.
        /// </summary>
        public void ShowQuestStateAnimate()
        {
            // Delayed calls can arrive after the component is destroyed; Unity's null comparison
            // catches that.
            if (null == this)
            {
                return;
            }

            if (null == animateContainerTransform)
            {
                return;
            }

            // 之前的协程
            if (null != showQuestStateAnimateCoroutine)
            {
                GyUtils.Instance.StopCoroutine(showQuestStateAnimateCoroutine);
            }

            float npcHeight = animateContainerTransform.sizeDelta.y;

            // A zero height would place the icon at y = 10, so the check waits 1 and tries again
            // without touching the current icon.
            if (0 == npcHeight)
            {
                showQuestStateAnimateCoroutine = GyUtils.Instance.StartDelayExecute(delegate ()
                {
                    ShowQuestStateAnimate();
                }, 1);
                return;
            }


            // Removed before any quest check, so when no quest qualifies or the player is far
            // away, no icon remains.
            if (null != questIcon)
            {
                Object.Destroy(questIcon);
            }

            // 之后的协程
            showQuestStateAnimateCoroutine = GyUtils.Instance.StartDelayExecute(delegate ()
            {
                ShowQuestStateAnimate();
            }, 3);

            // The next refresh is already scheduled, so a player coming near is picked up within
            // one interval.
            if (!GyUtils.IsNearByMyPlayer(this.transform.position))
            {
                return;
            }


            if (quests.TryGetValue(npc.id, out List<JSONObject> questArr))
            {
                // 从未接过
                QuestStateBean neverAccept = null;

                // 已经接取
                QuestStateBean havedAccept = null;

                // 已经完成
                QuestStateBean finishAccept = null;

                // 角色数据
                CharacterBean characterData = GyUtils.Instance.FindMyPlayerData();

                foreach (JSONObject quest in questArr)
                {
                    string questId = (string)quest["gy_questId"];

                    JSONObject survep = quest["0"];
                    if (null == survep)
                    {
                        continue;
                    }
                    JSONObject complete = quest["1"];

                    JSONObject npcNode = survep["npc"];
                    if (null == npcNode)
                    {
                        continue;
                    }


                    //  == startscript
                    bool runEnd = null != survep["start"] || null != survep["end"] || null != survep["dayByDay"] ||
                        null != survep["dayOfWeek"] || null != survep["infoex"];

                    // Quests whose "0" node has any of these five fields never get an icon here.
                    if (runEnd)
                    {
                        continue;
                    }

                    int npcId = (int)npcNode;

                    JSONObject completeNpcNode = complete["npc"];
                    int npcId2;
                    if (null == completeNpcNode)
                    {
                        npcId2 = npcId;
                    }
                    else
                    {
                        npcId2 = (int)completeNpcNode;
                    }


                    // A missing character aborts the whole refresh, not just this quest, leaving
                    // no icon.
                    if (null == characterData)
                    {
                        return;
                    }

                    // 需求 等级
                    short lvmin = 0;
                    // The range is inclusive, and 32767 is the largest short, so a missing lvmax
                    // sets no upper bound. With lvmin 10, a level 9 character skips the quest.
                    short lvmax = 32767;

                    if (survep.HasField("lvmin"))
                    {
                        lvmin = (short)survep["lvmin"];
                    }

                    if (survep.HasField("lvmax"))
                    {
                        lvmax = (short)survep["lvmax"];
                    }


                    if (characterData.level < lvmin || characterData.level > lvmax)
                    {
                        continue;
                    }


                    // 需求 职业
                    JSONObject jobNode = survep["job"];
                    // A job node without a list skips the quest, and an empty list accepts any
                    // job; otherwise the character's jobId must be listed.
                    if (null != jobNode)
                    {
                        List<int> jobs = new List<int>();
                        List<JSONObject> jobArr = jobNode.list;
                        if (null == jobArr)
                        {
                            continue;
                        }

                        foreach (JSONObject job in jobArr)
                        {
                            int jobId = (int)job;
                            jobs.Add(jobId);
                        }

                        if (jobs.Count > 0 && !jobs.Contains((int)characterData.jobId))
                        {
                            continue;
                        }
                    }

                    JSONObject questNeeds = complete["quest"];

                    // npcExist means this NPC starts the quest, npcExist2 means it completes it;
                    // both can be true.
                    bool npcExist = npc.id == npcId;
                    bool npcExist2 = npcId2 == npc.id;

                    if (!(npcExist || npcExist2))
                    {
                        continue;
                    }


                    // State 2 is skipped and state 1 counts as in progress. No record, or any
                    // other recorded state, falls to the not-started branch.
                    GlobalCache.AllQuestState.TryGetValue(int.Parse(questId), out QuestStateBean questState);

                    // 已完成
                    if (null != questState && 2 == questState.state)
                    {
                        continue;
                    }

                    // 已经开始
                    if (null != questState && 1 == questState.state)
                    {
                        // 判断是否完成

                        if (npcExist2)
                        {
                            // == 可完成

                            // 需要完成的任务
                            bool canFinish = true;
                            // A required quest with a state needs a record whose state matches,
                            // and a missing record fails. One without a state must have no record
                            // at all; the state branch always continues or breaks, so that check
                            // runs only when state is absent. So {id 1000, state 2} needs quest
                            // 1000 at state 2, and {id 1001} needs quest 1001 never recorded.
                            if (null != questNeeds)
                            {
                                foreach (JSONObject quest2 in questNeeds.list)
                                {
                                    int questId2 = (int)quest2["id"];
                                    JSONObject stateNode = quest2["state"];

                                    // 判断状态

                                    if (null != stateNode)
                                    {
                                        sbyte state = (sbyte)stateNode;

                                        GlobalCache.AllQuestState.TryGetValue(questId2, out QuestStateBean state2);

                                        if (null == state2)
                                        {
                                            canFinish = false;
                                            break;
                                        }

                                        if (state == state2.state)
                                        {
                                            continue;
                                        }

                                        canFinish = false;
                                        break;
                                    }

                                    // 不判断状态
                                    if (GlobalCache.AllQuestState.ContainsKey(questId2))
                                    {
                                        canFinish = false;
                                        break;
                                    }
                                }
                            }

                            // 2017.10.20.
                            // 需要道具

                            QuestStateBeanEx questEx = questState.hotFixEx as QuestStateBeanEx;

                            // Required items come from the state's hotFixEx. A need count of 0
                            // means the item must not be in the inventory; any other count must be
                            // held. Every kill entry must then reach its needed count.
                            foreach (QuestEndNeedItemBean questItemCount in questEx.questEndNeedItemList)
                            {
                                int itemId = questItemCount.itemId;
                                int needCount = questItemCount.needCount;

                                // 完成任务不需要道具，需要装备
                                if (0 == needCount)
                                {
                                    canFinish = canFinish && null == GyUtils.GetInventoryItem(itemId);
                                    if (canFinish)
                                    {
                                        continue;
                                    }
                                    break;
                                }

                                if (!GyUtils.Instance.HaveItem(itemId, needCount))
                                {
                                    canFinish = false;
                                    break;
                                }
                            }

                            foreach (QuestEndKillMobBean killMobCount in questEx.questEndKillMobList)
                            {
                                if (killMobCount.killedCount < killMobCount.needKillCount)
                                {
                                    canFinish = false;
                                    break;
                                }
                            }


                            // At the completing NPC a quest goes to finishAccept only if every
                            // check passed; at a start-only NPC a started quest always shows as in
                            // progress.
                            if (canFinish)
                            {
                                finishAccept = questState;
                            }
                            else
                            {
                                havedAccept = questState;
                            }
                        }
                        else if (npcExist)
                        {
                            havedAccept = questState;
                        }
                    }
                    // 未开始
                    else if (npcExist)
                    {
                        // 需要道具
                        JSONObject items = survep["item"];
                        // A start item without a count, or with count 0, imposes nothing; an item
                        // node without a list skips the quest.
                        if (null != items)
                        {
                            List<JSONObject> itemList = items.list;
                            if (null == itemList)
                            {
                                continue;
                            }

                            bool ok = true;
                            foreach (JSONObject item in itemList)
                            {
                                int itemId = (int)item["id"];
                                int num = 0;
                                if (item.HasField("count"))
                                {
                                    num = (int)item["count"];
                                }
                                if (0 != num)
                                {
                                    ok = GyUtils.Instance.HaveItem(itemId, num);
                                    if (!ok)
                                    {
                                        break;
                                    }
                                }
                            }
                            if (!ok)
                            {
                                continue;
                            }
                        }

                        /// 判断 前置任务
                        JSONObject questNode = survep["quest"];
                        // Prerequisites use the same rule as the completion check. notEqual marks
                        // a state mismatch or missing record, and notExist marks a state-less
                        // prerequisite that already has a record.
                        if (null != questNode)
                        {
                            bool notExist = false;
                            bool notEqual = false;

                            foreach (JSONObject quest2 in questNode.list)
                            {
                                int questId2 = (int)quest2["id"];
                                JSONObject stateNode = quest2["state"];

                                // 判断状态

                                if (null != stateNode)
                                {
                                    sbyte state = (sbyte)stateNode;

                                    GlobalCache.AllQuestState.TryGetValue(questId2, out QuestStateBean state2);

                                    if (null == state2)
                                    {
                                        notEqual = true;
                                        break;
                                    }

                                    if (state == state2.state)
                                    {
                                        continue;
                                    }

                                    notEqual = true;
                                    break;
                                }

                                // 不判断状态
                                if (GlobalCache.AllQuestState.ContainsKey(questId2))
                                {
                                    notExist = true;
                                    break;
                                }
                            }

                            if (notExist || notEqual)
                            {
                                continue;
                            }
                        }

                        // Built only for display and kept in questState; it is not added to
                        // AllQuestState.
                        neverAccept = new QuestStateBean
                        {
                            npcId = npcId,
                            questId = int.Parse(questId),
                            state = 0
                        };
                    }
                }

                if (null != neverAccept)
                {
                    questState = neverAccept;

                    GameObject questObj = GyUtils.Instance.InstantiateGameObject("Assets/Resources/Prefabs/UI/Quest/QuestBulb.prefab", this.gameObject);
                    questIcon = questObj;

                    RectTransform questRt = questObj.transform as RectTransform;
                    // Each icon keeps its prefab x and sits 10 above the container height: a
                    // height of 80 gives y = 90.
                    questRt.anchoredPosition = new Vector2(questRt.anchoredPosition.x, npcHeight + 10);
                }
                else if (null != finishAccept)
                {
                    questState = finishAccept;

                    GameObject questObj = GyUtils.Instance.InstantiateGameObject("Assets/Resources/Prefabs/UI/Quest/QuestClosedBook.prefab", this.gameObject);
                    questIcon = questObj;

                    RectTransform questRt = questObj.transform as RectTransform;
                    questRt.anchoredPosition = new Vector2(questRt.anchoredPosition.x, npcHeight + 10);
                }
                else if (null != havedAccept)
                {
                    questState = havedAccept;

                    GameObject questObj = GyUtils.Instance.InstantiateGameObject("Assets/Resources/Prefabs/UI/Quest/QuestOpenedBook.prefab", this.gameObject);
                    questIcon = questObj;

                    RectTransform questRt = questObj.transform as RectTransform;
                    questRt.anchoredPosition = new Vector2(questRt.anchoredPosition.x, npcHeight + 10);
                }
            }
        }




        /// <summary>
        /// Loads the NPC's string node and shows its name label. When the node has more than one
        /// entry, speech starts after a random delay between 4 and 8.
        /// </summary>
        private void ShowNpcName()
        {
            GyUtils.Instance.GetWzStringOfNpc(npc.id, delegate (JSONObject npcRoot)
            {
                if (null == npc)
                {
                    return;
                }

                string name = (string)npcRoot["name"];

                GameObject prefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/Map/Npc/NpcName.prefab");
                GameObject nameObj = GyUtils.Instance.InstantiateGameObject(prefab, this.gameObject);

                Text text = nameObj.transform.Find("Text").GetComponent<Text>();
                text.text = name;

                if (1 == npcRoot.Count)
                {
                    return;
                }

                GyUtils.Instance.StartDelayExecute(delegate ()
                {
                    if (null == npc)
                    {
                        return;
                    }

                    // Speech starts at position 1, skipping the first entry.
                    NpcSpeak(this.gameObject, 1, npcRoot);
                }, Random.Range(4f, 8f));
            });
        }


        /// <summary>
        /// Shows one speech entry, then reschedules itself after a random 15 to 30. The chain
        /// continues until the object is destroyed or an entry is null.
        /// </summary>
        private void NpcSpeak(GameObject thiz, byte speakPage, JSONObject npcRoot)
        {
            if(!thiz)
            {
                return;
            }

            // Positions wrap to 1, never 0: with 4 entries the pages go 1, 2, 3, 1.
            if (speakPage >= npcRoot.Count)
            {
                speakPage = 1;
            }

            string speak = (string)npcRoot[speakPage];

            if (null == speak)
            {
                return;
            }

            // Off camera nothing is shown and the page does not advance, so the same entry is
            // tried next time.
            if (GyUtils.IsNearByCamera(thiz.transform.position))
            {
                Animation animate = thiz.GetComponentInChildren<Animation>();
                // Plays a random clip now and another after 5, choosing from the names
                // PlayAnimates collected.
                if (null != animate && aniNames.Count > 0)
                {
                    animate.Play(aniNames[Random.Range(0, aniNames.Count)]);

                    GyUtils.Instance.StartDelayExecute(delegate ()
                    {
                        if (null == animate)
                        {
                            return;
                        }

                        animate.Play(aniNames[Random.Range(0, aniNames.Count)]);
                    }, 5);
                }


                GameObject prefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/Map/Npc/NpcChat.prefab");
                GameObject chatObj = GyUtils.Instance.InstantiateGameObject(prefab, thiz);

                Transform textNode = chatObj.transform.Find("center/content/Text");

                speak = GyUtils.Instance.ParseAllTextColorAndId(speak);
                textNode.GetComponent<Text>().text = speak;

                RectTransform rt = chatObj.transform as RectTransform;
                rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, animateContainerTransform.sizeDelta.y + 10);

                // The bubble is placed relative to this NPC first, then moved to the shared npc
                // layer. SetParent keeps the world position, so the bubble stays above the NPC
                // until it is removed after 5 seconds.
                chatObj.transform.SetParent(GameObject.Find("GameCanvas/GamePanel/layer_7/npc").transform);
                Object.Destroy(chatObj, 5);

                ++speakPage;
            }

            GyUtils.Instance.StartDelayExecute(delegate ()
            {
                NpcSpeak(thiz, speakPage, npcRoot);
            }, Random.Range(15f, 30f));
        }
    }


    /// <summary>
    /// Describes one animation frame; it is Serializable so JsonUtility writes its fields, and
    /// ToString returns that JSON. PlayAnimates fills one per frame but builds the event string
    /// separately, with originX and originY keys.
    /// </summary>
    [System.Serializable]
    public class NpcSingleAnimateFrameData
    {
        // 必有
        public string nodeName;
        public string imagePath;

        /// <summary>
        /// Frame anchor point; PlayAnimates stores it with x already mirrored.
        /// </summary>
        public Vector2 origin;

        public override string ToString()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
