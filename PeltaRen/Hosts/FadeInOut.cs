using System;
using UnityEngine;
using UnityEngine.UI;

namespace PeltaRen
{
    /// <summary>The full-screen fade; hosts HotFix_Project.FadeInOut (fade to black on Start, FadeOut when the map is ready).</summary>
    public class FadeInOut : MonoBehaviour
    {
        /// <summary>True once the screen is visible again.</summary>
        public static bool IsFadeOut = true;

        public object hotFixEx;
        public Image image;
        public float fadeInTime;
        /// <summary>Invoked when the screen is black.</summary>
        public Action fadeInCompleted;
        /// <summary>Destroyed at the end of the fade-out.</summary>
        public GameObject parent;

        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project.FadeInOut", this);
        }

        private void Start()
        {
            HotFix.Call(hotFixEx, "Start");
        }
    }
}
