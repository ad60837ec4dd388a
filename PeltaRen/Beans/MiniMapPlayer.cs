using UnityEngine;

namespace PeltaRen
{
    /// <summary>On each player dot of the minimap.</summary>
    public class MiniMapPlayer : MonoBehaviour
    {
        public bool isMyPlayer;
        public string characterName;
    }
}
