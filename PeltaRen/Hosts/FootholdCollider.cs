/*
 * Routes a foothold collider's Start and 2D physics callbacks to the hot-fix object made in Awake.
 * The message methods must exist here for Unity to deliver those events.
 */
using UnityEngine;

namespace PeltaRen
{
    /// <summary>The collider node of a foothold; hosts HotFix_Project.FootholdCollider (player layering, drop landing).</summary>
    public class FootholdCollider : MonoBehaviour
    {
        public object hotFixEx;
        public BoxCollider2D fhCollider;
        public Foothold foothold;

        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project.FootholdCollider", this);
        }

        private void Start()
        {
            HotFix.Call(hotFixEx, "Start");
        }

        /// <summary>
        /// Passes the Collision2D on unchanged.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D other)
        {
            HotFix.Call(hotFixEx, "OnCollisionEnter2D", other);
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            HotFix.Call(hotFixEx, "OnTriggerExit2D", other);
        }
    }
}
