/*
 * Same paging window as the level ranking but sending OPEN_RANK_MESO_PAGE. Start requests the
 * stored page, sets the title and the isTw background, and attaches buttons that share this
 * panel's page and totalPages.
 */
using UnityEngine;
using UnityEngine.UI;
using PeltaRen;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    public class RankMesoPanel : MonoBehaviour
    {
        public int totalPages;
        public int page;

        void Start()
        {
            SendPage(page);

            transform.Find("Title").GetComponent<Text>().text = GyUtils.S2T("财富排行榜");
            if (GyUtils.isTw)
            {
                transform.Find("bg").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI_tw/UIWindow/AriantMatch.Result.13");
            }

            transform.Find("BtnPrev").gameObject.AddComponent<RankMesoBtnPrev>().rankEventPassTimePanel = this;
            transform.Find("BtnNext").gameObject.AddComponent<RankMesoBtnNext>().rankEventPassTimePanel = this;
            transform.Find("BtnExit").gameObject.AddComponent<RankEventPassTimeBtnExit>();
        }

        /// <summary>
        /// Static helper that writes the command short and the page int; both Start and the buttons
        /// use it.
        /// </summary>
        public static void SendPage(int page)
        {
            DataOutputStream outStream = new DataOutputStream();
            outStream.WriteShort(ChannelCommandConstants.OPEN_RANK_MESO_PAGE);
            outStream.WriteInt(page);
            WebSocketChannelClient.Send(outStream);
        }
    }
}
