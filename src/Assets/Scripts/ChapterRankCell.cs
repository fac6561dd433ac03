/*
 * Fills one ranking row. The child widgets are found on the first call; a null rank leaves the row
 * unchanged.
 */
using UnityEngine;

public class ChapterRankCell : MonoBehaviour
{
    UISprite _bg;
    UILabel _rank;
    UILabel _name;
    UISprite _star;

    public void setRankData(BookMsg.RankInfo rank)
    {
        if (_bg == null)
        {
            _bg = transform.Find("Bg").GetComponent<UISprite>();
            _rank = transform.Find("Rank").GetComponent<UILabel>();
            _name = transform.Find("Name").GetComponent<UILabel>();
            _star = transform.Find("Star").GetComponent<UISprite>();
        }
        if (rank == null)
        {
            return;
        }
        // Ranks 1 to 3 use background "1"; all other ranks use "4".
        _bg.spriteName = rank.rank <= 3 ? "1" : "4";
        _rank.gameObject.SetActive(true);
        _rank.text = rank.rank.ToString();
        _name.text = rank.name;
        gameObject.SetActive(true);
        // Uses the sprite for the first non-zero field, checked as star1, star2, star3. If all
        // three are zero, the row is hidden even though it was just activated.
        if (rank.star1 > 0)
        {
            _star.spriteName = "一星";
        }
        else if (rank.star2 > 0)
        {
            _star.spriteName = "二星";
        }
        else if (rank.star3 > 0)
        {
            _star.spriteName = "三星";
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
