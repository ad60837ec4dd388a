/*
 * Handles party messages: requesting party creation, rebuilding the member lists and prompting on
 * invites. PartyReload clears and refills the online and offline panes and stores the online count
 * and room id in UserConfig. It then restyles minimap markers against the online guild, friend and
 * party lists, as the guild reload does. Outgoing requests are DataOutputStreams that start with a
 * command short and are sent through WebSocketChannelClient.
 */
using System.Linq;
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
	internal class PartyHandler
	{
		private PartyHandler() {}

		public static void PartyCreate(DataInputStream dis)
		{
			// The incoming stream is ignored; the reply is a create request carrying the server
			// open time.
			DataOutputStream dos = new DataOutputStream();
			dos.WriteShort(ChannelCommandConstants.PARTY_CREATE);
			dos.WriteLong(GyUtils.GetServerOnOpenTime());
			WebSocketChannelClient.Send(dos.ToByteArray());
		}

		public static void PartyReload(DataInputStream dis)
		{
			Transform charUITf = GameObject.Find("UICanvas").transform.Find("CharUI");
			RectTransform onlineContentTf = charUITf.Find("UserListPanel/PartyList/OnlineScrollView").GetComponent<ScrollRect>().content;
			RectTransform offlineContentTf = charUITf.Find("UserListPanel/PartyList/OfflineScrollView").GetComponent<ScrollRect>().content;
			GameObject friendItemPre = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/Party/PartyItem.prefab");
			// The old items are deleted first, so both lists are rebuilt from scratch.
			GyUtils.Instance.DeleteAllChildren(onlineContentTf, true);
			GyUtils.Instance.DeleteAllChildren(offlineContentTf, true);
			PartyItem.preClick = null;

            // Only online members are counted, and this count, not the total, is published to
            // UserConfig.
            sbyte onlineCount = 0;

			string roomId = dis.ReadUTF();
			// The member count is a signed byte, so one message can describe at most 127 members.
			sbyte numberOfMembers = dis.ReadSByte();
			for(int i = 0; i < numberOfMembers; ++i)
			{
				string memberCharacterName = dis.ReadUTF();
                short memberCharacterLevel = dis.ReadShort();
                int memberCharacterJobID = dis.ReadInt();
				bool isInOnline = dis.ReadBool();
				bool isLeader = dis.ReadBool();
				bool isInSameMap = dis.ReadBool();
                if (isInOnline) ++onlineCount;
				// All six fields are read before the pane is chosen, keeping the stream aligned.
				// For example, 4 members with 3 online give an online count of 3.
				var tfParent = isInOnline ? onlineContentTf : offlineContentTf; 
				var itemGo = GyUtils.Instance.InstantiateGameObject(friendItemPre , tfParent);
				PartyItem partyItem = itemGo.AddComponent<PartyItem>();
                partyItem.characterName = memberCharacterName;
                partyItem.characterLevel = memberCharacterLevel;
                partyItem.characterJobId = memberCharacterJobID;
                partyItem.isLeader = isLeader;
                partyItem.isInSameMap = isInSameMap;
			}

            // partyMemberCount is updated only when it exists; the room id is stored in either
            // case.
            if(null != UserConfig.partyMemberCount) UserConfig.partyMemberCount.Value = onlineCount;
			UserConfig.SetRoomID(roomId);

			if (!MapLoader.isHaveMiniMap)
			{
				return;
			}
			// The icon choice matches the guild reload: later checks overwrite earlier ones, so
			// party beats friend, and friend beats guild.
			var partyItems = onlineContentTf.GetComponentsInChildren<PartyItem>();
			var friendItems = charUITf.Find("UserListPanel/FriendList/OnlineScrollView").GetComponent<ScrollRect>().content.GetComponentsInChildren<FriendItem>();
			var guildItems = charUITf.Find("UserListPanel/GuildList/OnlineScrollView").GetComponent<ScrollRect>().content.GetComponentsInChildren<GuildItem>();

			var miniMapPlayers = charUITf.Find("MiniMapPanel/MapMask/MiniMapImage").GetComponentsInChildren<MiniMapPlayer>();
			foreach(var player in miniMapPlayers)
			{
				if(player.isMyPlayer) continue;
				var img = player.GetComponent<Image>();
				string path = "/Map/MapHelper/minimap.another.png";
				if(guildItems.Any(i => player.characterName == i.characterName)) path = "/Map/MapHelper/minimap.guild.png";
				if(friendItems.Any(i => player.characterName == i.characterName)) path = "/Map/MapHelper/minimap.friend.png";
				if(partyItems .Any(i => player.characterName == i.characterName)) path = "/Map/MapHelper/minimap.party.png";
				MapLoader.minimapSpriteAtlas.GetImage(path, sprite =>
				{
					// The sprite is skipped if the marker was destroyed before loading finished.
					if(null == img) return;
					img.sprite = sprite;
					img.SetNativeSize();
				});
			}
		}

		public static void PartyInvite(DataInputStream dis)
		{
			string leaderName = dis.ReadUTF();
			GyUtils.AlertBlueTips(string.Format(GyUtils.S2T("[{0}] 邀请您组队"), leaderName), () =>
			{
				DataOutputStream dos = new DataOutputStream();
				dos.WriteShort(ChannelCommandConstants.PARTY_INVITE_AGREE);
				// Accepting replies with the inviter's name alone; unlike the guild reply, no
				// server open time is sent.
				dos.WriteUTF(leaderName);
				WebSocketChannelClient.Send(dos.ToByteArray());
			});
		}
	}
}
