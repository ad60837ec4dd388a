using UnityEngine;

namespace PeltaRen
{
    /// <summary>Close button of the NPC shop (with a ButtonEffect); hosts HotFix_Project.CloseShop.</summary>
    public class CloseShop : MonoBehaviour
    {
        public object hotFixEx;

        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project.CloseShop", this);
        }

        private void Start()
        {
            HotFix.Call(hotFixEx, "Start");
        }
    }
}
