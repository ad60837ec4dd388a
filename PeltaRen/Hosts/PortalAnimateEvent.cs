namespace PeltaRen
{
    /// <summary>A portal image node: its frame AnimationEvents go to HotFix_Project.PortalAnimateEvent.</summary>
    public class PortalAnimateEvent : AnimateEventHost
    {
    }
}
