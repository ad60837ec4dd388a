/*
 * Turns a marked-up message into rows of Unity UI objects under a parent: colored, bold or resized
 * characters, clickable button labels, item icons and images. The constructor cuts the message at
 * color tags, then runs passes that each rebuild the shared textItems list by splitting pieces on
 * one marker kind and copying attributes onto the parts. One of two renderers then walks the final
 * list. RenderQuick builds everything at once and wraps rows by a width estimate kept in i, while
 * Render schedules each element 0.05 s apart and wraps by the measured row width. Each instance
 * parses and renders once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using PeltaRen;

namespace HotFix_Project
{
    /// <summary>
    /// 解析npc等带变色、按钮的文本
    /// </summary>
    public class TextParser
    {
        /// <summary>
        /// Raw segments from SplitStringByColor, each either one whole color-tagged span or
        /// uncolored text between such spans; ParseColor reads it once to seed textItems.
        /// </summary>
        private readonly List<string> list = new List<string>();
        /// <summary>
        /// The working list of pieces. Each Parse pass builds a new list and replaces this one, so
        /// the pass order in the constructor decides which markers can still be found inside which
        /// pieces.
        /// </summary>
        private List<TextItem> textItems = new List<TextItem>();
        /// <summary>
        /// Shared counter with two uses. In Render it is the step index that sets each scheduled
        /// callback's delay; in RenderQuick it is the estimated pixel width already placed on the
        /// current row. It starts at 0.
        /// </summary>
        private int i;
        /// <summary>
        /// Guard used only by Linefeed: after a new row is opened it stays false for 0.1 s, so
        /// callbacks firing in that window keep appending to the new row.
        /// </summary>
        private bool canLinefeed = true;
        /// <summary>
        /// Runs the passes in a fixed order, then renders under parent at once or, with isQuick
        /// false, as a timed reveal. Line breaks are split before every marker pass, so the later
        /// regexes, whose dot does not match a newline, only see single-line text. Bold and size
        /// run last and copy type, button id and bold flag onto their parts, so they can subdivide
        /// pieces the earlier passes produced.
        /// </summary>
        public TextParser(GameObject parent, string msg, bool isQuick = true)
        {
            SplitStringByColor(msg);
            ParseColor();
            ParseLineBreak();
            ParseImage();
            ParseItemIcon();//优先于#e bold
            ParseSelectButton();//优先于#e bold
            ParseFontBold();
            ParseSize();

            #region do render text
            if (isQuick)
            {
                RenderQuick(parent);
            }
            else
            {
                Render(parent);
            }
            #endregion
        }

        /// <summary>
        /// Recursively cuts msg at its first opening and closing color tag: text before the opening
        /// tag, then the whole tagged span, then the rest is handled the same way. If either tag is
        /// missing, the remaining text is added unchanged, so an unclosed tag stays as plain text.
        /// Nesting is not tracked; the first closing tag ends the span, and it must come after the
        /// first opening tag for the Substring length to be valid.
        /// </summary>
        private void SplitStringByColor(string msg)
        {
            int startIndex = msg.IndexOf("<color=");                                                           // 获取第一个开始标签的位置
            if (startIndex == -1)
            {                                                           // 所有"color"标签都被删除，处理原字符串中剩余的部分
                list.Add(msg);
                return;
            }
            int endIndex = msg.IndexOf("</color>");                                                       // 获取第一个结束标签的位置
            if (endIndex == -1)
            {
                list.Add(msg);
                return;
            }
            // Text before the opening tag becomes its own uncolored segment; when the tag starts
            // the string nothing is added, so no empty segment appears.
            if (startIndex != 0)
            {
                string str = msg.Substring(0, startIndex);
                list.Add(str);
            }
            // 8 is the length of "</color>", so the span includes its closing tag. Example: in
            // "ab<color=red>x</color>cd" startIndex is 2 and endIndex is 14, giving Substring(2,
            // 20) = "<color=red>x</color>", and rest is "cd".
            string colored = msg.Substring(startIndex, endIndex - startIndex + 8);
            // Removes real newlines and the escaped backslash-r and backslash-n forms, in single-
            // and double-backslash spellings, from colored spans only. This lets ParseColor's
            // regex, whose dot stops at a newline, match the whole span, and it means a colored
            // span never yields a line break; uncolored text keeps its breaks for ParseLineBreak.
            colored = colored.Replace("\\\\r\\\\n", "").Replace(@"\r\n", "").Replace(@"\\n", "").Replace(@"\n", "").Replace("\n", "").Replace(@"\\r", "").Replace(@"\r", "");
            list.Add(colored);
            string rest = msg.Substring(endIndex + 8);
            SplitStringByColor(rest);                                                   // 递归调用
        }

        /// <summary>
        /// Turns each raw segment into a TextItem. A color span gives its color value and inner
        /// text; anything else becomes text with color left null, which the renderers treat as no
        /// color tag.
        /// </summary>
        private void ParseColor()
        {
            foreach (var item in list)
            {
                // The lazy groups take the color up to the first > and the text up to the first
                // closing tag; since each segment holds at most one span, one match per segment is
                // enough.
                Match match = Regex.Match(item, @"<color=(?<color>.*?)>(?<text>.*?)</color>");
                TextItem textItem = new TextItem();
                if (match.Success)
                {
                    textItem.color = match.Groups["color"].Value;
                    textItem.text = match.Groups["text"].Value;
                }
                else
                {
                    // Uncolored segments keep their raw text, including any newlines, for
                    // ParseLineBreak.
                    textItem.text = item;
                }
                textItems.Add(textItem);
            }
        }

        private void SplitStringBySize(string msg)
        {
            int startIndex = msg.IndexOf("<size=");                                                           // 获取第一个开始标签的位置
            if (startIndex == -1)
            {                                                           // 所有"size"标签都被删除，处理原字符串中剩余的部分
                list.Add(msg);
                return;
            }
            int endIndex = msg.IndexOf("</size>");                                                       // 获取第一个结束标签的位置
            if (startIndex != 0)
            {
                string str = msg.Substring(0, startIndex);
                list.Add(str);
            }
            string sized = msg.Substring(startIndex, endIndex - startIndex + 7);
            sized = sized.Replace("\\\\r\\\\n", "").Replace(@"\r\n", "").Replace(@"\\n", "").Replace(@"\n", "").Replace("\n", "").Replace(@"\\r", "").Replace(@"\r", "");
            list.Add(sized);
            string rest = msg.Substring(endIndex + 7);
            SplitStringBySize(rest);
        }

        /// <summary>
        /// Splits each piece on size-tag runs, repeating on the remainder so several runs in one
        /// piece are all found. Pieces without a run pass through unchanged. Text before, inside
        /// and after each run keeps the piece's color, type, button id and bold flag; only the
        /// inner part gets fontSize. Example: "a&lt;size=20&gt;B&lt;/size&gt;c" becomes "a", "B"
        /// with fontSize 20, and "c". int.Parse throws if the value is not an integer.
        /// </summary>
        private void ParseSize()
        {
            List<TextItem> textItemList = new List<TextItem>();
            string pattern = @"(?<start>.*?)<size=(?<fontSize>.*?)>(?<text>.*?)</size>(?<end>.*)";
            foreach (var item in textItems)
            {
                Match match = Regex.Match(item.text, pattern);
                if (!match.Success)
                {
                    textItemList.Add(item);
                    continue;
                }
                // Holds the remainder after the latest match. Once the loop stops finding runs it
                // is the tail added after the loop, so text after the last run is kept.
                string end = null;
                while (match.Success)
                {
                    string start = match.Groups["start"].Value;
                    string fontSize = match.Groups["fontSize"].Value;
                    string text = match.Groups["text"].Value;
                    end = match.Groups["end"].Value;

                    if (!string.IsNullOrEmpty(start))
                    {
                        TextItem textStart = new TextItem { type = item.type, buttonId = item.buttonId, isBold = item.isBold };
                        textStart.text = start;
                        textStart.color = item.color;
                        textItemList.Add(textStart);
                    }

                    TextItem textSize = new TextItem { type = item.type, buttonId = item.buttonId, isBold = item.isBold };
                    textSize.text = text;
                    textSize.color = item.color;
                    // fontSize stays 0 on every other piece, and the renderers apply it only when
                    // above 0.
                    textSize.fontSize = int.Parse(fontSize);
                    textItemList.Add(textSize);
                    // Matching again on the remainder finds the next run; the lazy start group
                    // makes each match take the earliest run.
                    match = Regex.Match(end, pattern);
                }
                if (!string.IsNullOrEmpty(end))
                {
                    TextItem textEnd = new TextItem { type = item.type, buttonId = item.buttonId, isBold = item.isBold };
                    textEnd.text = end;
                    textEnd.color = item.color;
                    textItemList.Add(textEnd);
                }
            }
            textItems = textItemList;
        }

        /// <summary>
        /// Splits pieces on #i&lt;id&gt;# markers into ITEM_ICON pieces whose text is the id
        /// between the markers. Example: "Get #i4000001# now" yields "Get ", an icon piece with
        /// text "4000001", and " now". The new pieces keep only the color of their source piece,
        /// not its type or flags. A #i with no later # is left as text.
        /// </summary>
        private void ParseItemIcon()
        {
            List<TextItem> textItemList = new List<TextItem>();
            string pattern = @"(?<start>.*?)#i(?<itemId>.*?)#(?<end>.*)";
            foreach (var item in textItems)
            {
                Match match = Regex.Match(item.text, pattern);
                if (!match.Success)
                {
                    textItemList.Add(item);
                    continue;
                }
                string end = null;
                while (match.Success)
                {
                    string start = match.Groups["start"].Value;
                    string itemId = match.Groups["itemId"].Value;
                    end = match.Groups["end"].Value;

                    if (!string.IsNullOrEmpty(start))
                    {
                        TextItem textStart = new TextItem();
                        textStart.text = start;
                        textStart.color = item.color;
                        textItemList.Add(textStart);
                    }

                    TextItem textItemIcon = new TextItem();
                    // The id stays a string here; both renderers parse it with int.Parse, so a
                    // non-numeric id throws when rendering.
                    textItemIcon.text = itemId;
                    textItemIcon.type = TextType.ITEM_ICON;
                    textItemList.Add(textItemIcon);
                    match = Regex.Match(end, pattern);
                }
                if (!string.IsNullOrEmpty(end))
                {
                    TextItem textEnd = new TextItem();
                    textEnd.text = end;
                    textEnd.color = item.color;
                    textItemList.Add(textEnd);
                }
            }
            textItems = textItemList;
        }

        /// <summary>
        /// Same split as ParseItemIcon but on #f&lt;path&gt;# markers, producing IMAGE pieces whose
        /// text is the path or URL handed to the renderer. It runs before ParseItemIcon. Example:
        /// "#fface/smile#" yields one IMAGE piece with text "face/smile".
        /// </summary>
        private void ParseImage()
        {
            List<TextItem> textItemList = new List<TextItem>();
            string pattern = @"(?<start>.*?)#f(?<itemId>.*?)#(?<end>.*)";
            foreach (var item in textItems)
            {
                Match match = Regex.Match(item.text, pattern);
                if (!match.Success)
                {
                    textItemList.Add(item);
                    continue;
                }
                string end = null;
                while (match.Success)
                {
                    string start = match.Groups["start"].Value;
                    string itemId = match.Groups["itemId"].Value;
                    end = match.Groups["end"].Value;

                    if (!string.IsNullOrEmpty(start))
                    {
                        TextItem textStart = new TextItem();
                        textStart.text = start;
                        textStart.color = item.color;
                        textItemList.Add(textStart);
                    }

                    TextItem textImage = new TextItem();
                    textImage.text = itemId;
                    textImage.type = TextType.IMAGE;
                    textItemList.Add(textImage);
                    match = Regex.Match(end, pattern);
                }
                if (!string.IsNullOrEmpty(end))
                {
                    TextItem textEnd = new TextItem();
                    textEnd.text = end;
                    textEnd.color = item.color;
                    textItemList.Add(textEnd);
                }
            }
            textItems = textItemList;
        }

        /// <summary>
        /// Splits pieces at real newline characters and puts an empty isLineBreak piece between the
        /// parts, then calls ParseLinebreak2 for escaped breaks. Example: a, newline, b becomes
        /// "a", a break, "b". A trailing newline leaves an empty text piece after the break, which
        /// draws nothing. Parts are rebuilt with only their source color.
        /// </summary>
        private void ParseLineBreak()
        {
            List<TextItem> textItemList = new List<TextItem>();
            foreach (var item in textItems)
            {
                if (!item.text.Contains("\n"))
                {
                    textItemList.Add(item);
                    continue;
                }
                // The pattern is the regex escape for a newline, so this is a plain split on the
                // newline character; IgnoreCase has no effect on it.
                string[] strings = Regex.Split(item.text, @"\n", RegexOptions.IgnoreCase);
                int count = strings.Length;
                for (int i = 0; i < count; i++)
                {
                    string s = strings[i];
                    TextItem text = new TextItem();
                    text.text = s;
                    text.color = item.color;
                    textItemList.Add(text);
                    // A break goes only between parts, so n newlines give n+1 text pieces and n
                    // breaks.
                    if (i < count - 1)
                    {
                        text = new TextItem();
                        text.text = "";
                        text.isLineBreak = true;
                        textItemList.Add(text);
                    }
                }
            }
            textItems = textItemList;
            ParseLinebreak2();
        }

        /// <summary>
        /// Handles breaks written as a backslash followed by n instead of a newline character.
        /// Doubled backslashes before n are first collapsed to one, then the text is split on that
        /// two-character sequence with a break piece between parts, as in ParseLineBreak. Colored
        /// spans reach this without such sequences, because SplitStringByColor removed them.
        /// </summary>
        private void ParseLinebreak2()
        {
            List<TextItem> textItemList = new List<TextItem>();
            foreach (var item in textItems)
            {
                string itemText = item.text.Replace(@"\\n", @"\n");
                if (!itemText.Contains(@"\n"))
                {
                    textItemList.Add(item);
                    continue;
                }
                // Here the regex escapes the backslash, so it matches a literal backslash followed
                // by n, not a newline.
                string[] strings = Regex.Split(itemText, @"\\n", RegexOptions.IgnoreCase);
                int count = strings.Length;
                for (int i = 0; i < count; i++)
                {
                    string s = strings[i];
                    TextItem text = new TextItem();
                    text.text = s;
                    text.color = item.color;
                    textItemList.Add(text);
                    if (i < count - 1)
                    {
                        text = new TextItem();
                        text.text = "";
                        text.isLineBreak = true;
                        textItemList.Add(text);
                    }
                }
            }
            textItems = textItemList;
        }

        /// <summary>
        /// Splits pieces on #L&lt;id&gt;#&lt;label&gt;#l into BUTTON pieces carrying the id and
        /// label, with the source color kept on every part. The markers are case-sensitive:
        /// uppercase L opens and lowercase l closes. Example: "Pick #L3#Sword#l or #L4#Shield#l"
        /// gives "Pick ", button 3 "Sword", " or ", button 4 "Shield"; the empty tail is not added.
        /// </summary>
        private void ParseSelectButton()
        {
            List<TextItem> textItemList = new List<TextItem>();
            string pattern = @"(?<start>.*?)#L(?<buttonId>.*?)#(?<text>.*?)#l(?<end>.*)";
            foreach (var item in textItems)
            {
                // Example: "#L1#Yes" becomes "#L1#Yes#l", so the button runs to the end of the
                // piece and yields button 1 with label "Yes". The piece is changed in place before
                // matching.
                if (Regex.Match(item.text, @"#L(?<buttonId>.*?)#(?<text>.*?)").Success && !item.text.Contains("#l"))//补全带#L的后面没有#l的
                {
                    item.text += "#l";
                }
                Match match = Regex.Match(item.text, pattern);
                if (!match.Success)//未匹配到单词
                {
                    textItemList.Add(item);
                    continue;
                }
                string end = null;
                while (match.Success)//匹配到单词，去掉修饰
                {
                    string start = match.Groups["start"].Value;
                    string buttonId = match.Groups["buttonId"].Value;
                    string text1 = match.Groups["text"].Value;
                    end = match.Groups["end"].Value;

                    if (!string.IsNullOrEmpty(start))
                    {
                        TextItem textStart = new TextItem();
                        textStart.text = start;
                        textStart.color = item.color;
                        textItemList.Add(textStart);
                    }

                    TextItem textButton = new TextItem();
                    textButton.text = text1;
                    textButton.buttonId = buttonId;
                    textButton.color = item.color;
                    textButton.type = TextType.BUTTON;
                    textItemList.Add(textButton);
                    match = Regex.Match(end, pattern);
                }
                //剩余部分
                if (!string.IsNullOrEmpty(end))
                {
                    TextItem textEnd = new TextItem();
                    textEnd.text = end;
                    textEnd.color = item.color;
                    textItemList.Add(textEnd);
                }
            }
            textItems = textItemList;
        }

        /// <summary>
        /// Splits pieces on #e…#n into bold parts, repeating on the remainder. Every part keeps the
        /// source piece's color, type, button id and bold flag, so a button label can be split into
        /// bold and plain pieces that stay buttons with the same id. Example: "a#eB#nc" gives "a",
        /// bold "B", "c". An #e with no later #n is left as text.
        /// </summary>
        private void ParseFontBold()
        {
            List<TextItem> textItemList = new List<TextItem>();
            string pattern = @"(?<start>.*?)#e(?<text>.*?)#n(?<end>.*)";
            foreach (var item in textItems)
            {
                Match match = Regex.Match(item.text, pattern);
                if (!match.Success)
                {
                    textItemList.Add(item);
                    continue;
                }
                string end = null;
                while (match.Success)
                {
                    string start = match.Groups["start"].Value;
                    string text = match.Groups["text"].Value;
                    end = match.Groups["end"].Value;

                    if (!string.IsNullOrEmpty(start))
                    {
                        TextItem textStart = new TextItem { type = item.type, buttonId = item.buttonId, isBold = item.isBold };
                        textStart.text = start;
                        textStart.color = item.color;
                        textItemList.Add(textStart);
                    }

                    TextItem textSize = new TextItem { type = item.type, buttonId = item.buttonId, isBold = item.isBold };
                    textSize.text = text;
                    textSize.color = item.color;
                    textSize.isBold = true;
                    textItemList.Add(textSize);
                    match = Regex.Match(end, pattern);
                }
                if (!string.IsNullOrEmpty(end))
                {
                    TextItem textEnd = new TextItem { type = item.type, buttonId = item.buttonId, isBold = item.isBold };
                    textEnd.text = end;
                    textEnd.color = item.color;
                    textItemList.Add(textEnd);
                }
            }
            textItems = textItemList;
        }

        /// <summary>
        /// Timed reveal: instead of building objects now, it schedules one callback per character,
        /// button, icon, image or line break through StartDelayExecute, each at i × 0.05 s with i
        /// incremented per step. Example: a first piece of 20 plain characters schedules steps at 0
        /// through 0.95 s. All callbacks share the local textItemRow, so each appends to whatever
        /// row is current when it fires and sees rows opened by earlier callbacks.
        /// </summary>
        private void Render(GameObject parent)
        {
            RectTransform parentTransform = parent.transform as RectTransform;
            GameObject textItemPrefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/TextItem.prefab");
            GameObject textItemRowPrefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/TextItemRow.prefab");
            GameObject textItemRow = GyUtils.Instance.InstantiateGameObject(textItemRowPrefab, parent);
            float delayTime = 0.05f;
            foreach (var item in textItems)
            {
                if (item.isLineBreak)
                {
                    GyUtils.Instance.StartDelayExecute(() =>
                    {
                        // Unity's overloaded bool check turns false once the row object is
                        // destroyed, so callbacks that fire after the UI is torn down do nothing.
                        if (!textItemRow)
                        {
                            return;
                        }
                        textItemRow = GyUtils.Instance.InstantiateGameObject(textItemRowPrefab, parent);
                        // Rows opened by an explicit break get a 15-unit minimum height, so an
                        // empty line still takes space; rows opened by wrapping in Linefeed do not
                        // get it.
                        textItemRow.AddComponent<LayoutElement>().minHeight = 15;
                        i += 5;
                    }, i++ * delayTime);
                    continue;
                }
                string text = item.text;
                switch (item.type)
                {
                    case TextType.NORMAL:
                        // Plain pieces are drawn one character per Text object, which lets rows
                        // wrap between any two characters.
                        if (IsFilterText(text))
                        {
                            continue;
                        }
                        char[] cs = text.ToCharArray();
                        for (int j = 0; j < cs.Length; j++)
                        {
                            char c = cs[j];

                            // Each callback captures its own c and the current item, so the
                            // delayed drawing uses the right values after the loop has moved on.
                            GyUtils.Instance.StartDelayExecute(() =>
                            {
                                if (!textItemRow)
                                {
                                    return;
                                }
                                textItemRow = Linefeed(parent, parentTransform, textItemRow);
                                GameObject tmpTextItem = GyUtils.Instance.InstantiateGameObject(textItemPrefab, textItemRow);
                                Text tmpText = tmpTextItem.GetComponent<Text>();
                                string color = item.color;
                                if (string.IsNullOrEmpty(item.color))
                                {
                                    tmpText.text = c.ToString();
                                    // Only uncolored whitespace gets the 7-unit minimum width; a
                                    // colored space is wrapped in a color tag and gets none.
                                    if (string.IsNullOrWhiteSpace(c.ToString()))//记得排除所有空格符
                                    {
                                        tmpTextItem.AddComponent<LayoutElement>().minWidth = 7;
                                    }
                                }
                                else
                                {
                                    tmpText.text = string.Format("<color={0}>{1}</color>", color, c);
                                }
                                if (item.isBold)
                                {
                                    tmpText.fontStyle = FontStyle.Bold;
                                }
                                // 0 means no size tag was given, so the prefab's font size is
                                // kept.
                                if (item.fontSize > 0)
                                {
                                    tmpText.fontSize = item.fontSize;
                                }
                            }, i++ * delayTime);
                        }
                        break;
                    case TextType.BUTTON:
                        // A button is drawn as one Text object holding its whole label, blue when
                        // it has no color, and a TextButton component carries its id.
                        GyUtils.Instance.StartDelayExecute(() =>
                        {
                            if (!textItemRow)
                            {
                                return;
                            }
                            textItemRow = Linefeed(parent, parentTransform, textItemRow);
                            GameObject tmpTextItem = GyUtils.Instance.InstantiateGameObject(textItemPrefab, textItemRow);
                            string color = item.color;
                            if (string.IsNullOrEmpty(item.color))
                            {
                                tmpTextItem.GetComponent<Text>().text = "<color=blue>" + text + "</color>";
                            }
                            else
                            {
                                tmpTextItem.GetComponent<Text>().text = "<color=" + color + ">" + text + "</color>";
                            }
                            tmpTextItem.AddComponent<TextButton>().buttonId = item.buttonId;
                        }, i++ * delayTime);
                        break;
                    case TextType.ITEM_ICON:
                        // The id is parsed now, before scheduling, so a non-numeric id throws
                        // during construction rather than inside the callback.
                        int itemId = int.Parse(text);
                        GyUtils.Instance.StartDelayExecute(() =>
                        {
                            if (!textItemRow)
                            {
                                return;
                            }
                            textItemRow = Linefeed(parent, parentTransform, textItemRow);
                            RectTransform imageNode = GyUtils.Instance.LoadImageNode(textItemRow).transform as RectTransform;
                            LayoutElement layoutElement = imageNode.gameObject.AddComponent<LayoutElement>();
                            // The 32×32 minimum reserves space until the sprite arrives; the load
                            // callback then sets the image to the sprite's native size and copies
                            // that size into the layout element.
                            layoutElement.minWidth = 32;
                            layoutElement.minHeight = 32;
                            // The detail components get the id as written in the text, while the
                            // icon path uses the id returned by GetWzItemInfoOutlinkId.
                            int originalItemId = itemId;
                            itemId = GyUtils.GetWzItemInfoOutlinkId(itemId, null);
                            string itemType = GyUtils.Instance.GetItemType(itemId);
                            string itemId2 = itemId + "";
                            // Icon paths use the id padded to 8 digits, with its first 4 digits as
                            // a folder. Example: id 2000000 gives "02000000" and folder "0200", so
                            // the path is /Item/<type>/0200/02000000.info.icon.png; for equipment
                            // it becomes /Character/<equipType>/02000000/info.icon.png.
                            itemId2 = itemId2.PadLeft(8, '0');
                            string preItemId = itemId2.Substring(0, 4);
                            string itemIconPath = "/Item/" + itemType + "/" + preItemId + "/" + itemId2 + ".info.icon.png";
                            if (GyUtils.Instance.IsEquip(itemId))
                            {
                                string equipType = GyUtils.Instance.GetEquipType(itemId);
                                itemIconPath = "/Character/" + equipType + "/" + itemId2 + "/info.icon.png";
                                PeltaRen.ShowEquipDetail showEquipDetail = imageNode.gameObject.AddComponent<PeltaRen.ShowEquipDetail>();
                                showEquipDetail.equipId = originalItemId;
                                showEquipDetail.isShowOriginalXmlData = true;
                            }
                            else
                            {
                                PeltaRen.ShowItemDetail showItemDetail = imageNode.gameObject.AddComponent<PeltaRen.ShowItemDetail>();
                                showItemDetail.itemId = originalItemId;
                            }
                            GyUtils.Instance.GetImage(itemIconPath, (sprite) =>
                            {
                                // The node may be destroyed before the sprite loads; this check
                                // stops the callback from touching it.
                                if (!imageNode)
                                {
                                    return;
                                }
                                Image img = imageNode.GetComponent<Image>();
                                img.sprite = sprite;
                                img.SetNativeSize();
                                layoutElement.minWidth = imageNode.sizeDelta.x;
                                layoutElement.minHeight = imageNode.sizeDelta.y;
                            });
                        }, i++ * delayTime);
                        break;
                    case TextType.IMAGE:
                        GyUtils.Instance.StartDelayExecute(() =>
                        {
                            textItemRow = Linefeed(parent, parentTransform, textItemRow);
                            RectTransform imageNode = GyUtils.Instance.LoadImageNode(textItemRow).transform as RectTransform;
                            LayoutElement layoutElement = imageNode.gameObject.AddComponent<LayoutElement>();
                            layoutElement.minWidth = 32;
                            layoutElement.minHeight = 32;
                            // Example: "face/smile" becomes /face/smile.png, while text beginning
                            // with http is passed on unchanged.
                            string path = text.StartsWith("http") ? text : "/" + text + ".png";//此处路径配置兼容更改，Resources/image路径
                            GyUtils.Instance.GetImage(path, (sprite) =>
                            {
                                if (!imageNode)
                                {
                                    return;
                                }
                                Image img = imageNode.GetComponent<Image>();
                                img.sprite = sprite;
                                img.SetNativeSize();
                                layoutElement.minWidth = imageNode.sizeDelta.x;
                                layoutElement.minHeight = imageNode.sizeDelta.y;
                            });
                        }, i++ * delayTime);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Builds every row and element immediately. i holds the estimated width used on the
        /// current row: each character or button adds CalculateLengthOfText, and each icon or image
        /// adds 32. LinefeedQuick opens a new row before the next element once that estimate plus
        /// 20 reaches the parent's width. Example: with a 300-wide parent and i at 285, the next
        /// character goes to a new row, and i restarts from 0 before its width is added.
        /// </summary>
        private void RenderQuick(GameObject parent)
        {
            RectTransform parentTransform = parent.transform as RectTransform;
            GameObject textItemPrefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/TextItem.prefab");
            GameObject textItemRowPrefab = GyResourceManager.LoadAsset<GameObject>("Assets/Editor/HotFixResources/Prefabs/UI/TextItemRow.prefab");
            GameObject textItemRow = GyUtils.Instance.InstantiateGameObject(textItemRowPrefab, parent);
            foreach (var item in textItems)
            {
                if (item.isLineBreak)
                {
                    textItemRow = GyUtils.Instance.InstantiateGameObject(textItemRowPrefab, parent);
                    textItemRow.AddComponent<LayoutElement>().minHeight = 15;
                    // An explicit break restarts the width estimate to match the fresh row.
                    i = 0;
                    continue;
                }
                string text = item.text;
                switch (item.type)
                {
                    case TextType.NORMAL:
                        if (IsFilterText(text))
                        {
                            continue;
                        }
                        char[] cs = text.ToCharArray();
                        for (int j = 0; j < cs.Length; j++)
                        {
                            char c = cs[j];
                            string text1 = c.ToString();
                            textItemRow = LinefeedQuick(parent, parentTransform, textItemRow);
                            GameObject tmpTextItem = GyUtils.Instance.InstantiateGameObject(textItemPrefab, textItemRow);
                            Text tmpText = tmpTextItem.GetComponent<Text>();
                            tmpText.alignment = TextAnchor.LowerLeft;
                            string color = item.color;
                            if (string.IsNullOrEmpty(item.color))
                            {
                                tmpText.text = text1;
                                if (string.IsNullOrWhiteSpace(text1))//记得排除所有空格符
                                {
                                    tmpTextItem.AddComponent<LayoutElement>().minWidth = 7;
                                }
                            }
                            else
                            {
                                tmpText.text = "<color=" + color + ">" + text1 + "</color>";
                            }
                            if (item.isBold)
                            {
                                tmpText.fontStyle = FontStyle.Bold;
                            }
                            if (item.fontSize > 0)
                            {
                                tmpText.fontSize = item.fontSize;
                            }
                            // The estimate grows after the character is placed, and the wrap check
                            // runs before the next one, so a single element can overrun the row
                            // edge.
                            i += GyUtils.Instance.CalculateLengthOfText(text1, tmpText, item.isBold);
                        }
                        break;
                    case TextType.BUTTON:
                        textItemRow = LinefeedQuick(parent, parentTransform, textItemRow);
                        GameObject tmpTextItem1 = GyUtils.Instance.InstantiateGameObject(textItemPrefab, textItemRow);
                        Text tmpText1 = tmpTextItem1.GetComponent<Text>();
                        string color1 = item.color;
                        if (string.IsNullOrEmpty(item.color))
                        {
                            tmpText1.text = "<color=blue>" + text + "</color>";
                        }
                        else
                        {
                            tmpText1.text = "<color=" + color1 + ">" + text + "</color>";
                        }
                        if (item.isBold)
                        {
                            tmpText1.fontStyle = FontStyle.Bold;
                        }
                        // The whole label counts as one block; LinefeedQuick runs before it, so a
                        // long label is never split across rows.
                        i += GyUtils.Instance.CalculateLengthOfText(text, tmpText1, item.isBold);
                        tmpTextItem1.AddComponent<TextButton>().buttonId = item.buttonId;
                        break;
                    case TextType.ITEM_ICON:
                        int itemId = int.Parse(text);
                        textItemRow = LinefeedQuick(parent, parentTransform, textItemRow);
                        RectTransform imageNode = GyUtils.Instance.LoadImageNode(textItemRow).transform as RectTransform;
                        LayoutElement layoutElement = imageNode.gameObject.AddComponent<LayoutElement>();
                        layoutElement.minWidth = 32;
                        layoutElement.minHeight = 32;
                        // The estimate uses the 32-unit placeholder, not the size the sprite has
                        // after SetNativeSize.
                        i += 32;
                        int originalItemId = itemId;
                        itemId = GyUtils.GetWzItemInfoOutlinkId(itemId, null);
                        string itemType = GyUtils.Instance.GetItemType(itemId);
                        string itemId2 = itemId + "";
                        itemId2 = itemId2.PadLeft(8, '0');
                        string preItemId = itemId2.Substring(0, 4);
                        string itemIconPath = "/Item/" + itemType + "/" + preItemId + "/" + itemId2 + ".info.icon.png";
                        if (GyUtils.Instance.IsEquip(itemId))
                        {
                            string equipType = GyUtils.Instance.GetEquipType(itemId);
                            itemIconPath = "/Character/" + equipType + "/" + itemId2 + "/info.icon.png";
                            PeltaRen.ShowEquipDetail showEquipDetail = imageNode.gameObject.AddComponent<PeltaRen.ShowEquipDetail>();
                            showEquipDetail.equipId = originalItemId;
                            showEquipDetail.isShowOriginalXmlData = true;
                        }
                        else
                        {
                            PeltaRen.ShowItemDetail showItemDetail = imageNode.gameObject.AddComponent<PeltaRen.ShowItemDetail>();
                            showItemDetail.itemId = originalItemId;

                            // Pets use the unpadded id as their folder. Example: id 5000000 gives
                            // /Item/<type>/5000000/info.icon.png.
                            if (GyUtils.Instance.IsPet(itemId))
                                itemIconPath = $"/Item/{itemType}/{itemId}/info.icon.png";
                        }
                        GyUtils.Instance.GetImage(itemIconPath, (sprite) =>
                        {
                            if (!imageNode)
                            {
                                return;
                            }
                            Image img = imageNode.GetComponent<Image>();
                            img.sprite = sprite;
                            img.SetNativeSize();
                            layoutElement.minWidth = imageNode.sizeDelta.x;
                            layoutElement.minHeight = imageNode.sizeDelta.y;
                        });
                        break;
                    case TextType.IMAGE:
                        textItemRow = LinefeedQuick(parent, parentTransform, textItemRow);
                        RectTransform imageNode1 = GyUtils.Instance.LoadImageNode(textItemRow).transform as RectTransform;
                        LayoutElement layoutElement1 = imageNode1.gameObject.AddComponent<LayoutElement>();
                        layoutElement1.minWidth = 32;
                        layoutElement1.minHeight = 32;
                        i += 32;
                        string path = text.StartsWith("http") ? text : "/" + text + ".png";//此处路径配置兼容更改，Resources/image路径
                        GyUtils.Instance.GetImage(path, (sprite) =>
                        {
                            if (!imageNode1)
                            {
                                return;
                            }
                            Image img = imageNode1.GetComponent<Image>();
                            img.sprite = sprite;
                            img.SetNativeSize();
                            layoutElement1.minWidth = imageNode1.sizeDelta.x;
                            layoutElement1.minHeight = imageNode1.sizeDelta.y;
                        });
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Drops a plain piece whose whole text is the closing marker #l, so it is not drawn; #l
        /// inside longer text is drawn as is.
        /// </summary>
        private bool IsFilterText(string text)
        {
            if (text == "#l")
                return true;
            return false;
        }

        /// <summary>
        /// Wraps by measurement. When the current row's width plus 20 reaches the parent's width
        /// and no row was opened in the last 0.1 s, it creates a new row from a prefab path, adds 5
        /// to i and returns the new row in place of the old one. Otherwise the given row is
        /// returned unchanged.
        /// </summary>
        private GameObject Linefeed(GameObject parent, RectTransform parentTransform, GameObject textItemRow)
        {
            if ((textItemRow.transform as RectTransform).sizeDelta.x + 20 >= parentTransform.sizeDelta.x && canLinefeed)
            {
                canLinefeed = false;
                textItemRow = GyUtils.Instance.InstantiateGameObject("Assets/Resources/Prefabs/UI/TextItemRow.prefab", parent);
                GyUtils.Instance.StartDelayExecute(() =>
                {
                    canLinefeed = true;
                }, 0.1f);
                i += 5;
            }
            return textItemRow;
        }

        /// <summary>
        /// Same decision as Linefeed, but it uses the running estimate in i instead of a measured
        /// size and has no time guard. A new row resets i to 0, so the caller's following width
        /// additions start the new line.
        /// </summary>
        private GameObject LinefeedQuick(GameObject parent, RectTransform parentTransform, GameObject textItemRow)
        {
            if (i + 20 >= parentTransform.sizeDelta.x)
            {
                textItemRow = GyUtils.Instance.InstantiateGameObject("Assets/Resources/Prefabs/UI/TextItemRow.prefab", parent);
                i = 0;
            }
            return textItemRow;
        }

        /// <summary>
        /// How a piece is drawn: NORMAL one character at a time, BUTTON as one clickable label,
        /// ITEM_ICON with text holding a numeric item id, IMAGE with text holding a path or URL.
        /// NORMAL, the first value, is the default for new pieces.
        /// </summary>
        private enum TextType
        {
            NORMAL,
            BUTTON,
            ITEM_ICON,
            IMAGE
        }

        /// <summary>
        /// One parsed piece. A null color means no color tag, fontSize 0 means the prefab's size,
        /// and isLineBreak pieces carry empty text and only mark where a new row starts.
        /// </summary>
        private class TextItem
        {
            public string text;
            public string buttonId;
            public TextType type;
            public string color;
            public bool isLineBreak = false;
            public bool isBold;
            public int fontSize;

            /// <summary>
            /// Formats the public fields as JSON through Unity's JsonUtility.
            /// </summary>
            public override string ToString()
            {
                return JsonUtility.ToJson(this);
            }
        }
    }
}
