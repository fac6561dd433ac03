/*
 * Runs the shop screen, which sorts the server's catalogue into three tabs by item type (0, 1, 2)
 * and shows nine cells per page. open asks for the catalogue while the item list is empty, and
 * recMallInfo (message 22120) fills and price-sorts the lists, then shows the panel. refresh fills
 * the cells for the current tab and page, maps each shown cell to its ItemData and selects the
 * first cell. clkBuy checks the selection, then a confirm dialog calls reqBuy, and recBuyItem
 * (22121) applies the result to the user's gold and bag.
 */
using UnityEngine;
using System.Collections.Generic;

public class MallPanel : MonoBehaviour {

	/// <summary>
	/// Set in Awake; other panels reach the shop through this static.
	/// </summary>
	public static	MallPanel	instance;

	/// <summary>
	/// The "Window" child is what showPanel toggles; recBuyItem checks whether it is active to
	/// decide what to redraw.
	/// </summary>
	private	GameObject	window;

	public	UIToggle				toggleItem;
	public	UIToggle				toggleClothes;
	public	UIToggle				togglePet;
	public	GameObject				btnBack;
	public	UILabel					labelGold;
	public	UILabel					labelPrice;
	public	UILabel					labelName;
	public	UISprite				spriteIcon;
	public	UILabel					labelDesc;
	public	GameObject				btnBuy;
	public	GameObject				goHasbuy;
	public	UILabel					labelCount;
	public	GameObject				btnReduce;
	public	GameObject				btnAdd;
	public	UILabel					labelPage;
	public	GameObject				btnLastPage;
	public	GameObject				btnNextPage;
	/// <summary>
	/// refresh addresses cells as mallCell[i % 9], so nine cells are needed; each cell needs Price,
	/// Icon, Hasbuy, Bg, Gold and Sel children.
	/// </summary>
	public	GameObject[]			mallCell;

	/// <summary>
	/// 1 shows listItem (type 0), 2 shows listClothes (type 1), 3 shows listPet (type 2).
	/// </summary>
	private	int							tab = 1;
	private	List<ItemData>				listItem = new List<ItemData>();
	private	List<ItemData>				listClothes = new List<ItemData>();
	private	List<ItemData>				listPet = new List<ItemData>();
	private	int							count = 1;
	private	int							page = 1;
	private	int							maxpage = 1;
	/// <summary>
	/// Rebuilt on every refresh, so it holds only the cells shown now; selItem ignores clicks on
	/// cells missing from it.
	/// </summary>
	private	Dictionary<GameObject, ItemData>	itemCell = new Dictionary<GameObject, ItemData>();
	/// <summary>
	/// Stays null until a shown cell is selected; clkBuy and the count buttons check it before use.
	/// </summary>
	private	ItemData					selCell;
	/// <summary>
	/// The Sel highlight child of the selected cell; it is hidden before another cell's highlight
	/// is shown.
	/// </summary>
	private	GameObject					selObj;
	
	void Awake() {
		instance = this;
		window = transform.Find("Window").gameObject;
	}
	
	void Start () {
		UIEventListener.Get(btnBack).onClick	= delegate(GameObject go) { clkBack(); };
		UIEventListener.Get(btnBuy).onClick		= delegate(GameObject go) { clkBuy(); };
		// onChange fires when a toggle turns off as well, so only the toggle that became on
		// switches the tab and goes back to page 1.
		EventDelegate.Add(toggleItem.onChange		, delegate () { if(toggleItem.value)	{ tab = 1;	page = 1; refresh(); } });
		EventDelegate.Add(toggleClothes.onChange	, delegate () { if(toggleClothes.value)	{ tab = 2;	page = 1; refresh(); } });
		EventDelegate.Add(togglePet.onChange		, delegate () { if(togglePet.value)		{ tab = 3;	page = 1; refresh(); } });
		// count never drops below 1; the price label is unit price times count, e.g. price 30 and
		// count 3 show 90.
		UIEventListener.Get(btnReduce).onClick	= delegate(GameObject go) { if(count > 1) { count--; }		labelCount.text = count.ToString();	if(selCell != null) { labelPrice.text = (selCell.price * count).ToString(); } };
		// Raising the count needs a selection whose max is above 1 and which the bag does not
		// already hold in full.
		UIEventListener.Get(btnAdd).onClick		= delegate(GameObject go) { if(selCell != null && selCell.max > 1 && !isItemMax(selCell)) { count++;	labelCount.text = count.ToString();	labelPrice.text = (selCell.price * count).ToString(); } };
		// The page stays within 1..maxpage; refresh then redraws the cells for the new page.
		UIEventListener.Get(btnLastPage).onClick= delegate(GameObject go) { if(page > 1) { page--; }		labelPage.text = page + "/" + maxpage;	refresh(); };
		UIEventListener.Get(btnNextPage).onClick= delegate(GameObject go) { if(page < maxpage) { page++; }	labelPage.text = page + "/" + maxpage;	refresh(); };
		foreach(GameObject cell in mallCell)	{
			UIEventListener.Get(cell).onClick = selItem;
		}
		// The ID-to-handler pairing must match the message IDs the server replies with.
		MessageManager.register(22120, recMallInfo);
		MessageManager.register(22121, recBuyItem);
	}

