/*
 * Applies server guild messages to the character UI: it rebuilds the member lists, moves single
 * members between the online and offline panes, prompts on invites and opens the banner panel.
 * Each public method reads its fields from a DataInputStream in the order they were written, so
 * the reads must stay in step with the message layout. The two panes are ScrollRect contents under
 * CharUI/UserListPanel/GuildList. GuildReload fills them with GuildItem components, and the
 * presence methods later find those items by characterName. After a reload, the other players'
 * minimap markers are restyled from the online guild, friend and party lists.
 */
using System;
using System.Linq;
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
	internal class GuildHandler
	{
		/// <summary>
		/// The private constructor blocks instances; each member is static and receives the stream
		/// of one incoming message.
		/// </summary>
		private GuildHandler() {}

		public static void GuildReload(DataInputStream dis)
		{
			Transform charUITf = GameObject.Find("UICanvas").transform.Find("CharUI");
			RectTransform onlineContentTf = charUITf.Find("UserListPanel/GuildList/OnlineScrollView").GetComponent<ScrollRect>().content;
			RectTransform offlineContentTf = charUITf.Find("UserListPanel/GuildList/OfflineScrollView").GetComponent<ScrollRect>().content;
			GameObject guildItemPre = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/Guild/GuildItem.prefab");
			// Both panes are emptied before refilling, so a reload never leaves items from an
			// earlier list behind.
			GyUtils.Instance.DeleteAllChildren(onlineContentTf, true);
			GyUtils.Instance.DeleteAllChildren(offlineContentTf, true);
			// The static preClick is reset together with the deleted items so that it does not
			// outlive them.
			GuildItem.preClick = null;

			// 家族名称
			string guildName = dis.ReadUTF();
			// An empty name means no guild: the panel is blanked and the method returns without
			// reading any further fields from the message.
			if(string.IsNullOrEmpty(guildName))
			{
				charUITf.Find("UserListPanel/GuildList/GuildInfo/GuildIcon").gameObject.SetActive(false);
				charUITf.Find("UserListPanel/GuildList/GuildInfo/GuildName").GetComponent<Text>().text = GyUtils.isTw ? GyUtils.S2T("未加入公会") : "没有参加的家族";
				charUITf.Find("UserListPanel/GuildList/Notice").GetComponent<InputField>().text = "";
				charUITf.Find("UserListPanel/GuildList/MemberCount").GetComponent<Text>().text = "";
				return;
			}
			charUITf.Find("UserListPanel/GuildList/GuildInfo/GuildIcon").gameObject.SetActive(true);
			charUITf.Find("UserListPanel/GuildList/GuildInfo/GuildName").GetComponent<Text>().text = guildName;
			// 公告
			string notice = dis.ReadUTF();
			charUITf.Find("UserListPanel/GuildList/Notice").GetComponent<InputField>().text = notice;
			// 最大成员数量
			int guildMaxStaffNum = dis.ReadInt();
			// 当前成员数量
			int memberCount = dis.ReadInt();
			// Shown as current over maximum; for example, 12 members with a cap of 30 gives
			// "12/30".
			charUITf.Find("UserListPanel/GuildList/MemberCount").GetComponent<Text>().text = string.Format("{0}/{1}", memberCount, guildMaxStaffNum);
			// 循环成员信息
			for(int i = 0; i < memberCount; ++i)
			{
				// 角色uuid
				string characterUid = dis.ReadUTF();
				// 角色名称
				string characterName = dis.ReadUTF();
				// 角色等级
				short characterLevel = dis.ReadShort();
				// 角色职业
				int characterJobId = dis.ReadInt();
				// 是否在线
				bool isOnline = dis.ReadBool();
				// 家族职位
				int guildPosition = dis.ReadInt();
				// 渠道id
				sbyte channelId = dis.ReadSByte();
				// All seven fields are read on every pass to keep the stream aligned for the next
				// member. Online state only picks the pane and is not stored on the item.
				var tfParent = isOnline ? onlineContentTf : offlineContentTf; 
				var itemGo = GyUtils.Instance.InstantiateGameObject(guildItemPre, tfParent);
				// The prefab is loaded once before the loop, and each member gets its own instance
				// carrying a new GuildItem.
				GuildItem guildItem = itemGo.AddComponent<GuildItem>();
				guildItem.characterUid = characterUid;
				guildItem.characterName = characterName;
				guildItem.characterLevel = characterLevel;
				guildItem.characterJobId = characterJobId;
				guildItem.guildPosition = guildPosition;
				guildItem.channelId = channelId;
			}

			// Without a minimap there are no markers to restyle, so the reload ends here.
			if (!MapLoader.isHaveMiniMap)
			{
				return;
			}
			// Only the online panes are searched, so offline guild, friend or party members never
			// change a marker.
			var guildItems = onlineContentTf.GetComponentsInChildren<GuildItem>();
			var friendItems = charUITf.Find("UserListPanel/FriendList/OnlineScrollView").GetComponent<ScrollRect>().content.GetComponentsInChildren<FriendItem>();
			var partyItems = charUITf.Find("UserListPanel/PartyList/OnlineScrollView").GetComponent<ScrollRect>().content.GetComponentsInChildren<PartyItem>();
			// 更新地图的玩家小红点
			var miniMapPlayers = charUITf.Find("MiniMapPanel/MapMask/MiniMapImage").GetComponentsInChildren<MiniMapPlayer>();
			foreach(var player in miniMapPlayers)
			{
				// The local player's own marker keeps its look.
				if(player.isMyPlayer) continue;
				var img = player.GetComponent<Image>();
				string path = "/Map/MapHelper/minimap.another.png";
				// The checks run guild, friend, party, and each later match overwrites path. A
				// player who is both in the guild and in the party therefore gets the party icon,
				// and an unmatched player keeps the default icon.
				if(guildItems.Any(i => player.characterName == i.characterName)) path = "/Map/MapHelper/minimap.guild.png";
				if(friendItems.Any(i => player.characterName == i.characterName)) path = "/Map/MapHelper/minimap.friend.png";
				if(partyItems .Any(i => player.characterName == i.characterName)) path = "/Map/MapHelper/minimap.party.png";
				MapLoader.minimapSpriteAtlas.GetImage(path, sprite =>
				{
					// The sprite arrives through a callback. If the marker was destroyed
					// meanwhile, Unity's null comparison makes the callback do nothing.
					if(null == img) return;
					img.sprite = sprite;
					img.SetNativeSize();
				});
			}
		}

		public static void GuildInvite(DataInputStream dis)
		{
			string leaderName = dis.ReadUTF();
			string guildUid = dis.ReadUTF();
			string guildName = dis.ReadUTF();

			// Only the confirm callback sends a reply. It carries the guild uid captured here plus
			// the server open time; the leader's name only appears in the prompt text.
			GyUtils.AlertBlueTips(string.Format(GyUtils.S2T("{0} 邀请你加入家族 {1}"), leaderName, guildName), () =>
			{
				DataOutputStream dos = new DataOutputStream();
				dos.WriteShort(ChannelCommandConstants.GUILD_INVITE_AGREE);
				dos.WriteUTF(guildUid);
                dos.WriteLong(GyUtils.GetServerOnOpenTime());
				WebSocketChannelClient.Send(dos.ToByteArray());
			});
		}
		
		/// <summary>
		/// 通知客户端公会某个成员上线
		/// </summary>
		/// <param name="dis"></param>
		public static void GuildMemberOfflineToOnline(DataInputStream dis)
		{
			// 角色名称
			string memCharacterName = dis.ReadUTF();
            // 角色渠道id
            sbyte memChannelId = dis.ReadSByte();

            var charTf = GameObject.Find("UICanvas/CharUI");
            // Without the character UI the update is dropped; the name and channel have already
            // been read from the stream.
            if (null == charTf) return;
            var guildListTf = charTf.transform.Find("UserListPanel/GuildList");
			var onlineContentTf = guildListTf.Find("OnlineScrollView").GetComponent<ScrollRect>().content;
			var offlineContentTf = guildListTf.Find("OfflineScrollView").GetComponent<ScrollRect>().content;
			// The first offline item with a matching name moves under the online content, and the
			// method returns at once, so the reparenting never shifts the loop's indexes. An
			// unknown name changes nothing.
			for(int i = 0, childCount = offlineContentTf.childCount; i < childCount; ++i)
			{
				var ctf = offlineContentTf.GetChild(i);
				var guildItem = ctf.GetComponent<GuildItem>();
				if(memCharacterName == guildItem.characterName)
				{
					ctf.SetParent(onlineContentTf);
                    // The channel sent with the message replaces the item's channel before its
                    // display is refreshed.
                    guildItem.channelId = memChannelId;
                    guildItem.ReloadChannelId();
					return;
				}
			}
		}

		/// <summary>
		/// 通知客户端公会某个成员下线
		/// </summary>
		/// <param name="dis"></param>
		public static void GuildMemberOnlineToOffline(DataInputStream dis)
		{
			// 角色名称
			string memCharacterName = dis.ReadUTF();

            var charTf = GameObject.Find("UICanvas/CharUI");
            if (null == charTf) return;
			var guildListTf = charTf.transform.Find("UserListPanel/GuildList");
			var onlineContentTf = guildListTf.Find("OnlineScrollView").GetComponent<ScrollRect>().content;
			var offlineContentTf = guildListTf.Find("OfflineScrollView").GetComponent<ScrollRect>().content;
			// Mirror of the online case: the first online item with the name moves to the offline
			// pane, its channel is reset to 0, and the display is refreshed.
			for(int i = 0, childCount = onlineContentTf.childCount; i < childCount; ++i)
			{
				var ctf = onlineContentTf.GetChild(i);
				var guildItem = ctf.GetComponent<GuildItem>();
				if(memCharacterName == guildItem.characterName)
				{
					ctf.SetParent(offlineContentTf);
                    guildItem.channelId = 0;
                    guildItem.ReloadChannelId();
					return;
				}
			}
		}

		/// <summary>
		/// 打开家族旗帜制作面板
		/// </summary>
		/// <param name="dis"></param>
		public static void OpenGuildMakeMarkPanel(DataInputStream dis)
		{
			var uiCanvasGo = GameObject.Find("/UICanvas");
			var prefab = uiCanvasGo.transform.Find("GuildMakeMarkPanel");
			// The message's fields are not read; any existing panel is destroyed and a fresh one
			// is instantiated under UICanvas to replace it.
			if(null != prefab)
			{
				UnityEngine.Object.Destroy(prefab.gameObject);
			}
			var itemGo = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/Guild/GuildMakeMarkPanel.prefab"), uiCanvasGo);
			itemGo.AddComponent<GuildMakeMarkPanel>();
		}
	}
}
