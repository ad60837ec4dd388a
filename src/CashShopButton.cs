/*
 * Holds the cash-shop buttons. A shared base links each Unity Button's click to an abstract
 * OnClick and adds hover and click sound components. Most subclasses build a command packet with
 * DataOutputStream and send it through WebSocketChannelClient, usually from the callback of a
 * confirm dialog. Exit sends from a fade-in callback, and charge only shows an alert. The two
 * avatar buttons work on the try-on slots of the cash-shop character loader. The six expansion
 * buttons differ only in their prompt text and in the byte that selects a window.
 */
namespace HotFix_Project
{
    using System.Collections.Generic;
    using UnityEngine.EventSystems;

    /// <summary>
    /// The GameObject needs a Button component, since the listener is added to whatever
    /// GetComponent returns. A subclass that overrides Start must call base.Start, or OnClick is
    /// never registered.
    /// </summary>
    public abstract class BaseButton : UnityEngine.MonoBehaviour
    {
        public UnityEngine.UI.Button button;

        public abstract void OnClick();

        protected virtual void Start()
        {
            button = GetComponent<UnityEngine.UI.Button>();
            button.onClick.AddListener(OnClick);
            var gameObject = this.gameObject;
            // AddComponent adds a new instance on every call, so a prefab that already carries
            // these components ends up with two of each.
            gameObject.AddComponent<PlayAudioWhenMouseOver>();
            gameObject.AddComponent<PlayAudioWhenMouseClick>();
        }
    }

