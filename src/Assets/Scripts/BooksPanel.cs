/*
 * Runs the library screen. It requests the book list, filters it into tabBooks by the selected
 * tab, and pages that list across the fixed bookCells array. Toggle handlers set tab and reset
 * page to 1 before refresh; the paging buttons call refresh(false) and reuse the current tabBooks.
 * showBookDesc opens the detail window for a book found in searchBooks or tabBooks, and that
 * selection (selBook) is what the answer and collect buttons act on. A collect reply flips
 * selBook.collect locally and refilters. Search matches names by substring into a result grid
 * built from prefabBookcell.
 */
using UnityEngine;
using System.Collections.Generic;

public class BooksPanel : MonoBehaviour
{
    public static BooksPanel instance;
    GameObject window;
    public BookCell[] bookCells;
    public Texture2D texCover;
    public GameObject btnLastPage, btnNextPage;
    public UIToggle toggleHot, toggleCollect;
    public UIToggle toggleBookType1, toggleBookType2, toggleBookType3, toggleBookType4, toggleBookType5, toggleBookType6;
    public UIInput inputSearch;
    public GameObject btnSearch;
    public UILabel labelStar;
    public GameObject btnAccount, btnBack;
    
    public GameObject windowBook;
    public UITexture textureCover;
    public UILabel labelBookName;
    public UILabel labelBookAuthor, labelQuestionMaker1, labelQuestionMaker2;
    public GameObject btnBookMask;
    public GameObject btnAnswer, btnCollect;
    public UILabel labelCollect;
    public GameObject btnDesc;

    public GameObject windowDesc;
    public UILabel labelDesc;
    public BoxCollider boxDesc;
    public GameObject btnDescBack;
    
    public GameObject windowSearch;
    public UIGrid gridSearch;
    public GameObject prefabBookcell;

    private BookMsg.BookInfo selBook;
    /// <summary>
    /// tab类型对应数据：0-全部 1-热门 2-收藏 3~8-图书类型
    /// </summary>
    private int tab;
    /// <summary>
    /// 校长版和学生版是否按年级设置，有特殊版本，去掉其他按钮，只保留小学 初中等选项
    /// </summary>
    public GameObject goToggleNormal;
    public GameObject goToggleSpecial;
    /// <summary>
    /// 图书馆与书架切换
    /// </summary>
    public UIToggle toggleLibrary;
    public UIToggle toggleBookshelf;

    /// <summary>
    /// 图书馆
    /// </summary>
    public List<BookMsg.BookInfo> library = new List<BookMsg.BookInfo>();
    private List<BookMsg.BookInfo> tabBooks = new List<BookMsg.BookInfo>();
    private List<BookMsg.BookInfo> searchBooks = new List<BookMsg.BookInfo>();
    /// <summary>
    /// Page numbers are 1-based. refresh maps cell i on page p to tabBooks index
    /// (p-1)*bookCells.Length+i.
    /// </summary>
    private int page = 1;
    /// <summary>
    /// 图书馆为空时打开，等图书列表到达后显示
    /// </summary>
    private bool opening;
    
