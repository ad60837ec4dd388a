/*
 * Runs the local player's automatic attacks from a queue of skill ids. Start takes references to
 * the eight per-slot skill ids and intervals that the panel's static lists hold, finds the
 * player's loader, and then starts one consumer coroutine and eight producer coroutines. Each
 * producer waits for its slot's interval and appends its skill id to the shared queue, unless that
 * id is already queued or currently chosen, and then restarts itself. Every 0.1 s the consumer
 * takes the head of the queue and tries either a normal attack (id 0) or a skill. It removes the
 * entry only once the attack has actually started. Every coroutine destroys this object when the
 * character loader is gone or a shop canvas is open.
 */
using PeltaRen;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    public class AutoAttackMonsterController : MonoBehaviour
    {


        /// <summary>
        /// Hot-fix extension of the player's CharacterLoader; all attack calls and the liveness
        /// check go through it.
        /// </summary>
        private CharacterLoader characterLoaderEx;
        /// <summary>
        /// A single cached 0.1 s wait, reused by every consumer cycle.
        /// </summary>
        private WaitForSeconds waitForSeconds;



        /// <summary>
        /// Skill id picked in the current consumer cycle, or -1 when the queue was empty; producers
        /// skip enqueueing it, and OnDestroy stops it.
        /// </summary>
        private int skillId;

        /// <summary>
        /// FIFO queue of pending skill ids, where 0 means normal attack; the producers' Contains
        /// check keeps it free of duplicates.
        /// </summary>
        private List<int> skillList;

        /// <summary>
        /// Shared with AutoAttackMonsterPanel, not copied; index n is slot Box_n, and entries 0..7
        /// must exist before Start runs.
        /// </summary>
        private List<int> skillIdList;
        private List<float> duringTimeList;



        private void Start()
        {

            skillId = -1;
            skillList = new List<int>();


            skillIdList = AutoAttackMonsterPanel.skillIdList;
           duringTimeList = AutoAttackMonsterPanel.duringTimeList;



            // With no player this returns before any coroutine starts, so the component stays
            // idle.
            GameObject mcPlayer = GyUtils.Instance.FindMyPlayer();
            if (null == mcPlayer)
            {

                return;
            }

            PeltaRen.CharacterLoader characterLoader = mcPlayer.GetComponent<PeltaRen.CharacterLoader>();
            characterLoaderEx = characterLoader.hotFixEx as CharacterLoader;



            if (skillId > 0 && null == GyUtils.Instance.FindSkillItem(skillId, true))
            {

                GyUtils.Instance.AlertBlueOK(GyUtils.S2T($"技能不存在: {skillId}"), null);
                return;
            }




            waitForSeconds = new WaitForSeconds(0.1f);
            StartCoroutine(AutoAttackMonster());



            // One producer per panel slot, 0..7, each running on its own interval.
            for (int index = 0; index <= 7; index++)
            {

                StartCoroutine(AutoAttackMonster_0(index));
            }
        }



        /// <summary>
        /// Consumer: one step per 0.1 s, repeated by starting a fresh coroutine at the end rather
        /// than by looping.
        /// </summary>
        private IEnumerator AutoAttackMonster()
        {

            yield return waitForSeconds;



            // Destroying the object runs OnDestroy, which stops the current attack.
            if (null == characterLoaderEx.gyCharacterLoader)
            {

                Destroy(gameObject);
                yield break;
            }


            if (null != GameObject.Find("/CashShopCanvas"))
            {

                Destroy(gameObject);
                yield break;
            }


            if (null != GameObject.Find("/AuctionShopCanvas"))
            {
                Destroy(gameObject);
                yield break;
            }




            // 取队列中的第一个技能, 队列为空时为 -1.
            skillId = skillList.Count > 0 ? skillList[0] : -1;

            // Empty queue: no attack this cycle, just reschedule.
            if (-1 == skillId)
            {

                StartCoroutine(AutoAttackMonster());
                yield break;
            }


            // 可能是 普通攻击 攻击, 或者  攻击 技能.

            // 普通攻击.
            if (0 == skillId)
            {

                // A skill left in use while the character is no longer attacking would block the
                // normal attack, so it is stopped first.
                if (null != characterLoaderEx.usingSkill && !characterLoaderEx.gyCharacterLoader.isAttacking)
                {

                    characterLoaderEx.StopAttack(true);
                }

                if (null == characterLoaderEx.usingSkill)
                {

                    // The entry is removed only when the motion could start; otherwise it stays at
                    // the head and is retried next cycle.
                    characterLoaderEx.PlayAttackMotion(0, 1);


                    // 能执行 攻击动作, 从队列中移除.
                    skillList.RemoveAt(0);
                }
            }
            // 使用 [技能]
            else
            {

                // A lingering normal attack is cleared before the skill is tried.
                if (null == characterLoaderEx.usingSkill && characterLoaderEx.gyCharacterLoader.isAttacking)
                {

                    characterLoaderEx.StopAttack(true);
                }


                characterLoaderEx.UseSkill(skillId);


                // The skill counts as started only if usingSkill now reports this id; otherwise it
                // stays at the head and is retried in 0.1 s.
                if (null != characterLoaderEx.usingSkill && skillId == characterLoaderEx.usingSkill.skillId)
                {


                    skillList.RemoveAt(0);
                }
            }



            characterLoaderEx.StopAttack(skillId, false);
            StartCoroutine(AutoAttackMonster());
        }




        /// <summary>
        /// Producer for one slot, e.g. with an interval of 1.5 it offers its skill id every 1.5 s.
        /// </summary>
        private IEnumerator AutoAttackMonster_0(int index)
        {

            yield return new WaitForSeconds(duringTimeList[index]);



            if (null == characterLoaderEx.gyCharacterLoader)
            {

                Destroy(gameObject);
                yield break;
            }


            if (null != GameObject.Find("/CashShopCanvas"))
            {

                Destroy(gameObject);
                yield break;
            }


            if (null != GameObject.Find("/AuctionShopCanvas"))
            {

                Destroy(gameObject);
                yield break;
            }




            // A slot set to -1 ends its producer for good, because it returns without restarting.
            int tmpSkillId = skillIdList[index];
            if (-1 == tmpSkillId)
            {

                yield break;
            }


            // Example: the queue is [0] and slot 2 holds 3, so the queue becomes [0,3]; offering 3
            // again while it is still queued changes nothing.
            if (tmpSkillId != skillId && false == skillList.Contains(tmpSkillId))
            {

                skillList.Add(tmpSkillId);
            }


            StartCoroutine(AutoAttackMonster_0(index));
        }






        /// <summary>
        /// Runs on Destroy from the coroutines or from the start/stop button, so a destroyed
        /// controller leaves no attack running.
        /// </summary>
        private void OnDestroy()
        {

            characterLoaderEx.StopAttack(skillId, false);
        }
    }
}
