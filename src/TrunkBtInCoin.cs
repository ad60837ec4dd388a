/*
 * Prompts for an amount to deposit, prefilled with the player's current meso. If the text parses
 * as an int, it sends the amount with the server time; otherwise it shows an alert.
 */
using PeltaRen;

namespace HotFix_Project
{
    class TrunkBtInCoin : BaseButton
    {
        public override void OnClick()
        {
            CharacterBean characterBean = GyUtils.Instance.FindMyPlayerData();
            GyUtils.Instance.AlertBlueInput(GyUtils.S2T("保管多少?"), delegate (string input)
            {
                int num;
                // Text with non-digits or outside the int range fails to parse and sends nothing.
                if (int.TryParse(input, out num))
                {
                    DataOutputStream os = new DataOutputStream();
                    os.WriteShort(ChannelCommandConstants.TRUNK_IN_COIN);
                    os.WriteInt(num);
                    os.WriteLong(GyUtils.GetServerOnOpenTime());
                    WebSocketChannelClient.Send(os.ToByteArray());
                }
                else
                {
                    GyUtils.Instance.AlertBlueOK(GyUtils.S2T("只能是数字"));
                }
            }, null, characterBean.meso.ToString());
        }
    }
}
