/*
 * Next-page button for the guild level ranking: at page ≥ totalPages − 1 it warns in red;
 * otherwise it increments the panel's page and requests that page.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    public class RankGuildSumLevelBtnNext : BaseButton
    {
        public RankGuildSumLevelPanel rankEventPassTimePanel;
        public override void OnClick()
        {
            if (rankEventPassTimePanel.page >= rankEventPassTimePanel.totalPages - 1)
            {
                GyUtils.Instance.PushChatBoxMessage("没有下一页了", Color.red);
                return;
            }

            RankGuildSumLevelPanel.SendPage(++rankEventPassTimePanel.page);
        }
    }
}