    void Awake()
    {
        instance = this;
        window = transform.Find("Window").gameObject;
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
        UIEventListener.Get(btnBookMask).onClick = delegate(GameObject go)
        {
            // A bookID of 0 hides the detail window.
            showBookDesc(0, null);
        };
        UIEventListener.Get(btnAnswer).onClick = delegate(GameObject go)
        {
            clkAnswer();
        };
        UIEventListener.Get(btnCollect).onClick = delegate(GameObject go)
        {
            clkCollect();
        };
        UIEventListener.Get(btnLastPage).onClick = delegate(GameObject go)
        {
            clkLastPage();
        };
        UIEventListener.Get(btnNextPage).onClick = delegate(GameObject go)
        {
            clkNextPage();
        };
        EventDelegate.Add(toggleHot.onChange, delegate()
        {
            // onChange also fires when a toggle switches off; the value check ignores that. Every
            // tab handler below resets page to 1, because the old page may lie past the end of the
            // new list.
            if (toggleHot.value)
            {
                tab = 1;
                page = 1;
                refresh();
            }
        });
        EventDelegate.Add(toggleCollect.onChange, delegate()
        {
            if (toggleCollect.value)
            {
                tab = 2;
                page = 1;
                refresh();
            }
        });
        EventDelegate.Add(toggleBookType1.onChange, delegate()
        {
            if (toggleBookType1.value)
            {
                tab = 3;
                page = 1;
                refresh();
            }
        });
        EventDelegate.Add(toggleBookType2.onChange, delegate()
        {
            if (toggleBookType2.value)
            {
                tab = 4;
                page = 1;
                refresh();
            }
        });
        EventDelegate.Add(toggleBookType3.onChange, delegate()
        {
            if (toggleBookType3.value)
            {
                tab = 5;
                page = 1;
                refresh();
            }
        });
        EventDelegate.Add(toggleBookType4.onChange, delegate()
        {
            if (toggleBookType4.value)
            {
                tab = 6;
                page = 1;
                refresh();
            }
        });
        EventDelegate.Add(toggleBookType5.onChange, delegate()
        {
            if (toggleBookType5.value)
            {
                tab = 7;
                page = 1;
                refresh();
            }
        });
        EventDelegate.Add(toggleBookType6.onChange, delegate()
        {
            if (toggleBookType6.value)
            {
                tab = 8;
                page = 1;
                refresh();
            }
        });
        UIEventListener.Get(btnDesc).onClick = delegate(GameObject go)
        {
            windowDesc.SetActive(true);
        };
        UIEventListener.Get(btnDescBack).onClick = delegate(GameObject go)
        {
            windowDesc.SetActive(false);
        };
        UIEventListener.Get(btnSearch).onClick = delegate(GameObject go)
        {
            clkSearch();
        };
        UIEventListener.Get(windowSearch.transform.Find("Mask").gameObject).onClick = delegate(GameObject go)
        {
            windowSearch.SetActive(false);
            // Emptying searchBooks matters because showBookDesc looks in searchBooks first
            // whenever it is non-empty.
            searchBooks.Clear();
        };
        EventDelegate.Add(toggleLibrary.onChange, delegate()
        {
            if (toggleLibrary.value)
            {
                tab = 0;
                page = 1;
                refresh();
            }
        });
        EventDelegate.Add(toggleBookshelf.onChange, delegate()
        {
            if (toggleBookshelf.value)
            {
                // The bookshelf toggle reuses tab 2, so it shows the same collected-books filter
                // as toggleCollect.
                tab = 2;
                page = 1;
                refresh();
            }
        });

        // Replies arrive by message id: 22200 carries the book list and 22201 the collect result.
        MessageManager.register(22200, recBook);
        MessageManager.register(22201, recCollectBook);
    }
    
    public void showPanel(bool bShow)
    {
        window.SetActive(bShow);
        if (bShow)
        {
            Global.curPanel = gameObject;
            BgManager.instance.show(BgManager.BgTex.Book);
            windowBook.SetActive(false);
            windowDesc.SetActive(false);
            labelStar.text = Global.userData.star.ToString();
        }
        else
        {
            inputSearch.value = string.Empty;
        }
    }
    
    public void open()
    {
        page = 1;
        // With an empty library the cells can't be filled yet. opening is set so that recBook
        // shows the panel once the list arrives.
        if (library.Count == 0)
        {
            opening = true;
            reqBook();
        }
        else
        {
            MainPanel.instance.showPanel(false);
            showPanel(true);
            // Opening always starts on the hot tab, and refresh then redraws the cells.
            toggleHot.value = true;
            refresh();
        }

        if (Global.specialflag == 1)
        {
            goToggleNormal.SetActive(false);
            goToggleSpecial.SetActive(true);
        }
        else
        {
            goToggleNormal.SetActive(true);
            goToggleSpecial.SetActive(false);
        }
    }

    public void reqBook()
    {
        BookMsg.ReqBook send = new BookMsg.ReqBook();
        send.userID = (uint)Global.userData.userID;
        send.schoolID = (uint)Global.userData.schoolID;
        send.gradeID = (uint)Global.userData.gradeID;
        NetManager.instance.sendMessage(send, SEVER_TYPE.GAME_SERVER);
    }

