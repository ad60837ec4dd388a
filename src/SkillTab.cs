/*
 * A tab of a skill window whose object name, "0" to "4", selects one of five scroll views and the
 * skill book shown above them. Start looks up the views under the grandparent and fills the book
 * only for tab "0". A press swaps the Selected and Normal children of the old and new tab and
 * records the page in a static shared by every tab. It then plays a sound, shows the matching view
 * and refreshes the book from that view's first skill item.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class SkillTab : MonoBehaviour, IPointerDownHandler
    {
        #region 公开接口属性
        /// <summary>
        /// Static, so all tabs read and write one page name; it must equal a sibling tab's name,
        /// since OnPointerDown finds the old tab by it.
        /// </summary>
        public static string CurrentPage {
            get {
                return currentPage;
            }
            set {
                currentPage = value;
            }
        }
        public GameObject ScrollView_0;
        public GameObject ScrollView_1;
        public GameObject ScrollView_2;
        public GameObject ScrollView_3;
        public GameObject ScrollView_4;
        #endregion 公开接口属性

        #region 局部变量
        private Transform thisTransform = null;
        /// <summary>
        /// Starts at "0" to match the tab that Start initializes, and is not reset when tabs are
        /// recreated.
        /// </summary>
        private static string currentPage = "0";
        #endregion 局部变量

        void Start()
        {
            thisTransform = transform;

            ScrollView_0 = thisTransform.parent.parent.Find("ScrollView_0").gameObject;
            ScrollView_1 = thisTransform.parent.parent.Find("ScrollView_1").gameObject;
            ScrollView_2 = thisTransform.parent.parent.Find("ScrollView_2").gameObject;
            ScrollView_3 = thisTransform.parent.parent.Find("ScrollView_3").gameObject;
            ScrollView_4 = thisTransform.parent.parent.Find("ScrollView_4").gameObject;

            //初始化技能书和技能书名称
            if ("0" == name)
            {
                ChangeSkillBookAndBookName(ScrollView_0);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Pressing the already selected tab does nothing, so no sound plays and the book is
            // not reloaded.
            if (name == CurrentPage) { return; }

            string currentPageName=CurrentPage;
            // The previous tab is found by name among this tab's siblings, so its highlight is
            // turned off before CurrentPage is overwritten below.
            thisTransform.parent.Find(currentPageName).Find("Selected").gameObject.SetActive(false);
            thisTransform.parent.Find(currentPageName).Find("Normal").gameObject.SetActive(true);
            thisTransform.Find("Selected").gameObject.SetActive(true);
            thisTransform.Find("Normal").gameObject.SetActive(false);

            CurrentPage = name;

            GyUtils.Instance.PlayResourceAudio("UI/Tab");

            // A name outside "0" to "4" matches no case: the highlight and CurrentPage still
            // change, but no view is shown or hidden.
            switch (name)
            {
                case "0":
                    ScrollView_0.SetActive(true); ScrollView_1.SetActive(false); ScrollView_2.SetActive(false); ScrollView_3.SetActive(false); ScrollView_4.SetActive(false);
                    ChangeSkillBookAndBookName(ScrollView_0);
                    break;
                case "1":
                    ScrollView_0.SetActive(false); ScrollView_1.SetActive(true); ScrollView_2.SetActive(false); ScrollView_3.SetActive(false); ScrollView_4.SetActive(false);
                    ChangeSkillBookAndBookName(ScrollView_1);
                    break;
                case "2":
                    ScrollView_0.SetActive(false); ScrollView_1.SetActive(false); ScrollView_2.SetActive(true); ScrollView_3.SetActive(false); ScrollView_4.SetActive(false);
                    ChangeSkillBookAndBookName(ScrollView_2);
                    break;
                case "3":
                    ScrollView_0.SetActive(false); ScrollView_1.SetActive(false); ScrollView_2.SetActive(false); ScrollView_3.SetActive(true); ScrollView_4.SetActive(false);
                    ChangeSkillBookAndBookName(ScrollView_3);
                    break;
                case "4":
                    ScrollView_0.SetActive(false); ScrollView_1.SetActive(false); ScrollView_2.SetActive(false); ScrollView_3.SetActive(false); ScrollView_4.SetActive(true);
                    ChangeSkillBookAndBookName(ScrollView_4);
                    break;
            }
        }

        private void ChangeSkillBookAndBookName(GameObject scrollView)
        {
            // Clears the icon and name first, so a view with no skills leaves the book empty
            // instead of showing the previous tab's book.
            thisTransform.parent.parent.Find("Book/BookIcon").GetComponent<Image>().sprite = null;
            thisTransform.parent.parent.Find("Book/BookName").GetComponent<Text>().text = "";
            Transform content = scrollView.transform.GetChild(0).GetChild(0);
            if (0 == content.childCount) { return; }
            // The job id is the first skill's id divided by 10000, the same folder number
            // SkillItem uses; for id 2030001 it is 203, giving "/Skill/203/info.icon.png".
            int jobId = content.GetChild(0).GetComponent<PeltaRen.SkillItem>().skillId / 10000;

            GyUtils.Instance.GetImage(string.Format("/Skill/{0:D3}/info.icon.png", jobId), (sprite) => {
                // Unity's object comparison makes a destroyed scroll view count as false, so a
                // late callback exits; the book node is also looked up again at that point.
                if (false == scrollView) { return; }
                Transform bookIconNode = thisTransform.parent.parent.Find("Book/BookIcon");
                if (null == bookIconNode) { return; }
                Image gyBookIconImage = bookIconNode.GetComponent<Image>();
                gyBookIconImage.sprite = sprite;
                gyBookIconImage.SetNativeSize();
            });
            GyUtils.Instance.GetSkillBookNameByJobId(jobId, (bookName) => {
                if (false == scrollView) { return; }
                Transform bookNameNode = thisTransform.parent.parent.Find("Book/BookName");
                if (null == bookNameNode) { return; }
                bookNameNode.GetComponent<Text>().text = bookName;
            });
        }
    }
}
