/*
 * On press, starts the fade-in and only in its callback sends the enter-cash-shop command with the
 * server time; the class summary names the reply's handler.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    /// <summary>
    /// 打开商城 (替换 PeltaRen.OpenCashShop), 回复 123 由 CashShopHandler.EnterCashShop 处理
    /// </summary>
    class OpenCashShop : MonoBehaviour, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            GyUtils.Instance.FadeIn(() =>
            {
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.ENTER_CASH_SHOP);
                dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            });
        }
    }
}
