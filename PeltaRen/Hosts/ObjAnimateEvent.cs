namespace PeltaRen
{
    /// <summary>A map-object image node: its frame AnimationEvents go to HotFix_Project.ObjAnimateEvent.</summary>
    public class ObjAnimateEvent : AnimateEventHost
    {
    }
}
