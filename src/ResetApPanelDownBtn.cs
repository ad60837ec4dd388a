/*
 * Handles picking the stat to lower. It hides its own step panel, fills Step2Panel with the
 * current stats, attaches the up buttons and shows that panel. It then stores its own GameObject
 * name in the ResetApPanel two levels up.
 */
using UnityEngine;
using PeltaRen;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    class ResetApPanelDownBtn : BaseButton
    {
        public override void OnClick()
        {
            CharacterBean myPlayerData = GyUtils.Instance.FindMyPlayerData();
            if (null == myPlayerData)
            {
                return;
            }
            CharacterStatsBean statsBean = myPlayerData.characterStatsBean;

            // Relies on the hierarchy of button, step panel, then ResetApPanel; parent.parent is
            // used to reach the sibling step panel.
            transform.parent.gameObject.SetActive(false);

            Transform step2Panel = transform.parent.parent.Find("Step2Panel");
            step2Panel.Find("Str").GetComponent<Text>().text = statsBean.strength.ToString();
            step2Panel.Find("Dex").GetComponent<Text>().text = statsBean.dexterity.ToString();
            step2Panel.Find("Int").GetComponent<Text>().text = statsBean.intelligence.ToString();
            step2Panel.Find("Luk").GetComponent<Text>().text = statsBean.luck.ToString();
            step2Panel.Find("StrUpBtn").gameObject.AddComponent<ResetApPanelUpBtn>();
            step2Panel.Find("DexUpBtn").gameObject.AddComponent<ResetApPanelUpBtn>();
            step2Panel.Find("IntUpBtn").gameObject.AddComponent<ResetApPanelUpBtn>();
            step2Panel.Find("LukUpBtn").gameObject.AddComponent<ResetApPanelUpBtn>();
            step2Panel.gameObject.SetActive(true);

            // The name, for example StrDownBtn, is later cut to its first three letters to
            // identify the stat.
            transform.parent.parent.GetComponent<ResetApPanel>().downBtn = name;
        }
    }
}
