using UnityEngine;

namespace PeltaRen
{
    /// <summary>
    /// A button of the in-game UI (its ButtonEffect) that shows or hides a panel: its own child of that name (the menu of
    /// BtMenu and BtShort), or else the CharUI window of that name through the hot-fix GyUtils.ShowOrHidePanel.
    /// </summary>
    public class PanelButton : MonoBehaviour
    {
        public string panel;

        private void Awake()
        {
            GetComponent<ButtonEffect>().PointerDownAction = eventData =>
            {
                Transform menu = transform.Find(panel);
                if (menu != null)
                {
                    menu.gameObject.SetActive(!menu.gameObject.activeSelf);
                    return;
                }
                HotFix.Call(HotFix.CallStatic("HotFix_Project.GyUtils", "get_Instance"), "ShowOrHidePanel", panel);
            };
        }
    }
}
