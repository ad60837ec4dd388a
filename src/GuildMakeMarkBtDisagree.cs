using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    using Object = UnityEngine.Object;
    
    /// <summary>
    /// Closes the mark dialog by destroying this button's parent object, and sends nothing to the
    /// server.
    /// </summary>
    class GuildMakeMarkBtDisagree : BaseButton
    {
        public override void OnClick()
        {
            Object.Destroy(this.transform.parent.gameObject);
        }
    }
}
