/*
 * Closes a ranking panel by destroying the button's parent object.
 */
using UnityEngine;

namespace HotFix_Project
{
    public class RankEventPassTimeBtnExit : BaseButton
    {
        public override void OnClick()
        {
            Destroy(transform.parent.gameObject);
        }
    }
}
