/*
 * Checks how TextParser lays NPC markup out as rows under a 120-wide node. Every child of the node
 * is a row, and Texts collects the strings of a row's Text pieces in hierarchy order. The tests
 * cover colouring per character, image and item links, choice buttons, bold and sized pieces,
 * wrapping, slow writing and an unclosed colour tag.
 */
using System.Linq;
using HotFix_Project;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>TextParser: NPC text with colours, links, choices, bold and sizes, laid out in rows of the message node.</summary>
    public class TextParserTests : GameTest
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test parses into its own fresh node.
        /// </summary>
        private readonly GameObject msg;

        public TextParserTests()
        {
            LoadResources();
            msg = new GameObject("Msg");
            msg.transform.sizeDelta = new Vector2(120, 100);
        }

        private Transform[] Rows => Enumerable.Range(0, msg.transform.childCount).Select(i => msg.transform.GetChild(i)).ToArray();

        /// <summary>
        /// Image pieces add nothing here, so indices in these arrays skip the icons and can differ
        /// from child indices.
        /// </summary>
        private static string[] Texts(Transform row) =>
            row.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();

        [Fact]
        public void ColoursItemLinksAndChoicesBecomeRowsOfPieces()
        {
            new TextParser(msg, "<color=red>快来</color>看#fUI/UIWindow/Shop.meso#\n#i3010000#坐#L2#买椅子#l");

            Transform[] rows = Rows;
            Assert.Equal(2, rows.Length);
            // The colour tag is repeated around each character, and the #f image comes after the
            // three text pieces as child 3.
            Assert.Equal(new[] { "<color=red>快</color>", "<color=red>来</color>", "看" }, Texts(rows[0]));
            Assert.Equal("/UI/UIWindow/Shop.meso.png", rows[0].GetChild(3).GetComponent<Image>().sprite.name);

            // the line break starts a row; the item link is its icon (with the item's tooltip), the choice a button
            Assert.Equal(15, rows[1].GetComponent<LayoutElement>().minHeight);
            Transform icon = rows[1].GetChild(0);
            Assert.Equal(3010000, icon.GetComponent<PeltaRen.ShowItemDetail>().itemId);
            Assert.Equal("/Item/Install/0301/03010000.info.icon.png", icon.GetComponent<Image>().sprite.name);
            Assert.Equal(new[] { "坐", "<color=blue>买椅子</color>" }, Texts(rows[1]));
            Assert.Equal("2", (string)rows[1].GetChild(2).GetComponent<TextButton>().buttonId);
        }

        [Fact]
        public void BoldSizeAndWrapping()
        {
            // pieces are 12px wide (bold 13, sized 20); a new row begins once 100 of the node's 120px are used
            new TextParser(msg, "#e粗#n<size=20>大</size>一二三四五六七八");

            // Traced: 13 + 20 + six 12px pieces gives 105 after 六, which is past 100, so 七 starts
            // the second row.
            Transform[] rows = Rows;
            Text[] first = rows[0].GetComponentsInChildren<Text>();
            Assert.Equal(FontStyle.Bold, first[0].fontStyle);
            Assert.Equal(20, first[1].fontSize);
            Assert.Equal("粗大一二三四五六", string.Concat(first.Select(t => t.text)));
            Assert.Equal(new[] { "七", "八" }, Texts(rows[1]));
        }

        [Fact]
        public void SlowModeWritesOnePieceAfterAnother()
        {
            // Passing false selects slow mode. Nothing is written at first, two pieces appear
            // after four loop runs, and the button from #L7# arrives as the third piece.
            new TextParser(msg, "你好#L7#再见#l", false);
            Assert.Empty(Texts(Rows[0]));

            EngineLoop.Run(4);
            Assert.Equal(new[] { "你", "好" }, Texts(Rows[0]));
            Assert.True(RunUntil(() => Texts(Rows[0]).Length == 3, 20));
            Assert.Equal("7", (string)msg.GetComponentInChildren<TextButton>().buttonId);
        }

        [Fact]
        public void AnUnclosedColourIsPlainTextAndAWrittenLineBreakStartsARow()
        {
            // In the verbatim string, \n is a backslash followed by an n, yet it still breaks the
            // row, and the unclosed tag stays as literal text.
            new TextParser(msg, @"<color=red>快\n来");

            Transform[] rows = Rows;
            Assert.Equal(2, rows.Length);
            Assert.Equal("<color=red>快", string.Concat(Texts(rows[0])));
            Assert.Equal(new[] { "来" }, Texts(rows[1]));
        }
    }
}