    private void recBook(int id, byte[] data)
    {
        BookMsg.RecBook rec = new BookMsg.RecBook(data);
        // Each reply replaces the whole library. The view is redrawn only when the reply completes
        // an open().
        library = new List<BookMsg.BookInfo>(rec.listBook);
        if (opening)
        {
            opening = false;
            MainPanel.instance.showPanel(false);
            showPanel(true);
            toggleHot.value = true;
            refresh();
        }
    }

    private void refresh(bool doFilter = true)
    {
        Resources.UnloadUnusedAssets();
        if (doFilter)
        {
            filter();
        }
        // count is the number of books per page.
        int count = bookCells.Length;
        for (int i = 0; i < count; i++)
        {
            bookCells[i].clear();
            // For example, with 8 cells on page 2, cell 0 shows tabBooks[8] and cell 7 shows
            // tabBooks[15]. Cells past the end of the list stay cleared, and clear() hides them.
            int n = (page - 1) * count + i;
            if (tabBooks.Count > n)
            {
                bookCells[i].setBook(tabBooks[n]);
            }
        }
        // Because the previous button appears only when page > 1, clkLastPage can't take page
        // below 1.
        btnLastPage.SetActive(page > 1);
        // The next button appears only while later books remain. With 8 cells and 16 books, page 2
        // hides it because 16 < 16 is false.
        btnNextPage.SetActive(page * count < tabBooks.Count);
    }

    private void filter()
    {
        tabBooks.Clear();
        if (tab == 1)
        {
            foreach (BookMsg.BookInfo bi in library)
            {
                if (bi.hot == 1)
                {
                    tabBooks.Add(bi);
                }
            }
        }
        else if (tab == 2)
        {
            foreach (BookMsg.BookInfo bi in library)
            {
                if (bi.collect == 1)
                {
                    tabBooks.Add(bi);
                }
            }
        }
        else if (tab > 0)
        {
            foreach (BookMsg.BookInfo bi in library)
            {
                // Tabs 3 to 8 map to book types 1 to 6 through tab - 2. Tab 0 fails tab > 0 and
                // reaches the last branch.
                if (bi.type == tab - 2)
                {
                    tabBooks.Add(bi);
                }
            }
        }
        //tab0作全部处理，查看全部图书（查看自己的图书书架）
        else if (tab == 0)
        {
            foreach (BookMsg.BookInfo bi in library)
            {
                tabBooks.Add(bi);
            }
        }
    }

    private void clkLastPage()
    {
        page--;
        refresh(false);
    }

    private void clkNextPage()
    {
        page++;
        refresh(false);
    }

    public void clear()
    {
        // Emptying library makes the next open() request the list again. The chapter data of every
        // cached book is cleared as well.
        library.Clear();
        tabBooks.Clear();
        foreach (BookData b in DataManager.instance.bookData.Values)
        {
            foreach (ChapterData c in b.chapterData)
            {
                c.clear();
            }
        }
    }

