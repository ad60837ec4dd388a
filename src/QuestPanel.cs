/*
 * Fills a quest panel with three scroll lists. Quests with no entry in GlobalCache.AllQuestState
 * go to the can-start list, quests in state 1 to the in-progress list and quests in state 2 to the
 * ended list. Reload clears all three and adds up to pageLimit items to each, in numeric id order,
 * from GetQuestInfo. When a list is scrolled near its bottom, it fetches the data again and adds
 * its next batch. Each list has its own counter, which caps one batch, and a skip-id list that
 * remembers shown ids, so later batches continue where earlier ones stopped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PeltaRen;
using UnityEngine.Events;

namespace HotFix_Project
{
    public class QuestPanel : MonoBehaviour
    {
        /// <summary>
        /// Guards Awake so a second call from Reload does not replace the lists.
        /// </summary>
        bool isInitCompleted;
        /// <summary>
        /// Most items added to one list in one batch; Awake sets it to 20.
        /// </summary>
        int pageLimit;
        /// <summary>
        /// Items added to the can-start list in the current batch; reset to 0 when each batch
        /// starts.
        /// </summary>
        int canStartIndex;
        /// <summary>
        /// Ids already in the can-start list, kept across batches so they are not added twice.
        /// </summary>
        List<int> canStartSkipIdList;
        /// <summary>
        /// Same counter and id list for the in-progress quests (state 1).
        /// </summary>
        int startingIndex;
        List<int> startingSkipIdList;
        /// <summary>
        /// Same counter and id list for the ended quests (state 2).
        /// </summary>
        int endedIndex;
        List<int> endedSkipIdList;

        void Awake()
        {
            // Reload calls Awake directly, so the lists exist even if Unity has not run Awake yet;
            // the flag keeps this setup to a single run.
            if (isInitCompleted)
            {
                return;
            }
            isInitCompleted = true;
            pageLimit = 20;
            // A capacity of 1024 only presizes the lists; they grow if more ids are shown.
            canStartSkipIdList = new List<int>(1024);
            startingSkipIdList = new List<int>(1024);
            endedSkipIdList = new List<int>(1024);
        }

        private void Start()
        {
            // Needs a UICanvas object in the scene with the CharUI/QuestPanel hierarchy under it.
            Transform uiCanvas = GameObject.Find("UICanvas").transform;
            Transform viewPortTransform;

            viewPortTransform = uiCanvas.Find("CharUI/QuestPanel/CanStartScrollView");//可接任务
            viewPortTransform.GetComponent<ScrollRect>().onValueChanged.AddListener((v) =>
            {
                // normalizedPosition y runs from 1 at the top to 0 at the bottom, so a batch loads
                // only within the bottom 10 percent; every scroll event there starts a new fetch.
                if (v.y > 0.1f)
                {
                    return;
                }

                // The counter resets for each batch but the skip list does not: if 20 quests are
                // already shown, the next batch skips those 20 ids and adds the next 20 in id
                // order.
                GyUtils.Instance.GetQuestInfo((root) =>
                {
                    canStartIndex = 0;
                    Text rightPanelQuestName = uiCanvas.Find("CharUI/QuestPanel/QuestName").GetComponent<Text>();
                    Text rightPanelQuestLimit = uiCanvas.Find("CharUI/QuestPanel/QuestLimit").GetComponent<Text>();
                    Transform canStartParent = uiCanvas.Find("CharUI/QuestPanel/CanStartScrollView/Viewport/Content");
                    Transform startingParent = uiCanvas.Find("CharUI/QuestPanel/StartingScrollView/Viewport/Content");
                    Transform endedParent = uiCanvas.Find("CharUI/QuestPanel/EndedScrollView/Viewport/Content");

                    GameObject prefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/Quest/QuestItem.prefab");
                    List<string> keys = new List<string>(root.keys);
                    // Keys must be numeric strings, since int.Parse throws otherwise; sorting them
                    // as integers puts 9 before 12.
                    keys.Sort((o1, o2) =>
                    {
                        return int.Parse(o1).CompareTo(int.Parse(o2));
                    });
                    for (int i = 0, length = keys.Count; i < length; i++)
                    {
                        Transform parent = canStartParent;
                        string explainKey = "0";
                        int questId = int.Parse(keys[i]);
                        QuestStateBean q;
                        // A quest is startable when it has no entry in AllQuestState, is not
                        // already listed, and the batch still has room.
                        if (!GlobalCache.AllQuestState.TryGetValue(questId, out q) &&
                        !canStartSkipIdList.Contains(questId) &&
                        canStartIndex < pageLimit)
                        {
                            canStartIndex++;
                            canStartSkipIdList.Add(questId);
                            JSONObject r = root[keys[i]];
                            string questName = (string)r["name"];
                            // Explain text comes from key "0" for startable quests; it becomes an
                            // empty string when the cast yields null.
                            string questExplain = (string)r[explainKey] ?? "";
                            // The QuestItem fields are set right after AddComponent, before the
                            // component's Start runs.
                            QuestItem questItem = GyUtils.Instance.InstantiateGameObject(prefab, parent).AddComponent<QuestItem>();
                            questItem.questId = questId;
                            questItem.questName = questName;
                            questItem.questExplain = questExplain;
                            questItem.rightPanelQuestName = rightPanelQuestName;
                            questItem.rightPanelQuestLimit = rightPanelQuestLimit;
                        }
                    }
                });
            });

            viewPortTransform = uiCanvas.Find("CharUI/QuestPanel/StartingScrollView");//进行中
            viewPortTransform.GetComponent<ScrollRect>().onValueChanged.AddListener((v) =>
            {
                if (v.y > 0.1f)
                {
                    return;
                }

                GyUtils.Instance.GetQuestInfo((root) =>
                {
                    // Same batching as the can-start list, but only for quests in state 1, shown
                    // with explain key "1".
                    startingIndex = 0;
                    Text rightPanelQuestName = uiCanvas.Find("CharUI/QuestPanel/QuestName").GetComponent<Text>();
                    Text rightPanelQuestLimit = uiCanvas.Find("CharUI/QuestPanel/QuestLimit").GetComponent<Text>();
                    Transform canStartParent = uiCanvas.Find("CharUI/QuestPanel/CanStartScrollView/Viewport/Content");
                    Transform startingParent = uiCanvas.Find("CharUI/QuestPanel/StartingScrollView/Viewport/Content");
                    Transform endedParent = uiCanvas.Find("CharUI/QuestPanel/EndedScrollView/Viewport/Content");

                    GameObject prefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/Quest/QuestItem.prefab");
                    List<string> keys = new List<string>(root.keys);
                    keys.Sort((o1, o2) =>
                    {
                        return int.Parse(o1).CompareTo(int.Parse(o2));
                    });
                    for (int i = 0, length = keys.Count; i < length; i++)
                    {
                        Transform parent = canStartParent;
                        string explainKey = "0";
                        int questId = int.Parse(keys[i]);
                        QuestStateBean q;
                        if (GlobalCache.AllQuestState.TryGetValue(questId, out q))
                        {
                            // Entries in any other state are skipped by the else branch.
                            if (1 == q.state)
                            {
                                if (startingSkipIdList.Contains(questId) ||
                                    startingIndex >= pageLimit)
                                {
                                    continue;
                                }

                                startingIndex++;
                                startingSkipIdList.Add(questId);
                                parent = startingParent;
                                // ((sbyte)1).ToString() is "1", the explain key for in-progress
                                // quests.
                                explainKey = ((sbyte)1).ToString();
                            }
                            else
                            {
                                continue;
                            }

                            JSONObject r = root[keys[i]];
                            string questName = (string)r["name"];
                            string questExplain = (string)r[explainKey] ?? "";
                            QuestItem questItem = GyUtils.Instance.InstantiateGameObject(prefab, parent).AddComponent<QuestItem>();
                            questItem.questId = questId;
                            questItem.questName = questName;
                            questItem.questExplain = questExplain;
                            questItem.rightPanelQuestName = rightPanelQuestName;
                            questItem.rightPanelQuestLimit = rightPanelQuestLimit;
                        }
                    }
                });
            });

            viewPortTransform = uiCanvas.Find("CharUI/QuestPanel/EndedScrollView");//已经完成
            viewPortTransform.GetComponent<ScrollRect>().onValueChanged.AddListener((v) =>
            {
                if (v.y > 0.1f)
                {
                    return;
                }

                GyUtils.Instance.GetQuestInfo((root) =>
                {
                    // Same batching again for quests in state 2, with explain key "2".
                    endedIndex = 0;
                    Text rightPanelQuestName = uiCanvas.Find("CharUI/QuestPanel/QuestName").GetComponent<Text>();
                    Text rightPanelQuestLimit = uiCanvas.Find("CharUI/QuestPanel/QuestLimit").GetComponent<Text>();
                    Transform canStartParent = uiCanvas.Find("CharUI/QuestPanel/CanStartScrollView/Viewport/Content");
                    Transform startingParent = uiCanvas.Find("CharUI/QuestPanel/StartingScrollView/Viewport/Content");
                    Transform endedParent = uiCanvas.Find("CharUI/QuestPanel/EndedScrollView/Viewport/Content");

                    GameObject prefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/Quest/QuestItem.prefab");
                    List<string> keys = new List<string>(root.keys);
                    keys.Sort((o1, o2) =>
                    {
                        return int.Parse(o1).CompareTo(int.Parse(o2));
                    });
                    for (int i = 0, length = keys.Count; i < length; i++)
                    {
                        Transform parent = canStartParent;
                        string explainKey = "0";
                        int questId = int.Parse(keys[i]);
                        QuestStateBean q;
                        if (GlobalCache.AllQuestState.TryGetValue(questId, out q))
                        {
                            // Any state other than 2 is skipped, so the else-if branch below runs
                            // for every remaining entry.
                            if (2 != q.state)
                            {
                                continue;
                            }
                            else if (2 == q.state)
                            {
                                if (endedSkipIdList.Contains(questId) ||
                                    endedIndex >= pageLimit)
                                {
                                    continue;
                                }

                                endedIndex++;
                                endedSkipIdList.Add(questId);
                                parent = endedParent;
                                explainKey = ((sbyte)2).ToString();
                            }

                            JSONObject r = root[keys[i]];
                            string questName = (string)r["name"];
                            string questExplain = (string)r[explainKey] ?? "";
                            QuestItem questItem = GyUtils.Instance.InstantiateGameObject(prefab, parent).AddComponent<QuestItem>();
                            questItem.questId = questId;
                            questItem.questName = questName;
                            questItem.questExplain = questExplain;
                            questItem.rightPanelQuestName = rightPanelQuestName;
                            questItem.rightPanelQuestLimit = rightPanelQuestLimit;
                        }
                    }
                });
            });
        }

        /// <summary>
        /// 重新加载
        /// </summary>
        public void Reload()
        {
            // Makes sure the lists are allocated before they are cleared.
            Awake();
            // Clearing the counters and skip lists restarts every list from the lowest id.
            canStartIndex = 0;
            canStartSkipIdList.Clear();
            startingIndex = 0;
            startingSkipIdList.Clear();
            endedIndex = 0;
            endedSkipIdList.Clear();

            // The rebuild runs inside the callback, once the quest data has arrived.
            GyUtils.Instance.GetQuestInfo((root) =>
            {
                Transform uiCanvas = GameObject.Find("UICanvas").transform;
                Text rightPanelQuestName = uiCanvas.Find("CharUI/QuestPanel/QuestName").GetComponent<Text>();
                Text rightPanelQuestLimit = uiCanvas.Find("CharUI/QuestPanel/QuestLimit").GetComponent<Text>();
                Transform canStartParent = uiCanvas.Find("CharUI/QuestPanel/CanStartScrollView/Viewport/Content");
                Transform startingParent = uiCanvas.Find("CharUI/QuestPanel/StartingScrollView/Viewport/Content");
                Transform endedParent = uiCanvas.Find("CharUI/QuestPanel/EndedScrollView/Viewport/Content");
                // childCount is read before any new item is added, and Destroy takes effect only
                // after the current frame, so GetChild(i) stays valid here and the new items are
                // not removed.
                for (int i = 0, length = canStartParent.childCount; i < length; i++)
                {
                    Destroy(canStartParent.GetChild(i).gameObject);
                }
                for (int i = 0, length = startingParent.childCount; i < length; i++)
                {
                    Destroy(startingParent.GetChild(i).gameObject);
                }
                for (int i = 0, length = endedParent.childCount; i < length; i++)
                {
                    Destroy(endedParent.GetChild(i).gameObject);
                }

                GameObject prefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/Quest/QuestItem.prefab");
                List<string> keys = new List<string>(root.keys);
                keys.Sort((o1, o2) =>
                {
                    return int.Parse(o1).CompareTo(int.Parse(o2));
                });
                // One pass sorts each quest into a list: state 1 to in-progress, state 2 to ended,
                // and ids missing from AllQuestState to can-start, each list capped at pageLimit.
                for (int i = 0, length = keys.Count; i < length; i++)
                {
                    Transform parent = canStartParent;
                    string explainKey = "0";
                    int questId = int.Parse(keys[i]);
                    QuestStateBean q;
                    if (GlobalCache.AllQuestState.TryGetValue(questId, out q))
                    {
                        if (1 == q.state)
                        {
                            if (startingSkipIdList.Contains(questId) ||
                                startingIndex >= pageLimit)
                            {
                                continue;
                            }

                            startingIndex++;
                            startingSkipIdList.Add(questId);
                            parent = startingParent;
                            explainKey = ((sbyte)1).ToString();
                        }
                        else if (2 == q.state)
                        {
                            if (endedSkipIdList.Contains(questId) ||
                                endedIndex >= pageLimit)
                            {
                                continue;
                            }

                            endedIndex++;
                            endedSkipIdList.Add(questId);
                            parent = endedParent;
                            explainKey = ((sbyte)2).ToString();
                        }
                    }
                    else
                    {
                        // A quest missing from AllQuestState is startable; its parent and explain
                        // key keep their defaults.
                        if (canStartSkipIdList.Contains(questId) ||
                            canStartIndex >= pageLimit)
                        {
                            continue;
                        }

                        canStartIndex++;
                        canStartSkipIdList.Add(questId);
                    }

                    // Same item setup as the scroll batches, using the parent and explain key
                    // chosen above.
                    JSONObject r = root[keys[i]];
                    string questName = (string)r["name"];
                    string questExplain = (string)r[explainKey] ?? "";
                    QuestItem questItem = GyUtils.Instance.InstantiateGameObject(prefab, parent).AddComponent<QuestItem>();
                    questItem.questId = questId;
                    questItem.questName = questName;
                    questItem.questExplain = questExplain;
                    questItem.rightPanelQuestName = rightPanelQuestName;
                    questItem.rightPanelQuestLimit = rightPanelQuestLimit;
                }
            });
        }
    }
}
