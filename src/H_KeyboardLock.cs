/*
 * Static flag set true when a KeyboardLock starts and false when one is destroyed.
 */
using UnityEngine;

namespace HotFix_Project
{
    public class KeyboardLock : MonoBehaviour
    {
        public static bool isLock = false;

        private void Start()
        {
            isLock = true;
        }

        private void OnDestroy()
        {
            isLock = false;
        }
    }
}
