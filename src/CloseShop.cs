/*
 * On a button press, clears the open NPC id, destroys the shop panel two levels above the button,
 * and sends the server a CLOSE_SHOP command.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using PeltaRen;

namespace HotFix_Project
{
    class CloseShop
    {
        PeltaRen.CloseShop gyCloseShop;

        public CloseShop(PeltaRen.CloseShop gyCloseShop)
        {
            this.gyCloseShop = gyCloseShop;
        }

        public void Start()
        {
            PeltaRen.ButtonEffect buttonEffect = gyCloseShop.GetComponent<PeltaRen.ButtonEffect>();
            buttonEffect.PointerDownAction += PointerDownAction;
        }

        private void PointerDownAction(PointerEventData eventData)
        {
            NpcHandler.openedNpcId = 0;
            // Relies on the button sitting exactly two transforms below the shop's root object; a
            // different nesting would destroy the wrong object.
            UnityEngine.Object.Destroy(this.gyCloseShop.transform.parent.parent.gameObject);

            DataOutputStream dataOutput = new DataOutputStream();
            dataOutput.WriteShort(ChannelCommandConstants.CLOSE_SHOP);
            WebSocketChannelClient.Send(dataOutput);
        }
    }
}
