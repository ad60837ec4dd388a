/*
 * Next-page button for the pass-time ranking: on the last zero-based page (page ≥ totalPages − 1)
 * it posts a red chat warning; otherwise it increments the page and requests it.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    public class RankEventPassTimeBtnNext : BaseButton
    {
        public RankEventPassTimePanel rankEventPassTimePanel;
        public override void OnClick()
        {
            if (rankEventPassTimePanel.page >= rankEventPassTimePanel.totalPages - 1)
            {
                GyUtils.Instance.PushChatBoxMessage("没有下一页了", Color.red);
                return;
            }

            RankEventPassTimePanel.SendPage(++rankEventPassTimePanel.page);
        }
    }
}
