/*
 * At start, attaches the left and right page-button components to the first and second child
 * objects and gives each a reference to this page, so that child order is required.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class CharSelectPage : MonoBehaviour
    {
        public int page;

        private void Start()
        {
            this.transform.GetChild(0).gameObject.AddComponent<CharSelectPageLeftBtn>().charSelectPage = this;
            this.transform.GetChild(1).gameObject.AddComponent<CharSelectPageRightBtn>().charSelectPage = this;
        }
    }
}
