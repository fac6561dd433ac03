/*
 * Runs the ranking screen, with a class-ranking tab (1) and a grade-ranking tab (2) for the user's
 * school and grade, eight entries per page. open shows this panel, hides the caller through
 * SendMessage and keeps it for the back button. It fills bookList once from BooksPanel's library.
 * Replies 22132 and 22131 replace the stored list and redraw the RankCell rows. Effects added to
 * rows are kept in rankEffect and destroyed on redraw or hide.
 */
using UnityEngine;
using System.Collections.Generic;

public class RankPanel : MonoBehaviour {

	public static	RankPanel	instance;
	
	private	GameObject	window;
	/// <summary>
	/// refresh indexes rows by reply index, so there must be at least as many rows as entries per
	/// page.
	/// </summary>
	public	RankCell[]		rankCell;

	public	GameObject		btnBack;
	public	UIToggle		toggleBook;
	public	UIToggle		toggleGrade;
	public	RankBookCell[]	rankBookCell;
	public	GameObject		btnLastBook;
	public	GameObject		btnNextBook;
	private	int				selBook;
	public	GameObject		btnLastPage;
	public	GameObject		btnNextPage;
	/// <summary>
	/// Receives showPanel(bool) through SendMessage, so the caller's object must have such a
	/// method.
	/// </summary>
	private	GameObject		backPanel;

	private	int				tab = 1;
	private	List<BookMsg.RankInfo>		rankInfo = new List<BookMsg.RankInfo>();
	private	List<BookMsg.RankClassInfo>	rankClassInfo = new List<BookMsg.RankClassInfo>();
	private	int				page = 1;
	private	int				bookpage = 1;
	private	int				numperpage = 8;
	/// <summary>
	/// Book ID to name, filled on the first open that finds books in the library; clear empties it
	/// so the next open fills it again.
	/// </summary>
	private	Dictionary<int, string>	bookList = new Dictionary<int, string>();
	private	List<GameObject>		rankEffect = new List<GameObject>();

	void Awake() {
		instance = this;
		window = transform.Find("Window").gameObject;
	}
	
	void Start() {
		UIEventListener.Get(btnBack).onClick			= delegate(GameObject go) { clkBack(); };
		UIEventListener.Get(btnLastPage).onClick		= delegate(GameObject go) { clkPage(false); };
		UIEventListener.Get(btnNextPage).onClick		= delegate(GameObject go) { clkPage(true); };
		EventDelegate.Add(toggleBook.onChange			, delegate () { if(toggleBook.value)	{ tab = 1;	page = 1; reqRankBook(); } });
		EventDelegate.Add(toggleGrade.onChange			, delegate () { if(toggleGrade.value)	{ tab = 2;	page = 1; reqRankGrade(); } });
		foreach(RankCell cell in rankCell) {
			// Blanks every row and, on the first call, makes each cell find its children.
			cell.setRankData(null);
		}
		MessageManager.register(22132, recRankClass);
		MessageManager.register(22131, recRankGrade);
	}
	
	public	void showPanel(bool bShow) {
		window.SetActive(bShow);
		if(bShow) {
			Global.curPanel = gameObject;
			BgManager.instance.show(BgManager.BgTex.Book);
		}
		else {
			clearEffect();
		}
	}

	/// <summary>
	/// A nonzero bookid sets the book toggle, stores the book, requests class rankings and moves
	/// the book list to its page. With bookid 0 on later opens, the current tab's data is requested
	/// again.
	/// </summary>
	public	void open(GameObject panel, int bookid = 0) {
		showPanel(true);
		backPanel = panel;
		backPanel.SendMessage("showPanel", false);
		if(bookList.Count == 0) {
			if(BooksPanel.instance.library.Count == 0) {
			}
			else {
				for(int i = 0; i < BooksPanel.instance.library.Count; i++) {
					BookMsg.BookInfo book = BooksPanel.instance.library[i];
					bookList[(int)book.bookID] = book.bookName;
				}
				if(bookid == 0) {
					refreshBookCell();
				}
				else {
					selBook = bookid;
					toggleBook.value = true;
					reqRankBook();
					showBookCell(bookid);
				}
			}
		}
		else {
			if(bookid == 0) {
				if(tab == 1) {
					reqRankBook();
				}
				else {
					reqRankGrade();
				}
			}
			else {
				selBook = bookid;
				toggleBook.value = true;
				reqRankBook();
				showBookCell(bookid);
			}
		}
	}

