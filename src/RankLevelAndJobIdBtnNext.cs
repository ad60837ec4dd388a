/*
 * Next-page button for the RankLevelAndJobIdPanel ranking: at page ≥ totalPages − 1 it warns in
 * red; otherwise it increments page and requests it along with the panel's jobId.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    public class RankLevelAndJobIdBtnNext : BaseButton
    {
        public RankLevelAndJobIdPanel rankEventPassTimePanel;
        public override void OnClick()
        {
            if (rankEventPassTimePanel.page >= rankEventPassTimePanel.totalPages - 1)
            {
                GyUtils.Instance.PushChatBoxMessage("没有下一页了", Color.red);
                return;
            }

            RankLevelAndJobIdPanel.SendPage(++rankEventPassTimePanel.page, rankEventPassTimePanel.jobId);
        }
    }
}
