using System.Linq;
using HotFix_Project;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The in-game UI as MapLoader builds it from CharUI.prefab: the parts no other test reaches through it.</summary>
    public class CharUITests : InGameTest
    {
        private static Transform CharUI => GameObject.Find("UICanvas/CharUI").transform;

        private static string[] Names(string scrollView) =>
            CharUI.Find(scrollView).GetComponent<ScrollRect>().content.GetComponentsInChildren<FriendItem>().Select(i => i.characterName).ToArray();

        [Fact]
        public void TheUserListAsksForFriendsWhenOpenedAndItsTabsSwitchLists()
        {
            EnterGame();
            GyUtils.Instance.ShowOrHidePanel("UserListPanel");
            Assert.Equal("MenuUp", PlayedSound);
            Expect(163);

            // ←163: one friend online on channel 2, one offline
            var friends = new DataOutputStream();
            friends.WriteShort(163);
            friends.WriteShort(2);
            foreach (var (uid, name, online) in new[] { ("2001", "Leaf", true), ("2002", "Stone", false) })
            {
                friends.WriteUTF(uid);
                friends.WriteUTF(name);
                friends.WriteBool(online);
                friends.WriteSByte((sbyte)(online ? 2 : 0));
            }
            Receive(friends, () => Names("UserListPanel/FriendList/OfflineScrollView").Length == 1);
            Assert.Equal(new[] { "Leaf" }, Names("UserListPanel/FriendList/OnlineScrollView"));
            Assert.Equal(new[] { "Stone" }, Names("UserListPanel/FriendList/OfflineScrollView"));

            // the guild tab asks for the guild (→288) and shows its list in place of the friends
            Transform guildTab = CharUI.Find("UserListPanel/Tab/Guild");
            ExecuteEvents.Execute(guildTab.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            Expect(288);
            Assert.True(guildTab.Find("Selected").gameObject.activeSelf);
            Assert.False(CharUI.Find("UserListPanel/Tab/Friend/Selected").gameObject.activeSelf);
            Assert.True(CharUI.Find("UserListPanel/GuildList").gameObject.activeSelf);
            Assert.False(CharUI.Find("UserListPanel/FriendList").gameObject.activeSelf);
        }

        [Fact]
        public void ALineTypedIntoTheChatInputGoesToTheServer()
        {
            EnterGame();
            InputField input = CharUI.Find("BottomStat/Left/CharTarget/ChatInput").GetComponent<InputField>();
            input.ActivateInputField();
            input.text = "hello maple";
            EventSystem.current.SetSelectedGameObject(null);

            Assert.Equal("hello maple", Expect(71).Body().ReadUTF());
            Assert.Equal("", input.text);
        }

        [Fact]
        public void ThePingLabelShowsATime()
        {
            EnterGame();
            Text label = CharUI.Find("MiniMapPanel/NetWorkInfo").GetComponent<Text>();
            Assert.True(RunUntil(() => System.Text.RegularExpressions.Regex.IsMatch(label.text, @"^\d+MS$"), 300), "no ping time shown: " + label.text);
        }

        [Fact]
        public void TheChannelPanelMarksMyChannelAndChangesToThePickedOne()
        {
            HotFix_Project.WebSocketChannelClient.channelId = 0;
            EnterGame();
            GyUtils.Instance.ShowOrHidePanel("ChannelChangePanel");
            EngineLoop.Step();
            Transform rows = CharUI.Find("ChannelChangePanel/bg/c");
            Assert.Equal(Color.white, rows.Find("0/bg2").GetComponent<Image>().color);
            Assert.Equal(Color.clear, rows.Find("1/bg2").GetComponent<Image>().color);

            ExecuteEvents.Execute(rows.Find("1").gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            CharUI.Find("ChannelChangePanel/bg/s/BtChange").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(1, Expect(256).Body().ReadShort());
        }
    }
}
