using UnityEngine;
using UnityEngine.UI;
using PeltaRen;

namespace HotFix_Project {
    /// <summary>
    /// 系统选项-背景音乐音量: 改 GyUtils.audioVolume 和 ini Game/audioVolume, 正在播放的背景音乐立即生效
    /// </summary>
    public class SysOptBackgroundAudioVolumeSlider : MonoBehaviour {
        void Start() {
            var slider = GetComponent<Slider>();
            slider.value = GyUtils.audioVolume;
            slider.onValueChanged.AddListener(OnValueChanged);
        }

        void OnValueChanged(float value) {
            GyUtils.audioVolume = value;
            IniFile.ReadOrWrite(ini => ini.WriteValue("Game", "audioVolume", (double)value));

            var gamePanel = GameObject.Find("GamePanel");
            var audioSource = null == gamePanel ? null : gamePanel.GetComponent<AudioSource>();
            if (null != audioSource) {
                audioSource.volume = value;
            }
        }
    }
}
