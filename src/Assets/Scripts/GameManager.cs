/*
 * Builds the whole client at startup. Awake reads the key=value settings and creates the UI,
 * background and download camera trees. It adds every manager and panel as a named child, then
 * sets each panel's starting visibility and trims scene arrays to the counts the UI uses. Start
 * reads the device MAC and fingerprint support through the Android activity, loads cached school
 * flags, fetches version.txt, creates the sound, character and effect managers and shows the login
 * panel. It then connects to ask which school owns this MAC; that reply stores the school and may
 * start an automatic login.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// 游戏入口（HotUpdate 加到场景根 GameManager 上）：建界面与各管理器，读配置，
/// 取版本信息、初始化资源，向服务器查询本机所属学校，显示登录界面
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set first in Awake, before any manager or panel is created.
    /// </summary>
    public static GameManager instance;

    // 配置（Resources/settings，每行 key=value）
    [HideInInspector]
    public string server = string.Empty;            // 外网游戏服务器 host:port（Global.release）
    [HideInInspector]
    public string serverIntranet = string.Empty;    // 内网游戏服务器 host:port
    [HideInInspector]
    public string webUrl = string.Empty;            // 资源服务器，如 http://host:port/
    [HideInInspector]
    public string ftpUrl = string.Empty;            // 头像图片 FTP 目录
    [HideInInspector]
    public string mailServer = string.Empty;        // 日志邮件 SMTP host:port
    [HideInInspector]
    public string mailTo = string.Empty;            // 日志邮件收件人

    /// <summary>
    /// 版本信息（version.txt，每行 name=version），取不到时为空
    /// </summary>
    public Dictionary<string, string> versionInfo = new Dictionary<string, string>();

    void Awake()
    {
        instance = this;
        // Settings are read before anything else, so the URLs and server addresses are ready for
        // loadVersion and connectServer.
        readSettings();

        GameObject uiRoot = new GameObject("UI Root");
        // Each of the three roots gets its own Camera child.
        addChild(uiRoot, "Camera").AddComponent<Camera>();
        GameObject anchor = addChild(uiRoot, "Anchor");
        addChild(anchor, "Effect");
        // addPanel and addManager create a child named after the component type, for example a
        // child called NetManager under this object.
        addPanel<DebugManager>(anchor);

        addManager<NetManager>();
        addManager<DataManager>();
        addManager<AssetManager>();
        addManager<BookManager>();
        addManager<LogManager>();
        addManager<FaceManager>();
        addManager<AntiAddiction>();

        GameObject uiBg = new GameObject("UI Bg");
        addChild(uiBg, "Camera").AddComponent<Camera>();
        GameObject bgAnchor = addChild(uiBg, "Anchor");
        addChild(bgAnchor, "Effect");
        GameObject bg = addChild(bgAnchor, "BgManager");
        bg.AddComponent<UITexture>();
        bg.AddComponent<BgManager>();

        GameObject download = new GameObject("Download");
        addChild(download, "Camera").AddComponent<Camera>();

        // LoginPanel is left out of the panels array, so its Window is not hidden by the loop
        // below.
        addPanel<LoginPanel>(anchor);
        Component[] panels =
        {
            addPanel<MainPanel>(anchor),
            addPanel<AccountPanel>(anchor),
            addPanel<BooksPanel>(anchor),
            addPanel<ChapterPanel>(anchor),
            addPanel<AnswerPanel>(anchor),
            addPanel<ResultPanel>(anchor),
            addPanel<ExamPanel>(anchor),
            addPanel<CheckinPanel>(anchor),
            addPanel<BagPanel>(anchor),
            addPanel<MallPanel>(anchor),
            addPanel<RankPanel>(anchor),
            addPanel<UsrInfoPanel>(anchor),
            addPanel<PvpMainPanel>(anchor),
            addPanel<PvpFacePanel>(anchor),
            addPanel<PvpRoomPanel>(anchor),
            addPanel<Pvp11Panel>(anchor),
            addPanel<PvpResultPanel>(anchor),
            addPanel<PvpFriendPanel>(anchor),
            addPanel<PvpLeisureModePanel>(anchor),
            addPanel<SchoolActivityPanel>(anchor),
            addPanel<SchoolActivityCreatePanel>(anchor),
            addPanel<AnnouncePanel>(anchor),
            addPanel<BlackPanel>(anchor),
            addPanel<Keyboard>(anchor),
            addPanel<ConfirmPanel>(anchor),
            addPanel<DownloadPanel>(anchor),
        };
        Backdoor backdoor = addPanel<Backdoor>(anchor);

        // 界面初始状态：除登录界面外都隐藏，弹出的小窗口隐藏
        foreach (Component panel in panels)
        {
            // Every listed panel needs a child named Window. A failed Find returns null, and the
            // access throws.
            panel.transform.Find("Window").gameObject.SetActive(false);
        }
        LoginPanel.instance.duplicateWindow.SetActive(false);
        LoginPanel.instance.btnFinger.SetActive(false);
        LoginPanel.instance.btnQrcode.SetActive(false);
        LoginPanel.instance.btnFace.SetActive(false);
        MainPanel.instance.windowSetting.SetActive(false);
        MainPanel.instance.windowSound.SetActive(false);
        MainPanel.instance.windowModifyPwd.SetActive(false);
        MainPanel.instance.UIRoot = uiRoot;
        BooksPanel.instance.windowSearch.SetActive(false);
        AccountPanel.instance.windowHint.SetActive(false);
        ChapterPanel.instance.hintWindow.SetActive(false);
        // startsActive makes these toggles begin selected when their panel first opens.
        BagPanel.instance.toggleItem.startsActive = true;
        MallPanel.instance.toggleItem.startsActive = true;
        RankPanel.instance.toggleBook.startsActive = true;
        AnnouncePanel.instance.goLoginAnnounce.SetActive(false);
        // 登录公告不在滚动公告的窗口里；滚动公告的动画由代码开始
        AnnouncePanel.instance.goLoginAnnounce.transform.parent = AnnouncePanel.instance.transform;
        // The tween is disabled so the scroll does not start by itself.
        AnnouncePanel.instance.labelAnnounce.GetComponent<TweenPosition>().enabled = false;
        PvpMainPanel.instance.transform.Find("Window/WindowPlayerInfo").gameObject.SetActive(false);
        Pvp11Panel.instance.transform.Find("Loading").gameObject.SetActive(false);
        // 面对面：六位房间号和数字键盘在加入、观战窗口里，观战者名单在 Watcher 下；对战的连线题左右各四格
        PvpFacePanel face = PvpFacePanel.instance;
        // keep trims each array to six entries and destroys the rest. The lines below move the
        // grandparent of each first entry into the join or watch window.
        keep(ref face.joinPassword, 6);
        keep(ref face.watchPassword, 6);
        face.joinPassword[0].transform.parent.parent = face.transform.Find("Window/JoinWindow");
        face.joinKeyboard[0].transform.parent.parent = face.transform.Find("Window/JoinWindow");
        face.watchPassword[0].transform.parent.parent = face.transform.Find("Window/WatchWindow");
        face.watchKeyboard[0].transform.parent.parent = face.transform.Find("Window/WatchWindow");
        PvpRoomPanel.instance.labelWatch[0].transform.parent.parent = PvpRoomPanel.instance.transform.Find("Window/Watcher");
        // Pvp11Panel's line-match question gets the same four-per-side trim as AnswerPanel's.
        keepLineMatch(Pvp11Panel.instance.transform.Find("Window/Question/LineMatch").GetComponent<LineMatch>());
        SchoolActivityCreatePanel.instance.transform.Find("ParticipantNumWindow").gameObject.SetActive(false);
        SchoolActivityCreatePanel.instance.transform.Find("DeviceNumWindow").gameObject.SetActive(false);
        // 好友格子的预制件带着脚本（克隆出来即初始化，隐藏着的界面也能填）；休闲模式的分类：全部和六类书
        PvpFriendPanel.instance.prefabFriend.AddComponent<PvpFriendCell>();
        PvpLeisureModePanel.instance.prefabFriend.AddComponent<PvpFriendChallengeCell>();
        // AddRange appends, so any items already on the list stay ahead of these seven.
        PvpLeisureModePanel.instance.transform.Find("Window/Book/Classify").GetComponent<UIPopupList>().items.AddRange(new[] { "全部", "童话", "寓言", "故事", "诗歌", "文学", "科普" });
        backdoor.transform.Find("Console").gameObject.SetActive(false);

        // 场景里的格数（替身给数组造十个）：答题道具两个、在道具节点下，连线左右各四格，关卡单元两个、各五关，星星在“已解锁”下
        keep(ref AnswerPanel.instance.items, 2);
        // The parent of the first item's parent is moved under nodeItem.
        AnswerPanel.instance.items[0].transform.parent.parent = AnswerPanel.instance.nodeItem.transform;
        keepLineMatch(AnswerPanel.instance.linematch);
        // Passing true includes inactive children, so hidden chapter cells are found as well.
        ChapterCell[] chapterCells = ChapterPanel.instance.gridChapter.GetComponentsInChildren<ChapterCell>(true);
        keep(ref chapterCells, 2);
        foreach (ChapterCell c in chapterCells)
        {
            keep(ref c.cell, 5);
            keep(ref c.unlock, 5);
            keep(ref c.locked, 5);
            keep(ref c.cd, 5);
            // For each of the five levels, the three star objects are renamed star1 to star3 and
            // moved under that level's unlock object. As a result they are only visible while it
            // is active.
            for (int i = 0; i < 5; i++)
            {
                GameObject[] stars = { c.star1[i], c.star2[i], c.star3[i] };
                for (int s = 0; s < 3; s++)
                {
                    stars[s].name = "star" + (s + 1);
                    stars[s].transform.parent = c.unlock[i].transform;
                }
            }
            // Stars are trimmed after the loop, which only touches indexes 0 to 4. Extra stars are
            // therefore destroyed rather than moved.
            keep(ref c.star1, 5);
            keep(ref c.star2, 5);
            keep(ref c.star3, 5);
        }
    }

    void Start()
    {
        MessageManager.register(22400, recSchoolByMac);
        MessageManager.register(22402, recRegFinger);

        // Calls GetMac and HasFinger on the current Android activity. A mac saved in PlayerPrefs
        // takes precedence over the device value.
        using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                Global.mac = PlayerPrefs.HasKey("mac") ? PlayerPrefs.GetString("mac") : jo.Call<string>("GetMac");
                Global.hasFinger = jo.Call<bool>("HasFinger");
            }
        }
        if (PlayerPrefs.HasKey("schoolID"))
        {
            Global.schoolID = PlayerPrefs.GetInt("schoolID");
        }
        if (PlayerPrefs.HasKey("specialflag"))
        {
            Global.specialflag = PlayerPrefs.GetInt("specialflag");
        }
        // Any saved debug key makes connectServer use the intranet address.
        Global.release = !PlayerPrefs.HasKey("debug");

        checkVersion();
        startInitAsset();

        LoginPanel.instance.showPanel(true);
        // With a cached school the login panel is refreshed at once, without waiting for the
        // server reply.
        if (PlayerPrefs.HasKey("schoolID"))
            LoginPanel.instance.refresh();

        // This connection exists only for the school lookup; recSchoolByMac closes it.
        connectServer(() =>
        {
            var request = new BookMsg.ReqSchoolByMac();
            request.mac = Global.mac;
            NetManager.instance.sendMessage(request);
        });
    }

    void recSchoolByMac(int id, byte[] data)
    {
        var response = new BookMsg.RecSchoolByMac(data);
        // The lookup connection is closed first. The auto-login below opens a fresh one through
        // connectServer.
        disconnectServer();

        Global.schoolID = (int)response.schoolID;
        // Values are cached in PlayerPrefs so the next Start can use them before this reply
        // arrives.
        PlayerPrefs.SetInt("schoolID", Global.schoolID);
        Global.specialflag = response.specialFlag;
        PlayerPrefs.SetInt("specialflag", Global.specialflag);
        PlayerPrefs.SetInt("cameraflag", response.cameraFlag);
        DebugManager.instance.addLog("school " + Global.schoolID + " by mac " + Global.mac);

        LoginPanel.instance.refresh();

        //家用机器记住了账号：自动登录
        if (Global.isPrivateDevice() && PlayerPrefs.HasKey("account"))
        {
            connectServer(LoginPanel.instance.autoLoginByAccount);
        }
    }

    /// <summary>
    /// 指纹仪取到指纹（Android 调用）：用指纹登录
    /// </summary>
    public void onGetFinger(string template)
    {
        // Opens its own connection. Once connected, it sends ReqLogin with action Finger, the
        // template, school ID, platform, MAC and app version.
        connectServer(() =>
        {
            LoginPanel.instance.loginWay = LoginPanel.LoginWay.Finger;
            var request = new BookMsg.ReqLogin();
            request.action = (byte)LoginPanel.LoginWay.Finger;
            request.code = template;
            request.schoolID = (uint)Global.schoolID;
            request.platform = LoginPanel.instance.platform;
            request.machineCode = Global.mac;
            request.version = Application.version;
            NetManager.instance.sendMessage(request);
        });
    }

    /// <summary>
    /// 指纹仪录好指纹（Android 调用）：交给服务器
    /// </summary>
    public void onRegFinger(string template)
    {
        // Sent on the existing connection; no connectServer call is made here.
        var request = new BookMsg.ReqRegFinger();
        request.userID = (uint)Global.userData.userID;
        request.fingerTemplate = template;
        NetManager.instance.sendMessage(request);
    }

    void recRegFinger(int id, byte[] data)
    {
        var response = new BookMsg.RecRegFinger(data);
        ConfirmPanel.instance.show(response.msg, 1);
        // Result 0 counts as success here. The server's message is shown in every case.
        if (response.result == 0)
        {
            Global.userData.fingerFlag = true;
            MainPanel.instance.checkFinger();
        }
    }

    /// <summary>
    /// 取版本信息
    /// </summary>
    public void checkVersion()
    {
        StartCoroutine(loadVersion());
    }

    IEnumerator loadVersion()
    {
        // Cleared first, so a failed download leaves versionInfo empty rather than holding old
        // values.
        versionInfo.Clear();
        DownloadPanel.instance.show("正在获取版本信息", 0);
        using (WWW www = new WWW(webUrl + "version.txt"))
        {
            yield return www;
            // Only a download without an error is parsed. Errors are just logged.
            if (string.IsNullOrEmpty(www.error))
            {
                versionInfo = parse(Encoding.UTF8.GetString(www.bytes));
            }
            else
            {
                DebugManager.instance.addLog("checkVersion error: " + www.error);
            }
        }
        // The progress dialog is hidden whether or not the download succeeded.
        DownloadPanel.instance.hide();
    }

    /// <summary>
    /// 初始化资源：声音、角色、特效管理器（缺哪个补哪个）
    /// </summary>
    public void startInitAsset()
    {
        // Each manager is added only while its static instance is null. CharacterManager sets its
        // instance in Awake, so a second call adds no second CharacterManager.
        if (SoundManager.instance == null)
        {
            addManager<SoundManager>();
        }
        if (CharacterManager.instance == null)
        {
            GameObject go = addChild(gameObject, "CharacterManager");
            go.AddComponent<Camera>();
            go.AddComponent<CharacterManager>();
        }
        if (EffectManager.instance == null)
        {
            GameObject go = addChild(gameObject, "EffectManager");
            go.AddComponent<Camera>();
            go.AddComponent<EffectManager>();
        }
    }

    /// <summary>
    /// 连接游戏服务器（Global.release 外网，否则内网），连上后回调
    /// </summary>
    public void connectServer(VoidDelegate onConnected)
    {
        // Example: host:9000 splits at the last colon into host and port 9000. An address with no
        // colon gives -1, and Substring throws.
        string address = Global.release ? server : serverIntranet;
        int colon = address.LastIndexOf(':');
        NetManager.instance.connect(address.Substring(0, colon), int.Parse(address.Substring(colon + 1)), onConnected);
    }

    public void disconnectServer()
    {
        NetManager.instance.disconnect();
    }

    /// <summary>
    /// 连接中断（NetManager 调用）
    /// </summary>
    public void onDisconnect(string reason)
    {
        DebugManager.instance.addLog("connection lost: " + reason);
        //登录着：重连（连不上每 3 秒再试），按原来的方式再登录
        if (Global.curPanel != null)
        {
            // The first attempt runs immediately, then another every 3 seconds while the repeat is
            // active.
            InvokeRepeating("reconnect", 0, 3);
        }
    }

    void reconnect()
    {
        connectServer(() =>
        {
            // The IsInvoking check means only the first successful connect cancels the repeat and
            // logs in again.
            if (IsInvoking("reconnect"))
            {
                CancelInvoke("reconnect");
                LoginPanel.instance.autoLogin();
            }
        });
    }

    /// <summary>
    /// 扫二维码，扫到后回调
    /// </summary>
    public void scanQrcode(QRCodeDecodeController.QRScanFinished onFinished)
    {
        // Loads the QrCode prefab from Resources and attaches the callback before starting the
        // scan.
        GameObject go = Instantiate(Resources.Load("QrCode")) as GameObject;
        QRCodeDecodeController qr = go.GetComponentInChildren<QRCodeDecodeController>();
        qr.onQRScanFinished += onFinished;
        qr.StartWork();
    }

    void readSettings()
    {
        // Expects a settings TextAsset in Resources. If it is missing, asset.text throws.
        TextAsset asset = Resources.Load("settings") as TextAsset;
        Dictionary<string, string> settings = parse(asset.text);
        server = getSetting(settings, "server");
        serverIntranet = getSetting(settings, "serverIntranet");
        webUrl = getSetting(settings, "web");
        ftpUrl = getSetting(settings, "ftp");
        mailServer = getSetting(settings, "mail");
        mailTo = getSetting(settings, "mailTo");
    }

    // 环境变量 BOOK_<key> 优先于配置文件
    string getSetting(Dictionary<string, string> settings, string key)
    {
        // Example: with BOOK_server set, its value wins over the server line. A key found in
        // neither source yields an empty string.
        string value = Environment.GetEnvironmentVariable("BOOK_" + key);
        if (value == null && !settings.TryGetValue(key, out value))
        {
            value = string.Empty;
        }
        return value;
    }

    // 每行 key=value，# 开头为注释
    Dictionary<string, string> parse(string text)
    {
        Dictionary<string, string> values = new Dictionary<string, string>();
        // Each line is trimmed after splitting on newline, so files with carriage returns parse
        // the same way.
        foreach (string line in text.Split('\n'))
        {
            string s = line.Trim();
            int eq = s.IndexOf('=');
            // Lines starting with '#', lines without '=' and lines starting with '=' are skipped.
            // Later duplicate keys overwrite earlier ones.
            if (s.StartsWith("#") || eq <= 0)
            {
                continue;
            }
            // Only the first '=' splits, so ' a = b=c ' gives key a and value b=c.
            values[s.Substring(0, eq).Trim()] = s.Substring(eq + 1).Trim();
        }
        return values;
    }

    GameObject addChild(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    T addManager<T>() where T : Component
    {
        return addChild(gameObject, typeof(T).Name).AddComponent<T>();
    }

    T addPanel<T>(GameObject anchor) where T : Component
    {
        return addChild(anchor, typeof(T).Name).AddComponent<T>();
    }

    // 连线题：左右格子、选中和连上的标记、连线、右端点，各留四个
    static void keepLineMatch(LineMatch lineMatch)
    {
        keep(ref lineMatch.leftCell, 4);
        keep(ref lineMatch.rightCell, 4);
        keep(ref lineMatch.leftSelect, 4);
        keep(ref lineMatch.leftMatch, 4);
        keep(ref lineMatch.rightMatch, 4);
        keep(ref lineMatch.line, 4);
        keep(ref lineMatch.rightPoint, 4);
    }

    // 只留前 n 个，其余去掉
    static void keep<T>(ref T[] cells, int n) where T : UnityEngine.Object
    {
        // Example: 10 cells with n 4 destroys cells 4 to 9 and resizes the array to 4. A shorter
        // array destroys nothing and is padded with nulls.
        for (int i = n; i < cells.Length; i++)
        {
            Component c = cells[i] as Component;
            // A component is destroyed through its GameObject, so the whole object goes and not
            // just the script.
            Destroy(c != null ? c.gameObject : cells[i]);
        }
        Array.Resize(ref cells, n);
    }
}
