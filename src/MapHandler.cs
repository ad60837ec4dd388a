/*
 * Handles map messages: frame-by-frame effects described in a JSON tree, background music and
 * positioned sounds, environment changes and NPC removal. ShowMapEffect resolves an effect's frame
 * list and starts PlayEffectAnimate. That method then reschedules itself once per frame until the
 * list runs out.
 */
using System;
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
	internal class MapHandler
	{
		private MapHandler() {}

		/// <summary>
		/// 播放地图中的动画特效
		/// </summary>
		/// <param name="dis"></param>
		public static void ShowMapEffect(DataInputStream dis)
		{
			string animateName = dis.ReadUTF();
            GyUtils.Instance.GetWzMapEffect(root =>
            {
                // The dotted name is walked as a key path, so "a.b.c" resolves
                // root["a"]["b"]["c"]. A missing step ends the effect before any node is created.
                string[] arr = animateName.Split('.');
                var animates = root;
                foreach (string s in arr)
                {
                    animates = animates[s];
                    if (null == animates) return;
                }
                var panelGo = GameObject.Find("UICanvas").transform.Find("CharUI").gameObject;
                var node = GyUtils.Instance.LoadNodeNotImage(panelGo, animateName);
                GyUtils.Instance.RectTransformCenter(node);
                node.transform.AsRectTransform().anchoredPosition = Vector2.zero;
                // Playback starts at frame 0, on an image node inside the centred holder node.
                PlayEffectAnimate(GyUtils.Instance.LoadImageNode(node).transform.AsRectTransform(), animates, 0, animateName);
            });
		}

		private static void PlayEffectAnimate(RectTransform imageNode, JSONObject animates, int aniIndex, string animateName)
		{
			// A missing entry at aniIndex marks the end. Destroying the holder, the image node's
			// parent, removes the whole effect.
			JSONObject aniNode = animates[aniIndex];
			if(null == aniNode)
			{
				// 播放完毕
				UnityEngine.Object.Destroy(imageNode.parent.gameObject);
				return;
			}
			Vector2 origin = (Vector2)aniNode["origin"];
			float delay = (float)aniNode["delay"];
			// The frame delay arrives in milliseconds and is converted to seconds; for example,
			// 120 becomes 0.12.
			delay /= 1000;
			imageNode.anchoredPosition = new Vector2(-origin.x, origin.y);

			GyUtils.Instance.GetImage(string.Format("/Map/Effect/{0}.{1}.png", animateName, aniIndex), sprite =>
			{
				// The effect may already have finished and been destroyed before the sprite
				// arrives.
				if(null == imageNode) return;
				var img = imageNode.GetComponent<Image>();
				img.sprite = sprite;
				img.SetNativeSize();
			});
			// The next frame is scheduled after this frame's delay, whether or not this frame's
			// sprite has loaded yet.
			GyUtils.Instance.StartDelayExecute(() => PlayEffectAnimate(imageNode, animates, ++aniIndex, animateName), delay);
		}

		/// <summary>
		/// 播放音效
		/// </summary>
		/// <param name="dis"></param>
		public static void PlaySound(DataInputStream dis)
		{
			bool isBgm = dis.ReadBool();
			string soundPath = dis.ReadUTF();
            // The path is normalised to a leading slash; for example, "Sound/a" becomes
            // "/Sound/a".
            if (!soundPath.StartsWith("/")) soundPath = "/" + soundPath;
			if(isBgm)
			{
				MapLoader.Instance.PlayBGM(soundPath, null);
			}
			else
			{
                // Only non-BGM messages carry map coordinates. The sound is skipped when its point
                // is not near the camera.
                int x = dis.ReadInt();
                int y = dis.ReadInt();
                if (!GyUtils.IsNearByCamera(GyUtils.AnchoredPositionToWorldPosition(x, y))) return;
                GyUtils.Instance.PlayHttpAudio(soundPath);
			}
		}

		/// <summary>
		/// 环境变化
		/// </summary>
		/// <param name="dis"></param>
		public static void EnvironmentChange(DataInputStream dis)
		{
			string msg = dis.ReadUTF();
            GyUtils.EnvironmentChange(msg, 0);
		}

        public static void RemoveNpc(DataInputStream dis)
        {
            int npcId = dis.ReadInt();
            var npc = GyUtils.Instance.FindNpc(npcId);
            if (null != npc) 
            {
                UnityEngine.Object.Destroy(npc.gameObject);
            }
        }
	}
}
