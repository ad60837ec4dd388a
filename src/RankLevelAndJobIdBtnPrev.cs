/*
 * Previous-page button for RankLevelAndJobIdPanel: at page 0 it shows a red chat message,
 * otherwise it decrements the panel's page and requests that page with the panel's jobId.
 */
using UnityEngine;

namespace HotFix_Project
{
    public class RankLevelAndJobIdBtnPrev : BaseButton
    {
        public RankLevelAndJobIdPanel rankEventPassTimePanel;

        public override void OnClick()
        {
            if (rankEventPassTimePanel.page <= 0)
            {
                GyUtils.Instance.PushChatBoxMessage("没有上一页了", Color.red);
                return;
            }
            int page = --rankEventPassTimePanel.page;
            RankLevelAndJobIdPanel.SendPage(page, rankEventPassTimePanel.jobId);
        }
    }
}
