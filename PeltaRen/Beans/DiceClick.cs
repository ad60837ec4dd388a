using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeltaRen
{
    /// <summary>The dice of the new-character panel: a press rolls new start stats into the sibling
    /// Text nodes "Strength", "Dexterity", "Intelligence" and "Luck" (each at least 4, together 23).</summary>
    public class DiceClick : MonoBehaviour, IPointerDownHandler
    {
        static readonly string[] StatNodes = { "Strength", "Dexterity", "Intelligence", "Luck" };
        const int MinStat = 4;
        const int TotalStats = 23;

        public void OnPointerDown(PointerEventData eventData)
        {
            int[] stats = { MinStat, MinStat, MinStat, MinStat };
            for (int left = TotalStats - MinStat * stats.Length; left > 0; left--)
            {
                stats[Random.Range(0, stats.Length)]++;
            }
            for (int i = 0; i < StatNodes.Length; i++)
            {
                Transform node = transform.parent != null ? transform.parent.Find(StatNodes[i]) : null;
                Text text = node != null ? node.GetComponent<Text>() : null;
                if (text != null) text.text = stats[i].ToString();
            }
        }
    }
}
