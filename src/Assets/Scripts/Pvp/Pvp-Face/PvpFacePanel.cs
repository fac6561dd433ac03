/*
 * Runs the face-to-face PvP screen. From a select window the user opens one of three sub-windows:
 * create a room from a book they have passed, or join or watch a room by typing a six-digit number
 * on an on-screen keypad. Awake caches child objects by hierarchy path, and Start wires the button
 * handlers and registers the three server reply handlers with MessageManager, so Awake must run
 * first. Each request goes to the game server through NetManager; a success reply hands a room
 * number to PvpRoomPanel.reqRoomInfo, and a failure shows a ConfirmPanel message. showPanel(false)
 * clears the selection, the book list and the typed digits these handlers share.
 */
using System.Collections.Generic;
using UnityEngine;

public class PvpFacePanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so other panels can reach this one, for example to show it again.
    /// </summary>
    public static PvpFacePanel instance;
    GameObject window, btnBack;
    GameObject windowSelect, btnCreateRoom, btnJoinRoom, btnWatchRoom;
    GameObject windowCreate;
    public GameObject prefabBook;
    UIGrid gridBook;
    UIPopupList popClassify;
    UIInput inputSearch;
    UIButton btnCreateConfirm;
    /// <summary>
    /// Books listed in the create grid. The classify and search filters rebuild it, and hiding the
    /// panel clears it.
    /// </summary>
    List<BookData> books = new List<BookData>();
    /// <summary>
    /// Currently highlighted cell in the create grid. While it is null the create confirm button
    /// stays disabled.
    /// </summary>
    PvpBookCell selCell;
    GameObject windowJoin;
    /// <summary>
    /// Six digit slots for the room to join. They are indexed by the current length of joinPwd, so
    /// there must be at least six.
    /// </summary>
    public UILabel[] joinPassword;
    /// <summary>
    /// Ten digit keys. Each key's GameObject name must parse as an integer, because Start passes
    /// int.Parse(go.name) to the keypad handler.
    /// </summary>
    public GameObject[] joinKeyboard;
    UIButton btnJoinConfirm;
    GameObject btnJoinBackspace;
    GameObject windowWatch;
    public UILabel[] watchPassword;
    public GameObject[] watchKeyboard;
    UIButton btnWatchConfirm;
    GameObject btnWatchBackspace;
    /// <summary>
    /// Digits typed so far for the room to join, from zero to six characters. The same string is
    /// sent as the room number and is reused after a successful reply.
    /// </summary>
    string joinPwd = string.Empty;
    string watchPwd = string.Empty;
    void Awake()
    {
        instance = this;
        // These paths must match the prefab hierarchy. If a child is missing, Find returns null
        // and the following member access throws.
        window = transform.Find("Window").gameObject;
        btnBack = window.transform.Find("BackButton").gameObject;
        windowSelect = window.transform.Find("SelectWindow").gameObject;
        btnCreateRoom = windowSelect.transform.Find("CreateButton").gameObject;
        btnJoinRoom = windowSelect.transform.Find("JoinButton").gameObject;
        btnWatchRoom = windowSelect.transform.Find("WatchButton").gameObject;
        windowCreate = window.transform.Find("CreateWindow").gameObject;
        gridBook = windowCreate.transform.Find("ScrollView/Grid").GetComponent<UIGrid>();
        popClassify = windowCreate.transform.Find("Classify").GetComponent<UIPopupList>();
        inputSearch = windowCreate.transform.Find("Search/Input").GetComponent<UIInput>();
        btnCreateConfirm = windowCreate.transform.Find("ConfirmButton").GetComponent<UIButton>();
        windowJoin = window.transform.Find("JoinWindow").gameObject;
        btnJoinConfirm = windowJoin.transform.Find("ConfirmButton").GetComponent<UIButton>();
        // The child is looked up by this exact name, so renaming it in the scene breaks this
        // lookup and the matching one for the watch window.
        btnJoinBackspace = windowJoin.transform.Find("BaskspaceButton").gameObject;
        windowWatch = window.transform.Find("WatchWindow").gameObject;
        btnWatchConfirm = windowWatch.transform.Find("ConfirmButton").GetComponent<UIButton>();
        btnWatchBackspace = windowWatch.transform.Find("BaskspaceButton").gameObject;
    }
    void Start()
    {
        UIEventListener.Get(btnBack).onClick = delegate (GameObject go)
        {
            showPanel(false);
            PvpMainPanel.instance.showPanel(true);
        };
        // Disables confirm until a book is picked, then fills books with every passed book id that
        // DataManager resolves. Ids it returns null for are skipped.
        UIEventListener.Get(btnCreateRoom).onClick = delegate (GameObject go)
        {
            windowSelect.SetActive(false);
            windowCreate.SetActive(true);
            btnCreateConfirm.isEnabled = false;
            for (int n = 0; n < Global.userData.passBooks.Count; n++)
            {
                BookData bookData = DataManager.instance.getBookData((int)Global.userData.passBooks[n]);
                if (bookData == null)
                {
                    continue;
                }
                books.Add(bookData);
            }
            refreshBook();
        };
        UIEventListener.Get(btnJoinRoom).onClick = delegate (GameObject go)
        {
            windowSelect.SetActive(false);
            windowJoin.SetActive(true);
            // Blanks each digit slot and hides its highlight so the keypad starts visually empty.
            foreach (UILabel lab in joinPassword)
            {
                lab.text = string.Empty;
                lab.transform.Find("Sel").gameObject.SetActive(false);
            }
            btnJoinConfirm.isEnabled = false;
        };
        UIEventListener.Get(btnWatchRoom).onClick = delegate (GameObject go)
        {
            windowSelect.SetActive(false);
            windowWatch.SetActive(true);
            foreach (UILabel lab in watchPassword)
            {
                lab.text = string.Empty;
                lab.transform.Find("Sel").gameObject.SetActive(false);
            }
            btnWatchConfirm.isEnabled = false;
        };
        // Both filters rebuild books from scratch, so they do not combine; a category change also
        // blanks the search text.
        EventDelegate.Add(popClassify.onChange, onPopChange);
        EventDelegate.Add(inputSearch.onChange, onSearchChange);
        UIEventListener.Get(btnCreateConfirm.gameObject).onClick = reqCreateRoom;
        // The loop binds exactly ten keys, so joinKeyboard must have at least ten entries.
        for (int n = 0; n < 10; n++)
        {
            UIEventListener.Get(joinKeyboard[n]).onClick = delegate (GameObject go)
            {
                clkJoinKeyboard(int.Parse(go.name));
            };
        }
        UIEventListener.Get(btnJoinConfirm.gameObject).onClick = reqJoinRoom;
        // -1 is the value clkJoinKeyboard treats as backspace.
        UIEventListener.Get(btnJoinBackspace).onClick = delegate (GameObject go)
        {
            clkJoinKeyboard(-1);
        };
        for (int n = 0; n < 10; n++)
        {
            UIEventListener.Get(watchKeyboard[n]).onClick = delegate (GameObject go)
            {
                clkWatchKeyboard(int.Parse(go.name));
            };
        }
        UIEventListener.Get(btnWatchConfirm.gameObject).onClick = reqWatchRoom;
        UIEventListener.Get(btnWatchBackspace).onClick = delegate (GameObject go)
        {
            clkWatchKeyboard(-1);
        };
        // Replies arrive later, keyed by message id. The join and watch handlers read joinPwd and
        // watchPwd when the reply arrives.
        MessageManager.register((int)BookMsg.MsgID.RecFaceCreateRoomID, recCreateRoom);
        MessageManager.register((int)BookMsg.MsgID.RecFaceJoinRoomID, recJoinRoom);
        MessageManager.register((int)BookMsg.MsgID.RecFaceWatchRoomID, recWatchRoom);
    }

    /// <summary>
    /// Showing always returns to the select window with all three sub-windows hidden, and marks
    /// this panel as current. Hiding drops the selected cell, the book list and both typed numbers.
    /// </summary>
    public void showPanel(bool bShow)
    {
        window.SetActive(bShow);
        if (bShow)
        {
            Global.curPanel = gameObject;
            BgManager.instance.show(BgManager.BgTex.Pvp);
            windowSelect.SetActive(true);
            windowCreate.SetActive(false);
            windowJoin.SetActive(false);
            windowWatch.SetActive(false);
        }
        else
        {
            selCell = null;
            books.Clear();
            joinPwd = string.Empty;
            watchPwd = string.Empty;
        }
    }

    /// <summary>
    /// Destroys every grid child, then adds one prefabBook cell per entry in books; clicking a cell
    /// calls selBook. The filter callers follow this with cancelSelBook because the previously
    /// selected cell is among the destroyed ones. Setting repositionNow asks UIGrid to lay out the
    /// new children.
    /// </summary>
    void refreshBook()
    {
        List<Transform> childs = gridBook.GetChildList();
        foreach (Transform trans in childs)
        {
            Destroy(trans.gameObject);
        }
        GameObject goCell = null;
        PvpBookCell scriptCell = null;
        for (int n = 0; n < books.Count; n++)
        {
            goCell = NGUITools.AddChild(gridBook.gameObject, prefabBook);
            scriptCell = goCell.GetComponent<PvpBookCell>();
            scriptCell.setBook(books[n], new PvpBookCell.OnClkCell(selBook));
        }
        gridBook.repositionNow = true;
    }

    /// <summary>
    /// Keeps a single highlight: the previous cell is unhighlighted before the new one is marked,
    /// and create then becomes possible.
    /// </summary>
    public void selBook(PvpBookCell cell)
    {
        if (selCell != null)
        {
            selCell.selBook(false);
        }
        selCell = cell;
        selCell.selBook(true);
        btnCreateConfirm.isEnabled = true;
    }

    void cancelSelBook()
    {
        if (selCell != null)
        {
            selCell.selBook(false);
        }
        selCell = null;
        btnCreateConfirm.isEnabled = false;
    }

    /// <summary>
    /// Keeps the passed books whose type matches the chosen category label. For example, the label
    /// tied to type 3 keeps only books with type 3, and the first label keeps every resolved book.
    /// The comparison uses the exact label text, including the spaces inside each label.
    /// </summary>
    void onPopChange()
    {
        inputSearch.value = string.Empty;
        books.Clear();
        for (int n = 0; n < Global.userData.passBooks.Count; n++)
        {
            BookData book = DataManager.instance.getBookData((int)Global.userData.passBooks[n]);
            if (book == null)
            {
                continue;
            }
            if (popClassify.value == "全    部" ||
                (popClassify.value == "童    话" && book.type == 1) ||
                (popClassify.value == "寓    言" && book.type == 2) ||
                (popClassify.value == "故    事" && book.type == 3) ||
                (popClassify.value == "诗    歌" && book.type == 4) ||
                (popClassify.value == "文    学" && book.type == 5) ||
                (popClassify.value == "科    普" && book.type == 6))
            {
                books.Add(book);
            }
        }
        refreshBook();
        cancelSelBook();
    }

    /// <summary>
    /// Keeps passed books whose name contains the search text, using string.Contains, which is an
    /// ordinal, case-sensitive match. Empty text keeps every resolved book. The category choice is
    /// not applied here.
    /// </summary>
    void onSearchChange()
    {
        books.Clear();
        for (int n = 0; n < Global.userData.passBooks.Count; n++)
        {
            BookData book = DataManager.instance.getBookData((int)Global.userData.passBooks[n]);
            if (book == null)
            {
                continue;
            }
            if (inputSearch.value.Length == 0 || book.bookName.Contains(inputSearch.value))
            {
                books.Add(book);
            }
        }
        refreshBook();
        cancelSelBook();
    }

    /// <summary>
    /// Without a selected book nothing is sent, so the request always carries a real book id.
    /// </summary>
    void reqCreateRoom(GameObject go)
    {
        if (selCell == null)
        {
            return;
        }
        BookMsg.ReqFaceCreateRoom req = new BookMsg.ReqFaceCreateRoom();
        req.userID = (uint)Global.userData.userID;
        req.bookID = (uint)selCell.bookID;
        NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
    }

    /// <summary>
    /// Result 1 means the room was created; unlike join and watch, the room id comes from the reply
    /// itself.
    /// </summary>
    void recCreateRoom(int id, byte[] data)
    {
        BookMsg.RecFaceCreateRoom rec = new BookMsg.RecFaceCreateRoom(data);
        if (rec.result == 1)
        {
            PvpRoomPanel.instance.reqRoomInfo(rec.roomID);
        }
        else
        {
            ConfirmPanel.instance.show("创建房间失败", 1, null, null, false);
        }
    }

    /// <summary>
    /// A value from 0 to 9 appends a digit and -1 removes the last one. Example: with "123" typed,
    /// pressing 4 fills slot 3 and gives "1234"; backspace then shortens the string to "123" and
    /// clears slot 3, because the slot index equals the new length. Confirm is enabled only at
    /// exactly six digits, and any backspace disables it again.
    /// </summary>
    void clkJoinKeyboard(int num)
    {
        if (num == -1)
        {
            if (joinPwd.Length == 0)
            {
                return;
            }
            joinPwd = joinPwd.Substring(0, joinPwd.Length - 1);
            joinPassword[joinPwd.Length].text = string.Empty;
            joinPassword[joinPwd.Length].transform.Find("Sel").gameObject.SetActive(false);
            btnJoinConfirm.isEnabled = false;
        }
        else
        {
            if (joinPwd.Length == 6)
            {
                return;
            }
            joinPassword[joinPwd.Length].text = num.ToString();
            joinPassword[joinPwd.Length].transform.Find("Sel").gameObject.SetActive(true);
            // Appends the digit's decimal text to the string.
            joinPwd += num;
            if (joinPwd.Length == 6)
            {
                btnJoinConfirm.isEnabled = true;
            }
        }
    }

    /// <summary>
    /// Six digits always fit in a uint, since the largest is 999999. Leading zeros are dropped by
    /// the parse, so "007123" sends 7123.
    /// </summary>
    void reqJoinRoom(GameObject go)
    {
        if (joinPwd.Length != 6)
        {
            return;
        }
        BookMsg.ReqFaceJoinRoom req = new BookMsg.ReqFaceJoinRoom();
        req.userID = (uint)Global.userData.userID;
        req.roomID = uint.Parse(joinPwd);
        NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
    }

    void recJoinRoom(int id, byte[] data)
    {
        BookMsg.RecFaceJoinRoom rec = new BookMsg.RecFaceJoinRoom(data);
        if (rec.result == 1)
        {
            // The room id comes from the typed digits, not from the reply.
            PvpRoomPanel.instance.reqRoomInfo(uint.Parse(joinPwd));
        }
        else if (rec.result == -1)
        {
            ConfirmPanel.instance.show("不存在的房间，请重新输入", 1, null, null, false);
        }
        else if (rec.result == -2)
        {
            ConfirmPanel.instance.show("房间位置已满，无法加入", 1, null, null, false);
        }
        else if (rec.result == -3)
        {
            ConfirmPanel.instance.show("比赛已经开始，无法加入", 1, null, null, false);
        }
        else
        {
            ConfirmPanel.instance.show("加入房间失败", 1, null, null, false);
        }
    }

    /// <summary>
    /// Works like the join keypad handler, but acts on watchPwd, watchPassword and the watch
    /// confirm button.
    /// </summary>
    void clkWatchKeyboard(int num)
    {
        if (num == -1)
        {
            if (watchPwd.Length == 0)
            {
                return;
            }
            watchPwd = watchPwd.Substring(0, watchPwd.Length - 1);
            watchPassword[watchPwd.Length].text = string.Empty;
            watchPassword[watchPwd.Length].transform.Find("Sel").gameObject.SetActive(false);
            btnWatchConfirm.isEnabled = false;
        }
        else
        {
            if (watchPwd.Length == 6)
            {
                return;
            }
            watchPassword[watchPwd.Length].text = num.ToString();
            watchPassword[watchPwd.Length].transform.Find("Sel").gameObject.SetActive(true);
            watchPwd += num;
            if (watchPwd.Length == 6)
            {
                btnWatchConfirm.isEnabled = true;
            }
        }
    }

    /// <summary>
    /// Works like the join request: it needs exactly six digits, and those digits are parsed into
    /// the room id.
    /// </summary>
    void reqWatchRoom(GameObject go)
    {
        if (watchPwd.Length != 6)
        {
            return;
        }
        BookMsg.ReqFaceWatchRoom req = new BookMsg.ReqFaceWatchRoom();
        req.userID = (uint)Global.userData.userID;
        req.roomID = uint.Parse(watchPwd);
        NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
    }

    /// <summary>
    /// Result 1 moves on to the room using the typed number. Results -1 and -2 each show their own
    /// message, and any other result not handled above shows a general failure message.
    /// </summary>
    void recWatchRoom(int id, byte[] data)
    {
        BookMsg.RecFaceWatchRoom rec = new BookMsg.RecFaceWatchRoom(data);
        if (rec.result == 1)
        {
            PvpRoomPanel.instance.reqRoomInfo(uint.Parse(watchPwd));
        }
        else if (rec.result == 2)
        {
        }
        else if (rec.result == -1)
        {
            ConfirmPanel.instance.show("不存在的房间，请重新输入", 1, null, null, false);
        }
        else if (rec.result == -2)
        {
            ConfirmPanel.instance.show("观战人数已满，无法加入", 1, null, null, false);
        }
        else
        {
            ConfirmPanel.instance.show("加入观战失败", 1, null, null, false);
        }
    }
}
