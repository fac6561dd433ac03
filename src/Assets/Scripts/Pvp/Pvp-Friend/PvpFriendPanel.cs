/*
 * The friend screen, with three toggle tabs: 1 for the friend list in Global.userData.friends, 2
 * for search results and 3 for pending applications. refresh rebuilds the grid from whichever list
 * the current tab selects. Showing the panel requests applications and friend states, requests the
 * friend list only when the local list is empty, and polls states every five seconds until the
 * panel is hidden. Handlers registered in Start replace or extend these lists when server messages
 * arrive, and friend cells call reqAddFriend and reqReplyFriendApply.
 */
using UnityEngine;
using System.Collections.Generic;

public class PvpFriendPanel : MonoBehaviour
{
    public static PvpFriendPanel instance;
    GameObject window, btnBack;
    public GameObject prefabFriend;
    UIGrid gridFriend;
    UIToggle toggleFriendList, toggleFriendAdd, toggleFriendApply;
    GameObject goSearch;
    UIInput inputSearch;
    GameObject btnSearch;
    /// <summary>
    /// Set by the toggle handlers. Before any toggle fires it is 0, and refresh then shows the
    /// friend list, because only 2 and 3 pick the other lists.
    /// </summary>
    int tab;
    List<BookMsg.PlayerInfo> listSearch = new List<BookMsg.PlayerInfo>();
    List<BookMsg.PlayerInfo> listApply = new List<BookMsg.PlayerInfo>();
    void Awake()
    {
        instance = this;
        window = transform.Find("Window").gameObject;
        btnBack = window.transform.Find("BackButton").gameObject;
        gridFriend = window.transform.Find("ScrollView/Grid").GetComponent<UIGrid>();
        toggleFriendList = window.transform.Find("Toggles/List").GetComponent<UIToggle>();
        toggleFriendAdd = window.transform.Find("Toggles/Add").GetComponent<UIToggle>();
        toggleFriendApply = window.transform.Find("Toggles/Apply").GetComponent<UIToggle>();
        goSearch = window.transform.Find("Search").gameObject;
        inputSearch = window.transform.Find("Search/Input").GetComponent<UIInput>();
        btnSearch = window.transform.Find("Search/SearchButton").gameObject;
    }

    void Start()
    {
        UIEventListener.Get(btnBack).onClick = delegate (GameObject go)
        {
            showPanel(false);
            PvpMainPanel.instance.showPanel(true);
        };
        UIEventListener.Get(btnSearch).onClick = delegate (GameObject go)
        {
            if (inputSearch.value.Length == 0)
            {
                ConfirmPanel.instance.show("请输入搜索内容", 1, null, null, false);
            }
            else
            {
                reqSearchPlayer();
            }
        };
        EventDelegate.Add(toggleFriendList.onChange, delegate ()
        {
            if (toggleFriendList.value)
            {
                tab = 1;
                refresh();
            }
        });
        EventDelegate.Add(toggleFriendAdd.onChange, delegate ()
        {
            if (toggleFriendAdd.value)
            {
                tab = 2;
                refresh();
            }
        });
        EventDelegate.Add(toggleFriendApply.onChange, delegate ()
        {
            if (toggleFriendApply.value)
            {
                tab = 3;
                refresh();
            }
        });
        MessageManager.register((int)BookMsg.MsgID.RecFriendListID, recFriendList);
        MessageManager.register((int)BookMsg.MsgID.RecFriendStateID, recFriendState);
        MessageManager.register((int)BookMsg.MsgID.RecSearchPlayerID, recSearchPlayer);
        MessageManager.register((int)BookMsg.MsgID.RecAddFriendID, recAddFriend);
        MessageManager.register((int)BookMsg.MsgID.RecFriendApplyID, recFriendApply);
        MessageManager.register((int)BookMsg.MsgID.RecReplyFriendApplyID, recReplyFriendApply);
        // Server-pushed applications and replies reuse the direct reply handlers, so their
        // payloads are decoded as RecFriendApply and RecReplyFriendApply.
        MessageManager.register((int)BookMsg.MsgID.RecServerPvpFriendApplyID, recFriendApply);
        MessageManager.register((int)BookMsg.MsgID.RecServerPvpFriendReplyID, recReplyFriendApply);
    }

