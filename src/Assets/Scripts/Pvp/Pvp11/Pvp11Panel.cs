/*
 * Runs the client side of a one-on-one PvP quiz match. begin hides the other PvP panels and plays
 * a two-second loading bar, then tells the game server the player is ready. The server's match
 * info fills the room data, puts the local player on the left and starts either a countdown or the
 * clock. Each answer result drives effects, HP bars and hint text, then shows the next question
 * after a delay; answers from the three question widgets go back to the server through onAnswer. A
 * stored match-over message is shown once no next question remains, and showPanel cancels pending
 * invokes and coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Pvp11Panel : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake to the panel being woken.
	/// </summary>
	public static Pvp11Panel instance;
	private GameObject window;
	private Crossword crossword;
	private Choice choice;
	private LineMatch linematch;
	private UILabel labelQuestion;
	private TypewriterEffect typewriter;
	private UISprite spriteQuestionType;
	private GameObject mask;
	private GameObject goLoading;
	private UISlider sliderLoading;
	private UILabel labelHint;
	private UILabel labelCountdown;
	private UILabel labelRound;
	private UILabel labelTime;
	private UISlider sliderTime;
	private UISprite spriteTime;
	private UILabel labelRoomNo;

	private class PlayerUI
	{
		public uint playerID;
		public UISprite spriteHead;
		public UILabel labelName;
		public UILabel labelTitle;
		public UISlider sliderHp;
		public UISprite spriteHp;
		public GameObject goHpEffect;
		public Transform nodeEffect;
		public Transform nodeEffectQiangda;
	}

	/// <summary>
	/// Slot 0 is the left side and slot 1 the right. Their playerID values are filled only in
	/// recMatchInfo, so getPlayerUI finds players only after that message.
	/// </summary>
	private PlayerUI[] playerUI = new PlayerUI[2];
	/// <summary>
	/// Latest answer result from the server; nextQuestion, onAnswer and beginCountdown read the
	/// next question and its index from it.
	/// </summary>
	private BookMsg.RecAnswer answerInfo;
	/// <summary>
	/// Kept until nextQuestion finds no further question, unless its type is 3, which recMatchOver
	/// shows at once.
	/// </summary>
	private BookMsg.RecMatchOver matchOver;
	/// <summary>
	/// Seconds left on the match clock, counted down every frame by refreshTime.
	/// </summary>
	private float leftTime;
	private int totalTime;
	private int totalQuestion;
	private uint playerLeft;
	private uint playerRight;
	/// <summary>
	/// Consecutive correct answers by the left player; reset by a left wrong answer or a right
	/// correct one.
	/// </summary>
	private int combo;
	/// <summary>
	/// Handle of the blinking-timer coroutine, kept so refreshTime can stop it when time runs out.
	/// </summary>
	private Coroutine flashCoroutine;

	void Awake()
	{
		instance = this;

		window = transform.Find("Window").gameObject;
		crossword = window.transform.Find("Question/Crossword").GetComponent<Crossword>();
		choice = window.transform.Find("Question/Choice").GetComponent<Choice>();
		linematch = window.transform.Find("Question/LineMatch").GetComponent<LineMatch>();
		labelQuestion = window.transform.Find("Question/Question").GetComponent<UILabel>();
		typewriter = labelQuestion.gameObject.GetComponent<TypewriterEffect>();
		spriteQuestionType = window.transform.Find("Question/Question/Type").GetComponent<UISprite>();
		mask = window.transform.Find("Mask").gameObject;
		labelCountdown = window.transform.Find("Countdown").GetComponent<UILabel>();
		labelTime = window.transform.Find("Time/Label").GetComponent<UILabel>();
		sliderTime = window.transform.Find("Time/Slider").GetComponent<UISlider>();
		spriteTime = window.transform.Find("Time/Slider/Foreground").GetComponent<UISprite>();
		labelRound = window.transform.Find("Round").GetComponent<UILabel>();
		labelHint = window.transform.Find("Hint").GetComponent<UILabel>();
		labelRoomNo = window.transform.Find("RoomNo").GetComponent<UILabel>();

		goLoading = transform.Find("Loading").gameObject;
		sliderLoading = goLoading.transform.Find("Slider").GetComponent<UISlider>();

		playerUI[0] = new PlayerUI();
		playerUI[0].spriteHead = window.transform.Find("Player/Left/Head").GetComponent<UISprite>();
		playerUI[0].labelName = window.transform.Find("Player/Left/Name").GetComponent<UILabel>();
		playerUI[0].labelTitle = window.transform.Find("Player/Left/Title").GetComponent<UILabel>();
		playerUI[0].sliderHp = window.transform.Find("Player/Left/Hp").GetComponent<UISlider>();
		playerUI[0].spriteHp = window.transform.Find("Player/Left/Hp/Foreground").GetComponent<UISprite>();
		playerUI[0].goHpEffect = window.transform.Find("Player/Left/EffectHp").gameObject;
		playerUI[0].nodeEffect = window.transform.Find("Player/Left/NodeEffect");
		playerUI[0].nodeEffectQiangda = window.transform.Find("Player/Left/NodeEffectQiangda");
		playerUI[1] = new PlayerUI();
		playerUI[1].spriteHead = window.transform.Find("Player/Right/Head").GetComponent<UISprite>();
		playerUI[1].labelName = window.transform.Find("Player/Right/Name").GetComponent<UILabel>();
		playerUI[1].labelTitle = window.transform.Find("Player/Right/Title").GetComponent<UILabel>();
		playerUI[1].sliderHp = window.transform.Find("Player/Right/Hp").GetComponent<UISlider>();
		playerUI[1].spriteHp = window.transform.Find("Player/Right/Hp/Foreground").GetComponent<UISprite>();
		playerUI[1].goHpEffect = window.transform.Find("Player/Right/EffectHp").gameObject;
		playerUI[1].nodeEffect = window.transform.Find("Player/Right/NodeEffect");
		playerUI[1].nodeEffectQiangda = window.transform.Find("Player/Right/NodeEffectQiangda");
	}

	// Use this for initialization
	void Start()
	{
		// All three question widgets report through onAnswer, which forwards the result to the
		// server.
		crossword.init(this.gameObject, new AnswerDelegate(onAnswer));
		choice.init(new AnswerDelegate(onAnswer));
		linematch.init(new AnswerDelegate(onAnswer));

		// Handlers for the match info, answer result, match over and match error messages; each
		// parses the raw bytes itself.
		MessageManager.register(11400, recMatchInfo);
		MessageManager.register(11401, recAnswer); 
		MessageManager.register(11402, recMatchOver);
		MessageManager.register(11420, recMatchError);
	}

	/// <summary>
	/// Hiding also clears the stored answer and result. Both paths cancel pending Invoke calls,
	/// such as a queued nextQuestion, and all coroutines. Any coroutine must therefore be started
	/// after this call.
	/// </summary>
	public void showPanel(bool bShow)
	{
		window.SetActive(bShow);
		if (bShow)
		{
			Global.curPanel = gameObject;
			BgManager.instance.show(BgManager.BgTex.Pvp);
			SoundManager.instance.playBgm(name);
			Global.gameState = GameState.PK;
		}
		else
		{
			CharacterManager.instance.hide();
			Global.gameState = GameState.Normal;

			answerInfo = null;
			matchOver = null;
			goLoading.SetActive(false);
		}

		CancelInvoke();
		StopAllCoroutines();
	}

	/// <summary>
	/// Returns the slot whose playerID equals uid, or null when neither slot matches.
	/// </summary>
	PlayerUI getPlayerUI(uint uid)
	{
		foreach (var ui in playerUI)
			if (ui.playerID == uid)
				return ui;
		return null;
	}

	public void begin(uint rid)
	{
		PvpMainPanel.instance.showPanel(false);
		PvpRoomPanel.instance.showPanel(false);
		PvpLeisureModePanel.instance.showPanel(false);
		// showPanel stops all coroutines, so it must run before the loading coroutine is started
		// below.
		showPanel(true);
		Global.roomData.roomID = rid;

		StartCoroutine(beginLoading());
	}

	/// <summary>
	/// Shows the loading bar for two seconds with the main window hidden, filling it linearly; at
	/// one second the value is 0.5. Only then is the ready request sent.
	/// </summary>
	IEnumerator beginLoading()
	{
		goLoading.SetActive(true);
		window.SetActive(false);
		sliderLoading.value = 0;
		float beginTime = Time.time;
		float loadTime = 2;
		while (Time.time - beginTime < loadTime)
		{
			sliderLoading.value = (Time.time - beginTime) / loadTime;
			yield return null;
		}
		reqMatchReady();
	}

	void reqMatchReady()
	{
		var req = new BookMsg.ReqMatchReady();
		req.userID = (uint)Global.userData.userID;
		req.roomID = Global.roomData.roomID;
		NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
	}

	/// <summary>
	/// Rebuilds the room data from the server's member list. Member type 0 is recorded as owner, 1
	/// as participant and 2 as watcher.
	/// </summary>
	void recMatchInfo(int id, byte[] data)
	{
		var info = new BookMsg.RecMatchInfo(data);

		Global.roomData.reset();
		Global.roomData.roomID = info.roomID;
		Global.roomData.bookID = info.bookID;
		foreach (var member in info.listMember)
		{
			Global.roomData.member[member.userID] = member;
			if (member.userID == Global.userData.userID)
				Global.roomData.memberType = (BookMsg.RoomMemberType)member.memberType;
			if (member.memberType == 0)
				Global.roomData.roomOwner = member.userID;
			else if (member.memberType == 1)
				Global.roomData.participant = member.userID;
			else if (member.memberType == 2)
				Global.roomData.watcher.Add(member.userID);
		}
		Global.roomData.state = RoomData.RoomState.Matching;

		// The owner goes left and the participant right, unless the local user is the participant,
		// who is then swapped to the left. Example: owner 7, participant 9 and local user 9 give
		// left 9 and right 7. Watchers keep the owner on the left.
		playerLeft = Global.roomData.roomOwner;
		playerRight = Global.roomData.participant;
		if (playerRight == Global.userData.userID)
		{
			playerRight = playerLeft;
			playerLeft = (uint)Global.userData.userID;
		}
		playerUI[0].playerID = playerLeft;
		playerUI[1].playerID = playerRight;
		var player = Global.roomData.member[playerLeft];
		var ui = getPlayerUI(playerLeft);
		Global.setHead(ui.spriteHead, player.clothID, player.sex);
		Global.setClass(ui.labelTitle, player.gradeNo, player.classNo);
		ui.labelName.text = player.name;
		player = Global.roomData.member[playerRight];
		ui = getPlayerUI(playerRight);
		Global.setHead(ui.spriteHead, player.clothID, player.sex);
		Global.setClass(ui.labelTitle, player.gradeNo, player.classNo);
		ui.labelName.text = player.name;
		CharacterManager.instance.showPvp11(name, Global.roomData.member[playerLeft].sex, (int)Global.roomData.member[playerLeft].clothID, (int)Global.roomData.member[playerLeft].petID, 
		                                    Global.roomData.member[playerRight].sex, (int)Global.roomData.member[playerRight].clothID, (int)Global.roomData.member[playerRight].petID);
		// Both clock values are lowered by 4 before use, so the equality test in initGame compares
		// the shifted values.
		totalTime = info.totalTime - 4;
		leftTime = info.leftTime - 4;
		totalQuestion = info.totalQuestion;
		initGame();
	}

	/// <summary>
	/// Resets the board to full HP bars, a white timer and no hint, hides all question widgets and
	/// keeps the mask up for watchers.
	/// </summary>
	void initGame()
	{
		labelRoomNo.text = Global.roomData.roomID.ToString();
		labelRound.text = "0/" + totalQuestion + "题";
		labelQuestion.text = string.Empty;
		spriteQuestionType.spriteName = "PvpPK界面_普通题";
		sliderTime.value = 1;
		labelTime.text = Global.formatTime((int)leftTime);
		labelTime.color = Color.white;
		spriteTime.color = Color.white;
		spriteTime.gameObject.SetActive(true);
		playerUI[0].sliderHp.value = 1;
		playerUI[0].spriteHp.color = Color.white;
		playerUI[0].goHpEffect.SetActive(false);
		playerUI[1].sliderHp.value = 1;
		playerUI[1].spriteHp.color = Color.white;
		playerUI[1].goHpEffect.SetActive(false);
		labelHint.text = string.Empty;
		combo = 0;

		crossword.gameObject.SetActive(false);
		choice.gameObject.SetActive(false);
		linematch.gameObject.SetActive(false);
		goLoading.SetActive(false);
		window.SetActive(true);
		showMask(Global.roomData.isWatcher());
		// When the clock has not started yet, the countdown plays; otherwise the match is joined
		// in progress and the clock runs at once.
		if (leftTime == totalTime)
		{
			PvpRoomPanel.instance.showPanel(false);
			showPanel(true);
			StartCoroutine(beginCountdown());
		}
		else
		{
			PvpFacePanel.instance.showPanel(false);
			showPanel(true);
			StartCoroutine(refreshTime());
		}
	}

	/// <summary>
	/// Shows 3, 2, 1, GO one second apart, then restores the question area and types out the
	/// question named in answerInfo before starting the clock.
	/// </summary>
	IEnumerator beginCountdown()
	{
		labelQuestion.transform.parent.gameObject.SetActive(false);
		labelHint.gameObject.SetActive(false);
		labelCountdown.gameObject.SetActive(true);
		labelCountdown.text = "3";
		yield return new WaitForSeconds(1);
		labelCountdown.text = "2";
		yield return new WaitForSeconds(1);
		labelCountdown.text = "1";
		yield return new WaitForSeconds(1);
		labelCountdown.text = "GO";
		yield return new WaitForSeconds(1);
		labelCountdown.gameObject.SetActive(false);
		labelQuestion.transform.parent.gameObject.SetActive(true);
		labelHint.gameObject.SetActive(true);
		var question = DataManager.instance.getQuestionData((int)Global.roomData.bookID, (int)answerInfo.nextQuestionID);
		labelQuestion.text = question.question;
		// Questions under 20 characters type at 4 characters per second, longer ones at 8.
		typewriter.charsPerSecond = question.question.Length < 20 ? 4 : 8;
		typewriter.ResetToBeginning(question.question);
		StartCoroutine(refreshTime());
	}

	/// <summary>
	/// Masks the question area so a second answer can't be sent before the server replies. The
	/// answer goes out as 1 for right and -1 for wrong, tagged with the current question index.
	/// </summary>
	void onAnswer(bool right, string answer)
	{
		showMask(true);

		BookMsg.ReqAnswer req = new BookMsg.ReqAnswer();
		req.userID = (uint)Global.userData.userID;
		req.roomID = Global.roomData.roomID;
		req.questionIndex = answerInfo.questionIndex;
		req.right = right ? (sbyte)1 : (sbyte)(-1);
		
		NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
	}

	/// <summary>
	/// An answerID of 0 skips all effects and moves straight on to the next question. Otherwise the
	/// side whose ID matches gets the buzz effect, animation and hint, and the punished player's HP
	/// bar is lowered.
	/// </summary>
	void recAnswer(int id, byte[] data)
	{
		BookMsg.RecAnswer info = new BookMsg.RecAnswer(data);
		if (info.answerID != 0)
		{
			if (info.answerID == playerLeft)
			{
				EffectManager.instance.playEffect(EffectManager.EffectType.PvpQiangdaLeft, playerUI[0].nodeEffectQiangda.localPosition, false);
				if (info.right == 1)
				{
					++combo;
					// Combos 3 to 9 map onto consecutive effect types starting at Combo3; combo 5,
					// for example, plays Combo3 + 2. Higher combos play no combo effect.
					if (combo >= 3 && combo <= 9)
						EffectManager.instance.playEffect((EffectManager.EffectType)((int)EffectManager.EffectType.Combo3 + combo - 3));
					SoundManager.instance.playSe(SoundManager.SoundEffect.AnswerRight);
					EffectManager.instance.playEffect(EffectManager.EffectType.PvpRight, playerUI[0].nodeEffect.localPosition, false);
					CharacterManager.instance.playPvp11(CharacterManager.AnimationType.AnswerRight, CharacterManager.AnimationType.Idle);
					if (Global.roomData.isWatcher())
						labelHint.text = Global.roomData.member[playerLeft].name + "抢答成功，" + Global.roomData.member[playerRight].name + "损失[f00700]" + info.punishedHP + "[ffffff]点智力值";
					else
						labelHint.text = "你抢答成功，对手损失[f00700]" + info.punishedHP + "[ffffff]点智力值";
				}
				else
				{
					combo = 0;
					SoundManager.instance.playSe(SoundManager.SoundEffect.AnswerWrong);
					EffectManager.instance.playEffect(EffectManager.EffectType.PvpWrong, playerUI[0].nodeEffect.localPosition, false);
					CharacterManager.instance.playPvp11(CharacterManager.AnimationType.AnswerWrong, CharacterManager.AnimationType.Idle);
					if (Global.roomData.isWatcher())
						labelHint.text = Global.roomData.member[playerLeft].name + "抢答失败，损失[f00700]" + info.punishedHP + "[ffffff]点智力值";
					else
						labelHint.text = "你抢答失败，损失[f00700]" + info.punishedHP + "[ffffff]点智力值";
				}
			}
			else if (info.answerID == playerRight)
			{
				EffectManager.instance.playEffect(EffectManager.EffectType.PvpQiangdaRight, playerUI[1].nodeEffectQiangda.localPosition, false);
				if (info.right == 1)
				{
					combo = 0;
					EffectManager.instance.playEffect(EffectManager.EffectType.PvpRight, playerUI[1].nodeEffect.localPosition, false);
					CharacterManager.instance.playPvp11(CharacterManager.AnimationType.Idle, CharacterManager.AnimationType.AnswerRight);
					if (Global.roomData.isWatcher())
					{
						SoundManager.instance.playSe(SoundManager.SoundEffect.AnswerRight);
						labelHint.text = Global.roomData.member[playerRight].name + "抢答成功，" + Global.roomData.member[playerLeft].name + "损失[f00700]" + info.punishedHP + "[ffffff]点智力值";
					}
					else
					{
						// For the local player, an opponent's correct answer plays the wrong sound
						// and an opponent's miss below plays the right sound; watchers hear the
						// plain result.
						SoundManager.instance.playSe(SoundManager.SoundEffect.AnswerWrong);
						labelHint.text = "对手抢答成功，你损失[f00700]" + info.punishedHP + "[ffffff]点智力值";
					}
				}
				else
				{
					EffectManager.instance.playEffect(EffectManager.EffectType.PvpWrong, playerUI[1].nodeEffect.localPosition, false);
					CharacterManager.instance.playPvp11(CharacterManager.AnimationType.Idle, CharacterManager.AnimationType.AnswerWrong);
					if (Global.roomData.isWatcher())
					{
						SoundManager.instance.playSe(SoundManager.SoundEffect.AnswerWrong);
						labelHint.text = Global.roomData.member[playerRight].name + "抢答失败，损失[f00700]" + info.punishedHP + "[ffffff]点智力值";
					}
					else
					{
						SoundManager.instance.playSe(SoundManager.SoundEffect.AnswerRight);
						labelHint.text = "对手抢答失败，对手损失[f00700]" + info.punishedHP + "[ffffff]点智力值";
					}
				}
			}

			// punishedHP is read as a percentage of the bar, so 25 lowers the slider by 0.25.
			var ui = getPlayerUI(info.punishedID);
			if (ui != null)
				StartCoroutine(decreaseHp(ui.sliderHp, info.punishedHP / 100.0f, ui.goHpEffect));
		}
		showMask(true);
		answerInfo = info;
		// If the book's data is missing locally, it is downloaded first and the next question
		// follows the download. Otherwise a type 2 next question adds an effect and waits 4
		// seconds, and any other answered question waits 2. Invoke takes the method name as a
		// string, so renaming nextQuestion breaks these calls; showPanel cancels them.
		if (DataManager.instance.getBookData((int)Global.roomData.bookID) == null)
		{
			ConfirmPanel.instance.show("正在下载书目。。。", 0, null, null);
			var ids = new List<int>();
			ids.Add((int)Global.roomData.bookID);
			BookManager.instance.downloadBooks(ids, delegate() { ConfirmPanel.instance.hide(false); nextQuestion(); });
		}
		else if (info.answerID == 0)
		{
			nextQuestion();
		}
		else if (info.nextQuestionType == 2)
		{
			EffectManager.instance.playEffect(EffectManager.EffectType.PvpTeshuti, 2);
			Invoke("nextQuestion", 4);
		}
		else
		{
			Invoke("nextQuestion", 2);
		}
	}

	/// <summary>
	/// A positive nextQuestionID shows that question; otherwise the stored match result, if there
	/// is one, is displayed.
	/// </summary>
	void nextQuestion()
	{
		if (answerInfo.nextQuestionID > 0) // 有题目
		{
			// Watchers keep the mask over the question area.
			if (!Global.roomData.isWatcher())
				showMask(false);

			labelRound.text = answerInfo.questionIndex + "/" + totalQuestion + "题";
			labelHint.text = string.Empty;
			var question = DataManager.instance.getQuestionData((int)Global.roomData.bookID, (int)answerInfo.nextQuestionID);
			DebugManager.instance.addLog("nextQuestion: " + answerInfo.answerID + " " + answerInfo.questionIndex + " " + answerInfo.right + " " + answerInfo.punishedID + " " + answerInfo.punishedHP + " " + answerInfo.nextQuestionID + " " + answerInfo.nextQuestionType);
			labelQuestion.text = question.question;
			typewriter.charsPerSecond = question.question.Length < 20 ? 4 : 8;
			typewriter.ResetToBeginning(question.question);
			// Types other than 1, 2 and 3 leave the previous label sprite in place.
			if (answerInfo.nextQuestionType == 1)
				spriteQuestionType.spriteName = "PvpPK界面_普通题";
			else if (answerInfo.nextQuestionType == 2)
				spriteQuestionType.spriteName = "PvpPK界面_特殊题";
			else if (answerInfo.nextQuestionType == 3)
				spriteQuestionType.spriteName = "PvpPK界面_加时题";
			crossword.gameObject.SetActive(false);
			choice.gameObject.SetActive(false);
			linematch.gameObject.SetActive(false);
			// Type 1 uses the crossword, type 5 the line matching, and every other type the choice
			// widget.
			if (question.type == 1)
				crossword.setQuestion(question);
			else if (question.type == 5)
				linematch.setQuestion(question);
			else if (question.type == 2)
				choice.setQuestion(question);
			else
				choice.setQuestion(question);
		}
		else if (matchOver != null)
		{
			PvpResultPanel.instance.showResult(matchOver);
		}
	}

	void showMask(bool bShow)
	{
		mask.SetActive(bShow);
	}

	/// <summary>
	/// Counts leftTime down by the frame time and scales the bar against totalTime; 30 of 60
	/// seconds gives 0.5. Below 20 seconds the timer turns red, and the colour check stops the
	/// blink coroutine from starting twice.
	/// </summary>
	IEnumerator refreshTime()
	{
		while (leftTime > 0)
		{
			leftTime -= Time.deltaTime;
			labelTime.text = Global.formatTime((int)leftTime);
			sliderTime.value = leftTime / totalTime;
			if (leftTime < 20 && labelTime.color != Color.red)
			{
				labelTime.color = Color.red;
				spriteTime.color = Color.red;
				flashCoroutine = StartCoroutine(flashTimer());
			}
			yield return null;
		}
		// Clamped to zero because the last frame can take the value below zero.
		leftTime = 0;
		spriteTime.gameObject.SetActive(false);
		if (flashCoroutine != null)
		{
			StopCoroutine(flashCoroutine);
			flashCoroutine = null;
		}
	}

	/// <summary>
	/// Toggles the bar every half second for as long as the room stays in the Matching state.
	/// </summary>
	IEnumerator flashTimer()
	{
		while (Global.roomData.state == RoomData.RoomState.Matching)
		{
			spriteTime.gameObject.SetActive(!spriteTime.gameObject.activeInHierarchy);
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Lowers the slider by reduce linearly over one second, then sets the exact end value so frame
	/// timing can't leave it short. Dropping below 0.3 turns the bar red and shows the HP effect
	/// once.
	/// </summary>
	IEnumerator decreaseHp(UISlider slider, float reduce, GameObject effect)
	{
		float start = slider.value;
		float beginTime = Time.time;
		while (Time.time - beginTime < 1)
		{
			slider.value = start - reduce * (Time.time - beginTime);
			if (slider.value < 0.3f && slider.foregroundWidget.GetComponent<UISprite>().color != Color.red)
			{
				slider.foregroundWidget.GetComponent<UISprite>().color = Color.red;
				effect.SetActive(true);
			}
			yield return null;
		}
		slider.value = start - reduce;
	}

	/// <summary>
	/// Type 3 results are shown immediately; any other type waits until nextQuestion finds no
	/// further question.
	/// </summary>
	void recMatchOver(int id, byte[] data)
	{
		var info = new BookMsg.RecMatchOver(data);
		matchOver = info;
		if (info.type == 3)
		{
			PvpResultPanel.instance.showResult(info);
		}
	}

	/// <summary>
	/// Shows an error prompt. Its confirm callback closes the match, face and room panels and
	/// returns to the main PvP panel.
	/// </summary>
	void recMatchError(int id, byte[] data)
	{
		var info = new BookMsg.RecMatchError(data);
		ConfirmPanel.instance.show("比赛数据异常！", 1, delegate() { showPanel(false); PvpFacePanel.instance.showPanel(false); PvpRoomPanel.instance.showPanel(false); PvpMainPanel.instance.showPanel(true); }, null);
	}
}
