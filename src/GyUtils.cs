/*
 * Static helpers for a game client's UI and combat. They build icon asset paths from item ids and
 * load the sprites into Image nodes, and decide whether a player can be hit in PvP from the attack
 * pattern and either the party list or the colour of the player's name. They also build paged
 * navigation bars for two shops, classify skill ids by digit arithmetic and fixed id lists, and
 * send small command packets over the channel socket. The frame animations (level-up, teleport,
 * effect folder) share one scheme: a node named "Idle" or "IdleImageCount_1" is reused or created,
 * renamed while it plays and fed frames from a JSON description. When the next frame index is
 * missing, the node is hidden and renamed back. Callbacks recheck the node because loads and
 * delays finish after it may have been destroyed.
 */
using BestHTTP.WebSocket;
using Cinemachine;
using ChineseConverter;
using PeltaRen;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

/// <summary>
/// Util工具类
/// </summary>
namespace HotFix_Project
{
    public partial class GyUtils
    {
        public static void ShowIcon(GameObject imageNode, int itemId, int quantity = 1, bool isRawImage = false)
        {
            string path;
            // The equipment check runs before the pet check, so an id that passes both is treated
            // as equipment.
            if (Instance.IsEquip(itemId))
            {
                // Equipment icons sit in a folder named by the full eight-digit padded id, so
                // 1302000 gives "/Character/{equipType}/01302000/info.icon.png".
                string bigQuestId = $"{itemId}".PadLeft(8, '0');
                string questHeader = bigQuestId.Substring(0, 4);
                string equipType = Instance.GetEquipType(itemId);
                path = "/Character/" + equipType + "/" + bigQuestId + "/info.icon" + (isRawImage ? "Raw" : "") + ".png";
            }
            else if (Instance.IsPet(itemId))
            {
                string itemType = Instance.GetItemType(itemId);
                // Pet icons use the unpadded id as their folder, with no four-digit grouping
                // level.
                path = string.Format("/Item/{0}/{1}/info.icon{2}.png", itemType, itemId, isRawImage ? "Raw" : "");
            }
            else
            {
                string itemType = Instance.GetItemType(itemId);
                string bigQuestId = $"{itemId}".PadLeft(8, '0');
                string questHeader = bigQuestId.Substring(0, 4);
                // Other items are grouped by the first four digits of the padded id. For example,
                // 1302000 pads to "01302000" with header "0130", giving
                // "/Item/{type}/0130/01302000.info.icon.png"; isRawImage turns the file name into
                // "info.iconRaw.png".
                path = "/Item/" + itemType + "/" + questHeader + "/" + bigQuestId + ".info.icon" + (isRawImage ? "Raw" : "") + ".png";
            }
            // The sprite arrives later, so the callback rechecks the node with Unity's null
            // comparison, which is also true for a destroyed object. Only then does it set the
            // sprite and resize the Image to the sprite's native size.
            Instance.GetImage(path, delegate (Sprite sprite)
            {
                if (null == imageNode)
                {
                    return;
                }
                Image image = imageNode.GetComponent<Image>();
                image.sprite = sprite;
                image.SetNativeSize();
            });

            // A quantity badge is drawn only for quantities other than 1, the default. It is added
            // at once and does not wait for the sprite.
            if (1 != quantity)
            {
                Instance.ShowQuantity(imageNode.transform, quantity);
            }
        }

        /// <summary>
        /// Sets bit 18 of the mask for attack patterns 1, 2 and 3 and returns it unchanged for any
        /// other pattern; mask 256 under pattern 2 becomes 256 | 262144 = 262400. OR-ing leaves an
        /// already set bit as it was.
        /// </summary>
        public static int AttachLayerMaskByAttackPattern(int mobInjuredLayerMask)
        {
            switch (AttackPattern.AttackPatternId)
            {
                case 1:
                case 2:
                case 3:
                    {
                        mobInjuredLayerMask = mobInjuredLayerMask | (1 << 18);
                        break;
                    }
            }

            return mobInjuredLayerMask;
        }