	/// <summary>
	/// Showing makes this the current panel and sets the background and character display; hiding
	/// only hides the character.
	/// </summary>
	public	void showPanel(bool bShow) {
		window.SetActive(bShow);
		if(bShow) {
			Global.curPanel = gameObject;
			BgManager.instance.show(BgManager.BgTex.Answer);
			CharacterManager.instance.show(name);
		}
		else {
			CharacterManager.instance.hide();
		}
	}

	/// <summary>
	/// On first use the catalogue is requested and recMallInfo shows the panel when it arrives. A
	/// catalogue with no type-0 entries leaves listItem empty, so such a catalogue is requested
	/// again on each open.
	/// </summary>
	public	void open() {
		if(listItem.Count == 0) {
			reqMall();
			return;
		}
		MainPanel.instance.showPanel(false);
		showPanel(true);
		refresh();
	}
	
	/// <summary>
	/// page is not reset here; the toggle changes go through Set rather than the tab handlers.
	/// </summary>
	public	void clear() {
		listItem.Clear();
		listClothes.Clear();
		listPet.Clear();
		tab = 1;
		toggleItem.Set(true, false);
		toggleClothes.Set(false, false);
		togglePet.Set(false, false);
	}

	public	void reqMall() {
		BookMsg.ReqMallInfo req = new BookMsg.ReqMallInfo();
		req.userID = (uint)Global.userData.userID;
		NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
	}
	
	/// <summary>
	/// Items with a type outside 0..2 go in no list. Each list is sorted by price ascending, and
	/// List.Sort gives no fixed order among equal prices.
	/// </summary>
	private void recMallInfo(int id, byte[] data) {
		BookMsg.RecMallInfo msg = new BookMsg.RecMallInfo(data);
		listItem.Clear();
		listClothes.Clear();
		listPet.Clear();
		foreach(uint itemID in msg.listMall) {
			ItemData item = DataManager.instance.getItemData((int)itemID);
			if(item.type == 0) {
				listItem.Add(item);
			}
			else if(item.type == 1) {
				listClothes.Add(item);
			}
			else if(item.type == 2) {
				listPet.Add(item);
			}
		}
		listItem.Sort((ItemData x, ItemData y) => { return x.price.CompareTo(y.price); });
		listClothes.Sort((ItemData x, ItemData y) => { return x.price.CompareTo(y.price); });
		listPet.Sort((ItemData x, ItemData y) => { return x.price.CompareTo(y.price); });
		MainPanel.instance.showPanel(false);
		showPanel(true);
		refresh();
	}
	
	/// <summary>
	/// count is sent as a single byte.
	/// </summary>
	public void reqBuy() {
		BookMsg.ReqBuyItem req = new BookMsg.ReqBuyItem();
		req.userID = (uint)Global.userData.userID;
		req.itemID = (uint)selCell.itemID;
		req.itemNum = (byte)count;
		NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
	}

