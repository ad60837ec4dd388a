/*
 * Previous-page button: at page 0 it posts a red chat warning; otherwise it decrements the panel's
 * page and requests that page from the server.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    public class RankEventPassTimeBtnPrev : BaseButton
    {
        public RankEventPassTimePanel rankEventPassTimePanel;
        public override void OnClick()
        {
            if (rankEventPassTimePanel.page <= 0)
            {
                GyUtils.Instance.PushChatBoxMessage("没有上一页了", Color.red);
                return;
            }

            RankEventPassTimePanel.SendPage(--rankEventPassTimePanel.page);
        }
    }
}
