/*
 * Returns the view to the home page. Both cameras move back to y = 0, the character selection is
 * cleared, the char-select effect and stat panel are destroyed, and the channel client on Init is
 * closed and removed. PointerDown is static, so it can be run without a press.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
	public class GoHomePage : MonoBehaviour, IPointerDownHandler, IEventSystemHandler
	{
		public void OnPointerDown(PointerEventData eventData)
		{
			bool flag = !name.Contains("pressed");
			if (!flag)
			{
				PointerDown();
			}
		}

		public static void PointerDown()
		{
			// Only an exact y of 0 counts as home, so a camera still on its way back runs the full
			// reset again.
			bool flag = 0f == Camera.main.transform.position.y;
			if (flag)
			{
				GyUtils.Instance.AlertError(GyUtils.S2T("已经是首页了"), null);
			}
			else
			{
				RefreshValidateImage.Refresh();
				GyUtils.Instance.PlayResourceAudio("UI/ScrollUp");
				Vector3 position = Camera.main.transform.position;
				position.y = 0f;
				GyUtils.Instance.StartCoroutine(GyUtils.Instance.MovePosition(Camera.main.transform, position, 0.5f, null));
				GyUtils.Instance.StartCoroutine(GyUtils.Instance.MovePosition(GameObject.Find("UICamera").transform, position, 0.5f, null));
				GlobalCache.SelectedCharacterUid = null;
				GameObject gameObject = GameObject.Find("GameCanvas/GamePanel/effect/CharSelectEffect");
				bool flag2 = null != gameObject;
				if (flag2)
				{
					Object.Destroy(gameObject);
				}
				GameObject gameObject2 = GameObject.Find("UICanvas/UIPanel/CharSelectStatPanel");
				bool flag3 = null != gameObject2;
				if (flag3)
				{
					Object.Destroy(gameObject2);
				}
				PeltaRen.WebSocketChannelClient component = GameObject.Find("Init").GetComponent<PeltaRen.WebSocketChannelClient>();
				bool flag4 = !component;
				if (!flag4)
				{
					// The connection is closed before its component is destroyed.
					component.Close();
					Object.Destroy(component);
				}
			}
		}
	}
}