	/// <summary>
	/// result 1 means success; gold is taken from the server rather than computed. If the item ID
	/// is unknown locally, the gold is stored but the bag and labels stay unchanged.
	/// </summary>
	private void recBuyItem(int id, byte[] data) {
		BookMsg.RecBuyItem msg = new BookMsg.RecBuyItem(data);
		if(msg.result == 1) {
			Global.userData.gold = (int)msg.gold;
			ItemData item = DataManager.instance.getItemData((int)msg.itemID);
			if(item == null) {
				return;
			}
			Global.userData.addItem((int)msg.itemID, (int)msg.itemCount, true);
			labelGold.text = Global.userData.gold.ToString();
			ConfirmPanel.instance.show("购买成功");
			// While the shop is visible it redraws, which also resets the selection to the first
			// cell; otherwise, during an answer session, that panel's cell for the item is
			// updated.
			if(window.activeInHierarchy) {
				refresh();
			}
			else if(Global.gameState == GameState.Answer) {
				AnswerPanel.instance.refreshCell((int)msg.itemID);
			}
		}
		else {
			ConfirmPanel.instance.show("购买失败");
		}
	}

	/// <summary>
	/// Clears the selection and quantity, then fills cells for the current tab and page. Page 2
	/// covers list indices 9..17, shown in cells 0..8.
	/// </summary>
	private void refresh() {
		labelGold.text		= Global.userData.gold.ToString();
		labelPrice.text		= "0";
		labelDesc.text		= string.Empty;
		count				= 1;
		labelCount.text		= count.ToString();
		selCell				= null;
		if(selObj != null) {
			selObj.SetActive(false);
		}
		itemCell.Clear();
		foreach(GameObject cell in mallCell) {
			cell.SetActive(false);
		}
		int pagenum = 9;
		if(tab == 1) {
			for(int i = pagenum * (page - 1); i < listItem.Count && i < pagenum * page; i++) {
				GameObject cell = mallCell[i % pagenum];
				cell.SetActive(true);
				cell.transform.Find("Price"	).GetComponent<UILabel																				>().text = listItem[i].price.ToString();
				cell.transform.Find("Icon"	).GetComponent<UISprite																				>().spriteName = listItem[i].icon;
				cell.transform.Find("Hasbuy").gameObject.SetActive(isItemMax(listItem[i]));
				// Cells on the items tab are always white; clothes and pets are greyed by
				// setItemColor until owned.
				setColorWhite(cell);
				itemCell[cell] = listItem[i];
			}
			// Integer division gives the page count: 10 items give (9/9)+1 = 2, and an empty list
			// gives (-1/9)+1 = 1 because C# division truncates toward zero.
			maxpage = ((listItem.Count - 1) / pagenum) + 1;
		}
		else if(tab == 2) {
			for(int i = pagenum * (page - 1); i < listClothes.Count && i < pagenum * page; i++) {
				GameObject cell = mallCell[i % pagenum];
				cell.SetActive(true);
				cell.transform.Find("Price"	).GetComponent<UILabel																				>().text = listClothes[i].price.ToString();
				cell.transform.Find("Icon"	).GetComponent<UISprite																				>().spriteName = listClothes[i].icon;
				cell.transform.Find("Hasbuy").gameObject.SetActive(isItemMax(listClothes[i]));
				setItemColor(cell, listClothes[i]);
				itemCell[cell] = listClothes[i];
			}
			maxpage = ((listClothes.Count - 1) / pagenum) + 1;
		}
		else if(tab == 3) {
			for(int i = pagenum * (page - 1); i < listPet.Count && i < pagenum * page; i++) {
				GameObject cell = mallCell[i % pagenum];
				cell.SetActive(true);
				cell.transform.Find("Price"	).GetComponent<UILabel																				>().text = listPet[i].price.ToString();
				cell.transform.Find("Icon"	).GetComponent<UISprite																				>().spriteName = listPet[i].icon;
				cell.transform.Find("Hasbuy").gameObject.SetActive(isItemMax(listPet[i]));
				setItemColor(cell, listPet[i]);
				itemCell[cell] = listPet[i];
			}
			maxpage = ((listPet.Count - 1) / pagenum) + 1;
		}
		labelPage.text = page + "/" + maxpage;
		// If the page shows no cells, cell 0 is absent from itemCell, selItem returns, and selCell
		// stays null.
		selItem(mallCell[0]);
	}

