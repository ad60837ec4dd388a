/*
 * Handles picking the stat to raise in step two. It rejects the stat lowered in step one and
 * records its own name in upBtn. It fills Step3Panel's two slots with an icon and arithmetic text
 * for the lowered and the raised stat. It then attaches the submit button and swaps Step2Panel for
 * Step3Panel.
 */
using UnityEngine;
using PeltaRen;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    class ResetApPanelUpBtn : BaseButton
    {
        public override void OnClick()
        {
            CharacterBean myPlayerData = GyUtils.Instance.FindMyPlayerData();
            if (null == myPlayerData)
            {
                return;
            }

            CharacterStatsBean statsBean = myPlayerData.characterStatsBean;
            Transform step3Panel = transform.parent.parent.Find("Step3Panel");
            ResetApPanel resetApPanel = transform.parent.parent.GetComponent<ResetApPanel>();
            // Both prefixes come from GameObject names such as StrDownBtn and IntUpBtn, so a name
            // must start with Str, Dex, Int or Luk for the switches below to match it.
            string downBtnPrefix = resetApPanel.downBtn.Substring(0, 3);
            string upBtnPrefix = name.Substring(0, 3);

            // Raising the same stat that was lowered is refused with an alert, and nothing else
            // changes, so upBtn keeps any earlier value.
            if (downBtnPrefix == upBtnPrefix)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("不能对上一步降低的属性进行操作"), null);
                return;
            }

            // This is set before the submit button is added below, because that button's Start
            // reads upBtn.
            resetApPanel.upBtn = name;

            // Slot 1 shows the lowered stat; a prefix outside the four cases leaves it unchanged.
            switch (downBtnPrefix)
            {
                case "Str":
                    // The icon arrives through a callback. The null check uses Unity's overloaded
                    // comparison, so it skips a panel destroyed before the sprite came, for
                    // example after submit.
                    GyUtils.Instance.GetImage("/UI/UIWindow/Reset.AP.stat0.2.png", (Sprite sprite) =>
                    {
                        if (null == step3Panel)
                            return;
                        step3Panel.Find("Image1").GetComponent<Image>().sprite = sprite;
                    });
                    // The text shows the new value, then the old value with the change, so
                    // strength 10 gives 9(10-1).
                    step3Panel.Find("Image1/Number").GetComponent<Text>().text = string.Format("{0}({1}-1)", statsBean.strength - 1, statsBean.strength);
                    break;
                case "Dex":
                    GyUtils.Instance.GetImage("/UI/UIWindow/Reset.AP.stat0.3.png", (Sprite sprite) =>
                    {
                        if (null == step3Panel)
                            return;
                        step3Panel.Find("Image1").GetComponent<Image>().sprite = sprite;
                    });
                    step3Panel.Find("Image1/Number").GetComponent<Text>().text = string.Format("{0}({1}-1)", statsBean.dexterity - 1, statsBean.dexterity);
                    break;
                case "Int":
                    GyUtils.Instance.GetImage("/UI/UIWindow/Reset.AP.stat0.4.png", (Sprite sprite) =>
                    {
                        if (null == step3Panel)
                            return;
                        step3Panel.Find("Image1").GetComponent<Image>().sprite = sprite;
                    });
                    step3Panel.Find("Image1/Number").GetComponent<Text>().text = string.Format("{0}({1}-1)", statsBean.intelligence - 1, statsBean.intelligence);
                    break;
                case "Luk":
                    GyUtils.Instance.GetImage("/UI/UIWindow/Reset.AP.stat0.5.png", (Sprite sprite) =>
                    {
                        if (null == step3Panel)
                            return;
                        step3Panel.Find("Image1").GetComponent<Image>().sprite = sprite;
                    });
                    step3Panel.Find("Image1/Number").GetComponent<Text>().text = string.Format("{0}({1}-1)", statsBean.luck - 1, statsBean.luck);
                    break;
            }

            // Slot 2 mirrors slot 1 for the raised stat, so luck 4 gives 5(4+1).
            switch (upBtnPrefix)
            {
                case "Str":
                    GyUtils.Instance.GetImage("/UI/UIWindow/Reset.AP.stat0.2.png", (Sprite sprite) =>
                    {
                        if (null == step3Panel)
                            return;
                        step3Panel.Find("Image2").GetComponent<Image>().sprite = sprite;
                    });
                    // Values are only computed for display; the stats bean itself is not changed
                    // here.
                    step3Panel.Find("Image2/Number").GetComponent<Text>().text = string.Format("{0}({1}+1)", statsBean.strength + 1, statsBean.strength);
                    break;
                case "Dex":
                    GyUtils.Instance.GetImage("/UI/UIWindow/Reset.AP.stat0.3.png", (Sprite sprite) =>
                    {
                        if (null == step3Panel)
                            return;
                        step3Panel.Find("Image2").GetComponent<Image>().sprite = sprite;
                    });
                    step3Panel.Find("Image2/Number").GetComponent<Text>().text = string.Format("{0}({1}+1)", statsBean.dexterity + 1, statsBean.dexterity);
                    break;
                case "Int":
                    GyUtils.Instance.GetImage("/UI/UIWindow/Reset.AP.stat0.4.png", (Sprite sprite) =>
                    {
                        if (null == step3Panel)
                            return;
                        step3Panel.Find("Image2").GetComponent<Image>().sprite = sprite;
                    });
                    step3Panel.Find("Image2/Number").GetComponent<Text>().text = string.Format("{0}({1}+1)", statsBean.intelligence + 1, statsBean.intelligence);
                    break;
                case "Luk":
                    GyUtils.Instance.GetImage("/UI/UIWindow/Reset.AP.stat0.5.png", (Sprite sprite) =>
                    {
                        if (null == step3Panel)
                            return;
                        step3Panel.Find("Image2").GetComponent<Image>().sprite = sprite;
                    });
                    step3Panel.Find("Image2/Number").GetComponent<Text>().text = string.Format("{0}({1}+1)", statsBean.luck + 1, statsBean.luck);
                    break;
            }

            // The component is added while Step3Panel is still inactive, so its Start waits until
            // the panel is shown two lines below.
            step3Panel.Find("BtOK2").gameObject.AddComponent<ResetApPanelSubmitBtn>();
            // transform.parent is Step2Panel; it is hidden along with its up buttons.
            transform.parent.gameObject.SetActive(false);
            step3Panel.gameObject.SetActive(true);
        }
    }
}
