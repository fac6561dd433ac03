/*
 * One book entry in the ranking screen. setBook finds its Name, Sel and Bg children on first use,
 * stores the ID and name and activates the row; selCell swaps Sel and Bg, and a click goes to
 * RankPanel.
 */
using UnityEngine;

public class RankBookCell : MonoBehaviour
{
	private	UILabel			_name;
	private	GameObject		sel;
	private	GameObject		bg;
	[HideInInspector]
	public	int				bookID;

	public	void selCell(bool bSel) {
		sel.SetActive(bSel);
		bg.SetActive(!bSel);
	}

	public	void setBook(int bid, string bname) {
		if(sel == null) {
			_name = transform.Find("Name").GetComponent<UILabel>();
			sel = transform.Find("Sel").gameObject;
			bg = transform.Find("Bg").gameObject;
		}
		bookID			= bid;
		_name.text		= bname;
		gameObject.SetActive(true);
	}

	private	void OnClick() {
		RankPanel.instance.selBookCell(this);
	}
}
