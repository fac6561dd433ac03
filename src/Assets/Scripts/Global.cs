/*
 * Shared delegates, enums and the static Global state that panels read: the current user, game,
 * room and school-activity data, the panel now shown, and device flags. Global also formats class
 * names, heads, titles and times. logOut closes the current panel, clears several panels, replaces
 * or resets the data objects and then hands control to LoginPanel.
 */
using UnityEngine;

public delegate void VoidDelegate();

public delegate void AnswerDelegate(bool right, string answer);

public enum GameState
{
    Login,
    Normal,
    Answer,
    PK,
    /// <summary>
    /// Input is an alias of Answer, so the two compare equal.
    /// </summary>
    Input = Answer,
}

public enum SEVER_TYPE
{
    GAME_SERVER,
}

public static class Global
{
    public static UserData userData = new UserData();
    public static GameData gameData = new GameData();
    public static RoomData roomData = new RoomData();
    public static SchoolActivityData schoolActivityData = new SchoolActivityData();

    public static GameState gameState = GameState.Login;
    public static GameObject curPanel;

    public static int specialflag;
    public static int schoolID;
    public static string mac = string.Empty;
    public static bool release = true;
    public static bool hasFinger;

    /// <summary>
    /// Indexed by number, so only values 0 to 30 work, and getClass with a grade above 30 throws.
    /// </summary>
    public static string[] mapNumber =
    {
        "零", "一", "二", "三", "四", "五", "六", "七", "八", "九", "十",
        "十一", "十二", "十三", "十四", "十五", "十六", "十七", "十八", "十九", "二十",
        "二十一", "二十二", "二十三", "二十四", "二十五", "二十六", "二十七", "二十八", "二十九", "三十",
    };

    //没有注册到学校的机器（家用）
    public static bool isPrivateDevice()
    {
        return schoolID == 0;
    }

    public static bool isSchoolDevice()
    {
        return !isPrivateDevice();
    }

    //注册到学校的机器才有指纹登录（注册机器码成功时 LoginPanel.recRegMac 靠它保存机器码）
    public static bool canShowFinger()
    {
        return isSchoolDevice();
    }

    //一至三年级
    public static bool isLowerGrade()
    {
        // A gradeNo of 0, as in a fresh UserData, also counts as a lower grade.
        return userData.gradeNo <= 3;
    }

    public static string getClass(int grade, int cls)
    {
        return mapNumber[grade] + "年级" + cls + "班";
    }

    public static void setClass(UILabel label)
    {
        setClass(label, userData.gradeNo, userData.classNo);
    }

    public static void setClass(UILabel label, int gradeNo, int classNo)
    {
        label.text = getClass(gradeNo, classNo);
    }

    public static void setHead(UISprite sprite)
    {
        setHead(sprite, (uint)userData.cloth, userData.sex);
    }

    //头像由服装和性别决定
    public static void setHead(UISprite sprite, uint clothID, byte sex)
    {
        // For example, sex 1 and cloth 5 give the sprite "男头像5", and any other sex value uses the
        // other prefix.
        sprite.spriteName = (sex == 1 ? "男" : "女") + "头像" + clothID;
    }

    public static void setTitle(UILabel label, int star)
    {
        TitleData title = DataManager.instance.getTitleData(star);
        label.text = title == null ? string.Empty : title.name;
    }

    //mm:ss
    public static string formatTime(int seconds)
    {
        // 125 seconds gives 02:05. Minutes are not capped, so 6000 seconds gives 100:00.
        return (seconds / 60).ToString("D2") + ":" + (seconds % 60).ToString("D2");
    }

    //1小时2分 / 1分05秒 / 5秒
    public static string getTimeStr(int seconds)
    {
        if (seconds >= 3600)
        {
            // 3725 seconds gives 1小时2分, and the leftover seconds are dropped.
            return seconds / 3600 + "小时" + seconds % 3600 / 60 + "分";
        }
        if (seconds >= 60)
        {
            return seconds / 60 + "分" + (seconds % 60).ToString("D2") + "秒";
        }
        return seconds + "秒";
    }

    public static string getBookPath(int bookID)
    {
        return Application.persistentDataPath + "/book/" + bookID + "/";
    }

    public static void logOut()
    {
        if (curPanel != null)
        {
            // SendMessage calls showPanel(false) by name on the panel object's components.
            curPanel.SendMessage("showPanel", false);
            curPanel = null;
        }

        BagPanel.instance.clear();
        MallPanel.instance.clear();
        RankPanel.instance.clear();
        BooksPanel.instance.clear();
        AntiAddiction.instance.clear();

        userData = new UserData();
        gameData.reset();
        roomData.reset();
        // Set here because RoomData.reset leaves state untouched.
        roomData.state = RoomData.RoomState.None;
        schoolActivityData = new SchoolActivityData();

        LoginPanel.instance.logout();
    }
}
