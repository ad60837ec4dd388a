/*
 * Handles a press on a character in the character-select screen. It removes any earlier selection
 * effect and stat panel found by scene path, then creates fresh ones from prefabs and lines them
 * up horizontally with the pressed character. It fills the panel with that character's job, level
 * and four stats. It then sets the previously selected character to stand and the pressed one to
 * walk. The pressed object's name is stored in GlobalCache.SelectedCharacterUid, and the next
 * press looks up the character to reset by that value, so object name and uid must match.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PeltaRen;

namespace HotFix_Project
{
    class CharSelectEffect : MonoBehaviour, IPointerDownHandler
    {

        public void OnPointerDown(PointerEventData eventData)
        {
            // Any earlier effect and stat panel are removed by path so repeated presses don't
            // stack copies; Destroy takes effect at the end of the frame, not immediately.
            var effectObj = GameObject.Find("GameCanvas/GamePanel/effect/CharSelectEffect");
            if (null != effectObj)
            {
                Destroy(effectObj);
            }
            var statPanel = GameObject.Find("UICanvas/UIPanel/CharSelectStatPanel");
            if (null != statPanel)
            {
                Destroy(statPanel);
            }

            var effectParent = GameObject.Find("GameCanvas/GamePanel/effect");
            var effectPrefab = Resources.Load<GameObject>("Prefabs/LoginUI/CharSelectEffect");
            // Only x is aligned with this character's anchoredPosition; the effect keeps the y it
            // was instantiated with.
            effectObj = GyUtils.Instance.InstantiateGameObject(effectPrefab, effectParent.transform);
            effectObj.GetComponent<AudioSource>().volume = GyUtils.audioVolume;
            var rootNcRectTransform = effectObj.transform as RectTransform;
            var myRt = gameObject.transform as RectTransform;
            Vector2 position = rootNcRectTransform.anchoredPosition;
            position.x = myRt.anchoredPosition.x;
            rootNcRectTransform.anchoredPosition = position;

            // On the first press no uid is cached yet, so no earlier character is reset.
            if (GlobalCache.SelectedCharacterUid != null)
            {
                GameObject obj = GyUtils.Instance.FindPlayer(GlobalCache.SelectedCharacterUid);
                if (null != obj)
                {
                    obj.GetComponent<PeltaRen.CharacterLoader>().ChangeMotion("stand", false, true);
                }
            }
            // In the isTw branch the panel comes from the asset manager and is renamed to the name
            // the removal step above searches for.
            if (GyUtils.isTw)
            {
                var prefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/LoginUI/CharSelectStatPanel_tw.prefab");
                var canvasNode = GameObject.Find("UICanvas/UIPanel");
                statPanel = GyUtils.Instance.InstantiateGameObject(prefab, canvasNode.transform);
                statPanel.name = "CharSelectStatPanel";
            }
            else
            {
                var statPanelPrefab = Resources.Load<GameObject>("Prefabs/LoginUI/CharSelectStatPanel");
                var sortOrderParent = GameObject.Find("UICanvas/UIPanel");
                statPanel = GyUtils.Instance.InstantiateGameObject(statPanelPrefab, sortOrderParent.transform);
            }
            statPanel.GetComponent<AudioSource>().volume = GyUtils.audioVolume;
            // Needs a CharacterBean on this object with a characterStatsBean, and a CharInfo child
            // in the panel holding Job, Level, Strength, Dexterity, Intelligence and Luck texts.
            CharacterBean characterBean = gameObject.GetComponent<CharacterBean>();
            var charInfoRt = statPanel.transform.Find("CharInfo");
            charInfoRt.Find("Job").GetComponent<Text>().text = GyUtils.GetCharacterJobName(characterBean.jobId);
            charInfoRt.Find("Level").GetComponent<Text>().text = characterBean.level.ToString();
            charInfoRt.Find("Strength").GetComponent<Text>().text = characterBean.characterStatsBean.strength.ToString();
            charInfoRt.Find("Dexterity").GetComponent<Text>().text = characterBean.characterStatsBean.dexterity.ToString();
            charInfoRt.Find("Intelligence").GetComponent<Text>().text = characterBean.characterStatsBean.intelligence.ToString();
            charInfoRt.Find("Luck").GetComponent<Text>().text = characterBean.characterStatsBean.luck.ToString();
            var bRectTransform = statPanel.transform as RectTransform;
            Vector2 position1 = bRectTransform.anchoredPosition;
            // Example: a character at x = 300 puts the panel at x = 240; on isTw the panel is also
            // raised 40 units from its instantiated y.
            position1.x = myRt.anchoredPosition.x - 60;
            if (GyUtils.isTw)
            {
                position1.y += 40;
            }
            bRectTransform.anchoredPosition = position1;
            // The cached uid is overwritten only after the previous character was found and set to
            // stand, so this order must stay.
            gameObject.GetComponent<PeltaRen.CharacterLoader>().ChangeMotion("walk", false, true);
            CharacterLoader.ReinitMobileKeyboard();
            GlobalCache.SelectedCharacterUid = gameObject.name;
        }

    }
}