	private	void reqRankBook() {
		BookMsg.ReqRankClass req = new BookMsg.ReqRankClass();
		req.userID		= (uint)Global.userData.userID;
		req.page		= (ushort)page;
		req.numPerPage	= (byte)numperpage;
		NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
	}

	private void recRankClass(int id, byte[] data) {
		BookMsg.RecRankClass msg = new BookMsg.RecRankClass(data);
		rankClassInfo.Clear();
		// A page after the first with no entries means the end was passed: the page number steps
		// back and the rows on screen are not redrawn.
		if(page > 1 && msg.listRank.Count == 0) {
			page--;
			return;
		}
		rankClassInfo = new List<BookMsg.RankClassInfo>(msg.listRank);
		refreshBookCell();
		refresh();
	}

	private	void reqRankGrade() {
		BookMsg.ReqRankGrade req = new BookMsg.ReqRankGrade();
		req.userID		= (uint)Global.userData.userID;
		req.schoolID	= (uint)Global.userData.schoolID;
		req.gradeNo		= Global.userData.gradeNo;
		req.page		= (ushort)page;
		req.numPerPage	= (byte)numperpage;
		NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
	}
	
	private void recRankGrade(int id, byte[] data) {
		BookMsg.RecRankGrade msg = new BookMsg.RecRankGrade(data);
		rankInfo.Clear();
		if(page > 1 && msg.listRank.Count == 0) {
			page--;
			return;
		}
		rankInfo = new List<BookMsg.RankInfo>(msg.listRank);
		refresh();
	}
	
	private	void refresh() {
		clearEffect();
		foreach(RankCell cell in rankCell) {
			cell.setRankData(null);
		}
		if(tab == 1) {
			for(int i = 0; i < rankClassInfo.Count; i++) {
				rankCell[i].setRankData(rankClassInfo[i]);
			}
		}
		else {
			for(int i = 0; i < rankInfo.Count; i++) {
				rankCell[i].setRankData(rankInfo[i]);
			}
		}
	}

	private	void refreshBookCell() {
	}

	private	void clkBookPage(bool next) {
		if(next) {
			bookpage++;
		}
		else {
			bookpage--;
		}
		refreshBookCell();
	}

	public	void selBookCell(RankBookCell cell) {
		selBook = cell.bookID;
		cell.selCell(true);
		refreshBookCell();
		page = 1;
		reqRankBook();
	}

	private	void showBookCell(int bookID) {
		bookpage = 1;
		// bookpage is the book's key index / 6 + 1 in dictionary enumeration order, e.g. index 7
		// gives page 2.
		List<int> insKeys = new List<int>(bookList.Keys);
		for(int i = 0; i < insKeys.Count; i++) {
			if(insKeys[i] == bookID) {
				bookpage = ((i / 6) + 1);
			}
		}
		refreshBookCell();
	}

	public	void selGradeCell(RankGradeCell cell) {
	}

	/// <summary>
	/// Only page 1 is guarded; stepping past the last page is undone by the empty-reply check in
	/// the handlers.
	/// </summary>
	private	void clkPage(bool next) {
		if(page == 1 && !next) {
			return;
		}
		page		+= next ? 1 : -1;
		if(tab == 1) {
			reqRankBook();
		}
		else {
			reqRankGrade();
		}
	}

	private	void clkBack() {
		showPanel(false);
		backPanel.SendMessage("showPanel", true);
	}

	/// <summary>
	/// Rank 1 maps to effect type 3, rank 2 to 4, and so on. The cell's world position is turned
	/// into screen space with the camera that renders this panel's layer.
	/// </summary>
	public	void addRankEffect(int rank, GameObject cell) {
		Vector3 pos = NGUITools.FindCameraForLayer(gameObject.layer).WorldToScreenPoint(cell.transform.position);
		GameObject ef = EffectManager.instance.playEffect((EffectManager.EffectType)(3 + rank - 1), pos, true);
		rankEffect.Add(ef);
	}

	private	void clearEffect() {
		foreach(GameObject ef in rankEffect) {
			Destroy(ef);
		}
		rankEffect.Clear();
	}

	public	void clear() {
		clearEffect();
		bookList.Clear();
	}

	/// <summary>
	/// Only the class tab forwards, and RankCell passes only nonzero IDs, which it gets from
	/// class-ranking entries.
	/// </summary>
	public	void reqUserInfo(uint userId) {
		if(tab == 1) {
			UsrInfoPanel.instance.reqUserInfo(userId);
		}
	}
}