	/// <summary>
	/// True when the bag has an entry with this ID whose count has reached that bag entry's own
	/// max.
	/// </summary>
	private bool isItemMax(ItemData item) {
		foreach(ItemData data in Global.userData.bag) {
			if(data.itemID == item.itemID && data.count >= data.max) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Click handler for every shop cell, also called by refresh. It moves the highlight, fills the
	/// detail area, resets count to 1 and swaps the buy button for the bought marker when the item
	/// is full.
	/// </summary>
	private void selItem(GameObject cell) {
		if(!itemCell.ContainsKey(cell)) {
			return;
		}
		if(selObj != null) {
			selObj.SetActive(false);
		}
		selObj = cell.transform.Find("Sel").gameObject;
		selObj.SetActive(true);
		selCell	            = itemCell[cell];
		labelName.text		= selCell.name;
		spriteIcon.spriteName	= selCell.icon;
		count				= 1;
		labelCount.text		= count.ToString();
		labelPrice.text		= selCell.price.ToString();
		labelDesc.text		= selCell.desc;
		bool bHasbuy	    = isItemMax(selCell);
		btnBuy.SetActive(!bHasbuy);
		goHasbuy.SetActive(bHasbuy);
	}
	
	/// <summary>
	/// The checks run in order: a selection exists, the item is not already full in the bag, and
	/// the star requirement of the item's title is met. Only then does a confirm dialog appear
	/// whose callback sends reqBuy.
	/// </summary>
	private void clkBuy() {
		if(selCell == null) {
			if(tab == 1) {
				ConfirmPanel.instance.show("请选择道具");
			}
			else if(tab == 2) {
				ConfirmPanel.instance.show("请选择服装");
			}
			else if(tab == 3) {
				ConfirmPanel.instance.show("请选择宠物");
			}
			return;
		}
		if(Global.userData.bag.Count > 0) {
			foreach(ItemData item in Global.userData.bag) {
				if(item.itemID == selCell.itemID && item.count >= item.max) {
					ConfirmPanel.instance.show("你已经购买过这件宝贝了，不要再浪费金币了！");
					return;
				}
			}
		}
		// A title of 0 means no star requirement; otherwise the user's star count must reach that
		// title's star value.
		if(selCell.title > 0) {
			TitleData title = DataManager.instance.getTitleByID(selCell.title);
			if(Global.userData.star < title.star) {
				ConfirmPanel.instance.show("亲爱的同学，你目前还未达到" + title.name + "（" + title.star + "星），无法购买该件服装/宠物");
				return;
			}
		}
		ConfirmPanel.instance.show("确定购买" + count.ToString() + "个" + selCell.name + "？", 2, delegate() { reqBuy(); });
	}

	private void clkBack() {
		showPanel(false);
		MainPanel.instance.showPanel(true);
	}

	/// <summary>
	/// Clothes and pet cells are white if the bag holds any entry with this ID, whatever its count;
	/// otherwise they are grey.
	/// </summary>
	private	void setItemColor(GameObject itemObj, ItemData itemData) {
		UISprite bg			= itemObj.transform.Find("Bg"	).GetComponent<UISprite>();
		UISprite spIcon		= itemObj.transform.Find("Icon"	).GetComponent<UISprite>();
		UISprite gold		= itemObj.transform.Find("Gold"	).GetComponent<UISprite>();
		bool	exist		= false;
		for(int i = 0; i < Global.userData.bag.Count; i++) {
			if(Global.userData.bag[i].itemID == itemData.itemID) {
				bg.color		= Color.white;
				spIcon.color	= Color.white;
				gold.color		= Color.white;
				exist			= true;
				break;
			}
		}
		if(!exist) {
			bg.color		= Color.gray;
			spIcon.color	= Color.gray;
			gold.color		= Color.gray;
		}
	}

	private	void setColorWhite(GameObject go) {
		UISprite bg			= go.transform.Find("Bg"	).GetComponent<UISprite>();
		UISprite spIcon		= go.transform.Find("Icon"	).GetComponent<UISprite>();
		UISprite gold		= go.transform.Find("Gold"	).GetComponent<UISprite>();
		bg.color			= Color.white;
		spIcon.color		= Color.white;
		gold.color			= Color.white;
	}
}
