/*
 * Drives a guild emblem editor. It holds the current background id and colour, mark type, mark id
 * and mark colour, and rebuilds the two preview images from them. Awake sets the starting values
 * and requests the emblem data. Start looks up the preview images, draws the first preview and
 * attaches a handler component to each button and to the type dropdown, passing itself so the
 * handlers can change the fields and call ReloadIcon. Every change therefore flows through these
 * public fields and ends in ReloadIcon, which turns them into two image paths.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class GuildMakeMarkPanel : MonoBehaviour
    {
        public Image iconBg;
        public Image icon;
        public int bgId;//背景ID
        public int bgColorId;//背景颜色ID
        public string markType;//印记类型
        public int markId;//印记ID
        public int markColorId;//印记颜色ID
        /// <summary>
        /// Filled by the load callback in Awake. The type dropdown reads its "Mark" node, so that
        /// menu depends on this load having completed.
        /// </summary>
        public JSONObject guildMarkRoot;//徽章

        private RectTransform rt;

        private void Awake()
        {
            // Cached here because Start and the load callback both rely on it, and Awake runs
            // before Start.
            rt = transform as RectTransform;
            // Starting emblem shown before any button is pressed: background 1000 in colour 1, and
            // Animal mark 2000 in colour 1.
            bgId = 1000;
            bgColorId = 1;
            markType = "Animal";
            markId = 2000;
            markColorId = 1;
            //读取徽章XML
            GyUtils.Instance.GetJSON("/UI/GuildMark.img.xml", root =>
            {
                // Keeps the callback from storing the data if the panel has already been destroyed
                // by the time the load answers.
                if (null == rt)
                {
                    return;
                }
                guildMarkRoot = root;
            }, true);
        }

        private void Start()
        {
            // Both images must be found before ReloadIcon runs, because its callbacks write into
            // them and skip when they are null.
            iconBg = rt.Find("IconBg").GetComponent<Image>();
            icon = rt.Find("Icon").GetComponent<Image>();
            ReloadIcon();

            //背景框架选择上一步
            rt.Find("BorderSelection/BtPrev").gameObject
                .AddComponent<GuildMakeMarkBorderSelectionBtPrev>().guildMakeMarkPanel = this;
            //背景框架选择下一步
            rt.Find("BorderSelection/BtNext").gameObject
                .AddComponent<GuildMakeMarkBorderSelectionBtNext>().guildMakeMarkPanel = this;
            //背景框架颜色选择上一步
            rt.Find("BorderColorSelection/BtPrev").gameObject
                .AddComponent<GuildMakeMarkBorderColorSelectionBtPrev>().guildMakeMarkPanel = this;
            //背景框架颜色选择下一步
            rt.Find("BorderColorSelection/BtNext").gameObject
                .AddComponent<GuildMakeMarkBorderColorSelectionBtNext>().guildMakeMarkPanel = this;
            //前景标签选择上一步
            rt.Find("FlagSelection/BtPrev").gameObject
                .AddComponent<GuildMakeMarkFlagSelectionBtPrev>().guildMakeMarkPanel = this;
            //前景标签选择下一步
            rt.Find("FlagSelection/BtNext").gameObject
                .AddComponent<GuildMakeMarkFlagSelectionBtNext>().guildMakeMarkPanel = this;
            //前景标签颜色选择上一步
            rt.Find("FlagColorSelection/BtPrev").gameObject
                .AddComponent<GuildMakeMarkFlagColorSelectionBtPrev>().guildMakeMarkPanel = this;
            //前景标签颜色选择下一步
            rt.Find("FlagColorSelection/BtNext").gameObject
                .AddComponent<GuildMakeMarkFlagColorSelectionBtNext>().guildMakeMarkPanel = this;
            //徽章类型下拉菜单
            rt.Find("TypeDropdown").gameObject.AddComponent<GuildMakeMarkTypeDropdown>().guildMakeMarkPanel = this;
            //同意按钮
            rt.Find("BtAgree").gameObject.AddComponent<GuildMakeMarkBtAgree>().guildMakeMarkPanel = this;
            //返回按钮
            rt.Find("BtDisagree").gameObject.AddComponent<GuildMakeMarkBtDisagree>();
            
            // When GyUtils.isTw is set, the four section titles are replaced with sprites from the
            // UI_tw folder; otherwise the prefab's own titles stay.
            if (GyUtils.isTw)
            {
                rt.Find("BorderSelection/Title").GetComponent<Image>().sprite =
                    GyResourceManager.LoadAsset<Sprite>(
                        "Assets/Editor/HotFixResources/WzImage/UI_tw/UIWindow/UserList.Guild.MakeMark.message1.png");
                rt.Find("BorderColorSelection/Title").GetComponent<Image>().sprite =
                    GyResourceManager.LoadAsset<Sprite>(
                        "Assets/Editor/HotFixResources/WzImage/UI_tw/UIWindow/UserList.Guild.MakeMark.message2.png");
                rt.Find("FlagSelection/Title").GetComponent<Image>().sprite =
                    GyResourceManager.LoadAsset<Sprite>(
                        "Assets/Editor/HotFixResources/WzImage/UI_tw/UIWindow/UserList.Guild.MakeMark.message3.png");
                rt.Find("FlagColorSelection/Title").GetComponent<Image>().sprite =
                    GyResourceManager.LoadAsset<Sprite>(
                        "Assets/Editor/HotFixResources/WzImage/UI_tw/UIWindow/UserList.Guild.MakeMark.message4.png");
            }
            GyUtils.S2T(rt);
        }

        public void ReloadIcon()
        {
            // Ids are zero-padded to eight digits, so bgId 1000 with bgColorId 1 requests
            // "/UI/GuildMark/BackGround.00001000.1.png".
            GyUtils.Instance.GetImage($"/UI/GuildMark/BackGround.{bgId:D8}.{bgColorId}.png", sprite =>
            {
                if (null == iconBg)
                {
                    return;
                }
                iconBg.sprite = sprite;
                // A white tint leaves the loaded sprite's colours unchanged, and SetNativeSize
                // then sizes the image to the sprite.
                iconBg.color = Color.white;
                iconBg.SetNativeSize();
            });
            // The mark uses the same padding, so Animal, 2000 and colour 1 give
            // "/UI/GuildMark/Mark.Animal.00002000.1.png". The two loads are separate requests with
            // their own callbacks, so neither waits for the other.
            GyUtils.Instance.GetImage($"/UI/GuildMark/Mark.{markType}.{markId:D8}.{markColorId}.png", sprite =>
            {
                if (null == icon)
                {
                    return;
                }
                icon.sprite = sprite;
                icon.color = Color.white;
                icon.SetNativeSize();
            });
        }
    }
}
