/*
 * Runs the main menu shown after login. Awake stores the singleton and finds the child "Window".
 * Start wires the buttons to other panels' static instances or to the local settings, password and
 * sound sub-windows, and registers handlers for server messages 22100 and 14000. login swaps in
 * this panel through showPanel(true), which refreshes the user labels, resets the character and
 * background and starts the main-scene effect; showPanel(false) tears these down. Password changes
 * are checked locally, hashed with the user ID and sent to the game server. Face capture hides the
 * UI cameras, spawns a capture prefab, uploads the image over FTP and then notifies the game
 * server, whose reply reaches recLoginByFaceLiveness.
 */
using System.IO;
using System;
using System.Net;
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;

public class MainPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and used by other scripts and by the face-retry callback through
    /// instance.clkFace.
    /// </summary>
    public static MainPanel instance = null;
    /// <summary>
    /// Shown or hidden by showPanel. Awake looks it up by name, so without a child named "Window"
    /// the .gameObject access throws a NullReferenceException.
    /// </summary>
    GameObject window = null;
    public GameObject btnEnter = null;
    public GameObject btnBag = null;
    public GameObject btnMall = null;
    public GameObject btnRank = null;
    public GameObject btnExamine = null;
    public GameObject btnCheckin = null;
    public GameObject btnLogout = null;
    public GameObject btnLastAnswer = null;
    public GameObject btnFinger = null;
    public GameObject btnAccount = null;
    public UILabel labelTitle = null;
    public UILabel labelStar = null;
    public UILabel labelName = null;
    public UILabel labelClass = null;
    public UISprite spriteHead = null;

    public GameObject btnModifyPwd = null;
    public GameObject windowModifyPwd = null;
    public UIInput inputOldPwd = null;
    public UIInput inputNewPwd1 = null;
    public UIInput inputNewPwd2 = null;
    public GameObject btnSavePwd = null;
    public GameObject btnCancelPwd = null;

    public GameObject btnSound = null;
    public GameObject windowSound = null;
    public UISlider sliderSound = null;
    public UISlider sliderSoundEffect = null;
    public GameObject btnSaveSound = null;
    public GameObject btnCancelSound = null;
    public GameObject btnPvp = null;
    public GameObject btnFace = null;
    /// <summary>
    /// Changed only through SetIsFace; checkFace reads it at login to decide whether btnFace is
    /// visible.
    /// </summary>
    private bool bFace = false;
    public GameObject UIRoot;

    public GameObject btnOption;
    public TweenPosition windowOption;
    public GameObject btnUp;

    public GameObject btnSetting = null;
    public GameObject windowSetting = null;

    /// <summary>
    /// Created by each showPanel(true) and destroyed by showPanel(false).
    /// </summary>
    GameObject effectMainScene = null;

    /// <summary>
    /// Assigned only by the cam coroutine.
    /// </summary>
    private WebCamTexture camTex;
    /// <summary>
    /// Assigning instance in Awake makes it available to other scripts' Start methods during the
    /// same scene load.
    /// </summary>
    void Awake()
    {
        instance = this;

        window = transform.Find("Window").gameObject;

    }

    /// <summary>
    /// Handlers reach other panels through their static instance fields at click time, so those
    /// panels need to exist by the first click, not when Start runs.
    /// </summary>
    void Start()
    {
        UIEventListener.Get(btnEnter).onClick =
          delegate (GameObject go) { BooksPanel.instance.open(); };

        UIEventListener.Get(btnBag).onClick =
          delegate (GameObject go) { BagPanel.instance.open(); };

        UIEventListener.Get(btnMall).onClick =
          delegate (GameObject go) { MallPanel.instance.open(); };

        UIEventListener.Get(btnRank).onClick =
          delegate (GameObject go) { RankPanel.instance.open(gameObject, 0); };

        UIEventListener.Get(btnPvp).onClick =
          delegate (GameObject go) { PvpMainPanel.instance.reqEnterHall(); };

        UIEventListener.Get(btnExamine).onClick =
          delegate (GameObject go) { ExamPanel.instance.reqExam(); };

        UIEventListener.Get(btnLogout).onClick =
          delegate (GameObject go)
          {
              // Asks the player to confirm leaving; reqLogout runs only from the OK callback.
              ConfirmPanel.instance.show("确定退出？", ConfirmPanel.ConfirmType.OkCancel,
                  delegate () { LoginPanel.instance.reqLogout(null); });
          };

        UIEventListener.Get(btnLastAnswer).onClick =
          delegate (GameObject go)
          {
              // A lastBookID of 0 means the player has no answer record, so a message is shown and
              // nothing opens.
              if (Global.gameData.lastBookID == 0) {
                  ConfirmPanel.instance.show("小朋友，你还没有过答题记录哦",
                      ConfirmPanel.ConfirmType.Ok);

                  return;
              }

              BookData book = DataManager.instance.getBookData(
                  Global.gameData.lastBookID);

              // The stored ID can be missing from local book data; the message asks the player to
              // update the library.
              if (book == null) {
                  ConfirmPanel.instance.show("不存在的图书，请更新书库",
                      ConfirmPanel.ConfirmType.Ok);

                  return;
              }

              // Opens the chapter panel for that book, with 0 as the second argument.
              ChapterPanel.instance.open(book.bookID, 0);
          };

        UIEventListener.Get(btnFinger).onClick =
          delegate (GameObject go) { clkFinger(); };

        UIEventListener.Get(btnFace).onClick =
          delegate (GameObject go) { clkFace(); };

        // Both new-password inputs get an ASCII keyboard and the UIInput Username validation, in
        // addition to the checks in modifyPwd.
        inputNewPwd1.keyboardType = UIInput.KeyboardType.ASCIICapable;
        inputNewPwd1.validation = UIInput.Validation.Username;
        inputNewPwd2.keyboardType = UIInput.KeyboardType.ASCIICapable;
        inputNewPwd2.validation = UIInput.Validation.Username;

        UIEventListener.Get(btnModifyPwd).onClick =
          delegate (GameObject go) {
              windowModifyPwd.SetActive(true);
              windowSound.SetActive(false);
              // The character camera is turned off while a sub-window is open; the save and cancel
              // paths turn it back on.
              CharacterManager.instance.GetComponent<Camera>().enabled = false;
          };

        UIEventListener.Get(btnSavePwd).onClick =
          delegate (GameObject go) {
              modifyPwd();
          };

        UIEventListener.Get(btnCancelPwd).onClick =
          delegate (GameObject go) {

              // Clearing all three fields on cancel means a reopened window starts empty.
              inputOldPwd.value = string.Empty;
              inputNewPwd1.value = string.Empty;
              inputNewPwd2.value = string.Empty;

              windowSetting.SetActive(false);
              CharacterManager.instance.GetComponent<Camera>().enabled = true;
          };

        UIEventListener.Get(btnSound).onClick =
          delegate (GameObject go) {

              // Sliders reload the SoundManager's current volumes on every open, so slider moves
              // abandoned by cancel do not persist.
              sliderSound.value = SoundManager.instance.volumeSound;
              sliderSoundEffect.value = SoundManager.instance.volumeSE;

              windowSound.SetActive(true);
              windowModifyPwd.SetActive(false);
              CharacterManager.instance.GetComponent<Camera>().enabled = false;
          };

        UIEventListener.Get(btnSaveSound).onClick =
          delegate (GameObject go) {
              // Only Save writes slider values back; the cancel path just closes the windows.
              SoundManager.instance.setSound(sliderSound.value, sliderSoundEffect.value);

              windowSetting.SetActive(false);
              windowSound.SetActive(false);
              CharacterManager.instance.GetComponent<Camera>().enabled = true;
          };

        UIEventListener.Get(btnCancelSound).onClick =
          delegate (GameObject go) {
              windowSetting.SetActive(false);
              windowSound.SetActive(false);
              CharacterManager.instance.GetComponent<Camera>().enabled = true;
          };

        UIEventListener.Get(btnAccount).onClick =
          delegate (GameObject go) {
              AccountPanel.instance.showPanel(true);
          };

        windowOption.SetOnFinished(delegate () {
            // Runs after both forward and reverse play. Forward play ends near a factor of 1, so
            // nothing happens. Reverse play ends near 0, which is below 0.1, so the drawer closes
            // and its button returns.
            if (windowOption.tweenFactor < 0.1f) {
                btnOption.SetActive(true);
                windowOption.gameObject.SetActive(false);
            }
        });

        UIEventListener.Get(btnOption).onClick =
          delegate (GameObject go) {
              // Opening order: hide the button, activate the drawer, then play the tween forward.
              btnOption.SetActive(false);
              windowOption.gameObject.SetActive(true);
              windowOption.PlayForward();
          };

        UIEventListener.Get(btnUp).onClick =
          delegate (GameObject go) {
              // Reverse play ends in the SetOnFinished callback, which hides the drawer.
              windowOption.PlayReverse();
          };

        UIEventListener.Get(btnSetting).onClick =
          delegate (GameObject go) {
              // Opens with the sound sub-window visible and the password one hidden. Unlike
              // btnSound, this path leaves the character camera enabled.
              windowSetting.SetActive(true);

              sliderSound.value = SoundManager.instance.volumeSound;
              sliderSoundEffect.value = SoundManager.instance.volumeSE;

              windowSound.SetActive(true);
              windowModifyPwd.SetActive(false);
          };

        UIEventListener.Get(btnCheckin).onClick =
            delegate (GameObject go) { CheckinPanel.instance.open(); };

        // 22100 is the change-password reply and 14000 the face-capture reply.
        MessageManager.register(22100, recChangePwd);
        MessageManager.register(14000, recLoginByFaceLiveness);
    }

    /// <summary>
    /// Showing makes this the current panel and rebuilds the scene around it. Hiding removes the
    /// character and the effect and closes the password window.
    /// </summary>
    public void showPanel(bool bShow)
    {
        window.SetActive(bShow);

        if (bShow) {
            Global.gameState = GameState.Normal;
            Global.curPanel = gameObject;
            BgManager.instance.show(BgManager.BgTex.Main);
            SoundManager.instance.playBgm(name);
            refresh();
            CharacterManager.instance.reset();
            CharacterManager.instance.show(name);

            // Resets the option drawer to collapsed: button visible, tween rewound, drawer
            // inactive.
            btnOption.SetActive(true);
            windowOption.ResetToBeginning();
            windowOption.gameObject.SetActive(false);

            effectMainScene = EffectManager.instance.playEffect(
                EffectManager.EffectType.MainScene);

            // Releases assets and managed memory that are no longer referenced, on every show.
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }
        else {
            CharacterManager.instance.hide();
            Destroy(effectMainScene);

            windowModifyPwd.SetActive(false);
        }
    }

    /// <summary>
    /// Requests books, sets the visibility of the fingerprint and face buttons, then hides the
    /// login panel and shows this one.
    /// </summary>
    public void login()
    {
        BooksPanel.instance.reqBook();
        checkFinger();
        checkFace();
        LoginPanel.instance.showPanel(false);
        showPanel(true);
    }

    void refresh()
    {
        // Fills the head sprite, name, star count, the title derived from the stars, and the class
        // label from Global.
        Global.setHead(spriteHead);

        labelName.text = Global.userData.name;
        labelStar.text = Global.userData.star.ToString();

        Global.setTitle(labelTitle, Global.userData.star);

        Global.setClass(labelClass);
    }

    void clkFinger()
    {
        // Calls RegFinger on the current Android activity through the Unity player class; it only
        // does something on an Android player.
        using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
            using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
                jo.Call("RegFinger");
            }
        }
    }

    public void checkFinger()
    {
        // The button is hidden when the device has no fingerprint support or the user already has
        // a fingerprint registered. Otherwise it is shown and the user is asked whether to
        // register one.
        if (!Global.hasFinger || Global.userData.fingerFlag) {
            btnFinger.SetActive(false);
        }

        else {
            btnFinger.SetActive(true);
            ConfirmPanel.instance.show("你还没有录过指纹，录制后可以指纹直接登陆，需要录制吗？",
                ConfirmPanel.ConfirmType.OkCancel, delegate () {
                    ConfirmPanel.instance.show("请放置手指在指纹仪上", ConfirmPanel.ConfirmType.Ok);
                    // Invoke calls clkFinger by name 0.05 seconds after the placement prompt is
                    // shown, so renaming clkFinger breaks this string.
                    Invoke("clkFinger", 0.05f);
                });
        }
    }

    /// <summary>
    /// Shared entry point for the face button and the retry dialog.
    /// </summary>
    public void clkFace()
    {
        reqLoginByFaceReg();
    }

    void checkFace()
    {
        // Reflects bFace at the time of the call, so SetIsFace has to run before login for the
        // button state to match.
        if (bFace) {
            btnFace.SetActive(true);
        }
        else {
            btnFace.SetActive(false);
        }
    }

    public void SetIsFace(bool isSet)
    {
        bFace = isSet;
    }

    public bool IsFaceMode()
    {
        return bFace;
    }

    /// <summary>
    /// Checks run in order, and the first failure shows a message and returns. Old "x", new "abc12"
    /// in both fields: passes the empty and match checks, then fails the length check (5 &lt; 6).
    /// "abc12!" passes length but fails the pattern.
    /// </summary>
    void modifyPwd()
    {
        if (inputOldPwd.value.Length == 0) {
            ConfirmPanel.instance.show("请输入旧密码", ConfirmPanel.ConfirmType.Ok);

            return;
        }

        if (inputNewPwd1.value.Length == 0) {
            ConfirmPanel.instance.show("请输入新密码", ConfirmPanel.ConfirmType.Ok);

            return;
        }

        if (inputNewPwd2.value.Length == 0) {
            ConfirmPanel.instance.show("请确认新密码", ConfirmPanel.ConfirmType.Ok);

            return;
        }

        if (inputNewPwd2.value != inputNewPwd1.value) {
            ConfirmPanel.instance.show("两次密码输入不一致", ConfirmPanel.ConfirmType.Ok);

            return;
        }

        if (inputNewPwd1.value.Length < 6) {
            ConfirmPanel.instance.show("密码不能小于6位", ConfirmPanel.ConfirmType.Ok);

            return;
        }

        // The pattern requires the whole string to be one or more ASCII letters or digits.
        Regex rgx = new Regex("^[A-Za-z0-9]+$");
        if (!rgx.IsMatch(inputNewPwd1.value)) {
            ConfirmPanel.instance.show("账号只能输入由数字和字母组成", ConfirmPanel.ConfirmType.Ok);
            return;
        }

        BookMsg.ReqChangePwd msg = new BookMsg.ReqChangePwd();
        msg.userID = (uint)Global.userData.userID;
        // Each password is lowercased and prefixed with the user ID and a fixed separator, then
        // MD5-hashed. For user 42, "Abc123" and "abc123" produce the same hash.
        msg.pwd0 = HttpManager.instance.makeMD5(Global.userData.userID + "@jalvoto@" + inputOldPwd.value.ToLower());
        msg.pwd1 = HttpManager.instance.makeMD5(Global.userData.userID + "@jalvoto@" + inputNewPwd1.value.ToLower());

        // The reply comes back as message 22100 to recChangePwd.
        NetManager.instance.sendMessage(msg, SEVER_TYPE.GAME_SERVER);
    }

    void recChangePwd(int id, byte[] data)
    {
        BookMsg.RecChangePwd msg = new BookMsg.RecChangePwd(data);
        // A result of 1 means success for this message.
        if (msg.result == 1) {
            ConfirmPanel.instance.show("密码修改成功", ConfirmPanel.ConfirmType.Ok);
            // Replaces the saved password only if one was stored before. It rehashes inputNewPwd1,
            // so the fields are cleared only after this step.
            if (PlayerPrefs.HasKey("password"))
                PlayerPrefs.SetString("password", HttpManager.instance.makeMD5(Global.userData.userID + "@jalvoto@" + inputNewPwd1.value.ToLower()));
        }

        else {
            ConfirmPanel.instance.show("密码修改失败", ConfirmPanel.ConfirmType.Ok);
        }

        // Both outcomes clear the inputs, close settings and restore the character camera.
        inputOldPwd.value = string.Empty;
        inputNewPwd1.value = string.Empty;
        inputNewPwd2.value = string.Empty;

        windowSetting.SetActive(false);
        CharacterManager.instance.GetComponent<Camera>().enabled = true;
    }

    void Update()
    {

    }

    void recLoginByFaceLiveness(int id, byte[] data)
    {
        DebugManager.instance.addLog("接收到4000人脸入库协议:" + Time.realtimeSinceStartup);
        BookMsg.RecFaceLivenessLogin msg = new BookMsg.RecFaceLivenessLogin(data);
        // For this message a result of 0 means success, unlike the change-password reply.
        if (msg.result == 0) {
            ConfirmPanel.instance.show("采集图像成功", ConfirmPanel.ConfirmType.Ok);
        }

        else {
            ConfirmPanel.instance.show("采集未成功，是否重试？", ConfirmPanel.ConfirmType.OkCancel, delegate () {
                // Retrying runs the whole capture again, including hiding cameras and spawning a
                // new prefab.
                instance.clkFace();
            });
        }
    }

    public void reqLoginByFaceReg()
    {
        // Hides UIRoot and disables the cameras at these paths while the capture prefab runs;
        // onStopwork turns them back on.
        UIRoot.SetActive(false);
        // The background camera may sit under a cloned or a scene-named object; the clone path is
        // tried first.
        GameObject nowcamera = GameObject.Find("UI Bg(Clone)/Camera");
        if (nowcamera == null) {
            nowcamera = GameObject.Find("UI Bg/Camera");
        }

        if (nowcamera == null) {
            nowcamera = GameObject.Find("UI Bg/Camera");
        }
        if (nowcamera != null)
            nowcamera.GetComponent<Camera>().enabled = false;

        nowcamera = GameObject.Find("UI Root/Camera");
        if (nowcamera != null)
            nowcamera.GetComponent<Camera>().enabled = false;

        nowcamera = GameObject.Find("Download/Camera");
        if (nowcamera != null)
            nowcamera.GetComponent<Camera>().enabled = false;

        // Loads the "QrCode" prefab from Resources and expects a QRCodeDecodeController among its
        // children.
        GameObject goQR = (GameObject) Instantiate(Resources.Load("QrCode"));
        QRCodeDecodeController qrctrl = goQR.GetComponentInChildren<QRCodeDecodeController>();

        // Reactivates the UI and re-enables the same cameras, using the same path lookups.
        qrctrl.onStopwork += delegate (string txt) {
            UIRoot.SetActive(true);

            GameObject camerabg = GameObject.Find("UI Bg(Clone)/Camera");
            if (camerabg == null) {
                camerabg = GameObject.Find("UI Bg/Camera");
            }

            if (camerabg != null)
                camerabg.GetComponent<Camera>().enabled = true;

            camerabg = GameObject.Find("UI Root/Camera");
            if (camerabg != null)
                camerabg.GetComponent<Camera>().enabled = true;

            camerabg = GameObject.Find("Download/Camera");
            if (camerabg != null)
                camerabg.GetComponent<Camera>().enabled = true;
        };

        qrctrl.SetFace ((byte[] bytes) => {
            DebugManager.instance.addLog("upload begin time" 
                +":" + Time.realtimeSinceStartup + " len:"+bytes.Length);
            // Images under 2000 bytes count as failed captures, and nothing is uploaded or sent.
            if (bytes.Length < 2000) {
                ConfirmPanel.instance.show("图像采集失败", ConfirmPanel.ConfirmType.Ok);
                return;
            }

            // The file is named after the user ID and appended to ftpUrl, so user 42 uploads to
            // ftpUrl + "42.jpg". The transfer is passive and binary, does not keep the connection
            // alive, and sends ContentLength as the byte count.
            Uri uri = new Uri(GameManager.instance.ftpUrl + Global.userData.userID + ".jpg");
            FtpWebRequest ftpReq = WebRequest.Create(uri) as FtpWebRequest;
            ftpReq.Method = WebRequestMethods.Ftp.UploadFile;
            ftpReq.Credentials = new NetworkCredential("FTP_USER_PLACEHOLDER", "FTP_PASSWORD_PLACEHOLDER");
            ftpReq.UseBinary = true;
            ftpReq.UsePassive = true;
            ftpReq.KeepAlive = false;
            ftpReq.ContentLength = bytes.Length;
            // GetRequestStream and GetResponse block the calling thread until the transfer
            // finishes. An FTP failure throws, which skips the game-server message below.
            Stream uploadStream = ftpReq.GetRequestStream();
            uploadStream.Write(bytes, 0, bytes.Length);
            uploadStream.Close();
            FtpWebResponse ftpResp = (FtpWebResponse)ftpReq.GetResponse();
            ftpResp.Close();
            DebugManager.instance.addLog("upload file " + Global.userData.userID+".jpg"
                + " time:" + Time.realtimeSinceStartup);
            // The server is asked to process the face only after the upload returns; its reply
            // arrives as message 14000.
            BookMsg.ReqFaceLivenessLogin msg = new BookMsg.ReqFaceLivenessLogin();
            msg.userID = (uint)Global.userData.userID;
            NetManager.instance.sendMessage(msg, SEVER_TYPE.GAME_SERVER);
        });
    }

    //申请摄像头权限
    IEnumerator cam()
    {
        // Waits for the webcam permission prompt; if permission is denied, the coroutine ends with
        // camTex unset.
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
        if (Application.HasUserAuthorization(UserAuthorization.WebCam)) {

            WebCamDevice[] devices = WebCamTexture.devices;
            if (devices.Length == 0) {
                yield break;
            }
            // Starts with the first device and then takes the last front-facing one found; for
            // devices [back, front] it picks front.
            string camname = devices[0].name;
            for (int i = 0; i < devices.Length; i++) {
                if (devices[i].isFrontFacing) {
                    camname = devices[i].name;
                }
            }

            // Requests a texture at screen size and 12 frames per second, then starts it.
            camTex = new WebCamTexture(camname, Screen.width, Screen.height, 12);
            camTex.Play();
        }
    }


    private Action _callback;

}
