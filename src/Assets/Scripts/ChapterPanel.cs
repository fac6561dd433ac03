/*
 * Shows a book's chapters and starts a chapter's quiz. open stores the book and requests chapter
 * progress (22210). recChapterInfo copies stars and cooldowns into the book's ChapterData, then
 * either auto-enters showChapterID or shows this panel and hides the others. refreshChapter
 * spreads the chapters across two ChapterCells and starts refreshTime, which counts cooldowns down
 * every second until the panel hides. enterGame requests a start (22220), and recAnswerBegin fills
 * Global.gameData and hands control to AnswerPanel.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 关卡界面
/// </summary>
public class ChapterPanel : MonoBehaviour
{
    public static ChapterPanel instance;
    GameObject window;
    public UIGrid gridChapter;
    /// <summary>
    /// 书名
    /// </summary>
    public UILabel labelBookName;
    /// <summary>
    /// 章节名
    /// </summary>
    public UILabel labelChapterName;
    public UILabel labelStar;
    /// <summary>
    /// 已获星数/之前总星数
    /// </summary>
    public UILabel labelChapterStar;
    public GameObject btnAccount, btnBack;
    public GameObject btnHint;
    public GameObject hintWindow, hintOk;
    public UILabel labelAnnounce;
    /// <summary>
    /// 当前章节数据
    /// </summary>
    private BookData bookData;
    /// <summary>
    /// 进入游戏的章节数据
    /// </summary>
    private ChapterData chapterData;
    /// <summary>
    /// 显示自动点击的关卡ID
    /// </summary>
    private int showChapterID;
    /// <summary>
    /// 关卡单元列表
    /// </summary>
    private ChapterCell[] chapterCell;

    void Awake()
    {
        instance = this;
        window = transform.Find("Window").gameObject;
        chapterCell = gridChapter.GetComponentsInChildren<ChapterCell>(true);
    }

    void Start()
    {
        UIEventListener.Get(btnAccount).onClick = delegate(GameObject go)
        {
            AccountPanel.instance.showPanel(true);
        };
        UIEventListener.Get(btnBack).onClick = delegate(GameObject go)
        {
            clkBack();
        };
        UIEventListener.Get(btnHint).onClick = delegate(GameObject go)
        {
            showHint(true);
        };
        UIEventListener.Get(hintOk).onClick = delegate(GameObject go)
        {
            showHint(false);
        };
        MessageManager.register(22210, recChapterInfo);
        MessageManager.register(22220, recAnswerBegin);
    }

    public void showPanel(bool bShow)
    {
        window.SetActive(bShow);
        if (bShow)
        {
            Global.curPanel = gameObject;
            BgManager.instance.show(BgManager.BgTex.Book);
            refreshChapter();
        }
        else
        {
            // The coroutine is stopped by the name it was started with, so cooldowns stop ticking
            // while the panel is hidden.
            StopCoroutine("refreshTime");
        }
    }
    
    public void open(int bookID, int chapterID = 0)
    {
        bookData = DataManager.instance.getBookData(bookID);
        showChapterID = chapterID;
        labelBookName.text = bookData.bookName;
        labelChapterStar.text = string.Empty;
        //重新发封包
        BookMsg.ReqChapterInfo send = new BookMsg.ReqChapterInfo();
        send.userID = (uint)Global.userData.userID;
        send.bookID = (uint)bookData.bookID;
        NetManager.instance.sendMessage(send, SEVER_TYPE.GAME_SERVER);
    }

    private void recChapterInfo(int id, byte[] data)
    {
        BookMsg.RecChapterInfo rec = new BookMsg.RecChapterInfo(data);
        for (int i = 0; i < rec.listChapter.Count; i++)
        {
            BookMsg.ChapterInfo ci = rec.listChapter[i];
            // On a count mismatch the loop breaks at i = 0, before any chapter changes, and logs
            // the error once.
            if (bookData.chapterData.Count != rec.listChapter.Count)
            {
                DebugManager.instance.addError("book chapter count error: " + bookData.bookID + " " + bookData.bookName, true);
                break;
            }
            ChapterData cd = bookData.chapterData[i];
            cd.star = ci.star;
            cd.cd = (int)ci.cd;
            if (i > 0)
            {
                // A chapter is locked exactly when the previous one has no stars. The first
                // chapter's lock flag is never set here.
                cd.isLock = bookData.chapterData[i - 1].star == 0;
            }
        }
        if (showChapterID > 0)
        {
            foreach (ChapterData cd in bookData.chapterData)
            {
                if (cd.chapterID == showChapterID)
                {
                    enterGame(cd);
                    // Resetting showChapterID means neither later iterations nor later replies
                    // auto-enter a chapter again.
                    showChapterID = 0;
                }
            }
        }
        else
        {
            showPanel(true);
            BooksPanel.instance.showPanel(false);
            ResultPanel.instance.showPanel(false);
            MainPanel.instance.showPanel(false);
            AnswerPanel.instance.showPanel(false);
        }
    }

    private void refreshChapter()
    {
        labelStar.text = Global.userData.star.ToString();
        chapterCell[0].reset();
        chapterCell[1].reset();
        for (int i = 0; i < bookData.chapterData.Count; i++)
        {
            // Only the first ten chapters are shown, five per cell.
            if (i >= 10)
            {
                break;
            }
            if (i > 0)
            {
                // This only ever unlocks. For example, chapter index 7 goes to cell 1, slot 2.
                if (bookData.chapterData[i - 1].star > 0)
                {
                    bookData.chapterData[i].isLock = false;
                }
            }
            ChapterCell cell = chapterCell[i < 5 ? 0 : 1];
            cell.setChapterData(i < 5 ? i : i - 5, bookData.chapterData[i]);
        }
        // The total counts three stars for every chapter, including chapters past the first ten.
        labelChapterStar.text = bookData.getStar() + "/" + (bookData.chapterData.Count * 3);
        // Each showPanel(true) starts the coroutine, and showPanel(false) stops it.
        StartCoroutine("refreshTime");
    }

    private IEnumerator refreshTime()
    {
        while (true)
        {
            // Labels are redrawn before the wait and the decrement, so a cd of 3 shows 3, 2 and 1,
            // then hides.
            chapterCell[0].refresh();
            chapterCell[1].refresh();
            yield return new WaitForSeconds(1);
            foreach (ChapterData cd in bookData.chapterData)
            {
                if (cd.cd > 0)
                {
                    cd.cd--;
                }
            }
        }
    }

    public void enterNearestChapter(int chapterID)
    {
        // Treats chapterID as the chapter's 1-based position and scans earlier chapters
        // nearest-first. For example, chapterID 4 checks chapterData[2], then [1], then [0], and
        // enters the first one that is unlocked with no cooldown.
        int index = chapterID;
        while (index > 1)
        {
            index--;
            ChapterData cd = bookData.chapterData[index - 1];
            if (!cd.isLock && cd.cd == 0)
            {
                enterGame(cd);
                return;
            }
        }
        ConfirmPanel.instance.show("没有可闯关的关卡", btnType: 1);
    }

    public void enterGame(ChapterData data)
    {
        chapterData = data;
        // A local cooldown shows a wait message instead of sending a request.
        if (chapterData.cd > 0)
        {
            ConfirmPanel.instance.show("请在" + Global.getTimeStr(chapterData.cd) + "后继续挑战该关卡。", btnType: 1);
        }
        else
        {
            BookMsg.ReqAnswerBegin send = new BookMsg.ReqAnswerBegin();
            send.userID = (uint)Global.userData.userID;
            send.bookID = (uint)bookData.bookID;
            send.chapterID = (uint)chapterData.chapterID;
            NetManager.instance.sendMessage(send, SEVER_TYPE.GAME_SERVER);
        }
    }

    private void recAnswerBegin(int id, byte[] data)
    {
        BookMsg.RecAnswerBegin rec = new BookMsg.RecAnswerBegin(data);
        if (rec.result == 1)
        {
            // If the start was requested while this panel was hidden, as on the showChapterID
            // path, Global.gameData is left as it was before AnswerPanel starts.
            if (window.activeInHierarchy)
            {
                Global.gameData.book = bookData;
                Global.gameData.chapter = chapterData;
                Global.gameData.answerCount = 10;
                Global.gameData.isExam = false;
                showPanel(false);
            }
            AnswerPanel.instance.startGame();
        }
        else
        {
            ConfirmPanel.instance.show("请在" + Global.getTimeStr((int)rec.cd) + "后继续挑战该关卡。", btnType: 1);
        }
    }

    private void clkBack()
    {
        showPanel(false);
        // Back returns to the library only if its list has been loaded; otherwise it goes to the
        // main panel.
        if (BooksPanel.instance.library.Count == 0)
        {
            MainPanel.instance.showPanel(true);
        }
        else
        {
            BooksPanel.instance.showPanel(true);
        }
    }
    /// <summary>
    /// 显示提示窗口
    /// </summary>
    /// <param name="bShow"></param>
    private void showHint(bool bShow)
    {
        hintWindow.SetActive(bShow);
    }
}
