/*
 * Microphone switch that keeps its state in a static field, off at start.
 */
namespace HotFix_Project {
    /// <summary>
    /// 语音-麦克风开关(台服), 默认关
    /// </summary>
    public class GMEMicrophone : GMESwitch {
        public static bool isOn = false;

        protected override bool IsOn { get => isOn; set => isOn = value; }
    }
}
