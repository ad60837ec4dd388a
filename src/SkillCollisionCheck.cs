/*
 * Drives one skill projectile for a caster. Start places it beside the caster or the caster's
 * summon, fixes its facing and tilt angle, and fully handles skills 2221006 and 2001005 as instant
 * casts that report to the server right away. For other skills, each physics step moves it a fixed
 * horizontal distance; skill 5201002 also follows a falling arc. For the local player's
 * projectile, each step also overlaps a box to find mobs and other players and sends hit messages
 * for each new target. The hit lists and mobCount carry over between steps, so each target counts
 * once and the projectile ends after its quota. OnDestroy stops any coroutine, moves the object
 * far offscreen, scales it to zero and renames it idle.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using CodeStage.AntiCheat.ObscuredTypes;
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
public class SkillCollisionCheck : MonoBehaviour
{
	/// <summary>
	/// Chooses every per-skill branch in Start and the update methods, so it must be set before
	/// Start runs.
	/// </summary>
	public int skillId;

	/// <summary>
	/// Sent unchanged in every hit and animation message.
	/// </summary>
	public sbyte skillLevel;

	/// <summary>
	/// The caster. Start compares its name with the selected character uid and reads its facing,
	/// move controller and attack pattern, so it must be set before Start.
	/// </summary>
	public GameObject playerNode;

	/// <summary>
	/// When set, OnDestroy stops it on the shared GyUtils instance.
	/// </summary>
	public Coroutine playAnimateCoroutine;

	/// <summary>
	/// Start uses it to rename the object "Shoot_Skill_{id}", and it is passed to
	/// DeleteBulletOrSkillBall when the projectile is spent.
	/// </summary>
	public int shootSkillCollisionCheckId;

	/// <summary>
	/// Targets left to count. Awake sets 1, so by default the first counted mob or player ends the
	/// projectile.
	/// </summary>
	public sbyte mobCount;

	/// <summary>
	/// Horizontal travel limit for the normal path and cast distance for 2001005. Start cuts it by
	/// 70 for 5221004 and reuses it as launch speed for 5201002.
	/// </summary>
	public short range;

	/// <summary>
	/// Copied into cashDartId when it is a cash dart. For 5220002, a negative value raises the
	/// spawn height from 15 to 45.
	/// </summary>
	public int arrowId;

	/// <summary>
	/// Built from attack pattern 4096 in Start. The 5201002 path ORs in 0x40 so that foothold
	/// colliders are also returned.
	/// </summary>
	private int layerMask;

	/// <summary>
	/// Box size for casts and overlaps, 32 by 40 from Awake. The height is replaced by the sprite's
	/// preferred height once one is available.
	/// </summary>
	private Vector2 size;

	/// <summary>
	/// Mob indexes already counted, so a mob that stays inside the box across several steps is hit
	/// only once.
	/// </summary>
	private List<int> attackedMobIndexs;

	/// <summary>
	/// Uids of players already looked at. A uid is added before the rect and PVP checks, so a
	/// player rejected once is never rechecked.
	/// </summary>
	private List<string> attackedPlayerList;

	private PeltaRen.CharacterLoader characterLoader;

	private Image animateIamge;

	private bool isFacingRight;

	/// <summary>
	/// Fixed horizontal step, computed once in Awake. With a 0.02 s physics step it is 600 × 0.02 =
	/// 12 units.
	/// </summary>
	private float distanceEachFrame;

	private float distanceEachSecond;

	/// <summary>
	/// Total horizontal travel. With range 300 and 12 per step, the check sees 312 &gt; 300 on the
	/// 27th step and ends there.
	/// </summary>
	private float movedDistanceX;

	/// <summary>
	/// True only when the caster is the selected character. Remote copies just move, and never
	/// detect hits or send messages.
	/// </summary>
	private bool isMyPlayer;

	/// <summary>
	/// Preallocated buffer, so each overlap reports at most 20 colliders.
	/// </summary>
	private Collider2D[] colliders;

	/// <summary>
	/// Shared by every cast in this class, so each cast reports at most 20 hits and overwrites the
	/// previous ones.
	/// </summary>
	private RaycastHit2D[] hits;

	/// <summary>
	/// Tilt in degrees toward a target, applied as a negative z rotation. It is 0 when firing
	/// straight.
	/// </summary>
	private float shootEulerAngle;

	private RectTransform rt;

	/// <summary>
	/// Stays 0 unless arrowId is a cash dart. A positive value plays the dart hit animation at each
	/// counted hit.
	/// </summary>
	private int cashDartId;

	/// <summary>
	/// Makes the 1211002 buff cancellation run on the first processed step only.
	/// </summary>
	private bool isAlreadyCanelBuff;

	/// <summary>
	/// Downward acceleration for the 5201002 arc. These obscured floats are read and written
	/// through float casts.
	/// </summary>
	private ObscuredFloat gravity;

	private ObscuredFloat jumpStartSpeed;

	private ObscuredFloat verticalSpeed;

	private ObscuredFloat maxFallSpeed;

	private void Awake()
	{
		rt = (transform as RectTransform);
		size = new Vector2(32f, 40f);
		attackedMobIndexs = new List<int>();
		attackedPlayerList = new List<string>();
		distanceEachSecond = 600f;
		// Fixed once here, so a later change to fixedDeltaTime does not change the step size.
		distanceEachFrame = distanceEachSecond * Time.fixedDeltaTime;
		mobCount = 1;
		gravity = 2000f;
		jumpStartSpeed = 277.5f;
		maxFallSpeed = -670f;
		// Only the 5201002 path uses this speed, and Start replaces it with range for that skill.
		verticalSpeed = jumpStartSpeed;
		colliders = new Collider2D[20];
		hits = new RaycastHit2D[20];
	}

	/// <summary>
	/// Chooses the spawn point, facing and tilt; instant skills are then resolved here and the
	/// component removes itself.
	/// </summary>
	public void Start()
	{
		string name = playerNode.name;
		// Every later hit test and network send is gated on this comparison.
		isMyPlayer = (name == PeltaRen.GlobalCache.SelectedCharacterUid);
		layerMask = GyUtils.AttachLayerMaskByAttackPattern(4096);
		characterLoader = playerNode.GetComponent<PeltaRen.CharacterLoader>();
		CharacterLoader characterLoaderEx = characterLoader.hotFixEx as CharacterLoader;
		PlayerMoveController component = playerNode.GetComponent<PlayerMoveController>();
		animateIamge = rt.GetComponentInChildren<Image>();
		Vector3 a;
		if (5211001 == skillId)
		{
			// The summon is looked up by a path holding the skill id and caster name. Without it,
			// the whole projectile object is destroyed and Start stops.
			GameObject gameObject = GameObject.Find($"/GameCanvas/GamePanel/effect/summon_{skillId}_{name}");
			if (null == gameObject)
			{
				UnityEngine.Object.Destroy(base.gameObject);
				return;
			}
			SkillSummon_5211001 component2 = gameObject.GetComponent<SkillSummon_5211001>();
			isFacingRight = component2.isFacingRight;
			// Spawns 40 units ahead of the summon, in its facing, and 15 units up.
			a = gameObject.transform.position + new Vector3(isFacingRight ? 40 : (-40), 15f, 0f);
		}
		else if (5220002 == skillId)
		{
			GameObject gameObject2 = GameObject.Find($"/GameCanvas/GamePanel/effect/summon_{skillId}_{name}");
			if (null == gameObject2)
			{
				UnityEngine.Object.Destroy(base.gameObject);
				return;
			}
			SkillSummon_5211001 component3 = gameObject2.GetComponent<SkillSummon_5211001>();
			isFacingRight = component3.isFacingRight;
			// Facing also comes from a SkillSummon_5211001 component on this summon.
			a = gameObject2.transform.position + new Vector3(isFacingRight ? 40 : (-40), (short)((arrowId < 0) ? 45 : 15), 0f);
		}
		else if (5221004 == skillId)
		{
			isFacingRight = characterLoaderEx.IsFacingRight();
			a = playerNode.transform.position + new Vector3(isFacingRight ? 100 : (-100), 30f, 0f);
			// Spawns 100 ahead and shortens travel to match. For example, range 400 becomes 330.
			range = (short)(range - 70);
		}
		else
		{
			isFacingRight = characterLoaderEx.IsFacingRight();
			// Default spawn is 30 ahead of the caster and 30 up.
			a = playerNode.transform.position + new Vector3(isFacingRight ? 30 : (-30), 30f, 0f);
		}
		if (null != component && 4211002 == skillId)
		{
			// Reverses direction for 4211002, but only when the caster has a move controller.
			isFacingRight = !isFacingRight;
		}
		base.gameObject.name = $"Shoot_Skill_{shootSkillCollisionCheckId}";
		rt.position = a;
		// 5201002 fires level, and its range becomes the initial upward speed of the arc.
		if (5201002 == skillId)
		{
			shootEulerAngle = 0f;
			verticalSpeed = range;
		}
		else
		{
			shootEulerAngle = CalcShootEulerAngles(rt.position, isFacingRight);
		}
		// A 180° y rotation mirrors the local x axis, so the later Translate along local -x moves
		// right when facing right and left otherwise.
		if (isFacingRight)
		{
			rt.localEulerAngles = new Vector3(0f, 180f, 0f - shootEulerAngle);
		}
		else
		{
			rt.localEulerAngles = new Vector3(0f, 0f, 0f - shootEulerAngle);
		}
		// Keeps the dart id so that hits can play its animation.
		if (GyUtils.IsCashDart(arrowId))
		{
			cashDartId = arrowId;
			GyUtils.Instance.GetWzItemRootById(cashDartId, delegate(JSONObject root)
			{
				if (!(null == rt))
				{
					_ = root["bullet"];
				}
			});
		}
		// 2221006 only reports its spawn point. The component is removed at once, and only the
		// local player sends the position.
		if (2221006 == skillId)
		{
			Vector3 position = base.transform.position;
			UnityEngine.Object.DestroyImmediate(this);
			if (!isMyPlayer)
			{
				return;
			}
			DataOutputStream dataOutputStream = new DataOutputStream();
			dataOutputStream.WriteShort(ChannelCommandConstants.SKILL_HANDLE_2221006);
			dataOutputStream.WriteFloat(position.x);
			dataOutputStream.WriteFloat(position.y);
			WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
		}
		else if (2001005 == skillId)
		{
			// 2001005 does one instant box cast instead of moving. The position is captured before
			// the component is removed.
			Vector3 position2 = base.transform.position;
			UnityEngine.Object.DestroyImmediate(this);
			if (!isMyPlayer)
			{
				return;
			}
			// The y term tilts the cast by shootEulerAngle / 90. For example, 45 gives direction
			// (±1, 0.5).
			int num = Physics2D.BoxCastNonAlloc(position2, size, 0f, (isFacingRight ? Vector2.right : Vector2.left) + new Vector2(0f, shootEulerAngle / 90f), hits, range, layerMask);
			for (int i = 0; i < num; i++)
			{
				RaycastHit2D raycastHit2D = hits[i];
				Collider2D collider = raycastHit2D.collider;
				PeltaRen.MobMove componentInParent = collider.GetComponentInParent<PeltaRen.MobMove>();
				// Hitting the first live mob sends its messages and ends the loop. Players do not
				// break the loop, so several of them can be hit.
				if (null != componentInParent)
				{
					if (componentInParent.isDied)
					{
						continue;
					}
					PeltaRen.Mob mob = componentInParent.mob;
					int index = mob.index;
					string uid = (mob.hotFixEx as Mob).uid;
					// Turns the mob around when it faces the same way as the caster.
					if (this.characterLoader.IsFacingRight() == componentInParent.isFacingRight)
					{
						(componentInParent.hotFixEx as MobMove).Flip();
					}
					if (!isMyPlayer)
					{
						break;
					}
					Vector2 point = raycastHit2D.point;
					DataOutputStream dataOutputStream2 = new DataOutputStream();
					dataOutputStream2.WriteShort(ChannelCommandConstants.PLAY_SKILL_HIT_ANIMATION);
					dataOutputStream2.WriteInt(skillId);
					dataOutputStream2.WriteSByte(skillLevel);
					dataOutputStream2.WriteFloat(point.x);
					dataOutputStream2.WriteFloat(point.y);
					dataOutputStream2.WriteLong(GyUtils.GetServerOnOpenTime());
					WebSocketChannelClient.Send(dataOutputStream2.ToByteArray());
					DataOutputStream dataOutputStream3 = new DataOutputStream();
					dataOutputStream3.WriteShort(ChannelCommandConstants.SKILL_HIT_MOB);
					dataOutputStream3.WriteUTF(uid);
					dataOutputStream3.WriteInt(index);
					dataOutputStream3.WriteInt(skillId);
					dataOutputStream3.WriteSByte(skillLevel);
					dataOutputStream3.WriteLong(GyUtils.GetServerOnOpenTime());
					WebSocketChannelClient.Send(dataOutputStream3.ToByteArray());
					break;
				}
				PeltaRen.CharacterBean componentInParent2 = collider.GetComponentInParent<PeltaRen.CharacterBean>();
				// Skips colliders with no character and characters with hp 0 or less.
				if (!(null != componentInParent2) || (long)componentInParent2.characterStatsBean.hp <= 0)
				{
					continue;
				}
				string text = (string)componentInParent2.uid;
				if (GyUtils.IsMyPlayer(text))
				{
					continue;
				}
				if (attackedPlayerList.Contains(text))
				{
					continue;
				}
				attackedPlayerList.Add(text);
				// Players positioned inside the 4221006 rect are skipped.
				if (GyUtils.IsSkillInRect_4221006((componentInParent2.transform as RectTransform).anchoredPosition))
				{
					continue;
				}
				if (!GyUtils.CanHitPlayerPVP(componentInParent2) || !isMyPlayer)
				{
					continue;
				}
				Vector2 point2 = raycastHit2D.point;
				DataOutputStream dataOutputStream4 = new DataOutputStream();
				dataOutputStream4.WriteShort(ChannelCommandConstants.PLAY_SKILL_HIT_ANIMATION);
				dataOutputStream4.WriteInt(skillId);
				dataOutputStream4.WriteSByte(skillLevel);
				dataOutputStream4.WriteFloat(point2.x);
				dataOutputStream4.WriteFloat(point2.y);
				dataOutputStream4.WriteLong(GyUtils.GetServerOnOpenTime());
				WebSocketChannelClient.Send(dataOutputStream4.ToByteArray());
				DataOutputStream dataOutputStream5 = new DataOutputStream();
				dataOutputStream5.WriteShort(ChannelCommandConstants.SKILL_HIT_PLAYER);
				dataOutputStream5.WriteUTF(text);
				dataOutputStream5.WriteInt(skillId);
				dataOutputStream5.WriteSByte(skillLevel);
				dataOutputStream5.WriteLong(GyUtils.GetServerOnOpenTime());
				WebSocketChannelClient.Send(dataOutputStream5.ToByteArray());
			}
		}
		else if (5121002 == skillId)
		{
			// 5121002 stays hidden for 0.3 s before it shows. The callback checks rt in case the
			// object is gone by then.
			rt.gameObject.SetActive(value: false);
			GyUtils.Instance.StartDelayExecute(delegate
			{
				if (!(null == rt))
				{
					rt.gameObject.SetActive(value: true);
				}
			}, 0.3f);
		}
	}

	/// <summary>
	/// Returns 0 when the caster's attack pattern is not 0, or when a target is straight ahead.
	/// Otherwise it returns the angle toward the first target a probe finds, or 0 if none is found.
	/// </summary>
	private float CalcShootEulerAngles(Vector3 position, bool isFacingRight)
	{
		if (null == rt)
		{
			return 0f;
		}
		int num = AttackPattern.AttackPatternId;
		if (!isMyPlayer)
		{
			// Remote casters provide their own attack pattern through their character component.
			num = (int)(playerNode.GetComponent<PeltaRen.CharacterBean>().hotFixEx as CharacterBeanEx).attackPatternId;
		}
		if (num != 0)
		{
			return 0f;
		}
		// Probes reach at least 200 units even when range is shorter.
		float num2 = Mathf.Max(range, 200);
		if (Physics2D.RaycastNonAlloc(position, isFacingRight ? Vector2.right : Vector2.left, hits, num2, layerMask) > 0)
		{
			return 0f;
		}
		if (GyUtils.isTw)
		{
			// Casts a thin 1 × 150 vertical box, starting 180 units ahead, a further 200 units
			// forward.
			if (Physics2D.BoxCastNonAlloc(position + new Vector3(isFacingRight ? 180 : (-180), 0f, 0f), new Vector2(1f, 150f), 0f, isFacingRight ? Vector2.right : Vector2.left, hits, 200f, layerMask) > 0)
			{
				RaycastHit2D raycastHit2D = hits[0];
				if (isFacingRight)
				{
					// The angle is measured to the actual hit point, not the probe direction. A
					// target at (+100, -100) gives atan2(-100, 100) = -45°.
					return Mathf.Atan2(raycastHit2D.point.y - position.y, raycastHit2D.point.x - position.x) * 180f / (float)Math.PI;
				}
				// Mirrors the left-facing case. A target at (-100, -100) gives -atan2(100, 100) =
				// -45°, so a target below is negative for either facing.
				return (0f - Mathf.Atan2(position.y - raycastHit2D.point.y, position.x - raycastHit2D.point.x)) * 180f / (float)Math.PI;
			}
		}
		else
		{
			float num3 = 5f;
			// Probes from 5° to 45° in 5° steps, trying below before above at each step. The first
			// hit wins.
			for (int i = 1; i <= 9; i++)
			{
				float num4 = (0f - (float)i) * num3;
				if (Physics2D.BoxCastNonAlloc(position, size, 0f, (isFacingRight ? Vector2.right : Vector2.left) + new Vector2(0f, num4 / 90f), hits, num2, layerMask) > 0)
				{
					RaycastHit2D raycastHit2D2 = hits[0];
					if (isFacingRight)
					{
						return Mathf.Atan2(raycastHit2D2.point.y - position.y, raycastHit2D2.point.x - position.x) * 180f / (float)Math.PI;
					}
					return (0f - Mathf.Atan2(position.y - raycastHit2D2.point.y, position.x - raycastHit2D2.point.x)) * 180f / (float)Math.PI;
				}
				num4 = (float)i * num3;
				if (Physics2D.BoxCastNonAlloc(position, size, 0f, (isFacingRight ? Vector2.right : Vector2.left) + new Vector2(0f, num4 / 90f), hits, num2, layerMask) > 0)
				{
					RaycastHit2D raycastHit2D3 = hits[0];
					if (isFacingRight)
					{
						return Mathf.Atan2(raycastHit2D3.point.y - position.y, raycastHit2D3.point.x - position.x) * 180f / (float)Math.PI;
					}
					return (0f - Mathf.Atan2(position.y - raycastHit2D3.point.y, position.x - raycastHit2D3.point.x)) * 180f / (float)Math.PI;
				}
			}
		}
		return 0f;
	}

	/// <summary>
	/// Picks the arc path for 5201002 and the straight path for every other skill.
	/// </summary>
	public void FixedUpdate()
	{
		if (5201002 == skillId)
		{
			FixedUpdate_5201002();
		}
		else
		{
			FixedUpdateNormal();
		}
	}

	/// <summary>
	/// Moves one step, then, for the local player, counts new targets in the overlap box until
	/// mobCount runs out.
	/// </summary>
	public void FixedUpdateNormal()
	{
		// The range check runs before moving, so travel can exceed range by up to one step.
		if (movedDistanceX > (float)range)
		{
			UnityEngine.Object.DestroyImmediate(this);
			return;
		}
		base.transform.Translate(0f - distanceEachFrame, 0f, 0f);
		movedDistanceX += distanceEachFrame;
		if (!isMyPlayer)
		{
			return;
		}
		// Matches the hit box height to the current sprite and reapplies facing and tilt.
		if (null != animateIamge && null != animateIamge.sprite && animateIamge.preferredHeight > 0f)
		{
			size.y = animateIamge.preferredHeight;
			if (isFacingRight)
			{
				base.transform.localEulerAngles = new Vector3(0f, 180f, 0f - shootEulerAngle);
			}
			else
			{
				base.transform.localEulerAngles = new Vector3(0f, 0f, 0f - shootEulerAngle);
			}
		}
		Vector3 position = base.transform.position;
		int num = Physics2D.OverlapBoxNonAlloc(position, size, 0f, colliders, layerMask);
		for (int i = 0; i < num; i++)
		{
			Collider2D collider = colliders[i];
			PeltaRen.MobMove componentInParent = collider.GetComponentInParent<PeltaRen.MobMove>();
			if (null != componentInParent)
			{
				if (componentInParent.isDied)
				{
					continue;
				}
				PeltaRen.Mob mob = componentInParent.mob;
				int index = mob.index;
				string uid = (mob.hotFixEx as Mob).uid;
				// A mob already counted is skipped without lowering mobCount.
				if (attackedMobIndexs.Contains(index))
				{
					continue;
				}
				attackedMobIndexs.Add(index);
				if (characterLoader.IsFacingRight() == componentInParent.isFacingRight)
				{
					(componentInParent.hotFixEx as MobMove).Flip();
				}
				// With mobCount 1, the first mob brings it to 0. The component is removed and the
				// bullet deleted, but that mob's messages are still sent; a second mob in the same
				// overlap makes it -1 and the loop stops.
				mobCount = (sbyte)(mobCount - 1);
				if (mobCount == 0)
				{
					UnityEngine.Object.DestroyImmediate(this);
					GyUtils.DeleteBulletOrSkillBall(shootSkillCollisionCheckId);
				}
				if (mobCount < 0)
				{
					break;
				}
				if (cashDartId > 0)
				{
					GyUtils.Instance.PlayDartHitAnimate(cashDartId, position.x, position.y, isFacingRight);
				}
				if (!isMyPlayer)
				{
					continue;
				}
				// For these skills, the first counted hit sends only the position for a range
				// check, then ends the projectile without hit messages.
				if (GyUtils.IsSkillShootSkillBallAndRangeCheck(skillId))
				{
					DataOutputStream dataOutputStream = new DataOutputStream();
					dataOutputStream.WriteShort(ChannelCommandConstants.SKILL_RANGE_CHECK);
					dataOutputStream.WriteInt(skillId);
					dataOutputStream.WriteFloat(position.x);
					dataOutputStream.WriteFloat(position.y);
					dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());
					WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
					UnityEngine.Object.DestroyImmediate(this);
					GyUtils.DeleteBulletOrSkillBall(shootSkillCollisionCheckId);
					break;
				}
				// The hit animation message goes first, then the mob hit message with the mob's
				// uid and index.
				DataOutputStream dataOutputStream2 = new DataOutputStream();
				dataOutputStream2.WriteShort(ChannelCommandConstants.PLAY_SKILL_HIT_ANIMATION);
				dataOutputStream2.WriteInt(skillId);
				dataOutputStream2.WriteSByte(skillLevel);
				dataOutputStream2.WriteFloat(position.x);
				dataOutputStream2.WriteFloat(position.y);
				dataOutputStream2.WriteLong(GyUtils.GetServerOnOpenTime());
				WebSocketChannelClient.Send(dataOutputStream2.ToByteArray());
				DataOutputStream dataOutputStream3 = new DataOutputStream();
				dataOutputStream3.WriteShort(ChannelCommandConstants.SKILL_HIT_MOB);
				dataOutputStream3.WriteUTF(uid);
				dataOutputStream3.WriteInt(index);
				dataOutputStream3.WriteInt(skillId);
				dataOutputStream3.WriteSByte(skillLevel);
				dataOutputStream3.WriteLong(GyUtils.GetServerOnOpenTime());
				WebSocketChannelClient.Send(dataOutputStream3.ToByteArray());
			}
			else
			{
				PeltaRen.CharacterBean componentInParent2 = collider.GetComponentInParent<PeltaRen.CharacterBean>();
				if (!(null != componentInParent2) || (long)componentInParent2.characterStatsBean.hp <= 0)
				{
					continue;
				}
				string text = (string)componentInParent2.uid;
				// Skips the local player and any uid already looked at. Counting then follows the
				// same rules as for mobs.
				if (!GyUtils.IsMyPlayer(text) && !attackedPlayerList.Contains(text))
				{
					attackedPlayerList.Add(text);
					if (!GyUtils.IsSkillInRect_4221006((componentInParent2.transform as RectTransform).anchoredPosition) && GyUtils.CanHitPlayerPVP(componentInParent2))
					{
						mobCount = (sbyte)(mobCount - 1);
						if (mobCount == 0)
						{
							UnityEngine.Object.DestroyImmediate(this);
							GyUtils.DeleteBulletOrSkillBall(shootSkillCollisionCheckId);
						}
						if (mobCount < 0)
						{
							break;
						}
						if (cashDartId > 0)
						{
							GyUtils.Instance.PlayDartHitAnimate(cashDartId, position.x, position.y, isFacingRight);
						}
						if (!isMyPlayer)
						{
							continue;
						}
						if (GyUtils.IsSkillShootSkillBallAndRangeCheck(skillId))
						{
							DataOutputStream dataOutputStream4 = new DataOutputStream();
							dataOutputStream4.WriteShort(ChannelCommandConstants.SKILL_RANGE_CHECK);
							dataOutputStream4.WriteInt(skillId);
							dataOutputStream4.WriteFloat(position.x);
							dataOutputStream4.WriteFloat(position.y);
							dataOutputStream4.WriteLong(GyUtils.GetServerOnOpenTime());
							WebSocketChannelClient.Send(dataOutputStream4.ToByteArray());
							UnityEngine.Object.DestroyImmediate(this);
							GyUtils.DeleteBulletOrSkillBall(shootSkillCollisionCheckId);
							break;
						}
						DataOutputStream dataOutputStream5 = new DataOutputStream();
						dataOutputStream5.WriteShort(ChannelCommandConstants.PLAY_SKILL_HIT_ANIMATION);
						dataOutputStream5.WriteInt(skillId);
						dataOutputStream5.WriteSByte(skillLevel);
						dataOutputStream5.WriteFloat(position.x);
						dataOutputStream5.WriteFloat(position.y);
						dataOutputStream5.WriteLong(GyUtils.GetServerOnOpenTime());
						WebSocketChannelClient.Send(dataOutputStream5.ToByteArray());
						DataOutputStream dataOutputStream6 = new DataOutputStream();
						dataOutputStream6.WriteShort(ChannelCommandConstants.SKILL_HIT_PLAYER);
						dataOutputStream6.WriteUTF(text);
						dataOutputStream6.WriteInt(skillId);
						dataOutputStream6.WriteSByte(skillLevel);
						dataOutputStream6.WriteLong(GyUtils.GetServerOnOpenTime());
						WebSocketChannelClient.Send(dataOutputStream6.ToByteArray());
					}
				}
			}
		}
		// Runs once. If skill 1220010 is learned, the buffs are kept; otherwise it cancels icons
		// 1211003 to 1211008 and 1221003 to 1221004, eight in all.
		if (!isAlreadyCanelBuff && 1211002 == skillId)
		{
			isAlreadyCanelBuff = true;
			PeltaRen.SkillItem skillItem = GyUtils.Instance.FindSkillItem(1220010, validateLevel: false);
			if (null != skillItem && skillItem.skillLevel > 0)
			{
				return;
			}
			for (int j = 1211003; j <= 1211008; j++)
			{
				GyUtils.CancelSkillBuffIcon(j);
			}
			for (int k = 1221003; k <= 1221004; k++)
			{
				GyUtils.CancelSkillBuffIcon(k);
			}
		}
	}

	/// <summary>
	/// Arc variant: the projectile falls under gravity and ends when it lands on a foothold or
	/// makes a counted hit. movedDistanceX is accumulated here but never compared with range.
	/// </summary>
	public void FixedUpdate_5201002()
	{
		ObscuredFloat obscuredFloat = maxFallSpeed;
		// Speed drops by gravity × step until it passes the fall cap, then is held at the cap.
		// Starting at 300 with a 0.02 s step, it falls 40 per step: it reaches -660 after 24
		// steps, -700 on step 25, and is clamped to -670 on step 26.
		if ((float)verticalSpeed > (float)obscuredFloat)
		{
			verticalSpeed = (float)verticalSpeed - (float)gravity * Time.fixedDeltaTime;
		}
		else
		{
			verticalSpeed = obscuredFloat;
		}
		base.transform.Translate(0f - distanceEachFrame, (float)verticalSpeed * Time.fixedDeltaTime, 0f);
		movedDistanceX += distanceEachFrame;
		if (!isMyPlayer)
		{
			return;
		}
		if (null != animateIamge && null != animateIamge.sprite && animateIamge.preferredHeight > 0f)
		{
			size.y = animateIamge.preferredHeight;
			if (isFacingRight)
			{
				base.transform.localEulerAngles = new Vector3(0f, 180f, 0f - shootEulerAngle);
			}
			else
			{
				base.transform.localEulerAngles = new Vector3(0f, 0f, 0f - shootEulerAngle);
			}
		}
		Vector3 position = base.transform.position;
		// The extra 0x40 layer lets footholds appear among the overlap results.
		int num = Physics2D.OverlapBoxNonAlloc(position, size, 0f, colliders, layerMask | 0x40);
		for (int i = 0; i < num; i++)
		{
			Collider2D collider = colliders[i];
			PeltaRen.Foothold componentInParent = collider.GetComponentInParent<PeltaRen.Foothold>();
			// A foothold ends the projectile only while it falls faster than 100 units per second.
			// On the way up or near the peak it passes through.
			if (null != componentInParent && (float)verticalSpeed < -100f)
			{
				UnityEngine.Object.DestroyImmediate(this);
				GyUtils.DeleteBulletOrSkillBall(shootSkillCollisionCheckId);
				DataOutputStream dataOutputStream = new DataOutputStream();
				dataOutputStream.WriteShort(ChannelCommandConstants.PLAY_SKILL_HIT_ANIMATION);
				dataOutputStream.WriteInt(skillId);
				dataOutputStream.WriteSByte(skillLevel);
				dataOutputStream.WriteFloat(position.x);
				dataOutputStream.WriteFloat(position.y);
				dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());
				WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
				return;
			}
			PeltaRen.MobMove componentInParent2 = collider.GetComponentInParent<PeltaRen.MobMove>();
			if (null != componentInParent2)
			{
				if (componentInParent2.isDied)
				{
					continue;
				}
				PeltaRen.Mob mob = componentInParent2.mob;
				int index = mob.index;
				string uid = (mob.hotFixEx as Mob).uid;
				// Mob and player handling from here on follows the same rules as the straight
				// path.
				if (attackedMobIndexs.Contains(index))
				{
					continue;
				}
				attackedMobIndexs.Add(index);
				if (characterLoader.IsFacingRight() == componentInParent2.isFacingRight)
				{
					(componentInParent2.hotFixEx as MobMove).Flip();
				}
				// mobCount is counted down in the same way as in the straight path.
				mobCount = (sbyte)(mobCount - 1);
				if (mobCount == 0)
				{
					UnityEngine.Object.DestroyImmediate(this);
					GyUtils.DeleteBulletOrSkillBall(shootSkillCollisionCheckId);
				}
				if (mobCount < 0)
				{
					break;
				}
				if (cashDartId > 0)
				{
					GyUtils.Instance.PlayDartHitAnimate(cashDartId, position.x, position.y, isFacingRight);
				}
				if (!isMyPlayer)
				{
					continue;
				}
				if (GyUtils.IsSkillShootSkillBallAndRangeCheck(skillId))
				{
					DataOutputStream dataOutputStream2 = new DataOutputStream();
					dataOutputStream2.WriteShort(ChannelCommandConstants.SKILL_RANGE_CHECK);
					dataOutputStream2.WriteInt(skillId);
					dataOutputStream2.WriteFloat(position.x);
					dataOutputStream2.WriteFloat(position.y);
					dataOutputStream2.WriteLong(GyUtils.GetServerOnOpenTime());
					WebSocketChannelClient.Send(dataOutputStream2.ToByteArray());
					UnityEngine.Object.DestroyImmediate(this);
					GyUtils.DeleteBulletOrSkillBall(shootSkillCollisionCheckId);
					break;
				}
				DataOutputStream dataOutputStream3 = new DataOutputStream();
				dataOutputStream3.WriteShort(ChannelCommandConstants.PLAY_SKILL_HIT_ANIMATION);
				dataOutputStream3.WriteInt(skillId);
				dataOutputStream3.WriteSByte(skillLevel);
				dataOutputStream3.WriteFloat(position.x);
				dataOutputStream3.WriteFloat(position.y);
				dataOutputStream3.WriteLong(GyUtils.GetServerOnOpenTime());
				WebSocketChannelClient.Send(dataOutputStream3.ToByteArray());
				DataOutputStream dataOutputStream4 = new DataOutputStream();
				dataOutputStream4.WriteShort(ChannelCommandConstants.SKILL_HIT_MOB);
				dataOutputStream4.WriteUTF(uid);
				dataOutputStream4.WriteInt(index);
				dataOutputStream4.WriteInt(skillId);
				dataOutputStream4.WriteSByte(skillLevel);
				dataOutputStream4.WriteLong(GyUtils.GetServerOnOpenTime());
				WebSocketChannelClient.Send(dataOutputStream4.ToByteArray());
			}
			else
			{
				PeltaRen.CharacterBean componentInParent3 = collider.GetComponentInParent<PeltaRen.CharacterBean>();
				if (!(null != componentInParent3) || (long)componentInParent3.characterStatsBean.hp <= 0)
				{
					continue;
				}
				string text = (string)componentInParent3.uid;
				if (!GyUtils.IsMyPlayer(text) && !attackedPlayerList.Contains(text))
				{
					attackedPlayerList.Add(text);
					if (!GyUtils.IsSkillInRect_4221006((componentInParent3.transform as RectTransform).anchoredPosition) && GyUtils.CanHitPlayerPVP(componentInParent3))
					{
						mobCount = (sbyte)(mobCount - 1);
						if (mobCount == 0)
						{
							UnityEngine.Object.DestroyImmediate(this);
							GyUtils.DeleteBulletOrSkillBall(shootSkillCollisionCheckId);
						}
						if (mobCount < 0)
						{
							break;
						}
						if (cashDartId > 0)
						{
							GyUtils.Instance.PlayDartHitAnimate(cashDartId, position.x, position.y, isFacingRight);
						}
						if (!isMyPlayer)
						{
							continue;
						}
						if (GyUtils.IsSkillShootSkillBallAndRangeCheck(skillId))
						{
							DataOutputStream dataOutputStream5 = new DataOutputStream();
							dataOutputStream5.WriteShort(ChannelCommandConstants.SKILL_RANGE_CHECK);
							dataOutputStream5.WriteInt(skillId);
							dataOutputStream5.WriteFloat(position.x);
							dataOutputStream5.WriteFloat(position.y);
							dataOutputStream5.WriteLong(GyUtils.GetServerOnOpenTime());
							WebSocketChannelClient.Send(dataOutputStream5.ToByteArray());
							UnityEngine.Object.DestroyImmediate(this);
							GyUtils.DeleteBulletOrSkillBall(shootSkillCollisionCheckId);
							break;
						}
						DataOutputStream dataOutputStream6 = new DataOutputStream();
						dataOutputStream6.WriteShort(ChannelCommandConstants.PLAY_SKILL_HIT_ANIMATION);
						dataOutputStream6.WriteInt(skillId);
						dataOutputStream6.WriteSByte(skillLevel);
						dataOutputStream6.WriteFloat(position.x);
						dataOutputStream6.WriteFloat(position.y);
						dataOutputStream6.WriteLong(GyUtils.GetServerOnOpenTime());
						WebSocketChannelClient.Send(dataOutputStream6.ToByteArray());
						DataOutputStream dataOutputStream7 = new DataOutputStream();
						dataOutputStream7.WriteShort(ChannelCommandConstants.SKILL_HIT_PLAYER);
						dataOutputStream7.WriteUTF(text);
						dataOutputStream7.WriteInt(skillId);
						dataOutputStream7.WriteSByte(skillLevel);
						dataOutputStream7.WriteLong(GyUtils.GetServerOnOpenTime());
						WebSocketChannelClient.Send(dataOutputStream7.ToByteArray());
					}
				}
			}
		}
		// The same one-time buff cancellation as in the straight path.
		if (!isAlreadyCanelBuff && 1211002 == skillId)
		{
			isAlreadyCanelBuff = true;
			PeltaRen.SkillItem skillItem = GyUtils.Instance.FindSkillItem(1220010, validateLevel: false);
			if (null != skillItem && skillItem.skillLevel > 0)
			{
				return;
			}
			for (int j = 1211003; j <= 1211008; j++)
			{
				GyUtils.CancelSkillBuffIcon(j);
			}
			for (int k = 1221003; k <= 1221004; k++)
			{
				GyUtils.CancelSkillBuffIcon(k);
			}
		}
	}

	/// <summary>
	/// Runs when this component is removed as well as when its object is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		if (playAnimateCoroutine != null)
		{
			PeltaRen.GyUtils.Instance.StopCoroutine(playAnimateCoroutine);
		}
		// Puts the object at 32767 on every axis and scales it to zero, so it is neither in view
		// nor visible.
		rt.position = Vector3.one * 32767f;
		rt.localScale = Vector3.zero;
		base.name = "PlaySkillBallAnimate_Idle";
	}
}
}
