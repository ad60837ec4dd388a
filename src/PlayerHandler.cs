/*
 * Handles server-to-client player commands. Each public method reads one message's fields from a
 * DataInputStream in exactly the order the server wrote them, then updates cached character data
 * and the Unity UI. Most handlers find their targets by fixed scene paths or object names such as
 * UICanvas, RankPanel or TradingRoomPanel. They compare uids with GlobalCache.SelectedCharacterUid
 * to tell the local character from others. Panels are usually rebuilt by destroying any same-named
 * instance before instantiating a prefab. Paged rank lists go through shared helpers: one message
 * opens the panel, and later messages fill one page each.
 */
using System.Collections.Generic;
using System.Linq;
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
	/// <summary>
	/// 玩家相关的服务器指令(WebSocketChannelClient.PlayerHandle 调用): 地图和位置, 属性和背包, 血条和名字, 人气和交易, 好友, 账号和防外挂, 排行榜, 其他面板.
	/// 技能, 召唤兽, 外观, 地图物体和任务见 PlayerHandler.Skill.cs
	/// </summary>
	public static partial class PlayerHandler
	{
		/// <summary>
		/// Prefix for UI prefab asset paths passed to GyResourceManager.LoadAsset; file names such
		/// as "ClockPanel.prefab" are appended to it, and the rank prefab constants further down
		/// are built on it.
		/// </summary>
		private const string PANEL_PREFAB_PATH = "Assets/Editor/HotFixResources/Prefabs/UI/";

		#region 地图和位置

		// ←122: int mapId, UTF portalName
		public static void PreChangeMap(DataInputStream dis)
		{
			int mapId = dis.ReadInt();
			string portalName = dis.ReadUTF();
			// The portal sound starts at once, but ChangeMap runs only inside the FadeIn callback,
			// with mapId and portalName captured by the lambda.
			GyUtils.Instance.PlayHttpAudio("/Game/Portal");
			GyUtils.Instance.FadeIn(() => { GyUtils.ChangeMap(mapId, portalName); });
		}

		// ←184: (空) 服务器拒绝了传送, 解锁传送
		public static void ChangeMapUnlock(DataInputStream dis)
		{
			// Both locks are cleared: the global flag and the controller's isTeleportLock. If the
			// player object or its controller is absent, only the global flag is reset.
			GlobalCache.ChangeMapLock = false;
			GameObject myPlayer = GyUtils.Instance.FindMyPlayer();
			PlayerMoveController playerMoveController = null == myPlayer ? null : myPlayer.GetComponent<PlayerMoveController>();
			if (null != playerMoveController)
			{
				playerMoveController.isTeleportLock = false;
			}
		}

		// ←21: UTF uid, float x, float y (位移技能之后的位置)
		public static void UpdatePlayerPosition(DataInputStream dis)
		{
			// x and y are anchored UI coordinates, read as two floats after the uid. The isMove
			// flag computed below is false only when the uid is the local character's.
			string uid = dis.ReadUTF();
			float x = dis.ReadFloat();
			float y = dis.ReadFloat();
			// 自己的角色已经在本地移动过了, 只解锁位置同步
			MovePlayerTo(uid, new Vector2(x, y), uid != GlobalCache.SelectedCharacterUid);
		}

		// ←203: UTF uid, float x, float y (地图内传送)
		public static void PlayerTeleport(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			float x = dis.ReadFloat();
			float y = dis.ReadFloat();
			// Unlike UpdatePlayerPosition, this always passes isMove true, so even the local
			// character is snapped to the server's point.
			MovePlayerTo(uid, new Vector2(x, y), true);
		}

		/// <summary>
		/// 设置角色的坐标(anchoredPosition), 解锁自己角色的位置同步
		/// </summary>
		private static void MovePlayerTo(string uid, Vector2 anchoredPosition, bool isMove)
		{
			// An unknown uid makes the whole call a no-op, including the unlock.
			GameObject player = GyUtils.Instance.FindPlayer(uid);
			if (null == player)
			{
				return;
			}
			// The controller may be missing; the RectTransform is still moved, and only
			// newPosition and the unlock are skipped.
			PlayerMoveController playerMoveController = player.GetComponent<PlayerMoveController>();
			if (isMove)
			{
				(player.transform as RectTransform).anchoredPosition = anchoredPosition;
				if (null != playerMoveController)
				{
					// The controller's stored target is set to the same point the transform now
					// has.
					playerMoveController.newPosition = anchoredPosition;
				}
			}
			// The unlock applies only to the local character, whether or not it was moved.
			if (null != playerMoveController && uid == GlobalCache.SelectedCharacterUid)
			{
				playerMoveController.isTeleportLock = false;
			}
		}

		// ←202: UTF uid
		public static void PlayTeleportAnimation(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			GameObject player = GyUtils.Instance.FindPlayer(uid);
			if (null == player)
			{
				return;
			}
			GyUtils.PlayTeleportAnimation(player);
		}

		// ←264: UTF ownerUid, int townMapId, float x, float y (时空门的位置, anchoredPosition)
		public static void SpawnPortalBySkill_2311002(DataInputStream dis)
		{
			// Message order is owner uid, town map id, then the door's anchored x and y.
			string ownerUid = dis.ReadUTF();
			int townMapId = dis.ReadInt();
			float x = dis.ReadFloat();
			float y = dis.ReadFloat();

			GameObject portalPanel = GameObject.Find("GameCanvas/GamePanel/portal");
			if (null == portalPanel)
			{
				return;
			}
			// 每个角色只有一个时空门
			string doorName = "Door_" + ownerUid;
			// The old door for this owner is removed with DestroyImmediate so it is gone before a
			// new child with the same name is created. Destroy would defer removal to the end of
			// the frame and leave two children named doorName.
			Transform oldDoor = portalPanel.transform.Find(doorName);
			if (null != oldDoor)
			{
				UnityEngine.Object.DestroyImmediate(oldDoor.gameObject);
			}
			GameObject door = GyUtils.Instance.LoadNodeNotImage(portalPanel, doorName);
			Portal portal = door.AddComponent<Portal>();
			// The door name, unique per owner, is used for both index and pn.
			portal.index = doorName;
			portal.pn = doorName;
			portal.pt = 6; // 时空门: 进入时发送 →265
			portal.tm = townMapId;
			portal.tn = "tp";
			// Portal 的 x, y 是 Wz 坐标
			portal.x = x - GlobalConstants.VIEW_CENTER.x;
			portal.y = -y - GlobalConstants.VIEW_CENTER.y;
			(door.transform as RectTransform).anchoredPosition = new Vector2(x, y);

			// Layer and tag are both "Portal". The collider is a trigger, so it reports overlaps
			// without blocking movement; the 60 by 100 box is centred 30 units above the door's
			// pivot.
			door.layer = LayerMask.NameToLayer("Portal");
			door.tag = "Portal";
			BoxCollider2D doorCollider = door.AddComponent<BoxCollider2D>();
			doorCollider.isTrigger = true;
			doorCollider.offset = new Vector2(0, 30);
			doorCollider.size = new Vector2(60, 100);

			Image image = GyUtils.Instance.LoadImageNode(door, "Image").GetComponent<Image>();
			// The sprite arrives through a callback. The null check covers an image destroyed
			// before loading finished, for example by a newer door for the same owner, since
			// Unity's == reports destroyed objects as null.
			GyUtils.Instance.GetImage("/Skill/231/skill.2311002.mob.0.png", sprite =>
			{
				if (null == image)
				{
					return;
				}
				image.sprite = sprite;
				image.SetNativeSize();
			});
		}

		// ←266: UTF uid, UTF motion (使用召唤类技能时的一次性动作)
		public static void ChangeMotionBySpawnSkill(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			string motion = dis.ReadUTF();
			// GetCharacterLoaderExByUid returns null both for an unknown uid and for a loader
			// without the hot-fix extension; either case skips.
			CharacterLoader characterLoader = GetCharacterLoaderExByUid(uid);
			if (null == characterLoader)
			{
				return;
			}
			// Facing is taken from IsFacingRight(), so the character keeps its current direction.
			characterLoader.ChangeMotion(motion, true, characterLoader.IsFacingRight());
		}

		// ←189: int seconds (0 为关闭计时器)
		public static void StartEventTimer(DataInputStream dis)
		{
			int seconds = dis.ReadInt();
			// Any existing clock is removed first, so a new timer replaces rather than stacks.
			// Negative seconds are treated like 0: the handler stops after the removal.
			GameObject uiCanvas = GameObject.Find("UICanvas");
			Transform old = uiCanvas.transform.Find("ClockPanel");
			if (null != old)
			{
				UnityEngine.Object.DestroyImmediate(old.gameObject);
			}
			if (seconds <= 0)
			{
				return;
			}
			// The instance is renamed "ClockPanel" so the next message's Find can locate it, and
			// the ClockPanel component receives the starting seconds.
			GameObject clock = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>(PANEL_PREFAB_PATH + "ClockPanel.prefab"), uiCanvas);
			clock.name = "ClockPanel";
			clock.AddComponent<ClockPanel>().seconds = seconds;
		}

		#endregion

		#region 属性和背包

		// ←119: short str, short dex, short int, short luk, short ap
		public static void ResetCharacter4Stats(DataInputStream dis)
		{
			// Five shorts are read in order. ap is the only one not written into the stats bean;
			// it goes on the character itself, and both the stat and detail panels refresh
			// afterwards.
			short strength = dis.ReadShort();
			short dexterity = dis.ReadShort();
			short intelligence = dis.ReadShort();
			short luck = dis.ReadShort();
			short ap = dis.ReadShort();
			CharacterBean characterBean = GyUtils.Instance.FindMyPlayerData();
			if (null == characterBean)
			{
				return;
			}
			SetMy4Stats(characterBean, strength, dexterity, intelligence, luck);
			characterBean.ap = ap;
			GyUtils.Instance.UpdateCharacter4StatePanel(null);
			GyUtils.Instance.UpdateCharacterDetailPanel(0);
		}

		private static void SetMy4Stats(CharacterBean characterBean, short strength, short dexterity, short intelligence, short luck)
		{
			// Writes the four values into the shared characterStatsBean in place; ap and all other
			// stats are left untouched.
			CharacterStatsBean statsBean = characterBean.characterStatsBean;
			statsBean.strength = strength;
			statsBean.dexterity = dexterity;
			statsBean.intelligence = intelligence;
			statsBean.luck = luck;
		}

		// ←125: short equip, short consume, short install, short etc, short cash (各物品栏的格子数)
		public static void UpdateAllInventoryMaxSlot(DataInputStream dis)
		{
			// The five shorts are stored in static ItemMaxSlotBean fields in this exact order
			// before the inventory is redrawn, so the refresh sees all the new sizes.
			ItemMaxSlotBean.equipMaxSlot = dis.ReadShort();
			ItemMaxSlotBean.consumeMaxSlot = dis.ReadShort();
			ItemMaxSlotBean.installMaxSlot = dis.ReadShort();
			ItemMaxSlotBean.etcMaxSlot = dis.ReadShort();
			ItemMaxSlotBean.cashMaxSlot = dis.ReadShort();
			ChangeItemsPanelContent.RefreshInventory();
		}

		// ←142: UTF uid (在梯子上恢复播放动作)
		public static void PlayerReloadAll(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			CharacterLoader characterLoader = GetCharacterLoaderExByUid(uid);
			if (null == characterLoader)
			{
				return;
			}
			// The pause flag is cleared before ReloadAll, so the reloaded animation is not left
			// paused.
			characterLoader.gyCharacterLoader.isPauseMotionAnimate = false;
			characterLoader.ReloadAll();
		}

		// ←143: int exp (组队分得的经验值)
		public static void GainExpParty(DataInputStream dis)
		{
			int exp = dis.ReadInt();
			// Only a yellow chat line is shown; no experience value is stored here. S2T converts
			// the template first, and the number is inserted afterwards.
			GyUtils.Instance.PushChatBoxMessage(string.Format(GyUtils.S2T("获得组队经验值 (+{0})"), exp), Color.yellow);
		}

		// ←208: UTF uid, long maxHp, long maxMp
		public static void UpdateClientMaxHpMp(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			long maxHp = dis.ReadLong();
			long maxMp = dis.ReadLong();
			CharacterBean characterBean = GyUtils.Instance.FindPlayerData(uid);
			if (null == characterBean)
			{
				return;
			}
			CharacterStatsBean statsBean = characterBean.characterStatsBean;
			// The old maxima are kept because the HP and MP update calls receive them alongside
			// the new current values.
			long oldMaxHp = statsBean.maxHp;
			long oldMaxMp = statsBean.maxMp;
			statsBean.maxHp = maxHp;
			statsBean.maxMp = maxMp;
			// Current values are clamped to the new maxima: hp 800 with a new maxHp of 500 becomes
			// 500, while hp 300 stays 300.
			long hp = System.Math.Min(statsBean.hp, maxHp);
			long mp = System.Math.Min(statsBean.mp, maxMp);
			GyUtils.Instance.UpdateCharacterHp(characterBean, hp, hp, oldMaxHp);
			GyUtils.Instance.UpdateCharacterMp(characterBean, mp, mp, oldMaxMp);
			// Only the local character's detail panel is refreshed; other players get just the
			// data and bar updates.
			if (uid == GlobalCache.SelectedCharacterUid)
			{
				GyUtils.Instance.UpdateCharacterDetailPanel(0);
			}
		}

		// ←224: short str, short dex, short int, short luk
		public static void ResetApSuccess(DataInputStream dis)
		{
			// Same layout as ResetCharacter4Stats minus the ap field, and it ends with a
			// confirmation dialog.
			short strength = dis.ReadShort();
			short dexterity = dis.ReadShort();
			short intelligence = dis.ReadShort();
			short luck = dis.ReadShort();
			CharacterBean characterBean = GyUtils.Instance.FindMyPlayerData();
			if (null == characterBean)
			{
				return;
			}
			SetMy4Stats(characterBean, strength, dexterity, intelligence, luck);
			GyUtils.Instance.UpdateCharacter4StatePanel(null);
			GyUtils.Instance.UpdateCharacterDetailPanel(0);
			GyUtils.Instance.AlertBlueOK(GyUtils.S2T("能力值重新分配成功"), null);
		}

		// ←199: int gain, int cashPoint (获得的点卷和现有点卷)
		public static void GainCashPoint(DataInputStream dis)
		{
			int gain = dis.ReadInt();
			int cashPoint = dis.ReadInt();
			// The cached cashPoint is updated only when the local character's data exists. The
			// shop display and the chat line are updated regardless.
			CharacterBean characterBean = GyUtils.Instance.FindMyPlayerData();
			if (null != characterBean)
			{
				(characterBean.hotFixEx as CharacterBeanEx).cashPoint = cashPoint;
			}
			GyUtils.UpdateCashShopOrAuctionShopCashPoint(cashPoint);
			GyUtils.Instance.PushChatBoxMessage(string.Format(GyUtils.S2T("获得点卷 (+{0})"), gain), Color.yellow);
		}

		// ←177: int pkPoint
		public static void UpdatePkPoint(DataInputStream dis)
		{
			// The value is only announced in red chat; nothing is cached.
			int pkPoint = dis.ReadInt();
			GyUtils.Instance.PushChatBoxMessage(string.Format(GyUtils.S2T("当前PK值: {0}"), pkPoint), Color.red);
		}

		#endregion

		#region 血条和名字

		// ←144: UTF uid, long hp, long maxHp, long mp, long maxMp (队友头上的血条)
		public static void ShowHpMpBar(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			long hp = dis.ReadLong();
			long maxHp = dis.ReadLong();
			long mp = dis.ReadLong();
			long maxMp = dis.ReadLong();
			GameObject player = GyUtils.Instance.FindPlayer(uid);
			if (null == player)
			{
				return;
			}
			// The bar is a child named "HpMpBar" under the player. When it is absent, it is
			// created and only seeded with this message's values, with no change animated.
			Transform barTf = player.transform.Find("HpMpBar");
			HpMpBar hpMpBar = null == barTf ? null : barTf.GetComponent<HpMpBar>();
			if (null == hpMpBar)
			{
				hpMpBar = GyUtils.Instance.LoadNodeNotImage(player.transform, "HpMpBar").AddComponent<HpMpBar>();
			}
			else
			{
				// On an existing bar, the previously stored values give the starting fraction and
				// the new ones the target; for example, 300/600 to 150/600 goes from 0.5 to 0.25.
				hpMpBar.UpdateCharacterHp(HpMpFraction(hpMpBar.initHp, hpMpBar.initMaxHp), HpMpFraction(hp, maxHp));
				hpMpBar.UpdateCharacterMp(HpMpFraction(hpMpBar.initMp, hpMpBar.initMaxMp), HpMpFraction(mp, maxMp));
			}
			// Stored after either branch, so the next message starts from these values.
			hpMpBar.initHp = hp;
			hpMpBar.initMaxHp = maxHp;
			hpMpBar.initMp = mp;
			hpMpBar.initMaxMp = maxMp;
		}

		private static float HpMpFraction(long value, long max)
		{
			// A zero or negative max returns 0 instead of dividing; other results are clamped to
			// [0,1]: 300 of 200 gives 1, and 50 of 200 gives 0.25.
			return max <= 0 ? 0 : Mathf.Clamp01((float)value / max);
		}

		// ←145: UTF uid
		public static void DeleteHpMpBar(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			GameObject player = GyUtils.Instance.FindPlayer(uid);
			// A missing player or bar leaves nothing to do. Destroy removes the bar at the end of
			// the frame.
			Transform barTf = null == player ? null : player.transform.Find("HpMpBar");
			if (null != barTf)
			{
				UnityEngine.Object.Destroy(barTf.gameObject);
			}
		}

		// ←178: UTF uid, bool isGreyName
		public static void ChangePlayerNameColorToGrey(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			bool isGreyName = dis.ReadBool();
			CharacterBean characterBean = GyUtils.Instance.FindPlayerData(uid);
			if (null == characterBean)
			{
				return;
			}
			(characterBean.hotFixEx as CharacterBeanEx).isGreyName = isGreyName;
			// The flag is stored in the extension before the UI lookup, so it is kept even when
			// the name node is missing.
			Transform nameTf = characterBean.transform.Find("CharacterName");
			if (null == nameTf)
			{
				return;
			}
			// GetComponentsInChildren(true) includes inactive Text children, so every name label
			// is recoloured grey, or back to white.
			foreach (Text text in nameTf.GetComponentsInChildren<Text>(true))
			{
				text.color = isGreyName ? Color.gray : Color.white;
			}
		}

		// ←286: UTF uid, UTF guildName (空为没有家族)
		public static void ShowGuildName(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			string guildName = dis.ReadUTF();
			GameObject player = GyUtils.Instance.FindPlayer(uid);
			if (null == player)
			{
				return;
			}
			Transform guildNameTf = player.transform.Find("GuildName");
			// A null or empty guild name removes the label if one exists.
			if (string.IsNullOrEmpty(guildName))
			{
				if (null != guildNameTf)
				{
					UnityEngine.Object.Destroy(guildNameTf.gameObject);
				}
				return;
			}
			// An existing label is reused and only its text changes; its position is set once, at
			// creation.
			Text text = null == guildNameTf ? null : guildNameTf.GetComponent<Text>();
			if (null == text)
			{
				// 家族名显示在角色名下方
				text = GyUtils.Instance.LoadTextMeshProUGUINode(player.transform, guildName);
				text.name = "GuildName";
				text.alignment = TextAnchor.UpperCenter;
				RectTransform nameRt = player.transform.Find("CharacterName") as RectTransform;
				RectTransform rt = text.transform as RectTransform;
				// Placed 18 units below CharacterName's anchored position, or 18 below the
				// player's origin when there is no name node.
				rt.anchoredPosition = (null == nameRt ? Vector2.zero : nameRt.anchoredPosition) + new Vector2(0, -18);
			}
			text.text = guildName;
		}

		// ←234: UTF uid (角色半透明, 隐身术; 取消 buff 时去掉 CanvasGroup)
		public static void MakeBodyTranslucence(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			CharacterLoader characterLoader = GetCharacterLoaderExByUid(uid);
			// Needs both the hot-fix loader and its actionOffset object; without either, the call
			// does nothing.
			if (null == characterLoader || null == characterLoader.gyCharacterLoader.actionOffset)
			{
				return;
			}
			GameObject actionOffset = characterLoader.gyCharacterLoader.actionOffset;
			CanvasGroup canvasGroup = actionOffset.GetComponent<CanvasGroup>();
			if (null == canvasGroup)
			{
				// An existing CanvasGroup is reused so repeated messages do not add duplicates;
				// alpha 0.5 fades every graphic under actionOffset at once.
				canvasGroup = actionOffset.AddComponent<CanvasGroup>();
			}
			canvasGroup.alpha = 0.5f;
		}

		// ←282: UTF message (右上角的浮动公告, 10秒后消失)
		public static void ShowFloatNotice(DataInputStream dis)
		{
			string message = dis.ReadUTF();
			GameObject uiCanvas = GameObject.Find("UICanvas");
			// Only one notice exists at a time: the previous one is removed immediately, before
			// the new text node is created.
			Transform old = uiCanvas.transform.Find("FloatNotice");
			if (null != old)
			{
				UnityEngine.Object.DestroyImmediate(old.gameObject);
			}
			Text text = GyUtils.Instance.LoadTextMeshProUGUINode(uiCanvas.transform, GyUtils.Instance.ParseAllTextColorAndId(message));
			text.name = "FloatNotice";
			text.color = Color.yellow;
			text.alignment = TextAnchor.UpperRight;
			RectTransform rt = text.transform as RectTransform;
			// Anchors and pivot at (1,1) pin the text to the canvas's top-right corner, and
			// (-10,-10) moves it 10 units left and down from there.
			rt.anchorMin = Vector2.one;
			rt.anchorMax = Vector2.one;
			rt.pivot = Vector2.one;
			rt.anchoredPosition = new Vector2(-10, -10);
			GameObject notice = text.gameObject;
			// The delayed destroy checks for null because a newer notice may already have
			// destroyed this object.
			GyUtils.Instance.StartDelayExecute(() =>
			{
				if (null != notice)
				{
					UnityEngine.Object.Destroy(notice);
				}
			}, 10f);
		}

		#endregion

		#region 人气和交易

		// ←146: UTF targetUid, UTF operatorName, short fame
		public static void FameUp(DataInputStream dis)
		{
			UpdateFame(dis, true);
		}

		// ←147: UTF targetUid, UTF operatorName, short fame
		public static void FameDown(DataInputStream dis)
		{
			UpdateFame(dis, false);
		}

		/// <summary>
		/// Shared by FameUp and FameDown. isUp only chooses the verb in the chat text, and the fame
		/// value is stored as an absolute number, not added as a delta.
		/// </summary>
		private static void UpdateFame(DataInputStream dis, bool isUp)
		{
			string targetUid = dis.ReadUTF();
			string operatorName = dis.ReadUTF();
			short fame = dis.ReadShort();

			CharacterBean target = GyUtils.Instance.FindPlayerData(targetUid);
			if (null != target)
			{
				target.fame = fame;
			}
			GameObject userInfoPanel = GameObject.Find("UICanvas/CharUI/UserInfoPanel");
			// The open user info panel is updated only if it shows the same target uid.
			if (null != userInfoPanel && targetUid == userInfoPanel.GetComponent<UserInfoPanel>().uid)
			{
				userInfoPanel.transform.Find("Fame").GetComponent<Text>().text = fame.ToString();
			}

			string action = GyUtils.S2T(isUp ? "提升" : "降低");
			// When the local character is the target, the message names the operator and the
			// method returns. So only one line is shown, even if the local character also did the
			// operation.
			if (targetUid == GlobalCache.SelectedCharacterUid)
			{
				GyUtils.Instance.UpdateCharacterDetailPanel(0);
				GyUtils.Instance.PushChatBoxMessage(string.Format(GyUtils.S2T("[{0}] {1}了你的人气度"), operatorName, action), Color.yellow);
				return;
			}
			CharacterBean me = GyUtils.Instance.FindMyPlayerData();
			// The operator is matched by character name, not uid. If the target's data is not
			// loaded, its name prints as empty brackets.
			if (null != me && me.characterName == operatorName)
			{
				string targetName = null == target ? "" : target.characterName;
				GyUtils.Instance.PushChatBoxMessage(string.Format(GyUtils.S2T("你{0}了 [{1}] 的人气度"), action, targetName), Color.yellow);
			}
		}

		// ←148: UTF inviterUid, UTF inviterName; 同意时发送 →149 UTF inviterUid
		public static void TradeInvite(DataInputStream dis)
		{
			string inviterUid = dis.ReadUTF();
			string inviterName = dis.ReadUTF();
			// The accept callback sends TRADE_INVITE_AGREE followed by the inviter's uid; nothing
			// is sent from here otherwise.
			GyUtils.AlertBlueTips(string.Format(GyUtils.S2T("[{0}] 邀请您交易"), inviterName), () =>
			{
				DataOutputStream dos = new DataOutputStream();
				dos.WriteShort(ChannelCommandConstants.TRADE_INVITE_AGREE);
				dos.WriteUTF(inviterUid);
				WebSocketChannelClient.Send(dos.ToByteArray());
			});
		}

		// ←149: UTF starterUid, UTF receiveUid (打开交易窗口)
		public static void TradeInviteAgree(DataInputStream dis)
		{
			string starterUid = dis.ReadUTF();
			string receiveUid = dis.ReadUTF();
			GameObject charUI = GameObject.Find("UICanvas/CharUI");
			if (null == charUI)
			{
				return;
			}
			// A leftover trading room is removed immediately, because the other trade handlers
			// locate the window with GameObject.Find by this name.
			GameObject old = GameObject.Find("TradingRoomPanel");
			if (null != old)
			{
				UnityEngine.Object.DestroyImmediate(old);
			}
			GameObject panel = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>(PANEL_PREFAB_PATH + "TradingRoomPanel.prefab"), charUI);
			panel.name = "TradingRoomPanel";
			TradingRoomPanel tradingRoomPanel = panel.AddComponent<TradingRoomPanel>();
			tradingRoomPanel.starterUid = starterUid;
			tradingRoomPanel.receiveUid = receiveUid;
			GyUtils.S2T(panel);
		}

		/// <summary>
		/// 交易窗口中角色那一边: 自己在左边
		/// </summary>
		private static Transform FindTradingRoomSide(string uid)
		{
			GameObject panel = GameObject.Find("TradingRoomPanel");
			if (null == panel)
			{
				return null;
			}
			// The local character maps to "Left" and any other uid to "Right". Returns null when
			// no trading room is open.
			return panel.transform.Find(uid == GlobalCache.SelectedCharacterUid ? "Left" : "Right");
		}

		// ←152: UTF ownerUid, short size, [bool isEquip, 装备(ReadSingleEquipData) 或 物品(ReadSingleItemNotEquip)]
		public static void TradeItemPanelRefreshItems(DataInputStream dis)
		{
			// All items are read before the window is looked up, so the message is fully consumed
			// even when the trade window is closed.
			string ownerUid = dis.ReadUTF();
			List<IItem> items = new List<IItem>();
			short size = dis.ReadShort();
			for (int i = 0; i < size; i++)
			{
				// A leading bool selects the reader: true for equipment, false for other items.
				items.Add(dis.ReadBool() ? GyUtils.ReadSingleEquipData(dis) : GyUtils.ReadSingleItemNotEquip(dis));
			}

			Transform side = FindTradingRoomSide(ownerUid);
			if (null == side)
			{
				return;
			}
			Transform itemsTf = side.Find("Items");
			// The side is rebuilt from scratch each time, so the list carries the whole current
			// offer rather than a change.
			GyUtils.Instance.DeleteAllChildren(itemsTf, true);
			bool isMine = ownerUid == GlobalCache.SelectedCharacterUid;
			foreach (IItem item in items)
			{
				GameObject icon = GyUtils.Instance.LoadImageNode(itemsTf, item.GetUid());
				GyUtils.ShowIcon(icon, item.GetItemId(), item.GetQuantity());
				GyUtils.ShowEquipOrItemDetail(icon, item);
				// Only icons on the local character's side get TradingRoomTradeItemRemove, holding
				// the item uid.
				if (isMine)
				{
					icon.AddComponent<TradingRoomTradeItemRemove>().itemUid = item.GetUid();
				}
			}
			GyUtils.Instance.PlayResourceAudio("UI/DragEnd");
		}

		// ←154: UTF uid, int meso
		public static void TradeItemPanelRefreshMeso(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			int meso = dis.ReadInt();
			Transform side = FindTradingRoomSide(uid);
			if (null == side)
			{
				return;
			}
			// N0 adds group separators and no decimals; for example, 1234567 shows as 1,234,567
			// under a culture that groups with commas.
			side.Find("Meso").GetComponent<Text>().text = meso.ToString("N0");
		}

		// ←155: (空) 对方取消了交易
		public static void TradeCancel(DataInputStream dis)
		{
			GameObject panel = GameObject.Find("TradingRoomPanel");
			if (null == panel)
			{
				return;
			}
			// The dialog appears only if the window was still open; otherwise the call is silent.
			UnityEngine.Object.Destroy(panel);
			GyUtils.Instance.AlertBlueOK(GyUtils.S2T("交易已取消"), null);
		}

		// ←156: (空) 双方确认, 交易完成(物品和金币由背包指令更新)
		public static void TradeComplete(DataInputStream dis)
		{
			GameObject panel = GameObject.Find("TradingRoomPanel");
			if (null != panel)
			{
				UnityEngine.Object.Destroy(panel);
			}
			// The inventory is redrawn and success shown even if the window was already gone.
			ChangeItemsPanelContent.RefreshInventory();
			GyUtils.Instance.AlertBlueOK(GyUtils.S2T("交易成功"), null);
		}

		// ←157: UTF uid (这一方按下了交易按钮, 锁定)
		public static void TradeLock(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			Transform side = FindTradingRoomSide(uid);
			if (null == side)
			{
				return;
			}
			// Shows that side's Lock child; nothing in these handlers hides it again.
			side.Find("Lock").gameObject.SetActive(true);
		}

		// ←158: UTF characterName, UTF content
		public static void TradeChat(DataInputStream dis)
		{
			string characterName = dis.ReadUTF();
			string content = dis.ReadUTF();
			GameObject panel = GameObject.Find("TradingRoomPanel");
			if (null == panel)
			{
				return;
			}
			// Each chat line becomes a new text node under the scroll view's content, formatted as
			// "name : content".
			RectTransform contentTf = panel.transform.Find("ChatScrollView").GetComponent<ScrollRect>().content;
			GyUtils.Instance.LoadTextMeshProUGUINode(contentTf, string.Format("{0} : {1}", characterName, content));
		}

		#endregion

		#region 好友

		// ←161: UTF inviterName; 同意时发送 →162 UTF inviterName
		public static void FriendAdd(DataInputStream dis)
		{
			string inviterName = dis.ReadUTF();
			// Accepting sends FRIEND_ADD_AGREE with the inviter's name, not a uid.
			GyUtils.AlertBlueTips(string.Format(GyUtils.S2T("[{0}] 想加您为好友"), inviterName), () =>
			{
				DataOutputStream dos = new DataOutputStream();
				dos.WriteShort(ChannelCommandConstants.FRIEND_ADD_AGREE);
				dos.WriteUTF(inviterName);
				WebSocketChannelClient.Send(dos.ToByteArray());
			});
		}

		// ←163: short size, [UTF uid, UTF name, bool isOnline, sbyte channelId(1开始, 0为离线)]
		public static void FriendListRefresh(DataInputStream dis)
		{
			// Both lists are emptied and FriendItem.preClick is reset before rebuilding, because a
			// previously clicked item would be among the destroyed children.
			Transform charUITf = GameObject.Find("UICanvas").transform.Find("CharUI");
			RectTransform onlineContentTf = charUITf.Find("UserListPanel/FriendList/OnlineScrollView").GetComponent<ScrollRect>().content;
			RectTransform offlineContentTf = charUITf.Find("UserListPanel/FriendList/OfflineScrollView").GetComponent<ScrollRect>().content;
			GameObject friendItemPre = GyResourceManager.LoadAsset<GameObject>(PANEL_PREFAB_PATH + "Friend/FriendItem.prefab");
			GyUtils.Instance.DeleteAllChildren(onlineContentTf, true);
			GyUtils.Instance.DeleteAllChildren(offlineContentTf, true);
			FriendItem.preClick = null;

			short size = dis.ReadShort();
			for (int i = 0; i < size; i++)
			{
				string characterUid = dis.ReadUTF();
				string characterName = dis.ReadUTF();
				bool isOnline = dis.ReadBool();
				sbyte channelId = dis.ReadSByte();
				// Each friend goes into the online or offline content according to isOnline, and
				// offline entries get channel 0 whatever value was sent.
				GameObject itemGo = GyUtils.Instance.InstantiateGameObject(friendItemPre, isOnline ? onlineContentTf : offlineContentTf);
				FriendItem friendItem = itemGo.AddComponent<FriendItem>();
				friendItem.characterUid = characterUid;
				friendItem.characterName = characterName;
				friendItem.channelId = isOnline ? channelId : (sbyte)0;
			}

			// Minimap dots are recoloured only when the current map has a minimap.
			if (!MapLoader.isHaveMiniMap)
			{
				return;
			}
			// 更新小地图上的玩家点
			var friendItems = onlineContentTf.GetComponentsInChildren<FriendItem>();
			var guildItems = charUITf.Find("UserListPanel/GuildList/OnlineScrollView").GetComponent<ScrollRect>().content.GetComponentsInChildren<GuildItem>();
			var partyItems = charUITf.Find("UserListPanel/PartyList/OnlineScrollView").GetComponent<ScrollRect>().content.GetComponentsInChildren<PartyItem>();
			var miniMapPlayers = charUITf.Find("MiniMapPanel/MapMask/MiniMapImage").GetComponentsInChildren<MiniMapPlayer>();
			foreach (var player in miniMapPlayers)
			{
				// The local dot is skipped. Later checks overwrite earlier ones, so party beats
				// friend, friend beats guild, and anyone else keeps the "another" icon. For
				// example, a friend who is also in the party shows the party icon. Matching is by
				// character name.
				if (player.isMyPlayer) continue;
				var img = player.GetComponent<Image>();
				string path = "/Map/MapHelper/minimap.another.png";
				if (guildItems.Any(i => player.characterName == i.characterName)) path = "/Map/MapHelper/minimap.guild.png";
				if (friendItems.Any(i => player.characterName == i.characterName)) path = "/Map/MapHelper/minimap.friend.png";
				if (partyItems.Any(i => player.characterName == i.characterName)) path = "/Map/MapHelper/minimap.party.png";
				// The sprite loads through a callback; img is checked in case the dot was
				// destroyed in the meantime.
				MapLoader.minimapSpriteAtlas.GetImage(path, sprite =>
				{
					if (null == img) return;
					img.sprite = sprite;
					img.SetNativeSize();
				});
			}
		}

		// ←164: UTF characterName, sbyte channelId
		public static void FriendOfflineToOnline(DataInputStream dis)
		{
			string characterName = dis.ReadUTF();
			sbyte channelId = dis.ReadSByte();
			// Offline to online searches the offline list and takes the channel from the message.
			MoveFriendItem(characterName, false, channelId);
		}

		// ←165: UTF characterName
		public static void FriendOnlineToOffline(DataInputStream dis)
		{
			string characterName = dis.ReadUTF();
			// Going offline searches the online list and sets channel 0.
			MoveFriendItem(characterName, true, 0);
		}

		/// <summary>
		/// 好友在在线和离线列表之间移动
		/// </summary>
		private static void MoveFriendItem(string characterName, bool fromOnline, sbyte channelId)
		{
			GameObject charUI = GameObject.Find("UICanvas/CharUI");
			if (null == charUI)
			{
				return;
			}
			Transform friendListTf = charUI.transform.Find("UserListPanel/FriendList");
			RectTransform onlineContentTf = friendListTf.Find("OnlineScrollView").GetComponent<ScrollRect>().content;
			RectTransform offlineContentTf = friendListTf.Find("OfflineScrollView").GetComponent<ScrollRect>().content;
			RectTransform from = fromOnline ? onlineContentTf : offlineContentTf;
			// Only the first FriendItem with a matching name is moved, and the loop returns right
			// after reparenting. With no match, nothing changes.
			for (int i = 0, childCount = from.childCount; i < childCount; ++i)
			{
				Transform ctf = from.GetChild(i);
				FriendItem friendItem = ctf.GetComponent<FriendItem>();
				if (null != friendItem && characterName == friendItem.characterName)
				{
					// SetParent moves the existing object between the lists, then ReloadChannelId
					// refreshes it for the new channel.
					ctf.SetParent(fromOnline ? offlineContentTf : onlineContentTf);
					friendItem.channelId = channelId;
					friendItem.ReloadChannelId();
					return;
				}
			}
		}

		#endregion

		#region 账号和防外挂

		// ←269: UTF uid (删除的角色)
		public static void DeleteCharacterSuccess(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			// The player is removed from the scene and the character select page reloaded before
			// the selection is checked.
			GyUtils.Instance.RemovePlayer(uid);
			WebSocketChannelClient.ReloadCharSelectPage();
			if (uid == GlobalCache.SelectedCharacterUid)
			{
				// When the deleted character was the selected one, the selection is cleared and
				// its select effect and stat panel are removed.
				GlobalCache.SelectedCharacterUid = null;
				GameObject effect = GameObject.Find("GameCanvas/GamePanel/effect/CharSelectEffect");
				if (null != effect)
				{
					UnityEngine.Object.Destroy(effect);
				}
				GameObject statPanel = GameObject.Find("UICanvas/UIPanel/CharSelectStatPanel");
				if (null != statPanel)
				{
					UnityEngine.Object.Destroy(statPanel);
				}
			}
			GyUtils.Instance.AlertBlueOK(GyUtils.S2T("删除角色成功"), null);
		}

		// ←229: UTF uid, int attackPatternId
		public static void UpdateAttackPatternId(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			int attackPatternId = dis.ReadInt();
			// Only stored in the extension; nothing is displayed.
			CharacterBean characterBean = GyUtils.Instance.FindPlayerData(uid);
			if (null == characterBean)
			{
				return;
			}
			(characterBean.hotFixEx as CharacterBeanEx).attackPatternId = attackPatternId;
		}

		// ←270: (空) 打开验证码窗口
		public static void OpenMacroPanel(DataInputStream dis)
		{
			GameObject uiCanvas = GameObject.Find("UICanvas");
			// At most one MacroPanel is opened; a repeat message while it is open is ignored.
			if (null != uiCanvas.transform.Find("MacroPanel"))
			{
				return;
			}
			GameObject panel = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>(PANEL_PREFAB_PATH + "MacroPanel.prefab"), uiCanvas);
			panel.name = "MacroPanel";
			// SetAsLastSibling draws the panel above the other UICanvas children.
			panel.transform.SetAsLastSibling();
			panel.AddComponent<MacroPanel>();
		}

		// ←271: int length, byte[length] (验证码图片, png)
		public static void MacroRefreshVerificationCodeImage(DataInputStream dis)
		{
			// All length bytes are read one at a time before the panel is checked, so the stream
			// advances even when the panel is closed. A length of 0 gives an empty array.
			int length = dis.ReadInt();
			byte[] data = new byte[length];
			for (int i = 0; i < length; i++)
			{
				data[i] = dis.ReadByte();
			}
			GameObject panel = GameObject.Find("UICanvas/MacroPanel");
			if (null == panel)
			{
				return;
			}
			// The 2x2 size is only a starting size; Texture2D.LoadImage replaces the size and
			// pixels with those of the decoded PNG. The sprite covers the whole texture with a
			// centred pivot, and the input is cleared for a fresh entry.
			Texture2D texture = new Texture2D(2, 2);
			texture.LoadImage(data);
			Image image = panel.transform.Find("VerificationCodeImage").GetComponent<Image>();
			image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			panel.transform.Find("InputField").GetComponent<InputField>().text = "";
		}

		// ←272: bool isSuccess, sbyte remainCount (验证结果和剩余次数)
		public static void MacroVerifyHandle(DataInputStream dis)
		{
			bool isSuccess = dis.ReadBool();
			sbyte remainCount = dis.ReadSByte();
			GameObject panel = GameObject.Find("UICanvas/MacroPanel");
			// Success closes the panel if it is open and shows a confirmation.
			if (isSuccess)
			{
				if (null != panel)
				{
					UnityEngine.Object.Destroy(panel);
				}
				GyUtils.Instance.AlertBlueOK(GyUtils.S2T("验证成功"), null);
				return;
			}
			// A failure with zero or fewer tries left quits the application; Application.Quit has
			// no effect in the Unity editor.
			if (remainCount <= 0)
			{
				Application.Quit();
				return;
			}
			if (null != panel)
			{
				// Otherwise the remaining count is stored on the panel and a new image is
				// requested.
				panel.GetComponent<MacroPanel>().remainCount = remainCount;
			}
			GyUtils.Instance.AlertBlueOK(string.Format(GyUtils.S2T("验证码错误, 还剩{0}次机会"), remainCount), null);
			MacroPanel.RefreshVerificationCodeImage();
		}

		#endregion

		#region 排行榜

		private const string RANK_PANEL_PREFAB = PANEL_PREFAB_PATH + "Rank/RankPanel.prefab";
		private const string RANK_ITEM_PREFAB = PANEL_PREFAB_PATH + "Rank/RankItem.prefab";

		/// <summary>
		/// 打开排行榜窗口(所有排行榜共用一个布局, 关闭已打开的), 窗口 Start 时请求第0页
		/// </summary>
		private static T OpenRankPanel<T>() where T : MonoBehaviour
		{
			// Shared by every rank type. DestroyImmediate makes sure FindRankPanel sees only the
			// new panel, and the returned component is the one later page messages fill.
			GameObject uiCanvas = GameObject.Find("UICanvas");
			Transform old = uiCanvas.transform.Find("RankPanel");
			if (null != old)
			{
				UnityEngine.Object.DestroyImmediate(old.gameObject);
			}
			GameObject panel = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>(RANK_PANEL_PREFAB), uiCanvas);
			panel.name = "RankPanel";
			panel.transform.SetAsLastSibling();
			return panel.AddComponent<T>();
		}

		private static T FindRankPanel<T>() where T : MonoBehaviour
		{
			GameObject panel = GameObject.Find("UICanvas/RankPanel");
			// Returns null if no panel is open or the open panel carries a different component
			// type, so a page for another rank type is dropped.
			return null == panel ? null : panel.GetComponent<T>();
		}

		/// <summary>
		/// 排行榜的一页: int totalPages, short size, [行]. 窗口已关则不读行; 否则记下总页数, 清空行, 显示页码, 每行调 readRow
		/// </summary>
		private static void ShowRankPage<T>(DataInputStream dis, System.Func<T, int> page, System.Action<T, int> setTotalPages, System.Action<Transform> readRow) where T : MonoBehaviour
		{
			// totalPages is always read, but rows are read only when a matching panel is open;
			// otherwise the method returns after that one int.
			int totalPages = dis.ReadInt();
			T panel = FindRankPanel<T>();
			if (null == panel)
			{
				return;
			}
			setTotalPages(panel, totalPages);
			// The page label is one-based and shows at least one page: page 0 with totalPages 0
			// shows "1/1", and page 2 with 5 pages shows "3/5".
			panel.transform.Find("Page").GetComponent<Text>().text = string.Format("{0}/{1}", page(panel) + 1, Mathf.Max(1, totalPages));
			Transform content = panel.transform.Find("ScrollView").GetComponent<ScrollRect>().content;
			GyUtils.Instance.DeleteAllChildren(content, true);
			short size = dis.ReadShort();
			for (int i = 0; i < size; i++)
			{
				// readRow runs size times, and each call must read exactly one row, since rows
				// carry no length prefix.
				readRow(content);
			}
		}

		private static void AddRankRow(Transform content, int rank, string name, string job, string value)
		{
			// Instantiates one row prefab under content and fills its Rank, Name, Job and Value
			// texts.
			GameObject row = GyUtils.Instance.InstantiateGameObject(GyResourceManager.LoadAsset<GameObject>(RANK_ITEM_PREFAB), content);
			row.transform.Find("Rank").GetComponent<Text>().text = rank.ToString();
			row.transform.Find("Name").GetComponent<Text>().text = name;
			row.transform.Find("Job").GetComponent<Text>().text = job;
			row.transform.Find("Value").GetComponent<Text>().text = value;
		}

		/// <summary>
		/// 角色排行榜的行: [int rank, UTF name, int jobId, 值], 值由 readValue 读出并写成文字
		/// </summary>
		private static void ReadRankCharacterRow(DataInputStream dis, Transform content, System.Func<string> readValue)
		{
			int rank = dis.ReadInt();
			string name = dis.ReadUTF();
			int jobId = dis.ReadInt();
			// readValue() is the last argument, and C# evaluates arguments left to right, so the
			// value is read after rank, name and jobId, matching the stream order.
			AddRankRow(content, rank, name, GyUtils.S2T(GyUtils.GetCharacterJobName(jobId)), readValue());
		}

		/// <summary>
		/// 等级类排行榜的行: [int rank, UTF name, int jobId, short level]
		/// </summary>
		private static void ReadRankLevelRow(DataInputStream dis, Transform content)
		{
			// For example, level 120 shows as "Lv.120".
			ReadRankCharacterRow(dis, content, () => "Lv." + dis.ReadShort());
		}

		// ←325: int totalPages
		public static void OpenRankEventPassTimePanel(DataInputStream dis)
		{
			// The open messages carry only totalPages; rows arrive in the separate page message.
			OpenRankPanel<RankEventPassTimePanel>().totalPages = dis.ReadInt();
		}

		// ←326: int totalPages, short size, [int rank, UTF eventName, UTF memberNames, int passSeconds]
		public static void OpenRankEventPassTimePage(DataInputStream dis)
		{
			ShowRankPage<RankEventPassTimePanel>(dis, p => p.page, (p, n) => p.totalPages = n, content =>
			{
				int rank = dis.ReadInt();
				string eventName = dis.ReadUTF();
				string memberNames = dis.ReadUTF();
				int passSeconds = dis.ReadInt();
				// Reuses the generic columns: member names in the name column, event name in the
				// job column, and time as mm:ss. 125 becomes "02:05" and 3725 becomes "62:05",
				// since minutes are not wrapped into hours.
				AddRankRow(content, rank, memberNames, eventName, string.Format("{0:D2}:{1:D2}", passSeconds / 60, passSeconds % 60));
			});
		}

		// ←327: int totalPages
		public static void OpenRankLevelPanel(DataInputStream dis)
		{
			OpenRankPanel<RankLevelPanel>().totalPages = dis.ReadInt();
		}

		// ←328: int totalPages, short size, [int rank, UTF name, int jobId, short level]
		public static void OpenRankLevelPage(DataInputStream dis)
		{
			ShowRankPage<RankLevelPanel>(dis, p => p.page, (p, n) => p.totalPages = n, content => ReadRankLevelRow(dis, content));
		}

		// ←329: int totalPages, sbyte jobTypeId
		public static void OpenRankLevelAndJobPanel(DataInputStream dis)
		{
			int totalPages = dis.ReadInt();
			// Both values are read before the panel is created and then stored on it.
			sbyte jobTypeId = dis.ReadSByte();
			RankLevelAndJobPanel panel = OpenRankPanel<RankLevelAndJobPanel>();
			panel.totalPages = totalPages;
			panel.jobTypeId = jobTypeId;
		}

		// ←330: int totalPages, short size, [int rank, UTF name, int jobId, short level]
		public static void OpenRankLevelAndJobPage(DataInputStream dis)
		{
			ShowRankPage<RankLevelAndJobPanel>(dis, p => p.page, (p, n) => p.totalPages = n, content => ReadRankLevelRow(dis, content));
		}

		// ←331: int totalPages
		public static void OpenRankMesoPanel(DataInputStream dis)
		{
			OpenRankPanel<RankMesoPanel>().totalPages = dis.ReadInt();
		}

		// ←332: int totalPages, short size, [int rank, UTF name, int jobId, long meso]
		public static void OpenRankMesoPage(DataInputStream dis)
		{
			// Meso is a long, shown with N0 grouping.
			ShowRankPage<RankMesoPanel>(dis, p => p.page, (p, n) => p.totalPages = n, content => ReadRankCharacterRow(dis, content, () => dis.ReadLong().ToString("N0")));
		}

		// ←333: int totalPages
		public static void OpenRankFamePanel(DataInputStream dis)
		{
			OpenRankPanel<RankFamePanel>().totalPages = dis.ReadInt();
		}

		// ←334: int totalPages, short size, [int rank, UTF name, int jobId, short fame]
		public static void OpenRankFamePage(DataInputStream dis)
		{
			ShowRankPage<RankFamePanel>(dis, p => p.page, (p, n) => p.totalPages = n, content => ReadRankCharacterRow(dis, content, () => dis.ReadShort().ToString()));
		}

		// ←335: int totalPages
		public static void OpenRankGuildSumLevelPanel(DataInputStream dis)
		{
			OpenRankPanel<RankGuildSumLevelPanel>().totalPages = dis.ReadInt();
		}

		// ←336: int totalPages, short size, [int rank, UTF guildName, UTF leaderName, int sumLevel]
		public static void OpenRankGuildSumLevelPage(DataInputStream dis)
		{
			ShowRankPage<RankGuildSumLevelPanel>(dis, p => p.page, (p, n) => p.totalPages = n, content =>
			{
				int rank = dis.ReadInt();
				string guildName = dis.ReadUTF();
				string leaderName = dis.ReadUTF();
				int sumLevel = dis.ReadInt();
				// The guild name goes in the name column and the leader name in the job column.
				AddRankRow(content, rank, guildName, leaderName, sumLevel.ToString());
			});
		}

		// ←337: int totalPages, int jobId
		public static void OpenRankLevelAndJobIdPanel(DataInputStream dis)
		{
			int totalPages = dis.ReadInt();
			int jobId = dis.ReadInt();
			RankLevelAndJobIdPanel panel = OpenRankPanel<RankLevelAndJobIdPanel>();
			panel.totalPages = totalPages;
			panel.jobId = jobId;
		}

		// ←338: int totalPages, short size, [int rank, UTF name, int jobId, short level]
		public static void OpenRankLevelAndJobIdPage(DataInputStream dis)
		{
			ShowRankPage<RankLevelAndJobIdPanel>(dis, p => p.page, (p, n) => p.totalPages = n, content => ReadRankLevelRow(dis, content));
		}

		#endregion

		#region 其他面板

		// ←357: bool hasData; 有方案时同 →356 的内容(去掉开头的 long): 摇杆 [bool, UTF key_x, int x, UTF key_y, int y] [bool, UTF key_scale, float scale], sbyte buttonCount × 同摇杆, bool hasKeyboard [sbyte count, (UTF keyName, UTF keyboardBeanJson)]
		public static void CustomUiDownload(DataInputStream dis)
		{
			// A false first bool means there is no saved layout: a dialog is shown and nothing
			// more is read.
			if (!dis.ReadBool())
			{
				GyUtils.Instance.AlertBlueOK(GyUtils.S2T("云端没有方案"), null);
				return;
			}
			// The INI section name is per character, made of "_TCKCanvas_" plus the uid.
			string section = "_TCKCanvas_" + GlobalCache.SelectedCharacterUid;
			Dictionary<string, int> positions = new Dictionary<string, int>();
			Dictionary<string, float> scales = new Dictionary<string, float>();
			// The joystick entry comes first, then buttonCount entries of the same shape. All of
			// them go into the same two dictionaries, where a repeated key keeps the last value.
			ReadCustomUiKey(dis, positions, scales);
			sbyte buttonCount = dis.ReadSByte();
			for (int i = 0; i < buttonCount; i++)
			{
				ReadCustomUiKey(dis, positions, scales);
			}
			Dictionary<string, string> keyboard = null;
			// The keyboard map is optional; when it is absent, keyboard stays null and the stored
			// local keyboard data is left untouched.
			if (dis.ReadBool())
			{
				keyboard = new Dictionary<string, string>();
				sbyte count = dis.ReadSByte();
				for (int i = 0; i < count; i++)
				{
					string key = dis.ReadUTF();
					keyboard[key] = dis.ReadUTF();
				}
			}

			IniFile.ReadOrWrite((INIParser f) =>
			{
				// The section is deleted before writing, so keys missing from the download do not
				// survive. Positions are written as ints and scales widened to double.
				f.SectionDelete(section);
				foreach (var kv in positions)
				{
					f.WriteValue(section, kv.Key, kv.Value);
				}
				foreach (var kv in scales)
				{
					f.WriteValue(section, kv.Key, (double)kv.Value);
				}
			});
			if (null != keyboard)
			{
				GyUtils.SaveCacheDataToLocal("mobileKeyboard" + GlobalCache.SelectedCharacterUid, keyboard);
			}
			// Nothing is reapplied here; the dialog tells the user to restart.
			GyUtils.Instance.AlertBlueOK(GyUtils.S2T("下载成功, 重启游戏后生效"), null);
		}

		/// <summary>
		/// 一个按键的位置和缩放: [bool, UTF key_x, int x, UTF key_y, int y] [bool, UTF key_scale, float scale]
		/// </summary>
		private static void ReadCustomUiKey(DataInputStream dis, Dictionary<string, int> positions, Dictionary<string, float> scales)
		{
			// Position and scale each have their own presence flag, so a key can carry a position,
			// a scale, both or neither.
			if (dis.ReadBool())
			{
				string keyX = dis.ReadUTF();
				positions[keyX] = dis.ReadInt();
				string keyY = dis.ReadUTF();
				positions[keyY] = dis.ReadInt();
			}
			if (dis.ReadBool())
			{
				string keyScale = dis.ReadUTF();
				scales[keyScale] = dis.ReadFloat();
			}
		}

		// ←362: (空) 打开自动打怪窗口, 同聊天指令 @gj
		public static void OpenAutoAttackMonsterPanel(DataInputStream dis)
		{
			// Prefers the _TCKCanvas child of the object named TCK and falls back to CharUI when
			// either is missing. At most one panel is created per parent.
			GameObject tckGo = GameObject.Find("TCK");
			Transform tck = null == tckGo ? null : tckGo.transform.Find("_TCKCanvas");
			GameObject parent = null == tck ? GameObject.Find("CharUI") : tck.gameObject;
			if (null == parent || null != parent.transform.Find("AutoAttackMonsterPanel"))
			{
				return;
			}
			GyUtils.Instance.InstantiateGameObject("Prefabs/UI/AutoAttackMonsterPanel", parent).AddComponent<AutoAttackMonsterPanel>();
		}

		// ←363: short size, [int cardItemId(238xxxx), sbyte cardCount, bool isSpecial] (收集到的怪物卡片)
		public static void ReloadMobBook(DataInputStream dis)
		{
			// The Wz data is requested first, then the card dictionary is rebuilt completely from
			// this message.
			LoadMobBookWzData();
			MobBookPanel.cardDictionary.Clear();
			short size = dis.ReadShort();
			for (int i = 0; i < size; i++)
			{
				int itemId = dis.ReadInt();
				sbyte cardCount = dis.ReadSByte();
				bool isSpecial = dis.ReadBool();
				List<MobBookBean> cardGroup = new List<MobBookBean>();
				for (int j = 0; j < cardCount; j++)
				{
					// One MobBookBean per card: a cardCount of 3 gives three identical beans, and
					// 0 stores an empty list under the id. A repeated itemId overwrites the
					// earlier entry.
					cardGroup.Add(new MobBookBean { itemId = itemId, isSpecial = isSpecial });
				}
				MobBookPanel.cardDictionary[itemId] = cardGroup;
			}
		}

		/// <summary>
		/// 怪物卡片和怪物的对应(/Item/Consume/0238.img info.mob), 怪物图鉴文字(/String/MonsterBook.img), 只读一次
		/// </summary>
		private static void LoadMobBookWzData()
		{
			// Each file is requested only while its static field is null. The 0238 field is set
			// inside the callback, and a null root leaves it null, so a later call requests the
			// file again.
			if (null == MobBookPanel.mobBook0238)
			{
				GyUtils.Instance.GetJSON("/Item/Consume/0238.img.xml", root =>
				{
					if (null == root)
					{
						return;
					}
					MobBookPanel.mobBook0238 = root;
					foreach (string key in root.keys)
					{
						JSONObject info = root[key]["info"];
						int itemId;
						// Entries are skipped when info or mob is missing or the key is not an
						// integer. Otherwise both directions are mapped, and a later item with the
						// same mob overwrites the reverse entry.
						if (null == info || null == info["mob"] || !int.TryParse(key, out itemId))
						{
							continue;
						}
						int mobId = info["mob"];
						MobBookPanel.itemIdAndMobIdDictionary[itemId] = mobId;
						MobBookPanel.mobIdAndItemIdDictionary[mobId] = itemId;
					}
				}, true);
			}
			if (null == MobBookPanel.mobBookString)
			{
				// The string data is stored as delivered, including null.
				GyUtils.Instance.GetJSON("/String/MonsterBook.img.xml", root => { MobBookPanel.mobBookString = root; }, true);
			}
		}

		#endregion

		/// <summary>
		/// 角色的热更 CharacterLoader, 没有时返回 null
		/// </summary>
		private static CharacterLoader GetCharacterLoaderExByUid(string uid)
		{
			// Two CharacterLoader types are involved: PeltaRen.CharacterLoader is the component on
			// the player, and the extension in hotFixEx is cast with as, giving null when it holds
			// another type.
			GameObject player = GyUtils.Instance.FindPlayer(uid);
			PeltaRen.CharacterLoader characterLoader = null == player ? null : player.GetComponent<PeltaRen.CharacterLoader>();
			return null == characterLoader ? null : characterLoader.hotFixEx as CharacterLoader;
		}
	}
}
