/*
 * Shows a question on up to four option labels and takes only the first click. It ticks the right
 * option, puts a cross on a wrong pick, and reports the result through the delegate given to init.
 * setQuestion must run before any click or hint, because it loads the options and the right index
 * and clears the answered flag. The hint flies an item icon to a random wrong option that is still
 * shown, then hides that option.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 选择题：四个选项点一个
/// </summary>
public class Choice : MonoBehaviour
{
	//选项
	public UILabel[] labelOption;
	//对勾、叉
	public GameObject[] goRight;
	public GameObject[] goWrong;
	//最后点的选项（金币从这里飞出）
	public GameObject cell;

	private AnswerDelegate onAnswer;
	private string[] options;
	private int rightIndex;
	private bool answered;

	#region 委托
	public void init(AnswerDelegate answer)
	{
		onAnswer = answer;
	}
	#endregion

	#region 系统
	void Start()
	{
		for (int i = 0; i < labelOption.Length; i++)
		{
			// Copy of i, so each click handler keeps its own index instead of the loop's last
			// value.
			int index = i;
			UIEventListener.Get(labelOption[i].gameObject).onClick = delegate(GameObject go)
			{
				clkOption(index);
			};
		}
	}
	#endregion

	#region 方法
	public void setQuestion(QuestionData question)
	{
		gameObject.SetActive(true);

		options = question.answer;
		//rightAnswer 对应 answer1~answer4，从1开始
		rightIndex = question.rightAnswer > 0 ? question.rightAnswer - 1 : 0;
		answered = false;

		for (int i = 0; i < labelOption.Length; i++)
		{
			bool show = i < options.Length && options[i].Length > 0;
			labelOption[i].gameObject.SetActive(show);
			labelOption[i].text = show ? options[i] : string.Empty;
			goRight[i].SetActive(false);
			goWrong[i].SetActive(false);
		}
	}

	void clkOption(int index)
	{
		if (answered)
		{
			return;
		}
		answered = true;
		cell = labelOption[index].gameObject;

		bool right = index == rightIndex;
		goRight[rightIndex].SetActive(true);
		if (!right)
		{
			goWrong[index].SetActive(true);
		}
		onAnswer.Invoke(right, options[index]);
	}

	//提示：去掉一个错误选项
	public void findNextAnswer(ItemCell item, UISprite flyIcon)
	{
		List<int> wrong = new List<int>();
		for (int i = 0; i < options.Length && i < labelOption.Length; i++)
		{
			if (i != rightIndex && labelOption[i].gameObject.activeInHierarchy)
			{
				wrong.Add(i);
			}
		}
		// Nothing happens once the question is answered or when no wrong option is still visible.
		if (answered || wrong.Count == 0)
		{
			return;
		}
		int target = wrong[Random.Range(0, wrong.Count)];

		item._collider.enabled = false;

		flyIcon.spriteName = item._icon.spriteName;
		flyIcon.transform.position = item._icon.transform.position;
		flyIcon.gameObject.SetActive(true);
		TweenPosition tween = TweenPosition.Begin(flyIcon.gameObject, 0.5f, labelOption[target].transform.position, true);
		tween.method = UITweener.Method.EaseOut;
		EventDelegate.Add(tween.onFinished, delegate
		{
			labelOption[target].gameObject.SetActive(false);
			flyIcon.gameObject.SetActive(false);
			item._collider.enabled = true;
		}, true);
	}
	#endregion
}
