/*
 * Shows its child Image while a 2D collider is inside this object's trigger and hides it when one
 * leaves, fetching the Image again on entry if Start did not find it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    class Trigger : MonoBehaviour
    {
        private Image image;

        private void Start()
        {
            image = this.GetComponentInChildren<Image>();
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (null == this.image)
            {
                this.image = this.GetComponentInChildren<Image>();
            }
            this.image.enabled = true;
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            this.image.enabled = false;
        }


    }

}
