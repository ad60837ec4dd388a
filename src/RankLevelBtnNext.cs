/*
 * Next-page button for RankLevelPanel. Pages run from 0 to totalPages-1, so with totalPages 5 a
 * click on page 4 is refused; otherwise the button advances page and requests it.
 */
using UnityEngine;

namespace HotFix_Project
{
    public class RankLevelBtnNext : BaseButton
    {
        public RankLevelPanel rankLevelPanel;

        public override void OnClick()
        {
            if (rankLevelPanel.page >= (rankLevelPanel.totalPages - 1))
            {
                GyUtils.Instance.PushChatBoxMessage("没有下一页了", Color.red);
                return;
            }
            int page = ++rankLevelPanel.page;
            RankLevelPanel.SendPage(page);
        }
    }
}
