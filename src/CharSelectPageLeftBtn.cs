/*
 * Steps the character selection back one page of three characters. On page 0 it does nothing.
 * Otherwise it destroys the current selection effect and the stat preview panel, returns the
 * selected character to its stand motion, decrements the page held by CharSelectPage, and shows
 * only the children of otherPlayers that belong to the new page.
 */
using PeltaRen;
using UnityEngine;
#pragma warning disable CS0109
namespace HotFix_Project
{
    public class CharSelectPageLeftBtn : BaseButton
    {
        public CharSelectPage charSelectPage;

        public override void OnClick()
        {
            // Page 0 is the first page, so there is nothing before it.
            if (charSelectPage.page <= 0)
            {
                return;
            }

            //删除上次对话动画
            GameObject prevEffect = GameObject.Find("GameCanvas/GamePanel/effect/CharSelectEffect");
            if (null != prevEffect)
            {
                UnityEngine.Object.Destroy(prevEffect);
            }
            //删除上次的角色属性预览界面
            GameObject charSelectStatPanel = GameObject.Find("UICanvas/UIPanel/CharSelectStatPanel");
            if (null != charSelectStatPanel)
            {
                UnityEngine.Object.Destroy(charSelectStatPanel);
            }
            if (GlobalCache.SelectedCharacterUid != null)
            {
                GameObject previousGo = GyUtils.Instance.FindPlayer(GlobalCache.SelectedCharacterUid);
                if (null != previousGo)
                {
                    previousGo.GetComponent<PeltaRen.CharacterLoader>().ChangeMotion("stand", false, true);
                }
            }

            // Decrementing before the loop makes the indices below refer to the new page.
            charSelectPage.page--;
            var otherPlayers = GameObject.Find("/GameCanvas/GamePanel/layer_7/otherPlayers").transform;
            //先隐藏所有的角色，再显示当前页面的角色
            for (int i = 0, i_max = otherPlayers.childCount; i < i_max; i++)
            {
                // Page p shows children 3p to 3p+2 and hides every other child; for example, going
                // from page 2 to page 1 shows children 3, 4 and 5 and hides 6, 7 and 8.
                if (i == charSelectPage.page * 3)
                {
                    otherPlayers.GetChild(i).gameObject.SetActive(true);
                }
                else if (i == charSelectPage.page * 3 + 1)
                {
                    otherPlayers.GetChild(i).gameObject.SetActive(true);
                }
                else if (i == charSelectPage.page * 3 + 2)
                {
                    otherPlayers.GetChild(i).gameObject.SetActive(true);
                }
                else
                {
                    otherPlayers.GetChild(i).gameObject.SetActive(false);
                }
            }
        }
    }
}
