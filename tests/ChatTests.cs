/*
 * Checks the chat line of the in-game UI: which request each chat type sends, local refusals of
 * floods, long and blank lines, local commands, how server notices appear, and hiding the chat
 * box. A line is typed by focusing ChatInput, setting its text and clearing the selection, which
 * ends the edit and submits it. Say then runs 30 frames to clear the gap between lines. ChatBox
 * reads the chat scroll view's texts, where refusals and notices land.
 */
using System.Linq;
using HotFix_Project;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using GyUtils = HotFix_Project.GyUtils;

namespace Tests
{
    public class ChatTests : SocialTest
    {
        private const string CharTarget = CharUIPath + "/BottomStat/Left/CharTarget";

        /// <summary>Types a line into the chat input and leaves it, as pressing enter does.</summary>
        private static void Type(string line)
        {
            InputField input = Find(CharTarget + "/ChatInput").GetComponent<InputField>();
            input.ActivateInputField();
            input.text = line;
            EventSystem.current.SetSelectedGameObject(null);
        }

        /// <summary>Types a line and waits more than the 0.5 s the chat wants between two lines.</summary>
        private static void Say(string line)
        {
            Type(line);
            EngineLoop.Run(30);
        }

        private static string[] ChatBox()
        {
            RectTransform content = Find(CharTarget + "/PlayerChatScrollView").GetComponent<ScrollRect>().content;
            // Inactive texts are skipped, so only lines the box shows are read.
            return content.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
        }

        /// <summary>
        /// Each pointer down on the type button steps to the next chat type.
        /// </summary>
        private static void NextChatType() => PointerDown(Find(CharTarget + "/ChatType"));

        [Fact]
        public void ChatLinesGoOutByTheChosenChatType()
        {
            EnterGame();
            Assert.Equal("全部", ChatType.t.text);
            Say("hello all");
            // The default type sends request 71.
            DataInputStream body = Expect(71).Body();
            Assert.Equal("hello all", body.ReadUTF());
            Assert.Equal("", Find(CharTarget + "/ChatInput").GetComponent<InputField>().text);

            NextChatType();
            Assert.Equal("组队", ChatType.t.text);
            Say("to party");
            Assert.Equal("to party", Expect(167).Body().ReadUTF());
            // no whisper partner yet: the switch skips whisper
            NextChatType();
            Assert.Equal("家族", ChatType.t.text);
            Say("to guild");
            Assert.Equal("to guild", Expect(299).Body().ReadUTF());
            NextChatType();
            Assert.Equal("好友", ChatType.t.text);
            Say("to friends");
            Assert.Equal("to friends", Expect(300).Body().ReadUTF());
            NextChatType();
            Assert.Equal("全部", ChatType.t.text);

            // with a partner the switch stops at whisper, labelled with the name
            ChatType.whisperPlayerName = "Bob";
            // The first step reaches party and the second reaches whisper.
            NextChatType();
            NextChatType();
            Assert.Equal("Bob", ChatType.t.text);
            Say("psst");
            // Request 168 carries the partner's name first, then the line.
            DataInputStream whisper = Expect(168).Body();
            Assert.Equal("Bob", whisper.ReadUTF());
            Assert.Equal("psst", whisper.ReadUTF());
        }

        [Fact]
        public void ChatRefusesFloodsLongLinesAndRunsCommandsLocally()
        {
            EnterGame();
            // Six identical lines: only five go out, and the sixth draws a refusal notice in the
            // chat box.
            for (int i = 0; i < 6; i++)
            {
                Say("spam");
            }
            Assert.True(RunUntil(() => Count(71) == 5, 50));
            Assert.Contains("同样的内容一分钟不能超过5次", ChatBox());

            // A 51-character line is refused with a notice and sends nothing.
            Say(new string('x', 51));
            Assert.Contains("字数过多", ChatBox());

            // This command is answered in the chat box and is not sent.
            Say("@jk");
            Assert.Contains("解卡成功", ChatBox());
            Say("   ");
            Settle();
            // Neither the command nor the blank line added a request, so the count stays at 5.
            Assert.Equal(5, Count(71));

            // a line within 0.5 s of the last one is refused
            Type("one");
            // No frame runs between the two lines, so the second falls inside the gap and is
            // refused; only the first becomes the sixth request.
            Type("two");
            Assert.Contains("请慢点操作_SendChatContent", ChatBox());
            Assert.True(RunUntil(() => Count(71) == 6, 50));
            Assert.Equal("one", server.Received.Last(r => r.Command == 71).Body().ReadUTF());
        }

        [Fact]
        public void ServerMessagesGoToTheChatBoxAndTheTopOfTheWindow()
        {
            EnterGame();
            Receive(Packet(40, "Welcome to the server", (byte)255, (byte)255, (byte)0, (byte)255, (byte)0, (byte)0, (byte)0, (byte)128),
                () => ChatBox().Contains("Welcome to the server"));
            RectTransform content = Find(CharTarget + "/PlayerChatScrollView").GetComponent<ScrollRect>().content;
            // The newest line is the last child. Text bytes 255,255,0,255 over 255 give (1,1,0,1),
            // and the last byte, 128, gives the background alpha 128/255 ≈ 0.502.
            Transform background = content.GetChild(content.childCount - 1);
            Assert.Equal(new Color(1, 1, 0, 1), background.GetComponentInChildren<Text>().color);
            Assert.Equal(128 / 255f, background.GetComponent<Image>().color.a, 3);

            // Colour bytes 255,0,0 give Color.red for the top message.
            Receive(Packet(345, "Boss appears", (byte)255, (byte)0, (byte)0), () => TopMessage() != null);
            Text top = TopMessage();
            Assert.Equal("Boss appears", top.text);
            Assert.Equal(Color.red, top.color);
            // shown for 3 s, then idle
            Assert.True(RunUntil(() => top.name == "Idle", 200));
            Assert.Equal(Vector3.zero, top.transform.localScale);
        }

        private static Text TopMessage()
        {
            Transform panel = Find(CharUIPath + "/WindowTopMessage/Panel").transform;
            // Null while the panel has no child, so a wait can test for the message's arrival.
            return panel.childCount == 0 ? null : panel.GetChild(panel.childCount - 1).GetComponent<Text>();
        }

        [Fact]
        public void ChatBoxCanBeHiddenAndShown()
        {
            EnterGame();
            Click(CharTarget + "/BtHideChat");
            // GameObject.Find ignores inactive objects, so null here means the node is hidden.
            Assert.Null(GameObject.Find(CharTarget + "/PlayerChatScrollView"));
            Assert.Null(GameObject.Find(CharTarget + "/BtHideChat"));
            Click(CharTarget + "/BtShowChat");
            Assert.NotNull(GameObject.Find(CharTarget + "/PlayerChatScrollView"));
            Assert.NotNull(GameObject.Find(CharTarget + "/BtHideChat"));
            Assert.Null(GameObject.Find(CharTarget + "/BtShowChat"));
        }
    }
}
