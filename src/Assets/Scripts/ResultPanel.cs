/*
 * Settles a finished chapter. open sends the round's result to the game server, and the reply to
 * message 22221 updates the player's gold, stars and the chapter's best star, then fills the
 * window with the stars earned, the gold awarded and the rank list. Again restarts the answer
 * panel, and back hides the window and reopens the chapter panel for the book.
 */
using UnityEngine;
using System.Collections.Generic;
using BookMsg;

/// <summary>
/// 闯关结算界面
/// </summary>
public class ResultPanel : MonoBehaviour
{
	public static ResultPanel instance;
	private GameObject window;

	//本次得星
	public GameObject[] goStar;
	public UILabel labelGold;
	//本关排行
	public UIGrid gridRank;
	public GameObject prefabRank;
	public ChapterRankCell myRank;

	public GameObject btnAgain;
	public GameObject btnBack;

	void Awake()
	{
		instance = this;
		window = transform.Find("Window").gameObject;
	}

	void Start()
	{
		UIEventListener.Get(btnAgain).onClick = delegate(GameObject go)
		{
			AnswerPanel.instance.restart();
		};
		UIEventListener.Get(btnBack).onClick = delegate(GameObject go)
		{
			clkBack();
		};

		// The window is shown from this reply handler, so nothing appears when open is called
		// until the server answers.
		MessageManager.register(22221, recAnswerEnd);
	}

	public void showPanel(bool bShow)
	{
		window.SetActive(bShow);

		if (bShow)
		{
			Global.curPanel = gameObject;
			BgManager.instance.show(BgManager.BgTex.Answer);
			SoundManager.instance.playBgm(name);
			CharacterManager.instance.show(name);
		}
		else
		{
			CharacterManager.instance.hide();
		}
	}

	//答题结束，发送结果
	public void open()
	{
		reqAnswerEnd();
	}

	private void reqAnswerEnd()
	{
		GameData gameData = Global.gameData;
		GameResult result = gameData.result;
		ReqAnswerEnd req = new ReqAnswerEnd();
		req.userID = (uint)Global.userData.userID;
		req.bookID = (uint)gameData.book.bookID;
		req.chapterID = (uint)gameData.chapter.chapterID;
		req.mright = (ushort)result.rightRemember;
		req.tright = (ushort)result.rightUnderstand;
		//用时
		req.answerTime = result.answerTime - result.leftTime;
		NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
	}

	private void recAnswerEnd(int id, byte[] data)
	{
		RecAnswerEnd rec = new RecAnswerEnd(data);

		Global.userData.gold = (int)rec.gold;
		Global.userData.star = (int)rec.star;
		ChapterData chapter = Global.gameData.chapter;
		// Keeps the best result: a chapter at 2 stars stays at 2 when this round gives 1.
		if (rec.chapterStar > chapter.star)
		{
			chapter.star = rec.chapterStar;
		}

		showPanel(true);

		for (int i = 0; i < goStar.Length; i++)
		{
			goStar[i].SetActive(i < rec.chapterStar);
		}
		labelGold.text = rec.awardGold + string.Empty;

		// Old rank rows are destroyed before the new ones are added, and repositionNow then lays
		// out the grid again.
		List<Transform> children = gridRank.GetChildList();
		foreach (Transform c in children)
		{
			Destroy(c.gameObject);
		}
		foreach (RankInfo info in rec.listRank)
		{
			GameObject go = NGUITools.AddChild(gridRank.gameObject, prefabRank);
			go.GetComponent<ChapterRankCell>().setRankData(info);
		}
		gridRank.repositionNow = true;

		myRank.setRankData(rec.myRank);
	}

	//返回关卡界面（重新取章节信息，星数和冷却以服务器为准）
	private void clkBack()
	{
		showPanel(false);
		ChapterPanel.instance.open(Global.gameData.book.bookID);
	}
}
