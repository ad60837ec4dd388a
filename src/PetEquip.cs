using UnityEngine;
using PeltaRen;

namespace HotFix_Project
{
    public class PetEquip : MonoBehaviour
    {
        /// <summary>
        /// Public so it can be set in the Inspector or by other scripts.
        /// </summary>
        public int equipId;
        // Start is called before the first frame update
        void Start()
        {
            
        }
    }
}