    public void showPanel(bool bShow)
    {
        window.SetActive(bShow);
        if (bShow)
        {
            Global.curPanel = gameObject;
            BgManager.instance.show(BgManager.BgTex.Pvp);
            // The list is fetched only when empty. After that, recReplyFriendApply adds accepted
            // friends to it directly.
            if (Global.userData.friends.Count == 0)
            {
                reqFriendList();
            }
            reqFriendApply();
            reqFriendState();
            // Puts the friend list tab on each time the panel opens.
            toggleFriendList.value = true;
            // Calls reqFriendState by name after five seconds and every five seconds after that.
            // The CancelInvoke in the hide branch uses the same name, so both strings must match
            // the method.
            InvokeRepeating("reqFriendState", 5, 5);
        }
        else
        {
            CancelInvoke("reqFriendState");
        }
    }

    public void reqFriendList()
    {
        BookMsg.ReqFriendList req = new BookMsg.ReqFriendList();
        req.userID = (uint)Global.userData.userID;
        NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
    }

    void recFriendList(int id, byte[] data)
    {
        BookMsg.RecFriendList rec = new BookMsg.RecFriendList(data);
        // Replaces the shared friend list with a copy of the received one.
        Global.userData.friends = new List<BookMsg.PlayerInfo>(rec.listFriend);
        refresh();
    }

    void refresh()
    {
        goSearch.SetActive(tab == 2);
        List<Transform> childs = gridFriend.GetChildList();
        foreach (Transform trans in childs)
        {
            Destroy(trans.gameObject);
        }
        // Tab 2 lists search results, tab 3 lists applications, and any other tab lists friends.
        foreach (BookMsg.PlayerInfo info in tab == 2 ? listSearch : tab == 3 ? listApply : Global.userData.friends)
        {
            NGUITools.AddChild(gridFriend.gameObject, prefabFriend).GetComponent<PvpFriendCell>().setFriendData(info, tab);
        }
        gridFriend.repositionNow = true;
    }

    void reqFriendState()
    {
        BookMsg.ReqFriendState req = new BookMsg.ReqFriendState();
        req.userID = (uint)Global.userData.userID;
        NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
    }

    void recFriendState(int id, byte[] data)
    {
        BookMsg.RecFriendState rec = new BookMsg.RecFriendState(data);
        foreach (BookMsg.FriendState state in rec.listState)
        {
            foreach (BookMsg.PlayerInfo player in Global.userData.friends)
            {
                if (player.userID == state.friendID)
                {
                    break;
                }
            }
        }
        // The grid is redrawn only when the friend list tab is showing.
        if (tab == 1)
        {
            refresh();
        }
    }

    void reqSearchPlayer()
    {
        BookMsg.ReqSearchPlayer req = new BookMsg.ReqSearchPlayer();
        // Sends the raw input text. The search button handler already blocks empty text.
        req.content = inputSearch.value;
        NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
    }

    void recSearchPlayer(int id, byte[] data)
    {
        BookMsg.RecSearchPlayer rec = new BookMsg.RecSearchPlayer(data);
        listSearch = new List<BookMsg.PlayerInfo>(rec.listPlayer);
        refresh();
    }

    public void reqAddFriend(uint playerID)
    {
        BookMsg.ReqAddFriend req = new BookMsg.ReqAddFriend();
        req.userID = (uint)Global.userData.userID;
        req.playerID = playerID;
        NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
    }

    void recAddFriend(int id, byte[] data)
    {
        BookMsg.RecAddFriend rec = new BookMsg.RecAddFriend(data);
        // Only success shows a message; any other result is ignored.
        if (rec.result == 1)
        {
            ConfirmPanel.instance.show("已发送邀请", 1, null, null, false);
        }
    }

    public void reqFriendApply()
    {
        BookMsg.ReqFriendApply req = new BookMsg.ReqFriendApply();
        req.userID = (uint)Global.userData.userID;
        NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
    }

    void recFriendApply(int id, byte[] data)
    {
        BookMsg.RecFriendApply rec = new BookMsg.RecFriendApply(data);
        listApply = new List<BookMsg.PlayerInfo>(rec.listPlayer);
        refresh();
    }

    public void reqReplyFriendApply(uint playerID, byte reply)
    {
        BookMsg.ReqReplyFriendApply req = new BookMsg.ReqReplyFriendApply();
        req.userID = (uint)Global.userData.userID;
        req.playerID = playerID;
        req.reply = reply;
        NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
    }

    void recReplyFriendApply(int id, byte[] data)
    {
        BookMsg.RecReplyFriendApply rec = new BookMsg.RecReplyFriendApply(data);
        // Reply 1 means accepted: the new friend is appended. The list tab is redrawn, and the
        // application tab asks the server for its list again instead of editing listApply locally.
        if (rec.reply == 1)
        {
            Global.userData.friends.Add(rec.friend);
            if (tab == 1)
            {
                refresh();
            }
            else if (tab == 3)
            {
                reqFriendApply();
            }
        }
    }
}
