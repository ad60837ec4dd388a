/*
 * Holds a ShowItemDetail reference for the item detail panel.
 */
using UnityEngine;

namespace HotFix_Project
{
    public class ItemDetailPanel : MonoBehaviour
    {
        public ShowItemDetail showItemDetail;
    }
}
