/*
 * Drives in-game visuals and a few client requests. It covers Wz frame animations for skills, mobs
 * and darts, floating damage digits, bullets and skill balls, sounds resolved through Sound.wz,
 * equipment light effects, name tags and chat balloons, camera checks, spawn points, map state and
 * mob buffs. Most animations flow from GetWzSkillData or GetJSON through FindSkillFrames into
 * PlayWzAnimate or PlayWzAnimateAt, then a PlayFrames coroutine that resolves link frames with
 * GetRealNode and loads each image through GetImage. Nodes are named so later calls can find,
 * replace or reuse them; for example, an existing BorderLight or FlowLight child means no new
 * coroutine is started. Server requests are DataOutputStream packets of a command short, the
 * fields and GetServerOnOpenTime, sent through WebSocketChannelClient.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace HotFix_Project
{
    /// <summary>
    /// GyUtils: 游戏场景. 技能/怪物/飞镖特效, 伤害数字, 子弹和技能球, 声音, 装备光效, 角色节点, 宠物, 视口, 出生点, 换地图, 地图状态, 名片/勋章/聊天气泡.
    /// 特效节点: 角色的 "AnimationEffect" 下, 或 GameCanvas/GamePanel/effect 下; Wz 动画节点的子节点 "0", "1" ... 各有 origin, delay(毫秒)
    /// </summary>
    public partial class GyUtils
    {
        /// <summary>
        /// Effect nodes placed here take world positions from PlayWzAnimateAt. Damage numbers also
        /// fall back to this layer when MapLoader has no head number root.
        /// </summary>
        private const string EFFECT_LAYER_PATH = "GameCanvas/GamePanel/effect";

        /// <summary>GameCanvas/GamePanel/effect, 没有时 null</summary>
        private static Transform FindEffectLayer()
        {
            GameObject effect = GameObject.Find(EFFECT_LAYER_PATH);
            return null == effect ? null : effect.transform;
        }

        #region Wz 动画

        /// <summary>
        /// 逐帧播放 Wz 动画: 帧图片 {imagePath}.{帧}.png, 位置为 (-origin.x, origin.y); loop 时循环到节点销毁, 否则播完执行 done
        /// </summary>
        private static IEnumerator PlayFrames(Image image, JSONObject frames, string imagePath, bool loop, Action done)
        {
            // Open-ended loop over the frame keys "0", "1" and so on. It ends when a key is
            // missing, a link resolves to nothing, or the Image has been destroyed.
            for (int i = 0; ; i++)
            {
                // Unity's null comparison is true once the Image is destroyed, so deleting the
                // node stops the coroutine without calling done.
                if (null == image)
                {
                    yield break;
                }
                JSONObject frame = frames[i.ToString()];
                if (null == frame)
                {
                    // When looping, a missing key after at least one frame restarts at frame 0: i
                    // is set to -1 and the loop's ++ makes it 0. If there is no frame "0" at all,
                    // playback ends at once instead of spinning forever.
                    if (loop && i > 0)
                    {
                        i = -1;
                        continue;
                    }
                    break;
                }
                string motion = null;
                // realIndex starts as the key number and is replaced by the number at the end of a
                // link's path. A linked frame therefore loads the image of the frame it points to.
                short realIndex = (short)i;
                frame = GetRealNode(frame, ref motion, ref realIndex);
                if (null == frame)
                {
                    break;
                }
                RectTransform rt = image.rectTransform;
                // The image is shifted by the frame's origin with x negated. Origin (20, 30) gives
                // anchoredPosition (-20, 30).
                if (frame.HasField("origin"))
                {
                    Vector2 origin = (Vector2)frame["origin"];
                    rt.anchoredPosition = new Vector2(-origin.x, origin.y);
                }
                // The sprite may arrive later than this call, so the callback checks the Image
                // again in case the node is gone.
                Instance.GetImage($"{imagePath}.{realIndex}.png", sprite =>
                {
                    if (null == image)
                    {
                        return;
                    }
                    image.sprite = sprite;
                    image.SetNativeSize();
                });
                // Wz delay is in milliseconds, so 120 becomes 0.12 s. A missing, zero or negative
                // delay uses 0.1 s, so a frame never waits zero time.
                float delay = frame.HasField("delay") ? (float)frame["delay"] / 1000f : 0.1f;
                yield return new WaitForSeconds(delay > 0 ? delay : 0.1f);
            }
            // done runs only when playback ends by itself. For a loop, that happens only when
            // frame 0 is missing or a link breaks.
            done?.Invoke();
        }

        /// <summary>
        /// 在 parent 下建节点 name(同名的旧节点先删除)播放 Wz 动画; 朝右时绕 y 轴转 180 度; 不循环时播完删除节点
        /// </summary>
        private GameObject PlayWzAnimate(Transform parent, string name, JSONObject frames, string imagePath, bool facingRight, bool loop)
        {
            // DestroyImmediate removes the old node before the new one with the same name is
            // created, so later Find calls locate only the new node.
            Transform old = parent.Find(name);
            if (null != old)
            {
                Object.DestroyImmediate(old.gameObject);
            }
            GameObject node = LoadNodeNotImage(parent, name);
            // A 180-degree turn about y mirrors the sprite and its origin offset together.
            node.transform.localEulerAngles = new Vector3(0, facingRight ? 180 : 0, 0);
            Image image = LoadImageNode(node).GetComponent<Image>();
            // done destroys the node, so a non-looping animation removes itself after the last
            // frame. A looping one stays until its node is deleted elsewhere.
            StartCoroutine(PlayFrames(image, frames, imagePath, loop, () => Object.Destroy(node)));
            return node;
        }

        /// <summary>技能节点下的动画: skill/{id}/{kind}, 没有时 level/{level}/{kind}; imagePath 为对应的图片前缀</summary>
        private static JSONObject FindSkillFrames(JSONObject skill, int skillId, int level, string kind, out string imagePath)
        {
            // The base path uses the same three-digit folder and seven-digit id as GetWzSkillData.
            // Skill 2121006, level 5, kind "hit" becomes /Skill/212/skill.2121006.hit, or
            // /Skill/212/skill.2121006.level.5.hit when only the level node has it.
            imagePath = $"/Skill/{skillId / 10000:D3}/skill.{skillId:D7}";
            JSONObject frames = skill[kind];
            // The skill-wide node wins. The level node is consulted only when the kind is missing
            // at the top of the skill.
            if (null == frames && null != skill["level"] && null != skill["level"][level.ToString()])
            {
                frames = skill["level"][level.ToString()][kind];
                imagePath += $".level.{level}";
            }
            imagePath += "." + kind;
            return frames;
        }

        /// <summary>角色的特效父节点("AnimationEffect", 没有时角色本身)和朝向</summary>
        private static Transform FindAnimationEffect(GameObject player, out bool facingRight)
        {
            PeltaRen.CharacterLoader characterLoader = player.GetComponent<PeltaRen.CharacterLoader>();
            // Without a CharacterLoader the character is treated as facing left, so the animation
            // is not flipped.
            facingRight = null != characterLoader && characterLoader.IsFacingRight();
            Transform animationEffect = player.transform.Find("AnimationEffect");
            return null == animationEffect ? player.transform : animationEffect;
        }

        /// <summary>
        /// 角色身上播放技能的 kind 动画; Wz 节点有 repeat 时循环(到节点被删除)
        /// </summary>
        private void PlaySkillAnimateOnPlayer(GameObject player, int skillId, int level, string kind, string nodeName)
        {
            if (null == player)
            {
                return;
            }
            // player is checked again inside the callback because the Wz data may arrive after the
            // character has been destroyed.
            GetWzSkillData(skillId, skill =>
            {
                if (null == player)
                {
                    return;
                }
                JSONObject frames = FindSkillFrames(skill, skillId, level, kind, out string imagePath);
                if (null == frames)
                {
                    return;
                }
                Transform parent = FindAnimationEffect(player, out bool facingRight);
                // Wz repeat decides looping. The node name is fixed per skill and kind, so
                // replaying the same animation replaces the running one.
                PlayWzAnimate(parent, nodeName, frames, imagePath, facingRight, (bool)frames["repeat"]);
            });
        }

        /// <summary>
        /// 施放技能的特效: skill/{id}/effect, effect0, effect1 ..., 节点名 PlaySkillEffectAnimate_{技能}_{序号}
        /// </summary>
        public void PlaySkillEffectAnimate(GameObject player, int skillId, sbyte level)
        {
            if (null == player)
            {
                return;
            }
            GetWzSkillData(skillId, skill =>
            {
                if (null == player)
                {
                    return;
                }
                Transform parent = FindAnimationEffect(player, out bool facingRight);
                // Up to five effect layers can play. Each gets an index-suffixed name, so they
                // don't replace one another, but a second cast of the same skill replaces each of
                // them.
                string[] kinds = { "effect", "effect0", "effect1", "effect2", "effect3" };
                for (int i = 0; i < kinds.Length; i++)
                {
                    JSONObject frames = FindSkillFrames(skill, skillId, level, kinds[i], out string imagePath);
                    if (null == frames)
                    {
                        continue;
                    }
                    PlayWzAnimate(parent, $"PlaySkillEffectAnimate_{skillId}_{i}", frames, imagePath, facingRight, (bool)frames["repeat"]);
                }
            });
        }

        /// <summary>被技能作用的特效(skill/{id}/affected)</summary>
        public void PlaySkillAffectedAnimate(GameObject player, int skillId, int level)
        {
            PlaySkillAnimateOnPlayer(player, skillId, level, "affected", $"PlaySkillAffectedAnimate_{skillId}");
        }

        /// <summary>技能的特殊特效(skill/{id}/special)</summary>
        public void PlaySkillSpecialAnimate(GameObject player, int skillId, sbyte level)
        {
            PlaySkillAnimateOnPlayer(player, skillId, level, "special", $"PlaySkillSpecialAnimate_{skillId}");
        }

        /// <summary>在世界坐标 (x, y) 的特效层播放一段 Wz 动画(视口外不播)</summary>
        private void PlayWzAnimateAt(string name, JSONObject frames, string imagePath, float x, float y, bool facingRight)
        {
            Transform effect = FindEffectLayer();
            Vector3 position = new Vector3(x, y, 0);
            // Missing frames, a missing effect layer, or a position outside the camera view plus
            // margin skip the animation entirely.
            if (null == effect || null == frames || !IsNearByCamera(position))
            {
                return;
            }
            // Unlike PlayWzAnimate, existing nodes with this name are not removed, so hits at
            // several places can play at the same time.
            GameObject node = LoadNodeNotImage(effect, name);
            node.transform.position = position;
            node.transform.localEulerAngles = new Vector3(0, facingRight ? 180 : 0, 0);
            Image image = LoadImageNode(node).GetComponent<Image>();
            // Never looped, so the node is destroyed after its last frame.
            StartCoroutine(PlayFrames(image, frames, imagePath, false, () => Object.Destroy(node)));
        }

        /// <summary>
        /// 技能命中特效(skill/{id}/hit); hit 下分多段(0, 1 ...)时 motionType 选段, -1 为第 0 段
        /// </summary>
        public void PlaySkillHitAnimate(int skillId, sbyte level, float x, float y, bool flipX, int motionType = -1)
        {
            GetWzSkillData(skillId, skill =>
            {
                JSONObject hit = FindSkillFrames(skill, skillId, level, "hit", out string imagePath);
                if (null == hit)
                {
                    return;
                }
                // If child "0" has no origin and is not a link string, the hit node is treated as
                // a set of numbered sub-animations. motionType 2 with hit/2 present plays hit/2
                // with images ending .hit.2.N; motionType 5 with no hit/5 plays hit/0.
                JSONObject first = hit["0"];
                if (null != first && !first.HasField("origin") && !first.IsString)
                {
                    string index = motionType >= 0 && null != hit[motionType.ToString()] ? motionType.ToString() : "0";
                    hit = hit[index];
                    imagePath += "." + index;
                }
                PlayWzAnimateAt($"PlaySkillHitAnimate_{skillId}", hit, imagePath, x, y, flipX);
            });
        }

        /// <summary>技能的任一动画节点(skill/{id}/{node}), 播放在世界坐标 (x, y)</summary>
        public void PlaySkillNodeAnimate(int skillId, sbyte level, float x, float y, string node, bool facingRight)
        {
            GetWzSkillData(skillId, skill =>
            {
                JSONObject frames = FindSkillFrames(skill, skillId, level, node, out string imagePath);
                PlayWzAnimateAt($"PlaySkillNodeAnimate_{skillId}_{node}", frames, imagePath, x, y, facingRight);
            });
        }

        /// <summary>现金飞镖的命中特效(道具 Wz 的 hit), 播放在世界坐标 (x, y)</summary>
        public void PlayDartHitAnimate(int dartId, float x, float y, bool facingRight)
        {
            GetWzItemRootById(dartId, root =>
            {
                JSONObject hit = null == root ? null : root["hit"];
                if (null == hit)
                {
                    return;
                }
                // The image path is the type folder, then id / 10000 padded to four digits, then
                // the eight-digit id. For 2070000 that gives folder 0207 and the prefix
                // 02070000.hit.
                string imagePath = $"/Item/{GetItemType(dartId)}/{dartId / 10000:D4}/{dartId:D8}.hit";
                // Uses the same sub-animation test as PlaySkillHitAnimate, but sub-animation 0 is
                // always chosen.
                if (null != hit["0"] && !hit["0"].HasField("origin") && !hit["0"].IsString)
                {
                    hit = hit["0"];
                    imagePath += ".0";
                }
                PlayWzAnimateAt($"PlayDartHitAnimate_{dartId}", hit, imagePath, x, y, facingRight);
            });
        }

        /// <summary>掉落的金币: 节点上加 MesoAnimate(4 帧循环 /Item/{类型}/{id前4位}/{id8}.iconRaw.{帧}.png, 每帧 0.1 秒, 视口外不换图)</summary>
        public static void PlayMesoAnimation(GameObject node, string itemType, string id4, string id8, int frame)
        {
            // Only the type, prefix and id are copied onto the component. The frame cycling itself
            // is done by MesoAnimate.
            MesoAnimate mesoAnimate = node.AddComponent<MesoAnimate>();
            mesoAnimate.itemType = itemType;
            mesoAnimate.prev = id4;
            mesoAnimate.id = id8;
        }

        /// <summary>怪物攻击的特效(/Mob/{id}.img {motion}/info/effect), 在怪物节点下, 朝向跟随怪物</summary>
        public static void PlayMobAttackEffectAnimate(GameObject mob, int mobId, string motion)
        {
            // Off-screen mobs get no effect, and their Wz data is not even requested.
            if (null == mob || !IsNearByCamera(mob.transform.position))
            {
                return;
            }
            Instance.GetJSON($"/Mob/{mobId:D7}.img.xml", root =>
            {
                JSONObject info = null == root || null == root[motion] ? null : root[motion]["info"];
                JSONObject frames = null == info ? null : info["effect"];
                // The mob may have been destroyed while the JSON was loading, so it is checked
                // again here.
                if (null == mob || null == frames)
                {
                    return;
                }
                PeltaRen.MobMove mobMove = mob.GetComponent<PeltaRen.MobMove>();
                // A mob without MobMove is treated as facing left.
                bool facingRight = null != mobMove && mobMove.isFacingRight;
                // Not looped. The node name includes the motion, so the same attack playing again
                // on this mob replaces the previous effect.
                Instance.PlayWzAnimate(mob.transform, "MobAttackEffect_" + motion, frames, $"/Mob/{mobId:D7}/{motion}.info.effect", facingRight, false);
            }, true);
        }

        /// <summary>怪物范围技能落点的预警(/Mob/{id}.img {motion}/info/areaWarning), 在世界坐标 (x, y)</summary>
        public void PlayMobSkillAreaWarningAnimate(int mobId, string motion, int x, int y)
        {
            GetJSON($"/Mob/{mobId:D7}.img.xml", root =>
            {
                JSONObject info = null == root || null == root[motion] ? null : root[motion]["info"];
                JSONObject frames = null == info ? null : info["areaWarning"];
                // No checks are needed here because PlayWzAnimateAt ignores null frames and
                // off-screen positions.
                PlayWzAnimateAt($"MobSkillAreaWarning_{mobId}", frames, $"/Mob/{mobId:D7}/{motion}.info.areaWarning", x, y, false);
            }, true);
        }

        #endregion

        #region 声音

        /// <summary>本地或 Wz 的声音(占位 AudioClip, 以路径命名, 缓存); 同步回调, callback 可为空</summary>
        public void GetAudio(string path, Action<AudioClip> callback)
        {
            // The cache entry is rebuilt when it is absent or when the stored clip has been
            // destroyed.
            AudioClip clip;
            if (!GyResourceManager.AUDIO_CACHE.TryGetValue(path, out clip) || null == clip)
            {
                // A new AudioClip named by its path is stored under that path, so later calls with
                // the same path receive the same object.
                clip = new AudioClip();
                clip.name = path;
                GyResourceManager.AUDIO_CACHE[path] = clip;
            }
            callback?.Invoke(clip);
        }

        /// <summary>播放本地声音("/gy/warning.mp3")</summary>
        public static void PlayAudio(string path)
        {
            // PlayEffectAudio is passed as the callback and receives the cached clip
            // synchronously.
            Instance.GetAudio(path, PlayEffectAudio);
        }

        /// <summary>
        /// 声音 "/Skill/1001004.Hit" 的真实路径: 本地有该文件时原样返回; 否则查 Sound.wz(/Sound/Skill.img 的 1001004/Hit), 链接节点返回指向的路径; 都没有时 null
        /// </summary>
        public static string GetAudioRealPath(string path)
        {
            if (HaveLocalAudio(path))
            {
                return path;
            }
            // Splits off only the first segment: "/Skill/1001004.Hit" becomes ["Skill",
            // "1001004.Hit"]. A path with no second part returns null.
            string[] parts = path.TrimStart('/').Split(new[] { '/' }, 2);
            // The zip check runs before GetJSON, so a missing Sound file returns null without any
            // load being attempted.
            if (parts.Length < 2 || null == GyResourceManager.GetFileDataFromZip($"/Sound/{parts[0]}.img.xml"))
            {
                return null;
            }
            JSONObject root = null;
            // root is only set if GetJSON answers before returning. Otherwise node stays null and
            // the method returns null.
            Instance.GetJSON($"/Sound/{parts[0]}.img.xml", json => root = json, true);
            JSONObject node = root;
            // Dots in the remaining path walk child nodes, so "1001004.Hit" goes to 1001004 and
            // then Hit.
            foreach (string name in parts[1].Split('.'))
            {
                node = null == node ? null : node[name];
            }
            // Only string nodes containing a slash are resolved as links. A plain string value is
            // kept as the node itself.
            if (null != node && node.IsString && ((string)node).Contains("/"))
            {
                node = GetRealNode(node);
            }
            if (null == node)
            {
                return null;
            }
            List<string> names = new List<string>();
            // Rebuilds the resolved node's path by climbing to the root, finding each child's
            // index in parent.list and taking the key at that index. The root's own name is left
            // out, and a child not found among its parent's keys gives null.
            for (JSONObject child = node; null != child.ParentNode; child = child.ParentNode)
            {
                JSONObject parent = child.ParentNode;
                int index = parent.list.IndexOf(child);
                if (index < 0 || index >= parent.keys.Count)
                {
                    return null;
                }
                names.Insert(0, parent.keys[index]);
            }
            // Joins the collected keys with dots behind the first segment. A link resolving to
            // node 1001004/Hit2 in Skill.img gives "/Skill/1001004.Hit2".
            return 0 == names.Count ? null : $"/{parts[0]}/{string.Join(".", names)}";
        }

        #endregion

        #region 伤害数字

        /// <summary>
        /// 头顶数字: 图片 /Effect/BasicEff/{style}1.{数字}.png(第一位) 和 {style}0.{数字}.png; 显示在 MapLoader.ShowHeadNumberRoot(没有时特效层)的 anchoredPos 上方 offsetY;
        /// isRise 时 1 秒内上升并淡出, 否则 1 秒后消失
        /// </summary>
        private void ShowDamage(string style, long damage, Vector2 anchoredPos, float offsetY, bool isRise)
        {
            // MapLoader's head number root is preferred, and the effect layer is the fallback.
            // With neither present, nothing is shown.
            Transform root = null != MapLoader.Instance && null != MapLoader.Instance.ShowHeadNumberRoot ? MapLoader.Instance.ShowHeadNumberRoot : FindEffectLayer();
            if (null == root)
            {
                return;
            }
            // The container is named after the style, so several numbers with the same style can
            // exist under the same name at once.
            GameObject node = LoadNodeNotImage(root, style);
            RectTransform rt = (RectTransform)node.transform;
            Vector2 start = anchoredPos + new Vector2(0, offsetY);
            rt.anchoredPosition = start;
            // Each decimal digit becomes its own Image. The first digit uses the {style}1 image
            // set and the rest use {style}0: style NoRed with damage 1234 loads NoRed1.1.png, then
            // NoRed0.2.png, NoRed0.3.png and NoRed0.4.png.
            string digits = damage.ToString();
            List<Image> images = new List<Image>();
            // Critical hits get an extra effect image at the container origin. It is shifted and
            // faded together with the digits.
            if ("NoCri" == style)
            {
                Image effect = LoadImageNode(node, "effect").GetComponent<Image>();
                GetImage("/Effect/BasicEff/NoCri1.effect.png", sprite => { effect.sprite = sprite; effect.SetNativeSize(); });
                images.Add(effect);
            }
            float x = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                Image image = LoadImageNode(node, digits[i].ToString()).GetComponent<Image>();
                GetImage($"/Effect/BasicEff/{style}{(0 == i ? 1 : 0)}.{digits[i]}.png", sprite => { image.sprite = sprite; image.SetNativeSize(); });
                image.rectTransform.anchoredPosition = new Vector2(x, 0);
                // Digits are laid out left to right, each advanced by the width its Image reports
                // right after the sprite request was made.
                x += image.preferredWidth;
                images.Add(image);
            }
            foreach (Image image in images)
            {
                // Moving every image left by half the total width centers the number on the
                // anchor. Digit widths 10, 12 and 12 give x = 34, so each image moves 17 units
                // left.
                image.rectTransform.anchoredPosition -= new Vector2(x / 2, 0);
            }
            if (!isRise)
            {
                Object.Destroy(node, 1f);
                return;
            }
            // Over one second the number rises 50 units linearly. Alpha stays 1 for the first half
            // and then falls linearly to 0, so t = 0.75 gives 0.5.
            Transition(t =>
            {
                // Guards against the node being destroyed while the transition is still running.
                if (null == rt)
                {
                    return;
                }
                rt.anchoredPosition = start + new Vector2(0, 50 * t);
                foreach (Image image in images)
                {
                    Color color = image.color;
                    color.a = t < 0.5f ? 1 : 2 - 2 * t;
                    image.color = color;
                }
            }, 1f, () => Object.Destroy(node));
        }

        /// <summary>打怪的普通伤害(红)</summary>
        public void ShowRedDamage(int damage, Vector2 anchoredPos, float offsetY, bool isRise)
        {
            ShowDamage("NoRed", damage, anchoredPos, offsetY, isRise);
        }

        /// <summary>打怪的暴击伤害</summary>
        public void ShowCriDamage(int damage, Vector2 anchoredPos, float offsetY, bool isRise)
        {
            ShowDamage("NoCri", damage, anchoredPos, offsetY, isRise);
        }

        /// <summary>恢复量(蓝)</summary>
        public void ShowBlueDamage(long value, Vector2 anchoredPos, int offsetY, bool isRise)
        {
            ShowDamage("NoBlue", value, anchoredPos, offsetY, isRise);
        }

        /// <summary>角色受到的伤害(紫)</summary>
        public void ShowVioletDamage(int damage, Vector2 anchoredPos, int offsetY, bool isRise)
        {
            ShowDamage("NoViolet", damage, anchoredPos, offsetY, isRise);
        }

        #endregion

        #region 子弹和技能球

        /// <summary>特效层下名为 idleName 的空闲节点(恢复大小), 没有时 create 新建</summary>
        private static GameObject ReuseIdleNode(Transform effect, string idleName, Func<GameObject> create)
        {
            // Reuses the first idle node found by name and resets the scale and rotation a
            // previous use may have changed. Position and components are left for the caller to
            // set.
            Transform idle = effect.Find(idleName);
            GameObject node = null == idle ? create() : idle.gameObject;
            node.transform.localScale = Vector3.one;
            node.transform.localEulerAngles = Vector3.zero;
            return node;
        }

        /// <summary>
        /// ←114 的子弹(飞镖/箭): 特效层的图片节点(复用 "Bullet_Idle") 加 BulletCollisionCheck
        /// </summary>
        // ←114: UTF uid, int bulletId, short range, int itemId(飞镖/箭/子弹的道具 id)
        public void ShowBullet(GameObject player, int bulletId, short range, int itemId)
        {
            Transform effect = FindEffectLayer();
            if (null == effect || null == player)
            {
                return;
            }
            // Renaming the reused node to Bullet_{id} takes it out of the idle lookup.
            // DeleteBulletOrSkillBall finds it again by this name.
            GameObject node = ReuseIdleNode(effect, "Bullet_Idle", () => LoadImageNode(effect, "Bullet_Idle"));
            node.name = "Bullet_" + bulletId;
            // The collision component receives the shooter, ids and range through these fields.
            BulletCollisionCheck bullet = node.AddComponent<BulletCollisionCheck>();
            bullet.playerNode = player;
            bullet.bulletId = bulletId;
            bullet.itemId = itemId;
            bullet.range = range;
        }

        /// <summary>
        /// ←116 的技能球: 特效层的节点(复用 "PlaySkillBallAnimate_Idle", 子节点为图片) 加 SkillCollisionCheck, 循环播放 skill/{id}/ball
        /// </summary>
        // ←116: UTF uid, int skillId, sbyte mobCount(可打怪物数), sbyte skillLevel, short range, int ballId, int arrowId(召唤兽为攻击偏移)
        public void PlaySkillBallAnimate(GameObject player, int skillId, sbyte mobCount, sbyte skillLevel, short range, int ballId, int arrowId)
        {
            Transform effect = FindEffectLayer();
            if (null == effect || null == player)
            {
                return;
            }
            GameObject node = ReuseIdleNode(effect, "PlaySkillBallAnimate_Idle", () =>
            {
                GameObject created = LoadNodeNotImage(effect, "PlaySkillBallAnimate_Idle");
                LoadImageNode(created);
                return created;
            });
            // Renamed by ballId, which is the same id DeleteBulletOrSkillBall looks up under
            // "Shoot_Skill_".
            node.name = "Shoot_Skill_" + ballId;
            SkillCollisionCheck ball = node.AddComponent<SkillCollisionCheck>();
            ball.playerNode = player;
            ball.skillId = skillId;
            ball.skillLevel = skillLevel;
            ball.mobCount = mobCount;
            ball.range = range;
            ball.shootSkillCollisionCheckId = ballId;
            ball.arrowId = arrowId;
            // The animation starts only after the collision component is set up. The ball check
            // skips playback if the component was removed, for example by DeleteBulletOrSkillBall,
            // before the Wz data arrived.
            GetWzSkillData(skillId, skill =>
            {
                JSONObject frames = FindSkillFrames(skill, skillId, skillLevel, "ball", out string imagePath);
                if (null == frames || null == ball)
                {
                    return;
                }
                // Loops until the child Image is destroyed; done is null, so nothing runs
                // afterward. The coroutine handle is stored on the component.
                ball.playAnimateCoroutine = StartCoroutine(PlayFrames(node.GetComponentInChildren<Image>(), frames, imagePath, true, null));
            });
        }

        /// <summary>
        /// 子弹或技能球打中后: 删除本地节点("Bullet_{id}" / "Shoot_Skill_{id}" 的碰撞检测, 节点回到空闲), 并通知服务器
        /// </summary>
        // →211: int id, long time
        public static void DeleteBulletOrSkillBall(int id)
        {
            // Locally only the collision components are removed. The server is notified even when
            // no matching node exists.
            Transform effect = FindEffectLayer();
            if (null != effect)
            {
                Transform bullet = effect.Find("Bullet_" + id);
                if (null != bullet && null != bullet.GetComponent<BulletCollisionCheck>())
                {
                    // DestroyImmediate makes the removal take effect before this method continues.
                    Object.DestroyImmediate(bullet.GetComponent<BulletCollisionCheck>());
                }
                Transform ball = effect.Find("Shoot_Skill_" + id);
                if (null != ball && null != ball.GetComponent<SkillCollisionCheck>())
                {
                    Object.DestroyImmediate(ball.GetComponent<SkillCollisionCheck>());
                }
            }
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.DELETE_BULLET_OR_SKILL_BALL);
            dos.WriteInt(id);
            dos.WriteLong(GetServerOnOpenTime());
            WebSocketChannelClient.Send(dos.ToByteArray());
        }

        #endregion

        #region 装备光效

        /// <summary>"#RRGGBB" 或 "#RRGGBBAA"(# 可省), 空或格式不对时 null</summary>
        private static Color? ParseColor(string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return null;
            }
            hex = hex.TrimStart('#');
            // Only 6 or 8 hex digits are accepted once '#' is stripped. "#FF8800" parses to
            // 0xFF8800, while "#FFF" gives null.
            if ((6 != hex.Length && 8 != hex.Length) || !uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out uint value))
            {
                return null;
            }
            if (6 == hex.Length)
            {
                // A six-digit color gets full alpha appended, so 0xFF8800 becomes 0xFF8800FF.
                value = (value << 8) | 0xFF;
            }
            // Bytes are read as R, G, B, A from high to low, each scaled to 0..1: FF gives 1, 88
            // gives about 0.533, and 00 gives 0.
            return new Color((value >> 24 & 0xFF) / 255f, (value >> 16 & 0xFF) / 255f, (value >> 8 & 0xFF) / 255f, (value & 0xFF) / 255f);
        }

        /// <summary>parent 下名为 name 的图片节点(没有时新建), 颜色为空时删除节点并返回 null</summary>
        private static Image LoadLightNode(Transform parent, string name, Color? color)
        {
            // An existing child is reused, so repeated calls update its color in place instead of
            // adding more nodes.
            Transform old = null == parent ? null : parent.Find(name);
            // A null color, from an empty or invalid hex string, removes any existing node. This
            // lets the helpers clear a light after the item changes.
            if (null == color)
            {
                if (null != old)
                {
                    Object.Destroy(old.gameObject);
                }
                return null;
            }
            Image image = null == old ? Instance.LoadImageNode(parent, name).GetComponent<Image>() : old.GetComponent<Image>();
            image.color = color.Value;
            // Light overlays are kept from catching clicks meant for the slot underneath.
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// 装备格子的背景色(bgColor): parent 下最底层的 "BgColor" 节点, 大小和位置由 layout 设置
        /// </summary>
        public static void ShowBgColor(ItemEquipBeanEx ex, Transform parent, Action<RectTransform> layout)
        {
            Image image = LoadLightNode(parent, "BgColor", ParseColor(null == ex ? null : ex.bgColor));
            if (null == image)
            {
                return;
            }
            // Index 0 puts the background behind every other child of the slot.
            image.transform.SetAsFirstSibling();
            layout?.Invoke(image.rectTransform);
        }

        public static void ShowBgColor(ItemEquipBean bean, Transform parent, Action<RectTransform> layout)
        {
            ShowBgColor(null == bean ? null : bean.hotFixEx as ItemEquipBeanEx, parent, layout);
        }

        /// <summary>
        /// 装备格子的边框光(borderLightColor): parent 下图标后面的 "BorderLight" 节点, 以 period 秒为周期呼吸闪烁
        /// </summary>
        public static void ShowBorderLight(ItemEquipBeanEx ex, Transform parent, Action<RectTransform> layout, float period)
        {
            // Measured before LoadLightNode creates the node. Only the first show starts the
            // breathing coroutine, and later calls just recolor, so coroutines don't pile up.
            bool isNew = null == parent || null == parent.Find("BorderLight");
            Image image = LoadLightNode(parent, "BorderLight", ParseColor(null == ex ? null : ex.borderLightColor));
            if (null == image)
            {
                return;
            }
            // Placed first among siblings so the border light sits behind the icon.
            image.transform.SetAsFirstSibling();
            layout?.Invoke(image.rectTransform);
            if (isNew)
            {
                Instance.StartCoroutine(Breathe(image, period));
            }
        }

        public static void ShowBorderLight(ItemEquipBean bean, Transform parent, Action<RectTransform> layout, float period = 1.5f)
        {
            ShowBorderLight(null == bean ? null : bean.hotFixEx as ItemEquipBeanEx, parent, layout, period);
        }

        private static IEnumerator Breathe(Image image, float period)
        {
            float time = 0;
            while (null != image)
            {
                Color color = image.color;
                // Alpha follows a cosine between 0 and 1 with the given period, starting at 1. A
                // period below 0.1 is raised to 0.1, so zero or negative values never divide by
                // zero. With period 1.5, time 0.75 gives alpha 0.
                color.a = 0.5f + 0.5f * Mathf.Cos(time * 2 * Mathf.PI / Mathf.Max(period, 0.1f));
                image.color = color;
                // The coroutine ends by itself once the Image is destroyed.
                yield return null;
                time += Time.deltaTime;
            }
        }

        /// <summary>
        /// 装备图标的外发光(outLightColor): 图标后面一张同样的图, 放大 1 + 2 * size 倍, 节点 "OutLight"
        /// </summary>
        public static void ShowOutLight(ItemEquipBeanEx ex, Image icon, float size)
        {
            if (null == icon)
            {
                return;
            }
            Transform parent = icon.transform.parent;
            // The glow is a sibling of the icon, not a child, so scaling it leaves the icon's size
            // unchanged.
            Image image = LoadLightNode(parent, "OutLight", ParseColor(null == ex ? null : ex.outLightColor));
            if (null == image)
            {
                return;
            }
            RectTransform rt = image.rectTransform;
            RectTransform iconRt = icon.rectTransform;
            // Copies the sprite, anchors, pivot, position and size from the icon, then scales.
            // size 0.05 gives 1.1 times the icon.
            image.sprite = icon.sprite;
            rt.anchorMin = iconRt.anchorMin;
            rt.anchorMax = iconRt.anchorMax;
            rt.pivot = iconRt.pivot;
            rt.anchoredPosition = iconRt.anchoredPosition;
            rt.sizeDelta = iconRt.sizeDelta;
            rt.localScale = Vector3.one * (1 + 2 * size);
            // If the glow is above the icon, moving it to the icon's index pushes the icon one
            // place up, so the glow draws behind it. If the glow is already below, nothing
            // changes.
            if (rt.GetSiblingIndex() > iconRt.GetSiblingIndex())
            {
                rt.SetSiblingIndex(iconRt.GetSiblingIndex());
            }
        }

        public static void ShowOutLight(ItemEquipBean bean, Image icon, float size = 0.05f)
        {
            ShowOutLight(null == bean ? null : bean.hotFixEx as ItemEquipBeanEx, icon, size);
        }

        /// <summary>
        /// 装备图标的流光(flowLightColor): 图标下的 "FlowLight" 细条, 每 1.5 秒从左到右扫过一次
        /// </summary>
        public static void ShowFlowLight(ItemEquipBeanEx ex, Image icon)
        {
            if (null == icon)
            {
                return;
            }
            // As with the border light, only a newly created FlowLight starts its coroutine.
            bool isNew = null == icon.transform.Find("FlowLight");
            Image image = LoadLightNode(icon.transform, "FlowLight", ParseColor(null == ex ? null : ex.flowLightColor));
            if (null != image && isNew)
            {
                Instance.StartCoroutine(FlowLight(image, icon));
            }
        }

        public static void ShowFlowLight(ItemEquipBean bean, Image icon)
        {
            ShowFlowLight(null == bean ? null : bean.hotFixEx as ItemEquipBeanEx, icon);
        }

        private static IEnumerator FlowLight(Image image, Image icon)
        {
            float time = 0;
            while (null != image && null != icon)
            {
                // The icon's size is read every frame so the sweep follows resizes. Width is the
                // larger of the preferred and the set width.
                float width = Mathf.Max(icon.preferredWidth, icon.rectTransform.sizeDelta.x);
                RectTransform rt = image.rectTransform;
                rt.sizeDelta = new Vector2(4, Mathf.Max(icon.preferredHeight, icon.rectTransform.sizeDelta.y));
                // The 4-unit strip cycles every 1.5 s from 0 to the icon width, so time 0.75 puts
                // it at half width.
                rt.anchoredPosition = new Vector2(width * (time % 1.5f) / 1.5f, 0);
                yield return null;
                time += Time.deltaTime;
            }
        }

        #endregion

        #region 角色节点

        /// <summary>
        /// 新的角色节点(名字 name, 无父节点): 子节点 "ActionOffset"(外观) 和 "AnimationEffect"(特效), 加 PeltaRen.CharacterLoader(同时建热更 CharacterLoader)
        /// </summary>
        public GameObject CreatePlayer(string name)
        {
            // Created without a parent; the caller attaches the node to the scene.
            GameObject player = CreateNode(null, name, false);
            CreateNode(player.transform, "ActionOffset", false);
            CreateNode(player.transform, "AnimationEffect", false);
            player.AddComponent<PeltaRen.CharacterLoader>();
            return player;
        }

        /// <summary>删除 uid(或节点名为 uid)的角色节点</summary>
        public void RemovePlayer(string uid)
        {
            // The search includes inactive objects, and every matching character is destroyed, not
            // only the first.
            foreach (PeltaRen.CharacterLoader characterLoader in Object.FindObjectsOfType<PeltaRen.CharacterLoader>(true))
            {
                CharacterBean characterBean = characterLoader.GetComponent<CharacterBean>();
                if (uid == characterLoader.name || (null != characterBean && uid == characterBean.uid))
                {
                    Object.DestroyImmediate(characterLoader.gameObject);
                }
            }
        }

        /// <summary>商城画面的角色(CashShopCanvas 的 Panel/Player/CashShopPlayer)的热更 CharacterLoader</summary>
        public static CharacterLoader FindCashShopCharacterLoader()
        {
            GameObject cashShopCanvas = GameObject.Find("/CashShopCanvas");
            Transform player = null == cashShopCanvas ? null : cashShopCanvas.transform.Find("Panel/Player/CashShopPlayer");
            PeltaRen.CharacterLoader characterLoader = null == player ? null : player.GetComponent<PeltaRen.CharacterLoader>();
            // Returns the hot-fix loader stored in hotFixEx. The result is null if any node on the
            // path is missing or the extension has another type.
            return null == characterLoader ? null : characterLoader.hotFixEx as CharacterLoader;
        }

        public static bool IsMyPlayer(string uid)
        {
            // A null uid never matches the selected character.
            return null != uid && uid == GlobalCache.SelectedCharacterUid;
        }

        /// <summary>是 GM 并且隐身(isGm 和 visibleFlag 由服务器的指令设置)</summary>
        public static bool isGm;

        public static bool visibleFlag = true;

        public static bool IsGmAndVisibleFlagFalse()
        {
            return isGm && !visibleFlag;
        }

        /// <summary>
        /// 身上所有装备(位置 &lt; 0)的 Wz info/{wzName} 与潜能之和
        /// </summary>
        private static int SumEquippedStat(CharacterBean cb, string wzName, Func<ItemEquipPotentialBean, short> potential)
        {
            int total = 0;
            if (null == cb)
            {
                return total;
            }
            // Only equipped items (negative position) count, and each adds its Wz info value plus
            // its potential stat. Shoes with incSpeed 10 and potential speed 5, plus a cape with
            // no incSpeed, total 15.
            foreach (ItemEquipBean equip in cb.itemEquipList)
            {
                if (equip.position >= 0)
                {
                    continue;
                }
                // The Wz value is added only if the root is delivered during this call. An item
                // whose data is not loaded contributes only its potential.
                Instance.GetWzItemRootById(equip.equipId, root =>
                {
                    JSONObject value = null == root || null == root["info"] ? null : root["info"][wzName];
                    if (null != value)
                    {
                        total += value;
                    }
                });
                ItemEquipBeanEx ex = equip.hotFixEx as ItemEquipBeanEx;
                if (null != ex && null != ex.potentialBean)
                {
                    total += potential(ex.potentialBean);
                }
            }
            return total;
        }

        // PlayerMoveController 的初始移动速度和起跳速度; 装备的 incSpeed/incJump 为百分比
        private const float PLAYER_SPEED_X = 125f;
        private const float PLAYER_JUMP_SPEED = 555f;

        public static float CalcEquippedJumpAddition(CharacterBean cb)
        {
            // The total is a percent of the base: 15 gives 555 × 15 / 100 = 83.25 extra jump
            // speed.
            return PLAYER_JUMP_SPEED * SumEquippedStat(cb, "incJump", p => p.jump) / 100f;
        }

        public static float CalcEquippedSpeedAddition(CharacterBean cb)
        {
            // Same percent rule: an incSpeed total of 20 gives 125 × 20 / 100 = 25.
            return PLAYER_SPEED_X * SumEquippedStat(cb, "incSpeed", p => p.speed) / 100f;
        }

        /// <summary>使用中仍可跳跃的技能: 二段跳, 疾驰</summary>
        public static bool IsJumpAndUseSkill(int skillId)
        {
            switch (skillId)
            {
                case 4111006:
                case 5001005:
                    return true;
            }
            return false;
        }

        /// <summary>烟幕弹(4221006)范围内的角色不受攻击: 场景中启用的 Skill_4221006_Tile 节点的矩形(与角色同一坐标系)</summary>
        public static bool IsSkillInRect_4221006(Vector2 anchoredPos)
        {
            foreach (Skill_4221006_Tile tile in Object.FindObjectsOfType<Skill_4221006_Tile>())
            {
                // rect is in local space around the pivot. Adding anchoredPosition moves it into
                // the parent's space, so anchoredPos must be in that same space.
                RectTransform rt = tile.transform as RectTransform;
                Rect rect = rt.rect;
                rect.position += rt.anchoredPosition;
                // isActiveAndEnabled excludes tiles whose component is switched off, and any
                // single containing tile is enough.
                if (tile.isActiveAndEnabled && rect.Contains(anchoredPos))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region 名片戒指, 勋章, 聊天气泡

        /// <summary>身上(位置 &lt; 0)第一件 Wz info 有 infoName 的装备: 返回该值, 没有时 -1</summary>
        private static int FindEquippedInfoValue(CharacterBean cb, string infoName, out int equipId)
        {
            equipId = 0;
            int found = -1;
            if (null == cb)
            {
                return found;
            }
            foreach (ItemEquipBean equip in cb.itemEquipList)
            {
                // Once a value is found, later items are skipped, so the first equipped match in
                // list order wins.
                if (equip.position >= 0 || found >= 0)
                {
                    continue;
                }
                int id = equip.equipId;
                // found changes only if the Wz root arrives during this call. A value of 0 counts
                // as found, while a missing field leaves found at -1.
                Instance.GetWzItemRootById(id, root =>
                {
                    JSONObject value = null == root || null == root["info"] ? null : root["info"][infoName];
                    if (null != value)
                    {
                        found = value;
                    }
                });
                // equipId records the item that produced the value and stays 0 when nothing
                // matched.
                if (found >= 0)
                {
                    equipId = id;
                }
            }
            return found;
        }

        /// <summary>
        /// 名片戒指(Wz info/nameTag): 名字(CharacterName)背后的 "RingNameTag" 图片 /UI/NameTag/{nameTag}.c.png; 没戴时删除
        /// </summary>
        public static void ReloadRingNameTag(CharacterBean cb)
        {
            Transform nameTag = null == cb ? null : cb.transform.Find("CharacterName");
            if (null == nameTag)
            {
                return;
            }
            int style = FindEquippedInfoValue(cb, "nameTag", out _);
            // Not wearing a ring maps to a null color, which removes any existing RingNameTag.
            // Wearing one creates or reuses the node in white, so the sprite shows untinted.
            Image image = LoadLightNode(nameTag, "RingNameTag", style < 0 ? (Color?)null : Color.white);
            if (null == image)
            {
                return;
            }
            // Placed first under CharacterName so it renders behind the name.
            image.transform.SetAsFirstSibling();
            Transform nameImage = nameTag.Find("Image");
            RectTransform rt = image.rectTransform;
            if (null != nameImage)
            {
                RectTransform nameRt = nameImage as RectTransform;
                rt.anchorMin = nameRt.anchorMin;
                rt.anchorMax = nameRt.anchorMax;
                rt.pivot = nameRt.pivot;
                rt.anchoredPosition = nameRt.anchoredPosition;
                rt.sizeDelta = nameRt.sizeDelta;
            }
            Instance.GetImage($"/UI/NameTag/{style}.c.png", sprite =>
            {
                if (null != image)
                {
                    image.sprite = sprite;
                }
            });
        }

        /// <summary>
        /// 勋章(Wz info/medalTag): 名字(CharacterName)下方的 "MedalNameTag", 背景 /UI/NameTag/medal/{medalTag}.c.png, 文字为勋章名; 没戴时删除
        /// </summary>
        public static void ReloadMedalNameTag(CharacterBean cb)
        {
            Transform nameTag = null == cb ? null : cb.transform.Find("CharacterName");
            if (null == nameTag)
            {
                return;
            }
            int style = FindEquippedInfoValue(cb, "medalTag", out int medalId);
            Image image = LoadLightNode(nameTag, "MedalNameTag", style < 0 ? (Color?)null : Color.white);
            if (null == image)
            {
                return;
            }
            // Sits at a fixed offset of 20 units below the name tag's origin.
            image.rectTransform.anchoredPosition = new Vector2(0, -20);
            Instance.GetImage($"/UI/NameTag/medal/{style}.c.png", sprite =>
            {
                if (null != image)
                {
                    image.sprite = sprite;
                }
            });
            Transform textNode = image.transform.Find("Text");
            // The Text child is created only on the first call and reused afterward.
            Text text = null == textNode ? Instance.LoadTextMeshProUGUINode(image.transform, null) : textNode.GetComponent<Text>();
            text.alignment = TextAnchor.MiddleCenter;
            text.fontSize = 12;
            // The label is the name of the equipped item that supplied medalTag, looked up by its
            // id.
            Instance.GetItemNameById(medalId, name =>
            {
                if (null != text)
                {
                    text.text = name;
                }
            });
        }

        /// <summary>
        /// 角色头顶的聊天气泡 "ChatBalloon"(5 秒后消失): 背景 /UI/ChatBalloon/{样式}.c.png, 样式为聊天戒指的 Wz info/chatBalloon, 没戴时 0; 文字 "名字 : 内容"
        /// </summary>
        public static void ReloadRingChatBalloon(CharacterBean cb, string message)
        {
            if (null == cb)
            {
                return;
            }
            // Only one balloon exists at a time. The old one is removed at once so it never
            // coexists with the new node of the same name.
            Transform old = cb.transform.Find("ChatBalloon");
            if (null != old)
            {
                Object.DestroyImmediate(old.gameObject);
            }
            // Without a chat ring the lookup returns -1, which is clamped to style 0.
            int style = Mathf.Max(0, FindEquippedInfoValue(cb, "chatBalloon", out _));
            GameObject balloon = Instance.LoadImageNode(cb.transform, "ChatBalloon");
            RectTransform rt = (RectTransform)balloon.transform;
            rt.anchoredPosition = new Vector2(0, 90);
            Image image = balloon.GetComponent<Image>();
            image.raycastTarget = false;
            Instance.GetImage($"/UI/ChatBalloon/{style}.c.png", sprite =>
            {
                if (null != image)
                {
                    image.sprite = sprite;
                }
            });
            Text text = Instance.LoadTextMeshProUGUINode(balloon.transform, $"{cb.characterName} : {message}");
            text.alignment = TextAnchor.MiddleCenter;
            text.fontSize = 12;
            text.color = Color.black;
            // Width is capped at 160 plus 10 of padding, and height is the text height plus 6. A
            // text 200 wide and 14 high gives 170 × 20.
            rt.sizeDelta = new Vector2(Mathf.Min(text.preferredWidth, 160) + 10, text.preferredHeight + 6);
            // The balloon is destroyed 5 seconds after creation unless a newer message replaces it
            // first.
            Object.Destroy(balloon, 5f);
        }

        #endregion

        #region 查找

        /// <summary>按名字递归查找子孙节点(深度优先)</summary>
        public static Transform FindChild(Transform root, string name)
        {
            if (null == root)
            {
                return null;
            }
            // Each child is checked before its subtree is searched, so a match in an earlier
            // branch wins even if it is deeper.
            foreach (Transform child in root)
            {
                if (name == child.name)
                {
                    return child;
                }
                Transform found = FindChild(child, name);
                if (null != found)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>地图中编号为 index 的宠物(出现在 layer_7/pet 下, 走动后在所站 foothold 那一层的 pet 下)</summary>
        public static Pet FindPetBean(short index)
        {
            // Returns the first pet whose index matches, or null when none does.
            foreach (Pet pet in FindInGamePanel<Pet>())
            {
                if (index == pet.index)
                {
                    return pet;
                }
            }
            return null;
        }

        public static GameObject FindPet(short index)
        {
            Pet pet = FindPetBean(index);
            return null == pet ? null : pet.gameObject;
        }

        #endregion

        #region 视口和位置

        private static Cinemachine.CinemachineVirtualCamera virtualCamera;

        /// <summary>镜头看到的世界范围(宽, 高): 正交大小取虚拟镜头 "/CM vcam1" 的 Lens(没有时 Camera.main), 宽高比为屏幕的</summary>
        public static Vector2 GetViewportSize()
        {
            // The virtual camera is looked up once and kept in the static field. The lookup
            // repeats while it is missing or destroyed.
            if (null == virtualCamera)
            {
                GameObject vcam = GameObject.Find("/CM vcam1");
                virtualCamera = null == vcam ? null : vcam.GetComponent<Cinemachine.CinemachineVirtualCamera>();
            }
            Camera camera = Camera.main;
            // Orthographic size falls back in order: virtual camera lens, main camera, then
            // resolution.
            float size = null != virtualCamera ? virtualCamera.m_Lens.OrthographicSize : null != camera ? camera.orthographicSize : resolution;
            float aspect = null != camera ? camera.aspect : Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
            // Returns full width and height: size 360 with aspect 16/9 gives 1280 × 720.
            return new Vector2(2 * size * aspect, 2 * size);
        }

        // 视口外留出的边距(世界单位)
        private const float NEAR_BY_MARGIN = 100f;

        private static bool IsNearBy(Vector3 center, Vector3 position)
        {
            // Half the view plus a 100-unit margin on each axis. A 1280 × 720 view gives half
            // extents of 740 × 460 around the center.
            Vector2 half = GetViewportSize() * 0.5f + new Vector2(NEAR_BY_MARGIN, NEAR_BY_MARGIN);
            return Mathf.Abs(position.x - center.x) <= half.x && Mathf.Abs(position.y - center.y) <= half.y;
        }

        /// <summary>世界坐标在镜头视口内(含边距); 没有镜头时 true</summary>
        public static bool IsNearByCamera(Vector3 position)
        {
            Camera camera = Camera.main;
            // Without a main camera every position counts as near, so nothing is culled.
            return null == camera || IsNearBy(camera.transform.position, position);
        }

        /// <summary>世界坐标在以自己角色为中心的一个视口内(含边距); 没有自己的角色时 false</summary>
        public static bool IsNearByMyPlayer(Vector3 position)
        {
            GameObject myPlayer = Instance.FindMyPlayer();
            return null != myPlayer && IsNearBy(myPlayer.transform.position, position);
        }

        public static Vector3 SubtractionVector3(Vector3 a, Vector3 b)
        {
            return a - b;
        }

        /// <summary>地图中所有出生点("sp" 传送口)</summary>
        private static List<Portal> FindSpawnPoints()
        {
            List<Portal> spawnPoints = new List<Portal>();
            GameObject portals = GameObject.Find("GameCanvas/GamePanel/portal");
            if (null == portals)
            {
                return spawnPoints;
            }
            foreach (Portal portal in portals.GetComponentsInChildren<Portal>(true))
            {
                if ("sp" == portal.pn)
                {
                    spawnPoints.Add(portal);
                }
            }
            return spawnPoints;
        }

        private static Vector2 PortalAnchoredPosition(Portal portal)
        {
            // Shifts the portal's Wz x and y by VIEW_CENTER and negates y for anchoredPosition.
            // Portal (100, 50) with VIEW_CENTER (0, 0) gives (100, -50).
            return new Vector2(portal.x + GlobalConstants.VIEW_CENTER.x, -(portal.y + GlobalConstants.VIEW_CENTER.y));
        }

        /// <summary>放到当前出生点(Wz 传送口编号为 GlobalCache.MapSpawnPoint 的 "sp", 没有时第一个 "sp")</summary>
        public void UpdatePositionToSpawnPoint(RectTransform rt)
        {
            List<Portal> spawnPoints = FindSpawnPoints();
            if (0 == spawnPoints.Count)
            {
                return;
            }
            // The portal index is compared as a string with MapSpawnPoint.ToString(). When nothing
            // matches, the first "sp" portal found is used.
            Portal spawnPoint = spawnPoints.Find(p => GlobalCache.MapSpawnPoint.ToString() == p.index) ?? spawnPoints[0];
            rt.anchoredPosition = PortalAnchoredPosition(spawnPoint);
        }

        /// <summary>放到随机一个出生点</summary>
        public void UpdatePositionToSpawnPointRandom(RectTransform rt)
        {
            List<Portal> spawnPoints = FindSpawnPoints();
            if (0 == spawnPoints.Count)
            {
                return;
            }
            // The int overload of Random.Range excludes the upper bound, so indexes 0..Count-1 are
            // all possible.
            rt.anchoredPosition = PortalAnchoredPosition(spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Count)]);
        }

        /// <summary>节点和所有子孙节点的 layer 设为父节点的 layer</summary>
        public static void SetLayerRecursivelyFromParentLayer(Transform node)
        {
            if (null == node || null == node.parent)
            {
                return;
            }
            // Uses the parent's layer for the whole subtree; a node with no parent is left
            // unchanged.
            SetLayerRecursively(node, node.parent.gameObject.layer);
        }

        private static void SetLayerRecursively(Transform node, int layer)
        {
            node.gameObject.layer = layer;
            foreach (Transform child in node)
            {
                SetLayerRecursively(child, layer);
            }
        }

        /// <summary>
        /// 把虚拟镜头 "/CM vcam1" 限制在地图范围内: 有 VR 区域时用 VR, 否则左右用最边上的 Foothold; 地图比视口小时居中
        /// </summary>
        public static void ResetCinemachineConfiner()
        {
            GameObject vcam = GameObject.Find("/CM vcam1");
            // leftMost greater than rightMost means the map bounds are not set, so the camera is
            // left where it is.
            if (null == vcam || MapLoader.leftMost > MapLoader.rightMost)
            {
                return;
            }
            Vector2 half = GetViewportSize() * 0.5f;
            Vector3 position = vcam.transform.position;
            MapLoader mapLoader = MapLoader.Instance;
            // With a VR area both axes are clamped. Otherwise only x is clamped and y is left as
            // it is.
            if (null != mapLoader && mapLoader.isHave_VRTop)
            {
                position.x = ClampCenter(position.x, mapLoader.vrLeft, mapLoader.vrRight, half.x);
                position.y = ClampCenter(position.y, mapLoader.vrBottom, mapLoader.vrTop, half.y);
            }
            else
            {
                position.x = ClampCenter(position.x, MapLoader.leftMost, MapLoader.rightMost, half.x);
            }
            vcam.transform.position = position;
        }

        private static float ClampCenter(float value, float min, float max, float half)
        {
            // If the range is no wider than the view, the camera sits at the middle of the range;
            // otherwise it stays half a view inside each edge. min 0, max 2000, half 640 clamps to
            // 640..1360, while max 1000 centers at 500.
            return max - min <= 2 * half ? (min + max) / 2 : Mathf.Clamp(value, min + half, max - half);
        }

        #endregion

        #region 地图

        /// <summary>
        /// 换地图(画面已淡入黑): 请求服务器, 服务器回 ←20(载入地图, 放到传送口) 或 ←22(失败)
        /// </summary>
        // →20: int mapId, UTF portalName, long time
        public static void ChangeMap(int mapId, string portalName)
        {
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.CHANGE_MAP);
            dos.WriteInt(mapId);
            // A null portal name is sent as an empty string.
            dos.WriteUTF(portalName ?? "");
            dos.WriteLong(GetServerOnOpenTime());
            WebSocketChannelClient.Send(dos.ToByteArray());
        }

        /// <summary>
        /// 地图环境变化: 地图物件中 Wz 名字(obj/name)为 name 的, state 为 0 时隐藏, 否则显示
        /// </summary>
        public static void EnvironmentChange(string name, int state)
        {
            GameObject gamePanel = GameObject.Find("GameCanvas/GamePanel");
            if (null == gamePanel)
            {
                return;
            }
            foreach (LayerObjRender obj in gamePanel.GetComponentsInChildren<LayerObjRender>(true))
            {
                // Matches on the Wz obj name, skipping objects without Wz data. Inactive objects
                // are included so hidden ones can be shown again.
                if (null != obj.obj && name == (string)obj.obj["name"])
                {
                    obj.gameObject.SetActive(0 != state);
                }
            }
        }

        /// <summary>当前地图的 info/fieldLimit 有该限制</summary>
        public static bool IsFieldLimit(FieldLimit limit)
        {
            // Without a MapLoader there is no limit. The enum value is tested as a bit mask
            // against fieldLimit.
            return null != MapLoader.Instance && 0 != (MapLoader.Instance.fieldLimit & (int)limit);
        }

        /// <summary>本客户端负责模拟地图中的怪物</summary>
        public static bool IsMainClient()
        {
            return PeltaRen.MobMove.isMainClient;
        }

        public static bool IsOpenNpc()
        {
            return NpcHandler.openedNpcId > 0;
        }

        public static bool IsOpenTrade()
        {
            return null != GameObject.Find("TradingRoomPanel");
        }

        // 扎昆(身体和手臂)和暗黑龙王(各部位)的怪物 id
        public static bool IsZhaKun(int mobId)
        {
            return 8800000 <= mobId && mobId <= 8800010;
        }

        public static bool IsHeiLong(int mobId)
        {
            return 8810000 <= mobId && mobId <= 8810026;
        }

        /// <summary>预先读入 BOSS(扎昆, 暗黑龙王)的 Wz 数据</summary>
        public void PreloadBoss()
        {
            // Walks 8800000..8800010, then jumps to 8810000..8810026. Ids whose Wz file is not in
            // the zip are skipped.
            for (int mobId = 8800000; mobId <= 8810026; mobId = 8800010 == mobId ? 8810000 : mobId + 1)
            {
                string path = $"/Mob/{mobId:D7}.img.xml";
                if (null != GyResourceManager.GetFileDataFromZip(path))
                {
                    GetJSON(path, null, true);
                }
            }
        }

        /// <summary>
        /// 怪物加异常状态: 加入 buffs(数值取技能该级的 Wz 数据), 冰冻/麻痹/眩晕改移动状态, 中毒/冰冻/麻痹改颜色, 头上 "Buff_{技能}" 播放 mob 动画
        /// </summary>
        public static void MobAddBuff(int mobIndex, int skillId, sbyte level)
        {
            PeltaRen.Mob mob = Instance.FindMob(mobIndex);
            if (null == mob)
            {
                return;
            }
            // Re-applying a skill replaces its earlier buff entry instead of stacking a second
            // one.
            mob.buffs.RemoveAll(buff => skillId == buff.skillId);
            SkillBuffBeanEx ex = new SkillBuffBeanEx();
            SkillBuffBean skillBuffBean = new SkillBuffBean { skillId = skillId, skillLevel = level, hotFixEx = ex };
            mob.buffs.Add(skillBuffBean);
            // Missing Wz fields default to 0. The values are written into the extension of a buff
            // already in the list, whenever the level data arrives.
            Action<JSONObject> readLevel = data =>
            {
                ex.x = null == data["x"] ? 0 : (int)data["x"];
                ex.y = null == data["y"] ? 0 : (int)data["y"];
                ex.speed = null == data["speed"] ? 0 : (int)data["speed"];
                ex.jump = null == data["jump"] ? 0 : (int)data["jump"];
                ex.prop = null == data["prop"] ? 0 : (int)data["prop"];
                ex.time = null == data["time"] ? 0 : (int)data["time"];
                ex.mastery = null == data["mastery"] ? 0 : (int)data["mastery"];
                ex.str = null == data["str"] ? 0 : (int)data["str"];
            };
            // Ids below 1000 are read as mob skills from MobSkill.img; every other id is read as a
            // player skill.
            if (skillId < 1000)
            {
                Instance.GetWzMobSkillSingleLevelData(skillId, (byte)level, readLevel);
            }
            else
            {
                Instance.GetWzSkillSingleLevelData(skillId, level, readLevel);
            }

            MobMove mobMove = null == mob.GetComponent<PeltaRen.MobMove>() ? null : mob.GetComponent<PeltaRen.MobMove>().hotFixEx as MobMove;
            // Only the listed ids change movement state. Other buffs affect only the color and the
            // head animation.
            switch (skillId)
            {
                case 2201004:
                case 2121006:
                    if (null != mobMove)
                    {
                        mobMove.isFrozen = true;
                    }
                    break;
                case 1111005:
                case 1111006:
                case 1111008:
                case 1211002:
                case 3101005:
                case 4211002:
                case 4221007:
                case 5101002:
                case 5101003:
                case 5121004:
                case 5201004:
                    if (null != mobMove)
                    {
                        mobMove.isDazed = true;
                    }
                    break;
            }
            // The color is recomputed from the whole buff list, so the new buff is taken into
            // account together with existing ones.
            UpdateMobColor(mob);

            // 头上的状态动画: 怪物技能 MobSkill.img/{id}/level/{级}/mob, 玩家技能 skill/{id}/mob
            if (skillId < 1000)
            {
                Instance.GetJSON("/Skill/MobSkill.img.xml", root =>
                {
                    JSONObject skill = null == root ? null : root[skillId.ToString()];
                    JSONObject levelNode = null == skill || null == skill["level"] ? null : skill["level"][level.ToString()];
                    ShowMobBuffAnimate(mob, skillId, null == levelNode ? null : levelNode["mob"], $"/Skill/MobSkill/{skillId}.level.{level}.mob");
                }, true);
            }
            else
            {
                Instance.GetWzSkillData(skillId, skill =>
                {
                    JSONObject frames = FindSkillFrames(skill, skillId, level, "mob", out string imagePath);
                    ShowMobBuffAnimate(mob, skillId, frames, imagePath);
                });
            }
        }

        /// <summary>中毒(绿) &gt; 冰冻(冰蓝) &gt; 麻痹(灰) &gt; 正常(白), 与 ←118 解除时的规则相同</summary>
        private static void UpdateMobColor(PeltaRen.Mob mob)
        {
            // The tinted image is the first child of the first child. Mobs without that structure
            // are skipped.
            if (mob.transform.childCount < 1 || mob.transform.GetChild(0).childCount < 1)
            {
                return;
            }
            Image image = mob.transform.GetChild(0).GetChild(0).GetComponent<Image>();
            if (null == image)
            {
                return;
            }
            // The order of checks sets priority: the three poison ids first, then 2201004, then
            // 2121006. When none apply, this method leaves the color unchanged.
            if (mob.buffs.Exists(b => 2101005 == b.skillId || 4120005 == b.skillId || 4220005 == b.skillId))
            {
                image.color = Color.green;
            }
            else if (HaveBuff(mob.buffs, 2201004))
            {
                image.color = new Color(0.0f, 200 / 255.0f, 1.0f);
            }
            else if (HaveBuff(mob.buffs, 2121006))
            {
                image.color = Color.gray;
            }
        }

        private static void ShowMobBuffAnimate(PeltaRen.Mob mob, int skillId, JSONObject frames, string imagePath)
        {
            if (null == mob || null == frames)
            {
                return;
            }
            // Looped under a fixed name per skill, so adding the same buff again replaces the
            // animation. It runs until the node is deleted.
            GameObject node = Instance.PlayWzAnimate(mob.transform, $"Buff_{skillId}", frames, imagePath, false, true);
            // Moved to the end so it draws above the mob's sprite.
            node.transform.SetAsLastSibling();
        }

        /// <summary>取消自己的技能 buff(服务器回 ←104, 删除 buff 和图标); 没有该 buff 时不发送</summary>
        // →104: int skillId, long time
        public static void CancelSkillBuffIcon(int skillId)
        {
            // The request is skipped when the local character does not hold this buff.
            if (!Instance.HaveBuff(Instance.FindMyPlayerData(), skillId))
            {
                return;
            }
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.CANCEL_SKILL_BUFF_ICON);
            dos.WriteInt(skillId);
            dos.WriteLong(GetServerOnOpenTime());
            WebSocketChannelClient.Send(dos.ToByteArray());
        }

        /// <summary>重新读取任务列表(服务器回 ←89)</summary>
        // →89: long time
        public void ReloadQuest()
        {
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.RELOAD_ALL_QUEST);
            dos.WriteLong(GetServerOnOpenTime());
            WebSocketChannelClient.Send(dos.ToByteArray());
        }

        /// <summary>攻击模式改变后: 记到自己的角色上并通知服务器</summary>
        // →229: int attackPatternId, long time
        public static void UpdateAttackPatternId()
        {
            CharacterBean cb = Instance.FindMyPlayerData();
            CharacterBeanEx ex = null == cb ? null : cb.hotFixEx as CharacterBeanEx;
            if (null != ex)
            {
                // The local record is updated first. The packet is still sent when no character or
                // extension is found.
                ex.attackPatternId = AttackPattern.AttackPatternId;
            }
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.UPDATE_ATTACK_PATTERN_ID);
            dos.WriteInt(AttackPattern.AttackPatternId);
            dos.WriteLong(GetServerOnOpenTime());
            WebSocketChannelClient.Send(dos.ToByteArray());
        }

        /// <summary>报告作弊(1 变速, 2 吸怪)</summary>
        // →239: int reason, long time
        public static void SendIllegal(int reason)
        {
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.ILLEGAL_PROGRAM_DETECTION);
            dos.WriteInt(reason);
            dos.WriteLong(GetServerOnOpenTime());
            WebSocketChannelClient.Send(dos.ToByteArray());
        }

        /// <summary>清理内存: 资源缓存和垃圾回收</summary>
        public static void Gc()
        {
            // Clears the resource caches before collecting, so the released objects can be
            // reclaimed in the same pass.
            GyResourceManager.ClearCache();
            GC.Collect();
        }

        /// <summary>宠物脚底的物理材质: 移动时无摩擦, 停下时不滑</summary>
        public static readonly PhysicsMaterial2D slipperyMaterial2D = new PhysicsMaterial2D("Slippery") { friction = 0f };

        /// <summary>
        /// Full friction; paired with the frictionless material above, so the pet can switch
        /// between them when it stops or moves.
        /// </summary>
        public static readonly PhysicsMaterial2D staticMaterial2D = new PhysicsMaterial2D("Static") { friction = 1f };

        #endregion
    }
}
