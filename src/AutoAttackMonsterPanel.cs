/*
 * Builds the auto-attack settings panel. It maps usable active skill names to ids, seeded with
 * "none" → -1 and "normal attack" → 0, adds the start/stop and exit buttons, fills eight skill
 * dropdowns with those names, and restores each slot's chosen name and interval from the ini file.
 * The static lists and the map it creates are read later by StartOrStopAutoAttackMonsterBtn and
 * AutoAttackMonsterController.
 */
using System.Collections.Generic;
using UnityEngine;
using PeltaRen;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class AutoAttackMonsterPanel : MonoBehaviour
    {


        /// <summary>
        /// Created empty here and filled by the start/stop button when auto-attack starts; capacity
        /// 16, of which eight slots are used.
        /// </summary>
        public static List<int> skillIdList;
        public static List<float> duringTimeList;



        /// <summary>
        /// Keys are the displayed (S2T-converted) names; a skill whose name is already present
        /// overwrites the earlier id.
        /// </summary>
        public static Dictionary<string, int> skillNameAndIdDictionary;


        private void Start()
        {

            RectTransform rectTransform = transform as RectTransform;


            skillIdList = new List<int>(16);
            duringTimeList = new List<float>(16);


            skillNameAndIdDictionary = new Dictionary<string, int>(256);
            skillNameAndIdDictionary[GyUtils.S2T("无")] = -1;
            skillNameAndIdDictionary[GyUtils.S2T("普通攻击")] = 0;


            Transform[] skillPanelScrollViewContents = GyUtils.FindSkillPanelScrollViewContents();
            for (int index = skillPanelScrollViewContents.Length - 1; index >= 0; index--)
            {

                PeltaRen.SkillItem[] skillItems = skillPanelScrollViewContents[index].gameObject.GetComponentsInChildren<PeltaRen.SkillItem>(true);
                foreach (PeltaRen.SkillItem skillItem in skillItems)
                {

                    int skillId = skillItem.skillId;
                    // Passive skills, and skills that FindSkillItem can't find, are left out of
                    // the choices.
                    if (true == GyUtils.IsPassiveSkill(skillId) || null == GyUtils.Instance.FindSkillItem(skillId, true))
                    {

                        continue;
                    }


                    // The name arrives through a callback; the dropdowns below copy only the keys
                    // present when they are built.
                    GyUtils.Instance.GetSkillNameById(skillId, (string skillName) =>
                    {

                        skillNameAndIdDictionary[skillName] = skillId;
                    });
                }
            }



            // Converts the panel's texts with S2T before the buttons are attached.
            GyUtils.S2T(transform);


            rectTransform.Find("StartOrStopAutoAttackMonsterBtn").gameObject.AddComponent<StartOrStopAutoAttackMonsterBtn>();
            rectTransform.Find("ExitAutoAttackMonsterPanelBtn").gameObject.AddComponent<ExitAutoAttackMonsterPanelBtn>();

            GyUtils.SetLayerRecursivelyFromParentLayer(transform);



            // Eight slots matching Group/Box_0 through Box_7, the same range the button and the
            // controller read.
            for (int index = 0; index <= 7; index++)
            {

                Dropdown skillListDropdown = rectTransform.Find($"Group/Box_{index}/SkillListDropdown").GetComponent<Dropdown>();
                skillListDropdown.ClearOptions();


                List<string> options = new List<string>(256);
                foreach (string key in skillNameAndIdDictionary.Keys)
                {

                    options.Add(key);
                }
                // The same option list goes into every dropdown, so option text always matches a
                // dictionary key.
                skillListDropdown.AddOptions(options);


                InputField duringInputField = rectTransform.Find($"Group/Box_{index}/DuringInputField").GetComponent<InputField>();

                IniFile.ReadOrWrite((INIParser iniParser) =>
                {

                    string captionText = iniParser.ReadValue("AutoAttackMonsterController", $"captionText_{index}", options[0]);
                    // A saved caption that is no longer among the options gives -1, and the
                    // dropdown falls back to option 0.
                    int value = options.IndexOf(captionText);
                    skillListDropdown.value = value >= 0 ? value : 0;

                    // Interval text defaults to "0.1", the minimum the start button accepts.
                    duringInputField.text = iniParser.ReadValue("AutoAttackMonsterController", $"duringInputFieldText_{index}", "0.1");
                });
            }
        }
    }
}
