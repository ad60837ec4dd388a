/*
 * Background-music volume option. The base slider stores the value and writes it to the ini; Apply
 * then sets it on the AudioSource of the GamePanel object, so music that is already playing
 * changes at once.
 */
using UnityEngine;

namespace HotFix_Project {
    /// <summary>
    /// 系统选项-背景音乐音量: 改 GyUtils.audioVolume 和 ini Game/audioVolume, 正在播放的背景音乐立即生效
    /// </summary>
    public class SysOptBackgroundAudioVolumeSlider : SysOptSlider {
        protected override string IniKey => "audioVolume";

        protected override float Value { get => GyUtils.audioVolume; set => GyUtils.audioVolume = value; }

        protected override void Apply(float value) {
            var audioSource = GameObject.Find("GamePanel").GetComponent<AudioSource>();
            if (null != audioSource) {
                audioSource.volume = value;
            }
        }
    }
}
