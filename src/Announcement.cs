/*
 * Builds the login announcement: a fixed multi-line update log is passed through GyUtils.S2T, then
 * shown in a text prefab instantiated under the announcement panel's scroll content.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    class Announcement
    {
        public static void UpdateLog()
        {
            var announcement = @"
V079.5.30    2024-09-03
    * [修正] 解决邮件数量为0时领取失败的问题

V079.5.29    2024-08-30
    * [修正] 解决200级龙坐骑渲染异常的问题
    * [新增] 怪物手册
    * [优化] 右下角的弹出菜单点击子项后自动隐藏
    * [修正] 解决大退游戏技能冷却时间清零的问题
    * [优化] 进入商城或拍卖时停止自动挂机

V079.5.28    2024-08-21
    * [优化] 对部分椅子坐标进行调整
    * [新增] 部分高版本名片戒指和聊天戒指
";
            // The text is converted before the prefab is created, so the label only ever receives
            // the converted form.
            announcement = GyUtils.S2T(announcement);
            var content = GyUtils.Instance.InstantiateGameObject("Assets/Resources/Prefabs/LoginUI/AnnouncementContent.prefab", GameObject.Find("AnnouncementPanel/Scroll View/Viewport/Content"));
            content.GetComponent<Text>().text = announcement;

            // The content is still built first and the whole panel is then hidden, so when
            // GyUtils.isTw is set the announcement never shows.
            if (GyUtils.isTw)
            {
                GameObject.Find("AnnouncementPanel").SetActive(false);
            }
        }
    }
}
