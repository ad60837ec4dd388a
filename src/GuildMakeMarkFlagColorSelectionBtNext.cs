/*
 * Steps the flag mark colour to the next colour id. From the loaded guildMarkRoot it walks Mark,
 * then the panel's markType, then markId as an eight-digit key. Each missing level ends the click
 * with an alert, and only when key markColorId + 1 exists does it store the id and reload the
 * icon.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    class GuildMakeMarkFlagColorSelectionBtNext : BaseButton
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
            
            // The markType string is used as a key as it stands, without padding.
            JSONObject markJo = guildMarkRoot["Mark"][guildMakeMarkPanel.markType];
            
            if(null == markJo)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("不存在的markType: " + guildMakeMarkPanel.markType));
                return;
            }
            
            // markId 12 becomes key "00000012".
            JSONObject typeJo = markJo[string.Format("{0:D8}", guildMakeMarkPanel.markId)];
            if(null == typeJo)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T(string.Format("不存在的markTypeId: {0}.{1}", guildMakeMarkPanel.markType, guildMakeMarkPanel.markId)));
                return;
            }
                        
            // Colour keys are unpadded, so a markColorId of 2 checks for key "3".
            int nextMarkClorId = (guildMakeMarkPanel.markColorId + 1);
            if(null == typeJo[string.Format("{0}", nextMarkClorId)])
            {
                // When that key is missing, markColorId is left unchanged.
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("已经没有了"));
                return;
            }
            
            guildMakeMarkPanel.markColorId = nextMarkClorId;
            // The panel redraws from its updated fields.
            guildMakeMarkPanel.ReloadIcon();
        }
    }
}
