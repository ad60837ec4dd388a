/*
 * Previous-page button for RankLevelPanel: at page 0 it shows a red chat message, otherwise it
 * decrements the shared page and requests that page.
 */
using UnityEngine;

namespace HotFix_Project
{
    public class RankLevelBtnPrev : BaseButton
    {
        public RankLevelPanel rankLevelPanel;

        public override void OnClick()
        {
            if (rankLevelPanel.page <= 0)
            {
                GyUtils.Instance.PushChatBoxMessage("没有上一页了", Color.red);
                return;
            }
            int page = --rankLevelPanel.page;
            RankLevelPanel.SendPage(page);
        }
    }
}
