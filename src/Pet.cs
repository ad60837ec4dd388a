/*
 * Shows a player's pet. It loads the pet's animation data, plays frame-by-frame motions on a child
 * image node and, for the local player's own pet, reports motion changes to the server. For that
 * own pet it also checks once a second whether an auto-potion skill should use an HP or MP item,
 * using thresholds and item ids read from the ini file. Movement is handled by a separately added
 * controller. The animation loop reschedules itself through delayed calls until its image node is
 * gone.
 */
using System;
using System.Collections.Generic;
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace HotFix_Project
{
    public class Pet : MonoBehaviour
    {
        public CharacterBean characterBean;
        public int petId;
        /// <summary>
        /// Sent with each motion change to identify the pet, and also used as the GameObject name.
        /// </summary>
        public short index;
        public string motion;
        public PetMoveController petMoveController;

        private RectTransform rt;
        private RectTransform petNode;
        private JSONObject petRoot;
        private string playingAni;
        private float nextHealTime;
        public bool isMyPlayer;
        /// <summary>
        /// Assigned only for the local player's pet; FixedUpdate returns for other pets before it
        /// reads this set.
        /// </summary>
        public HashSet<int> skills;
        private int petEquippedHpPercent;
        private int petEquippedMpPercent;
        private int petEquippedHpItemId;
        private int petEquippedMpItemId;

        private void Start()
        {
            gameObject.layer = LayerMask.NameToLayer("Pet");
            tag = "Pet";
            name = $"{index}";

            rt = transform as RectTransform;
            // characterBean must be set before Start, since the pet is placed at its owner's
            // position here.
            rt.transform.position = characterBean.transform.position;

            petNode = GyUtils.Instance.LoadNodeNotImage(rt.gameObject, "PetImageNode").transform as RectTransform;

            // Until this load completes, petRoot is null and PlayAnimation does nothing, so the
            // callback replays the starting motion once the data is in.
            GyUtils.Instance.GetJSON($"/Item/Pet/{petId}.img.xml", petRoot => { this.petRoot = petRoot; PlayAnimation(motion); },
                true);

            isMyPlayer = GlobalCache.SelectedCharacterUid == characterBean.uid;
            // A pet with no entry in PET_OWN_SKILL gets an empty set, so neither potion check can
            // fire.
            if (isMyPlayer && false == GlobalConstants.PET_OWN_SKILL.TryGetValue(petId, out skills))
            {
                skills = new HashSet<int>();
            }

            petMoveController = gameObject.AddComponent<PetMoveController>();

            //读取宠物自动吃药设置
            IniFile.ReadOrWrite(ini =>
            {
                // Thresholds default to 50 percent. An item id of 0 leaves that potion disabled,
                // because the checks need an id above 0.
                petEquippedHpPercent = ini.ReadValue("Pet", "PetEquippedHpPercent", 50);
                petEquippedMpPercent = ini.ReadValue("Pet", "PetEquippedMpPercent", 50);
                petEquippedHpItemId = ini.ReadValue("Pet", "PetEquippedHpItemId", 0);
                petEquippedMpItemId = ini.ReadValue("Pet", "PetEquippedMpItemId", 0);
            });
        }

        private void FixedUpdate()
        {
            if (false == isMyPlayer)
            {
                return;
            }

            if (null == characterBean)
            {
                //玩家已经消失
                return;
            }

            if (Time.time < nextHealTime)
            {
                return;
            }

            // Limits the checks to one pass per second.
            nextHealTime = Time.time + 1f;
            //检查宠物技能: 自动吃药恢复气血/魔法
            CharacterStatsBean characterStatsBean = characterBean.characterStatsBean;
            if (characterStatsBean.hp <= 0)
            {
                //角色死亡
                return;
            }

            // The long cast keeps hp * 100 from overflowing int. With integer division, hp 499 of
            // 1000 gives 49, which is below 50 and triggers a potion, while 500 gives 50 and does
            // not.
            if (skills.Contains(5190001) && petEquippedHpItemId > 0 &&
                (long) characterStatsBean.hp * 100 / characterStatsBean.maxHp < petEquippedHpPercent)
            {
                //自动吃药恢复气血技能开启
                IItem item = GyUtils.GetInventoryItem(characterBean, petEquippedHpItemId);
                // A missing potion only posts a red chat message, and the check repeats a second
                // later.
                if (null == item)
                {
                    GyUtils.Instance.PushChatBoxMessage(GyUtils.S2T("HP药水不足"), Color.red);
                }
                else
                {
                    GyUtils.Instance.UseItem(petEquippedHpItemId, item.GetPosition());
                }
            }

            // The MP branch runs in the same pass as the HP branch, so both potions can be used in
            // one second.
            if (skills.Contains(5190006) && petEquippedMpItemId > 0 &&
                (long) characterStatsBean.mp * 100 / characterStatsBean.maxMp < petEquippedMpPercent)
            {
                //自动吃药恢复魔法技能开启
                IItem item = GyUtils.GetInventoryItem(characterBean, petEquippedMpItemId);
                if (null == item)
                {
                    GyUtils.Instance.PushChatBoxMessage(GyUtils.S2T("MP药水不足"), Color.red);
                    return;
                }
                
                GyUtils.Instance.UseItem(petEquippedMpItemId, item.GetPosition());
            }
        }

        public void PlayStandAnimation()
        {
            PlayAnimation("stand");
        }

        public void PlayMoveAnimation()
        {
            PlayAnimation("move");
        }

        public void PlayJumpAnimation()
        {
            PlayAnimation("jump");
        }

        /// <summary>
        /// 播放指定动作，当前帧为：$"{petMotionName}.0"
        /// </summary>
        public void PlayAnimation(string motion)
        {
            // Before the data arrives this returns without setting playingAni, so the later call
            // from the load callback is not skipped as a repeat.
            if (null == petRoot)
            {
                return;
            }

            // Calls for the motion already playing return here, so a caller can request the same
            // motion every frame without restarting it.
            if (playingAni == motion)
            {
                return;
            }

            playingAni = motion;
            // Keys are matched by prefix, and the first key that starts with the motion name wins.
            // The previous image nodes are cleared and a new one starts at frame "0".
            foreach (string petMotionName in petRoot.keys)
            {
                if (false == petMotionName.StartsWith(motion))
                {
                    continue;
                }

                JSONObject motionNode = petRoot[petMotionName];
                GyUtils.Instance.DeleteAllChildren(petNode, true);
                RectTransform petImageNode = GyUtils.Instance.LoadImageNode(petNode.transform).transform as RectTransform;
                PlayAnimation(petImageNode, petMotionName, motionNode, "0");
                break;
            }

            // The server is told about the change only for the own pet, and it is told even when
            // no key matched.
            if (isMyPlayer)
            {
                DataOutputStream dataOutputStream = new DataOutputStream(16);
                dataOutputStream.WriteShort(ChannelCommandConstants.PET_CHANGE_MOTION);
                dataOutputStream.WriteShort(index);
                dataOutputStream.WriteUTF(motion);
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            }
        }

        /// <summary>
        /// Shows one frame and schedules the next. Each step sets the node's offset and sprite for
        /// frame aniIndex, then calls itself after that frame's delay with the index plus one.
        /// </summary>
        private void PlayAnimation(RectTransform petImageNode, string petMotionName, JSONObject motionNode,
            string aniIndex)
        {
            //防止切换地图异步回调对象没了
            if (null == petImageNode)
            {
                return;
            }

            if (false == short.TryParse(aniIndex, out short animationIndex))
            {
                //aniIndex非法
                aniIndex = "0";
                animationIndex = 0;
            }

            // A missing frame wraps to "0", which is how a motion loops: with frames 0 to 2, the
            // call for index 3 finds no node and restarts at 0.
            JSONObject aniNode = motionNode[aniIndex];
            if (null == aniNode)
            {
                //aniIndex帧数越界
                aniIndex = "0";
                aniNode = motionNode[aniIndex];
                animationIndex = 0;
            }

            string realMotion = petMotionName;

            //origin指定图像节点，不存在则进入真实帧
            JSONObject originNode = aniNode["origin"];
            // A frame without an origin is a reference. A value starting with ".." is resolved by
            // GyUtils.GetRealNode, which also updates realMotion and the frame index used in the
            // image path; any other value names a frame of this motion.
            if (null == originNode)
            {
                //没有origin节点
                aniIndex = (string) aniNode;
                if (aniIndex.StartsWith(".."))
                {
                    //duplicate会指向真实帧
                    short realAnimationIndex = 0;
                    aniNode = GyUtils.GetRealNode(aniNode, ref realMotion, ref realAnimationIndex);
                    aniIndex = realAnimationIndex.ToString();
                    originNode = aniNode["origin"];
                }
                else
                {
                    aniNode = motionNode[aniIndex];
                    originNode = aniNode["origin"];
                }
            }

            Vector2 origin = (Vector2) originNode;
            // The x offset is negated before use, while y is kept as it is.
            origin.x = -origin.x;
            petImageNode.anchoredPosition = origin;

            GyUtils.Instance.GetImage($"/Item/Pet/{petId}/{realMotion}.{aniIndex}.png", sprite =>
            {
                //防止切换地图异步回调对象没了
                if (null == petImageNode)
                {
                    return;
                }

                Image image = petImageNode.GetComponent<Image>();
                image.sprite = sprite;
                image.SetNativeSize();
            });

            JSONObject delayNode = aniNode["delay"];
            // delay is in milliseconds, with 0.1 seconds when it is absent, so a delay of 150
            // waits 0.15 seconds.
            float waitSecond = null == delayNode ? 0.1f : (float) delayNode / 1000f;

            GyUtils.Instance.StartDelayExecute(() =>
            {
                // The next index counts on from the requested frame, not from a resolved
                // reference, and keeps the original motion name.
                PlayAnimation(petImageNode, petMotionName, motionNode, (++animationIndex).ToString());
            }, waitSecond);
        }
    }
}
