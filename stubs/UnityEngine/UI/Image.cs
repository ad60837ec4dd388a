// Stand-in for Unity's UI Image: sprite, fill amount, preferred size and SetNativeSize from the sprite rect.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        float m_FillAmount = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = System.Math.Clamp(value, 0f, 1f); }
        public float preferredWidth => sprite == null ? 0f : sprite.rect.width;
        public float preferredHeight => sprite == null ? 0f : sprite.rect.height;

        // Sizes the rect to the sprite's pixel size (pixels per unit taken as the canvas reference, 100).
        public void SetNativeSize()
        {
            if (sprite == null) return;
            RectTransform rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }
}
