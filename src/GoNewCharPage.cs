/*
 * Switches the view to character creation when pressed. The selection effects are removed and both
 * cameras slide up to y = 1800. The placeholder player "0" is recreated and dressed from
 * GlobalConstants.NEW_CHAR_INFO_FEMALE, and a fresh NewCharPanel is built. When GyUtils.isTw is
 * set, InitNewCharPanel adjusts that panel and makes ChangeText run again on its equipment button
 * presses.
 */
using System;
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
	public class GoNewCharPage : MonoBehaviour, IPointerDownHandler, IEventSystemHandler
	{
		public void OnPointerDown(PointerEventData eventData)
		{
			bool flag = !name.Contains("pressed");
			if (!flag)
			{
				GameObject gameObject = GameObject.Find("GameCanvas/GamePanel/effect/CharSelectEffect");
				bool flag2 = null != gameObject;
				if (flag2)
				{
					Destroy(gameObject);
				}
				GameObject gameObject2 = GameObject.Find("UICanvas/UIPanel/CharSelectStatPanel");
				bool flag3 = null != gameObject2;
				if (flag3)
				{
					Destroy(gameObject2);
				}
				GyUtils.Instance.PlayResourceAudio("UI/ScrollUp");
				Vector3 position = Camera.main.transform.position;
				position.y = 1800f;
				StartCoroutine(GyUtils.Instance.MovePosition(Camera.main.transform, position, 0.5f, null));
				StartCoroutine(GyUtils.Instance.MovePosition(GameObject.Find("UICamera").transform, position, 0.5f, null));
				GyUtils.Instance.RemovePlayer("0");
				bool flag4 = GlobalCache.SelectedCharacterUid != null;
				if (flag4)
				{
					// The previously selected character is set back to "stand" before the
					// selection is cleared. FindPlayer is called only while a uid is still stored.
					GyUtils.Instance.FindPlayer(GlobalCache.SelectedCharacterUid).GetComponent<PeltaRen.CharacterLoader>().ChangeMotion("stand", false, true);
					GlobalCache.SelectedCharacterUid = null;
				}
				GameObject gameObject3 = GyUtils.Instance.CreatePlayer("0");
				Transform transform = gameObject3.transform;
				transform.Translate(400f, 1469f, 0f);
				JSONObject newCharInfoFemale = GlobalConstants.NEW_CHAR_INFO_FEMALE;
				PeltaRen.CharacterLoader component = gameObject3.GetComponent<PeltaRen.CharacterLoader>();
				// Each of the six groups in NEW_CHAR_INFO_FEMALE supplies the id of its first
				// entry, in the order face, hair, coat, pants, shoes, weapon; for example, group 2
				// entry 0 sets coat.
				component.face = (int)newCharInfoFemale[0][0]["id"];
				component.hair = (int)newCharInfoFemale[1][0]["id"];
				component.coat = (int)newCharInfoFemale[2][0]["id"];
				component.pants = (int)newCharInfoFemale[3][0]["id"];
				component.shoes = (int)newCharInfoFemale[4][0]["id"];
				component.weapon = (int)newCharInfoFemale[5][0]["id"];
				GameObject gameObject4 = GameObject.Find("UICanvas/UIPanel");
				RectTransform rectTransform = gameObject4.transform.Find("NewCharPanel") as RectTransform;
				// An existing NewCharPanel is destroyed so repeated presses do not stack panels.
				// Destroy is deferred, but the lookups below search only the new instance.
				bool flag5 = null != rectTransform;
				if (flag5)
				{
					UnityEngine.Object.Destroy(rectTransform.gameObject);
				}
				GameObject gameObject5 = Resources.Load<GameObject>("Prefabs/LoginUI/NewCharPanel");
				rectTransform = (GyUtils.Instance.InstantiateGameObject(gameObject5, gameObject4.transform).transform as RectTransform);
				this.InitNewCharPanel(rectTransform);
				// Triggers the dice once with no event data, so that handler has to accept null.
				rectTransform.GetComponentInChildren<DiceClick>().OnPointerDown(null);
				PeltaRen.NewCharSubmit componentInChildren = rectTransform.GetComponentInChildren<PeltaRen.NewCharSubmit>();
				GameObject gameObject6 = componentInChildren.gameObject;
				// DestroyImmediate removes PeltaRen.NewCharSubmit at once, before the unqualified
				// NewCharSubmit is added. C# looks that name up in HotFix_Project before the
				// imported PeltaRen namespace.
				UnityEngine.Object.DestroyImmediate(componentInChildren);
				gameObject6.AddComponent<NewCharSubmit>();
				bool flag6 = Application.isMobilePlatform || Application.isEditor;
				if (flag6)
				{
					// On mobile and in the editor, the player gets an extra (66, -1) offset and
					// the equipment panel is moved and scaled by 1.5.
					transform.Translate(66f, -1f, 0f);
					RectTransform rectTransform2 = rectTransform.Find("NewCharEquipPanel") as RectTransform;
					rectTransform2.anchoredPosition = new Vector2(-260f, 260f);
					rectTransform2.localScale = new Vector3(1.5f, 1.5f, 1.5f);
				}
			}
		}

		private void InitNewCharPanel(RectTransform newCharPanel)
		{
			// Nothing changes unless GyUtils.isTw is set.
			bool flag = !GyUtils.isTw;
			if (!flag)
			{
				newCharPanel.Find("NewChar.BtYes.normal.0").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI_tw/Login/NewChar.BtYes.normal.0");
				RectTransform newCharEquipPanel = newCharPanel.Find("NewCharEquipPanel") as RectTransform;
				GoNewCharPage.ChangeText(newCharEquipPanel);
				Action<PointerEventData> changeTextAction = null;
				ButtonEffect[] componentsInChildren = newCharEquipPanel.GetComponentsInChildren<ButtonEffect>();
				ButtonEffect[] array = componentsInChildren;
				for (int i = 0; i < array.Length; i++)
				{
					ButtonEffect buttonEffect = array[i];
					// Each button is hooked after the 0.1f delay, and a button destroyed in the
					// meantime is skipped. Delegate.Combine appends to the PointerDownAction the
					// button has by then instead of replacing it.
					GyUtils.Instance.StartDelayExecute(delegate
					{
						bool flag2 = null == buttonEffect;
						if (!flag2)
						{
							// One shared delegate is built by the first callback and reused for
							// every button.
							if (changeTextAction == null)
							{
								changeTextAction = delegate(PointerEventData e)
								{
									GoNewCharPage.ChangeText(newCharEquipPanel);
								};
							}
							buttonEffect.PointerDownAction = (Action<PointerEventData>)Delegate.Combine(buttonEffect.PointerDownAction, changeTextAction);
						}
					}, 0.1f);
				}
				// result is post-incremented, so Face loads sprite index 0 and Weapon index 5.
				int result = 0;
				newCharEquipPanel.Find("Face").GetComponent<Image>().sprite = Resources.Load<Sprite>(string.Format("UI_tw/Login/NewCharAran.avatarSel.{0}.normal", result++));
				newCharEquipPanel.Find("Hair").GetComponent<Image>().sprite = Resources.Load<Sprite>(string.Format("UI_tw/Login/NewCharAran.avatarSel.{0}.normal", result++));
				newCharEquipPanel.Find("Coat").GetComponent<Image>().sprite = Resources.Load<Sprite>(string.Format("UI_tw/Login/NewCharAran.avatarSel.{0}.normal", result++));
				newCharEquipPanel.Find("Pants").GetComponent<Image>().sprite = Resources.Load<Sprite>(string.Format("UI_tw/Login/NewCharAran.avatarSel.{0}.normal", result++));
				newCharEquipPanel.Find("Shoes").GetComponent<Image>().sprite = Resources.Load<Sprite>(string.Format("UI_tw/Login/NewCharAran.avatarSel.{0}.normal", result++));
				newCharEquipPanel.Find("Weapon").GetComponent<Image>().sprite = Resources.Load<Sprite>(string.Format("UI_tw/Login/NewCharAran.avatarSel.{0}.normal", result++));
			}
		}

		private static void ChangeText(RectTransform newCharEquipPanel)
		{
			GyUtils.S2T(newCharEquipPanel);
		}
	}
}
