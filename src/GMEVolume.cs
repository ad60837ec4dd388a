/*
 * Speaker switch that keeps its state in a static field, on at start.
 */
namespace HotFix_Project {
    /// <summary>
    /// 语音-扬声器开关(台服), 默认开
    /// </summary>
    public class GMEVolume : GMESwitch {
        public static bool isOn = true;

        protected override bool IsOn { get => isOn; set => isOn = value; }
    }
}
