/*
 * A selectable book entry. setBook fills in the name, clears the highlight and stores a click
 * callback; a click first passes the selection to PvpFacePanel, then calls that callback.
 */
using UnityEngine;

public class PvpBookCell : MonoBehaviour
{
	private UILabel labelName;
	private UISprite spriteSel;

	public int bookID;
	public delegate void OnClkCell(PvpBookCell cell);
	private OnClkCell onClkCell;

	void Awake()
	{
		labelName = transform.Find("Name").GetComponent<UILabel>();
		spriteSel = transform.Find("Sel").GetComponent<UISprite>();
	}

	public void setBook(BookData book, OnClkCell clk)
	{
		bookID = book.bookID;
		labelName.text = book.bookName;
		spriteSel.gameObject.SetActive(false);
		onClkCell = clk;
	}

	public void selBook(bool b)
	{
		spriteSel.gameObject.SetActive(b);
	}

	void OnClick()
	{
		PvpFacePanel.instance.selBook(this);
		onClkCell(this);
	}
}
