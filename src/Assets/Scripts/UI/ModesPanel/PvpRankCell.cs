/*
 * Displays one player row of the PvP ranking, filled in by PvpMainPanel through setPvpData;
 * clicking the row asks PvpMainPanel for that player's details.
 */
using UnityEngine;
using BookMsg;

public class PvpRankCell : MonoBehaviour
{
    UISprite spriteBg;
    GameObject pvpWindow;
    UISprite pvpHead;
    UILabel pvpName;
    UILabel pvpClass;
    UILabel pvpScore;
    UILabel pvpTitle;

    BookMsg.PlayerInfo infoContribution;
    BookMsg.ClassRankInfo infoClass;
    BookMsg.PlayerInfo infoPvp;
    void Awake()
    {
        spriteBg = transform.Find("Bg").GetComponent<UISprite>();
        pvpWindow = transform.Find("Pvp").gameObject;
        pvpHead = transform.Find("Pvp/Head").GetComponent<UISprite>();
        pvpName = transform.Find("Pvp/Name").GetComponent<UILabel>();
        pvpClass = transform.Find("Pvp/Class").GetComponent<UILabel>();
        pvpScore = transform.Find("Pvp/Score").GetComponent<UILabel>();
        pvpTitle = transform.Find("Pvp/Score/Title").GetComponent<UILabel>();
    }

    /// <summary>
    /// Rank 1 gets one background and every other rank gets the other. Rank 0, the default used for
    /// the player's own row, gets the first title and every other rank the second.
    /// </summary>
    public void setPvpData(BookMsg.PlayerInfo info, int rank = 0)
    {
        infoPvp = info;
        pvpWindow.SetActive(true);
        Global.setHead(pvpHead, info.clothID, info.sex);
        pvpName.text = info.name;
        Global.setClass(pvpClass, info.gradeNo, info.classNo);
        spriteBg.spriteName = (rank == 1) ? "榜单第1" : "榜单第2";
        pvpScore.text = info.pvpScore.ToString();
        pvpTitle.text = (rank == 0) ? "上周冠军" : "贡献得分";
    }

    void OnClick()
    {
        // A row that was never filled has no infoPvp, so clicking it sends nothing.
        if (infoPvp != null)
        {
            PvpMainPanel.instance.reqPvpInfo(infoPvp.userID);
        }
    }
}
