using UnityEngine;
using Cinemachine;

namespace HotFix_Project {
    /// <summary>
    /// 系统选项-分辨率(镜头大小): 改 GyUtils.resolution 和 ini Game/resolution, 镜头立即生效. 范围由 Slider 的 minValue/maxValue 决定
    /// </summary>
    public class SysOptResolutionSlider : SysOptSlider {
        protected override string IniKey => "resolution";

        protected override float Value { get => GyUtils.resolution; set => GyUtils.resolution = value; }

        protected override void Apply(float value) {
            // The slider value is used directly as the orthographic size. The confiner is reset
            // after the lens change so the bounds follow the new size.
            GameObject.Find("/CM vcam1").GetComponent<CinemachineVirtualCamera>().m_Lens.OrthographicSize = value;
            GyUtils.ResetCinemachineConfiner();
        }
    }
}
