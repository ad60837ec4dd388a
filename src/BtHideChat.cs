/*
 * Hides the chat scroll view and swaps itself for its sibling BtShowChat, which must share its
 * parent.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    class BtHideChat : BaseButton
    {
        public override void OnClick()
        {
            transform.parent.Find("PlayerChatScrollView").gameObject.SetActive(false);
            transform.parent.Find("BtShowChat").gameObject.SetActive(true);
            gameObject.SetActive(false);
        }
    }
}
