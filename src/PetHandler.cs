/*
 * Handles pet messages: spawning and removing pets, moving them, changing their motion, warp
 * effects, pickup filters and skill lists. Pets are found by a short index through GyUtils.FindPet
 * or FindPetBean, and messages for a pet that is not found are ignored. A spawned Pet is linked to
 * its owner's PlayerMoveController, which lets the local player's pet be reached through that
 * player. A spawn whose owner is not yet found is retried after a delay rather than applied at
 * once.
 */
using System;
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    /// <summary>
    /// 宠物
    /// </summary>
    internal class PetHandler
    {
        private PetHandler() { }

        /// <summary>
        /// 宠物出现
        /// </summary>
        public static void PetSpawn(DataInputStream dis)
        {
            string charUid = dis.ReadUTF();
            int petId = dis.ReadInt();
            short index = dis.ReadShort();
            string motion = dis.ReadUTF();
            // The fields are read here in wire order, and the work then passes to the overload
            // that can retry.
            PetSpawn(charUid, petId, index, motion);
        }

        private static void PetSpawn(string charUid, int petId, short index, string motion, byte executeCount = 1)
        {
            bool isMyPlayer = GyUtils.IsMyPlayer(charUid);
            var player = GyUtils.Instance.FindPlayerData(charUid);
            if(null == player)
            {
                // When the owner is missing, the call reschedules itself after a delay of 1 with
                // executeCount incremented. Calls with counts 1 through 10 each schedule another,
                // so there are at most 11 attempts before the spawn is dropped.
                if(executeCount <= 10)
                {
                    GyUtils.Instance.StartDelayExecute(() => PetSpawn(charUid, petId, index, motion, ++executeCount), 1);
                }
                if (isMyPlayer) Debug.LogWarning("宠物召唤失败: 角色不存在, 次数: " + executeCount);
                return;
            }
            // A pet already present at this index is kept, and the repeated spawn is ignored.
            if(null != GyUtils.FindPet(index))
            {
                if (isMyPlayer) Debug.LogWarning("宠物召唤失败: 已被召唤");
                return;
            }
            var petMoveController = player.gameObject.GetComponent<PlayerMoveController>();
            // The new pet node goes under the pet layer of the game panel and is linked both ways:
            // the Pet holds its owner, and the owner's move controller holds the pet.
            var petGo = GyUtils.Instance.LoadNodeNotImage(GameObject.Find("/GameCanvas/GamePanel/layer_7/pet"), "Panel");
            var pet = petGo.AddComponent<Pet>();
            pet.petId = petId;
            pet.characterBean = player;
            pet.index = index;
            pet.motion = motion;
            petMoveController.pet = pet;
            if (isMyPlayer) Debug.LogWarning("宠物召唤成功");
        }

        /// <summary>
        /// 宠物消失
        /// </summary>
        public static void PetUnspawn(DataInputStream dis)
        {
            short index = dis.ReadShort();
            // The index is read before the owner uid, following the message layout.
            bool isMyPlayer = GyUtils.IsMyPlayer(dis.ReadUTF());
            var pet = GyUtils.FindPet(index);
            if(null != pet)
            {
                // DestroyImmediate removes the pet at once rather than at the end of the frame.
                UnityEngine.Object.DestroyImmediate(pet);
            }
            if (isMyPlayer)
            {
                // For the local player, the ini entry under the Pet section for the selected
                // character is also deleted.
                IniFile.ReadOrWrite(ini =>
                {
                    ini.KeyDelete("Pet", "uid_" + GlobalCache.SelectedCharacterUid);
                });
            }
        }

        /// <summary>
        /// 宠物移动
        /// </summary>
        public static void PetMove(DataInputStream dis)
        {
            // 宠物index
            short index = dis.ReadShort();
            // 移动后的x
            int newX = dis.ReadInt();
            // 移动后的y
            int newY = dis.ReadInt();
            bool toRight = dis.ReadBool();

            var pet = GyUtils.FindPet(index);
            if(null == pet) return;
            var moveController = pet.GetComponent<PetMoveController>();
            if(null == moveController) return;

            // Far from the camera, the pet jumps straight to the target and its facing is left
            // unchanged. Near the camera, the facing is updated and only newPosition is set, while
            // rt keeps its current position.
            if(!GyUtils.IsNearByCamera(pet.transform.position))
            {
                moveController.newPosition = new Vector2(newX, newY);
                moveController.rt.anchoredPosition = moveController.newPosition;
                return;
            }

            if(toRight) moveController.FaceToRight(); else moveController.FaceToLeft();
            moveController.newPosition = new Vector2(newX, newY);
        }

        /// <summary>
        /// 切换动作
        /// </summary>
        /// <param name="dis"></param>
        public static void PetChangeMotion(DataInputStream dis)
        {
            short index = dis.ReadShort();
            string motion = dis.ReadUTF();
            GameObject pet = GyUtils.FindPet(index);
            if(null == pet) return;
            // The motion name is passed to the Pet component exactly as sent.
            pet.GetComponent<Pet>().PlayAnimation(motion);
        }

        /// <summary>
        /// 更新宠物位置
        /// </summary>
        /// <param name="dis"></param>
        public static void PetUpdatePosition(DataInputStream dis)
        {
            // 宠物index
            short index = dis.ReadShort();
            // 移动后的x
            int newX = dis.ReadInt();
            // 移动后的y
            int newY = dis.ReadInt();
            bool toRight = dis.ReadBool();

            var pet = GyUtils.FindPet(index);
            if(null == pet) return;
            var moveController = pet.GetComponent<PetMoveController>();

            if(toRight) moveController.FaceToRight(); else moveController.FaceToLeft();
            moveController.newPosition = new Vector2(newX, newY);
            // Unlike PetMove, this always snaps rt to the new position, whatever the distance from
            // the camera.
            moveController.rt.anchoredPosition = moveController.newPosition;
        }

        /// <summary>
        /// 播放魔术瞬间移动的动画
        /// </summary>
        public static void PlayPetWarpAnimation(DataInputStream dis)
        {
            int petId = dis.ReadInt();
            int newX = dis.ReadInt();
            int newY = dis.ReadInt();
            // The warp effect is looked up by pet id under PetEff and drawn 20 units above the
            // given point; for example, (100, 50) plays at (100, 70).
            GyUtils.PlayRootEffectFolderAnimation("PetEff", string.Format("{0}.warp", petId), new Vector2(newX, newY + 20), false);
        }

        /// <summary>
        /// 设置宠物不拾取玩家所掉落的道具
        /// </summary>
        public static void PetNotPickUpMasterDropLitter(DataInputStream dis)
        {
            // This applies only to the local player's pet. The uids read below are added to its
            // pickUpUidFilter.
            var player = GyUtils.Instance.FindMyPlayerData();
            if(null == player) return;
            var pet = player.GetComponent<PlayerMoveController>().pet;
            if(null == pet) return;
            var petMoveController = pet.petMoveController;
            if(null == petMoveController) return;
            var count = dis.ReadShort();
            for (int i = 0; i < count; ++i)
            {
                var litterUid = dis.ReadUTF();
                petMoveController.pickUpUidFilter.Add(litterUid);
            }
        }

        /// <summary>
        /// 重新加载宠物所有私人技能
        /// </summary>
        /// <param name="dis"></param>
        public static void PetReloadAllSkill(DataInputStream dis)
        {
            // 宠物index
            short petIndex = dis.ReadShort();
            // 技能数量
            short skillLength = dis.ReadShort();

            var pet = GyUtils.FindPetBean(petIndex);
            if(null == pet) return;
            var moveController = pet.GetComponent<PetMoveController>();
            if(null == moveController) return;
            // Skill ids are appended to the pet's skills list, and the move controller then
            // reloads its skills from that list.
            for(int i = 0; i < skillLength; ++i)
            {
                // 技能id
                int skillId = dis.ReadInt();

                pet.skills.Add(skillId);
            }
            moveController.ReloadAllSkill();
        }

        public static void GetAllPetSkillForShowItemDetail(DataInputStream dis)
        {
            var itemUid = dis.ReadUTF();
            var panel = PeltaRen.ShowItemDetail.itemDetailPanel;
            if(null == panel)
            {
                return;
            }
            var showItemDetail = panel.GetComponent<ItemDetailPanel>().showItemDetail;
            // A reply for an item that is no longer shown in the detail panel is ignored.
            if(itemUid != showItemDetail.itemUid)
            {
                return;
            }
            var txt = panel.transform.AsRectTransform().Find("Middle/Right/Text").GetComponent<Text>();
            var count = dis.ReadShort();
            // Each skill id is appended to the panel text on its own line after passing through
            // the colour and id parser.
            for (int i = 0; i < count; ++i)
            {
                var skillId = dis.ReadInt();
                txt.text += GyUtils.Instance.ParseAllTextColorAndId(string.Format("\n#c+#t{0}##k", skillId), null);
            }
        }
    }
}
