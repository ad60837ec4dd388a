/*
 * Static handlers for server messages about combat, summons, appearance, items, map reactors and
 * quests; each reads its fields from a DataInputStream in the order noted above it. Most look the
 * character up by uid and return quietly when it is not present. Per-character state lives on
 * extensions reached through hotFixEx, such as the CharacterLoader returned by GetLoaderEx. The
 * range handlers resolve hits only for the local character and answer with new DataOutputStream
 * messages. Wz data arrives through callbacks, so frames and summons finish after the handler
 * returns, and the shared helpers at the end recheck for destroyed nodes between steps.
 */
using System;
using System.Collections.Generic;
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
	// 玩家相关的服务器指令(续): 战斗和技能, 召唤兽, 外观和道具, 地图物体和任务
	public static partial class PlayerHandler
	{
		#region 战斗和技能

		// ←141: UTF uid (该角色停在梯子/绳子上, 暂停动作)
		public static void PlayerPauseMotionAnimate(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			PeltaRen.CharacterLoader characterLoader = FindGyLoader(uid);
			if (null != characterLoader)
			{
				characterLoader.isPauseMotionAnimate = true;
			}
		}

		// ←175: UTF uid(被击退的角色), UTF attackerUid(打中他的角色)
		public static void RepelPlayerByMe(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			string attackerUid = dis.ReadUTF();
			// Both repel messages share RepelPlayerBy; they differ only in the far-distance flag.
			RepelPlayerBy(uid, attackerUid, false);
		}

		// ←210: UTF uid(被远距离击退的角色), UTF attackerUid
		public static void PlayerFarDistanceRepelPlayer(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			string attackerUid = dis.ReadUTF();
			RepelPlayerBy(uid, attackerUid, true);
		}

		/// <summary>
		/// 角色被另一个角色击退(稳如泰山 1121002 按几率不被击退)
		/// </summary>
		private static void RepelPlayerBy(string uid, string attackerUid, bool isFarDistanceRepel)
		{
			// The target's data and the attacker object must both be present; the attacker is used
			// only for its position.
			CharacterBean characterBean = GyUtils.Instance.FindPlayerData(uid);
			GameObject attacker = GyUtils.Instance.FindPlayer(attackerUid);
			if (null == characterBean || null == attacker)
			{
				return;
			}
			PlayerMoveController playerMoveController = characterBean.GetComponent<PlayerMoveController>();
			if (null == playerMoveController)
			{
				return;
			}
			bool isStance = false;
			// When HaveBuff hands over the 1121002 buff, a roll in 0..99 below its prop resists
			// the hit, so prop 80 resists about 80 of 100 hits. A buff without SkillBuffBeanEx
			// never resists.
			GyUtils.Instance.HaveBuff(characterBean, 1121002, buff =>
			{
				SkillBuffBeanEx buffEx = buff.hotFixEx as SkillBuffBeanEx;
				isStance = null != buffEx && UnityEngine.Random.Range(0, 100) < buffEx.prop;
			});
			// A resisted hit only shows the hit face and skips PlayerInjured entirely.
			if (isStance)
			{
				CharacterLoader ex = GetLoaderEx(characterBean.GetComponent<PeltaRen.CharacterLoader>());
				if (null != ex)
				{
					ex.ChangeFace("hit");
				}
				return;
			}
			// Compares the anchoredPosition x of the two characters: a target at 100 and an
			// attacker at 250 gives true, meaning the target is on the attacker's left.
			bool isOnAttackerLeft = (characterBean.transform as RectTransform).anchoredPosition.x < (attacker.transform as RectTransform).anchoredPosition.x;
			playerMoveController.PlayerInjured(isOnAttackerLeft, isFarDistanceRepel);
		}

		// ←179: UTF uid, int skillId (结束该技能的攻击动作, 回到站立)
		public static void StopAttack(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			int skillId = dis.ReadInt();
			CharacterLoader ex = GetLoaderEx(FindGyLoader(uid));
			if (null != ex)
			{
				ex.StopAttack(skillId, true);
			}
		}

		// ←180: UTF uid (清除正在使用的技能, 动作不变)
		public static void UseSkillClear(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			CharacterLoader ex = GetLoaderEx(FindGyLoader(uid));
			if (null != ex)
			{
				ex.StopAttack(false);
			}
		}

		// ←181: UTF uid, int skillId (<1000 为怪物技能), sbyte skillLevel
		public static void PlayerAddBuff(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			int skillId = dis.ReadInt();
			sbyte skillLevel = dis.ReadSByte();
			CharacterBean characterBean = GyUtils.Instance.FindPlayerData(uid);
			if (null == characterBean)
			{
				return;
			}

			// buff 数据(x, y, speed, jump, prop, time, mastery, str)来自 Wz 该等级的节点
			SkillBuffBeanEx buffEx = new SkillBuffBeanEx();
			SkillBuffBean skillBuffBean = new SkillBuffBean();
			skillBuffBean.skillId = skillId;
			skillBuffBean.skillLevel = skillLevel;
			skillBuffBean.hotFixEx = buffEx;
			// Any earlier buff with the same skillId is removed first, so casting again replaces
			// the buff instead of stacking a duplicate.
			characterBean.buffs.RemoveAll(buff => skillId == buff.skillId);
			characterBean.buffs.Add(skillBuffBean);
			// The delegate writes into buffEx, which is already registered on the buff, so the
			// values land whenever the Wz data arrives; a key missing from the level node becomes
			// 0 through WzInt.
			Action<JSONObject> fill = data =>
			{
				buffEx.x = WzInt(data, "x");
				buffEx.y = WzInt(data, "y");
				buffEx.speed = WzInt(data, "speed");
				buffEx.jump = WzInt(data, "jump");
				buffEx.prop = WzInt(data, "prop");
				buffEx.time = WzInt(data, "time");
				buffEx.mastery = WzInt(data, "mastery");
				buffEx.str = WzInt(data, "str");
			};
			// Ids below 1000 are looked up as mob skills, with the level cast to byte; the ids
			// 123, 128 and 132 in the switch below go this way.
			if (skillId < 1000)
			{
				GyUtils.Instance.GetWzMobSkillSingleLevelData(skillId, (byte)skillLevel, fill);
			}
			else
			{
				GyUtils.Instance.GetWzSkillSingleLevelData(skillId, skillLevel, fill);
			}

			// 状态, 与解除 buff(←104)时的恢复对应
			PeltaRen.CharacterLoader characterLoader = characterBean.GetComponent<PeltaRen.CharacterLoader>();
			CharacterLoader ex = GetLoaderEx(characterLoader);
			if (null != ex)
			{
				switch (skillId)
				{
					case 4001003: // 隐身术: 自己半透明, 别人看不见
						// The CanvasGroup is added only once, so a repeated cast keeps the first
						// alpha: 0.5 for the local character, 0 for everyone else.
						if (null != characterLoader.actionOffset && null == characterLoader.actionOffset.GetComponent<CanvasGroup>())
						{
							characterLoader.actionOffset.AddComponent<CanvasGroup>().alpha = uid == GlobalCache.SelectedCharacterUid ? 0.5f : 0f;
						}
						break;
					case 2201004:
					case 2121006:
						ex.isFrozen = true;
						break;
					case 132:
						ex.isMobSkillFlipMove = true;
						break;
					case 128:
						ex.isMobSkillControlMove = true;
						break;
					case 1111005:
					case 1111006:
					case 1111008:
					case 1211002:
					case 1311006:
					case 3101005:
					case 4211002:
					case 4221007:
					case 5121004:
					case 123:
						ex.isDazed = true;
						break;
				}

				// 身体颜色: 冰冻 > 麻痹 > 中毒
				bool isColorBuff = 2201004 == skillId || 2121006 == skillId || 2101005 == skillId || 4120005 == skillId || 4220005 == skillId;
				if (isColorBuff && null != ex.skinColor)
				{
					if (GyUtils.Instance.HaveBuff(characterBean, 2201004))
					{
						ex.skinColor.color = new Color(0f, 200f / 255f, 1f, 1f);
					}
					else if (GyUtils.Instance.HaveBuff(characterBean, 2121006))
					{
						ex.skinColor.color = Color.gray;
					}
					else
					{
						ex.skinColor.color = Color.green;
					}
				}
			}

			// Only the local character's panels are refreshed, because they show the selected
			// character.
			if (uid == GlobalCache.SelectedCharacterUid)
			{
				GyUtils.Instance.UpdateCharacter4StatePanel();
				GyUtils.Instance.UpdateCharacterDetailPanel();
			}
		}

		// ←200: UTF uid, int skillId, sbyte skillLevel
		public static void PlaySkillEffectAnimation(DataInputStream dis)
		{
			// The three animate messages share one layout and differ only in which GyUtils method
			// the lambda calls.
			PlaySkillAnimateOnPlayer(dis, (player, skillId, skillLevel) => GyUtils.Instance.PlaySkillEffectAnimate(player, skillId, skillLevel));
		}

		// ←201: UTF uid, int skillId, sbyte skillLevel
		public static void PlaySkillAffectedAnimation(DataInputStream dis)
		{
			PlaySkillAnimateOnPlayer(dis, (player, skillId, skillLevel) => GyUtils.Instance.PlaySkillAffectedAnimate(player, skillId, skillLevel));
		}

		// ←314: UTF uid, int skillId, sbyte skillLevel
		public static void PlaySkillSpecialAnimation(DataInputStream dis)
		{
			PlaySkillAnimateOnPlayer(dis, (player, skillId, skillLevel) => GyUtils.Instance.PlaySkillSpecialAnimate(player, skillId, skillLevel));
		}

		/// <summary>
		/// UTF uid, int skillId, sbyte skillLevel: 角色在场时调 play
		/// </summary>
		private static void PlaySkillAnimateOnPlayer(DataInputStream dis, System.Action<GameObject, int, sbyte> play)
		{
			string uid = dis.ReadUTF();
			int skillId = dis.ReadInt();
			sbyte skillLevel = dis.ReadSByte();
			// All fields are read before the lookup, so the stream advances the same way whether
			// or not the character is present.
			GameObject player = GyUtils.Instance.FindPlayer(uid);
			if (null != player)
			{
				play(player, skillId, skillLevel);
			}
		}

		// ←354: UTF uid, sbyte skillLevel (创世之破 2121001 蓄力结束的 special 动画)
		public static void PlaySkillSpecialAnimation_2121001(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			sbyte skillLevel = dis.ReadSByte();
			GameObject player = GyUtils.Instance.FindPlayer(uid);
			if (null != player)
			{
				// The message carries no skill id; this handler always plays the special animation
				// of 2121001.
				GyUtils.Instance.PlaySkillSpecialAnimate(player, 2121001, skillLevel);
			}
		}

		// ←321: UTF uid, int skillId, sbyte skillLevel (Wz 节点 prepare, 在角色位置)
		public static void PlaySkillPrepareAnimation(DataInputStream dis)
		{
			// The prepare, keydown and keydownend messages differ only in the Wz node name passed
			// down.
			PlaySkillNodeOnPlayer(dis, "prepare");
		}

		// ←340: UTF uid, int skillId, sbyte skillLevel (Wz 节点 keydown, 在角色位置)
		public static void PlaySkillKeydownAnimate(DataInputStream dis)
		{
			PlaySkillNodeOnPlayer(dis, "keydown");
		}

		// ←263: UTF uid, int skillId, sbyte skillLevel (Wz 节点 keydownend, 在角色位置)
		public static void PlaySkillFinishAnimation(DataInputStream dis)
		{
			PlaySkillNodeOnPlayer(dis, "keydownend");
		}

		private static void PlaySkillNodeOnPlayer(DataInputStream dis, string node)
		{
			string uid = dis.ReadUTF();
			int skillId = dis.ReadInt();
			sbyte skillLevel = dis.ReadSByte();
			PeltaRen.CharacterLoader characterLoader = FindGyLoader(uid);
			if (null == characterLoader)
			{
				return;
			}
			// Only this moment's world position and facing are passed, so later movement of the
			// character is not followed here.
			Vector3 position = characterLoader.transform.position;
			GyUtils.Instance.PlaySkillNodeAnimate(skillId, skillLevel, position.x, position.y, node, characterLoader.IsFacingRight());
		}

		// ←204: UTF uid, int skillId, sbyte skillLevel, float x, float y (→204 的技能球命中点, 世界坐标); 施放者判定该点技能范围内的目标, 发送 →105/→106/→176
		public static void SkillRangeCheck(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			int skillId = dis.ReadInt();
			sbyte skillLevel = dis.ReadSByte();
			float x = dis.ReadFloat();
			float y = dis.ReadFloat();
			PeltaRen.CharacterLoader characterLoader = FindGyLoader(uid);
			// Only the local caster resolves hits; for any other uid the message is read and
			// ignored, and a caster without a loader also skips.
			if (uid != GlobalCache.SelectedCharacterUid || null == characterLoader)
			{
				return;
			}
			HitTargetsInSkillRange(skillId, skillLevel, new Vector2(x, y), characterLoader.IsFacingRight());
		}

		// ←267: UTF uid, sbyte skillLevel, short count, count × (float x, float y) (金钱炸弹 4211006 引爆的金币, 世界坐标); 施放者判定每个点的技能范围
		public static void SkillRangeCheck_4211006(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			sbyte skillLevel = dis.ReadSByte();
			// Points are read before the ownership check, so the whole message is consumed either
			// way.
			List<Vector2> points = ReadPoints(dis);
			PeltaRen.CharacterLoader characterLoader = FindGyLoader(uid);
			if (uid != GlobalCache.SelectedCharacterUid || null == characterLoader)
			{
				return;
			}
			// Each coin point is checked on its own, so a target near two coins can be hit once
			// per coin.
			foreach (Vector2 point in points)
			{
				HitTargetsInSkillRange(4211006, skillLevel, point, characterLoader.IsFacingRight());
			}
		}

		/// <summary>
		/// short count, count × (float x, float y)
		/// </summary>
		private static List<Vector2> ReadPoints(DataInputStream dis)
		{
			// A zero or negative count yields an empty list and reads nothing more.
			short count = dis.ReadShort();
			List<Vector2> points = new List<Vector2>();
			for (int i = 0; i < count; ++i)
			{
				float x = dis.ReadFloat();
				float y = dis.ReadFloat();
				points.Add(new Vector2(x, y));
			}
			return points;
		}

		// ←322: sbyte skillLevel, float x, float y (→322 的链环闪电 2221006 起点, 世界坐标); 打中范围内离起点最近的目标, 发送 →105/→106/→176
		public static void SkillHandle_2221006(DataInputStream dis)
		{
			sbyte skillLevel = dis.ReadSByte();
			float x = dis.ReadFloat();
			float y = dis.ReadFloat();
			// This message has no uid; facing comes from the local character, and with no local
			// loader nothing is hit.
			PeltaRen.CharacterLoader characterLoader = FindGyLoader(GlobalCache.SelectedCharacterUid);
			if (null == characterLoader)
			{
				return;
			}
			HitTargetsInSkillRange(2221006, skillLevel, new Vector2(x, y), characterLoader.IsFacingRight());
		}

		// ←323: UTF uid, sbyte skillLevel, short count, count × (float x, float y) (链环闪电经过的点, 即 →105 的命中点, 世界坐标)
		public static void PlaySkillBallAnimation_2221006(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			sbyte skillLevel = dis.ReadSByte();
			List<Vector2> points = ReadPoints(dis);
			PeltaRen.CharacterLoader characterLoader = FindGyLoader(uid);
			// Facing falls back to false when the caster is absent, so the balls still play.
			bool isFacingRight = null != characterLoader && characterLoader.IsFacingRight();
			for (int i = 0; i < points.Count; ++i)
			{
				// A loop-local copy gives each delayed closure its own point.
				Vector2 point = points[i];
				// Each point is delayed by 0.1 s times its index, so the third point (i = 2) plays
				// after 0.2 s and the chain is drawn in order.
				GyUtils.Instance.StartDelayExecute(() =>
				{
					GyUtils.Instance.PlaySkillNodeAnimate(2221006, skillLevel, point.x, point.y, "ball", isFacingRight);
				}, 0.1f * i);
			}
		}

		/// <summary>
		/// 以 point 为中心的技能范围(该等级的 lt/rb, 按朝向翻转)内, 离 point 最近的 mobCount 个怪物或可 PK 的角色:
		/// 每个发送 →105 命中特效, 怪物 →106, 角色 →176
		/// </summary>
		private static void HitTargetsInSkillRange(int skillId, sbyte skillLevel, Vector2 point, bool isFacingRight)
		{
			GyUtils.Instance.GetWzSkillSingleLevelData(skillId, skillLevel, data =>
			{
				// A level without lt or rb has no area, so nothing is hit or sent.
				if (null == data["lt"] || null == data["rb"])
				{
					return;
				}
				Vector2 lt = (Vector2)data["lt"];
				Vector2 rb = (Vector2)data["rb"];
				// mobCount is at least 1, so a level without mobCount still hits the nearest
				// target.
				int mobCount = Mathf.Max(1, WzInt(data, "mobCount"));
				float centerX = (lt.x + rb.x) / 2f;
				// The box centre is the lt/rb midpoint, with x mirrored when facing right and y
				// negated. For example, lt (-200,-100) and rb (0,20) give centerX -100, so facing
				// right puts the centre 100 right of and 40 above point.
				Vector2 center = point + new Vector2(isFacingRight ? -centerX : centerX, -(lt.y + rb.y) / 2f);
				// The size uses absolute spans: the same lt/rb give 200×120.
				Vector2 size = new Vector2(Mathf.Abs(rb.x - lt.x), Mathf.Abs(rb.y - lt.y));
				// At most 30 colliders are collected; any beyond that are left out by
				// OverlapBoxNonAlloc before the distance sort.
				Collider2D[] colliders = new Collider2D[30];
				int count = Physics2D.OverlapBoxNonAlloc(center, size, 0f, colliders, GyUtils.AttachLayerMaskByAttackPattern(4096));

				// 去重后按离 point 的远近排序
				List<Component> targets = new List<Component>();
				for (int i = 0; i < count; ++i)
				{
					// Colliders are mapped up to their MobMove or CharacterBean, and Contains
					// drops repeats when one target has several colliders.
					PeltaRen.MobMove mobMove = colliders[i].GetComponentInParent<PeltaRen.MobMove>();
					if (null != mobMove)
					{
						// Dead mobs and a MobMove without a mob are skipped; the continue also
						// keeps such a collider from being taken as a character.
						if (!mobMove.isDied && null != mobMove.mob && !targets.Contains(mobMove))
						{
							targets.Add(mobMove);
						}
						continue;
					}
					CharacterBean characterBean = colliders[i].GetComponentInParent<CharacterBean>();
					// A character is skipped when absent, already listed, the local caster, or at
					// 0 hp or below.
					if (null == characterBean || targets.Contains(characterBean) || characterBean.uid == GlobalCache.SelectedCharacterUid || characterBean.characterStatsBean.hp <= 0)
					{
						continue;
					}
					// A character is also skipped when IsSkillInRect_4221006 is true for its
					// position or CanHitPlayerPVP rejects it.
					if (GyUtils.IsSkillInRect_4221006((characterBean.transform as RectTransform).anchoredPosition) || !GyUtils.CanHitPlayerPVP(characterBean))
					{
						continue;
					}
					targets.Add(characterBean);
				}
				// Nearest first by world distance to point, so the mobCount cap keeps the closest
				// targets.
				targets.Sort((a, b) => Vector2.Distance(point, (Vector2)a.transform.position).CompareTo(Vector2.Distance(point, (Vector2)b.transform.position)));

				// Each chosen target gets two messages: a hit effect at its world position, then a
				// mob hit (uid and index) or a player hit (uid). Both end with skill id, level and
				// server time.
				for (int i = 0; i < targets.Count && i < mobCount; ++i)
				{
					Vector2 hitPoint = targets[i].transform.position;
					DataOutputStream effectStream = new DataOutputStream();
					effectStream.WriteShort(ChannelCommandConstants.PLAY_SKILL_HIT_ANIMATION);
					effectStream.WriteInt(skillId);
					effectStream.WriteSByte(skillLevel);
					effectStream.WriteFloat(hitPoint.x);
					effectStream.WriteFloat(hitPoint.y);
					effectStream.WriteLong(GyUtils.GetServerOnOpenTime());
					WebSocketChannelClient.Send(effectStream.ToByteArray());

					DataOutputStream hitStream = new DataOutputStream();
					PeltaRen.MobMove mobMove = targets[i] as PeltaRen.MobMove;
					if (null != mobMove)
					{
						hitStream.WriteShort(ChannelCommandConstants.SKILL_HIT_MOB);
						hitStream.WriteUTF((mobMove.mob.hotFixEx as Mob).uid);
						hitStream.WriteInt(mobMove.mob.index);
					}
					else
					{
						hitStream.WriteShort(ChannelCommandConstants.SKILL_HIT_PLAYER);
						hitStream.WriteUTF((targets[i] as CharacterBean).uid);
					}
					hitStream.WriteInt(skillId);
					hitStream.WriteSByte(skillLevel);
					hitStream.WriteLong(GyUtils.GetServerOnOpenTime());
					WebSocketChannelClient.Send(hitStream.ToByteArray());
				}
			});
		}

		// ←207: UTF uid(被击中的角色), int skillId, sbyte skillLevel, bool isFacingRight (终极攻击打中角色的特效)
		public static void PlayerTriggerFinalAttack(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			int skillId = dis.ReadInt();
			sbyte skillLevel = dis.ReadSByte();
			bool isFacingRight = dis.ReadBool();
			GameObject player = GyUtils.Instance.FindPlayer(uid);
			if (null == player)
			{
				return;
			}
			// The effect waits 0.2 s and is placed 30 units above the target's position at that
			// moment; the inner null check covers a target destroyed during the wait.
			GyUtils.Instance.StartDelayExecute(() =>
			{
				if (null == player)
				{
					return;
				}
				Vector3 position = player.transform.position;
				GyUtils.Instance.PlaySkillHitAnimate(skillId, skillLevel, position.x, position.y + 30f, isFacingRight);
			}, 0.2f);
		}

		// ←209: int mobIndex, float x, float y (怪物被远距离击退后的 anchoredPosition)
		public static void PlayerFarDistanceRepelMob(DataInputStream dis)
		{
			int mobIndex = dis.ReadInt();
			float x = dis.ReadFloat();
			float y = dis.ReadFloat();
			PeltaRen.Mob mob = GyUtils.Instance.FindMob(mobIndex);
			PeltaRen.MobMove mobMove = null == mob ? null : mob.GetComponent<PeltaRen.MobMove>();
			// The chain stops at the first missing piece: mob, its MobMove, or the MobMove
			// extension in hotFixEx.
			MobMove mobMoveEx = null == mobMove ? null : mobMove.hotFixEx as MobMove;
			if (null == mobMoveEx)
			{
				return;
			}
			RectTransform rt = mob.transform as RectTransform;
			Vector2 from = rt.anchoredPosition;
			Vector2 to = new Vector2(x, y);
			// newPosition takes the end point at once, while the visible transform slides there
			// from the current anchoredPosition over 0.2 s.
			mobMoveEx.newPosition = to;
			GyUtils.Instance.Transition(percent =>
			{
				if (null != rt)
				{
					// Lerp by percent: at 0.5, moving from (0,0) to (100,0) puts the mob at
					// (50,0).
					rt.anchoredPosition = Vector2.Lerp(from, to, percent);
				}
			}, 0.2f);
		}

		// ←262: UTF uid, sbyte state (斗气集中 1111002 的斗气数, 0 为没有)
		public static void ReloadSkillBuffState_1111002(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			sbyte state = dis.ReadSByte();
			CharacterBean characterBean = GyUtils.Instance.FindPlayerData(uid);
			if (null == characterBean)
			{
				return;
			}
			Transform old = characterBean.transform.Find("Skill_1111002_State");
			if (null != old)
			{
				// DestroyImmediate removes the old display now, before a new one is created under
				// the same character.
				UnityEngine.Object.DestroyImmediate(old.gameObject);
			}
			// A state of 0 or below only clears the display.
			if (state <= 0)
			{
				return;
			}
			// 预制体: bg 和 state(至少一个斗气珠子节点), 珠子数 = 斗气数
			GameObject node = GyUtils.Instance.InstantiateGameObject("Assets/Editor/HotFixResources/Prefabs/Skill/Skill_1111002_State.prefab", characterBean.transform);
			Transform orbs = node.transform.Find("state");
			// The orb row grows by cloning the first orb and is then trimmed from the end, so it
			// ends with state orbs. A prefab with 1 orb and state 3 gets 2 clones; one with 5 orbs
			// and state 3 loses the last 2.
			for (int i = orbs.childCount; i < state; ++i)
			{
				UnityEngine.Object.Instantiate(orbs.GetChild(0), orbs);
			}
			for (int i = orbs.childCount - 1; i >= state; --i)
			{
				UnityEngine.Object.DestroyImmediate(orbs.GetChild(i).gameObject);
			}
			node.AddComponent<Skill_1111002_State>().state = state;
		}

		// ←346: short energy, short maxEnergy (能量获得 5110001 的能量条)
		public static void UpdateEnergyBar_5110001(DataInputStream dis)
		{
			short energy = dis.ReadShort();
			short maxEnergy = dis.ReadShort();
			Transform gauge = GameObject.Find("UICanvas").transform.Find("CharUI/KeyDownBarPanel/Gauge");
			if (null == gauge)
			{
				return;
			}
			// The fill is energy / maxEnergy in float, so 30 of 120 gives 0.25; a maxEnergy of 0
			// or below shows empty instead of dividing by zero.
			gauge.GetComponent<Image>().fillAmount = maxEnergy > 0 ? (float)energy / maxEnergy : 0f;
		}

		// ←352: (空) 伺机待发 5121010: 清除所有技能冷却
		public static void ClearSkillCoolTimeBySkill_5121010(DataInputStream dis)
		{
			// Removes every cool-time mask object, inactive ones included, under whichever of the
			// two roots exist.
			foreach (string root in new[] { "UICanvas", "TCK" })
			{
				GameObject go = GameObject.Find(root);
				if (null == go)
				{
					continue;
				}
				foreach (CoolTimeMask mask in go.GetComponentsInChildren<CoolTimeMask>(true))
				{
					UnityEngine.Object.DestroyImmediate(mask.gameObject);
				}
			}
		}

		// ←278: int mobId, UTF motion, int x, int y, bool isFacingRight (怪物技能打中角色的特效 /Mob/{id}.img {motion}/info/hit, 世界坐标)
		public static void PlayMobSkillHitAnimation(DataInputStream dis)
		{
			int mobId = dis.ReadInt();
			string motion = dis.ReadUTF();
			int x = dis.ReadInt();
			int y = dis.ReadInt();
			bool isFacingRight = dis.ReadBool();
			// Both mob effect messages come down to a path under {motion}/info; here it is just
			// hit.
			PlayMobInfoFrames(mobId, motion, x, y, isFacingRight, "hit");
		}

		// ←302: int mobId, sbyte effectType, sbyte effectIndex, UTF motion, int x, int y, bool isFacingRight (怪物攻击特效 {motion}/info/effect{type}/{index}, 世界坐标)
		public static void PlayMobEffectAnimation(DataInputStream dis)
		{
			int mobId = dis.ReadInt();
			sbyte effectType = dis.ReadSByte();
			sbyte effectIndex = dis.ReadSByte();
			string motion = dis.ReadUTF();
			int x = dis.ReadInt();
			int y = dis.ReadInt();
			bool isFacingRight = dis.ReadBool();
			// The effect path has two levels, so effectType 1 and effectIndex 0 give
			// info/effect1/0.
			PlayMobInfoFrames(mobId, motion, x, y, isFacingRight, "effect" + effectType, effectIndex.ToString());
		}

		/// <summary>
		/// 怪物 /Mob/{id}.img {motion}/info/{path...} 的帧, 在世界坐标 (x, y) 播放一次; 没有这个节点则不播
		/// </summary>
		private static void PlayMobInfoFrames(int mobId, string motion, int x, int y, bool isFacingRight, params string[] path)
		{
			// The mob id is padded to 7 digits, so 100100 becomes 0100100, both in the JSON path
			// and in each frame image path.
			GyUtils.Instance.GetJSON($"/Mob/{mobId:D7}.img.xml", root =>
			{
				// Walks motion, info, then each path name, carrying null forward so that any
				// missing level plays nothing.
				JSONObject frames = null == root || null == root[motion] ? null : root[motion]["info"];
				foreach (string name in path)
				{
					frames = null == frames ? null : frames[name];
				}
				if (null == frames)
				{
					return;
				}
				// The doubled braces leave {0} in the path for PlayWzFrames to fill with the frame
				// number, and the path names are joined with dots, as in info.effect1.0.{0}.png;
				// playback does not loop.
				PlayWzFrames(LoadEffectImageNodeAt(new Vector3(x, y), isFacingRight), frames, $"/Mob/{mobId:D7}/{motion}.info.{string.Join(".", path)}.{{0}}.png", false);
			}, true);
		}

		#endregion

		#region 召唤兽

		// ←317: UTF uid, int skillId, float x, float y (anchoredPosition), int seconds (持续秒数): 替身术 3111002
		public static void UseSkillSummon_3111002(DataInputStream dis)
		{
			// Both 3111002 messages share SpawnSummon_3111002; the Check variant skips creation
			// when the summon node already exists.
			SpawnSummon_3111002(dis, false);
		}

		// ←318: 同 ←317; 只在没有这个召唤兽时创建(例如刚进入地图)
		public static void UseSkillSummon_3111002_Check(DataInputStream dis)
		{
			SpawnSummon_3111002(dis, true);
		}

		private static void SpawnSummon_3111002(DataInputStream dis, bool isOnlyIfAbsent)
		{
			string uid = dis.ReadUTF();
			int skillId = dis.ReadInt();
			float x = dis.ReadFloat();
			float y = dis.ReadFloat();
			int seconds = dis.ReadInt();
			// Fields are read into locals up front, and the summon is built only once the skill's
			// Wz data arrives.
			GyUtils.Instance.GetWzSkillData(skillId, skill =>
			{
				RectTransform node = LoadSummonNode(uid, skillId, skill, new Vector2(x, y), isOnlyIfAbsent);
				if (null == node)
				{
					return;
				}
				// The component's fields are filled right after AddComponent, before Unity runs
				// its Start.
				SkillSummon_3111002 summon = node.gameObject.AddComponent<SkillSummon_3111002>();
				summon.uid = uid;
				summon.skillId = skillId;
				summon.summon = skill["summon"];
				summon.remainSeconds = seconds;
			});
		}

		// ←320: UTF uid, int skillId, UTF motion ("hit", "die", ...)
		public static void UseSkillSummon_3111002_ChangeMotion(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			int skillId = dis.ReadInt();
			string motion = dis.ReadUTF();
			// The summon is found by the summon_{skillId}_{uid} name its component gives it.
			GameObject go = GameObject.Find($"/GameCanvas/GamePanel/effect/summon_{skillId}_{uid}");
			SkillSummon_3111002 summon = null == go ? null : go.GetComponent<SkillSummon_3111002>();
			// Motion changes are ignored for a summon whose IsDied is true.
			if (null != summon && !summon.IsDied())
			{
				summon.PlayAnimation(motion);
			}
		}

		// ←348: UTF uid, int skillId (5211001 章鱼炮台 / 5220002 海鸥空袭), sbyte skillLevel, float x, float y (anchoredPosition), int seconds (持续秒数)
		public static void UseSkillSummon_5211001(DataInputStream dis)
		{
			// Same layout as the 3111002 summon, plus a skill level that this summon also stores.
			SpawnSummon_5211001(dis, false);
		}

		// ←349: 同 ←348; 只在没有这个召唤兽时创建(例如刚进入地图)
		public static void UseSkillSummon_5211001_Check(DataInputStream dis)
		{
			SpawnSummon_5211001(dis, true);
		}

		private static void SpawnSummon_5211001(DataInputStream dis, bool isOnlyIfAbsent)
		{
			string uid = dis.ReadUTF();
			int skillId = dis.ReadInt();
			sbyte skillLevel = dis.ReadSByte();
			float x = dis.ReadFloat();
			float y = dis.ReadFloat();
			int seconds = dis.ReadInt();
			GyUtils.Instance.GetWzSkillData(skillId, skill =>
			{
				RectTransform node = LoadSummonNode(uid, skillId, skill, new Vector2(x, y), isOnlyIfAbsent);
				if (null == node)
				{
					return;
				}
				SkillSummon_5211001 summon = node.gameObject.AddComponent<SkillSummon_5211001>();
				summon.uid = uid;
				summon.skillId = skillId;
				summon.skillLevel = skillLevel;
				summon.summon = skill["summon"];
				summon.remainSeconds = seconds;
			});
		}

		/// <summary>
		/// 召唤兽节点, 放在 GamePanel/effect 下(召唤兽组件 Start 时改名为 summon_{skillId}_{uid} 并替换旧的);
		/// 召唤者不在, 技能没有 summon 节点, 或 isOnlyIfAbsent 且已有时返回 null
		/// </summary>
		private static RectTransform LoadSummonNode(string uid, int skillId, JSONObject skill, Vector2 anchoredPosition, bool isOnlyIfAbsent)
		{
			GameObject effect = GameObject.Find("GameCanvas/GamePanel/effect");
			if (null == effect || null == skill["summon"] || null == GyUtils.Instance.FindPlayer(uid))
			{
				return null;
			}
			// Only the Check variants look for an existing summon; the plain ones always create a
			// new node.
			if (isOnlyIfAbsent && null != effect.transform.Find($"summon_{skillId}_{uid}"))
			{
				return null;
			}
			RectTransform node = GyUtils.Instance.LoadNodeNotImage(effect, "Panel").transform as RectTransform;
			node.anchoredPosition = anchoredPosition;
			return node;
		}

		#endregion

		#region 外观和道具

		// ←216: UTF uid, UTF expression ("smile", "cry", ...; 几秒后恢复 default)
		public static void PlayerChangeFace(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			string expression = dis.ReadUTF();
			CharacterLoader ex = GetLoaderEx(FindGyLoader(uid));
			if (null == ex)
			{
				return;
			}
			ex.ChangeFace(expression);
			// The face goes back to default after 3 s unless ex.gyCharacterLoader has become null.
			// An expression set within those 3 s is also reset by this earlier timer.
			GyUtils.Instance.StartDelayExecute(() =>
			{
				if (null != ex.gyCharacterLoader)
				{
					ex.ChangeFace("default");
				}
			}, 3f);
		}

		// ←226: UTF uid, int faceId
		public static void ChangeFace(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			int face = dis.ReadInt();
			PeltaRen.CharacterLoader characterLoader = FindGyLoader(uid);
			if (null != characterLoader)
			{
				characterLoader.face = face;
				// Face, hair and skin changes set the loader field and then rebuild the whole look
				// through ReloadLook.
				ReloadLook(characterLoader);
			}
		}

		// ←227: UTF uid, int hairId
		public static void ChangeHair(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			int hair = dis.ReadInt();
			PeltaRen.CharacterLoader characterLoader = FindGyLoader(uid);
			if (null != characterLoader)
			{
				characterLoader.hair = hair;
				ReloadLook(characterLoader);
			}
		}

		// ←360: UTF uid, int skin
		public static void ChangeSkin(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			int skin = dis.ReadInt();
			PeltaRen.CharacterLoader characterLoader = FindGyLoader(uid);
			if (null != characterLoader)
			{
				characterLoader.skin = skin;
				ReloadLook(characterLoader);
			}
		}

		private static void ReloadLook(PeltaRen.CharacterLoader characterLoader)
		{
			CharacterLoader ex = GetLoaderEx(characterLoader);
			if (null != ex)
			{
				ex.ReloadAll();
			}
		}

		// ←218: UTF uid, int itemId (椅子 3010000.., 0 为站起来)
		public static void SitSeat(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			int itemId = dis.ReadInt();
			PeltaRen.CharacterLoader characterLoader = FindGyLoader(uid);
			if (null == characterLoader)
			{
				return;
			}
			// Any earlier seat node is removed first, so switching chairs or standing up leaves no
			// old seat behind.
			Transform old = characterLoader.transform.Find("Seat");
			if (null != old)
			{
				UnityEngine.Object.DestroyImmediate(old.gameObject);
			}
			// An item id of 0 or below means standing up.
			if (itemId <= 0)
			{
				characterLoader.ChangeMotion("stand");
				return;
			}
			characterLoader.ChangeMotion("sit");
			// 椅子的动画 /Item/Install/{前4位}/{id8}.effect.{i}.png, 放在角色身后
			RectTransform seat = GyUtils.Instance.LoadNodeNotImage(characterLoader.gameObject, "Seat").transform as RectTransform;
			// As the first sibling, the seat is drawn behind the character's other parts.
			seat.SetAsFirstSibling();
			seat.anchoredPosition = Vector2.zero;
			// Turned 180° around y when facing right, the same flip LoadEffectImageNodeAt uses.
			seat.localEulerAngles = new Vector3(0, characterLoader.IsFacingRight() ? 180 : 0, 0);
			RectTransform imageNode = GyUtils.Instance.LoadImageNode(seat).transform as RectTransform;
			// The 8-digit id makes the frame path: 3010000 becomes 03010000, in folder 0301.
			string id8 = itemId.ToString("D8");
			GyUtils.Instance.GetWzItemRootById(itemId, root =>
			{
				JSONObject frames = null == root ? null : root["effect"];
				if (null != frames)
				{
					// Seat frames loop until the Seat node is destroyed.
					PlayWzFrames(imageNode, frames, $"/Item/Install/{id8.Substring(0, 4)}/{id8}.effect.{{0}}.png", true);
				}
			});
		}

		// ←221: UTF uid, sbyte result (0 失败, 1 成功, 2 失败且装备损坏), 然后: result 为 2 时 UTF 装备uid, 否则 更新后的装备(ReadSingleEquipData)
		public static void UseEquipScroll(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			sbyte result = dis.ReadSByte();
			// The body depends on result: result 2 carries only the destroyed equip's uid, other
			// results the full updated equip. It is read completely before the local-player check.
			string destroyedUid = null;
			ItemEquipBean equip = null;
			if (2 == result)
			{
				destroyedUid = dis.ReadUTF();
			}
			else
			{
				equip = GyUtils.ReadSingleEquipData(dis);
			}
			// The effect plays for any present character; inventory and chat updates follow only
			// when uid is the local character.
			PlayEnchantEffect(uid, 1 == result);
			if (uid != GlobalCache.SelectedCharacterUid)
			{
				return;
			}
			if (2 == result)
			{
				GyUtils.RemoveInventoryItem(GyUtils.Instance.FindMyPlayerData(), destroyedUid);
				RefreshMyEquip();
				GyUtils.Instance.PushChatBoxMessage(GyUtils.S2T("卷轴使用失败, 装备损坏了"));
				return;
			}
			UpdateMyEquip(equip);
			GyUtils.Instance.PushChatBoxMessage(GyUtils.S2T(1 == result ? "卷轴使用成功" : "卷轴使用失败"));
		}

		// ←233: UTF uid, bool success, 更新后的装备(ReadSingleEquipData) (金锤子)
		public static void UseGoldHammer(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			bool success = dis.ReadBool();
			ItemEquipBean equip = GyUtils.ReadSingleEquipData(dis);
			// Same flow as a scroll without the destroyed case: the equip is read unconditionally
			// and applied only for the local character.
			PlayEnchantEffect(uid, success);
			if (uid != GlobalCache.SelectedCharacterUid)
			{
				return;
			}
			UpdateMyEquip(equip);
			GyUtils.Instance.PushChatBoxMessage(GyUtils.S2T(success ? "金锤子使用成功" : "金锤子使用失败"));
		}

		private static void PlayEnchantEffect(string uid, bool success)
		{
			GameObject player = GyUtils.Instance.FindPlayer(uid);
			if (null == player)
			{
				return;
			}
			// Success and failure pick matching effect and sound names.
			GyUtils.PlayRootEffectFolderAnimation(player, "BasicEff", success ? "Enchant.Success" : "Enchant.Failure");
			GyUtils.Instance.PlayHttpAudio(success ? "/Game/EnchantSuccess" : "/Game/EnchantFailure", player.transform.position);
		}

		/// <summary>
		/// 用读到的装备替换自己同 uid 的装备
		/// </summary>
		private static void UpdateMyEquip(ItemEquipBean equip)
		{
			CharacterBean characterBean = GyUtils.Instance.FindMyPlayerData();
			if (null == characterBean)
			{
				return;
			}
			GyUtils.AddInventoryItem(characterBean, equip);
			// Redraws inventory, equipped, detail and state panels so stat changes from the equip
			// show at once.
			RefreshMyEquip();
		}

		private static void RefreshMyEquip()
		{
			ChangeItemsPanelContent.RefreshInventory();
			GyUtils.Instance.UpdateCharacterEquippedPanel();
			GyUtils.Instance.UpdateCharacterDetailPanel();
			GyUtils.Instance.UpdateCharacter4StatePanel();
		}

		// ←280: UTF 道具uid (封印成功, 装备被锁定)
		public static void ItemProtector(DataInputStream dis)
		{
			string itemUid = dis.ReadUTF();
			CharacterBean characterBean = GyUtils.Instance.FindMyPlayerData();
			if (null == characterBean)
			{
				return;
			}
			ItemEquipBean equip = characterBean.itemEquipList.Find(item => itemUid == item.uid);
			// Only an equip whose extension implements IItemEx is locked; the inventory refresh
			// and the alert run even when the uid is not found.
			IItemEx itemEx = null == equip ? null : equip.hotFixEx as IItemEx;
			if (null != itemEx)
			{
				itemEx.SetLock(true);
			}
			ChangeItemsPanelContent.RefreshInventory();
			GyUtils.Instance.AlertBlueOK(GyUtils.S2T("封印成功"));
		}

		// ←222: UTF uid, UTF effectChildFolderName (/Effect/{name}.img), UTF animateName ("a.b"), bool isFacingRight
		public static void PlayRootEffectFolderAnimation(DataInputStream dis)
		{
			string uid = dis.ReadUTF();
			string folder = dis.ReadUTF();
			string animateName = dis.ReadUTF();
			bool isFacingRight = dis.ReadBool();
			GameObject player = GyUtils.Instance.FindPlayer(uid);
			if (null != player)
			{
				GyUtils.PlayRootEffectFolderAnimation(player, folder, animateName, isFacingRight);
			}
		}

		#endregion

		#region 地图物体和任务

		// ←259: int reactorIndex, UTF hitByCharacterUid, sbyte state, sbyte nextState
		public static void PlayHitReactorAnimation(DataInputStream dis)
		{
			int index = dis.ReadInt();
			string hitByCharacterUid = dis.ReadUTF();
			sbyte state = dis.ReadSByte();
			sbyte nextState = dis.ReadSByte();
			foreach (Reactor reactor in UnityEngine.Object.FindObjectsOfType<Reactor>())
			{
				// Linear search over every Reactor; only the first with a matching index is
				// updated, and hitByCharacterUid is set before its animation starts.
				if (index == reactor.index)
				{
					reactor.hitByCharacterUid = hitByCharacterUid;
					reactor.PlayHitReactorAnimation(state, nextState);
					return;
				}
			}
		}

		// ←238: int questId, int mobId, short killedCount
		public static void UpdateQuestKillMobCount(DataInputStream dis)
		{
			int questId = dis.ReadInt();
			int mobId = dis.ReadInt();
			short killedCount = dis.ReadShort();
			QuestStateBean questStateBean;
			if (!GlobalCache.AllQuestState.TryGetValue(questId, out questStateBean))
			{
				return;
			}
			QuestStateBeanEx questStateBeanEx = questStateBean.hotFixEx as QuestStateBeanEx;
			if (null == questStateBeanEx)
			{
				return;
			}
			// Each kill entry for this mob is updated and announced as "name 3/10"; needKillCount
			// is copied before the asynchronous name lookup.
			foreach (QuestEndKillMobBean killMob in questStateBeanEx.questEndKillMobList)
			{
				if (mobId != killMob.mobId)
				{
					continue;
				}
				killMob.killedCount = killedCount;
				short needKillCount = killMob.needKillCount;
				GyUtils.Instance.GetMobNameById(mobId, mobName =>
				{
					GyUtils.Instance.PushChatBoxMessage(string.Format("{0} {1}/{2}", mobName, killedCount, needKillCount));
				});
			}
			// NPC quest icons are refreshed even when no entry matched.
			GyUtils.Instance.RefreshAllNpcQuestIconInCurrentMap();
		}

		// ←241: short count, count × (UTF uid, int mapId) (已注册的传送地图, 填入打开着的 TeleportPanel 的 ScrollView)
		public static void TeleportReloadAll(DataInputStream dis)
		{
			short count = dis.ReadShort();
			List<string> uids = new List<string>();
			List<int> mapIds = new List<int>();
			// The list is read completely before the panel is looked for, so a closed panel still
			// consumes the message.
			for (int i = 0; i < count; ++i)
			{
				uids.Add(dis.ReadUTF());
				mapIds.Add(dis.ReadInt());
			}
			GameObject panel = GameObject.Find("TeleportPanel");
			if (null == panel)
			{
				return;
			}
			RectTransform content = panel.transform.Find("ScrollView").GetComponent<ScrollRect>().content;
			GyUtils.Instance.DeleteAllChildren(content, true);
			// The static selection is reset because the items it could refer to were just removed.
			TeleportItem.selected = null;
			GameObject prefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/Teleport/TeleportItem.prefab");
			for (int i = 0; i < uids.Count; ++i)
			{
				// One TeleportItem per entry, with uid and mapId paired by index.
				TeleportItem item = GyUtils.Instance.InstantiateGameObject(prefab, content).AddComponent<TeleportItem>();
				item.uid = uids[i];
				item.mapId = mapIds[i];
			}
		}

		#endregion

		#region 共用

		private static PeltaRen.CharacterLoader FindGyLoader(string uid)
		{
			GameObject player = GyUtils.Instance.FindPlayer(uid);
			// Null when the player object is absent or has no CharacterLoader.
			return null == player ? null : player.GetComponent<PeltaRen.CharacterLoader>();
		}

		private static CharacterLoader GetLoaderEx(PeltaRen.CharacterLoader characterLoader)
		{
			// The extension stored in the engine loader's hotFixEx; null when missing or of
			// another type.
			return null == characterLoader ? null : characterLoader.hotFixEx as CharacterLoader;
		}

		/// <summary>Wz 节点的整数子节点, 没有时为 0</summary>
		private static int WzInt(JSONObject data, string key)
		{
			JSONObject node = data[key];
			return null == node ? 0 : (int)node;
		}

		/// <summary>
		/// GamePanel/effect 下一个位于世界坐标 worldPosition 的图片节点(父节点在动画播完后删除)
		/// </summary>
		private static RectTransform LoadEffectImageNodeAt(Vector3 worldPosition, bool isFacingRight)
		{
			GameObject effect = GameObject.Find("GameCanvas/GamePanel/effect");
			if (null == effect)
			{
				return null;
			}
			RectTransform node = GyUtils.Instance.LoadNodeNotImage(effect, "Panel").transform as RectTransform;
			// Placed by world position, then turned 180° around y when facing right. The returned
			// image is a child, so PlayWzFrames deleting its parent removes the whole effect.
			node.position = worldPosition;
			node.localEulerAngles = new Vector3(0, isFacingRight ? 180 : 0, 0);
			return GyUtils.Instance.LoadImageNode(node).transform as RectTransform;
		}

		/// <summary>
		/// 按 Wz 帧(子节点 "0", "1", ... 含 origin, delay)播放; 图片路径 string.Format(pathFormat, 帧号).
		/// 不循环时播完删除 imageNode 的父节点; imageNode 被删除后停止
		/// </summary>
		private static void PlayWzFrames(RectTransform imageNode, JSONObject frames, string pathFormat, bool isLoop, int index = 0)
		{
			if (null == imageNode)
			{
				return;
			}
			JSONObject frame = frames[index.ToString()];
			// Frames are keyed "0", "1", and so on. Past the last frame a looping animation
			// restarts at "0", so with frames 0–2, index 3 becomes 0; a missing "0" ends playback.
			if (null == frame && isLoop && index > 0)
			{
				index = 0;
				frame = frames["0"];
			}
			if (null == frame)
			{
				// At the end of a non-looping animation, or when there are no frames, the whole
				// parent is destroyed; imageNode then reads as null and stops any further calls.
				UnityEngine.Object.Destroy(imageNode.parent.gameObject);
				return;
			}
			// When GetRealNode gives null, playback stops here and the node is left in place.
			frame = GyUtils.GetRealNode(frame);
			if (null == frame)
			{
				return;
			}
			Vector2 origin = null == frame["origin"] ? Vector2.zero : (Vector2)frame["origin"];
			// Wz delay is in milliseconds, so 120 becomes 0.12 s; a missing delay gives 0.1 s.
			float delay = null == frame["delay"] ? 0.1f : (float)frame["delay"] / 1000f;
			GyUtils.Instance.GetImage(string.Format(pathFormat, index), sprite =>
			{
				if (null == imageNode)
				{
					return;
				}
				Image image = imageNode.GetComponent<Image>();
				image.sprite = sprite;
				image.SetNativeSize();
				// The image is shifted by -x and +y of the frame's origin, so origin (20, 40) puts
				// it at (-20, 40).
				imageNode.anchoredPosition = new Vector2(-origin.x, origin.y);
			});
			int next = index + 1;
			// The next frame is scheduled without waiting for the sprite, so timing follows the Wz
			// delays; the null check at the top ends the chain once the node is destroyed.
			GyUtils.Instance.StartDelayExecute(() => PlayWzFrames(imageNode, frames, pathFormat, isLoop, next), delay);
		}

		#endregion
	}
}
