/*
 * Keeps the minimap in step with the camera and sends client state and checks to the server over
 * the WebSocket channel. On application pause it cancels any open trade panel and reports the
 * pause state. Update does its work at most once every ten seconds: it checks time settings,
 * reports FPS and counts nearby mobs. LateUpdate finds the local player, points the Cinemachine
 * virtual camera at it, and feeds each camera movement to Move, which scrolls the minimap image.
 * The static cameraPosition and the preCameraPosition baseline are the state shared between these
 * steps.
 */
using UnityEngine;
using PeltaRen;

namespace HotFix_Project
{
    public class CameraMove : MonoBehaviour
    {
        /// <summary>
        /// Zeroed in Awake and set only in LateUpdate, once a player exists and FadeInOut.IsFadeOut
        /// is true.
        /// </summary>
        public static Vector3 cameraPosition;

        public GameObject mapPreviewObj;
        Transform cameraTransform;
        GameObject player;
        RectTransform cameraLeftMost;
        RectTransform cameraRightMost;
        // 当前地图id
        int currrentMapId;
        // 为了让窗口居中UI的偏移量
        Vector3 windowCenterOffset;
        Vector3 offsetPosition;
        RectTransform miniMapImageTransform;
        /// <summary>
        /// Baseline for the camera delta; it is zeroed again every frame the player is missing, so
        /// the first delta is measured from the origin.
        /// </summary>
        Vector3 preCameraPosition;
        Vector3 prePlayerPosition;
        float prevTime;

        /// <summary>
        /// The trade cancel is sent on both pause and resume whenever TradingRoomPanel exists; the
        /// pause-state message is skipped while the map id is negative.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            var tradingRoomPanel = GameObject.Find("TradingRoomPanel");
            if (null != tradingRoomPanel)
            {
                var dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.TRADE_CANCEL);
                WebSocketChannelClient.Send(dos.ToByteArray());
                Destroy(tradingRoomPanel);
            }

