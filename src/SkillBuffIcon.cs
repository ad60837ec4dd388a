/*
 * Shows a skill's icon on this object's Image and fills a child image over the buff's duration.
 * Start picks the icon path from skillId: ids under 1000 first load mob skill level data and use
 * the "affected" image if that data has an "affected" field, otherwise the "mob" image. Other ids
 * use a folder derived from skillId / 10000. Images arrive in callbacks, so each callback checks
 * the cached object before touching the Image. A Transition then drives the child's fillAmount
 * from 0 to 1 over durationTime.
 */
using BestHTTP;
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class SkillBuffIcon : MonoBehaviour
    {
        public int skillId;//技能ID
        public sbyte skillLevel;//技能等级
        public float durationTime;//持续时间
        /// <summary>
        /// Kept so the fill callback can stop its own coroutine once the child image is gone.
        /// </summary>
        Coroutine shaderCoroutine;

        /// <summary>
        /// Set in Start; Unity's overloaded null check on it lets late image callbacks skip a
        /// destroyed icon.
        /// </summary>
        GameObject me;
        // Start is called before the first frame update
        void Start()
        {
            me = gameObject;
            this.name = skillId.ToString();
            // Integer division picks the folder: 2311003 / 10000 = 231.
            int imageIndex = skillId / 10000;
            if (skillId < 1000)//怪物技能
            {
                byte level = (byte)skillLevel;
                GyUtils.Instance.GetWzMobSkillSingleLevelData(skillId, level, (root) =>
                {
                    if (root.HasField("affected"))//buff
                    {
                        GyUtils.Instance.GetImage(string.Format("/Skill/MobSkill/{0}.level.{1}.affected.0.png", skillId, level), (sprite) =>
                        {
                            if (null == me)
                            {
                                return;
                            }
                            Image img = this.gameObject.GetComponent<Image>();
                            img.sprite = sprite;
                            img.SetNativeSize();

                            RectTransform rectT = img.transform as RectTransform;
                            // Rescales from native size so the width becomes 32 units; a 64-wide
                            // sprite gets scale 0.5.
                            float scale = 32 / rectT.sizeDelta.x;
                            rectT.localScale = new Vector3(scale, scale, 1);
                        });
                    }
                    else//debuff
                    {
                        GyUtils.Instance.GetImage(string.Format("/Skill/MobSkill/{0}.level.{1}.mob.0.png", skillId, level), (sprite) =>
                        {
                            if (null == me)
                            {
                               return;
                            }
                            Image img = this.gameObject.GetComponent<Image >();
                            img.sprite = sprite;
                            img.SetNativeSize();

                            RectTransform rectT = img.transform as RectTransform;
                            float scale = 32 / rectT.sizeDelta.x;
                            rectT.localScale = new Vector3(scale, scale, 1);
                        });
                    }
                });
            }
            else//职业技能
            {
                // D3 and D7 zero-pad, so skillId 1001004 loads
                // "/Skill/100/skill.1001004.icon.png".
                GyUtils.Instance.GetImage(string.Format("/Skill/{0:D3}/skill.{1:D7}.icon.png", imageIndex, skillId), (sprite) =>
                {
                    if (null == me)
                    {
                        return;
                    }
                    Image img = this.gameObject.GetComponent<Image>();
                    img.sprite = sprite;
                    img.SetNativeSize();
                });
            }

            // Requires a first child with an Image component.
            Image shader = this.transform.GetChild(0).GetComponent<Image>();
            shaderCoroutine = GyUtils.Instance.Transition((percent) =>
              {
                  if (null == shader)
                  {
                      GyUtils.Instance.StopCoroutine(shaderCoroutine);
                      return;
                  }

                  // With 0 and 1 as bounds, Lerp returns percent clamped to the range 0 to 1.
                  shader.fillAmount = Mathf.Lerp(0, 1, percent);
              }, durationTime, null);
        }



    }
}
