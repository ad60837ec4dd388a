/*
 * Toggles the Cinemachine virtual camera's Follow between the local player and a separate empty
 * preview object. Start pins the button to the top-right corner, 80×24 and 10 units in from each
 * edge, and Update relabels it every frame by whether previewObj exists. Pressing while previewing
 * destroys the object, clears CameraMove.mapPreviewObj and points Follow back at the player.
 * Pressing otherwise creates the object at the player's position, registers it on CameraMove and
 * follows it.
 */
using UnityEngine;
using UnityEngine.UI;
using Cinemachine;

namespace HotFix_Project {
    /// <summary>
    /// 地图预览按钮: 开启时镜头跟随一个替身(CameraMove.mapPreviewObj), 方向键移动替身查看地图, 再按一次回到角色
    /// </summary>
    public class MapPreview : BaseButton {
        GameObject previewObj;
        Text label;
        string startText;
        string stopText;

        protected override void Start() {
            base.Start();
            var rt = transform as RectTransform;
            rt.anchorMin = new Vector2(1, 1);
            rt.anchorMax = new Vector2(1, 1);
            rt.pivot = new Vector2(1, 1);
            rt.sizeDelta = new Vector2(80, 24);
            rt.anchoredPosition = new Vector2(-10, -10);
            startText = GyUtils.S2T("地图预览");
            stopText = GyUtils.S2T("结束预览");
            label = GetComponentInChildren<Text>();
            label.text = startText;
        }

        void Update() {
            label.text = null == previewObj ? startText : stopText;
        }

        public override void OnClick() {
            var camera = GameObject.Find("/GameCamera").GetComponent<CameraMove>();
            var player = GyUtils.Instance.FindMyPlayer();
            var vcam = GameObject.Find("/CM vcam1").GetComponent<CinemachineVirtualCamera>();
            if (null != previewObj) {
                Destroy(previewObj);
                previewObj = null;
                camera.mapPreviewObj = null;
                // Follow is pointed back only when the player still exists; otherwise it is left
                // as it is.
                if (null != player) {
                    vcam.Follow = player.transform;
                }
                return;
            }
            // 正在控制怪物等
            if (null == player || null != camera.mapPreviewObj) {
                return;
            }
            previewObj = new GameObject("MapPreviewObj");
            // Parenting with worldPositionStays false and then setting the world position puts the
            // object in the player's space, at the player's spot.
            previewObj.transform.SetParent(player.transform.parent, false);
            previewObj.transform.position = player.transform.position;
            camera.mapPreviewObj = previewObj;
            vcam.Follow = previewObj.transform;
        }
    }
}
