/*
 * First step of a three-step stat reset held in Step1Panel, Step2Panel and Step3Panel. Start shows
 * the player's four stats and attaches a lowering button to each one. The down button records its
 * name in downBtn and opens step two, and the up button records upBtn and opens step three. The
 * submit button reads the first three letters of both names and sends the item use; itemId and
 * position select the inventory item it consumes.
 */
using UnityEngine;
using PeltaRen;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    class ResetApPanel : MonoBehaviour
    {
        public int itemId;
        public short position;
        public string downBtn;
        public string upBtn;

        void Start()
        {
            CharacterBean myPlayerData = GyUtils.Instance.FindMyPlayerData();
            // Without player data Start stops early, so no text is filled and no down buttons are
            // attached.
            if (null == myPlayerData)
            {
                return;
            }

            CharacterStatsBean statsBean = myPlayerData.characterStatsBean;
            Transform step1Panel = transform.Find("Step1Panel");
            Transform step2Panel = transform.Find("Step2Panel");
            Transform step3Panel = transform.Find("Step3Panel");

            // 设置台服的背景图片
            if (GyUtils.isTw)
            {
                step1Panel.Find("Background").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI_tw/UIWindow/Reset.AP.backgrnd");
                step2Panel.Find("Background").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI_tw/UIWindow/Reset.AP.backgrnd2");
                step3Panel.Find("Background").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI_tw/UIWindow/Reset.AP.backgrnd3");
                // On isTw clients the step 1 and step 2 images are moved 3 units along their local
                // x axis.
                step1Panel.Find("Image").Translate(3, 0, 0);
                step1Panel.Find("Image (1)").Translate(3, 0, 0);
                step2Panel.Find("Image").Translate(3, 0, 0);
                step2Panel.Find("Image (1)").Translate(3, 0, 0);
            }

            // Step1Panel
            step1Panel.Find("Str").GetComponent<Text>().text = statsBean.strength.ToString();
            step1Panel.Find("Dex").GetComponent<Text>().text = statsBean.dexterity.ToString();
            step1Panel.Find("Int").GetComponent<Text>().text = statsBean.intelligence.ToString();
            step1Panel.Find("Luk").GetComponent<Text>().text = statsBean.luck.ToString();
            step1Panel.Find("StrDownBtn").gameObject.AddComponent<ResetApPanelDownBtn>();
            step1Panel.Find("DexDownBtn").gameObject.AddComponent<ResetApPanelDownBtn>();
            step1Panel.Find("IntDownBtn").gameObject.AddComponent<ResetApPanelDownBtn>();
            step1Panel.Find("LukDownBtn").gameObject.AddComponent<ResetApPanelDownBtn>();
        }
    }

}
