/*
 * Drives the exam flow over the network. reqExam asks for the exam list, recExam builds one
 * clickable cell per exam, and a click sends the begin request. recExamBegin downloads every book
 * the questions come from, then looks up each question locally, fills the exam fields of
 * Global.gameData and hands the list to AnswerPanel. showResult reopens the panel with the score
 * window, whose OK button returns to the main panel.
 */
using UnityEngine;
using System.Collections.Generic;
using BookMsg;

/// <summary>
/// 考试界面：考试列表、开始考试、考试成绩
/// </summary>
public class ExamPanel : MonoBehaviour
{
	public static ExamPanel instance;
	private GameObject window;

	public GameObject btnBack;
	//考试列表（单元子节点 Title、Time）
	public UIGrid gridExam;
	public GameObject prefabExam;

	//成绩（子节点 labelScore、btnResultOk）
	public GameObject windowResult;
	private UILabel labelScore;
	private GameObject btnResultOk;

	private uint selExamID;

	void Awake()
	{
		instance = this;
		window = transform.Find("Window").gameObject;
		labelScore = windowResult.transform.Find("labelScore").GetComponent<UILabel>();
		btnResultOk = windowResult.transform.Find("btnResultOk").gameObject;
	}

	void Start()
	{
		UIEventListener.Get(btnBack).onClick = delegate(GameObject go)
		{
			clkBack();
		};
		UIEventListener.Get(btnResultOk).onClick = delegate(GameObject go)
		{
			windowResult.SetActive(false);
			clkBack();
		};

		// Both reply handlers stay registered with MessageManager under these protocol IDs for the
		// life of the panel.
		MessageManager.register(22300, recExam);
		MessageManager.register(22301, recExamBegin);
	}

	public void showPanel(bool bShow)
	{
		window.SetActive(bShow);

		if (bShow)
		{
			Global.curPanel = gameObject;
			BgManager.instance.show(BgManager.BgTex.Book);
		}
	}

	//获取考试列表
	public void reqExam()
	{
		ReqExam req = new ReqExam();
		req.userID = (uint)Global.userData.userID;
		NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
	}

	private void recExam(int id, byte[] data)
	{
		RecExam rec = new RecExam(data);

		// An empty list shows a notice and leaves the current panel open.
		if (rec.listExam.Count == 0)
		{
			ConfirmPanel.instance.show("暂无考试", 1);
			return;
		}

		MainPanel.instance.showPanel(false);
		showPanel(true);
		windowResult.SetActive(false);

		List<Transform> children = gridExam.GetChildList();
		foreach (Transform c in children)
		{
			// Old cells are destroyed before new ones are added, so repeated requests do not stack
			// cells.
			Destroy(c.gameObject);
		}
		foreach (ExamInfo info in rec.listExam)
		{
			GameObject go = NGUITools.AddChild(gridExam.gameObject, prefabExam);
			go.transform.Find("Title").GetComponent<UILabel>().text = info.title;
			go.transform.Find("Time").GetComponent<UILabel>().text = info.beginTime + " - " + info.endTime;
			// Copied per exam so that each cell's click sends its own exam ID.
			uint examID = info.examID;
			UIEventListener.Get(go).onClick = delegate(GameObject g)
			{
				reqExamBegin(examID);
			};
		}
		gridExam.repositionNow = true;
	}

	//开始考试
	private void reqExamBegin(uint examID)
	{
		// Kept for recExamBegin, which uses it as the exam ID.
		selExamID = examID;
		ReqExamBegin req = new ReqExamBegin();
		req.userID = (uint)Global.userData.userID;
		req.examID = examID;
		NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
	}

	private void recExamBegin(int id, byte[] data)
	{
		RecExamBegin rec = new RecExamBegin(data);

		if (rec.listQuestion.Count == 0)
		{
			ConfirmPanel.instance.show("暂无考试题目", 1);
			return;
		}

		//先下载题目所在的书
		List<int> books = new List<int>();
		// Removes duplicate book IDs: questions from books 3, 3 and 7 give [3, 7].
		foreach (QuestionInfo q in rec.listQuestion)
		{
			if (!books.Contains((int)q.bookID))
			{
				books.Add((int)q.bookID);
			}
		}

		// Type 0 shows the message with no buttons, and the download callback closes it with
		// hide(false).
		ConfirmPanel.instance.show("正在下载书目。。。", 0, null, null);
		BookManager.instance.downloadBooks(books, delegate()
		{
			ConfirmPanel.instance.hide(false);

			List<QuestionData> questions = new List<QuestionData>();
			foreach (QuestionInfo q in rec.listQuestion)
			{
				QuestionData question = DataManager.instance.getQuestionData((int)q.bookID, (int)q.questionID);
				// Questions not found after the download are dropped, so answerCount counts only
				// the ones found.
				if (question != null)
				{
					questions.Add(question);
				}
			}

			Global.gameData.isExam = true;
			Global.gameData.examID = (int)selExamID;
			Global.gameData.examTime = (int)rec.leftTime;
			Global.gameData.answerCount = questions.Count;

			showPanel(false);
			AnswerPanel.instance.startExam((int)selExamID, questions);
		});
	}

	//考试成绩
	public void showResult(byte score)
	{
		showPanel(true);
		windowResult.SetActive(true);
		labelScore.text = score + "分";
	}

	private void clkBack()
	{
		showPanel(false);
		MainPanel.instance.showPanel(true);
	}
}
