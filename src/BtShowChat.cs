/*
 * Shows the chat scroll view, activates sibling BtHideChat and hides itself, undoing what
 * BtHideChat does.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    class BtShowChat : BaseButton
    {
        public override void OnClick()
        {
            transform.parent.Find("PlayerChatScrollView").gameObject.SetActive(true);
            transform.parent.Find("BtHideChat").gameObject.SetActive(true);
            gameObject.SetActive(false);
        }
    }
}
