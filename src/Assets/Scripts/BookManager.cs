/*
 * Fetches each book's files from the resource server into its local folder and passes them to
 * DataManager, using one coroutine per book. Callers use downloadBooks or either downloadBook
 * overload, and these skip books that are already loaded. download merges repeat requests for a
 * book still in flight into a single coroutine. loadBook then calls every merged callback once the
 * XML has been parsed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// 下载图书：资源服务器 book/&lt;id&gt;/ 下的图书 XML、题目 XML、封面和题目图片，
/// 存到 Global.getBookPath(id)，再由 DataManager 读入
/// </summary>
public class BookManager : MonoBehaviour
{
    public static BookManager instance;

    const string BOOK_FILE = "book.xml";
    const string QUESTION_FILE = "question.xml";
    const string COVER_FILE = "cover.jpg";

    // 正在下载的图书和下载完的回调
    private Dictionary<int, VoidDelegate> downloading = new Dictionary<int, VoidDelegate>();

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// 下载多本图书，全部完成后回调
    /// </summary>
    public void downloadBooks(List<int> ids, VoidDelegate onFinish)
    {
        // left is captured by every callback below, so each finished book counts it down once.
        // With ids [3, 3] both callbacks join one pending download, and left goes 2, 1, 0, so
        // onFinish runs once. A failed book never calls back, so onFinish is then never reached.
        int left = ids.Count;
        if (left == 0)
        {
            onFinish();
        }
        foreach (int id in ids)
        {
            downloadBook(id, () =>
            {
                if (--left == 0)
                {
                    onFinish();
                }
            });
        }
    }

    /// <summary>
    /// 下载图书（已读入的不再下载）
    /// </summary>
    public void downloadBook(int bookID, VoidDelegate onFinish)
    {
        if (DataManager.instance.getBookData(bookID) != null)
        {
            onFinish();
            return;
        }
        download(bookID, null, onFinish);
    }

    /// <summary>
    /// 下载图书（已读入且更新时间相同的不再下载）
    /// </summary>
    public void downloadBook(int bookID, string updateTime, VoidDelegate onFinish)
    {
        BookData book = DataManager.instance.getBookData(bookID);
        if (book != null && book.updateTime == updateTime)
        {
            onFinish();
            return;
        }
        download(bookID, updateTime, onFinish);
    }

    void download(int bookID, string updateTime, VoidDelegate onFinish)
    {
        // A request for a book that is still downloading adds its callback to the pending
        // multicast delegate instead of starting a second coroutine.
        if (downloading.ContainsKey(bookID))
        {
            downloading[bookID] += onFinish;
            return;
        }
        downloading.Add(bookID, onFinish);
        StartCoroutine(loadBook(bookID, updateTime));
    }

    IEnumerator loadBook(int bookID, string updateTime)
    {
        string url = GameManager.instance.webUrl + "book/" + bookID + "/";
        string path = Global.getBookPath(bookID);
        Directory.CreateDirectory(path);

        bool ok = false;
        // ok is set only by the success callback, so question.xml and the cover are fetched only
        // when the step before them succeeded.
        yield return AssetManager.instance.downloadFile(url + BOOK_FILE, path, () => { ok = true; });
        if (ok)
        {
            ok = false;
            yield return AssetManager.instance.downloadFile(url + QUESTION_FILE, path, () => { ok = true; });
        }
        if (ok)
        {
            yield return AssetManager.instance.downloadTexture(url + COVER_FILE, path);
        }

        // The entry is removed before the success check, so after a failure a later request starts
        // a fresh download.
        VoidDelegate callback = downloading[bookID];
        downloading.Remove(bookID);
        if (!ok)
        {
            // 下载失败（AssetManager 已记录错误），不回调
            yield break;
        }

        DataManager.instance.loadBook(File.ReadAllText(path + BOOK_FILE));
        List<string> pictures = DataManager.instance.loadQuestion(File.ReadAllText(path + QUESTION_FILE));
        if (pictures != null)
        {
            foreach (string picture in pictures)
            {
                yield return AssetManager.instance.downloadTexture(url + picture, path);
            }
        }

        BookData book = DataManager.instance.getBookData(bookID);
        // Stamping updateTime here lets the three-argument downloadBook skip this book the next
        // time the same time string is passed.
        if (updateTime != null)
        {
            book.updateTime = updateTime;
        }
        DebugManager.instance.addLog("book downloaded: " + bookID + " " + book.bookName);
        callback();
    }
}
