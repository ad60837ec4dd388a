/*
 * Closes the skin preview by destroying the button's parent object, which is the whole panel.
 */
using PeltaRen;
using UnityEngine.UI;
using UnityEngine;

namespace HotFix_Project
{
    public class ChangeSkinPreviewBtExit : BaseButton
    {
        public override void OnClick()
        {
            Destroy(transform.parent.gameObject);
        }
    }
}
