using UnityEngine;

namespace PeltaRen
{
    /// <summary>On each dropped item of the map.</summary>
    public class DropDataBean : MonoBehaviour
    {
        /// <summary>Drop uid, sent back in pick-up and landing packets.</summary>
        public string unique;
        public int itemId;
        public short quantity;
    }
}
