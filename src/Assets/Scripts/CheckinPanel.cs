/*
 * Drives the daily check-in screen. open sends a check-in info request, and the 22140 reply stores
 * the reward list, hides the main panel, shows this one and fills the day cells. The check-in
 * button sends a check-in request. Its 22141 reply updates the user's check-in day and total,
 * redraws the cells and credits the reward as gold or an item. Both reply handlers are registered
 * in Start.
 */
using UnityEngine;
using System.Collections.Generic;
using BookMsg;

/// <summary>
/// 签到界面：七天奖励
/// </summary>
public class CheckinPanel : MonoBehaviour
{
	public static CheckinPanel instance;
	private GameObject window;

	//每天一个单元（子节点 Icon、Num、Checked）
	public GameObject[] dayCell;
	public UILabel labelCount;
	public GameObject btnCheckin;
	public GameObject btnBack;

	//奖励类型
	private const byte AWARD_GOLD = 1;
	private const byte AWARD_ITEM = 2;

	/// <summary>
	/// Holds the rewards from the last info reply, one per day cell in order. It stays empty until
	/// the first reply arrives.
	/// </summary>
	private List<CheckinInfo> listCheckin = new List<CheckinInfo>();

	void Awake()
	{
		instance = this;
		window = transform.Find("Window").gameObject;
	}

	void Start()
	{
		UIEventListener.Get(btnCheckin).onClick = delegate(GameObject go)
		{
			reqCheckin();
		};
		UIEventListener.Get(btnBack).onClick = delegate(GameObject go)
		{
			showPanel(false);
			MainPanel.instance.showPanel(true);
		};

		MessageManager.register(22140, recCheckinInfo);
		MessageManager.register(22141, recCheckin);
	}

	public void showPanel(bool bShow)
	{
		window.SetActive(bShow);

		if (bShow)
		{
			Global.curPanel = gameObject;
			BgManager.instance.show(BgManager.BgTex.Main);
		}
	}

	public void open()
	{
		reqCheckinInfo();
	}

	//获取七天奖励
	private void reqCheckinInfo()
	{
		ReqCheckinInfo req = new ReqCheckinInfo();
		req.userID = (uint)Global.userData.userID;
		NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
	}

	private void recCheckinInfo(int id, byte[] data)
	{
		RecCheckinInfo rec = new RecCheckinInfo(data);
		listCheckin = rec.listCheckin;

		MainPanel.instance.showPanel(false);
		showPanel(true);
		refresh();
	}

	//checkinDay：本轮已签到到第几天；checkinCount：累计签到天数
	private void refresh()
	{
		for (int i = 0; i < dayCell.Length; i++)
		{
			// Cells past the end of the reward list are hidden. Entries beyond the number of
			// dayCell slots are never shown.
			if (i >= listCheckin.Count)
			{
				dayCell[i].SetActive(false);
				continue;
			}
			CheckinInfo info = listCheckin[i];
			dayCell[i].SetActive(true);
			UISprite icon = dayCell[i].transform.Find("Icon").GetComponent<UISprite>();
			UILabel num = dayCell[i].transform.Find("Num").GetComponent<UILabel>();
			// Any award type other than AWARD_ITEM is displayed as gold.
			if (info.awardType == AWARD_ITEM)
			{
				ItemData item = DataManager.instance.getItemData((int)info.itemID);
				icon.spriteName = item.icon;
				num.text = item.name;
			}
			else
			{
				icon.spriteName = "金币";
				num.text = info.gold + string.Empty;
			}
			// The tick shows for every day up to the stored checkinDay. For example, checkinDay 3
			// ticks days 1 to 3.
			dayCell[i].transform.Find("Checked").gameObject.SetActive(info.day <= Global.userData.checkinDay);
		}
		labelCount.text = "已累计签到" + Global.userData.checkinCount + "天";
	}

	//签到
	private void reqCheckin()
	{
		ReqCheckin req = new ReqCheckin();
		req.userID = (uint)Global.userData.userID;
		NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
	}

	private void recCheckin(int id, byte[] data)
	{
		RecCheckin rec = new RecCheckin(data);

		// Any result other than 1 shows the already-checked-in message and leaves the user data
		// untouched.
		if (rec.result != 1)
		{
			ConfirmPanel.instance.show("今天已经签到过了，明天再来吧", 1);
			return;
		}

		// User data is updated before refresh, so the ticks and the total count include this
		// check-in.
		Global.userData.checkinDay = rec.checkinday;
		Global.userData.checkinCount = rec.checkinnum;
		refresh();

		// rec.award is an item ID for item awards and a gold amount for everything else.
		if (rec.awardtype == AWARD_ITEM)
		{
			ItemData item = DataManager.instance.getItemData((int)rec.award);
			Global.userData.addItem(item.itemID, item.count + 1, true);
			ConfirmPanel.instance.show("签到成功，获得" + item.name, 1);
		}
		else
		{
			Global.userData.gold += (int)rec.award;
			ConfirmPanel.instance.show("签到成功，获得" + rec.award + "金币", 1);
		}
	}
}
