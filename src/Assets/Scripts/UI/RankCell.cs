/*
 * Displays one leaderboard row: rank, name, class text and three star counts, with the top three
 * ranks on a different background. Only rows filled from class-ranking data keep a user ID, so
 * only those rows request user info on click.
 */
using UnityEngine;

public class RankCell : MonoBehaviour
{
	private	UISprite		_bg;
	private	UILabel			_rank;
	private	UILabel			_name;
	private	UILabel			_grade;
	private	UILabel			_star1;
	private	UILabel			_star2;
	private	UILabel			_star3;
	private	uint			userId;

	/// <summary>
	/// Copies the class entry into a RankInfo with gradeNo 0, so the user's own grade and class are
	/// shown. userId is set after the call because the other overload sets it to 0.
	/// </summary>
	public	void setRankData(BookMsg.RankClassInfo classRank, int type = 0) {
		BookMsg.RankInfo rankInfo = new BookMsg.RankInfo();
		rankInfo.rank		= classRank.rank;
		rankInfo.name		= classRank.name;
		rankInfo.gradeNo	= 0;
		rankInfo.classNo	= 0;
		rankInfo.star3		= classRank.star3;
		rankInfo.star2		= classRank.star2;
		rankInfo.star1		= classRank.star1;
		setRankData(rankInfo);
		userId				= classRank.userId;
	}

	public	void setRankData(BookMsg.RankInfo rank) {
		// Child lookups happen once, on the first call, which Start makes for every row.
		if(_bg == null) {
			_bg		= transform.Find("Bg").GetComponent<UISprite>();
			_rank	= transform.Find("Rank").GetComponent<UILabel>();
			_name	= transform.Find("Name").GetComponent<UILabel>();
			_grade	= transform.Find("Grade").GetComponent<UILabel>();
			_star3	= transform.Find("Star3").GetComponent<UILabel>();
			_star2	= transform.Find("Star2").GetComponent<UILabel>();
			_star1	= transform.Find("Star1").GetComponent<UILabel>();
		}
		_rank.text			= string.Empty;
		_name.text			= string.Empty;
		_grade.text			= string.Empty;
		_star3.gameObject.SetActive(false);
		_star2.gameObject.SetActive(false);
		_star1.gameObject.SetActive(false);
		_rank.gameObject.SetActive(false);
		_bg.spriteName		= "4";
		// A null entry leaves the row blank, which is how unused rows are cleared.
		if(rank == null) {
			return;
		}
		// Ranks 1 to 3 use background "1"; every other rank uses "4".
		if(rank.rank >= 1 && rank.rank <= 3) {
			_rank.gameObject.SetActive(true);
			_rank.text		= rank.rank.ToString();
			_bg.spriteName	= "1";
		}
		else {
			_rank.gameObject.SetActive(true);
			_rank.text		= rank.rank.ToString();
			_bg.spriteName	= "4";
		}
		userId				= 0;
		_name.text			= rank.name;
		_star3.gameObject.SetActive(true);
		_star2.gameObject.SetActive(true);
		_star1.gameObject.SetActive(true);
		_star3.text			= rank.star3.ToString();
		_star2.text			= rank.star2.ToString();
		_star1.text			= rank.star1.ToString();
		if(rank.gradeNo > 0) {
			Global.setClass(_grade, rank.gradeNo, rank.classNo);
		}
		else {
			Global.setClass(_grade, Global.userData.gradeNo, Global.userData.classNo);
		}
	}

	private	void OnClick() {
		if(userId == 0) {
			return;
		}
		RankPanel.instance.reqUserInfo(userId);
	}
}
