using PeltaRen;
using UnityEngine;

/// <summary>Party voice-chat state (global: the channel client uses it bare).</summary>
public static class UserConfig
{
    /// <summary>A number shown by the voice UI.</summary>
    public class Counter
    {
        public sbyte Value;
    }

    /// <summary>Pending delayed exit from the voice room, scheduled when the channel connection drops.</summary>
    public static Coroutine delayExitRoomCoroutine;
    /// <summary>Online party members, shown by the voice UI; null while no such UI has set it.</summary>
    public static Counter partyMemberCount;
    /// <summary>Voice room of the current party; null = none.</summary>
    public static string RoomID { get; private set; }

    /// <summary>Joins the party's voice room (the party list names it); an empty id leaves the room.
    /// A pending delayed exit is cancelled, since the party is known again.</summary>
    public static void SetRoomID(string roomId)
    {
        if (delayExitRoomCoroutine != null)
        {
            GyUtils.Instance.StopCoroutine(delayExitRoomCoroutine);
            delayExitRoomCoroutine = null;
        }
        GME.ITMGContext voice = GME.ITMGContext.GetInstance();
        if (string.IsNullOrEmpty(roomId))
        {
            RoomID = null;
            if (voice.IsRoomEntered()) voice.ExitRoom();
            return;
        }
        if (roomId == RoomID && voice.IsRoomEntered()) return;
        if (voice.IsRoomEntered()) voice.ExitRoom();
        RoomID = roomId;
        voice.EnterRoom(roomId);
    }
}
