// Stand-in for Tencent GME's voice context: a local singleton that records the room state; no network.
namespace GME
{
    public class ITMGContext
    {
        private static readonly ITMGContext instance = new ITMGContext();

        public static ITMGContext GetInstance()
        {
            return instance;
        }

        private string roomId;

        public int EnterRoom(string roomID)
        {
            roomId = roomID;
            return 0;
        }

        public bool IsRoomEntered()
        {
            return roomId != null;
        }

        public int ExitRoom()
        {
            roomId = null;
            return 0;
        }
    }
}
