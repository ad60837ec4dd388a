/*
 * Previous-page button for the guild level ranking: at page 0 it warns in red; otherwise it
 * decrements the panel's page and requests it.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    public class RankGuildSumLevelBtnPrev : BaseButton
    {
        public RankGuildSumLevelPanel rankEventPassTimePanel;
        public override void OnClick()
        {
            if (rankEventPassTimePanel.page <= 0)
            {
                GyUtils.Instance.PushChatBoxMessage("没有上一页了", Color.red);
                return;
            }

            RankGuildSumLevelPanel.SendPage(--rankEventPassTimePanel.page);
        }
    }
}
