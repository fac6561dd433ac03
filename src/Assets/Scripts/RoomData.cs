/*
 * Room state for the current user. isRoomOwner and isWatcher compare the user's ID with the owner
 * and with the watcher list.
 */
using System.Collections.Generic;

public class RoomData
{
    public enum RoomState
    {
        None,
        Waiting,
        Matching,
    }

    public RoomState state = RoomState.None;
    public uint roomID;
    public uint bookID;
    public Dictionary<uint, BookMsg.RoomMemberInfo> member = new Dictionary<uint, BookMsg.RoomMemberInfo>();
    public BookMsg.RoomMemberType memberType;
    public uint roomOwner;
    public uint participant;
    public List<uint> watcher = new List<uint>();

    public void reset()
    {
        // reset leaves state, roomID and bookID as they are, which is why Global.logOut sets state
        // itself.
        member.Clear();
        watcher.Clear();
        memberType = 0;
        roomOwner = 0;
        participant = 0;
    }

    public bool isRoomOwner()
    {
        return roomOwner == (uint)Global.userData.userID;
    }

    public bool isWatcher()
    {
        return watcher.Contains((uint)Global.userData.userID);
    }
}
