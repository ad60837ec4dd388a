/*
 * Calls action when two presses on this object land less than 0.5 seconds apart, timed by
 * Time.realtimeSinceStartup.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

#pragma warning disable CS0109

namespace HotFix_Project
{
    public class DoubleClickListener : MonoBehaviour, IPointerDownHandler
    {
        public Action action;
        private float interval;
        private float firstClicked;
        private float secondClicked;

        void Start()
        {
            interval = 0.5f;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            secondClicked = Time.realtimeSinceStartup;
            // A fast press fires action without updating firstClicked, so every press within 0.5 s
            // of the first one fires again.
            if (secondClicked - firstClicked < interval)
            {
                action();
            }
            else
            {
                firstClicked = secondClicked;
            }
        }
    }
}