    public void showBookDesc(int bookID, Texture tx)
    {
        // Only a positive bookID opens the window and runs the lookup below.
        windowBook.SetActive(bookID > 0);
        textureCover.mainTexture = tx;
        if (bookID > 0)
        {
            // Search results take priority. The book is looked up there, then the search window
            // closes and searchBooks is emptied, so later lookups go back to tabBooks.
            if (searchBooks.Count > 0)
            {
                foreach (BookMsg.BookInfo bi in searchBooks)
                {
                    if (bi.bookID == bookID)
                    {
                        selBook = bi;
                        break;
                    }
                }
                windowSearch.SetActive(false);
                searchBooks.Clear();
            }
            else
            {
                foreach (BookMsg.BookInfo bi in tabBooks)
                {
                    if (bi.bookID == bookID)
                    {
                        selBook = bi;
                        break;
                    }
                }
            }
            // The texts come from cached BookData. Clicks arrive from cells whose collider is
            // enabled only after showBookData found the cover.
            BookData bd = DataManager.instance.getBookData(bookID);
            labelBookName.text = bd.bookName;
            labelBookAuthor.text = bd.author;
            labelQuestionMaker1.text = bd.questionMaker != null && bd.questionMaker.Length > 0 ? bd.questionMaker[0] : string.Empty;
            labelQuestionMaker2.text = bd.questionMaker != null && bd.questionMaker.Length > 1 ? bd.questionMaker[1] : string.Empty;
            // The leading full-width spaces indent the first line of the description.
            labelDesc.text = "　　" + bd.desc;
            labelCollect.text = selBook.collect == 1 ? "取消收藏" : "收藏";
            // Matches the description's collider to the label: 900 wide, centred at x 450, and
            // reaching down from the top edge. For example, a label 600 high gives centre
            // (450,-300) and size (900,600).
            boxDesc.center = new Vector3(450, -labelDesc.localSize.y / 2, 0);
            boxDesc.size = new Vector3(900, labelDesc.localSize.y, 1);
            textureCover.width = 186;
            // Same width-186 scaling as BookCell; for example, a 300x400 cover gets height
            // 186*400/300 = 248.
            textureCover.height = 186 * tx.height / tx.width;
        }
    }
    
    private void clkBack()
    {
        showPanel(false);
        MainPanel.instance.showPanel(true);
    }

    private void clkAnswer()
    {
        // The window is hidden, but selBook stays set, so its bookID is still available to
        // ChapterPanel.
        showBookDesc(0, null);
        ChapterPanel.instance.open((int)selBook.bookID);
    }

    private void clkCollect()
    {
        BookMsg.ReqCollectBook send = new BookMsg.ReqCollectBook();
        send.userID = (uint)Global.userData.userID;
        send.bookID = selBook.bookID;
        // The action is -1 to remove the book from the collection and 1 to add it, chosen from the
        // current collect flag.
        send.action = (sbyte)(selBook.collect == 1 ? -1 : 1);
        NetManager.instance.sendMessage(send, SEVER_TYPE.GAME_SERVER);
    }

    private void recCollectBook(int id, byte[] data)
    {
        BookMsg.RecCollectBook rec = new BookMsg.RecCollectBook(data);
        // Only result 1 changes anything. Other results leave selBook and the view as they were,
        // with no message.
        if (rec.result == 1)
        {
            if (selBook.collect == 1)
            {
                selBook.collect = 0;
                ConfirmPanel.instance.show("取消收藏成功", btnType: 1);
            }
            else
            {
                selBook.collect = 1;
                ConfirmPanel.instance.show("收藏成功", btnType: 1);
            }
            windowBook.SetActive(false);
            // Refiltering makes the collect and bookshelf tabs gain or drop the book; page is kept
            // as it was.
            refresh();
        }
    }

    private void clkSearch()
    {
        if (inputSearch.value.Length == 0)
        {
            return;
        }
        // Contains is an ordinal, case-sensitive substring match. Matches are appended to
        // searchBooks, which is emptied when the search window closes or a result is picked.
        foreach (BookMsg.BookInfo bi in library)
        {
            if (bi.bookName.Contains(inputSearch.value))
            {
                searchBooks.Add(bi);
            }
        }
        if (searchBooks.Count == 0)
        {
            ConfirmPanel.instance.show("未找到匹配图书", btnType: 1, btnCall: delegate()
            {
                inputSearch.value = string.Empty;
            });
        }
        else
        {
            windowSearch.SetActive(true);
            List<Transform> list = gridSearch.GetChildList();
            // Destroy removes the old cells at the end of the frame. repositionNow lays out the
            // grid on its next update.
            foreach (Transform t in list)
            {
                Destroy(t.gameObject);
            }
            foreach (BookMsg.BookInfo bi in searchBooks)
            {
                GameObject go = NGUITools.AddChild(gridSearch.gameObject, prefabBookcell);
                BookCell cell = go.GetComponent<BookCell>();
                cell.setBook(bi);
            }
            gridSearch.repositionNow = true;
        }
    }
}
