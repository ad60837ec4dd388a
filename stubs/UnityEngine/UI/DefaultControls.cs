// Stand-in for Unity's UI DefaultControls: builds the default Text, Image and Button objects as Unity's menu does.
namespace UnityEngine.UI
{
    public static class DefaultControls
    {
        // Sprites for the controls; art is blank in this stand-in, so nothing is read from it.
        public struct Resources { }

        public static GameObject CreateText(Resources resources)
        {
            var go = new GameObject("Text");
            go.transform.sizeDelta = new Vector2(160f, 30f);
            go.AddComponent<Text>().text = "New Text";
            return go;
        }

        public static GameObject CreateImage(Resources resources)
        {
            var go = new GameObject("Image");
            go.transform.sizeDelta = new Vector2(100f, 100f);
            go.AddComponent<Image>();
            return go;
        }

        public static GameObject CreateButton(Resources resources)
        {
            var go = new GameObject("Button");
            go.transform.sizeDelta = new Vector2(160f, 30f);
            go.AddComponent<Image>();
            go.AddComponent<Button>();
            var label = new GameObject("Text");
            label.transform.SetParent(go.transform, false);
            label.transform.anchorMin = Vector2.zero;
            label.transform.anchorMax = Vector2.one;
            label.transform.sizeDelta = Vector2.zero;
            Text text = label.AddComponent<Text>();
            text.text = "Button";
            text.alignment = TextAnchor.MiddleCenter;
            return go;
        }
    }
}
