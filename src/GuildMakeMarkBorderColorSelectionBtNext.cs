/*
 * Steps the border colour of the guild mark editor to the next colour id. It needs the panel's
 * loaded guildMarkRoot and finds the BackGround entry for the current bgId. Only if key bgColorId
 * + 1 exists there does it store the new id and ask the panel to ReloadIcon.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    class GuildMakeMarkBorderColorSelectionBtNext : BaseButton
    {
        public GuildMakeMarkPanel guildMakeMarkPanel = null;
        
        public override void OnClick()
        {
            // A null root means the mark data has not loaded yet.
            JSONObject guildMarkRoot = guildMakeMarkPanel.guildMarkRoot;
            if(null == guildMarkRoot)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("数据加载中"));
                return;
            }
            
            // Background keys are bgId padded to eight digits, so bgId 7 looks up "00000007".
            JSONObject borderTypeJo = guildMarkRoot["BackGround"][string.Format("{0:D8}", guildMakeMarkPanel.bgId)];
            if(null == borderTypeJo)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T(string.Format("bgId不存在: {0}", guildMakeMarkPanel.bgId)));
                return;
            }
                        
            // Colour keys are unpadded, so a bgColorId of 2 checks for key "3".
            int nextBgColorId = (guildMakeMarkPanel.bgColorId + 1);
            if(null == borderTypeJo[string.Format("{0}", nextBgColorId)])
            {
                // When the next key is missing, the id stays as it is and the icon is not
                // reloaded.
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("已经没有了"));
                return;
            }
            
            guildMakeMarkPanel.bgColorId = nextBgColorId;
            guildMakeMarkPanel.ReloadIcon();
        }
    }
}
