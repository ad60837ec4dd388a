/*
 * Wraps a PeltaRen.CloseNpc component so that pressing its button clears the open NPC id and
 * destroys the panel that component names.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    class CloseNpc
    {
        PeltaRen.CloseNpc gyCloseNpc;

        public CloseNpc(PeltaRen.CloseNpc gyCloseNpc)
        {
            this.gyCloseNpc = gyCloseNpc;
        }

        public void Start()
        {
            PeltaRen.ButtonEffect buttonEffect = gyCloseNpc.GetComponent<PeltaRen.ButtonEffect>();
            // Start must run before presses are handled, and each call adds another subscription,
            // so calling it twice runs the handler twice per press.
            buttonEffect.PointerDownAction += PointerDownAction;
        }

        private void PointerDownAction(PointerEventData eventData)
        {
            NpcHandler.openedNpcId = 0;
            UnityEngine.Object.Destroy(this.gyCloseNpc.needClosePanel);
        }
    }
}
