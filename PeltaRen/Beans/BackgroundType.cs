/*
 * Names the eight values of a background's type number, 0 to 7, as read from the map data.
 */
namespace PeltaRen
{
    /// <summary>Wz back "type" (0..7).</summary>
    public enum BackgroundType
    {
        ScrollingLeftward = 0,
        ScrollingRightward = 1,
        ScrollingUpward = 2,
        ScrollingDownward = 3,
        Horizontal = 4,
        HorizontalAndVertical = 5,
        HorizontalAndFixed = 6,
        Horizontal1 = 7,
    }
}
