/*
 * Previous-page button for RankMesoPanel: it stops at page 0 with a red chat message, otherwise it
 * decrements the panel's page before requesting it.
 */
using UnityEngine;

namespace HotFix_Project
{
    public class RankMesoBtnPrev : BaseButton
    {
        public RankMesoPanel rankEventPassTimePanel;

        public override void OnClick()
        {
            if (rankEventPassTimePanel.page <= 0)
            {
                GyUtils.Instance.PushChatBoxMessage("没有上一页了", Color.red);
                return;
            }
            int page = --rankEventPassTimePanel.page;
            RankMesoPanel.SendPage(page);
        }
    }
}
