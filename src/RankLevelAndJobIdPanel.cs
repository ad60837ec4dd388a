/*
 * Ranking window for one job id. On start it requests the current page and titles itself from the
 * job name. On isTw clients it swaps the background. It attaches paging and exit handlers that
 * point back at this panel, so they share its page and jobId.
 */
using UnityEngine;
using UnityEngine.UI;
using PeltaRen;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    public class RankLevelAndJobIdPanel : MonoBehaviour
    {
        public int totalPages;
        public int page;
        public int jobId;

        void Start()
        {
            SendPage(page, jobId);

            string jobName = GyUtils.GetCharacterJobName(jobId);
            transform.Find("Title").GetComponent<Text>().text = GyUtils.S2T(jobName + "等级排行榜");
            if (GyUtils.isTw)
            {
                transform.Find("bg").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI_tw/UIWindow/AriantMatch.Result.13");
            }

            transform.Find("BtnPrev").gameObject.AddComponent<RankLevelAndJobIdBtnPrev>().rankEventPassTimePanel = this;
            transform.Find("BtnNext").gameObject.AddComponent<RankLevelAndJobIdBtnNext>().rankEventPassTimePanel = this;
            transform.Find("BtnExit").gameObject.AddComponent<RankEventPassTimeBtnExit>();
        }

        /// <summary>
        /// Static so the paging buttons can resend without a panel instance; the message is the
        /// command short, the page int and the jobId int.
        /// </summary>
        public static void SendPage(int page, int jobId)
        {
            DataOutputStream outStream = new DataOutputStream();
            outStream.WriteShort(ChannelCommandConstants.OPEN_RANK_LEVEL_AND_JOB_ID_PAGE);
            outStream.WriteInt(page);
            outStream.WriteInt(jobId);
            WebSocketChannelClient.Send(outStream);
        }
    }
}
