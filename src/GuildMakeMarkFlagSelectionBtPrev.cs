/*
 * Moves the flag mark to the previous id within the current markType. It needs the loaded
 * guildMarkRoot and the Mark entry for that type. markId - 1 is accepted only if it exists as an
 * eight-digit key, and then the panel stores it and reloads the icon.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    class GuildMakeMarkFlagSelectionBtPrev : BaseButton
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
            
            // An unknown markType ends the click with an alert naming that type.
            JSONObject markJo = guildMarkRoot["Mark"][guildMakeMarkPanel.markType];
            if(null == markJo)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("不存在的markType: " + guildMakeMarkPanel.markType));
                return;
            }
            
            // Example: markId 10 checks key "00000009".
            int prevMarkId = (guildMakeMarkPanel.markId - 1);
            if(null == markJo[string.Format("{0:D8}", prevMarkId)])
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("已经没有了"));
                return;
            }
            
            // markColorId is kept as it is when the mark changes.
            guildMakeMarkPanel.markId = prevMarkId;
            guildMakeMarkPanel.ReloadIcon();
        }
    }
}
