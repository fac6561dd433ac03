/*
 * Shows up to three book scores in fixed slots as score/maxScore, and routes each slot's click to
 * clkCell with its index 0, 1 or 2.
 */
using UnityEngine;
using System.Collections.Generic;

public class PvpBookScoreCell : MonoBehaviour
{
	private GameObject cell1;
	private UILabel bookName1;
	private UILabel bookScore1;
	private GameObject cell2;
	private UILabel bookName2;
	private UILabel bookScore2;
	private GameObject cell3;
	private UILabel bookName3;
	private UILabel bookScore3;

	private List<BookMsg.PvpBookInfo> books;

	void Awake()
	{
		cell1 = transform.Find("cell1").gameObject;
		bookName1 = cell1.transform.Find("BookName").GetComponent<UILabel>();
		bookScore1 = cell1.transform.Find("BookScore").GetComponent<UILabel>();

		cell2 = transform.Find("cell2").gameObject;
		bookName2 = cell2.transform.Find("BookName").GetComponent<UILabel>();
		bookScore2 = cell2.transform.Find("BookScore").GetComponent<UILabel>();

		cell3 = transform.Find("cell3").gameObject;
		bookName3 = cell3.transform.Find("BookName").GetComponent<UILabel>();
		bookScore3 = cell3.transform.Find("BookScore").GetComponent<UILabel>();
	}

	void Start()
	{
		UIEventListener.Get(cell1).onClick = (GameObject go) => { clkCell(0); };
		UIEventListener.Get(cell2).onClick = (GameObject go) => { clkCell(1); };
		UIEventListener.Get(cell3).onClick = (GameObject go) => { clkCell(2); };
	}

	/// <summary>
	/// Copies the list, so later changes to the caller's list do not reach books. Slot i is filled
	/// and activated only when the list has more than i entries. Slots past the count are left
	/// untouched and keep their earlier state and text; with two books, cell1 and cell2 are set and
	/// cell3 stays as it was.
	/// </summary>
	public void setBooks(List<BookMsg.PvpBookInfo> info)
	{
		books = new List<BookMsg.PvpBookInfo>(info);
		if (books.Count > 0)
		{
			cell1.SetActive(true);
			bookName1.text = books[0].bookName;
			bookScore1.text = books[0].score + "/" + books[0].maxScore;
		}
		if (books.Count > 1)
		{
			cell2.SetActive(true);
			bookName2.text = books[1].bookName;
			bookScore2.text = books[1].score + "/" + books[1].maxScore;
		}
		if (books.Count > 2)
		{
			cell3.SetActive(true);
			bookName3.text = books[2].bookName;
			bookScore3.text = books[2].score + "/" + books[2].maxScore;
		}
	}

	void clkCell(int index)
	{

	}
}
