/*
 * Wraps a PeltaRen.SkillItem and fills its icon, name and level nodes from the skill id, with
 * hover handlers that swap the icon between a normal and a mouse-over sprite. Start requests the
 * sprite and the name through GyUtils callbacks, sets the level text, then attaches a
 * SkillIconDragStart to the icon. The enter and exit handlers rebuild the same path with a
 * different file suffix.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    class SkillItem
    {
        private PeltaRen.SkillItem gySkillItem = null;

        public SkillItem(PeltaRen.SkillItem gySkillItem)
        {
            this.gySkillItem = gySkillItem;
        }

        private void Start()
        {
            // The id divided by 10000 picks the folder: for skillId 10001 this gives 1, and the D3
            // and D7 formats yield "/Skill/001/skill.0010001.icon.png".
            int skillBigId = gySkillItem.skillId / 10000;
            string iconNormalSpritePath = string.Format("/Skill/{0:D3}/skill.{1:D7}.icon.png", skillBigId, gySkillItem.skillId);
            GyUtils.Instance.GetImage(iconNormalSpritePath, (sprite) => {
                // The callback writes only if the wrapped item and its icon are still non-null
                // when it runs, then resizes the image to the loaded sprite.
                if (null == gySkillItem) { return; }
                if (null == gySkillItem.skillIcon) { return; }

                gySkillItem.skillIcon.sprite = sprite;
                gySkillItem.skillIcon.SetNativeSize();
            });
            GyUtils.Instance.GetSkillNameById(gySkillItem.skillId, (skillName) => {
                if (null == gySkillItem) { return; }
                if (null == gySkillItem.skillNameNode) { return; }

                gySkillItem.skillNameNode.text = skillName;
            });
            ReloadSkillLevel();

            gySkillItem.skillIcon.gameObject.AddComponent<SkillIconDragStart>();
        }

        public void ReloadSkillLevel()
        {
            // Reads the level from the wrapped item on each call, so it must be called again after
            // the item's skillLevel changes.
            gySkillItem.skillLevelNode.text = gySkillItem.skillLevel.ToString();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            int skillBigId = gySkillItem.skillId / 10000;
            string iconNormalSpritePath = string.Format("/Skill/{0:D3}/skill.{1:D7}.iconMouseOver.png", skillBigId, gySkillItem.skillId);
            GyUtils.Instance.GetImage(iconNormalSpritePath, (sprite) => {
                if (null == gySkillItem) { return; }
                if (null == gySkillItem.skillIcon) { return; }

                gySkillItem.skillIcon.sprite = sprite;
                gySkillItem.skillIcon.SetNativeSize();
            });
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            int skillBigId = gySkillItem.skillId / 10000;
            string iconNormalSpritePath = string.Format("/Skill/{0:D3}/skill.{1:D7}.icon.png", skillBigId, gySkillItem.skillId);
            GyUtils.Instance.GetImage(iconNormalSpritePath, (sprite) => {
                if (null == gySkillItem) { return; }
                if (null == gySkillItem.skillIcon) { return; }

                gySkillItem.skillIcon.sprite = sprite;
                gySkillItem.skillIcon.SetNativeSize();
            });
        }
    }
}
