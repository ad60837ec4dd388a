/*
 * Listens to the emblem type dropdown. On a change, it switches the panel to the first mark of the
 * chosen type in colour 1 and redraws the preview.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace HotFix_Project
{
    internal class GuildMakeMarkTypeDropdown : MonoBehaviour
    {
        public GuildMakeMarkPanel guildMakeMarkPanel;

        private void Start()
        {
            Dropdown dropdown = gameObject.GetComponent<Dropdown>();
            dropdown.onValueChanged.AddListener(OnValueChanged);
        }

        private void OnValueChanged(int index)
        {
            // The option index is used as a position among the "Mark" node's keys, so the options
            // must be in the same order, and guildMarkRoot must already be loaded.
            JSONObject markNode = guildMakeMarkPanel.guildMarkRoot["Mark"];
            string keyName = markNode.keys[index];
            // The first child key of the chosen type is taken as its default mark id and must
            // parse as an int.
            string idKeyName_value = markNode[keyName].keys[0];

            guildMakeMarkPanel.markType = keyName;
            guildMakeMarkPanel.markId = int.Parse(idKeyName_value);
            guildMakeMarkPanel.markColorId = 1;
            guildMakeMarkPanel.ReloadIcon();
        }
    }
}
