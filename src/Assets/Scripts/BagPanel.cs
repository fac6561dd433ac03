/*
 * Shows the player's bag in three tabs and lets clothes and pets be equipped. open asks the server
 * for the bag when the local list is empty, and recBagInfo then fills Global.userData.bag and
 * opens the panel; otherwise the panel opens straight away. refresh fills the cells for the
 * current tab, selItem tracks the chosen cell, and clkUse sends an equip request whose reply
 * updates the user data and redraws the character.
 */
using UnityEngine;
using BookMsg;

public class BagPanel : MonoBehaviour {
	public static BagPanel instance;
	private GameObject window;
	
	public UIToggle toggleItem;
	public UIToggle toggleClothes;
	public UIToggle togglePet;
	
	public GameObject btnBack;
	public UILabel labelGold;
	public UILabel labelDesc;
	public GameObject btnUse;
	
	public BagCell[] bagCell;
	
	private BagCell selCell;
	/// <summary>
	/// Current tab: 1 items, 2 clothes, 3 pets; refresh shows the bag entries whose type is the tab
	/// number minus one.
	/// </summary>
	private int tab = 1;

	void Awake() {
		instance = this;
		window = transform.Find("Window").gameObject;
	}
	
	void Start() {
		UIEventListener.Get(btnBack).onClick = delegate(GameObject go) {
			clkBack();
		};
		UIEventListener.Get(btnUse).onClick = delegate(GameObject go) {
			clkUse();
		};
		
		// Each toggle handler acts only when its toggle turns on: it switches the tab, refills the
		// cells and hides Use until something is selected.
		EventDelegate.Add(toggleItem.onChange, delegate() {
			if (toggleItem.value) {
				tab = 1;
				refresh();
				btnUse.SetActive(false);
			}
		});
		EventDelegate.Add(toggleClothes.onChange, delegate() {
			if (toggleClothes.value) {
				tab = 2;
				refresh();
				btnUse.SetActive(false);
			}
		});
		EventDelegate.Add(togglePet.onChange, delegate() {
			if (togglePet.value) {
				tab = 3;
				refresh();
				btnUse.SetActive(false);
			}
		});

		MessageManager.register(22110, recBagInfo);
		MessageManager.register(22112, recUsePet);
		MessageManager.register(22111, recUseCloth);
	}
	
	public void showPanel(bool bShow) {
		window.SetActive(bShow);
		
		if (bShow) {
			Global.curPanel = gameObject;
			BgManager.instance.show(BgManager.BgTex.Answer);
			CharacterManager.instance.show(name);
		} else {
			CharacterManager.instance.hide();
		}
	}
	
	public void open() {
		if (Global.userData.bag.Count == 0) {
			reqBag();
		} else {
			MainPanel.instance.showPanel(false);
			showPanel(true);
			refresh();
		}
	}
	
	public void clear() {
		// Counts are zeroed on the ItemData objects themselves before the list is emptied, so any
		// other reference to them also sees zero; the panel then returns to the item tab with Use
		// hidden.
		foreach (ItemData item in Global.userData.bag) {
			item.count = 0;
		}
		Global.userData.bag.Clear();
		tab = 1;
		toggleItem.Set(true, false);
		toggleClothes.Set(false, false);
		togglePet.Set(false, false);
		btnUse.SetActive(false);
	}

	public void reqBag() {
		ReqBagInfo req = new ReqBagInfo();
		req.userID = (uint)Global.userData.userID;
		NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
	}
	
	private void recBagInfo(int id, byte[] data) {
		RecBagInfo rec = new RecBagInfo(data);
		
		foreach (BagInfo b in rec.listBag) {
			ItemData item = DataManager.instance.getItemData((int)b.itemID);
			// Entries whose ID has no item definition are skipped.
			if (item == null) continue;
			Global.userData.addItem((int)b.itemID, (int)b.itemCount, true);
		}
		
		MainPanel.instance.showPanel(false);
		showPanel(true);
		refresh();
	}
	
	//刷新背包
	private void refresh() {
		labelGold.text = Global.userData.gold + string.Empty;
		labelDesc.text = string.Empty;
		selCell = null;
		
		// All cells are blanked first, so slots past the last matching item stay empty; matching
		// items beyond the number of cells are not shown.
		foreach (BagCell cell in bagCell) {
			cell.setItem(null, null);
		}
		
		int index = 0;
		if (tab == 1) {
			foreach (ItemData item in Global.userData.bag) {
				if (item.type == 0 && index < bagCell.Length) {
					bagCell[index ++].setItem(item, selItem);
				}
			}
		} else if (tab == 2) {
			foreach (ItemData item in Global.userData.bag) {
				if (item.type == 1 && index < bagCell.Length) {
					bagCell[index ++].setItem(item, selItem);
				}
			}
		} else if (tab == 3) {
			foreach (ItemData item in Global.userData.bag) {
				if (item.type == 2 && index < bagCell.Length) {
					bagCell[index ++].setItem(item, selItem);
				}
			}
		}
	}

	//选择背包栏子
	private void selItem(BagCell cell) {
		// Items on tab 1 cannot be selected, so Use never appears there.
		if (tab == 1) return;
		
		if (selCell != null) selCell.selItem(false);
		selCell = cell;
		selCell.selItem(true);
		labelDesc.text = selCell.itemData.desc;
		if (!btnUse.activeInHierarchy) btnUse.SetActive(true);
	}
	
	private void clkUse() {
		if (selCell == null) {
			if (tab == 1) {
				ConfirmPanel.instance.show("请选择道具");
			} else if (tab == 2) {
				ConfirmPanel.instance.show("请选择服装");
			} else if (tab == 3) {
				ConfirmPanel.instance.show("请选择宠物");
			}
			return;
		}
		
		ItemData item = selCell.itemData;
		// Type 0 items do nothing here.
		if (item.type == 2) {
			//更换宠物
			reqPet(item.itemID);
		} else if (item.type == 1) {
			//更换服装
			reqCloth(item.itemID);
		}
	}

	//宠物装备
	public void reqPet(int petID) {
		ReqUsePet req = new ReqUsePet();
		req.userID = (uint)Global.userData.userID;
		req.petID = (uint)petID;
		NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
	}
	
	private void recUsePet(int id, byte[] data) {
		RecUsePet rec = new RecUsePet(data);
		
		// A result of 1 means success: the pet is stored, and the character is reset and shown
		// again so the change appears; any other result shows a failure message.
		if (rec.result == 1) {
			Global.userData.pet = (int)rec.petID;
			CharacterManager.instance.reset();
			CharacterManager.instance.show(name);
		} else {
			ConfirmPanel.instance.show("装备宠物失败");
		}
	}

	//服装装备
	public void reqCloth(int clothID) {
		ReqUseCloth req = new ReqUseCloth();
		req.userID = (uint)Global.userData.userID;
		req.clothID = (uint)clothID;
		NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
	}
	
	private void recUseCloth(int id, byte[] data) {
		RecUseCloth rec = new RecUseCloth(data);
		
		// Same handling as recUsePet, but for the outfit.
		if (rec.result == 1) {
			Global.userData.cloth = (int)rec.clothID;
			CharacterManager.instance.reset();
			CharacterManager.instance.show(name);
		} else {
			ConfirmPanel.instance.show("装备服装失败");
		}
	}

	private void clkBack() {
		showPanel(false);
		MainPanel.instance.showPanel(true);
	}
}
