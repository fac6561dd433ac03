/*
 * Shows one book in a grid cell (cover, name and recommendation badge) and sends clicks to
 * BooksPanel's detail view. setBook and setBookInfo fill the name and bookID, then either draw the
 * cover from cached BookData or ask BookManager to download the book, with showBookData as the
 * callback. setBook also downloads again when the server's updateTime differs from the cached one.
 * From setBook until showBookData finds a cover texture, the collider is disabled, so the cell
 * can't be clicked early. clear restores the placeholder cover and default sizes and hides the
 * cell.
 */
using UnityEngine;

public class BookCell : MonoBehaviour
{
    protected UITexture textureCover;
    protected UISprite spriteCoverBg;
    protected UILabel labelName;
    protected UISprite spriteRecommend;
    protected Collider _collider;
    /// <summary>
    /// 图书ID
    /// </summary>
    protected int bookID;

    void Awake()
    {
        UIEventListener.Get(gameObject).onClick = delegate(GameObject go)
        {
            clkBook();
        };
        textureCover = transform.Find("Cover").GetComponent<UITexture>();
        spriteCoverBg = textureCover.transform.GetChild(0).GetComponent<UISprite>();
        labelName = transform.Find("Name").GetComponent<UILabel>();
        spriteRecommend = transform.Find("Recommend").GetComponent<UISprite>();
        _collider = GetComponent<Collider>();
    }

    public void setBookInfo(BookMsg.BookLastInfo info)
    {
        labelName.gameObject.SetActive(true);
        labelName.text = info.bookName;
        setTextPivot(labelName);
        bookID = (int)info.bookID;
        BookData bd = DataManager.instance.getBookData(bookID);
        if (bd == null)
        {
            BookManager.instance.downloadBook(bookID, showBookData);
        }
        else
        {
            showBookData();
        }
    }

    public void setBook(BookMsg.BookInfo info)
    {
        gameObject.SetActive(true);
        textureCover.gameObject.SetActive(true);
        spriteCoverBg.gameObject.SetActive(true);
        labelName.gameObject.SetActive(true);
        bookID = (int)info.bookID;
        labelName.text = info.bookName;
        setTextPivot(labelName);
        spriteRecommend.gameObject.SetActive(info.recommend > 0);
        if (info.recommend > 0)
        {
            // A recommend value of 2 picks the 校长推荐 sprite; any other positive value picks 老师推荐.
            spriteRecommend.spriteName = info.recommend == 2 ? "校长推荐" : "老师推荐";
        }
        if (_collider != null)
        {
            _collider.enabled = false;
        }
        BookData bd = DataManager.instance.getBookData(bookID);
		if (bd == null || info.updateTime != bd.updateTime)
        {
            BookManager.instance.downloadBook(bookID, info.updateTime, showBookData);
        }
        else
        {
            showBookData();
        }
    }

    public void clear()
    {
        // The placeholder texture is shared through BooksPanel, so every cleared cell shows the
        // same cover.
        textureCover.mainTexture = BooksPanel.instance.texCover;
        textureCover.width = 186;
        textureCover.height = 249;
        spriteCoverBg.width = 221;
        spriteCoverBg.height = 273;
        gameObject.SetActive(false);
    }

    protected virtual void showBookData()
    {
        Texture tx = AssetManager.instance.getTexture(Global.getBookPath(bookID), "cover.jpg");
        // If the cover isn't available yet, the cell keeps its placeholder and its collider stays
        // as it was.
        if (tx == null)
        {
            return;
        }
        textureCover.mainTexture = tx;
        // Fits the cover into a box 186 wide and 250 high, keeping its aspect ratio;
        // cross-multiplying compares height/width with 250/186 without division. For a 300x600
        // image, 111600 > 75000, so the height is 250 and the width 250*300/600 = 125. For a
        // 400x300 image, the width is 186 and the height 186*300/400 = 139 (integer division).
        if (tx.height * 186 > 250 * tx.width)
        {
            textureCover.height = 250;
            textureCover.width = 250 * tx.width / tx.height;
        }
        else
        {
            textureCover.width = 186;
            textureCover.height = 186 * tx.height / tx.width;
        }
        // The background frame is 50 wider and 40 taller than the cover; for example, a 186x139
        // cover gives a 236x179 frame.
        spriteCoverBg.width = textureCover.width + 50;
        spriteCoverBg.height = textureCover.height + 40;
        if (_collider != null)
        {
            _collider.enabled = true;
        }
    }

    public void clkBook()
    {
        BooksPanel.instance.showBookDesc(bookID, textureCover.mainTexture);
    }
    /// <summary>
    /// 如果名字很长，左对齐
    /// </summary>
    /// <param name="nameLabel">Name label.</param>
    protected virtual void setTextPivot(UILabel nameLabel)
    {
        if (nameLabel != null)
        {
            // A printed height greater than the font size means the name wrapped onto more than
            // one line. In that case the text is left-aligned and the child "Bg" is shifted 110 to
            // the right.
            if (nameLabel.printedSize.y > nameLabel.finalFontSize)
            {
                nameLabel.pivot = UIWidget.Pivot.Left;
                nameLabel.transform.Find("Bg").transform.localPosition = new Vector3(110, 0, 0);
            }
            else
            {
                nameLabel.pivot = UIWidget.Pivot.Center;
                nameLabel.transform.Find("Bg").transform.localPosition = new Vector3(0, 0, 0);
            }
        }
    }
}
