/*
 * Press-and-hold button: it sets a static recording flag while held and tints itself red, then
 * white again on release. The flag is shared by all instances and can be read elsewhere.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project {
    /// <summary>
    /// 语音转文字按钮: 按住录音(图标变红), 松开结束
    /// </summary>
    public class ExPttViewController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
        public static bool isRecording;

        public void OnPointerDown(PointerEventData eventData) {
            isRecording = true;
            Refresh();
        }

        public void OnPointerUp(PointerEventData eventData) {
            isRecording = false;
            Refresh();
        }

        void Refresh() {
            GetComponent<Image>().color = isRecording ? Color.red : Color.white;
        }
    }
}
