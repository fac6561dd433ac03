/*
 * Shows one classmate ranking row with its place, name and score.
 */
using UnityEngine;
using BookMsg;

public class PvpRankClassmateCell : MonoBehaviour
{
    UILabel labelRank;
    UILabel labelName;
    UILabel labelScore;
    UISprite spriteBg;

    ClassRankInfo data;
    void Awake()
    {
        labelRank = transform.Find("Rank").GetComponent<UILabel>();
        labelName = transform.Find("Name").GetComponent<UILabel>();
        labelScore = transform.Find("Score").GetComponent<UILabel>();
        spriteBg = transform.Find("Bg").GetComponent<UISprite>();
    }

    public void setRankData(int rank, string name, int score)
    {
        labelRank.text = "第" + rank+"名：";
        labelName.text = name;
        labelScore.text = score.ToString();
        // Ranks up to 2 use a frame named after their own number, and every higher rank shares the
        // rank 3 frame. For example, rank 5 uses "Pvp班级界面-排行第3底框".
        spriteBg.spriteName = rank <= 2 ? "Pvp班级界面-排行第" + rank + "底框" : "Pvp班级界面-排行第3底框";
    }
}
