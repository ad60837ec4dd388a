/*
 * Equipment button of the user info panel: each click flips the active state of the sibling
 * objects BackgroundEx and EquippedScrollView separately, so they stay in step only if they start
 * in the same state.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    /**
     * 查看穿戴装备
     */
    class UserInfoBtItem : BaseButton
    {

        public override void OnClick()
        {
            GameObject equippedObj = transform.parent.Find("BackgroundEx").gameObject;
            equippedObj.SetActive(!equippedObj.activeSelf);

            GameObject itemViewObj = transform.parent.Find("EquippedScrollView").gameObject;
            itemViewObj.SetActive(!itemViewObj.activeSelf);
        }
    }
}
