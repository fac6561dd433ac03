/*
 * Drives the login screen: it checks what was typed, connects to the server and sends one of
 * several login requests (by account, by letter initials, by scanned QR code or by face image),
 * then copies the server's login reply into global user and game data. Replies arrive through
 * MessageManager handlers registered in Start by message id, so each req* method is paired with
 * its rec* handler only through those ids. The panel keeps state between a request and its reply.
 * loginWay records the route for autoLogin, qrCode keeps the last code, and onLogin and onLogout
 * hold one-shot callbacks that the reply handlers run and then clear. Text in the password field
 * is first matched against fixed command strings before any login check runs.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class LoginPanel : MonoBehaviour {

    /// <summary>
    /// Each value is cast to a byte for ReqLogin.action, so the declaration order fixes the numbers
    /// sent: None 0, Account 1, Qrcode 2, Finger 3, Pinyin 4, Face 5. Reordering the values changes
    /// what the server receives.
    /// </summary>
    public enum LoginWay
    {
        None,
        Account,
        Qrcode,
        Finger,
        Pinyin,
        Face,
    }
    

    /// <summary>
    /// Set in Awake. Other panels reach the login panel through it, and recLogin also calls
    /// showPanel through it.
    /// </summary>
    public static LoginPanel instance;

    /// <summary>
    /// The child named "Window". Its active state is what showPanel toggles and what reqLogout
    /// checks.
    /// </summary>
    private GameObject window;

    public UIInput inputStudentID;
    public UIInput inputPassword;
    public GameObject btnLogin;
    public GameObject btnFinger;
    public GameObject btnQrcode;
    public GameObject btnFace;

    /// <summary>
    /// Popup that lists several matching accounts, filled by recLoginByInitial and
    /// recLoginByFaceDetect. A click on duplicateMask closes it.
    /// </summary>
    public GameObject duplicateWindow;
    public GameObject duplicateMask;
    public UIGrid gridName;
    public GameObject prefabName;

    public UILabel labelVersion;

    public UISprite spriteLogo;

    [HideInInspector]
    public string platform = "android";

    /// <summary>
    /// True when the last camera action started face login and false after a QR scan; IsFaceMode
    /// exposes it.
    /// </summary>
    private bool bFace=false;
    private string loginAccount = string.Empty;
    /// <summary>
    /// Last code sent by reqLoginByQrcode, kept so autoLoginByQrCode can send it again.
    /// </summary>
    private string qrCode = string.Empty;
    /// <summary>
    /// One-shot callback set only on private devices to save the account and password hash.
    /// recLogin runs and clears it on success and clears it on result -1.
    /// </summary>
    private VoidDelegate onLogin;
    /// <summary>
    /// Callback passed to reqLogout, run once and cleared by recLogout on result 1.
    /// </summary>
    private VoidDelegate onLogout;

    /// <summary>
    /// The whole string must be ASCII letters or digits, with at least one character. "ab12"
    /// passes, while "ab-12" fails.
    /// </summary>
    private Regex regexNumberLetter = new Regex("^[A-Za-z0-9]+$");
    /// <summary>
    /// Letters only. On a shared device an all-letter account is treated as initials rather than an
    /// account code.
    /// </summary>
    private Regex regexLetter = new Regex("^[A-Za-z]+$");

    /// <summary>
    /// Device code captured the first time the registration command runs. Later runs compare it
    /// with a freshly read code to send both the old and the new one.
    /// </summary>
    private string regMac = string.Empty;

    /// <summary>
    /// Route of the last login request. autoLogin reads it to repeat the same route.
    /// </summary>
    public LoginWay loginWay = LoginWay.None;

    /// <summary>
    /// Runs before any Start, so instance and window are ready before other objects use them.
    /// </summary>
    void Awake()
    {
        instance = this;
        window = transform.Find("Window").gameObject;
        labelVersion.text = "v"+Application.version;
        
    }
	
	/// <summary>
	/// Wires the click handlers and registers the reply handlers. Until this runs, replies with
	/// these ids reach no handler on this panel.
	/// </summary>
	void Start () {
        UIEventListener.Get(btnLogin).onClick = (go) => { clkLogin(); };
        UIEventListener.Get(duplicateMask).onClick = (go) => { duplicateWindow.SetActive(false); };
        UIEventListener.Get(inputStudentID.gameObject).onClick = (go) => { clkInputAccount(); };
        // The password field is limited to an ASCII keyboard and NGUI's Username validation, which
        // keeps it to plain characters before hashing.
        inputPassword.keyboardType = UIInput.KeyboardType.ASCIICapable;
        inputPassword.validation = UIInput.Validation.Username;
        UIEventListener.Get(btnFinger).onClick = (go) => { clkFinger(); };
        

        // Restores the flag persisted by recRegMac, so refresh can apply the special logo before
        // any login.
        if(PlayerPrefs.HasKey("specialflag"))
        {
            Global.specialflag = PlayerPrefs.GetInt("specialflag");
        }

        // Message ids map server replies to handlers. For example, a reply with id 22000 is
        // decoded by recLogin and one with 22001 by recLoginByAccount.
        MessageManager.register(22000, recLogin);
        MessageManager.register(22001, recLoginByAccount);
        MessageManager.register(22002, recLoginByInitial);
        MessageManager.register(22010, recLogout);

        MessageManager.register(14002, recLoginByFaceDetect);
        MessageManager.register(22401, recRegMac);
    }

    /// <summary>
    /// Re-evaluates the login options in this order: camera buttons, fingerprint button, then the
    /// special logo.
    /// </summary>
    public void refresh()
    {
        checkCamera();
        if (Global.canShowFinger())
        {
            showFinger();
        }

        if(Global.specialflag==2)
        {
            showSpecial2();
        }
    }

    void checkCamera()
    {
        // PlayerPrefs.GetInt returns 0 when the key is missing, so a shared device that never
        // stored cameraflag also hides the QR button. The fingerprint button then moves into its
        // slot.
        if (!Global.isPrivateDevice() && PlayerPrefs.GetInt("cameraflag") == 0)
        {
            btnQrcode.gameObject.SetActive(false);
            btnFinger.transform.localPosition = new Vector3(860, 450, 0);
        }
        else
        {
            // The face flag on MainPanel is cleared first and set back to true only when at least
            // one camera exists.
            MainPanel.instance.SetIsFace(false);
            if (WebCamTexture.devices.Length > 0)
            {
                btnQrcode.gameObject.SetActive(true);
                if (!Global.isPrivateDevice())
                {
                    btnFace.gameObject.SetActive(true);
                }
                MainPanel.instance.SetIsFace(true);

                // Assigning onClick replaces any earlier handler, so repeated refresh calls do not
                // stack handlers. The QR route is: scan, connect, then send the scanned text as
                // the login code.
                UIEventListener.Get(btnQrcode).onClick = (go) =>
                {
                    bFace = false;
                    GameManager.instance.scanQrcode(new QRCodeDecodeController.QRScanFinished((string txt) => {
                         GameManager.instance.connectServer(()=> {
                             reqLoginByQrcode(txt);
                         });
                     }));
                };

                // The face button is shown only on shared devices, but its handler is attached
                // either way.
                UIEventListener.Get(btnFace).onClick = (go) =>
                {
                    bFace = true;
                    reqLoginByFaceDetect();
                };

                foreach (WebCamDevice device in WebCamTexture.devices)
                {
                    DebugManager.instance.addLog("device camera: " + device.name + " " + device.isFrontFacing);
                }
                
            }
        }
    }

    /// <summary>
    /// 展示登录界面
    /// </summary>
    /// <param name="bShow"></param>
    public void showPanel(bool bShow)
    {
        window.SetActive(bShow);
        // Only showing the panel changes the game state, background and music; hiding just
        // deactivates the window.
        if (bShow)
        {
            Global.gameState = GameState.Login;
            BgManager.instance.show(BgManager.BgTex.Login);
            // The background music is chosen by this GameObject's name.
            SoundManager.instance.playBgm(name);
        }
    }


    /// <summary>
    /// Checks run in a fixed order, and each failure shows a message and stops. Command strings in
    /// the password field come first, so they work without version info or a valid account. Version
    /// info, asset managers, empty fields and the account's character set follow, and only then
    /// does it connect and choose a route.
    /// </summary>
    void clkLogin()
    {

        if (checkBackdoor(inputPassword.value))
        {
            return;
        }

        if (GameManager.instance.versionInfo.Count == 0)
        {
            ConfirmPanel.instance.show("获取版本信息失败，是否重试？", 2, GameManager.instance.checkVersion);
            return;
        }

        if (SoundManager.instance == null || CharacterManager.instance == null || EffectManager.instance == null)
        {
            ConfirmPanel.instance.show("资源初始化失败，请重新下载", 1, GameManager.instance.startInitAsset);
            return;
        }

        if (inputStudentID.value.Length == 0)
        {
            ConfirmPanel.instance.show("请输入账号", 1);
            return;
        }
        if (inputPassword.value.Length == 0)
        {
            ConfirmPanel.instance.show("请输入密码", 1);
            return;
        }
        if (!regexNumberLetter.IsMatch(inputStudentID.value))
        {
            ConfirmPanel.instance.show("账号只能输入由数字和字母组成", 1);
            return;
        }

        GameManager.instance.connectServer(() =>
        {
            // On a shared device "zs" matches regexLetter and goes by initials, while "zs01" goes
            // by account. Private devices always go by account.
            if (!Global.isPrivateDevice() && regexLetter.IsMatch(inputStudentID.value))
            {
                reqLoginByInitial();
            }
            else
            {
                reqLoginByAccount();
            }
        });
    }

    /// <summary>
    /// First step of account login. It asks the server to map the lower-cased account code to a
    /// user id, and the reply (22001) goes to recLoginByAccount, which sends the actual login.
    /// </summary>
    void reqLoginByAccount()
    {
        if (Global.isPrivateDevice())
        {
            // Queued only on private devices for autoLoginByAccount. It reads
            // Global.userData.userID when it runs, which is after recLogin has filled it in.
            onLogin = () =>
            {
                PlayerPrefs.SetString("account", inputStudentID.value);
                PlayerPrefs.SetString("password", HttpManager.instance.makeMD5(Global.userData.userID + "@jalvoto@" + inputPassword.value.ToLower()));
            };
        }

        var request = new BookMsg.ReqGetUserID();
        request.code = inputStudentID.value.ToLower();
        NetManager.instance.sendMessage(request);


    }

    /// <summary>
    /// On result 1 the connection stays open and the real login follows, using the account as
    /// typed, not lower-cased. Any other result disconnects and shows the account-or-password
    /// error.
    /// </summary>
    void recLoginByAccount(int id, byte[] data)
    {
        var response = new BookMsg.RecGetUserID(data);
        if (response.result == 1)
        {
            reqLogin(inputStudentID.value, response.userID.ToString(), LoginWay.Account);
        }
        else
        {
            GameManager.instance.disconnectServer();
            ConfirmPanel.instance.show("账号或密码错误", 1);
        }

    }

    /// <summary>
    /// The password hash is MD5 of the user id, a fixed separator string and the lower-cased
    /// password, so passwords are case-insensitive. For user 123 and password "Ab1", the hashed
    /// text is "123" + separator + "ab1". onLogin stores this same formula, which lets
    /// autoLoginByAccount resend it unchanged.
    /// </summary>
    void reqLogin(string account, string userID, LoginWay way)
    {
        loginWay = way;
        var request = new BookMsg.ReqLogin();
        request.action = (byte)way;
        request.code = account; 
        request.pwd = HttpManager.instance.makeMD5(userID + "@jalvoto@" + inputPassword.value.ToLower());
        request.schoolID = (uint)Global.schoolID;
        request.platform = platform;
        request.machineCode = Global.mac;
        request.version = Application.version;
        NetManager.instance.sendMessage(request);
    }

    /// <summary>
    /// Repeats the last route. Pinyin shares the account route because the stored account is a full
    /// account code. Face, Finger and None send nothing.
    /// </summary>
    public void autoLogin()
    {
        switch(loginWay)
        {
            case LoginWay.Pinyin:
            case LoginWay.Account:
                autoLoginByAccount();
                break;
            case LoginWay.Qrcode:
                autoLoginByQrCode();
                break;
        }
    }

    /// <summary>
    /// Sends the stored hash directly and skips the user id lookup. If nothing was stored,
    /// GetString returns empty strings and those are sent. loginWay becomes Account even after a
    /// Pinyin login.
    /// </summary>
    public void autoLoginByAccount()
    {
        string account = PlayerPrefs.GetString("account");
        inputStudentID.value = account;
        loginWay = LoginWay.Account;
        var request = new BookMsg.ReqLogin();
        request.action = (byte)LoginWay.Account;
        request.code = account;
        request.pwd = PlayerPrefs.GetString("password");
        request.schoolID = (uint)Global.schoolID;
        request.platform = platform;
        request.machineCode = Global.mac;
        request.version = Application.version;
        NetManager.instance.sendMessage(request);
    }

    void autoLoginByQrCode()
    {
        reqLoginByQrcode(qrCode);
    }

    /// <summary>
    /// QR login sends the scanned text as the code with no password hash.
    /// </summary>
    void reqLoginByQrcode(string qrcode)
    {
        loginWay = LoginWay.Qrcode;
        qrCode = qrcode;

        var request = new BookMsg.ReqLogin();
        request.action = (byte)LoginWay.Qrcode;
        request.code = qrcode;
        
        request.schoolID = (uint)Global.schoolID;
        request.platform = platform;
        request.machineCode = Global.mac;
        request.version = Application.version;
        NetManager.instance.sendMessage(request);
    }

    /// <summary>
    /// Reply to every ReqLogin. On result 1 it fills the global user and game data, checks the
    /// remaining play time, loads the bag and notices, then hands over to MainPanel. Any other
    /// result disconnects and shows a message for the code.
    /// </summary>
    void recLogin(int id, byte[] data)
    {
        var response = new BookMsg.RecLogin(data);
        if (response.result == 1)
        {
            Global.userData.userID = (int)response.userID;
            Global.userData.account = response.account;
            Global.userData.name = response.name;
            Global.userData.schoolID = (int)response.schoolID;
            Global.userData.schoolName = response.schoolName;
            Global.userData.gradeID = (int)response.gradeID;
            Global.userData.gradeNo = response.gradeNo;
            Global.userData.classID = (int)response.classID;
            Global.userData.classNo = response.classNo;
            Global.userData.gold = (int)response.gold;
            Global.userData.star = (int)response.star;
            Global.userData.sex = response.sex;
            Global.userData.pet = (int)response.pet;
            Global.userData.cloth = (int)response.cloth;
            Global.gameData.lastBookID = (int)response.lastBookID;
            Global.gameData.lastChapterID = (int)response.lastChapterID;
            Global.userData.checkinDay = response.checkinDay;
            Global.userData.checkinCount = (int)response.checkinCount;
            Global.userData.fingerFlag = response.fingerFlag == 1;
            Global.specialflag = response.specialFlag;
            if (Global.specialflag!=0)
            {
                DebugManager.instance.addLog("special school: " + Global.specialflag);
            }

            // Only these three config keys are read, and others are ignored. int.Parse throws if a
            // value is not an integer.
            foreach (BookMsg.ConfigInfo config in response.listConfig)
            {
                if(config.key=="timeLimitInDay")
                {
                    Global.gameData.antiAddiction = int.Parse(config.value);
                }
                else if(config.key=="grade123GuanTime")
                {
                    Global.gameData.answerTimeLower=int.Parse(config.value);
                }
                else if(config.key=="grade456GuanTime")
                {
                    Global.gameData.answerTimeUpper = int.Parse(config.value);
                }
            }

            // With no time left, it stops before the anti-addiction timer, the bag, onLogin and
            // MainPanel.login. The hours shown use integer division, then one decimal: 7200/360 =
            // 20, and 20/10f = 2.0; 5400 gives 15, which shows as 1.5.
            if (response.leftTimeInDay<=0)
            {
                ConfirmPanel.instance.show("今天累计在线时间已经超过" + (Global.gameData.antiAddiction/360/10f) +"小时，请赶快去休息，明天再来！" , 1);
                return;
            }

            AntiAddiction.instance.begin((float)response.leftTimeInDay);

            // Bag entries whose item id has no ItemData are skipped rather than added.
            foreach (BookMsg.BagInfo bagInfo in response.listBag)
            {
                ItemData itemData = DataManager.instance.getItemData((int)bagInfo.itemID);
                if (itemData == null)
                {
                    continue;
                }

                Global.userData.addItem((int)bagInfo.itemID, (int)bagInfo.itemCount);
            }
    
            foreach (BookMsg.NoticeInfo notice in response.listNotice)
            {
                AnnouncePanel.instance.show((int)notice.noticeID, notice.type, notice.note);
            }

            // Runs after userID is set above, so the stored hash uses the server's id.
            if (onLogin != null)
            {
                onLogin();
                onLogin = null;
            }

            inputPassword.value = string.Empty;

            DownloadPanel.instance.hide();
            MainPanel.instance.login();
        }
        else
        {
            // Every failure disconnects and reopens the panel. Only -1 also clears onLogin and the
            // password; other codes leave onLogin set.
            GameManager.instance.disconnectServer();
            if (response.result == -1)
            {
                ConfirmPanel.instance.show("账号或密码错误", 1);
                onLogin = null;
                inputPassword.value = string.Empty;
            }
            else if (response.result == -2)
            {
                ConfirmPanel.instance.show("无效的二维码", 1);
            }
            else if(response.result == -3)
            {
                ConfirmPanel.instance.show("指纹匹配失败", 1);
            }
            else if (response.result == -4)
            {
                ConfirmPanel.instance.show("当前版本太低，请更新版本", 1, GameManager.instance.checkVersion);
            }
            else
            {
                ConfirmPanel.instance.show("登陆失败", 1);
            }

            DownloadPanel.instance.hide();
            instance.showPanel(true);
        }
    }

    /// <summary>
    /// Does nothing while the login window is visible, so the callback is neither stored nor called
    /// then. The reply goes to recLogout.
    /// </summary>
    public void reqLogout( VoidDelegate lg = null)
    {
        if (window.activeInHierarchy)
        {
            return;
        }
        onLogout = lg;
            var request = new BookMsg.ReqLogout();
            request.userID = (uint)Global.userData.userID;
            NetManager.instance.sendMessage(request);
    }

    /// <summary>
    /// Only result 1 clears the login state. On private devices it also deletes the stored
    /// credentials, so autoLoginByAccount can no longer reuse them, and then runs the callback
    /// once.
    /// </summary>
    void recLogout(int id, byte[] data)
    {
        var response = new BookMsg.RecLogout(data);
        if (response.result == 1)
        {
            Global.logOut();
            if (Global.isPrivateDevice())
            {
                PlayerPrefs.DeleteKey("account");
                PlayerPrefs.DeleteKey("password");
            }


            if (onLogout != null)
            {
                onLogout();
                onLogout = null;
            }
        }
    }

    /// <summary>
    /// Local only: it hides the character and shows the panel without sending a server message.
    /// </summary>
    public void logout()
    {
        CharacterManager.instance.hide();
        showPanel(true);
    }

    /// <summary>
    /// Sends the lower-cased letters with the school id. The reply (22002) goes to
    /// recLoginByInitial.
    /// </summary>
    void reqLoginByInitial()
    {

        var request = new BookMsg.ReqGetUserPinyin();
        loginWay = LoginWay.Pinyin;
        request.schoolID = (uint)Global.schoolID;

        request.pinyin = inputStudentID.value.ToLower();
        NetManager.instance.sendMessage(request);

    }

    /// <summary>
    /// Lists every account whose initials match. The connection is closed at the end in every case,
    /// which is why a row click reconnects before logging in.
    /// </summary>
    void recLoginByInitial(int id, byte[] data)
    {
        var response = new BookMsg.RecGetUserPinyin(data);

        if (response.listPinyin.Count == 0)
        {
            ConfirmPanel.instance.show("无效账号", 1);
        }
        else
        {
            // Old rows are destroyed before new rows are added, so the list shows only this
            // reply's matches.
            List<Transform> children = gridName.GetChildList();
            foreach (Transform c in children)
            {
                GameObject.Destroy(c.gameObject);
            }

            foreach (BookMsg.PinyinInfo pinyin in response.listPinyin)
            {
                // Replaces the last six characters with asterisks, so "2019123456" becomes
                // "2019******". Accounts must have at least six characters, or Substring throws.
                string encodedUserID = pinyin.account.Substring(0,pinyin.account.Length-6) + "******";
                GameObject go = NGUITools.AddChild(gridName.gameObject, prefabName);
                UILabel label = go.transform.Find("Name").GetComponent<UILabel>();
                label.text =Global.getClass(pinyin.gradeNo,pinyin.classNo) +" "+pinyin.name +" "+ encodedUserID;

                // The password is read when the row is clicked, not when the list was built. The
                // click closes the list, queues saving on private devices and logs in with that
                // row's account and id.
                UIEventListener.Get(go).onClick = (g) =>
                {
                    duplicateWindow.SetActive(false);
                    if (Global.isPrivateDevice())
                    {
                        onLogin = () =>
                        {
                            PlayerPrefs.SetString("account", pinyin.account);
                            PlayerPrefs.SetString("password", HttpManager.instance.makeMD5(pinyin.userID.ToString() + "@jalvoto@" + inputPassword.value.ToLower()));
                        };
                    }
                    
                    GameManager.instance.connectServer(() =>
                    {
                        reqLogin(pinyin.account, pinyin.userID.ToString(), LoginWay.Pinyin);
                    });
                };
            }

            gridName.repositionNow = true;
            duplicateWindow.SetActive(true);

        }
        GameManager.instance.disconnectServer();

    }

    /// <summary>
    /// Calls GetFinger on the current Android activity; this method handles no result.
    /// </summary>
    void clkFinger()
    {
        using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                jo.Call("GetFinger");
            }
        }
    }

    /// <summary>
    /// Only ever shows the button and never hides it.
    /// </summary>
    void showFinger()
    {
        if (Global.canShowFinger())
        {
            if (Global.hasFinger)
            {
                btnFinger.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Reply to the registration command sent from checkBackdoor. It stores the school id, and on
    /// fingerprint-capable devices it also saves the device code and confirms. specialflag is
    /// persisted only when positive, and the connection is closed afterwards.
    /// </summary>
    void recRegMac(int id, byte[] data)
    {
        var response = new BookMsg.RecRegMac(data);
        Global.schoolID = (int)response.schoolID;
        PlayerPrefs.SetInt("schoolID", Global.schoolID);
        if (Global.canShowFinger())
        {
            PlayerPrefs.SetString("mac", Global.mac);
            ConfirmPanel.instance.show("成功注册机器码: " + response.maccode, 1);
            showFinger();
        }
        if(response.specialFlag>0)
        {
            Global.specialflag = response.specialFlag;
            PlayerPrefs.SetInt("specialflag", Global.specialflag);
            //特殊学校2显示图标
            if(Global.specialflag==2)
            {
                showSpecial2();
            }
        }
        GameManager.instance.disconnectServer();
    }

    /// <summary>
    /// Compares the lower-cased password text with fixed command strings and runs the matching
    /// action. It returns true on a match so clkLogin stops, and false otherwise.
    /// </summary>
    public bool checkBackdoor(string txt)
    {
        txt = txt.ToLower();

        if(txt== "hbtest2016")
        {
            // The first run records the current device code. Later runs re-read it from the
            // Android activity, so a changed code can be reported.
            if (regMac.Length == 0)
            {
                regMac = Global.mac;
            }
            else
            {
                using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        Global.mac = jo.Call<string>("GetMac");
                    }
                }
            }

            GameManager.instance.connectServer(() =>
            {
                var request = new BookMsg.ReqRegMac();
                // The account field holds the school id: "1024" sends 1024, and non-numeric text
                // sends 0, because TryParse sets the out value to 0 on failure.
                uint.TryParse(inputStudentID.value, out request.schoolID);
                request.mac = Global.mac; 
                // When the code changed, the old code goes in mac and the new one in macNew.
                if (regMac != Global.mac)
                {
                    request.mac = regMac;
                    request.macNew = Global.mac;
                }
                NetManager.instance.sendMessage(request);
            });
            
            return true;
        }
        else if (txt == "sxlmkilllauncher")
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    jo.Call("KillLauncher");
                }
            }
            return true;
        }
        else if (txt == "sxlmquit")
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    jo.Call("KillLauncher");
                }
            }
            Application.Quit();
            return true;
        }
        else if (txt == "sxlmlogon")
        {
            DebugManager.instance.isShow = true;
            return true;
        }
        else if (txt == "sxlmlogoff")
        {
            DebugManager.instance.isShow = false;
            return true;
        }
        else if (txt == "sxlmscanqrcode")
        {
            GameManager.instance.scanQrcode(new QRCodeDecodeController.QRScanFinished((string t)=> {
                ConfirmPanel.instance.show(t, 1);
            }));
            return true;
        }
        else if (txt == "sxlmsendlog")
        {
            LogManager.instance.sendMail("sxlmsendlog",string.Empty);
            return true;
        }

        else if (txt == "sxlmpvp")
        {
            showPanel(false);
            PvpMainPanel.instance.showPanel(true);
            return true;
        }

        else if (txt == "sxlmintranet")
        {
            Global.release = false;
            GameManager.instance.checkVersion();
            PlayerPrefs.SetInt("debug",1);
            return true;
        }
        else if (txt == "sxlmouternet")
        {
            Global.release = true;
            GameManager.instance.checkVersion();
            if (PlayerPrefs.HasKey("debug"))
            {
                PlayerPrefs.DeleteKey("debug");
            }
            return true;
        }

        else if (txt == "sxlmcleancache")
        {
            // Clears Unity's asset bundle cache.
            Caching.ClearCache();
            
            return true;
        }
        else if (txt == "sxlmfacelogin")
        {
            reqLoginByFaceDetect();
            return true;
        }
        else if(txt=="sxlmfacereg")
        {
            MainPanel.instance.reqLoginByFaceReg();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Swaps the logo sprite and sets its size and position for special flag 2.
    /// </summary>
    void showSpecial2()
    {
        spriteLogo.spriteName = "LOGO互动阅读测试平台";
        spriteLogo.width = 772;
        spriteLogo.height = 220;
        spriteLogo.transform.localPosition = new Vector3(0, 360, 0);
    }

    /// <summary>
    /// Turns off the background, UI and download cameras, instantiates the QrCode prefab from
    /// Resources and re-enables those cameras in onStopwork. Captured image bytes are uploaded by
    /// FTP under a random name, then the name is sent with the school id. The reply (14002) goes to
    /// recLoginByFaceDetect.
    /// </summary>
    void reqLoginByFaceDetect()
    {
        // The background camera is looked up first under the instantiated clone's name, then under
        // the scene name.
        GameObject uibg = GameObject.Find("UI Bg(Clone)/Camera");
        if (uibg == null)
            uibg = GameObject.Find("UI Bg/Camera");
        if (uibg == null)
            uibg = GameObject.Find("UI Bg/Camera");
        if (uibg != null)
        {
            uibg.GetComponent<Camera>().enabled = false;
 
        }
        uibg = GameObject.Find("UI Root/Camera");
        if (uibg != null)
        {
            uibg.GetComponent<Camera>().enabled = false;
        }

        uibg = GameObject.Find("Download/Camera");
        if (uibg != null)
        {
            uibg.GetComponent<Camera>().enabled = false;
        }

        GameObject child = Instantiate(Resources.Load("QrCode")) as GameObject;
        QRCodeDecodeController Qr = child.GetComponentInChildren<QRCodeDecodeController>();
        Qr.onStopwork += new QRCodeDecodeController.QRScanFinished(

           (string txt) =>
           {
               GameObject tmp_uibg = GameObject.Find("UI Bg(Clone)/Camera");
               if (tmp_uibg == null)
                   tmp_uibg = GameObject.Find("UI Bg/Camera");
               if (tmp_uibg != null)
               {
                   tmp_uibg.GetComponent<Camera>().enabled = true;

               }
               tmp_uibg = GameObject.Find("UI Root/Camera");
               if (tmp_uibg != null)
               {
                   tmp_uibg.GetComponent<Camera>().enabled = true;
               }

               tmp_uibg = GameObject.Find("Download/Camera");
               if (tmp_uibg != null)
               {
                   tmp_uibg.GetComponent<Camera>().enabled = true;
               }
           });
        Qr.SetFace(new QRCodeDecodeController.FaceDelegate((byte[] bytes) =>
        {
            DebugManager.instance.addLog("upload begin time:"+Time.realtimeSinceStartup+" len:"+bytes.Length);
            // Images under 2000 bytes count as a failed capture, so a 1500-byte frame only shows
            // an error and nothing is uploaded.
            if (bytes.Length < 2000)
            {
                ConfirmPanel.instance.show("图像采集失败", 1);
                return;
            }
            // The name is reset once and then read three times, for the upload path, the log and
            // the request, so all three refer to the same file.
            FaceManager.instance.ResetRandomNameString();
            Uri target = new Uri(GameManager.instance.ftpUrl + FaceManager.instance.GetRandomNameString() + ".jpg");
 
            FtpWebRequest request = WebRequest.Create(target) as FtpWebRequest;
            request.Method = "STOR";
                request.Credentials = new NetworkCredential("FTP_USER", "FTP_PASSWORD");//当你的FTP支持匿名登陆时，不用Credentials
            request.UseBinary = true;//ftp上传或下载的文件是二进制的
            request.UsePassive = true;//客户端支持被动模式（PASV）
            request.KeepAlive = false;//执行用户命令后，关闭连接
            request.ContentLength = bytes.Length;//设定要上传文件的大小，也就是总字节数
            // GetRequestStream and GetResponse are blocking calls, so the callback waits for the
            // whole upload before connecting to the game server.
            Stream s = request.GetRequestStream ();
            s.Write (bytes, 0, bytes.Length);
            s.Close ();
            FtpWebResponse response = (FtpWebResponse)request.GetResponse();//开始执行上传
            response.Close ();
            DebugManager.instance.addLog("upload file " + FaceManager.instance.GetRandomNameString() + ".jpg time:" + Time.realtimeSinceStartup);
            GameManager.instance.connectServer(() =>
            {
                var request2 = new BookMsg.ReqFaceDetectLogin();
                request2.facename = FaceManager.instance.GetRandomNameString();
                request2.schoolID = (uint)Global.schoolID;
                NetManager.instance.sendMessage(request2);
                DebugManager.instance.addLog("facename = " + request2.facename + ", schoolID = " + request2.schoolID);
            });
        }));

    }

    public bool IsFaceMode()
    {
        return bFace;
    }

    /// <summary>
    /// The connection is closed at once. A non-zero result or an empty list offers a retry that
    /// restarts face detection. A single match fills the account field and asks for the password,
    /// and no login is sent. Several matches build the same popup as initials login, and a click on
    /// one fills the account field.
    /// </summary>
    void recLoginByFaceDetect(int id, byte[] data)
    {
        loginWay = LoginWay.Face;

        var response = new BookMsg.RecFaceDetectLogin(data);
        DebugManager.instance.addLog("RecFaceDetectLogin " + response.result + " " + response.listFaceDetect.Count);
        GameManager.instance.disconnectServer();
        DebugManager.instance.addLog("当前的账号数量是: " + response.listFaceDetect.Count);

        if (response.result != 0)
        {
            ConfirmPanel.instance.show("未识别到有效图像，是否重试？", 2,()=> { bFace = true; reqLoginByFaceDetect(); });
            return;
        }

        if (response.listFaceDetect.Count <= 0)
        {
            ConfirmPanel.instance.show("该图像未绑定有效账号，是否重试？", 2,()=> { bFace = true; reqLoginByFaceDetect(); });
            return;

        }
        else if (response.listFaceDetect.Count == 1)
        {
            DebugManager.instance.addLog("face login " + response.listFaceDetect[0].account + " " + response.listFaceDetect[0].userID);

            inputStudentID.value = response.listFaceDetect[0].account;
            ConfirmPanel.instance.show("人脸识别成功，请输入密码", 1);
        }
        else
        {
            List<Transform> children = gridName.GetChildList();
            foreach (Transform c in children)
            {
                GameObject.Destroy(c.gameObject);
            }

            foreach (BookMsg.FaceDetectInfo face in response.listFaceDetect)
            {
                string encodedUserID = face.account.Substring(0, face.account.Length - 6) + "******";
                GameObject go = NGUITools.AddChild(gridName.gameObject, prefabName);
                UILabel label = go.transform.Find("Name").GetComponent<UILabel>();
                label.text = Global.getClass(face.gradeNo, face.classNo) + " " + face.name;

                UIEventListener.Get(go).onClick = (g) =>
                {
                    
                    duplicateWindow.SetActive(false);
                    inputStudentID.value = face.account;
                    ConfirmPanel.instance.show("人脸识别成功，请输入密码", 1);

                };
            }
            gridName.repositionNow = true;
            duplicateWindow.SetActive(true);
        }
    }


/// <summary>
    /// 单击账号框的事件
    /// </summary>
    void clkInputAccount()
    {
        // Keyboard mode 0 edits the account and mode 1 the password. Each finish callback writes
        // the returned text back into its field.
        Keyboard.instance.show(0, inputStudentID.value, onAccountInputFinish);
    }

    void clkInputPassword()
    {
        Keyboard.instance.show(1, inputPassword.value, onPasswordInputFinish);
    }

    void onAccountInputFinish(string value)
    {
        inputStudentID.value = value;
    }

    void onPasswordInputFinish(string value)
    {
        inputPassword.value = value;
    }

}
