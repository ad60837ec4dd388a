/*
 * Fame ranking panel. Start requests the current page, sets the title through GyUtils.S2T, swaps
 * the background when GyUtils.isTw is set, and wires the buttons; the exit button is shared with
 * the pass-time panel. The buttons change page before calling SendPage, and while totalPages is 0,
 * Next treats page 0 as the last page.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class RankFamePanel : MonoBehaviour
    {
        public int totalPages;
        public int page;

        void Start()
        {
            SendPage(page);
            transform.Find("Title").GetComponent<Text>().text = GyUtils.S2T("人气排行榜");
            if (GyUtils.isTw)
            {
                transform.Find("bg").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI_tw/UIWindow/AriantMatch.Result.13");
            }

            transform.Find("BtnPrev").gameObject.AddComponent<RankFameBtnPrev>().rankEventPassTimePanel = this;
            transform.Find("BtnNext").gameObject.AddComponent<RankFameBtnNext>().rankEventPassTimePanel = this;
            transform.Find("BtnExit").gameObject.AddComponent<RankEventPassTimeBtnExit>();
        }

        /// <summary>
        /// Writes the command and then the page as an int.
        /// </summary>
        public static void SendPage(int page)
        {
            DataOutputStream dataOutputStream = new DataOutputStream();
            dataOutputStream.WriteShort(ChannelCommandConstants.OPEN_RANK_FAME_PAGE);
            dataOutputStream.WriteInt(page);
            WebSocketChannelClient.Send(dataOutputStream);
        }
    }
}
