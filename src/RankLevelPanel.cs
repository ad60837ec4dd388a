/*
 * Level ranking window without a job filter. Start requests the page held in page, sets the title
 * and switches the background for isTw. It then hands itself to the prev and next buttons, which
 * change page and read totalPages.
 */
using UnityEngine;
using UnityEngine.UI;
using PeltaRen;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    public class RankLevelPanel : MonoBehaviour
    {
        public int totalPages;
        public int page;

        void Start()
        {
            SendPage(page);

            transform.Find("Title").GetComponent<Text>().text = GyUtils.S2T("等级排行榜");
            if (GyUtils.isTw)
            {
                transform.Find("bg").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI_tw/UIWindow/AriantMatch.Result.13");
            }

            transform.Find("BtnPrev").gameObject.AddComponent<RankLevelBtnPrev>().rankLevelPanel = this;
            transform.Find("BtnNext").gameObject.AddComponent<RankLevelBtnNext>().rankLevelPanel = this;
            transform.Find("BtnExit").gameObject.AddComponent<RankEventPassTimeBtnExit>();
        }

        /// <summary>
        /// The message is the command short followed by the page int.
        /// </summary>
        public static void SendPage(int page)
        {
            DataOutputStream outStream = new DataOutputStream();
            outStream.WriteShort(ChannelCommandConstants.OPEN_RANK_LEVEL_PAGE);
            outStream.WriteInt(page);
            WebSocketChannelClient.Send(outStream);
        }
    }
}
