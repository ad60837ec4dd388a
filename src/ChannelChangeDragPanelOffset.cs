/*
 * Waits 0.3 seconds, copies the size and position of the sibling rect bg/t onto this one, then
 * removes the component, so the match happens only once.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using ChineseConverter;
using PeltaRen;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

namespace HotFix_Project
{
    public class ChannelChangeDragPanelOffset : MonoBehaviour
    {
        RectTransform rt;
        RectTransform t;
        void Start()
        {
            rt = transform as RectTransform;
            t = transform.parent.Find("bg/t") as RectTransform;
            StartCoroutine(Offset());
        }

        IEnumerator Offset()
        {
            yield return new WaitForSeconds(0.3f);
            rt.sizeDelta = t.sizeDelta;
            // position is in world space, so this rect lands on t even though their parents
            // differ.
            rt.position = t.position;
            Destroy(this);
        }
    }
}
