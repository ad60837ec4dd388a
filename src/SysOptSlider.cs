/*
 * Shared base for option sliders. Start shows the current value and subscribes to changes. Each
 * change then sets Value, writes it as a double under the Game section of the ini with the
 * subclass's key, and calls Apply.
 */
using UnityEngine;
using UnityEngine.UI;
using PeltaRen;

namespace HotFix_Project {
    /// <summary>
    /// 系统选项滑块的共同部分: 显示当前值; 拖动时改这个值, 写 ini Game/{IniKey}, 再由子类让它立即生效
    /// </summary>
    public abstract class SysOptSlider : MonoBehaviour {
        protected abstract string IniKey { get; }

        protected abstract float Value { get; set; }

        protected abstract void Apply(float value);

        void Start() {
            var slider = GetComponent<Slider>();
            // The value is set before the listener is added, so showing the stored value does not
            // trigger a write back to the ini.
            slider.value = Value;
            slider.onValueChanged.AddListener(OnValueChanged);
        }

        void OnValueChanged(float value) {
            Value = value;
            IniFile.ReadOrWrite(ini => ini.WriteValue("Game", IniKey, (double)value));
            Apply(value);
        }
    }
}
