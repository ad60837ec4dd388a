/*
 * Closes the auto-attack panel by destroying this button's parent.
 */
using UnityEngine;

namespace HotFix_Project
{
    public class ExitAutoAttackMonsterPanelBtn : BaseButton
    {
        public override void OnClick()
        {

            GameObject.Destroy(transform.parent.gameObject);
        }
    }
}
