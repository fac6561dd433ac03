/*
 * One row in the friend panel's list. It shows the player's head, class, name and a title derived
 * from pvpScore, and its buttons call back into PvpFriendPanel.instance with the player id stored
 * by setFriendData. The type argument picks the buttons: 1 shows detail, 2 shows add, and 3 shows
 * agree and refuse, matching the panel's tab numbers.
 */
using UnityEngine;

public class PvpFriendCell : MonoBehaviour
{
    UISprite spriteHead;
    UILabel labelClass, labelName, labelState;
    UILabel labelTitle;
    GameObject btnDetail, btnAdd, btnAgree, btnRefuse;
    /// <summary>
    /// Null until setFriendData runs; the click handlers read it when a button is pressed.
    /// </summary>
    BookMsg.PlayerInfo data;
    void Awake()
    {
        spriteHead = transform.Find("Head").GetComponent<UISprite>();
        labelClass = transform.Find("Class").GetComponent<UILabel>();
        labelName = transform.Find("Name").GetComponent<UILabel>();
        labelState = transform.Find("State").GetComponent<UILabel>();
        labelTitle = transform.Find("Title").GetComponent<UILabel>();
        btnDetail = transform.Find("DetailButton").gameObject;
        btnAdd = transform.Find("AddButton").gameObject;
        btnAgree = transform.Find("AgreeButton").gameObject;
        btnRefuse = transform.Find("RefuseButton").gameObject;
        UIEventListener.Get(btnDetail).onClick = delegate (GameObject go)
        {
        };
        UIEventListener.Get(btnAdd).onClick = delegate (GameObject go)
        {
            PvpFriendPanel.instance.reqAddFriend(data.userID);
        };
        UIEventListener.Get(btnAgree).onClick = delegate (GameObject go)
        {
            // Reply 1 accepts the application and reply 0 refuses it.
            PvpFriendPanel.instance.reqReplyFriendApply(data.userID, 1);
        };
        UIEventListener.Get(btnRefuse).onClick = delegate (GameObject go)
        {
            PvpFriendPanel.instance.reqReplyFriendApply(data.userID, 0);
        };
    }

    /// <summary>
    /// Any type other than 1, 2 or 3 hides all four buttons.
    /// </summary>
    public void setFriendData(BookMsg.PlayerInfo info, int type)
    {
        data = info;
        Global.setHead(spriteHead, info.clothID, info.sex);
        Global.setClass(labelClass, info.gradeNo, info.classNo);
        labelName.text = info.name;
        Global.setTitle(labelTitle, (int)info.pvpScore);
        btnDetail.SetActive(type == 1);
        btnAdd.SetActive(type == 2);
        btnAgree.SetActive(type == 3);
        btnRefuse.SetActive(type == 3);
    }

    /// <summary>
    /// NGUI sends OnClick to this object when the row itself is clicked; here that hides the friend
    /// panel.
    /// </summary>
    void OnClick()
    {
        PvpFriendPanel.instance.showPanel(false);
    }
}
