/*
 * Closes the window holding this button: it destroys dragged icons by tag, closes detail panels,
 * and deactivates the ancestor directly under CharUI.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace HotFix_Project {
    /// <summary>
    /// 手机上的视窗关闭按钮: 关闭所在视窗(CharUI 下的一级节点), 同时清掉拖动中的图标和打开的详情
    /// </summary>
    public class ResetClosePanelBtn : MonoBehaviour, IPointerDownHandler {
        public void OnPointerDown(PointerEventData eventData) {
            foreach (var tag in new[] { "DraggingItem", "DraggingEquipped" }) {
                foreach (var go in GameObject.FindGameObjectsWithTag(tag)) {
                    Destroy(go);
                }
            }
            GyUtils.Instance.CloseAllDetailPanel();

            var panel = transform.parent;
            // If no ancestor is named CharUI, the walk stops at the hierarchy root and deactivates
            // that.
            while (null != panel.parent && "CharUI" != panel.parent.name) {
                panel = panel.parent;
            }
            panel.gameObject.SetActive(false);
        }
    }
}
