/*
 * Clears the downloaded resources once the player confirms. It deletes the wzXml and wzResource
 * folders under the persistent data path if they exist. It sets the ini unzip flag to false. It
 * then asks the player to restart and quits the app when they acknowledge.
 */
using System.IO;
using UnityEngine;
using PeltaRen;

namespace HotFix_Project {
    /// <summary>
    /// 系统选项-清除本地资源: 删除下载解压的 wzXml 和 wzResource, 下次启动重新下载
    /// </summary>
    public class SysOptClearWz : BaseButton {
        public override void OnClick() {
            GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T("确定清除本地资源吗? 清除后需要重新启动游戏下载资源"), yes => {
                foreach (var dir in new[] { "/wzXml", "/wzResource" }) {
                    var path = Application.persistentDataPath + dir;
                    if (Directory.Exists(path)) {
                        Directory.Delete(path, true);
                    }
                }
                IniFile.ReadOrWrite(ini => ini.WriteValue("Game", "isUnzipWithPathWzResourceAll", false));

                GyUtils.Instance.AlertBlueOK(GyUtils.S2T("清除完成, 请重新启动游戏"), ok => Application.Quit());
            });
        }
    }
}
