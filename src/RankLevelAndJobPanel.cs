/*
 * Ranking window for a job type, set up like the job-id panel but keyed by a signed-byte
 * jobTypeId. Start requests the current page and builds the title from a fixed name per type. It
 * switches the background on isTw clients and gives the paging buttons a reference to this panel.
 */
using UnityEngine;
using UnityEngine.UI;
using PeltaRen;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    public class RankLevelAndJobPanel : MonoBehaviour
    {
        public int totalPages;
        public int page;
        public sbyte jobTypeId;

        void Start()
        {
            SendPage(page, jobTypeId);

            // This is the default name; any jobTypeId outside 1 to 4, including 0, keeps it.
            string jobTypeName = "新手";
            switch (jobTypeId)
            {
                case 1:
                    jobTypeName = "战士";
                    break;
                case 2:
                    jobTypeName = "魔法师";
                    break;
                case 3:
                    jobTypeName = "弓箭手";
                    break;
                case 4:
                    jobTypeName = "飞侠";
                    break;
            }

            transform.Find("Title").GetComponent<Text>().text = GyUtils.S2T(jobTypeName + "等级排行榜");
            if (GyUtils.isTw)
            {
                transform.Find("bg").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI_tw/UIWindow/AriantMatch.Result.13");
            }

            transform.Find("BtnPrev").gameObject.AddComponent<RankLevelAndJobBtnPrev>().rankEventPassTimePanel = this;
            transform.Find("BtnNext").gameObject.AddComponent<RankLevelAndJobBtnNext>().rankEventPassTimePanel = this;
            transform.Find("BtnExit").gameObject.AddComponent<RankEventPassTimeBtnExit>();
        }

        /// <summary>
        /// Wire layout is the command short, the page int, then jobTypeId written as a signed byte
        /// rather than an int.
        /// </summary>
        public static void SendPage(int page, sbyte jobTypeId)
        {
            DataOutputStream outStream = new DataOutputStream();
            outStream.WriteShort(ChannelCommandConstants.OPEN_RANK_LEVEL_AND_JOB_PAGE);
            outStream.WriteInt(page);
            outStream.WriteSByte(jobTypeId);
            WebSocketChannelClient.Send(outStream);
        }
    }
}
