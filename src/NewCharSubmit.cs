/*
 * Builds and sends the new-character request. It validates the name from the panel's input field
 * and takes the appearance ids from the preview CharacterLoader named "0". It reads the four
 * rolled stats from Text nodes next to the DiceClick object. All of it is written in the order
 * given in the class summary, followed by the server time.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
	/// <summary>
	/// 新建角色提交 (替换 PeltaRen.NewCharSubmit)
	/// 发送 7: UTF 名字, int face, hair, coat, pants, shoes, weapon, short 力量, 敏捷, 智力, 运气, long time
	/// </summary>
	public class NewCharSubmit : MonoBehaviour, IPointerDownHandler
	{
		public void OnPointerDown(PointerEventData eventData)
		{
			Transform newCharPanel = GameObject.Find("UICanvas/UIPanel").transform.Find("NewCharPanel");
			string charName = newCharPanel.GetComponentInChildren<InputField>().text.Trim();
			if (string.IsNullOrEmpty(charName))
			{
				GyUtils.Instance.AlertError(GyUtils.S2T("请输入角色名"));
				return;
			}

			// GoNewCharPage 生成的预览角色: 名为 "0" 的角色节点, 没有 CharacterBean
			PeltaRen.CharacterLoader loader = System.Array.Find(FindObjectsOfType<PeltaRen.CharacterLoader>(), l => "0" == l.name);
			// Stat Text nodes are found by name under the DiceClick object's parent, and each
			// value goes through short.Parse, so a non-numeric text throws before anything is
			// sent.
			Transform stats = newCharPanel.GetComponentInChildren<DiceClick>().transform.parent;

			DataOutputStream dataOutputStream = new DataOutputStream();
			dataOutputStream.WriteShort(ChannelCommandConstants.NEW_CHAR);
			dataOutputStream.WriteUTF(charName);
			dataOutputStream.WriteInt(loader.face);
			dataOutputStream.WriteInt(loader.hair);
			dataOutputStream.WriteInt(loader.coat);
			dataOutputStream.WriteInt(loader.pants);
			dataOutputStream.WriteInt(loader.shoes);
			dataOutputStream.WriteInt(loader.weapon);
			foreach (string stat in new[] { "Strength", "Dexterity", "Intelligence", "Luck" })
			{
				dataOutputStream.WriteShort(short.Parse(stats.Find(stat).GetComponent<Text>().text));
			}
			dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());
			WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
		}
	}
}
