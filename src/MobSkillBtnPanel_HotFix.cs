/*
 * Adds controls over a mob shown on the map. MobSkillBtnPanel sits above the mob and turns its
 * "attack" children into buttons that play that animation, and its "mobIndex" child into a control
 * toggle. The toggle hands the player's move controller and the camera to the mob, hides the
 * player and tells the server. The static control field allows at most one controlled mob at a
 * time, and releasing it or destroying the button gives the camera and visibility back to the
 * player.
 */
using UnityEngine;
using UnityEngine.UI;
using Cinemachine;

namespace HotFix_Project
{
    internal class MobSkillBtnAttack : BaseButton
    {
        public MobAnimateFrame mobAnimateFrame;
        public string motion;
        private RectTransform rt;

        protected override void Start()
        {
            base.Start();
            rt = transform as RectTransform;
        }

        public override void OnClick()
        {
            // Attacks only run on the main client; otherwise a red chat message is shown.
            if (!GyUtils.IsMainClient())
            {
                GyUtils.Instance.PushChatBoxMessage("请先点击控制怪物", new Color?(Color.red));
                return;
            }
            // The button row is hidden while the motion plays and shown again after 3 seconds,
            // unless the button has been destroyed in the meantime.
            rt.parent.gameObject.SetActive(false);
            mobAnimateFrame.PlayAnimation(motion);

            // 播放完之后恢复
            GyUtils.Instance.StartDelayExecute(() => {
                if (null == rt)
                {
                    return;
                }
                rt.parent.gameObject.SetActive(true);
            }, 3f);
        }
    }

    public class MobSkillBtnControl : BaseButton
    {
        /// <summary>
        /// The button whose mob is currently controlled; shared by all instances.
        /// </summary>
        public static MobSkillBtnControl control;
        public MobAnimateFrame mobAnimateFrame;
        private bool isControl;

        protected override void Start()
        {
            base.Start();
            button.interactable = true;
            gameObject.GetComponentInChildren<Text>().text = "开始控制";
        }

        /// <summary>
        /// True while some mob is controlled and has not died.
        /// </summary>
        public static bool IsControlMob()
        {
            return null != control
                && null != control.mobAnimateFrame
                && !control.mobAnimateFrame.mobMoveEx.gyMobMove.isDied;
        }

        public override void OnClick()
        {
            CameraMove camera = GameObject.Find("/GameCamera").GetComponent<CameraMove>();
            // Any current control is released first. If the clicked button was the controlling
            // one, that is the whole action, so a second click turns control off.
            if (null != control && null != control.mobAnimateFrame)
            {
                control.GetComponentInChildren<Text>().text = "开始控制";
                camera.mapPreviewObj = null;
                GameObject player = GyUtils.Instance.FindMyPlayer();
                camera.GetComponent<CinemachineBrain>().enabled = true;
                GameObject.Find("/CM vcam1").GetComponent<CinemachineVirtualCamera>().Follow = player.transform;
                player.transform.localScale = Vector3.one;
                bool flag = this == control;
                control.mobAnimateFrame.mobMoveEx.gmController = null;
                control.mobAnimateFrame.PlayMoveAnimation();
                control.isControl = false;
                control = null;
                if (flag)
                {
                    return;
                }
            }
            // Taking control: the camera follows the mob, the player is hidden by zero scale, and
            // the player's move controller is attached to the mob.
            if (!isControl)
            {
                gameObject.GetComponentInChildren<Text>().text = "解除控制";
                
                camera.mapPreviewObj = mobAnimateFrame.gameObject;
                camera.GetComponent<CinemachineBrain>().enabled = true;
                GameObject.Find("/CM vcam1").GetComponent<CinemachineVirtualCamera>().Follow = mobAnimateFrame.transform;
                GameObject player = GyUtils.Instance.FindMyPlayer();
                player.transform.localScale = Vector3.zero;
                PlayerMoveController playerMoveController = player.gameObject.GetComponent<PlayerMoveController>();
                mobAnimateFrame.mobMoveEx.gmController = playerMoveController;
                mobAnimateFrame.PlayStandAnimation();
                // The mob is turned to face the same way as the player.
                if (playerMoveController.characterLoaderEx.IsFacingRight() && !mobAnimateFrame.mobMoveEx.gyMobMove.isFacingRight)
                {
                    mobAnimateFrame.mobMoveEx.FaceToRight();
                }
                else if (!playerMoveController.characterLoaderEx.IsFacingRight() && mobAnimateFrame.mobMoveEx.gyMobMove.isFacingRight) {
                    mobAnimateFrame.mobMoveEx.FaceToLeft();
                }

                // Sends the MOB_CONTROL command with the server open time over the websocket
                // channel.
                DataOutputStream output = new DataOutputStream();
                output.WriteShort(ChannelCommandConstants.MOB_CONTROL);
                output.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(output.ToByteArray());
                isControl = true;
                control = this;
            }
        }

        /// <summary>
        /// Restores camera and player only when this button held control. Each lookup is checked
        /// because the scene may already be tearing down.
        /// </summary>
        public void OnDestroy()
        {
            if (!isControl)
            {
                return;
            }
            GameObject cameraGo = GameObject.Find("/GameCamera");
            if (null == cameraGo) {
                return;
            }
            CameraMove camera = cameraGo.GetComponent<CameraMove>();
            camera.mapPreviewObj = null;
            GameObject player = GyUtils.Instance.FindMyPlayer();
            if (null == player) {
                return;
            }
            camera.GetComponent<CinemachineBrain>().enabled = true;
            CinemachineVirtualCamera virtualCamera = GameObject.Find("/CM vcam1").GetComponent<CinemachineVirtualCamera>();
            if (null == virtualCamera) {
                return;
            }
            virtualCamera.Follow = player.transform;
            player.transform.localScale = Vector3.one;
        }
    }

    public class MobSkillBtnPanel : MonoBehaviour
    {
        public MobAnimateFrame mobAnimateFrame;

        /// <summary>
        /// Places the row 20 above the height of the mob's Motion/Image, or at 100 when there is
        /// none.
        /// </summary>
        private void Start()
        {
            float height = 100f;
            RectTransform btnAttackBox = mobAnimateFrame.transform.Find("Motion/Image") as RectTransform;
            if (null != btnAttackBox)
            {
                height = btnAttackBox.sizeDelta.y + 20f;
            }

            RectTransform rt = transform as RectTransform;
            rt.anchoredPosition = new Vector2(0f, height);
            for (int i = 0, childCount = rt.childCount; i < childCount; i++)
            {
                RectTransform child = rt.GetChild(i) as RectTransform;
                string childName = child.name;
                if (childName.StartsWith("attack"))
                {
                    // Attack buttons whose name has no matching animation clip are destroyed.
                    if (null == mobAnimateFrame.animate.GetClip(childName))
                    {
                        Destroy(child.gameObject);
                        continue;
                    }
                    var btnAttack = child.gameObject.AddComponent<MobSkillBtnAttack>();
                    btnAttack.mobAnimateFrame = mobAnimateFrame;
                    btnAttack.motion = childName;
                }
                else if ("mobIndex" == childName)
                {
                    var btnControl = child.gameObject.AddComponent<MobSkillBtnControl>();
                    btnControl.mobAnimateFrame = mobAnimateFrame;
                }
            }
        }
    }

}
