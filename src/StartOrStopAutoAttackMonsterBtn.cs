/*
 * Toggles auto-attack by creating or destroying a child named AutoAttackMonsterController under
 * the player, and keeps the button label in step with it. On start, it reads the eight dropdown
 * captions and interval fields into the panel's static lists and saves both to the ini file. On
 * stop, it destroys the child at once. Init sets the label from whether that child exists.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace HotFix_Project
{
    public class StartOrStopAutoAttackMonsterBtn : BaseButton
    {


        protected override void Start()
        {

            base.Start();

            // Sets the label to match whether auto-attack is already running.
            Init();
        }


        public override void OnClick()
        {

            GameObject mcPlayer = GyUtils.Instance.FindMyPlayer();
            if (null == mcPlayer)
            {

                return;
            }

            // The presence of this named child is the only on/off state.
            Transform childTransform = mcPlayer.transform.Find("AutoAttackMonsterController");

            if (null == childTransform)
            {


                GameObject autoAttackMonsterControllerGo = new GameObject("AutoAttackMonsterController");
                autoAttackMonsterControllerGo.transform.SetParent(mcPlayer.transform);
                // The controller is added before the lists are filled; this works because Unity
                // runs its Start later, after this method has filled them.
                autoAttackMonsterControllerGo.AddComponent<AutoAttackMonsterController>();





                AutoAttackMonsterPanel.skillIdList.Clear();
                AutoAttackMonsterPanel.duringTimeList.Clear();
                for (int index = 0; index <= 7; index++)
                {

                    Dropdown skillListDropdown = transform.parent.Find($"Group/Box_{index}/SkillListDropdown").GetComponent<Dropdown>();
                    string captionText = skillListDropdown.captionText.text;
                    // The dictionary indexer throws if the caption text is not a key.
                    AutoAttackMonsterPanel.skillIdList.Add(AutoAttackMonsterPanel.skillNameAndIdDictionary[captionText]);


                    InputField duringInputField = transform.parent.Find($"Group/Box_{index}/DuringInputField").GetComponent<InputField>();
                    float duringTime;
                    // Unparsable or too small intervals are raised to 0.1, e.g. "abc" or "0.05"
                    // give 0.1.
                    if (!float.TryParse(duringInputField.text, out duringTime) || duringTime < 0.1f)
                    {

                        duringTime = 0.1f;
                    }
                    AutoAttackMonsterPanel.duringTimeList.Add(duringTime);



                    IniFile.ReadOrWrite((INIParser iniParser) =>
                    {

                        iniParser.WriteValue("AutoAttackMonsterController", $"captionText_{index}", captionText);
                        // The raw field text is saved, not the clamped value.
                        iniParser.WriteValue("AutoAttackMonsterController", $"duringInputFieldText_{index}", duringInputField.text);
                    });
                }
            }
            else
            {

                // DestroyImmediate makes the Find in Init below see the child gone; a deferred
                // Destroy would leave the label reading "stop".
                GameObject.DestroyImmediate(childTransform.gameObject);
            }



            Init();
        }



        /// <summary>
        /// Shows "start" when no controller child exists and "stop" when one does; it does nothing
        /// if the player isn't found.
        /// </summary>
        private void Init()
        {

            Text text = GetComponentInChildren<Text>();


            GameObject mcPlayer = GyUtils.Instance.FindMyPlayer();
            if (null == mcPlayer)
            {

                return;
            }

            Transform childTransform = mcPlayer.transform.Find("AutoAttackMonsterController");

            if (null == childTransform)
            {


                text.text = GyUtils.S2T("开始挂机");
            }
            else
            {

                text.text = GyUtils.S2T("停止挂机");
            }
        }
    }
}
