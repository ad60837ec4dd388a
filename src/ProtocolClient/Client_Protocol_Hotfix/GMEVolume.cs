using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project {
    /// <summary>
    /// 语音-扬声器开关(台服): 按下切换, 关闭时图标变暗
    /// </summary>
    public class GMEVolume : MonoBehaviour, IPointerDownHandler {
        public static bool isOn = true;

        void Start() {
            Refresh();
        }

        public void OnPointerDown(PointerEventData eventData) {
            isOn = !isOn;
            Refresh();
        }

        void Refresh() {
            var image = GetComponent<Image>();
            if (null != image) {
                image.color = isOn ? Color.white : Color.gray;
            }
        }
    }
}