            // bug修复，解决进入游戏之后，关闭屏幕引起的各种问题
            {
                if (GlobalCache.MapId < 0)
                {
                    return;
                }

                // 暂停玩家移动的瞬间，重置怪物位置
                PeltaRen.MobMove.isMainClient = false;

                // Message layout is a short command, the pause flag as a bool, then a long from
                // GyUtils.GetServerOnOpenTime.
                var dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.UPDATE_BACKSTAGE_PAUSE_STATE);
                dos.WriteBool(pause);
                dos.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dos.ToByteArray());
            }
        }

        void Awake()
        {
            cameraPosition = Vector3.zero;
            preCameraPosition = Vector3.zero;
            prePlayerPosition = Vector3.zero;
        }

        void Start()
        {
            windowCenterOffset = new Vector3(0, 0, 0);
            cameraTransform = transform;
            cameraLeftMost = cameraTransform.Find("Canvas/LeftMost") as RectTransform;
            cameraRightMost = cameraTransform.Find("Canvas/RightMost") as RectTransform;
            var charUi = GameObject.Find("UICanvas").transform.Find("CharUI");
            if (null == charUi)
            {
                return;
            }

            var miniMapPanel = charUi.Find("MiniMapPanel");
            miniMapImageTransform = miniMapPanel.Find("MapMask/MiniMapImage") as RectTransform;
        }

        void Update()
        {
            // prevTime starts at 0, so the first pass runs once Time.time reaches 10 seconds.
            if (Time.time - prevTime < 10)
            {
                return;
            }
            prevTime = Time.time;

            // Passes only when timeScale is below 1.02 and fixedDeltaTime lies strictly between
            // 0.018 and 0.022; anything else reports code 1.
            if (Time.timeScale >= 1.02f || Time.fixedDeltaTime >= 0.022f || Time.fixedDeltaTime <= 0.018f)
            {
                GyUtils.SendIllegal(1);
            }

            if (null != WebSocketChannelClient.Ws)
            {
                var dos = new DataOutputStream();
                dos.WriteShort(ChannelCommandConstants.UPDATE_FPS);
                dos.WriteShort((short)PeltaRen.ShowFPS.Fps);
                WebSocketChannelClient.Send(dos.ToByteArray());
            }

            // With at least two tagged mobs, one is picked at random. Living colliders on physics
            // layer 12 within radius 10 of it are counted, minus those passing IsZhaKun or
            // IsHeiLong. A count of ten or more reports code 2.
            if (PeltaRen.MobMove.isMainClient)
            {
                var mobGo = GameObject.FindGameObjectsWithTag("Mob");
                if (mobGo.Length > 1)
                {
                    int randomKey = Random.Range(0, mobGo.Length);
                    var foundCollider2Ds = Physics2D.OverlapCircleAll(mobGo[randomKey].transform.position, 10, 1 << 12);
                    var count = 0;
                    foreach (var foundCollider2D in foundCollider2Ds)
                    {
                        var mobMove = foundCollider2D.GetComponentInParent<PeltaRen.MobMove>();
                        if (mobMove.isDied)
                        {
                            continue;
                        }

                        var mobId = mobMove.mob.id;
                        if (!GyUtils.IsZhaKun(mobId) && !GyUtils.IsHeiLong(mobId))
                        {
                            count++;
                        }
                    }

                    if (count >= 10)
                    {
                        GyUtils.SendIllegal(2);
                    }
                }
            }
        }

        void LateUpdate()
        {
            if (GlobalCache.MapId >= 0)
            {
                // The player search repeats every frame until a player is found; only then is the
                // CinemachineBrain enabled and the camera set to follow it.
                if (null == player)
                {
                    preCameraPosition = Vector3.zero;
                    player = GyUtils.Instance.FindMyPlayer();
                    if (null != player)
                    {
                        cameraTransform.GetComponent<Cinemachine.CinemachineBrain>().enabled = true;
                        GameObject.Find("/CM vcam1").GetComponent<Cinemachine.CinemachineVirtualCamera>().Follow = player.transform;
                    }
                }

                // The y offset is cleared each time MapLoader reports a different map.
                if (currrentMapId != MapLoader.mapId)
                {
                    windowCenterOffset.y = 0;
                    currrentMapId = MapLoader.mapId;
                }

                if (null != player && PeltaRen.FadeInOut.IsFadeOut)
                {
                    cameraPosition = cameraTransform.position;
                    if (cameraPosition == preCameraPosition)
                    {
                        return;
                    }
                    var offset = GyUtils.SubtractionVector3(cameraPosition, preCameraPosition);
                    // Deltas under 0.1 on both axes are ignored without updating the baseline, so
                    // slow drift adds up. For example, at 0.06 per frame the first delta of 0.06
                    // is dropped and the next, 0.12, reaches Move.
                    if (offset.x > -0.1f && offset.x < 0.1f &&
                    offset.y > -0.1f && offset.y < 0.1f)
                    {
                        return;
                    }
                    preCameraPosition = cameraPosition;
                    Move(offset.x, offset.y);
                }
            }
        }

        /// <summary>
        /// Each axis with a non-zero offset moves the image the opposite way, scaled separately.
        /// For example, offsetX 2 with miniMapScaleX 5 shifts it by -10 on x.
        /// </summary>
        public void Move(float offsetX, float offsetY)
        {
            var moveLeft = offsetX < 0;
            var moveRight = offsetX > 0;
            var moveUp = offsetY > 0;
            var moveDown = offsetY < 0;

            if (moveLeft || moveRight)
            {
                offsetPosition = Vector3.zero;
                offsetPosition.x = -offsetX * MapLoader.miniMapScaleX;
                miniMapImageTransform.position += offsetPosition;
            }
            if (moveUp || moveDown)
            {
                offsetPosition = Vector3.zero;
                offsetPosition.y = -offsetY * MapLoader.miniMapScaleY;
                miniMapImageTransform.position += offsetPosition;
            }
        }
    }
}
