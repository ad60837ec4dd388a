namespace PeltaRen
{
    /// <summary>The NPC image node: its frame AnimationEvents go to HotFix_Project.NpcAnimateEvent.</summary>
    public class NpcAnimateEvent : AnimateEventHost
    {
    }
}