    class CashShopButtonExit : BaseButton
    {
        public override void OnClick()
        {
            // The exit command is built and sent inside the fade-in callback, so nothing goes out
            // until GyUtils.FadeIn invokes it.
            GyUtils.Instance.FadeIn(() =>
            {
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.EXIT_CASH_SHOP);
                dataOutputStream.WriteLong(GyUtils.GetServerOnOpenTime());
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            });
        }
    }

    public class CashShopButtonCharge : BaseButton
    {
        public override void OnClick()
        {
            // Only shows an alert; no packet is built or sent.
            GyUtils.Instance.AlertBlueOK(GyUtils.S2T("暂时关闭充值入口"));
        }
    }

    /// <summary>
    /// Resets the preview by nulling every try-on slot and redrawing with ReloadAll; nothing is
    /// sent to the server. It returns quietly when no cash-shop character loader is found.
    /// </summary>
    class CashShopButtonDefaultAvatar : BaseButton
    {
        public override void OnClick()
        {
            CharacterLoader characterLoader = GyUtils.FindCashShopCharacterLoader();
            if (null == characterLoader)
            {
                return;
            }
            // These are the same eleven slots that CashShopButtonBuyAvatar gathers, so clearing
            // them here also empties any later purchase.
            characterLoader.tryOnCashAccessoryFrontlet = null;
            characterLoader.tryOnCashAccessoryEye = null;
            characterLoader.tryOnCashAccessoryEar = null;
            characterLoader.tryOnCashCap          = null;
            characterLoader.tryOnCashLongcoat     = null;
            characterLoader.tryOnCashCoat         = null;
            characterLoader.tryOnCashPants        = null;
            characterLoader.tryOnCashShoes        = null;
            characterLoader.tryOnCashGlove        = null;
            characterLoader.tryOnCashCape         = null;
            characterLoader.tryOnCashWeapon       = null;
            
            characterLoader.ReloadAll();
        }
    }

    /// <summary>
    /// Buys everything currently tried on. It collects the non-null try-on slots in a fixed order,
    /// writes each sn into a purchase packet, and builds a confirm message that lists each item
    /// with its price and the total.
    /// </summary>
    class CashShopButtonBuyAvatar : BaseButton
    {
        public override void OnClick()
        {
            var cashShopCharacterLoader = GyUtils.FindCashShopCharacterLoader();
            if (null == cashShopCharacterLoader)
            {
                return;
            }
            List<CashShopItemBean> tryOnCashShopItemBeans = new List<CashShopItemBean>();
            var tempBean = cashShopCharacterLoader.tryOnCashAccessoryFrontlet;
            if (null != tempBean)
            {
                tryOnCashShopItemBeans.Add(tempBean);
            }
            tempBean = cashShopCharacterLoader.tryOnCashAccessoryEye;
            if (null != tempBean)
            {
                tryOnCashShopItemBeans.Add(tempBean);
            }
            tempBean = cashShopCharacterLoader.tryOnCashAccessoryEar;
            if (null != tempBean)
            {
                tryOnCashShopItemBeans.Add(tempBean);
            }
            tempBean = cashShopCharacterLoader.tryOnCashCap;
            if (null != tempBean)
            {
                tryOnCashShopItemBeans.Add(tempBean);
            }
            tempBean = cashShopCharacterLoader.tryOnCashLongcoat;
            if (null != tempBean)
            {
                tryOnCashShopItemBeans.Add(tempBean);
            }
            tempBean = cashShopCharacterLoader.tryOnCashCoat;
            if (null != tempBean)
            {
                tryOnCashShopItemBeans.Add(tempBean);
            }
            tempBean = cashShopCharacterLoader.tryOnCashPants;
            if (null != tempBean)
            {
                tryOnCashShopItemBeans.Add(tempBean);
            }
            tempBean = cashShopCharacterLoader.tryOnCashShoes;
            if (null != tempBean)
            {
                tryOnCashShopItemBeans.Add(tempBean);
            }
            tempBean = cashShopCharacterLoader.tryOnCashGlove;
            if (null != tempBean)
            {
                tryOnCashShopItemBeans.Add(tempBean);
            }
            tempBean = cashShopCharacterLoader.tryOnCashCape;
            if (null != tempBean)
            {
                tryOnCashShopItemBeans.Add(tempBean);
            }
            tempBean = cashShopCharacterLoader.tryOnCashWeapon;
            if (null != tempBean)
            {
                tryOnCashShopItemBeans.Add(tempBean);
            }
            string content = "";
            int costNum = 0;
            // The packet is fully built before the dialog opens, and the confirm callback only
            // sends it. The layout is: command, server open time, the voucher flag from
            // CashShopCanvas, the item count as a short, then one int sn per item in slot order.
            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.CASH_SHOP_ITEM_BUY);
            dos.WriteLong(GyUtils.GetServerOnOpenTime());
            dos.WriteBool(CashShopCanvas.isUseVoucherPoint);
            // With nothing tried on, the list is empty, the count written is 0, and the message
            // shows only a total of 0.
            dos.WriteShort(tryOnCashShopItemBeans.Count);
            foreach (var cashShopItemBean in tryOnCashShopItemBeans)
            {
                dos.WriteInt(cashShopItemBean.sn);
                // Worked example: a cap priced 100 and shoes priced 50 write two sns in that order
                // and give a costNum of 150.
                costNum += cashShopItemBean.price;
                content += $"#t{cashShopItemBean.itemId}# #g{cashShopItemBean.price}#k{(GyUtils.isTw?"点数":"点券")}\n";
            }
            content += $"总共 #g{costNum}#k{(GyUtils.isTw?"点数":"点券")}\n";
            content += "确定购买?";
            // S2T is applied once to the whole assembled message, with the #t, #g and #k markup
            // already in place.
            content = GyUtils.S2T(content);
            GyUtils.Instance.AlertBlueConfirm(content, yes =>
            {
                WebSocketChannelClient.Send(dos.ToByteArray());
            });
        }
    }

    /// <summary>
    /// All six expansion buttons send the same command; the single byte after it selects the
    /// window. This class sends 0, and ExEquip, ExConsume, ExInstall, ExEtc and ExPet send 1 to 5
    /// in that order.
    /// </summary>
    class CashShopButtonExTrunk : BaseButton
    {
        public override void OnClick()
        {
            // The cost of 600 appears only in the prompt text. The packet carries no amount, just
            // the selector byte.
            GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T("需消耗[600]"+(GyUtils.isTw?"点数":"点券")+", 是否进行仓库扩充?"), confirmAdd =>
            {
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.INVENTORY_EXPANSION);
                dataOutputStream.WriteByte(0);
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            });
        }
    }
    
    class CashShopButtonExEquip : BaseButton
    {
        public override void OnClick()
        {
            GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T("需消耗[600]" + (GyUtils.isTw ? "点数" : "点券") + ", 是否进行装备窗扩充?"), yes =>
            {
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.INVENTORY_EXPANSION);
                dataOutputStream.WriteByte(1);
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            });
        }
    }

    class CashShopButtonExConsume : BaseButton
    {
        public override void OnClick()
        {
            GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T("需消耗[600]" + (GyUtils.isTw ? "点数" : "点券") + ", 是否进行消耗窗扩充?"), yes =>
            {
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.INVENTORY_EXPANSION);
                dataOutputStream.WriteByte(2);
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            });
        }
    }

    class CashShopButtonExInstall : BaseButton
    {
        public override void OnClick()
        {
            GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T("需消耗[600]" + (GyUtils.isTw ? "点数" : "点券") + ", 是否进行设置窗扩充?"), yes =>
            {
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.INVENTORY_EXPANSION);
                dataOutputStream.WriteByte(3);
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            });
        }
    }

    class CashShopButtonExEtc : BaseButton
    {
        public override void OnClick()
        {
            GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T("需消耗[600]" + (GyUtils.isTw ? "点数" : "点券") + ", 是否进行其他窗扩充?"), yes =>
            {
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.INVENTORY_EXPANSION);
                dataOutputStream.WriteByte(4);
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            });
        }
    }

    class CashShopButtonExPet : BaseButton
    {
        public override void OnClick()
        {
            // Unlike the other expansion prompts, this text also switches the window name on
            // GyUtils.isTw, besides the currency word.
            GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T("需消耗[600]" + (GyUtils.isTw ? "点数" : "点券") + ", 是否进行" + (GyUtils.isTw?"特殊":"宠物") + "窗扩充?"), yes =>
            {
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.INVENTORY_EXPANSION);
                dataOutputStream.WriteByte(5);
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            });
        }
    }

    class CashShopButtonRebate : BaseButton
    {
        public override void OnClick()
        {
            // The rebate request carries only the command, with no item, time or voucher field.
            // The prompt switches its currency wording on GyUtils.isTw in two places.
            GyUtils.Instance.AlertBlueConfirm(GyUtils.S2T("商品换购将返还最低价格#r30%#k的" + (GyUtils.isTw ? "点数" : "点券") + "#r(部分有问题的商品可能换购后获得0" +
                                               (GyUtils.isTw ? "点数" : "点券") + ")#k, 确定进行换购吗?"), 
                yes =>
            {
                DataOutputStream dataOutputStream = new DataOutputStream();
                dataOutputStream.WriteShort(ChannelCommandConstants.CASH_SHOP_REBATE);
                WebSocketChannelClient.Send(dataOutputStream.ToByteArray());
            });
        }
    }
}
