/*
 * Runs a fill-in-the-blank question. setQuestion scatters the answer's characters among random
 * filler characters in the word cells. Clicking word cells fills the answer cells from left to
 * right, and clicking a filled cell returns it and every later one. When the last cell fills,
 * answerover compares the text with the answer, either exactly or as sorted characters, and
 * reports the result through the delegate given to init. findNextAnswer clears the first wrong
 * pick, then flies an icon to the next correct character and clicks it.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 填空题：从候选字里依次点出答案
/// </summary>
public class Crossword : MonoBehaviour
{
	//答案格
	public UILabel[] answerCell;
	//候选字
	public UILabel[] wordCell;

	private GameObject owner;
	private AnswerDelegate onAnswer;

	private string answer = string.Empty;
	private bool isNeedOrder;
	private char[] words;
	//每个答案格放的候选字序号
	private int[] slotWord;
	//已填的格数
	private int filled;
	private bool answered;

	#region 委托
	public void init(GameObject go, AnswerDelegate answerDelegate)
	{
		owner = go;
		onAnswer = answerDelegate;
	}
	#endregion

	#region 系统
	void Start()
	{
		for (int i = 0; i < wordCell.Length; i++)
		{
			int index = i;
			UIEventListener.Get(wordCell[i].gameObject).onClick = delegate(GameObject go)
			{
				clkWord(index);
			};
		}
		for (int i = 0; i < answerCell.Length; i++)
		{
			int index = i;
			UIEventListener.Get(answerCell[i].gameObject).onClick = delegate(GameObject go)
			{
				clkAnswer(index);
			};
		}
	}
	#endregion

	#region 方法
	public void setQuestion(QuestionData question)
	{
		gameObject.SetActive(true);

		// rightAnswer is 1-based. A value of 0 or less falls back to the first answer entry.
		answer = question.answer[question.rightAnswer > 0 ? question.rightAnswer - 1 : 0];
		isNeedOrder = question.isNeedOrder;
		filled = 0;
		answered = false;
		slotWord = new int[answer.Length];

		//答案的字放在随机位置，其余填随机字
		words = new char[wordCell.Length];
		List<int> free = new List<int>();
		for (int i = 0; i < words.Length; i++)
		{
			free.Add(i);
		}
		// Each answer character takes a distinct random free cell, so the answer must not be
		// longer than wordCell.
		foreach (char c in answer)
		{
			int rnd = Random.Range(0, free.Count);
			words[free[rnd]] = c;
			free.RemoveAt(rnd);
		}
		foreach (int i in free)
		{
			words[i] = DataManager.instance.getRandomWord();
		}

		for (int i = 0; i < wordCell.Length; i++)
		{
			wordCell[i].text = words[i].ToString();
			wordCell[i].gameObject.SetActive(true);
		}
		for (int i = 0; i < answerCell.Length; i++)
		{
			answerCell[i].text = string.Empty;
			answerCell[i].gameObject.SetActive(i < answer.Length);
		}
	}

	//点候选字：填入下一个空格
	void clkWord(int index)
	{
		// Clicks are ignored once the answer has been submitted or every slot is full.
		if (answered || filled >= answer.Length)
		{
			return;
		}
		slotWord[filled] = index;
		answerCell[filled].text = words[index].ToString();
		wordCell[index].gameObject.SetActive(false);
		filled++;

		if (filled == answer.Length)
		{
			answerover();
		}
	}

	//点已填的格：退回这一格及之后的字
	void clkAnswer(int index)
	{
		// Only filled cells respond to a click. An empty cell or any click after submission does
		// nothing.
		if (answered || index >= filled)
		{
			return;
		}
		clearFrom(index);
	}

	void clearFrom(int index)
	{
		// Example: with filled 4, clearFrom(1) blanks cells 1 to 3, shows their word cells again
		// and sets filled to 1.
		for (int i = index; i < filled; i++)
		{
			answerCell[i].text = string.Empty;
			wordCell[slotWord[i]].gameObject.SetActive(true);
		}
		filled = index;
	}

	void answerover()
	{
		answered = true;
		string text = string.Empty;
		for (int i = 0; i < filled; i++)
		{
			text += words[slotWord[i]];
		}

		bool right;
		if (isNeedOrder)
		{
			right = text == answer;
		}
		else
		{
			// Without order, sorting both sides lets BA match AB, while AAB still fails against
			// ABB.
			char[] a = text.ToCharArray();
			char[] b = answer.ToCharArray();
			System.Array.Sort(a);
			System.Array.Sort(b);
			right = new string(a) == new string(b);
		}
		onAnswer.Invoke(right, text);
	}

	//提示：退回填错的字，再把下一个正确的字飞过去填上
	public void findNextAnswer(ItemCell item, UISprite flyIcon)
	{
		if (answered)
		{
			return;
		}

		List<char> rest = new List<char>(answer.ToCharArray());
		int keep = 0;
		for (; keep < filled; keep++)
		{
			char c = words[slotWord[keep]];
			// Keeps the prefix that is still correct. In order mode each character must match its
			// position; otherwise it must still be unused in the answer.
			if (isNeedOrder ? c != answer[keep] : !rest.Contains(c))
			{
				break;
			}
			rest.Remove(c);
		}
		clearFrom(keep);

		// The first word cell that is still visible and holds that character becomes the target.
		char next = isNeedOrder ? answer[keep] : rest[0];
		int target = 0;
		for (int i = 0; i < words.Length; i++)
		{
			if (words[i] == next && wordCell[i].gameObject.activeInHierarchy)
			{
				target = i;
				break;
			}
		}

		// The item's collider and the owner's mask stay off during the 0.5 second flight. The
		// finish callback runs once, turns them back on and fills the character through clkWord.
		item._collider.enabled = false;
		owner.SendMessage("showMask", true);

		flyIcon.spriteName = item._icon.spriteName;
		flyIcon.transform.position = item._icon.transform.position;
		flyIcon.gameObject.SetActive(true);
		TweenPosition tween = TweenPosition.Begin(flyIcon.gameObject, 0.5f, wordCell[target].transform.position, true);
		tween.method = UITweener.Method.EaseOut;
		EventDelegate.Add(tween.onFinished, delegate
		{
			flyIcon.gameObject.SetActive(false);
			item._collider.enabled = true;
			owner.SendMessage("showMask", false);
			clkWord(target);
		}, true);
	}
	#endregion
}
