/*
 * Plays the UI/BtMouseOver resource sound each time a pointer enters this object.
 */
namespace HotFix_Project
{
    using UnityEngine.EventSystems;

    /// <summary>
    /// 鼠标移到按钮上时播放音效
    /// </summary>
    public class PlayAudioWhenMouseOver : UnityEngine.MonoBehaviour, IPointerEnterHandler
    {
        public void OnPointerEnter(PointerEventData eventData)
        {
            GyUtils.Instance.PlayResourceAudio("UI/BtMouseOver");
        }
    }
}
