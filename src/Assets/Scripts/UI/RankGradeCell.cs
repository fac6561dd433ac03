/*
 * Grade selector cell whose grade number is the last character of its GameObject name, read on the
 * first selCell call: a name ending in "3" gives 3. A click goes to RankPanel.
 */
using UnityEngine;

public class RankGradeCell : MonoBehaviour
{
	private	GameObject		sel;
	private	GameObject		bg;
	[HideInInspector]
	public	int				grade;

	public	void selCell(bool bSel) {
		if(sel == null) {
			sel = transform.Find("Sel").gameObject;
			bg = transform.Find("Bg").gameObject;
			grade = int.Parse(name.Substring(name.Length - 1));
		}
		sel.SetActive(bSel);
		bg.SetActive(!bSel);
	}

	private	void OnClick() {
		RankPanel.instance.selGradeCell(this);
	}
}
