/*
 * Moves the guild mark editor to the previous border background. bgId - 1 is accepted only if the
 * BackGround table of the loaded guildMarkRoot has that id as an eight-digit key. On success the
 * panel stores it and reloads its icon.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    class GuildMakeMarkBorderSelectionBtPrev : BaseButton
    {
        public GuildMakeMarkPanel guildMakeMarkPanel = null;
        
        public override void OnClick()
        {
            JSONObject guildMarkRoot = guildMakeMarkPanel.guildMarkRoot;
            if(null == guildMarkRoot)
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("数据加载中"));
                return;
            }
            
            // No null check is made on this table before it is indexed.
            JSONObject bgJo = guildMarkRoot["BackGround"];
            // Example: bgId 4 checks key "00000003", and a missing key ends the click with an
            // alert.
            int prevBgId = (guildMakeMarkPanel.bgId - 1);
            if(null == bgJo[string.Format("{0:D8}", prevBgId)])
            {
                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("已经没有了"));
                return;
            }
            
            // bgColorId is kept as it is when the background changes.
            guildMakeMarkPanel.bgId = prevBgId;
            guildMakeMarkPanel.ReloadIcon();
        }
    }
}
