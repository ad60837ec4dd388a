/*
 * Plays the UI/BtMouseClick resource sound each time a pointer is pressed on this object.
 */
namespace HotFix_Project
{
    using UnityEngine.EventSystems;

    /// <summary>
    /// 按下按钮时播放音效
    /// </summary>
    public class PlayAudioWhenMouseClick : UnityEngine.MonoBehaviour, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            GyUtils.Instance.PlayResourceAudio("UI/BtMouseClick");
        }
    }
}
