/*
 * Pressing this element rebuilds the register panel. Any RegisterPanel already under
 * UICanvas/UIPanel is destroyed, and a fresh copy of the Resources prefab is instantiated under
 * the same parent. Then the click sound plays.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    /// <summary>
    /// 打开注册面板 (替换 PeltaRen.OpenRegisterPanel), 面板自带注册逻辑
    /// </summary>
    public class HotFix_OpenRegisterPanel : MonoBehaviour, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            Transform uiPanel = GameObject.Find("UICanvas/UIPanel").transform;
            Transform registerPanel = uiPanel.Find("RegisterPanel");
            if (null != registerPanel)
            {
                Destroy(registerPanel.gameObject);
            }
            GameObject prefab = Resources.Load<GameObject>("Prefabs/LoginUI/RegisterPanel");
            GyUtils.Instance.InstantiateGameObject(prefab, uiPanel);
            GyUtils.Instance.PlayResourceAudio("UI/BtMouseClick");
        }
    }
}
