/*
 * Runs the PvP hall: the top bar, the rank list, the brain point counter, and buttons that lead to
 * the face, friend, leisure and school activity panels. The reply to reqEnterHall stores the PvP
 * score, brain points and cleared books in Global.userData. It then opens this panel, requests
 * ranks and downloads any cleared book missing locally. Each req method sends a BookMsg to the
 * game server, and its reply arrives through a handler registered in Start, which updates widgets
 * or the rankInfo and waitSeconds state. Two coroutines run here: a brain point recovery countdown
 * and a wait-for-match counter. Hiding the panel stops both.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using BookMsg;
using Object = UnityEngine.Object;

public class PvpMainPanel : MonoBehaviour
{
    /// <summary>
    /// Singleton set in Awake; other panels and rank cells call back into the hall through it.
    /// </summary>
    public static PvpMainPanel instance;

    GameObject window;
    GameObject windowMain;//包含PvP排行，匹配按钮和挑战按钮

    UILabel labelName;
    UILabel labelClass;
    UISprite spriteHead;
    UILabel labelPvpScore;

    UISprite[] spriteBrainPoint;
    UILabel labelBrainPoint;
    GameObject btnBrain;//脑力值充值

    GameObject btnSetting;
    GameObject btnBack;

    public GameObject prefabRank;
    UIGrid gridRank;//排行榜
    GameObject nodeMyRank;//我的排行

    UIToggle toggleRankClass;//班级榜
    UIToggle toggleRankPvp;//总榜

    GameObject btnFace;//好友
    GameObject btnAutomatch;//匹配
    GameObject btnFriend, btnLeisure, btnSchoolActivity;//好友、休闲模式、学校活动

    //等待匹配
    GameObject windowWaitMatch;
    UILabel labelWaitSeconds;
    GameObject btnCancelAutomatch;//取消匹配

    //所有排行中头像对应的玩家
    GameObject windowPlayerInfo;
    UISprite playerHead;
    UILabel playerName;
    UILabel playerClass;
    UILabel playerPvpScore;
    UILabel playerRank;
    GameObject playerBtn;

    /// <summary>
    /// Last rank reply. It is null until the first reply arrives, and refreshRank does nothing
    /// while it is null.
    /// </summary>
    BookMsg.RecPvpRank rankInfo = null;
    /// <summary>
    /// Seconds shown while waiting for a match. reqAutomatch resets it and waitMatchTimer advances
    /// it.
    /// </summary>
    int waitSeconds;

    void Awake()
    {
        instance = this;

        window = transform.Find("Window").gameObject;
        windowMain = window.transform.Find("WindowMain").gameObject;

        btnBack = window.transform.Find("Top/BackButton").gameObject;

        labelName = window.transform.Find("Top/Account/Name").GetComponent<UILabel>();
        labelClass = window.transform.Find("Top/Account/Class").GetComponent<UILabel>();
        spriteHead = window.transform.Find("Top/Account/Head").GetComponent<UISprite>();
        labelPvpScore = window.transform.Find("Top/Score").GetComponent<UILabel>();

        gridRank = windowMain.transform.Find("Ranking/ScrollView/Grid").GetComponent<UIGrid>();
        nodeMyRank = windowMain.transform.Find("Ranking/MyRank").gameObject;

        // Icon order comes from GetComponentsInChildren. recBrainPoint indexes 0 to 4, so the Icon
        // node needs at least five sprites.
        spriteBrainPoint = window.transform.Find("Top/Brain/Icon").GetComponentsInChildren<UISprite>();
        labelBrainPoint = window.transform.Find("Top/Brain/Time").GetComponent<UILabel>();
        btnBrain = window.transform.Find("Top/Brain/Add").gameObject;
        btnSetting = window.transform.Find("Top/SettingButton").gameObject;

        toggleRankClass = windowMain.transform.Find("Ranking/Toggles/Class").GetComponent<UIToggle>();
        toggleRankPvp = windowMain.transform.Find("Ranking/Toggles/Pvp").GetComponent<UIToggle>();

        btnFace = windowMain.transform.Find("FaceButton").gameObject;
        btnAutomatch = windowMain.transform.Find("AutomatchButton").gameObject;
        btnFriend = windowMain.transform.Find("FriendButton").gameObject;
        btnLeisure = windowMain.transform.Find("LeisureButton").gameObject;
        btnSchoolActivity = windowMain.transform.Find("SchoolActivityButton").gameObject;

        windowWaitMatch = window.transform.Find("WindowWaitMatch").gameObject;
        labelWaitSeconds = windowWaitMatch.transform.Find("Timer").GetComponent<UILabel>();
        btnCancelAutomatch = windowWaitMatch.transform.Find("CancelButton").gameObject;

        windowPlayerInfo = window.transform.Find("WindowPlayerInfo").gameObject;
        playerHead = windowPlayerInfo.transform.Find("Head").GetComponent<UISprite>();
        playerName = windowPlayerInfo.transform.Find("Head/Name").GetComponent<UILabel>();
        playerClass = windowPlayerInfo.transform.Find("Head/Class").GetComponent<UILabel>();
        playerPvpScore = windowPlayerInfo.transform.Find("Score").GetComponent<UILabel>();
        playerRank = windowPlayerInfo.transform.Find("Rank").GetComponent<UILabel>();
        playerBtn = windowPlayerInfo.transform.Find("ButtonConfirm").gameObject;
    }

    void Start()
    {
        // Each navigation button hides this panel before it shows the target panel.
        UIEventListener.Get(btnFace).onClick = (go) =>
        {
            showPanel(false);
            PvpFacePanel.instance.showPanel(true);
        };

        UIEventListener.Get(btnFriend).onClick = (go) =>
        {
            showPanel(false);
            PvpFriendPanel.instance.showPanel(true);
        };

        UIEventListener.Get(btnLeisure).onClick = (go) =>
        {
            showPanel(false);
            PvpLeisureModePanel.instance.showPanel(true);
        };

        UIEventListener.Get(btnSchoolActivity).onClick = (go) =>
        {
            showPanel(false);
            SchoolActivityCreatePanel.instance.showPanel(true);
        };

        UIEventListener.Get(btnAutomatch).onClick = (go) =>
        {
            ConfirmPanel.instance.show("敬请期待！");
        };

        UIEventListener.Get(btnBack).onClick = (go) =>
        {
            showPanel(false);
            MainPanel.instance.showPanel(true);
        };

        // Cancel only sends the request; the wait window closes when recCancelAutomatch arrives.
        UIEventListener.Get(btnCancelAutomatch).onClick = (go) =>
        {
            reqCancelAutomatch();
        };

        UIEventListener.Get(playerBtn).onClick = (go) =>
        {
            windowPlayerInfo.SetActive(false);
        };

        MessageManager.register((int)SocketCmdEnum.REC_ENTER_HALL, recEnterHall);
        MessageManager.register((int)SocketCmdEnum.REC_PVP_RANK, recPvpRank);
        MessageManager.register((int)SocketCmdEnum.REC_AUTO_MATCH, recAutomatch);
        MessageManager.register((int)SocketCmdEnum.REC_CANCEL_AUTO_MATCH, recCancelAutomatch);
        MessageManager.register((int)SocketCmdEnum.REC_PVP_INFO, recPvpInfo);
        MessageManager.register((int)SocketCmdEnum.REC_PVP_BOOKS, recPvpBooks);
        MessageManager.register((int)SocketCmdEnum.REC_BRAIN_POINT, recBrainPoint);
    }

    //进入竞技场大厅
    public void showPanel(bool bShow)
    {
        // Showing resets to the main view with the wait window hidden, redraws the top bar from
        // Global.userData and requests fresh brain points. Hiding stops all coroutines, which ends
        // both the countdown and the wait counter.
        window.SetActive(bShow);
        if (bShow)
        {
            Global.curPanel = gameObject;
            BgManager.instance.show(BgManager.BgTex.Pvp);
            windowMain.SetActive(true);
            windowWaitMatch.SetActive(false);

            // The displayed character is keyed by this object's name.
            CharacterManager.instance.show(name);

            refreshTop();
            reqBrainPoint();
        }
        else
        {
            CharacterManager.instance.hide();
            StopAllCoroutines();
        }
    }

    /// <summary>
    /// Public entry into the hall. The panel opens only when recEnterHall accepts the reply.
    /// </summary>
    public void reqEnterHall()
    {
        BookMsg.ReqEnterHall req = new BookMsg.ReqEnterHall();
        req.userID = (uint)Global.userData.userID;
        NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
    }

    void recEnterHall(int id, byte[] data)
    {
        var rec = new BookMsg.RecEnterHall(data);
        // A result of -1 shows the message and returns, so userData is left unchanged and the
        // panel stays closed.
        if (rec.result == -1)
        {
            ConfirmPanel.instance.show("没有通关的书，无法进入竞技场！");
            return;
        }

        Global.userData.pvpScore = (int)rec.pvpScore;
        Global.userData.brainPoint = (int)rec.brainPoint;
        // new List copies the reply's IDs into userData.
        Global.userData.passBooks = new List<uint>(rec.listBooks);

        refreshTop();
        // MainPanel hides before this panel shows, so Global.curPanel ends up pointing at this
        // panel; the rank request follows.
        MainPanel.instance.showPanel(false);
        showPanel(true);
        reqPvpRank();


        // Collects cleared book IDs that DataManager has no data for. For example, passBooks [3,
        // 7] with only book 3 stored locally gives downList [7].
        List<int> downList = new List<int>();
        foreach (var item in Global.userData.passBooks)
        {
            var bookData = DataManager.instance.getBookData((int)item);
            if (bookData == null)
            {
                downList.Add((int)item);
            }
        }

        if (downList.Count > 0)
        {
            // The notice stays up until the download callback hides it.
            ConfirmPanel.instance.show("正在下载书目。。。", 0);
            BookManager.instance.downloadBooks(downList, () =>
            {
                ConfirmPanel.instance.hide(false);
            });
        }
    }

    void refreshTop()
    {
        Global.setHead(spriteHead);
        Global.setClass(labelClass);
        labelName.text = Global.userData.name;
        labelPvpScore.text = Global.userData.pvpScore.ToString();
    }

    void reqPvpRank()
    {
        BookMsg.ReqPvpRank req = new BookMsg.ReqPvpRank();
        req.userID = (uint)Global.userData.userID;
        req.schoolID = (uint)Global.userData.schoolID;
        req.gradeID = (uint)Global.userData.gradeID;
        NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
    }

    void recPvpRank(int id, byte[] data)
    {
        rankInfo = new BookMsg.RecPvpRank(data);
        refreshRank();
    }

    /// <summary>
    /// Destroys the previous rows and adds one PvpRankCell per listPvpRank entry. The player's own
    /// row goes under nodeMyRank only when selfRank has a nonzero userID.
    /// </summary>
    void refreshRank()
    {
        if (rankInfo == null)
        {
            return;
        }

        List<Transform> child = gridRank.GetChildList();
        foreach (Transform go in child)
        {
            Object.Destroy(go.gameObject);
        }

        // Each refresh adds at most one row here, so only child 0 is removed.
        if (nodeMyRank.transform.childCount > 0)
        {
            Object.Destroy(nodeMyRank.transform.GetChild(0).gameObject);
        }

        GameObject goCell = null;
        PvpRankCell cell = null;
        for (int i = 0; i < rankInfo.listPvpRank.Count; i++)
        {
            goCell = NGUITools.AddChild(gridRank.gameObject, prefabRank);
            cell = goCell.GetComponent<PvpRankCell>();
            // i + 1 makes ranks 1-based; PvpRankCell gives rank 1 its own background.
            cell.setPvpData(rankInfo.listPvpRank[i], i + 1);
        }

        if (rankInfo.selfRank.userID != 0)
        {
            goCell = NGUITools.AddChild(nodeMyRank, prefabRank);
            cell = goCell.GetComponent<PvpRankCell>();
            // No rank is passed, so the cell gets the default of 0, which PvpRankCell labels with
            // a different title.
            cell.setPvpData(rankInfo.selfRank);
        }

        gridRank.repositionNow = true;
    }

    void reqBrainPoint()
    {
        BookMsg.ReqBrainPoint req = new BookMsg.ReqBrainPoint();
        req.userID = (uint)Global.userData.userID;
        NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
    }

    void recBrainPoint(int id, byte[] data)
    {
        var rec = new BookMsg.RecBrainPoint(data);

        spriteBrainPoint[0].spriteName = (rec.brainPoint > 0) ? "脑力图标" : "脑力图标";
        spriteBrainPoint[1].spriteName = (rec.brainPoint > 1) ? "脑力图标" : "脑力图标";
        spriteBrainPoint[2].spriteName = (rec.brainPoint > 2) ? "脑力图标" : "脑力图标";
        spriteBrainPoint[3].spriteName = (rec.brainPoint > 3) ? "脑力图标" : "脑力图标";
        spriteBrainPoint[4].spriteName = (rec.brainPoint > 4) ? "脑力图标" : "脑力图标";

        // recoverTime 0 means the points need no recovery, so the label reads MAX and no countdown
        // starts. Otherwise the label shows the remaining seconds and the countdown restarts.
        if (rec.recoverTime == 0)
        {
            labelBrainPoint.text = "MAX";
        }
        else
        {
            labelBrainPoint.text = Global.formatTime((int)rec.recoverTime);
            // Stopping by name first leaves a single countdown running when a reply arrives during
            // an active one. The string form of StopCoroutine only stops coroutines started by
            // string, so StartCoroutine uses the name too.
            StopCoroutine("brainPointTimer");
            StartCoroutine("brainPointTimer", (int)rec.recoverTime);
        }
    }

    /// <summary>
    /// Ticks once per second. A start of 3 shows 2, 1 and then 0, and then requests brain points
    /// again; the reply may start a new countdown.
    /// </summary>
    IEnumerator brainPointTimer(int time)
    {
        while (time > 0)
        {
            yield return new WaitForSeconds(1);
            time--;
            labelBrainPoint.text = Global.formatTime(time);
        }

        reqBrainPoint();
    }

    /// <summary>
    /// Sends the request, opens the wait window with the counter at zero and starts waitMatchTimer.
    /// recAutomatch or recCancelAutomatch closes the window.
    /// </summary>
    void reqAutomatch()
    {
        BookMsg.ReqAutoMatch req = new BookMsg.ReqAutoMatch();
        req.userID = (uint)Global.userData.userID;
        NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);

        windowWaitMatch.SetActive(true);
        waitSeconds = 0;
        labelWaitSeconds.text = Global.formatTime(waitSeconds);
        StartCoroutine("waitMatchTimer");
    }

    void recAutomatch(int id, byte[] data)
    {
        var rec = new BookMsg.RecAutoMatch(data);
        // A result of -1 shows the brain point message; any other result starts the room given by
        // roomID in Pvp11Panel. In both cases the wait window then closes and the counter stops.
        if (rec.result == -1)
        {
            ConfirmPanel.instance.show("脑力值不足，请稍后再来！");
        }

        else
        {
            Pvp11Panel.instance.begin(rec.roomID);
        }

        windowWaitMatch.SetActive(false);
        StopCoroutine("waitMatchTimer");
    }

    /// <summary>
    /// Runs until it is stopped by name in recAutomatch or recCancelAutomatch, or by
    /// StopAllCoroutines in showPanel(false).
    /// </summary>
    IEnumerator waitMatchTimer()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
            waitSeconds++;
            labelWaitSeconds.text = Global.formatTime(waitSeconds);
        }
    }

    void reqCancelAutomatch(bool noscore = false)
    {
        BookMsg.ReqCancelAutoMatch req = new BookMsg.ReqCancelAutoMatch();
        req.userID = (uint)Global.userData.userID;
        NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
    }

    void recCancelAutomatch(int id, byte[] data)
    {
        var rec = new BookMsg.RecCancelAutoMatch(data);
        windowWaitMatch.SetActive(false);
        StopCoroutine("waitMatchTimer");
    }

    /// <summary>
    /// PvpRankCell clicks call this with that row's userID. The reply fills and opens
    /// windowPlayerInfo, which playerBtn closes.
    /// </summary>
    public void reqPvpInfo(uint playerID)
    {
        BookMsg.ReqPvpInfo req = new BookMsg.ReqPvpInfo();
        req.userID = playerID;
        NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
    }

    void recPvpInfo(int id, byte[] data)
    {
        var rec = new BookMsg.RecPvpInfo(data);
        windowPlayerInfo.SetActive(true);
        Global.setHead(playerHead, rec.clothID, rec.sex);
        playerName.text = rec.name;
        Global.setClass(playerClass, rec.gradeNo, rec.classNo);
        playerPvpScore.text = rec.pvpScore.ToString();
        playerRank.text = rec.pvpRank.ToString();
    }

    public void reqPvpBooks()
    {
        BookMsg.ReqPvpBooks req = new BookMsg.ReqPvpBooks();
        req.userID = (uint)Global.userData.userID;
        NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
    }

    void recPvpBooks(int id, byte[] data)
    {
        var rec = new BookMsg.RecPvpBooks(data);
        
    }
}
