/*
 * Starts a connection to the channel the player has marked when this button is pressed. The marked
 * channel is the first ChannelPanel child whose ChannelSingle/RedFlag Animator has a controller.
 * Its ip, port and channelId go to WebSocketChannelClient together with worldId.
 */
using System;
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
	internal class GoCharSelectPage : MonoBehaviour, IPointerDownHandler, IEventSystemHandler
	{
		public void OnPointerDown(PointerEventData eventData)
		{
			// Presses are ignored unless this object's name contains "pressed".
			bool flag = !name.Contains("pressed");
			if (!flag)
			{
				OnPointerDown();
			}
		}

		public void OnPointerDown()
		{
			Transform transform = base.transform.parent.Find("ChannelPanel");
			int childCount = transform.childCount;
			int i = 0;
			while (i < childCount)
			{
				Transform child = transform.GetChild(i);
				Transform transform2 = child.Find("ChannelSingle/RedFlag");
				// A missing RedFlag, or one whose Animator has no controller, counts as not
				// selected, and the loop moves on to the next child.
				bool flag = transform2 && transform2.GetComponent<Animator>().runtimeAnimatorController;
				if (flag)
				{
					ChannelInfo component = child.Find("ChannelSingle").GetComponent<ChannelInfo>();
					GameObject gameObject = GameObject.Find("FrameCanvas");
					GameObject gameObject2 = Resources.Load<GameObject>("Prefabs/LoadingPanel");
					GameObject gameObject3 = GyUtils.Instance.InstantiateGameObject(gameObject2, gameObject.transform);
					// As the first sibling, the loading panel is drawn beneath the other children
					// of FrameCanvas.
					gameObject3.transform.SetAsFirstSibling();
					bool flag2 = GyUtils.isTw;
					if (flag2)
					{
						Transform transform3 = gameObject3.transform.Find("Image");
						RectTransform loadingBar = transform3.Find("Notice.Loading.bar.0") as RectTransform;
						transform3.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI_tw/Login/Notice.Loading.backgrnd");
						loadingBar.anchoredPosition = new Vector2(44f, -30f);
					}
					WebSocketChannelClient.ConnectServer(gameObject3, component.ip, component.port);
					WebSocketChannelClient.channelId = component.channelId;
					WebSocketChannelClient.worldId = worldId;
					return;
				}
				else
				{
					i++;
				}
			}
			// Reached only when no channel is marked.
			GyUtils.Instance.AlertError(GyUtils.S2T("请先选择频道"), null);
		}

		public short worldId;
	}
}
