using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project {
    /// <summary>
    /// 语音-麦克风开关(台服): 按下切换, 关闭时图标变暗
    /// </summary>
    public class GMEMicrophone : MonoBehaviour, IPointerDownHandler {
        public static bool isOn = false;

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