        /// <summary>
        /// A player can never be hit on a town map. Under pattern 1 only players missing from the
        /// online party list can be hit, and under pattern 3 only those whose name label is grey or
        /// red. Under pattern 2 and every other pattern the result is true.
        /// </summary>
        public static bool CanHitPlayerPVP(CharacterBean attackedPlayer)
        {
            if (MapLoader.isTown)
            {
                return false;
            }
            switch (AttackPattern.AttackPatternId)
            {
                case 1:
                    {
                        // Names are matched only against active entries of the online party list;
                        // offline party members are not checked and so can be hit.
                        List<PartyItem> partyItemNodes = FindOnlinePartyItem();
                        string attackedPlayerName = attackedPlayer.characterName;
                        foreach (PartyItem partyItemNode in partyItemNodes)
                        {
                            if (null != partyItemNode && attackedPlayerName == partyItemNode.characterName)
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                case 3:
                    {
                        // The label is read from a fixed child path; a player without that path
                        // cannot be hit under this pattern.
                        Transform characterNameText = attackedPlayer.transform.Find("CharacterName/Image/Text");
                        if (null == characterNameText)
                        {
                            return false;
                        }
                        // Unity's Color equality compares approximately; any colour other than
                        // grey or red means the player is not hittable.
                        Color color = characterNameText.GetComponent<Text>().color;
                        if (Color.grey == color)
                        {
                            return true;
                        }
                        else if (Color.red == color)
                        {
                            return true;
                        }
                        return false;
                    }
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Online entries come first, then offline ones, each in the order its scroll view's
        /// content yields them.
        /// </summary>
        public static List<PartyItem> FindAllPartyItem()
        {
            List<PartyItem> partyItemNodes = new List<PartyItem>();
            List<PartyItem> onlinePartyItems = FindOnlinePartyItem();
            List<PartyItem> offlinePartyItems = FindOfflinePartyItem();
            partyItemNodes.AddRange(onlinePartyItems);
            partyItemNodes.AddRange(offlinePartyItems);
            return partyItemNodes;
        }

        /// <summary>
        /// Walks a fixed path from the root object "UICanvas" to the online list's ScrollRect
        /// content and collects the PartyItem components beneath it. GetComponentsInChildren
        /// without arguments skips inactive objects, and any missing node on the path makes the
        /// chain throw NullReferenceException.
        /// </summary>
        public static List<PartyItem> FindOnlinePartyItem()
        {
            return new List<PartyItem>(GameObject.Find("UICanvas").transform.Find("CharUI")
                .transform.Find("UserListPanel/PartyList/OnlineScrollView").GetComponent<ScrollRect>().content.
                GetComponentsInChildren<PartyItem>());
        }

        /// <summary>
        /// Same lookup as FindOnlinePartyItem, but on the offline scroll view.
        /// </summary>
        public static List<PartyItem> FindOfflinePartyItem()
        {
            return new List<PartyItem>(GameObject.Find("UICanvas").transform.Find("CharUI")
                .transform.Find("UserListPanel/PartyList/OfflineScrollView").GetComponent<ScrollRect>().content.
                GetComponentsInChildren<PartyItem>());
        }

        /// <summary>
        /// Multiplies (byte + 1) over the 16 GUID bytes in a long, which wraps silently under C#'s
        /// default unchecked arithmetic. It then subtracts the current local tick count and prints
        /// the difference in lowercase hex; positive values carry no leading zeros and negative
        /// ones print as 16-digit two's complement, so the length varies.
        /// </summary>
        public static string GuidTo16String()
        {
            long i = 1;
            foreach (byte b in Guid.NewGuid().ToByteArray())
            {
                i *= ((int)b + 1);
            }
            return string.Format("{0:x}", i - DateTime.Now.Ticks);
        }

        public static long GuidToLongID()
        {
            // Reads the first eight of the GUID's 16 bytes as an Int64 in the platform's byte
            // order, so the id can be negative.
            return BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0);
        }

        /// <summary>
        /// Sends a packet holding only the USE_SKILL_CLEAR command short, with no payload.
        /// </summary>
        public static void UseSkillClear()
        {
            var _OutputStream = new DataOutputStream();
            _OutputStream.WriteShort(ChannelCommandConstants.USE_SKILL_CLEAR);
            WebSocketChannelClient.Send(_OutputStream.ToByteArray());
        }

        /// <summary>
        /// Replaces whatever detail component the node carries with one matching the item kind, so
        /// hovering or clicking shows the right panel for the new item.
        /// </summary>
        public static void ShowEquipOrItemDetail(GameObject node, IItem item)
        {
            PeltaRen.ShowEquipDetail showEquipDetail = node.GetComponent<PeltaRen.ShowEquipDetail>();
            if (null != showEquipDetail)
            {
                // DestroyImmediate removes the old component now rather than at the end of the
                // frame, so the node never holds both the old and the new detail component.
                Object.DestroyImmediate(showEquipDetail);
            }

            PeltaRen.ShowItemDetail showItemDetail = node.GetComponent<PeltaRen.ShowItemDetail>();
            if (null != showItemDetail)
            {
                Object.DestroyImmediate(showItemDetail);
            }

            if (Instance.IsEquip(item.GetItemId()))
            {
                showEquipDetail = node.AddComponent<PeltaRen.ShowEquipDetail>();
                // Equipment is handed over whole; the cast requires the IItem to be an
                // ItemEquipBean and throws InvalidCastException otherwise.
                showEquipDetail.itemEquipBean = (ItemEquipBean)item;
            }
            else
            {
                showItemDetail = node.AddComponent<PeltaRen.ShowItemDetail>();
                showItemDetail.itemId = item.GetItemId();
                showItemDetail.position = item.GetPosition();
                // hotFixEx is read as this namespace's ShowItemDetail, distinct from
                // PeltaRen.ShowItemDetail. Expiry, uid and the item go there, while id and
                // position go on the PeltaRen component.
                ShowItemDetail showItemDetailEx = showItemDetail.hotFixEx as ShowItemDetail;
                showItemDetailEx.expire = item.GetExpire();
                showItemDetailEx.itemUid = item.GetUid();
                showItemDetailEx.item = item;
            }
        }

        /// <summary>
        /// Rebuilds a pagination bar under parent in the order first, previous, a window of page
        /// numbers, next. A page index of 0 or below is treated as page 1.
        /// </summary>
        public static void LoadAuctionShopPages(Transform parent, int totalPages, int currentPageIndex)
        {
            if (currentPageIndex <= 0)
            {
                currentPageIndex = 1;
            }

            // Existing children are cleared first, so calling again replaces the bar instead of
            // appending to it.
            Instance.DeleteAllChildren(parent);

            // An Image on parent marks the bar as already styled, so the pivot, 40-unit height,
            // 40×40 cells and background colour are applied only on the first build. parent must
            // be a RectTransform with a GridLayoutGroup.
            if (null == parent.GetComponent<Image>())
            {
                (parent as RectTransform).pivot = new Vector2(0.5f, 1);
                RectTransform pageRect = parent as RectTransform;
                Vector2 sizeDelta = pageRect.sizeDelta;
                sizeDelta.y = 40;
                pageRect.sizeDelta = sizeDelta;
                GridLayoutGroup gridLayoutGroup = pageRect.GetComponent<GridLayoutGroup>();
                gridLayoutGroup.cellSize = new Vector2(40, 40);
                gridLayoutGroup.spacing = Vector2.zero;
                gridLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
                Image image = pageRect.gameObject.AddComponent<Image>();
                image.color = new Color(0.2f, 0.4f, 0.66f);
            }

            // With six or fewer pages, every page from 1 to totalPages is listed.
            int startPage = 1, endPage = totalPages;

            // With more pages, the window starts as the current page ±3, clipped to [1,
            // totalPages]. It is then widened by one page per side each step until it spans 6
            // (seven buttons) or PET_BUFF_ID steps have run. For 10 pages, page 5 gives 2..8 at
            // once, page 1 grows from 1..4 to 1..7, and page 10 grows from 7..10 to 4..10.
            if (totalPages > 6)
            {
                startPage = Mathf.Max(currentPageIndex - 3, startPage);
                endPage = Mathf.Min(currentPageIndex + 3, endPage);
                if (startPage >= endPage)
                {
                    // A current page past the end leaves start at or above end; page 15 of 10
                    // gives 12..10, which this resets to 4..10.
                    startPage = endPage - 6;
                }
                for (int i = 0; i < PET_BUFF_ID; ++i)
                {
                    if (endPage - startPage >= 6)
                    {
                        break;
                    }
                    startPage = Mathf.Max(currentPageIndex - 3 - i, 1);
                    endPage = Mathf.Min(currentPageIndex + 3 + i, totalPages);
                }
            }

            // The current index is clamped to the last shown page, so page 15 of 10 is highlighted
            // as 10. With totalPages 0 nothing is listed and the index becomes 0.
            if (currentPageIndex > endPage)
            {
                currentPageIndex = endPage;
            }

            Text textFirst = Instance.LoadTextMeshProUGUINode(parent, null);
            textFirst.text = S2T("首页");
            textFirst.fontSize = 14;

            // Each navigation component gets the total and the clamped current page, and works out
            // its target page from them itself.
            AuctionShopPageFirst auctionShopPageFirst = textFirst.gameObject.AddComponent<AuctionShopPageFirst>();
            auctionShopPageFirst.totalPages = totalPages;
            auctionShopPageFirst.currentPageIndex = currentPageIndex;

            Text textPrev = Instance.LoadTextMeshProUGUINode(parent, null);
            textPrev.text = "<";
            textPrev.fontSize = 14;

            AuctionShopPagePrev auctionShopPagePrev = textPrev.gameObject.AddComponent<AuctionShopPagePrev>();
            auctionShopPagePrev.totalPages = totalPages;
            auctionShopPagePrev.currentPageIndex = currentPageIndex;

            for (int page = startPage; page <= endPage; ++page)
            {
                Text text0 = Instance.LoadTextMeshProUGUINode(parent, $"{page}");
                text0.text = page.ToString();
                // The current page is drawn cyan, bold and at size 16, with no click component.
                // Every other number gets an index component holding its own page number.
                if (currentPageIndex == page)
                {
                    text0.fontSize = 16;
                    text0.color = Color.cyan;
                    text0.fontStyle = FontStyle.Bold;
                }
                else
                {
                    text0.fontSize = 14;

                    AuctionShopPageIndex auctionShopPageIndex = text0.gameObject.AddComponent<AuctionShopPageIndex>();
                    auctionShopPageIndex.totalPages = totalPages;
                    auctionShopPageIndex.currentPageIndex = page;
                }
            }

            Text textNext = Instance.LoadTextMeshProUGUINode(parent, null);
            textNext.text = ">";
            textNext.fontSize = 14;

            AuctionShopPageNext auctionShopPageNext = textNext.gameObject.AddComponent<AuctionShopPageNext>();
            auctionShopPageNext.totalPages = totalPages;
            auctionShopPageNext.currentPageIndex = currentPageIndex;
        }

        /// <summary>
        /// Same layout and window arithmetic as LoadAuctionShopPages. The bar is also placed at y
        /// -204 when first styled, and the cash shop item set is handed to every navigation
        /// component.
        /// </summary>
        public static void LoadCashShopPages(Transform parent, int totalPages, int currentPageIndex, HashSet<CashShopItemBean> cashShopItemBeans)
        {
            if (currentPageIndex <= 0)
            {
                currentPageIndex = 1;
            }

            Instance.DeleteAllChildren(parent);

            if (null == parent.GetComponent<Image>())
            {
                (parent as RectTransform).pivot = new Vector2(0.5f, 1);
                RectTransform pageRect = parent as RectTransform;
                Vector2 sizeDelta = pageRect.sizeDelta;
                sizeDelta.y = 40;
                pageRect.sizeDelta = sizeDelta;
                Vector2 anchoredPosition = pageRect.anchoredPosition;
                anchoredPosition.y = -204;
                pageRect.anchoredPosition = anchoredPosition;
                GridLayoutGroup gridLayoutGroup = pageRect.GetComponent<GridLayoutGroup>();
                gridLayoutGroup.cellSize = new Vector2(40, 40);
                gridLayoutGroup.spacing = Vector2.zero;
                gridLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
                Image image = pageRect.gameObject.AddComponent<Image>();
                image.color = new Color(0.2f, 0.4f, 0.66f);
            }

            int startPage = 1, endPage = totalPages;

            if (totalPages > 6)
            {
                startPage = Mathf.Max(currentPageIndex - 3, startPage);
                endPage = Mathf.Min(currentPageIndex + 3, endPage);
                if (startPage >= endPage)
                {
                    startPage = endPage - 6;
                }
                for (int i = 0; i < PET_BUFF_ID; ++i)
                {
                    if (endPage - startPage >= 6)
                    {
                        break;
                    }
                    startPage = Mathf.Max(currentPageIndex - 3 - i, 1);
                    endPage = Mathf.Min(currentPageIndex + 3 + i, totalPages);
                }
            }

            if (currentPageIndex > endPage)
            {
                currentPageIndex = endPage;
            }

            Text textFirst = Instance.LoadTextMeshProUGUINode(parent, null);
            textFirst.text = S2T("首页");
            textFirst.fontSize = 14;

            CashShopPageFirst cashShopPageFirst = textFirst.gameObject.AddComponent<CashShopPageFirst>();
            cashShopPageFirst.totalPages = totalPages;
            cashShopPageFirst.currentPageIndex = currentPageIndex;
            cashShopPageFirst.cashShopItemBeans = cashShopItemBeans;

            Text textPrev = Instance.LoadTextMeshProUGUINode(parent, null);
            textPrev.text = "<";
            textPrev.fontSize = 14;

            CashShopPagePrev cashShopPagePrev = textPrev.gameObject.AddComponent<CashShopPagePrev>();
            cashShopPagePrev.totalPages = totalPages;
            cashShopPagePrev.currentPageIndex = currentPageIndex;
            cashShopPagePrev.cashShopItemBeans = cashShopItemBeans;

            for (int page = startPage; page <= endPage; ++page)
            {
                Text text0 = Instance.LoadTextMeshProUGUINode(parent, $"{page}");
                text0.text = page.ToString();
                if (currentPageIndex == page)
                {
                    text0.fontSize = 16;
                    text0.color = Color.cyan;
                    text0.fontStyle = FontStyle.Bold;
                    // When the bar is built with page 1 current, the page's contents are loaded
                    // here through ChangePageInCashShop; for any other current page this method
                    // loads nothing.
                    if (1 == currentPageIndex)
                    {
                        ChangePageInCashShop(currentPageIndex, cashShopItemBeans);
                    }
                }
                else
                {
                    text0.fontSize = 14;

                    CashShopPageIndex cashShopPageIndex = text0.gameObject.AddComponent<CashShopPageIndex>();
                    cashShopPageIndex.totalPages = totalPages;
                    cashShopPageIndex.currentPageIndex = page;
                    cashShopPageIndex.cashShopItemBeans = cashShopItemBeans;
                }
            }

            Text textNext = Instance.LoadTextMeshProUGUINode(parent, null);
            textNext.text = ">";
            textNext.fontSize = 14;

            CashShopPageNext cashShopPageNext = textNext.gameObject.AddComponent<CashShopPageNext>();
            cashShopPageNext.totalPages = totalPages;
            cashShopPageNext.currentPageIndex = currentPageIndex;
            cashShopPageNext.cashShopItemBeans = cashShopItemBeans;
        }

        public static sbyte GetJobId(int skillId)
        {
            // Integer division drops the last four digits, so 1001004 gives 100.
            return (sbyte)(skillId / 10000);
        }

        public static sbyte GetJobTypeId(int skillId)
        {
            // Keeps the digits above the millions, so 1001004 gives 1 and 5221008 gives 5.
            return (sbyte)(skillId / 1000000);
        }

        /// <summary>
        /// 获取当前的职业
        /// </summary>
        /// <returns></returns>
        public static sbyte GetJobIndex(int skillId)
        {
            sbyte jobIndex = 0;
            // The job id is skillId without its last four digits; a job id of 0 maps to index 0.
            int jobId = skillId / 10000;
            if (jobId == 0)
            {
                jobIndex = 0;//冒险家
            }
            else if ((jobId % ((jobId / PET_BUFF_ID) * PET_BUFF_ID)) == 0)
            {
                jobIndex = 1;//新手冒险家
            }
            else if ((jobId % ((jobId / PET_BUFF_ID) * PET_BUFF_ID)) % 10 == 0)
            {
                jobIndex = 2;//1转
            }
            else if (1 == (jobId % ((jobId / PET_BUFF_ID) * PET_BUFF_ID)) % 10)
            {
                jobIndex = 3;//2转
            }
            else if (2 == (jobId % ((jobId / PET_BUFF_ID) * PET_BUFF_ID)) % 10)
            {
                jobIndex = 4;//3转
            }
            return jobIndex;
        }

        public static bool HaveLocalAudio(string url)
        {
            // url is appended right after "/Sound", so it needs a leading slash: "/Game/Click"
            // checks resourcePath + "/Sound/Game/Click.mp3".
            return File.Exists(instance.resourcePath + "/Sound" + url + ".mp3");
        }

        public static void PlayLevelUpAnimation(GameObject player)
        {
            // Reuses the AnimationEffect child named "Idle" after undoing the zero scale and
            // rotation a finished animation left, or creates a new image node. The rename below
            // means other lookups for "Idle" won't take this node while it plays.
            Transform animationEffect = player.transform.Find("AnimationEffect");
            Transform idle = animationEffect.Find("Idle");
            GameObject imageNode;
            if (null != idle)
            {
                imageNode = idle.gameObject;
                idle.localScale = Vector3.one;
                idle.localEulerAngles = Vector3.zero;
            }
            else
            {
                imageNode = Instance.LoadImageNode(animationEffect);
            }
            imageNode.name = "LevelUpAnimation";
            // Frames come from the "LevelUp" entry of the basic effect description; the callback
            // rechecks the node because the description loads later.
            Instance.GetJSON("/Effect/BasicEff.img.xml", delegate (JSONObject root)
            {
                if (null == imageNode)
                {
                    return;
                }
                PlayLevelUpAnimation(root["LevelUp"], imageNode, 0);
            }, true);
        }

        /// <summary>
        /// Shows the frame at index and schedules index + 1 after 0.1 s, recursing until the
        /// description has no entry at that index.
        /// </summary>
        private static void PlayLevelUpAnimation(JSONObject levelUpNode, GameObject imageNode, int index)
        {
            if (null == imageNode)
            {
                return;
            }
            // Frames are looked up here by integer index, while the teleport and effect-folder
            // loops look them up with the index as a string key.
            JSONObject obj = levelUpNode[index];
            if (null == obj)
            {
                // Zero scale hides the node, and the name "Idle" releases it for the next
                // animation on the same parent.
                imageNode.transform.localScale = Vector3.zero;
                imageNode.name = "Idle";
                return;
            }
            string path = $"/Effect/BasicEff/LevelUp.{index}.png";
            MapLoader.Instance.AnimationSpriteAtlas.GetImage(path, delegate (Sprite sprite)
            {
                if (null == imageNode)
                {
                    return;
                }
                // The frame origin is applied with x negated as the anchored position, so origin
                // (20, 30) places the image at (-20, 30).
                Vector2 origin = (Vector2)obj["origin"];
                origin.x = -origin.x;
                (imageNode.transform as RectTransform).anchoredPosition = origin;
                Image image = imageNode.GetComponent<Image>();
                image.sprite = sprite;
                image.SetNativeSize();
            });
            // The next frame is scheduled without waiting for this sprite's load, so frames
            // advance on a fixed 0.1 s clock.
            Instance.StartDelayExecute(() => { PlayLevelUpAnimation(levelUpNode, imageNode, ++index); }, 0.1f);
        }

        /// <summary>
        /// 通知服务器自己前往传送片
        /// </summary>
        public static void PlayTeleportAnimation()
        {
            var outputStream = new DataOutputStream();
            outputStream.WriteShort(ChannelCommandConstants.PLAY_TELEPORT_ANIMATION);
            // The payload is the command short followed by the long returned by
            // GetServerOnOpenTime.
            outputStream.WriteLong(GetServerOnOpenTime());
            WebSocketChannelClient.Send(outputStream.ToByteArray());
        }

        public static void PlayTeleportAnimation(GameObject player)
        {
            // Plays only for players near the local player; past this check it reuses the "Idle"
            // node just as the level-up effect does, but with the "Teleport" frames.
            if (!IsNearByMyPlayer(player.transform.position))
            {
                return;
            }
            Transform animationEffect = player.transform.Find("AnimationEffect");
            Transform idle = animationEffect.Find("Idle");
            GameObject imageNode;
            if (null != idle)
            {
                imageNode = idle.gameObject;
                idle.localScale = Vector3.one;
                idle.localEulerAngles = Vector3.zero;
            }
            else
            {
                imageNode = Instance.LoadImageNode(animationEffect);
            }
            imageNode.name = "TeleportAnimation";
            Instance.GetJSON("/Effect/BasicEff.img.xml", delegate (JSONObject root)
            {
                if (null == imageNode)
                {
                    return;
                }
                PlayTeleportAnimation(root["Teleport"], imageNode, 0, Vector2.zero);
            }, true);
        }

        public static void PlayTeleportAnimation(Vector2 anchoredPosition)
        {
            // Plays at a position on the shared effect layer instead of on a player, and does
            // nothing when that layer is absent.
            GameObject effect = GameObject.Find("GameCanvas/GamePanel/effect");
            if (null == effect)
            {
                return;
            }
            Transform idle = effect.transform.Find("Idle");
            GameObject imageNode;
            if (null != idle)
            {
                imageNode = idle.gameObject;
                idle.localScale = Vector3.one;
                idle.localEulerAngles = Vector3.zero;
            }
            else
            {
                imageNode = Instance.LoadImageNode(effect);
            }
            imageNode.name = "TeleportAnimation";
            Instance.GetJSON("/Effect/BasicEff.img.xml", delegate (JSONObject root)
            {
                if (null == imageNode)
                {
                    return;
                }
                PlayTeleportAnimation(root["Teleport"], imageNode, 0, anchoredPosition);
            }, true);
        }

        /// <summary>
        /// Works like the level-up frame loop, but each frame is placed at anchoredPosition plus
        /// the mirrored origin: base (100, 50) with origin (20, 30) gives (80, 80).
        /// </summary>
        private static void PlayTeleportAnimation(JSONObject teleportNode, GameObject imageNode, int index, Vector2 anchoredPosition)
        {
            if (null == imageNode)
            {
                return;
            }
            JSONObject obj = teleportNode[$"{index}"];
            if (null == obj)
            {
                imageNode.transform.localScale = Vector3.zero;
                imageNode.name = "Idle";
                return;
            }
            string path = $"/Effect/BasicEff/Teleport.{index}.png";
            MapLoader.Instance.AnimationSpriteAtlas.GetImage(path, delegate (Sprite sprite)
            {
                if (null == imageNode)
                {
                    return;
                }
                Vector2 origin = (Vector2)obj["origin"];
                origin.x = -origin.x;
                (imageNode.transform as RectTransform).anchoredPosition = anchoredPosition + origin;
                Image image = imageNode.GetComponent<Image>();
                image.sprite = sprite;
                image.SetNativeSize();
            });
            Instance.StartDelayExecute(() => { PlayTeleportAnimation(teleportNode, imageNode, ++index, anchoredPosition); }, 0.1f);
        }

        public static void PlayRootEffectFolderAnimation(GameObject player, string effectChildFolderName, string animateName, bool isFacingRight = false)
        {
            // Skipped for destroyed players and for positions not near the camera.
            if (!player)
            {
                return;
            }
            if (!IsNearByCamera(player.transform.position))
            {
                return;
            }
            Transform animationEffect = player.transform.Find("AnimationEffect");
            // The reusable node here is a container named "IdleImageCount_1" whose first child is
            // the image, so flipping and positioning act on the container.
            RectTransform idle = animationEffect.Find("IdleImageCount_1") as RectTransform;
            GameObject imageNode;
            if (null != idle)
            {
                imageNode = idle.GetChild(0).gameObject; ;
                idle.localScale = Vector3.one;
                idle.localEulerAngles = Vector3.zero;
            }
            else
            {
                idle = Instance.LoadNodeNotImage(animationEffect).transform as RectTransform;
                imageNode = Instance.LoadImageNode(idle);
            }
            // A Y rotation of 180 mirrors the container horizontally when facing right, and 0 is
            // used otherwise; this overrides the rotation reset above.
            idle.localEulerAngles = new Vector3(0, isFacingRight ? 180 : 0, 0);
            idle.anchoredPosition = Vector2.zero;
            idle.name = "RootEffectFolderAnimation";
            Instance.GetJSON($"/Effect/{effectChildFolderName}.img.xml", delegate (JSONObject root)
            {
                if (null == imageNode)
                {
                    return;
                }
                JSONObject animateNode = root;
                // animateName is a dot-separated path into the description, so "a.b" reads
                // root["a"]["b"]; a missing step stops here without playing anything.
                foreach (string item in animateName.Split('.'))
                {
                    animateNode = animateNode[item];
                    if (null == animateNode)
                    {
                        return;
                    }
                }
                PlayRootEffectFolderAnimation(imageNode, animateNode, effectChildFolderName, animateName, 0);
            }, true);
        }

        public static void PlayRootEffectFolderAnimation(string effectChildFolderName, string animateName, Vector2 anchoredPosition, bool isFacingRight = false)
        {
            // Converts the anchored position with AnchoredPositionToWorldPosition before the
            // camera check, then plays on the shared effect layer.
            if (!IsNearByCamera(AnchoredPositionToWorldPosition(anchoredPosition)))
            {
                return;
            }
            GameObject effect = GameObject.Find("GameCanvas/GamePanel/effect");
            if (null == effect)
            {
                return;
            }
            RectTransform idle = effect.transform.Find("IdleImageCount_1") as RectTransform;
            GameObject imageNode;
            if (null != idle)
            {
                imageNode = idle.GetChild(0).gameObject;
                idle.localScale = Vector3.one;
                idle.localEulerAngles = Vector3.zero;
            }
            else
            {
                idle = Instance.LoadNodeNotImage(effect, "Panel").transform as RectTransform;
                imageNode = Instance.LoadImageNode(idle);
            }
            idle.localEulerAngles = new Vector3(0, isFacingRight ? 180 : 0, 0);
            idle.anchoredPosition = anchoredPosition;
            idle.name = "RootEffectFolderAnimation";
            Instance.GetJSON($"/Effect/{effectChildFolderName}.img.xml", delegate (JSONObject root)
            {
                if (null == imageNode)
                {
                    return;
                }
                JSONObject animateNode = root;
                foreach (string item in animateName.Split('.'))
                {
                    animateNode = animateNode[item];
                    if (null == animateNode)
                    {
                        // On a missing step this variant hides the container and renames it back
                        // to "IdleImageCount_1" so it can be reused.
                        imageNode.transform.parent.localScale = Vector3.zero;
                        imageNode.transform.parent.name = "IdleImageCount_1";
                        return;
                    }
                }
                PlayRootEffectFolderAnimation(imageNode, animateNode, effectChildFolderName, animateName, 0);
            }, true);
        }

        public static Vector3 AnchoredPositionToWorldPosition(float x, float y)
        {
            // Shifts x by -400 and y by +300 with z 0, so (400, -300) maps to (0, 0, 0).
            return new Vector3(x - 400, y + 300);
        }

        public static Vector3 AnchoredPositionToWorldPosition(Vector2 anchoredPosition)
        {
            return new Vector3(anchoredPosition.x - 400, anchoredPosition.y + 300);
        }

        /// <summary>
        /// Frame loop for effect folders; when frames run out it hides and releases the parent
        /// container rather than the image itself.
        /// </summary>
        private static void PlayRootEffectFolderAnimation(GameObject imageNode, JSONObject animateNode, string effectChildFolderName, string animateName, int index)
        {
            if (null == imageNode)
            {
                return;
            }
            JSONObject obj = animateNode[$"{index}"];
            if (null == obj)
            {
                imageNode.transform.parent.localScale = Vector3.zero;
                imageNode.transform.parent.name = "IdleImageCount_1";
                return;
            }
            float delay = 0.1f;
            JSONObject jsonObject = obj["delay"];
            if (null != jsonObject)
            {
                // The frame's delay value is divided by 1000, so 120 shows the frame for 0.12 s;
                // frames without a delay use 0.1 s.
                delay = (float)jsonObject / 1000f;
            }
            // The file path repeats the dotted name: folder "Skill", name "a.b" and frame 2 give
            // "/Effect/Skill/a.b.2.png".
            string path = $"/Effect/{effectChildFolderName}/{animateName}.{index}.png";
            MapLoader.Instance.AnimationSpriteAtlas.GetImage(path, delegate (Sprite sprite)
            {
                if (null == imageNode)
                {
                    return;
                }
                Vector2 origin = (Vector2)obj["origin"];
                origin.x = -origin.x;
                (imageNode.transform as RectTransform).anchoredPosition = origin;
                Image image = imageNode.GetComponent<Image>();
                image.sprite = sprite;
                image.SetNativeSize();
            });
            // The next frame is scheduled after this frame's own delay, independent of when its
            // sprite finishes loading.
            Instance.StartDelayExecute(() => { PlayRootEffectFolderAnimation(imageNode, animateNode, effectChildFolderName, animateName, ++index); }, delay);
        }

        /// <summary>
        /// 是不是被动技能
        /// </summary>
        public static bool IsPassiveSkill(int skillId)
        {
            // A skill is passive when its thousands digit is 0: 5210000 gives 5210, last digit 0,
            // so it is passive; 1001004 gives 1001, so it is not.
            return ((skillId / 1000) % 10 == 0);
        }

        /// <summary>
        /// 技能有攻击动作
        /// (只管可在简单菜单中选择的)
        /// </summary>
        public static bool IsSkillHaveAttackMotion(int skillId)
        {
            // A fixed whitelist of ids; any id not listed, including newly added skills, returns
            // false until a case is added for it.
            switch (skillId)
            {
                case 1000://终极打击
                case 1001004://蜘蛛攻击
                case 1001005://跟对方说话
                case 1111003://双胞胎
                case 1111004://赛基
                case 1111005://嘲讽导弹
                case 1111006://冲锋
                case 1111008://蜘蛛追踪
                case 1121006://百命刺杀
                case 1121008://烈爆破
                case 1201006://虚空轰击
                case 1211002://天哮炮
                case 1221007://冰魄枪
                case 1221009://苍白闪电
                case 1221011://米拉尔冰矛
                case 1311001://愤怒爆发
                case 1311002://元素冲击
                case 1311003://地狱酷刑
                case 1311004://死亡突袭
                case 1311005://元素强化
                case 1311006://暗黑支配
                case 1321003://月光
                case 1321101://全力狂暴
                case 2001004://彻骨奋迅
                case 2001005://雷切
                case 2101004://智力缺陷
                case 2101005://豪力爆炸
                case 2111002://奇迹再临
                case 2111003://火魔爆炸
                case 2111004://溶火柱
                case 2111006://火焰领域
                case 2121001://狱火裂霹
                case 2121003://狱火轰炸
                case 2121006://海神震波
                case 2121007://气功结界
                case 2201004://冰之锁链
                case 2201005://暗夜羽刺
                case 2211002://雷光爆发
                case 2211003://落雷破碎
                case 2211004://上落落雷
                case 2211006://仲裁之刑
                case 2221001://雷光直击
                case 2221003://落雷强化
                case 2221006://寒冰领域
                case 2221007://天秤法则
                case 2301002://畔引导
                case 2301005://多重射击
                case 2311001://祝福法环
                case 2311004://召唤执政官
                case 2311005://董刀疗法
                case 2321001://神父新生
                case 2321006://神父愤怒
                case 2321007://神圣跳跃
                case 2321008://召唤宙斯
                case 3001004://光剑
                case 3001005://极速光剑
                case 3101003://铁甲冲击
                case 3101005://维龙的愤怒
                case 3111003://阔斧旋风
                case 3111004://英雄降临
                case 3111006://铁甲护盾
                case 3121003://嗜血玩偶
                case 3121004://加速射击
                case 3201003://空心追击
                case 3201005://穿燕风气
                case 3211003://撕裂长空
                case 3211004://黑箭
                case 3211006://半月战士
                case 3221001://贯钢之击
                case 3221003://锁身箭
                case 3221007://破魔追踪箭
                case 3221106://恶魔支配
                case 4001002://闪击之舞
                case 4001334://背袭
                case 4001344://夜行术
                case 4101005://暗袭
                case 4111003://断魂爪
                case 4111004://影闪现
                case 4111005://大爪痕
                case 4121003://飞镖投掷
                case 4121004://超级投掷
                case 4121007://影投掷
                case 4121008://居合抽劈
                case 4201004://毒药撒播
                case 4201005://袈裟斩
                case 4211002://毒远隔投
                case 4211004://暗升攻击
                case 4211006://毒药爆炸
                case 4221001://暴风手里剑
                case 4221003://忍者伏击
                case 4221004://飞斧围攻
                case 4221006://连环绝杀
                case 4221007://天诛
                case 5001001://滑铲
                case 5001002://机杖吸魔
                case 5001003://扳手攻击
                case 5101002://重机杖猛击
                case 5101003://能量补充
                case 5101004://气集炮
                case 5111002://直升气功炮
                case 5111004://机杖电甲
                case 5111006://冲击波
                case 5121001://加农炮弹
                case 5121002://疾步冲锋
                case 5121004://龙焰巨炮
                case 5121005://定向炮
                case 5121007://刀刃护盾
                case 5201001://终极爆弹
                case 5201002://海神冲击
                case 5201004://爆炸拳（无模式常用，该列表是从编辑器导出）
                case 5201006://暴歼拳
                case 5210000://拖尾
                case 5211004://火焰喷射器
                case 5211005://海神光波
                case 5211006://原子爆破
                case 5221003://追踪炮
                case 5221004://症挥枪击
                case 5221007://海神光炮
                case 5221008://血猫狙击
                    return true;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// 是否为射击技能球的技能
        /// </summary>
        /// <param name="skillId"></param>
        /// <returns></returns>
        public static bool IsSkillShootSkillBall(int skillId)
        {
            // An inverted list: the ids listed return false, and every other id, known or not,
            // returns true.
            switch (skillId)
            {
                case 1111008://蜘蛛追踪 监狱表示为直线追踪球（该方法暂时用作射击范围技能的区分，因直线追踪球由服务器计算范围）
                case 1201006://虚空轰击 监狱未找到
                case 1221011://米拉尔冰矛 监狱未找到
                case 1311006://暗黑支配 监狱表示为扩散型魔力波，只由一个魔力波判定
                case 2111002://奇迹再临 自射
                case 2111003://火魔爆炸 自射
                case 2111004://火炎柱 自射
                case 2121001://狱火裂霹 监狱表示为剩余生命少时自爆，自掉15%，生命多时横（竖）穿法阵原地爆
                case 2121007://气功结界 自射
                case 2211002://雷光爆发 自射
                case 2211004://上落落雷
                case 2221001://雷光直击 监狱表示为直线弧光的自爆
                case 2221007://天秤法则 监狱表示为自掉一半的HP，并不用注册技能范围
                case 2301002://畔引导 自射
                case 2311001://祝福法环
                case 2311004://召唤执政官 监狱表示为红色自爆
                case 2311005://董刀疗法
                case 2321001://神父新生 监狱表示为自爆
                case 2321006://神父愤怒 监狱未找到
                case 2321008://召唤宙斯 监狱搜索不到，推测光圈有伤害
                case 4111003://断魂爪 监狱表示为自爆
                case 4121004://超级投掷 监狱表示为直线追踪球轨迹（不注册范围）
                case 4121008://居合抽劈 监狱働表示为自爆
                case 4211004://暗升攻击 监狱表示为直接打到服务器地图上的怪物
                case 4211006://毒药爆炸 监狱表示为自爆
                case 4221004://飞斧围攻 监狱表示为自爆
                case 4221006://连环绝杀 监狱表示为自爆
                case 5201001://终极爆弹
                case 5221003://追踪炮 监狱为自爆
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// 是否为射击技能球并且需要范围判定的技能
        /// </summary>
        /// <param name="skillId"></param>
        /// <returns></returns>
        public static bool IsSkillShootSkillBallAndRangeCheck(int skillId)
        {
            // Only these five ids return true; all others return false.
            switch (skillId)
            {
                case 3101005://维龙的愤怒 监狱获取上下范围
                case 3111003://阔斧旋风 监狱获取上下范围
                case 3211003://撕裂长空 监狱获取上下范围
                case 3211004://黑箭 监狱获取上下范围
                case 5201002://海神冲击 监狱获取上下范围
                    return true;
                default:
                    break;
            }
            return false;
        }

        public static string CalcMD5(string str)
        {
            // Hashes the UTF-8 bytes of str, so the same text always gives the same digest
            // whatever the platform's default encoding.
            byte[] data = Encoding.UTF8.GetBytes(str);
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(data);
                // 获取 MD5 哈希值（32 字符）
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // "x2" writes each of the 16 hash bytes as two lowercase hex digits, so byte
                    // 10 becomes "0a".
                    sb.Append(hash[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
