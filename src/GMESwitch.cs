/*
 * Base for voice on/off buttons. Each press flips the subclass's IsOn and recolors the button,
 * white when on and gray when off. Start applies the stored state once.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project {
    /// <summary>
    /// 语音开关(台服)的共同部分: 按下切换, 关闭时图标变暗; 开关状态由子类保存
    /// </summary>
    public abstract class GMESwitch : MonoBehaviour, IPointerDownHandler {
        protected abstract bool IsOn { get; set; }

        void Start() {
            Refresh();
        }

        public void OnPointerDown(PointerEventData eventData) {
            IsOn = !IsOn;
            Refresh();
        }

        void Refresh() {
            GetComponent<Image>().color = IsOn ? Color.white : Color.gray;
        }
    }
}
