/*
 * Runs a four-pair matching question. setQuestion shuffles the left and right sides separately,
 * records the correct left-to-right mapping and fills the labels. Clicks on cells named like "L2"
 * or "R0" select a left cell and then draw a line to a right cell. When all four left cells are
 * matched, the result goes to the callback given to init. findNextAnswer instead reveals every
 * correct line and reports success. A one-time guide hides for good after the first line is drawn.
 */
using UnityEngine;
using System.Collections.Generic;

public class LineMatch : MonoBehaviour {
	public static LineMatch instance;

	public UILabel[] leftCell;
	public UILabel[] rightCell;
	public LineRenderer[] line;
	public Transform[] rightPoint;
	public GameObject[] leftSelect;
	public GameObject[] leftMatch;
	public GameObject[] rightMatch;

	public GameObject goGuide;
	public GameObject center;

	/// <summary>
	/// -1 means no left cell is selected.
	/// </summary>
	private int selIndex = -1;
	/// <summary>
	/// Drawn lines, from left index to right index; at most one line per left and per right cell.
	/// </summary>
	private Dictionary<int, int> match = new Dictionary<int, int> ();
	/// <summary>
	/// Correct mapping from left row to right row, rebuilt by each setQuestion.
	/// </summary>
	private Dictionary<int, int> answer = new Dictionary<int, int> ();
	private AnswerDelegate onAnswer;
	private bool lineGuide = true;

	#region 委托
	public void init (AnswerDelegate answer) {
		onAnswer = answer;
	}
	#endregion

	#region 系统
	void Awake () {
		instance = this;
	}

	// Use this for initialization
	void Start () {
		foreach (UILabel L in leftCell) {
			UIEventListener.Get(L.gameObject).onClick = clkCell;
		}
		foreach (UILabel L in rightCell) {
			UIEventListener.Get(L.gameObject).onClick = clkCell;
		}
	}
	#endregion

	#region 方法
	public void setQuestion (QuestionData question) {
		gameObject.SetActive (true);
		selIndex = -1;

		// The correct right row for left row i is where the right order holds the same source
		// answer: with left order {2,0,3,1} and right order {1,3,0,2}, row 0 shows answer 2, which
		// is in right row 3, so answer[0] = 3.
		int[] randAnswerL = rndAnswer();
		int[] randAnswerR = rndAnswer();
		for (int i = 0; i < 4; i++) {
			for (int j = 0; j < 4; j++) {
				if (randAnswerL[i] == randAnswerR[j]) {
					answer[i] = j;
					break;
				}
			}
		}

		// Each source answer must contain "left>>right" with both parts non-empty, or indexing [1]
		// fails.
		string[][] str = new string[][] {
			question.answer[0].Split(new string[]{">>"}, System.StringSplitOptions.RemoveEmptyEntries),
			question.answer[1].Split(new string[]{">>"}, System.StringSplitOptions.RemoveEmptyEntries),
			question.answer[2].Split(new string[]{">>"}, System.StringSplitOptions.RemoveEmptyEntries),
			question.answer[3].Split(new string[]{">>"}, System.StringSplitOptions.RemoveEmptyEntries)
		};
		leftCell[0].text = str[randAnswerL[0]][0];
		leftCell[1].text = str[randAnswerL[1]][0];
		leftCell[2].text = str[randAnswerL[2]][0];
		leftCell[3].text = str[randAnswerL[3]][0];
		rightCell[0].text = str[randAnswerR[0]][1];
		rightCell[1].text = str[randAnswerR[1]][1];
		rightCell[2].text = str[randAnswerR[2]][1];
		rightCell[3].text = str[randAnswerR[3]][1];

		foreach (LineRenderer L in line) {
			L.enabled = false;
		}
		foreach (GameObject go in leftSelect) {
			go.SetActive (false);
		}
		foreach (GameObject go in leftMatch) {
			go.SetActive (false);
		}
		foreach (GameObject go in rightMatch) {
			go.SetActive (false);
		}

		match.Clear ();
		selIndex = -1;

		// The guide shows only until the PlayerPrefs flag is set.
		if (PlayerPrefs.HasKey ("lineGuide")) {
			lineGuide = false;
		}
		if (goGuide != null) {
			goGuide.SetActive (lineGuide);
		}
	}

	/// <summary>
	/// Swaps each slot with a random slot from 0 to 3, which always yields a permutation of 0..3,
	/// though not with equal odds for each order.
	/// </summary>
	int[] rndAnswer () {
		int[] list = new int[]{0, 1, 2, 3};
		for (int i = 0; i < 4; i++) {
			int rnd = Random.Range (0, 4);
			if (rnd != i) {
				int tmp = list [rnd];
				list [rnd] = list [i];
				list [i] = tmp;
			}
		}
		return list;
	}

