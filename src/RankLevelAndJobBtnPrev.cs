/*
 * Previous-page button for the level-and-job ranking: at page 0 it warns in red; otherwise it
 * decrements page and requests it with jobTypeId.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    public class RankLevelAndJobBtnPrev : BaseButton
    {
        public RankLevelAndJobPanel rankEventPassTimePanel;
        public override void OnClick()
        {
            if (rankEventPassTimePanel.page <= 0)
            {
                GyUtils.Instance.PushChatBoxMessage("没有上一页了", Color.red);
                return;
            }

            RankLevelAndJobPanel.SendPage(--rankEventPassTimePanel.page, rankEventPassTimePanel.jobTypeId);
        }
    }
}
