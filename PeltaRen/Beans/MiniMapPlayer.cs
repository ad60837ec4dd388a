using UnityEngine;

namespace PeltaRen
{
    /// <summary>On each player dot of the minimap: the dot follows its player, and goes when the player goes.</summary>
    public class MiniMapPlayer : MonoBehaviour
    {
        public bool isMyPlayer;
        public string characterName;

        /// <summary>The player's node, and the minimap's origin and scale of the map it was made in.</summary>
        public RectTransform player;
        public Vector2 origin, scale;

        private void LateUpdate()
        {
            if (player == null)
            {
                Destroy(gameObject);
                return;
            }
            // map position (x - VIEW_CENTER.x, -(y + VIEW_CENTER.y) inverted) on the minimap, as portals and NPCs are placed
            Vector2 p = player.anchoredPosition;
            ((RectTransform)transform).anchoredPosition = -origin + new Vector2((p.x - GlobalConstants.VIEW_CENTER.x) * scale.x, (p.y + GlobalConstants.VIEW_CENTER.y) * scale.y);
        }
    }
}
