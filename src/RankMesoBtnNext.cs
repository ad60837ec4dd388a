/*
 * Next-page button for RankMesoPanel: it refuses once page reaches totalPages-1, and at once when
 * totalPages is 0; otherwise it advances page first and requests it.
 */
using UnityEngine;

namespace HotFix_Project
{
    public class RankMesoBtnNext : BaseButton
    {
        public RankMesoPanel rankEventPassTimePanel;

        public override void OnClick()
        {
            if (rankEventPassTimePanel.page >= (rankEventPassTimePanel.totalPages - 1))
            {
                GyUtils.Instance.PushChatBoxMessage("没有下一页了", Color.red);
                return;
            }
            int page = ++rankEventPassTimePanel.page;
            RankMesoPanel.SendPage(page);
        }
    }
}
