/*
 * Drives the leisure PvP screen, where the player picks a cleared book from a filtered grid and
 * then starts a match with it or challenges a friend. The popup's onChange rebuilds popBooks from
 * Global.userData.passBooks. refreshBook turns that list into PvpBookCell children and hands each
 * cell selBook as its callback; selBook stores the choice in selBookID and rebuilds the grid.
 * While the window is shown, reqFriendState is sent every 3 seconds, and each reply rebuilds the
 * friend grid using the current selBookID. Hiding the window cancels the polling and clears the
 * selection. Match and challenge requests both send selBookID.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Object = UnityEngine.Object;

public class PvpLeisureModePanel : MonoBehaviour
{
    /// <summary>
    /// Singleton set in Awake; PvpMainPanel opens this panel through it.
    /// </summary>
    public static PvpLeisureModePanel instance;

    GameObject window;
    GameObject btnBack;

    public GameObject prefabBook;
    UIGrid gridBook;
    UIPopupList popClassify;
    GameObject btnMatch;

    public GameObject prefabFriend;
    UIGrid gridFriend;

    PvpBookCell selBookCell  = null;
    /// <summary>
    /// 0 means no book is chosen; showPanel(false) resets it to 0, and refreshBook highlights the
    /// cell whose bookID equals it.
    /// </summary>
    int selBookID = 0;//选择书目的唯一ID

    /// <summary>
    /// Looks up children by fixed hierarchy paths. A renamed node makes Find return null, and the
    /// following .gameObject or GetComponent call then throws.
    /// </summary>
    void Awake()
    {
        instance = this;

        window = transform.Find("Window").gameObject;
        btnBack = window.transform.Find("BackButton").gameObject;
        
        gridBook = window.transform.Find("Book/ScrollView/Grid").GetComponent<UIGrid>();
        popClassify = window.transform.Find("Book/Classify").GetComponent<UIPopupList>();
        btnMatch = window.transform.Find("Book/MatchButton").gameObject;
        
        gridFriend = window.transform.Find("Friend/ScrollView/Grid").GetComponent<UIGrid>();
    }

    void Start()
    {
        popClassify.onChange.Add(new EventDelegate(() =>
        {
            onPopChange();
        }));

        UIEventListener.Get(btnMatch).onClick = clkMatch;
        // The match button stays hidden until selBook shows it, so a match cannot be requested
        // before a book is picked in this visit.
        btnMatch.SetActive(false);

        UIEventListener.Get(btnBack).onClick = (go) =>
        {
            showPanel(false);
            PvpMainPanel.instance.showPanel(true);
        };

        // Entry 0 is left out of the map, so each key equals the popup index. For example, items
        // [all, A, B] give {1: A, 2: B}, and onPopChange keeps a book of type 2 only when B is
        // shown.
        for (int i = 1; i < popClassify.items.Count; i++)
        {
            dicBookType[i] = popClassify.items[i];
        }
        MessageManager.register((int)BookMsg.MsgID.RecFriendStateID, recFriendState);
        MessageManager.register((int)BookMsg.MsgID.RecChallengeFriendID, recChallengeFriend);
        MessageManager.register((int)BookMsg.MsgID.RecMatchID, recMatch);
    }

    public void showPanel(bool bShow)
    {
        window.SetActive(bShow);
        if (bShow)
        {
            Global.curPanel = gameObject;
            BgManager.instance.show(BgManager.BgTex.Pvp);
            // An empty friend list triggers a fetch through PvpFriendPanel, so the friend grid has
            // entries to draw.
            if (Global.userData.friends.Count == 0)
            {
                PvpFriendPanel.instance.reqFriendList();
            }
            // Sends the first request at once and then every 3 seconds. The string must match the
            // reqFriendState method name.
            InvokeRepeating("reqFriendState", 0, 3);
        }
        else
        {
            // CancelInvoke with no arguments stops every pending Invoke on this behaviour, not
            // only the polling.
            CancelInvoke();
            btnMatch.SetActive(false);
            selBookCell = null;
            selBookID = 0;
        }
    }

    /// <summary>
    /// Destroys every existing cell and creates one per popBooks entry, re-highlighting the cell
    /// that matches selBookID. repositionNow has the grid lay out the cells on its next update.
    /// </summary>
    void refreshBook()
    {
        List<Transform> child = gridBook.GetChildList();
        foreach (Transform go in child)
        {
            Object.Destroy(go.gameObject);
        }

        for (int i = 0; i < popBooks.Count; i++)
        {
            var cell = NGUITools.AddChild(gridBook.gameObject, prefabBook).GetComponent<PvpBookCell>();
            cell.setBook(popBooks[i], selBook);
            cell.selBook(cell.bookID == selBookID);
        }
        gridBook.repositionNow = true;
    }

    /// <summary>
    /// Unhighlights the previous cell and records the new one, then rebuilds the grid. Because the
    /// rebuild replaces every cell object, the highlight afterwards comes from selBookID matching
    /// in refreshBook.
    /// </summary>
    public void selBook(PvpBookCell cell)
    {
        if (selBookCell != null)
        {
            selBookCell.selBook(false);
        }
        selBookCell = cell;
        selBookCell.selBook(true);
        selBookID = selBookCell.bookID;
        refreshBook();
        btnMatch.SetActive(true);
    }

    /// <summary>
    /// Books that pass the current filter; onPopChange writes it and refreshBook reads it.
    /// </summary>
    List<BookData> popBooks = new List<BookData>();
    /// <summary>
    /// Maps a popup index to a book type label; it is filled once in Start.
    /// </summary>
    Dictionary<int, string> dicBookType = new Dictionary<int, string>();
    /// <summary>
    /// Rebuilds popBooks from the cleared book IDs. IDs with no local book data are skipped, and a
    /// book is kept when the popup shows "全部" or when its type maps to the shown label.
    /// </summary>
    void onPopChange()
    {
        popBooks.Clear();
        for (int i = 0; i < Global.userData.passBooks.Count; i++)
        {
            var data = DataManager.instance.getBookData((int)Global.userData.passBooks[i]);
            if (data == null)
            {
                continue;
            }
            string type;
            // && binds tighter than ||, so a type missing from dicBookType excludes the book
            // unless "全部" is selected.
            if (popClassify.value == "全部" || dicBookType.TryGetValue(data.type, out type) && type == popClassify.value)
            {
                popBooks.Add(data);
            }
        }
        refreshBook();
    }

    /// <summary>
    /// Called by InvokeRepeating; the reply is handled by recFriendState.
    /// </summary>
    void reqFriendState()
    {
        BookMsg.ReqFriendState req = new BookMsg.ReqFriendState();
        req.userID = (uint)Global.userData.userID;
        NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
    }

    void recFriendState(int id, byte[] data)
    {
        var rec = new BookMsg.RecFriendState(data);
        refreshFriend();
    }

    /// <summary>
    /// Rebuilds one PvpFriendChallengeCell per friend in Global.userData.friends and passes
    /// selBookID, so each cell is set up for the chosen book.
    /// </summary>
    void refreshFriend()
    {
        int canChallenge = 0;
        int count = 0;
        List<Transform> child = gridFriend.GetChildList();
        foreach (Transform go in child)
        {
            Object.Destroy(go.gameObject);
        }

        for (int i = 0; i < Global.userData.friends.Count; i++)
        {
            var info = Global.userData.friends[i];
            var go = NGUITools.AddChild(gridFriend.gameObject, prefabFriend);
            var cell = go.GetComponent<PvpFriendChallengeCell>();
            cell.setFriendInfo(info, selBookID);
            if (cell.canChallenge())
            {
                canChallenge++;
            }
        }
    }

    /// <summary>
    /// Public entry for challenging a friend on the selected book. With no selection, selBookID is
    /// 0 and 0 is sent as the book.
    /// </summary>
    public void clkChallenge(uint friendID)
    {
        BookMsg.ReqChallengeFriend msg = new BookMsg.ReqChallengeFriend();
        msg.userID = (uint)Global.userData.userID;
        msg.bookID = (uint)selBookID;
        msg.friendID = friendID;
        NetManager.instance.sendMessage(msg, SEVER_TYPE.GAME_SERVER);
    }

    void recChallengeFriend(int id, byte[] data)
    {
    }

    /// <summary>
    /// Bound to the match button, which selBook reveals; it sends the selected book with type 1.
    /// </summary>
    void clkMatch(GameObject go)
    {
        BookMsg.ReqMatch msg = new BookMsg.ReqMatch();
        msg.userID = (uint)Global.userData.userID;
        msg.bookID = (uint)selBookID;
        msg.type = 1;
        NetManager.instance.sendMessage(msg, SEVER_TYPE.GAME_SERVER);
    }

    void recMatch(int id, byte[] data)
    {
        var rec = new BookMsg.RecMatch(data);
        if (rec.result == 1)
        {
        }
    }
}