	void clkCell (GameObject go) {
		// Relies on names of exactly this form: the first letter gives the side and the second
		// character gives a single-digit row.
		int index = int.Parse(go.name.Substring(1, 1));
		bool isLeft = go.name.Substring (0, 1) == "L";

		if (selIndex == -1) {
			if (isLeft) {
				selIndex = index;
				leftSelect [selIndex].SetActive (true);

				// Selecting a left cell that already has a line removes that line, so it can be
				// redrawn; the break is needed because the dictionary is changed during
				// enumeration.
				foreach (KeyValuePair<int, int> Match in match) {
					if (Match.Key == selIndex) {
						leftMatch [Match.Key].SetActive (false);
						rightMatch [Match.Value].SetActive (false);
						line [Match.Key].enabled = false;
						match.Remove (Match.Key);
						break;
					}
				}
				if (lineGuide && goGuide != null) {
					goGuide.transform.localPosition = new Vector3(500, 0, 0);
				}

			} else {
				//点击右边有匹配连线
				foreach (KeyValuePair<int, int> Match in match) {
					if (Match.Value == index) {
						leftMatch [Match.Key].SetActive (false);
						rightMatch [Match.Value].SetActive (false);
						line [Match.Key].enabled = false;
						match.Remove (Match.Key);
						break;
					}
				}
			}

		} else {
			if (isLeft) {
				// Switching the selection hides the old highlight only when that row has no line.
				if (!match.ContainsKey(selIndex)) {
					leftSelect[selIndex].SetActive(false);
				}
				selIndex = index;
				leftSelect[selIndex].SetActive(true);
				return;

			} else {
				// A right cell already linked to another left row loses that link first, keeping
				// each right cell in at most one pair.
				foreach (KeyValuePair<int, int> Match in match) {
					if (Match.Value == index) {
						line[Match.Key].enabled = false;
						match.Remove (Match.Key);
						break;
					}
				}

				LineRenderer selLine = this.line[selIndex];
				selLine.enabled = true;
				// The end point is relative to the line's own position, so the line runs from its
				// left row to the chosen right anchor.
				selLine.SetPosition(1, rightPoint[index].localPosition - selLine.transform.localPosition);
				match[selIndex] = index;
				if (lineGuide && goGuide != null) {
					goGuide.SetActive(false);
					lineGuide = false;
					PlayerPrefs.SetInt("lineGuide", 1);
				}
				selIndex = -1;

				// Highlights are rebuilt from match, so only rows that hold a line stay marked.
				foreach (GameObject obj in leftSelect) {
					obj.SetActive(false);
				}
				foreach (GameObject obj in leftMatch) {
					obj.SetActive(false);
				}
				foreach (int i in match.Keys) {
					leftMatch[i].SetActive(true);
				}
				foreach (GameObject obj in rightMatch) {
					obj.SetActive(false);
				}
				foreach (int i in match.Values) {
					rightMatch[i].SetActive(true);
				}
			}
		}

		// All four left rows must have lines before the answer is judged; changing a line after
		// that judges it again.
		if (match.Count == 4) {
			answerover();
		}
	}

	void answerover () {
		bool right = true;
		foreach (KeyValuePair<int, int> Match in match) {
			// One wrong pair makes the whole answer wrong.
			if (answer[Match.Key] != Match.Value) {
				right = false;
			}
		}
		if (right) {
			onAnswer.Invoke(true, string.Empty);
		} else {
			onAnswer.Invoke(false, string.Empty);
		}
	}

	/// <summary>
	/// Flies the item's icon to the center. When the tween ends, it draws every correct line,
	/// reports success and re-enables the item; the item's collider stays off meanwhile to block
	/// repeat use.
	/// </summary>
	public void findNextAnswer (ItemCell item, UISprite flyIcon) {
		item._collider.enabled = false;

		flyIcon.spriteName = item._icon.spriteName;
		flyIcon.transform.position = item._icon.transform.position;
		flyIcon.gameObject.SetActive (true);
		TweenPosition tween = TweenPosition.Begin (flyIcon.gameObject, 0.5f, center.transform.position, true);
		tween.method = UITweener.Method.EaseOut;
		EventDelegate.Add (tween.onFinished, delegate {
			foreach (GameObject go in leftMatch) {
				go.SetActive(true);
			}
			foreach (GameObject go in rightMatch) {
				go.SetActive(true);
			}

			foreach (KeyValuePair<int, int> Match in answer) {
				LineRenderer line = this.line[Match.Key];
				line.enabled = true;
				line.SetPosition(1, rightPoint[Match.Value].localPosition - line.transform.localPosition);
			}

			onAnswer.Invoke(true, string.Empty);
			flyIcon.gameObject.SetActive(false);
			item._collider.enabled = true;
		}, true);
	}
	#endregion
}
