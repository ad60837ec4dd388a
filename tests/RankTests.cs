/*
 * Tests for the ranking boards. Each test opens a board with a server packet and checks the page
 * request it sends back. It then feeds a page of rows and reads the cells the panel draws under
 * its scroll view. The Next, Prev and Exit buttons are pressed to check which page requests go out
 * and which are held back. Only one board is kept open at a time.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class RankTests : GameTest
    {
        [Fact]
        public void FamePanelPagesThroughTheServer()
        {
            LoadResources();
            // The panel is looked up under UICanvas/RankPanel, so the canvas root must exist
            // before the open packet arrives.
            new GameObject("UICanvas");
            ConnectChannel();

            // ←333 opens the fame ranking, whose Start asks for page 0
            Receive(Packet(333, 2), () => GameObject.Find("UICanvas/RankPanel") != null);
            // The panel's Start asks for the first page, so a request for page 0 must follow the
            // open packet with no button pressed.
            Assert.Equal(0, Expect(334).Body().ReadInt());
            Assert.Equal("人气排行榜", GameObject.Find("UICanvas/RankPanel/Title").GetComponent<Text>().text);

            GameObject.Find("UICanvas/RankPanel/BtnNext").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(1, Expect(334).Body().ReadInt());

            // at the last page the button only tells the player
            GameObject.Find("UICanvas/RankPanel/BtnNext").GetComponent<Button>().onClick.Invoke();
            // Twenty frames give a late request time to go out; only the two requests for pages 0
            // and 1 may have been sent.
            EngineLoop.Run(20);
            Assert.Equal(2, server.Received.Count(r => r.Command == 334));
        }

        /// <summary>
        /// Each child of the scroll view's content is one drawn row; a board that ignores a page
        /// leaves this at zero children.
        /// </summary>
        private static Transform Rows() => GameObject.Find("UICanvas/RankPanel/ScrollView").GetComponent<ScrollRect>().content;

        /// <summary>
        /// Reads the text of a row's named cell; rank boards reuse the Rank, Name, Job and Value
        /// cells for their own columns.
        /// </summary>
        private static string Cell(int row, string name) => Rows().GetChild(row).Find(name).GetComponent<Text>().text;

        /// <summary>
        /// Shared opening: resources, canvas root, channel, then the board's open packet with its
        /// fields, waiting until the panel exists.
        /// </summary>
        private void Open(short command, params object[] fields)
        {
            LoadResources();
            new GameObject("UICanvas");
            ConnectChannel();
            Receive(Packet(command, fields), () => GameObject.Find("UICanvas/RankPanel") != null);
        }

        [Fact]
        public void LevelBoardShowsItsRowsAndHasNoPageBeforeTheFirst()
        {
            Open(327, 3);
            Assert.Equal(0, Expect(328).Body().ReadInt());

            // ←328: 3 pages, 2 rows [rank, name, job, level]
            var page = Packet(328, 3);
            // The page body is a short row count, then per row an int rank, a UTF name, an int job
            // and a short level.
            page.WriteShort(2);
            foreach (var (rank, name, job, level) in new[] { (1, "Alpha", 100, 70), (2, "Beta", 110, 65) })
            {
                page.WriteInt(rank);
                page.WriteUTF(name);
                page.WriteInt(job);
                page.WriteShort(level);
            }
            Receive(page, () => Rows().childCount == 2);
            // The job number is shown as a job name, and the level gets a Lv. prefix.
            Assert.Equal(new[] { "1", "Alpha", "战士", "Lv.70" }, new[] { Cell(0, "Rank"), Cell(0, "Name"), Cell(0, "Job"), Cell(0, "Value") });
            Assert.Equal("剑客", Cell(1, "Job"));
            // Page index 0 is shown one-based, over the page total taken from the page packet (3).
            Assert.Equal("1/3", GameObject.Find("UICanvas/RankPanel/Page").GetComponent<Text>().text);

            // On the first page Prev must send nothing, so only the initial request is counted.
            GameObject.Find("UICanvas/RankPanel/BtnPrev").GetComponent<Button>().onClick.Invoke();
            EngineLoop.Run(20);
            Assert.Equal(1, server.Received.Count(r => r.Command == 328));
        }

        [Fact]
        public void SpeedRunBoardShowsTeamsAndMinutes()
        {
            Open(325, 1);
            Assert.Equal(0, Expect(326).Body().ReadInt());
            var page = Packet(326, 1);
            page.WriteShort(1);
            page.WriteInt(1);
            page.WriteUTF("Zakum");
            // The team's names go in the Name cell and the boss in the Job cell.
            page.WriteUTF("Alpha,Beta");
            // 125 seconds shows as 02:05: 2 minutes (120 s) and 5 seconds, zero-padded.
            page.WriteInt(125);
            Receive(page, () => Rows().childCount == 1);
            Assert.Equal(new[] { "Alpha,Beta", "Zakum", "02:05" }, new[] { Cell(0, "Name"), Cell(0, "Job"), Cell(0, "Value") });
        }

        [Fact]
        public void JobTypeBoardAsksWithItsJobType()
        {
            var open = Packet(329, 2);
            // This board's open packet carries an sbyte job type, and every page request echoes it
            // after the page index.
            open.WriteSByte(2);
            LoadResources();
            new GameObject("UICanvas");
            ConnectChannel();
            Receive(open, () => GameObject.Find("UICanvas/RankPanel") != null);
            DataInputStream first = Expect(330).Body();
            Assert.Equal((0, 2), (first.ReadInt(), (int)first.ReadSByte()));
            Assert.Equal("魔法师等级排行榜", GameObject.Find("UICanvas/RankPanel/Title").GetComponent<Text>().text);

            GameObject.Find("UICanvas/RankPanel/BtnNext").GetComponent<Button>().onClick.Invoke();
            DataInputStream next = Expect(330).Body();
            Assert.Equal((1, 2), (next.ReadInt(), (int)next.ReadSByte()));
            GameObject.Find("UICanvas/RankPanel/BtnPrev").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(0, Expect(330).Body().ReadInt());

            GameObject.Find("UICanvas/RankPanel/BtnExit").GetComponent<Button>().onClick.Invoke();
            // Exit destroys the panel within a few frames rather than at once, hence the wait.
            Assert.True(RunUntil(() => GameObject.Find("UICanvas/RankPanel") == null, 5));
        }

        [Fact]
        public void ABoardReplacesTheOpenOneAndIgnoresOtherBoardsPages()
        {
            Open(333, 2);
            Expect(334);
            // A second board's open packet replaces the fame panel: the canvas keeps a single
            // child, now the meso board.
            Receive(Packet(331, 4), () => GameObject.Find("UICanvas/RankPanel").GetComponent<HotFix_Project.RankMesoPanel>() != null);
            Assert.Equal(1, GameObject.Find("UICanvas").transform.childCount);
            Expect(332);

            // a fame page no longer has its board
            var fame = Packet(334, 2);
            fame.WriteShort(1);
            fame.WriteInt(1);
            fame.WriteUTF("Star");
            fame.WriteInt(100);
            fame.WriteShort(50);
            // Pushed without waiting on a condition because nothing should change; the frames that
            // follow let it be handled and ignored.
            server.Push(fame.ToByteArray());
            EngineLoop.Run(20);
            Assert.Equal(0, Rows().childCount);

            var meso = Packet(332, 4);
            meso.WriteShort(1);
            meso.WriteInt(1);
            meso.WriteUTF("Rich");
            meso.WriteInt(100);
            // The meso value is a long, drawn with thousands separators: 1234567890123 becomes
            // 1,234,567,890,123.
            meso.WriteLong(1234567890123);
            Receive(meso, () => Rows().childCount == 1);
            Assert.Equal("1,234,567,890,123", Cell(0, "Value"));
        }
    }
}
