/*
 * A leisure-mode row for one friend. setFriendInfo fills in the head, name and score title and
 * stores the player. The challenge button forwards that player's userID to
 * PvpLeisureModePanel.clkChallenge, and canChallenge reports whether the button is currently
 * active in the hierarchy.
 */
using UnityEngine;

public class PvpFriendChallengeCell : MonoBehaviour
{
    UISprite spriteBg;
    UISprite spriteHead, spriteState;
    UILabel labelName, labelTitle, labelState;
    GameObject btnChallenge;
    BookMsg.PlayerInfo friendInfo;
    void Awake()
    {
        spriteBg = transform.Find("Bg").GetComponent<UISprite>();
        spriteHead = transform.Find("Head").GetComponent<UISprite>();
        spriteState = transform.Find("Icon").GetComponent<UISprite>();
        labelName = transform.Find("Name").GetComponent<UILabel>();
        labelTitle = transform.Find("Title").GetComponent<UILabel>();
        labelState = transform.Find("State").GetComponent<UILabel>();
        btnChallenge = transform.Find("ChallengeButton").gameObject;
    }

    void Start ()
    {
        // friendInfo is read when the button is clicked, so setFriendInfo must have run before
        // then.
        UIEventListener.Get(btnChallenge).onClick = delegate (GameObject go)
        {
            PvpLeisureModePanel.instance.clkChallenge(friendInfo.userID);
        };
    }

    public void setFriendInfo(BookMsg.PlayerInfo player, int bookID)
    {
        friendInfo = player;
        Global.setHead(spriteHead, player.clothID, player.sex);
        labelName.text = player.name;
        Global.setTitle(labelTitle, (int)player.pvpScore);
    }

    public bool canChallenge()
    {
        // activeInHierarchy is false if the button or any of its parents is inactive.
        return btnChallenge.activeInHierarchy;
    }
}
