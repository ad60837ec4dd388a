/*
 * One row of the teleport list. It looks up its map name by id and, when pressed, becomes the
 * single static selection, clearing the previous row's highlight and highlighting itself.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    class TeleportItem : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// Shared by all rows and read by the delete and move buttons.
        /// </summary>
        public static TeleportItem selected;

        public string uid;
        public int mapId;
        public Text mapName;

        void Start()
        {
            mapName = transform.Find("MapName").GetComponent<Text>();
            GyUtils.Instance.GetMapNameById(mapId, delegate (string n)
            {
                // The name lookup may answer after the row is gone; the null check skips the
                // update then.
                if (null != mapName)
                {
                    mapName.text = n;
                }
            });
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (null != selected)
            {
                selected.GetComponent<Image>().color = Color.clear;
            }
            selected = this;
            selected.GetComponent<Image>().color = Color.white;
        }
    }
}
