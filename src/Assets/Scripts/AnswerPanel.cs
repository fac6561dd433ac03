/*
 * Runs a timed quiz round, either a practice chapter or a server exam. startGame picks the
 * questions and the time, while startExam takes a ready-made list; both then go through initGame,
 * a 3-2-1 countdown coroutine and nextQuestion, which shows each question in the crossword, choice
 * or line-match view. Those views report back through onAnswer, which scores the answer, plays
 * feedback and schedules the next question a second later, while Update drains leftTime.
 * answerOver ends the round when questions or time run out, then sends the exam score or fills
 * gameData.result for the result panel.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Text.RegularExpressions;
using BookMsg;

public class AnswerPanel : MonoBehaviour {
	public static AnswerPanel instance;
	GameObject window;
	
	public GameObject windowCountdown;
	public UILabel labelCountdown;
	
	public GameObject nodeItem;
	public ItemCell[] items;
	public UISprite flyIcon;
	
	public UILabel labelTime;
	public UISlider sliderTime;
	public UISprite sliderBar;
	public UILabel labelQuestionRemain;
	
	public Crossword crossword;
	public Choice choice;
	public LineMatch linematch;
	public UILabel labelQuestion;
	public GameObject mask;
	
	public GameObject goFlagRemember;
	public GameObject goFlagUnderstand;
	
	public UILabel labelGold;
	public GameObject wallet;

	public GameObject fxNumber;
	public GameObject fxGold;
	
	/// <summary>
	/// Questions for this round in play order; questionIndex is the index of the next one to show.
	/// </summary>
	private List<QuestionData> questionData = new List<QuestionData>();
	private int questionIndex;
	private bool playing;
	private float leftTime;
	private int combo;

	private GameData gameData;
	private QuestionData curQuestion;

	/// <summary>
	/// Round length in seconds; leftTime counts down from it and addTime never raises it above
	/// this.
	/// </summary>
	private int answerTime;

	/// <summary>
	/// Used by canChoice2Crossword: an answer containing any of the listed words stays a choice
	/// question.
	/// </summary>
	private Regex regexChinese = new Regex(@"你|我|他|它|们|的|了|吧|啊|哈|呢|啦|么|之|乎|者|也|矣|乎|焉兮|哼|喂|嘿|哟|嚯|嘻|呸|啐|哼|吓|噢|哎|唉|哦|喔|嗳|呦|等|且|儿|在|从|往|到|约|概|可能|也许|让|用|使|被|每|和|跟|与|既|同|及|而|况|何况|乃至|则|乃|就|而|便|于是|然后|至于|说到|此外|像|如|一般|比方|接着|却|虽然|但是|然而|而|偏偏|只是|不过|至于|致|不料|岂知|原来|因为|由于|以便|因此|所以|是故|以致|或|还|亦|非|即|当|做|干|若|只要|除非|假使|即使|要是|很|地|非常|特别|个|只|件|把|条|几");
	/// <summary>
	/// Matches any run of printable ASCII characters, from '!' to '~'.
	/// </summary>
	private Regex regexSymbol = new Regex(@"[!-~]+");
	private Regex regexSpecial = new Regex("[‘’々～‖∶”’‘｜〃《》「」『』〖〗【【】（）〔〕｛｝、āáǎàōóǒòêēéěèīíǐìūúǔùⅠⅡⅢⅣⅤⅥⅦⅧⅨⅩⅪⅫ①②③④⑤⑥⑦⑧⑨⑩≈≡≠＝≤≥＜＞≮≯∷±＋－×÷／∫∮∝∞∧∨∑∏∪∩∈∵∴⊥‖∠⌒⊙≌∽√]");
	/// <summary>
	/// Matches a character that appears again later in the string, so any repeated character gives
	/// a match; (?s) lets '.' match newlines too.
	/// </summary>
	private Regex regexDuplicate = new Regex(@"(?s)(.)(?=.*\1)");
	
	void Awake() {
		instance = this;
		window = transform.Find("Window").gameObject;
	}
	
	void Start() {
		gameData = Global.gameData;
		crossword.init(gameObject, onAnswer);
		choice.init(onAnswer);
		linematch.init(onAnswer);

		// Handlers for the server replies to the item-use and exam-end requests sent further down.
		MessageManager.register(22223, recUseItem);
		MessageManager.register(22302, recExamEnd);
	}
	
	public void showPanel(bool bShow) {
		window.SetActive(bShow);
		
		if (bShow) {
			Global.curPanel = gameObject;
			BgManager.instance.show(BgManager.BgTex.Answer);
			SoundManager.instance.playBgm(name);
			CharacterManager.instance.show(name);
			Global.gameState = GameState.Answer;
		} else {
			CharacterManager.instance.hide();
			playing = false;
			// Stops the red flashing that Update starts in the last 20 seconds.
			if (IsInvoking("flashTimer")) {
				CancelInvoke("flashTimer");
			}
			Global.gameState = GameState.Normal;
			// Stops a running beginCountdown, so it cannot set playing and start questions after
			// the panel has closed.
			StopAllCoroutines();
		}
	}
	
	public void startGame() {
		// Too few questions of either kind: the quiz closes and the chapter list is shown again.
		if (!initQuestion()) {
			showPanel(false);
			ChapterPanel.instance.showPanel(true);
			return;
		}

		ResultPanel.instance.showPanel(false);

		// For this school ID, grade 1 gets a fixed 80 seconds and grade 2 a fixed 100; everyone
		// else uses the lower- or upper-grade time from gameData.
		if (Global.userData.schoolID == 126) {
			if (Global.userData.gradeNo == 1) {
				answerTime = 80;
			} else if (Global.userData.gradeNo == 2) {
				answerTime = 100;
			} else {
				answerTime = Global.isLowerGrade() ? gameData.answerTimeLower : gameData.answerTimeUpper;
			}
		} else {
			answerTime = Global.isLowerGrade() ? gameData.answerTimeLower : gameData.answerTimeUpper;
		}
		
		initGame();
		nodeItem.SetActive(true);
		wallet.SetActive(true);
		items[0].setItem(DataManager.instance.getItemData(1), useItem);
		items[1].setItem(DataManager.instance.getItemData(2), useItem);

		Global.gameData.lastBookID = gameData.book.bookID;
		Global.gameData.lastChapterID = gameData.chapter.chapterID;
	}

	/// <summary>
	/// Builds the round: seven random memory questions first, then understanding questions until
	/// answerCount is reached, with no repeats because each picked index is removed. Lower grades
	/// split questions on isExpOnly, higher grades on classify 0 and 1. For example, with an
	/// answerCount of 10 the list holds 7 memory questions followed by 3 understanding ones.
	/// Returns false after showing a message when there are fewer than 7 or 3 candidates.
	/// </summary>
	private bool initQuestion() {
		questionData.Clear();
		
		List<int> indexList = new List<int>();
		for (int i=0; i<gameData.chapter.questionData.Count; i++) {
			if ((Global.isLowerGrade() && !gameData.chapter.questionData[i].isExpOnly) ||
				(!Global.isLowerGrade() && gameData.chapter.questionData[i].classify == 0)) {
				indexList.Add(i);
			}
		}
		if (indexList.Count < 7) {
			ConfirmPanel.instance.show("记忆题不足7题");
			return false;
		}
		while (questionData.Count < 7) {
			int index = Random.Range(0, indexList.Count);
			questionData.Add(gameData.chapter.questionData[indexList[index]]);
			indexList.RemoveAt(index);
		}
		
		indexList.Clear();
		for (int i=0; i<gameData.chapter.questionData.Count; i++) {
			if ((Global.isLowerGrade() && gameData.chapter.questionData[i].isExpOnly) ||
				(!Global.isLowerGrade() && gameData.chapter.questionData[i].classify == 1)) {
				indexList.Add(i);
			}
		}
		if (indexList.Count < 3) {
			ConfirmPanel.instance.show("理解题不足3题");
			return false;
		}
		while (questionData.Count < gameData.answerCount) {
			int index = Random.Range(0, indexList.Count);
			questionData.Add(gameData.chapter.questionData[indexList[index]]);
			indexList.RemoveAt(index);
		}

		return true;
	}

	//考试
	public void startExam(int examID, List<QuestionData> questions) {
		// The given list replaces the field outright and skips initQuestion's selection; the item
		// bar and wallet are hidden for exams.
		questionData = questions;
		answerTime = gameData.examTime;
		
		initGame();
		wallet.SetActive(false);
		nodeItem.SetActive(false);
	}

	//初始化关卡参数
	private void initGame() {
		//关卡参数
		leftTime = answerTime;
		labelTime.text = Global.formatTime((int)leftTime);
		labelTime.color = Color.white;
		sliderTime.value = 1f;
		sliderTime.foregroundWidget.GetComponent<UISprite>().color = Color.white;
		sliderBar.gameObject.SetActive(true);
		// Clears any nextQuestion or flashTimer still scheduled from a previous round.
		CancelInvoke();
		
		goFlagRemember.SetActive(false);
		goFlagUnderstand.SetActive(false);
		
		// Result counters are reset here, so onAnswer's tallies start from zero each round.
		gameData.result.reset();
		questionIndex = 0;
		combo = 0;
		
		labelQuestion.text = string.Empty;
		labelQuestionRemain.text = "0/" + gameData.answerCount + "题";
		
		crossword.gameObject.SetActive(false);
		choice.gameObject.SetActive(false);
		linematch.gameObject.SetActive(false);
		
		// Questions start only when the countdown coroutine ends about four seconds later, by
		// setting playing and calling nextQuestion.
		StartCoroutine(beginCountdown());
		showPanel(true);
	}
	
	//开始倒计时3-2-1
	private IEnumerator beginCountdown() {
		windowCountdown.SetActive(true);
		labelCountdown.text = "3";
		yield return new WaitForSeconds(1f);
		labelCountdown.text = "2";
		yield return new WaitForSeconds(1f);
		labelCountdown.text = "1";
		yield return new WaitForSeconds(1f);
		labelCountdown.text = "GO";
		yield return new WaitForSeconds(1f);
		windowCountdown.SetActive(false);

		playing = true;
		nextQuestion();
	}

	//开始下一题
	private void nextQuestion() {
		// Every view is hidden first, so only the one chosen below is active; the hint item in
		// useItem finds the current view by that.
		mask.SetActive(false);
		crossword.gameObject.SetActive(false);
		choice.gameObject.SetActive(false);
		linematch.gameObject.SetActive(false);
		labelQuestion.text = string.Empty;
		
		// Past the last question the round ends here; after the final answer, onAnswer's delayed
		// call lands in this branch.
		if (questionIndex < questionData.Count) {
			curQuestion = questionData[questionIndex ++];
			labelQuestion.text = curQuestion.question;
			labelQuestionRemain.text = questionIndex + "/" + gameData.answerCount + "题";
			goFlagRemember.SetActive(curQuestion.classify == 0);
			goFlagUnderstand.SetActive(curQuestion.classify == 1);
			
			// Type 1 shows as a crossword, type 2 as a choice, type 5 as a line match and any
			// other type as a choice; types 1 and 2 switch to the other view half the time when
			// the answers allow it.
			if (curQuestion.type == 1) {
				if (canCrossword2Choice(curQuestion) && Random.Range(0f ,1f) < .5f) {
					choice.setQuestion(curQuestion);
				} else {
					crossword.setQuestion(curQuestion);
				}
			} else if (curQuestion.type == 5) {
				linematch.setQuestion(curQuestion);
			} else if (curQuestion.type == 2) {
				if (canChoice2Crossword(curQuestion) && Random.Range(0f ,1f) < .5f) {
					crossword.setQuestion(curQuestion);
				} else {
					choice.setQuestion(curQuestion);
				}
			} else {
				choice.setQuestion(curQuestion);
			}
		} else {
			answerOver();
		}
	}
	
	//回答
	private void onAnswer(bool right, string answer) {
		if (right) {
			//答对了，记忆、理解题数加1
			if (curQuestion.classify == 0) {
				gameData.result.rightRemember ++;
			} else {
				gameData.result.rightUnderstand ++;
			}
			
			// questionIndex was already advanced in nextQuestion, so this compares the count of
			// questions shown so far with answerCount.
			if (questionIndex == gameData.answerCount) {
				CharacterManager.instance.play(CharacterManager.AnimationType.Win);
			} else {
				CharacterManager.instance.play(CharacterManager.AnimationType.AnswerRight);
			}
			SoundManager.instance.playSe(SoundManager.SoundEffect.AnswerRight);
			
			//连胜统计
			combo ++;
			// Combos 3 to 9 pick consecutive effect values starting at Combo3, e.g. a combo of 5
			// plays Combo3 + 2; streaks above 9 use the plain right-answer effect.
			if (combo >= 3 && combo <= 9) {
				EffectManager.instance.playEffect(EffectManager.EffectType.Combo3 + (combo - 3));
			} else {
				EffectManager.instance.playEffect(EffectManager.EffectType.AnswerRight, new Vector3(5, -1, 0), false);
			}

			mask.SetActive(true);
			Invoke("nextQuestion", 1f);

			// After the final question the timer stops at once, so the one-second wait cannot use
			// up the clock before answerOver.
			if (questionIndex == questionData.Count) {
				playing = false;
			}
		} else {
			combo = 0;
			addTime(-5);
			
			CharacterManager.instance.play(CharacterManager.AnimationType.AnswerWrong);
			SoundManager.instance.playSe(SoundManager.SoundEffect.AnswerWrong);
			EffectManager.instance.playEffect(EffectManager.EffectType.AnswerWrong);

			mask.SetActive(true);
			Invoke("nextQuestion", 1f);

			if (questionIndex == questionData.Count) {
				playing = false;
			}
		}
	}

	/// <summary>
	/// Ignored outside live play. With none in stock, it only sends a buy request if gold covers
	/// the price; the item is not used until it is pressed again. With stock, item 1 flies its icon
	/// to the timer and adds 10 seconds when that tween ends, and item 2 asks the active question
	/// view for a hint; either use is reported to the server and the cell is disabled.
	/// </summary>
	private void useItem(ItemCell itemCell) {
		if (!playing) return;
		
		//使用道具
		if (itemCell.itemData.count == 0) {
			//道具不存在，则先购买，然后使用
			if (Global.userData.gold < itemCell.itemData.price) {
				//金币不足
				return;
			}
			
			reqBuyItem(itemCell.itemData.itemID);
		} else {
			switch (itemCell.itemData.itemID) {
			case 1:
				//时间+10
				mask.SetActive(true);
				flyIcon.spriteName = itemCell._icon.spriteName;
				flyIcon.transform.position = itemCell._icon.transform.position;
				flyIcon.gameObject.SetActive(true);
				TweenPosition tween = TweenPosition.Begin(flyIcon.gameObject, .75f, labelTime.gameObject.transform.position, true);
				tween.method = UITweener.Method.EaseOut;
				// Added as a one-shot callback; the mask stays up until the icon lands and the
				// time has been added.
				EventDelegate.Add(tween.onFinished, delegate() {
					addTime(10);
					flyIcon.gameObject.SetActive(false);
					mask.SetActive(false);
				}, true);
				break;
			case 2:
				//提示
				if (crossword.gameObject.activeInHierarchy) {
					crossword.findNextAnswer(itemCell, flyIcon);
				} else if (linematch.gameObject.activeInHierarchy) {
					linematch.findNextAnswer(itemCell, flyIcon);
				} else if (choice.gameObject.activeInHierarchy) {
					choice.findNextAnswer(itemCell, flyIcon);
				}
				break;
			default:
				return;
			}
			
			//发送道具个数请求
			reqUseItem(itemCell.itemData.itemID);
			itemCell.setDisabled();
		}
	}

	//发送道具个数请求
	private void reqUseItem(int itemID) {
		ReqUseItem reqUseItem = new ReqUseItem();
		reqUseItem.userID = (uint)Global.userData.userID;
		reqUseItem.bookID = (uint)gameData.book.bookID;
		reqUseItem.chapterID = (uint)gameData.chapter.chapterID;
		reqUseItem.itemID = (uint)itemID;
		NetManager.instance.sendMessage(reqUseItem, SEVER_TYPE.GAME_SERVER);
	}
	
	//接收道具个数
	private void recUseItem(int id, byte[] data) {
		// The server's count overwrites the local one, and the matching cells are refreshed and
		// kept disabled.
		RecUseItem recUseItem = new RecUseItem(data);
		ItemData item = DataManager.instance.getItemData((int)recUseItem.itemID);
		if (item == null) return;
		item.count = (int)recUseItem.itemCount;
		refreshCell((int)recUseItem.itemID, true);
	}

	//购买道具
	private void reqBuyItem(int itemID) {
		ReqBuyItem req = new ReqBuyItem();
		req.userID = (uint)Global.userData.userID;
		req.itemID = (uint)itemID;
		req.itemNum = 1;
		NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
	}

	/// <summary>
	/// Refreshes every cell holding an item with this ID, and disables it as well when asked.
	/// </summary>
	public void refreshCell(int itemID, bool disable = false) {
		foreach (ItemCell it in items) {
			if (it.itemData.itemID == itemID) {
				it.refresh();
				if (disable) it.setDisabled();
			}
		}
	}
	
	private void showMask(bool bShow) {
		mask.SetActive(bShow);
	}

	//加一金币
	private void addGold() {
		GameObject go;
		if (curQuestion.type == 1) {
			go = crossword.gameObject;
		} else if (curQuestion.type == 5) {
			go = linematch.center;
		} else {
			go = choice.cell;
		}
		Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
		Vector3 pos_1 = cam.WorldToScreenPoint(go.transform.position);
		GameObject fxGold = EffectManager.instance.playEffect(EffectManager.EffectType.Gold, pos_1, true);
		Vector3 pos_2 = EffectManager.instance._camera.ScreenToWorldPoint(cam.WorldToScreenPoint(wallet.transform.position));
		iTween.MoveTo(fxGold, iTween.Hash("position", pos_2, "time", 1f, "easetype", iTween.EaseType.easeOutCubic, "oncomplete", "onGoldFinish", "oncompletetarget", gameObject, "oncompleteparams", 1));
	}
	
	//金币特效结束
	private void onGoldFinish(int num) {
		NumberFX fx_num = NGUITools.AddChild(labelGold.gameObject, fxNumber).GetComponent<NumberFX>();
		fx_num.setNumber(num);
		
		Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
		Vector3 pos = cam.WorldToScreenPoint(wallet.transform.position);
		EffectManager.instance.playEffect(EffectManager.EffectType.GoldFlash, pos, true);
	}
	
	//增加时间
	private void addTime(int num) {
		leftTime = Mathf.Min(leftTime + num, answerTime);
		if (leftTime < 0) leftTime = 0;
		
		NumberFX fx_time = NGUITools.AddChild(labelTime.gameObject, fxNumber).GetComponent<NumberFX>();
		if (num > 0) {
			fx_time.setNumber(num);
		} else {
			fx_time.setNumber(num, new Vector3(0, -520, 0));
		}
	}

	/// <summary>
	/// While playing, counts leftTime down each frame and updates the label and slider (leftTime /
	/// answerTime, so 50 of 100 seconds shows 0.5). Under 20 seconds the timer turns red and
	/// flashTimer starts repeating every half second.
	/// </summary>
	void Update() {
		if (!playing) return;
		
		// A value of exactly 0, e.g. after a wrong answer, still takes this branch once and goes
		// negative, so the round ends on the following frame.
		if (leftTime >= 0) {
			leftTime -= Time.deltaTime;
			labelTime.text = Global.formatTime((int)leftTime);
			sliderTime.value = leftTime * 1f / answerTime;
			if (leftTime < 20 && !IsInvoking("flashTimer")) {
				labelTime.color = Color.red;
				sliderBar.color = Color.red;
				InvokeRepeating("flashTimer", 0, .5f);
			}
		} else {
			leftTime = 0;
			
			mask.SetActive(false);
			crossword.gameObject.SetActive(false);
			choice.gameObject.SetActive(false);
			linematch.gameObject.SetActive(false);
			labelQuestion.text = string.Empty;
			
			//时间结束，游戏失败
			answerOver();
		}
	}
	
	//倒计时最后20秒，闪烁倒计时进度条
	private void flashTimer() {
		// Toggles the bar's visibility, so it blinks at the 0.5-second repeat rate.
		sliderBar.gameObject.SetActive(!sliderBar.gameObject.activeInHierarchy);
	}
	
	//答题结束
	private void answerOver() {
		// Cancels any pending nextQuestion and flashTimer; with playing false, Update and useItem
		// stop acting.
		CancelInvoke();
		playing = false;

		if (gameData.isExam) {
			//考试
			reqExam();
		} else {
			settle();
		}
	}
	
	//考试结束
	private void reqExam() {
		ReqExamEnd req = new ReqExamEnd();
		req.userID = (uint)Global.userData.userID;
		req.examID = (uint)gameData.examID;
		// The score sent is the sum of right memory and right understanding answers.
		req.right = (ushort)(gameData.result.rightRemember + gameData.result.rightUnderstand);
		NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
	}
	
	//考试结果
	private void recExamEnd(int id, byte[] data) {
		// Reply to reqExam: closes the quiz and passes the server's score to the exam panel.
		RecExamEnd rec = new RecExamEnd(data);
		
		showPanel(false);
		ExamPanel.instance.showResult(rec.score);
	}
	
	//结算
	private void settle() {
		GameResult result = gameData.result;
		// A round counts as won only if time remained when it ended; a timeout leaves leftTime at
		// 0.
		result.win = leftTime > 0;
		result.answerTime = answerTime;
		result.leftTime = leftTime;
		
		ResultPanel.instance.open();
	}
	
	//重来
	public void restart() {
		//发送请求
		ReqAnswerBegin req = new ReqAnswerBegin();
		// Only sends the begin request; nothing is reset locally here.
		req.userID = (uint)Global.userData.userID;
		req.bookID = (uint)gameData.book.bookID;
		req.chapterID = (uint)gameData.chapter.chapterID;
		NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
	}
	
	//是否能将选择改成填空
	private bool canChoice2Crossword(QuestionData question) {
		// A choice question can become a crossword only above grade 2 and when the first three
		// answers are 3 to 5 characters long and the fourth is at most 5. None may contain a
		// repeated character, a listed word, an ASCII character or a special symbol; the fourth
		// answer skips these pattern checks when it is empty.
		if (Global.userData.gradeNo <= 2) return false;
		for (int i=0; i<3; i++) {
			if (question.answer[i].Length < 3) return false;
		}
		if (question.answer[0].Length > 5 || question.answer[1].Length > 5 || question.answer[2].Length > 5 || question.answer[3].Length > 5) {
			return false;
		}
		if (regexDuplicate.IsMatch(question.answer[0]) || regexChinese.IsMatch(question.answer[0]) || regexSymbol.IsMatch(question.answer[0]) || regexSpecial.IsMatch(question.answer[0])) return false;
		if (regexDuplicate.IsMatch(question.answer[1]) || regexChinese.IsMatch(question.answer[1]) || regexSymbol.IsMatch(question.answer[1]) || regexSpecial.IsMatch(question.answer[1])) return false;
		if (regexDuplicate.IsMatch(question.answer[2]) || regexChinese.IsMatch(question.answer[2]) || regexSymbol.IsMatch(question.answer[2]) || regexSpecial.IsMatch(question.answer[2])) return false;
		if (question.answer[3].Length > 0) {
			if (regexDuplicate.IsMatch(question.answer[3]) || regexChinese.IsMatch(question.answer[3]) || regexSymbol.IsMatch(question.answer[3]) || regexSpecial.IsMatch(question.answer[3])) return false;
		}
		return true;
	}
	
	//是否能将填空改成选择
	private bool canCrossword2Choice(QuestionData question) {
		// A crossword can become a choice only when the first three answers are non-empty.
		if (question.answer[0].Length == 0 || question.answer[1].Length == 0 || question.answer[2].Length == 0) return false;
		return true;
	}
}
