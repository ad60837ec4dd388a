/*
 * Shows a health bar for one mob. It is hidden by zero scale and disabled until Reload binds a
 * living mob. Update then eases the fill toward the mob's current HP ratio and hides the bar again
 * once the mob is gone or dead.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project {
    /// <summary>
    /// 怪物血条
    /// </summary>
    public class MobGagePanel : MonoBehaviour
    {
        private PeltaRen.Mob mob;
        private Mob mobEx;
        private RectTransform rt;
        private Text mobName;
        private Text percent;
        private Image gage;

        public PeltaRen.Mob Mob
        {
            get
            {
                return mob;
            }
        }

        private void Start()
        {
            rt = transform as RectTransform;
            mobName = rt.Find("MobName").GetComponent<Text>();
            percent = rt.Find("Percent").GetComponent<Text>();
            gage = rt.Find("Gage").GetComponent<Image>();
            rt.localScale = Vector3.zero;
            enabled = false;
        }

        /// <summary>
        /// Shows nothing for a mob already at 0 HP. With hp 750 of maxHp 1000 the ratio is 0.75,
        /// shown as "75.00%".
        /// </summary>
        public void Reload(PeltaRen.Mob mob)
        {
            this.mob = mob;
            mobEx = mob.hotFixEx as Mob;
            if (mobEx.hp <= 0)
            {
                return;
            }
            GyUtils.Instance.GetMobNameById(mob.id, (string n)=> {
                // The name arrives by callback and is skipped if the label no longer exists by
                // then.
                if (null == mobName) {
                    return;
                }
                mobName.text = n;
            });
            float v = ((float)mobEx.hp) / ((float)mobEx.maxHp);
            percent.text = string.Format("{0:0.00}%", v * 100);
            gage.fillAmount = v;
            rt.localScale = Vector3.one;
            enabled = true;
        }

        private void Update()
        {
            if (null == mob || mobEx.hp <= 0)
            {
                rt.localScale = Vector3.zero;
                enabled = false;
                return;
            }
            // Moves the fill by at most Time.deltaTime per frame, so a full-bar change takes one
            // second.
            float v = Mathf.MoveTowards(gage.fillAmount, ((float)mobEx.hp) / ((float)mobEx.maxHp), Time.deltaTime);
            percent.text = string.Format("{0:0.00}%", v * 100);
            gage.fillAmount = v;
        }
    }
}
