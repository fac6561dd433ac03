/*
 * Shows another student's profile. reqUserInfo sends a request by user ID. The reply handler opens
 * the panel only when result is 1, then fills in head, name, class, title, stars and book count,
 * and rebuilds the grid with one BookCell per book.
 */
using UnityEngine;
using System.Collections.Generic;
using BookMsg;

/// <summary>
/// 同学信息（排行榜里点同学打开）
/// </summary>
public class UsrInfoPanel : MonoBehaviour
{
	public static UsrInfoPanel instance;
	private GameObject window;

	public GameObject btnClose;
	public UISprite spriteHead;
	public UILabel labelName;
	public UILabel labelClass;
	public UILabel labelTitle;
	public UILabel labelStar;
	public UILabel labelBookCount;
	//读过的书
	public UIGrid gridBook;
	public GameObject prefabBook;

	void Awake()
	{
		instance = this;
		window = transform.Find("Window").gameObject;
	}

	void Start()
	{
		UIEventListener.Get(btnClose).onClick = delegate(GameObject go)
		{
			showPanel(false);
		};

		// Registered in Start, so a reply that arrives before Start runs finds no handler and is
		// only logged.
		MessageManager.register(22151, recUserInfo);
	}

	public void showPanel(bool bShow)
	{
		window.SetActive(bShow);
	}

	public void reqUserInfo(uint userId)
	{
		ReqStuInfo req = new ReqStuInfo();
		req.userID = userId;
		NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
	}

	private void recUserInfo(int id, byte[] data)
	{
		RecStuInfo rec = new RecStuInfo(data);

		if (rec.result != 1)
		{
			ConfirmPanel.instance.show("获取同学信息失败", 1);
			return;
		}

		showPanel(true);

		Global.setHead(spriteHead, rec.clothing, (byte)rec.sex);
		labelName.text = rec.name;
		Global.setClass(labelClass, (int)rec.gradeNo, (int)rec.classNo);
		// Looked up by title ID here, unlike Global.setTitle, which looks up by star; an unknown
		// ID leaves the label empty.
		TitleData title = DataManager.instance.getTitleByID((int)rec.title);
		labelTitle.text = title == null ? string.Empty : title.name;
		labelStar.text = rec.star + string.Empty;
		labelBookCount.text = rec.bookCount + string.Empty;

		List<Transform> children = gridBook.GetChildList();
		foreach (Transform c in children)
		{
			Destroy(c.gameObject);
		}
		foreach (BookLastInfo info in rec.listBook)
		{
			GameObject go = NGUITools.AddChild(gridBook.gameObject, prefabBook);
			go.GetComponent<BookCell>().setBookInfo(info);
		}
		gridBook.repositionNow = true;
	}
}
