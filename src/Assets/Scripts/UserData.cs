/*
 * Player profile and inventory, held in Global.userData and replaced with a new instance on
 * logout.
 */
using System.Collections.Generic;

public class UserData
{
    public int userID;
    public string account = string.Empty;
    public string name = string.Empty;
    public int schoolID;
    public string schoolName = string.Empty;
    public int gradeID;
    public byte gradeNo;
    public int classID;
    public byte classNo;
    public int gold;
    public int star;
    public byte sex;
    public int pet;
    public int cloth;
    public byte checkinDay;
    public int checkinCount;
    public bool fingerFlag;
    public int pvpScore;
    public int brainPoint;

    public List<ItemData> bag = new List<ItemData>();
    public List<uint> passBooks = new List<uint>();
    public List<BookMsg.PlayerInfo> friends = new List<BookMsg.PlayerInfo>();

    //count为服务器返回的总数
    public void addItem(int itemID, int count, bool flag = false)
    {
        // Looks up the item definition and sets its count. Contains compares ItemData by
        // reference, because the class defines no equality, so the bag gains the item only when
        // this exact object is not already in it.
        ItemData item = DataManager.instance.getItemData(itemID);
        item.count = count;
        if (!bag.Contains(item))
        {
            bag.Add(item);
        }
    }
}
