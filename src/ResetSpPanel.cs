/*
 * Runs a three-step skill-point reset dialog: step 1 lists the player's skills to pick one to
 * lower, step 2 lists them again to pick one to raise, and step 3 previews the pair and sends a
 * use-item request. ResetSpPanel.Start fills step 1 with copies of the main skill panel's skill
 * items and turns each copy's level-up button into a ResetSpPanelDownBtn. That button stores
 * levelDown and fills step 2 with ResetSpPanelUpBtn copies. That button stores levelUp, fills step
 * 3 and attaches ResetSpPanelSubmitBtn. Tab switching keeps the selected page in a static shared
 * by every ResetSpPanelSkillTab, so it is reset before each step's tabs are used.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project {
    /// <summary>
    /// Root of the dialog; the button components below hold a reference to it and use it to share
    /// the chosen skills and to find the step panels by child name.
    /// </summary>
    class ResetSpPanel : MonoBehaviour {
        /// <summary>
        /// Together with position, looks up the inventory item on submit; Start also uses it to
        /// decide how many tabs are usable.
        /// </summary>
        public int itemId;
        public short position;

        /// <summary>
        /// Set by ResetSpPanelDownBtn and ResetSpPanelUpBtn; the submit button reads both, so it
        /// needs both to be set first.
        /// </summary>
        public PeltaRen.SkillItem levelDown;
        public PeltaRen.SkillItem levelUp;

        void Start() {
            var step1Panel = this.transform.Find("Step1Panel");
            var step2Panel = this.transform.Find("Step2Panel");
            var step3Panel = this.transform.Find("Step3Panel");
            // The page is static and may still hold a tab name from an earlier dialog; without
            // this reset, OnPointerDown would deselect the wrong tab or ignore clicks on that tab.
            ResetSpPanelSkillTab.ResetCurrentPage();
            // On this flag, each step's background sprite is loaded from the UI_tw resource folder
            // instead of the prefab's own.
            if (GyUtils.isTw) {
                step1Panel.Find("Background").GetComponent<UnityEngine.UI.Image>().sprite = Resources.Load<Sprite>("UI_tw/UIWindow/Reset.SP.backgrnd");
                step2Panel.Find("Background").GetComponent<UnityEngine.UI.Image>().sprite = Resources.Load<Sprite>("UI_tw/UIWindow/Reset.SP.backgrnd2");
                step3Panel.Find("Background").GetComponent<UnityEngine.UI.Image>().sprite = Resources.Load<Sprite>("UI_tw/UIWindow/Reset.SP.backgrnd3");
            }
            // Each tab GameObject must be named "1" to "4", because ResetSpPanelSkillTab uses its
            // name as the page key.
            step1Panel.Find("Tab/1").gameObject.AddComponent<ResetSpPanelSkillTab>();
            step1Panel.Find("Tab/2").gameObject.AddComponent<ResetSpPanelSkillTab>();
            step1Panel.Find("Tab/3").gameObject.AddComponent<ResetSpPanelSkillTab>();
            step1Panel.Find("Tab/4").gameObject.AddComponent<ResetSpPanelSkillTab>();
            step2Panel.Find("Tab/1").gameObject.AddComponent<ResetSpPanelSkillTab>();
            step2Panel.Find("Tab/2").gameObject.AddComponent<ResetSpPanelSkillTab>();
            step2Panel.Find("Tab/3").gameObject.AddComponent<ResetSpPanelSkillTab>();
            step2Panel.Find("Tab/4").gameObject.AddComponent<ResetSpPanelSkillTab>();
            // The item id sets how many tabs stay active: 5050001 leaves tab 1, 5050002 tabs 1–2,
            // 5050003 tabs 1–3; 5050004, and any id without a case, keeps all four.
            switch (this.itemId) {
                case 5050001:
                    step1Panel.Find("Tab/2").gameObject.SetActive(false);
                    step1Panel.Find("Tab/3").gameObject.SetActive(false);
                    step1Panel.Find("Tab/4").gameObject.SetActive(false);
                    step2Panel.Find("Tab/2").gameObject.SetActive(false);
                    step2Panel.Find("Tab/3").gameObject.SetActive(false);
                    step2Panel.Find("Tab/4").gameObject.SetActive(false);
                    break;
                case 5050002:
                    step1Panel.Find("Tab/3").gameObject.SetActive(false);
                    step1Panel.Find("Tab/4").gameObject.SetActive(false);
                    step2Panel.Find("Tab/3").gameObject.SetActive(false);
                    step2Panel.Find("Tab/4").gameObject.SetActive(false);
                    break;
                case 5050003:
                    step1Panel.Find("Tab/4").gameObject.SetActive(false);
                    step2Panel.Find("Tab/4").gameObject.SetActive(false);
                    break;
                case 5050004:
                    break;
            }
            // Index 0 of the returned contents is skipped, and content n is copied into
            // ScrollView_n, so each step panel needs a ScrollView_ child for every index from 1 to
            // Length − 1, or Find returns null and this throws.
            var mainPlayerContents = GyUtils.FindSkillPanelScrollViewContents();
            for (var n = 1; n < mainPlayerContents.Length; n++) {
                var scrollViewContent = step1Panel.Find(string.Format("ScrollView_{0}", n)).GetComponent<UnityEngine.UI.ScrollRect>().content;

                // Passing true includes inactive items, so skills on hidden pages are copied as
                // well.
                foreach (var si in mainPlayerContents[n].GetComponentsInChildren<PeltaRen.SkillItem>(true)) {
                    var ne = GyUtils.Instance.InstantiateGameObject("Assets/Resources/Prefabs/Skill/SkillItem.prefab", scrollViewContent.gameObject);
                    var newSkillItem = ne.GetComponent<PeltaRen.SkillItem>();
                    // Only id and level are copied into the new item; anything else it shows comes
                    // from the prefab.
                    newSkillItem.skillId = si.skillId;
                    newSkillItem.skillLevel = si.skillLevel;
                    // ResetSpPanelDownBtn removes the copy's PeltaRen.SkillLevelUp in its Start
                    // and rebinds the button, so pressing it selects the skill instead of
                    // levelling it up.
                    ne.GetComponentInChildren<PeltaRen.SkillLevelUp>().gameObject.AddComponent<ResetSpPanelDownBtn>().resetSpPanel = this;
                }
            }
        }
    }

    /// <summary>
    /// The step 1 button: picking a skill records it as levelDown, hides step 1 and builds step 2.
    /// </summary>
    class ResetSpPanelDownBtn : MonoBehaviour {
        public ResetSpPanel resetSpPanel;

        void Start() {
            var btDown = gameObject;
            // Removing the level-up component leaves the ButtonEffect in place, and the button's
            // press action is rebound below.
            Destroy(btDown.GetComponent<PeltaRen.SkillLevelUp>());
            // The new name is also the file name of the button image loaded next.
            name = "Reset.Common.BtDown.normal.0";
            GyUtils.Instance.GetImage(string.Format("/UI/UIWindow/{0}.png", name), (sprite) => {
                // Unity's == reports a destroyed object as null, so a sprite that arrives after
                // the button is gone is dropped.
                if (null == btDown) {
                    return;
                }
                btDown.GetComponent<UnityEngine.UI.Image>().sprite = sprite;
            });
            // Plain assignment replaces any press action the ButtonEffect already had.
            btDown.GetComponent<ButtonEffect>().PointerDownAction = (a) => {
                // The SkillItem up the parent chain is the copy in step 1 that owns this button.
                this.resetSpPanel.levelDown = btDown.GetComponentInParent<PeltaRen.SkillItem>();
                this.resetSpPanel.transform.Find("Step1Panel").gameObject.SetActive(false);
                // Step 2 has its own tabs, so the shared page goes back to "1" before they are
                // used.
                ResetSpPanelSkillTab.ResetCurrentPage();
                var step2Panel = this.resetSpPanel.transform.Find("Step2Panel");
                step2Panel.gameObject.SetActive(true);
                var mainPlayerContents = GyUtils.FindSkillPanelScrollViewContents();
                // Builds step 2 from the main skill panel in the same way as ResetSpPanel.Start,
                // but each copy's button becomes a ResetSpPanelUpBtn.
                for (var n = 1; n < mainPlayerContents.Length; n++) {
                    var scrollViewContent = step2Panel.Find(string.Format("ScrollView_{0}", n)).GetComponent<UnityEngine.UI.ScrollRect>().content;

                    foreach (var si in mainPlayerContents[n].GetComponentsInChildren<PeltaRen.SkillItem>(true)) {
                        var ne = GyUtils.Instance.InstantiateGameObject("Assets/Resources/Prefabs/Skill/SkillItem.prefab", scrollViewContent.gameObject);
                        var newSkillItem = ne.GetComponent<PeltaRen.SkillItem>();
                        newSkillItem.skillId = si.skillId;
                        newSkillItem.skillLevel = si.skillLevel;
                        ne.GetComponentInChildren<PeltaRen.SkillLevelUp>().gameObject.AddComponent<ResetSpPanelUpBtn>().resetSpPanel = this.resetSpPanel;
                    }
                }
            };
        }
    }

    /// <summary>
    /// The step 3 confirm button; ResetSpPanelUpBtn adds it and sets resetSpPanel.
    /// </summary>
    class ResetSpPanelSubmitBtn : BaseButton {
        public ResetSpPanel resetSpPanel;

        protected override void Start() {
            base.Start();
            if (GyUtils.isTw) {
                // On the isTw flag the OK button uses the image from the UI_tw folder.
                GyUtils.ChangeButtonImage_tw(this.button, "KeyConfig.BtOK.normal.0", "UI_tw/UIWindow/");
            }
        }

        /// <summary>
        /// Packet order: USE_ITEM command, inventory item uid, server time, id of the skill to
        /// lower, id of the skill to raise. A null levelDown or levelUp would throw here.
        /// </summary>
        public override void OnClick() {
            var levelDown = this.resetSpPanel.levelDown;
            var levelUp = this.resetSpPanel.levelUp;
            var inventoryItem = GyUtils.Instance.GetInventoryItem(this.resetSpPanel.itemId, this.resetSpPanel.position, null);
            var writer = new DataOutputStream();
            writer.WriteShort(ChannelCommandConstants.USE_ITEM);
            writer.WriteUTF(inventoryItem.GetUid());
            writer.WriteLong(GyUtils.GetServerOnOpenTime());
            writer.WriteInt(levelDown.skillId);
            writer.WriteInt(levelUp.skillId);
            WebSocketChannelClient.Send(writer.ToByteArray());
            // Destroying the root removes the whole dialog, including this button.
            Destroy(this.resetSpPanel.gameObject);
        }
    }

    /// <summary>
    /// The step 2 button: picking a skill records it as levelUp, hides step 2 and fills the step 3
    /// preview.
    /// </summary>
    class ResetSpPanelUpBtn : MonoBehaviour {
        public ResetSpPanel resetSpPanel;

        void Start() {
            var BtUp = gameObject;
            Destroy(BtUp.GetComponent<PeltaRen.SkillLevelUp>());
            BtUp.GetComponent<ButtonEffect>().PointerDownAction = (a) => {
                this.resetSpPanel.levelUp = BtUp.GetComponentInParent<PeltaRen.SkillItem>();
                this.resetSpPanel.transform.Find("Step2Panel").gameObject.SetActive(false);
                // SkillItem1 in step 3 previews the skill being lowered and SkillItem2 the one
                // being raised.
                var skillItemDown = this.resetSpPanel.transform.Find("Step3Panel/SkillItem1").gameObject.GetComponent<PeltaRen.SkillItem>();
                var skillDown = this.resetSpPanel.levelDown;
                skillItemDown.skillId = skillDown.skillId;
                skillItemDown.skillIcon.sprite = skillDown.skillIcon.sprite;
                skillItemDown.skillNameNode.text = skillDown.skillNameNode.text;
                // The level text shows the new level and then the old one, e.g. "5" becomes
                // "4(5-1)"; int.Parse throws if the text is not a whole number.
                skillItemDown.skillLevelNode.text = string.Format("{0}({1}-1)", int.Parse(skillDown.skillLevelNode.text) - 1, skillDown.skillLevelNode.text);
                var skillItemUp = this.resetSpPanel.transform.Find("Step3Panel/SkillItem2").gameObject.GetComponent<PeltaRen.SkillItem>();
                var skillUp = this.resetSpPanel.levelUp;
                skillItemUp.skillId = skillUp.skillId;
                skillItemUp.skillIcon.sprite = skillUp.skillIcon.sprite;
                skillItemUp.skillNameNode.text = skillUp.skillNameNode.text;
                // For example, "5" becomes "6(5+1)".
                skillItemUp.skillLevelNode.text = string.Format("{0}({1}+1)", int.Parse(skillUp.skillLevelNode.text) + 1, skillUp.skillLevelNode.text);
                // The preview slots' SkillItem components are removed only after their icon and
                // texts are written; the Image and text objects keep those values.
                Destroy(skillItemDown);
                Destroy(skillItemUp);
                var step3Panel = this.resetSpPanel.transform.Find("Step3Panel");
                step3Panel.gameObject.SetActive(true);
                // Binds the OK button to this dialog so the submit can read itemId, position,
                // levelDown and levelUp.
                step3Panel.Find("BtOK2").gameObject.AddComponent<ResetSpPanelSubmitBtn>().resetSpPanel = this.resetSpPanel;
            };
        }
    }

    /// <summary>
    /// Tab header that shows one of four scroll views in its step panel. It is added to a
    /// GameObject named "1" to "4" under a "Tab" node.
    /// </summary>
    class ResetSpPanelSkillTab : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler {
        public GameObject ScrollView_1;
        public GameObject ScrollView_2;
        public GameObject ScrollView_3;
        public GameObject ScrollView_4;

        void Start() {
            // parent.parent is the step panel, because each tab sits under that panel's "Tab"
            // node; each panel must have all four ScrollView_ children.
            ScrollView_1 = this.transform.parent.parent.Find("ScrollView_1").gameObject;
            ScrollView_2 = this.transform.parent.parent.Find("ScrollView_2").gameObject;
            ScrollView_3 = this.transform.parent.parent.Find("ScrollView_3").gameObject;
            ScrollView_4 = this.transform.parent.parent.Find("ScrollView_4").gameObject;
        }

        /// <summary>
        /// Static, so one value is shared by every tab in both steps and across dialogs.
        /// </summary>
        private static string currentPage = "1";
        public static string CurrentPage {
            get { return ResetSpPanelSkillTab.currentPage; }
            private set { ResetSpPanelSkillTab.currentPage = value; }
        }

        public static void ResetCurrentPage() {
            ResetSpPanelSkillTab.CurrentPage = "1";
        }

        public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData) {
            // Clicking the tab that is already current does nothing.
            if (this.name == ResetSpPanelSkillTab.CurrentPage) {
                return;
            }
            var lastPage = ResetSpPanelSkillTab.CurrentPage;
            // The previous tab is found by name among this tab's siblings, and its Selected and
            // Normal states are swapped.
            this.transform.parent.Find(lastPage).Find("Selected").gameObject.SetActive(false);
            this.transform.parent.Find(lastPage).Find("Normal").gameObject.SetActive(true);
            this.transform.Find("Selected").gameObject.SetActive(true);
            this.transform.Find("Normal").gameObject.SetActive(false);
            ResetSpPanelSkillTab.CurrentPage = this.name;
            GyUtils.Instance.PlayResourceAudio("UI/Tab");
            // A name other than "1" to "4" still changes the selection but leaves the scroll views
            // as they were.
            switch (this.name) {
                case "1":
                    this.ScrollView_1.SetActive(true);
                    this.ScrollView_2.SetActive(false);
                    this.ScrollView_3.SetActive(false);
                    this.ScrollView_4.SetActive(false);
                    break;
                case "2":
                    this.ScrollView_1.SetActive(false);
                    this.ScrollView_2.SetActive(true);
                    this.ScrollView_3.SetActive(false);
                    this.ScrollView_4.SetActive(false);
                    break;
                case "3":
                    this.ScrollView_1.SetActive(false);
                    this.ScrollView_2.SetActive(false);
                    this.ScrollView_3.SetActive(true);
                    this.ScrollView_4.SetActive(false);
                    break;
                case "4":
                    this.ScrollView_1.SetActive(false);
                    this.ScrollView_2.SetActive(false);
                    this.ScrollView_3.SetActive(false);
                    this.ScrollView_4.SetActive(true);
                    break;
            }
        }
    }
}
