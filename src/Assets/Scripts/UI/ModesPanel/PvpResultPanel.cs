/*
 * Shows the end of a PvP match. showResult clears the room state, swaps Pvp11Panel for this panel,
 * fills the winner and loser from Global.roomData.member, and picks a draw, win, loss or watcher
 * layout. On a win or loss, the player's gold and PvP score in Global.userData are overwritten
 * from the result. The win and watcher layouts count the award up over two seconds. Both buttons
 * return to PvpMainPanel, and hiding resets the character for watchers before hiding it.
 */
using UnityEngine;
using System.Collections;
using BookMsg;
using System.Collections.Generic;

public class PvpResultPanel : MonoBehaviour
{
    /// <summary>
    /// Singleton set in Awake.
    /// </summary>
    public static PvpResultPanel instance;

    GameObject window;
    GameObject btnBack;
    UISprite spriteResult;
    GameObject goWinner;
    UISprite spriteWinnerHead;
    UILabel labelWinnerName;
    UILabel labelWinnerClass;
    GameObject goLoser;
    UISprite spriteLoserHead;
    UILabel labelLoserName;
    UILabel labelLoserClass;
    UILabel labelWinGold;
    UILabel labelNoGold;
    GameObject btnContinue;
    UILabel labelTime;        

    void Awake()
    {
        instance = this;

        window = transform.Find("Window").gameObject;
        btnBack = window.transform.Find("BackButton").gameObject;
        spriteResult = window.transform.Find("Result/Result").GetComponent<UISprite>();
        goWinner = window.transform.Find("Result/Winner/Winner").gameObject;
        spriteWinnerHead = window.transform.Find("Result/Winner/Head").GetComponent<UISprite>();
        labelWinnerName = window.transform.Find("Result/Winner/Name").GetComponent<UILabel>();
        labelWinnerClass = window.transform.Find("Result/Winner/Class").GetComponent<UILabel>();
        goLoser = window.transform.Find("Result/Loser/Loser").gameObject;
        spriteLoserHead = window.transform.Find("Result/Loser/Head").GetComponent<UISprite>();
        labelLoserName = window.transform.Find("Result/Loser/Name").GetComponent<UILabel>();
        labelLoserClass = window.transform.Find("Result/Loser/Class").GetComponent<UILabel>();
        labelWinGold = window.transform.Find("Result/Gold").GetComponent<UILabel>();
        labelNoGold = window.transform.Find("Result/NoGold").GetComponent<UILabel>();
        btnContinue = window.transform.Find("ContinueButton").gameObject;
        labelTime = window.transform.Find("Result/Time").GetComponent<UILabel>();
    }

    void Start()
    {
        UIEventListener.Get(btnBack).onClick = (go) =>
        {
            showPanel(false);
            PvpMainPanel.instance.showPanel(true);
        };

        UIEventListener.Get(btnContinue).onClick = (go) =>
        {
            showPanel(false);
            PvpMainPanel.instance.showPanel(true);
        };
    }

    /// <summary>
    /// Background music and the displayed character are both keyed by this object's name.
    /// </summary>
    public void showPanel(bool bShow)
    {
        window.SetActive(bShow);
        if (bShow)
        {
            Global.curPanel = gameObject;
            BgManager.instance.show(BgManager.BgTex.Pvp);
            SoundManager.instance.playBgm(this.name);

            CharacterManager.instance.show(name);
        }
        else
        {
            // Watchers get CharacterManager.reset() before the hide, since showResult dressed the
            // character in the winner's look.
            if (Global.roomData.isWatcher())
            {
                CharacterManager.instance.reset();
            }

            CharacterManager.instance.hide();
        }
    }

    public void showResult(RecMatchOver result)
    {
        // The room state is cleared before the panels swap.
        Global.roomData.state = RoomData.RoomState.None;
        Pvp11Panel.instance.showPanel(false);
        showPanel(true);

        RoomMemberInfo winner;
        // A draw has no winner or loser, so the room owner fills the winner slot and the
        // participant the loser slot; both badges are hidden further down.
        if (result.isDraw == 1)
        {
            winner = Global.roomData.member[Global.roomData.roomOwner];
        }
        else
        {
            winner = Global.roomData.member[result.winnerID];
        }

        Global.setHead(spriteWinnerHead, winner.clothID, winner.sex);
        labelWinnerName.text = winner.name;
        Global.setClass(labelWinnerClass, winner.gradeNo, winner.classNo);


        RoomMemberInfo loser;
        if (result.isDraw == 1)
        {
            loser = Global.roomData.member[Global.roomData.participant];
        }
        else
        {
            loser = Global.roomData.member[result.loserID];
        }

        Global.setHead(spriteLoserHead, loser.clothID, loser.sex);
        labelLoserName.text = loser.name;
        Global.setClass(labelLoserClass, loser.gradeNo, loser.classNo);

        labelTime.text = Global.getTimeStr(result.time);

        // Cases are checked in order: draw, this user as winner, this user as loser, then watcher.
        // A user who matches none keeps whatever the result widgets showed before.
        if (result.isDraw == 1)
        {
            spriteResult.spriteName = "平局彩带";
            goWinner.SetActive(false);
            goLoser.SetActive(false);
            labelWinGold.gameObject.SetActive(false);
            labelNoGold.gameObject.SetActive(true);
            labelNoGold.text = "此局为平局，没有对应收益！";
        }

        else if (Global.userData.userID == result.winnerID)
        {
            // Gold and score are replaced with the totals from the result, not added to.
            Global.userData.gold = (int)result.winnerGold;
            Global.userData.pvpScore = (int)result.winnerPvpScore;

            spriteResult.spriteName = "胜利彩带";
            goWinner.SetActive(true);
            goLoser.SetActive(true);
            labelWinGold.gameObject.SetActive(true);
            // Starts at 0, and increaseScore counts it up to the award.
            labelWinGold.text = "0";
            StartCoroutine(increaseScore(result.award));
            labelNoGold.gameObject.SetActive(false);
        }

        else if (Global.userData.userID == result.loserID)
        {
            Global.userData.gold = (int)result.loserGold;
            Global.userData.pvpScore = (int)result.loserPvpScore;

            spriteResult.spriteName = "失败彩带";
            goWinner.SetActive(true);
            goLoser.SetActive(true);
            labelWinGold.gameObject.SetActive(false);
            labelNoGold.gameObject.SetActive(true);
            labelNoGold.text = "不要气馁，请继续加油！";
        }

        else if (Global.roomData.isWatcher())
        {
            spriteResult.spriteName = "胜利彩带";
            goWinner.SetActive(true);
            goLoser.SetActive(true);
            labelWinGold.gameObject.SetActive(true);
            labelWinGold.text = "0";
            StartCoroutine(increaseScore(result.award));
            labelNoGold.gameObject.SetActive(false);
        }

        // Watchers see the winner's sex, clothes and pet on the displayed character.
        if (Global.roomData.isWatcher())
        {
            CharacterManager.instance.reset(winner.sex, (int)winner.clothID, (int)winner.petID);
        }
    }

    /// <summary>
    /// Rises linearly over 2 seconds: with a score of 100 the label shows 25 at 0.5 s and 50 at 1
    /// s. After the loop it is set to exactly score, because the truncated value can fall short.
    /// </summary>
    IEnumerator increaseScore(int score)
    {
        float beginTime = Time.time;
        while (Time.time - beginTime < 2)
        {
            labelWinGold.text = ((int)(score * (Time.time - beginTime) / 2)).ToString();
            yield return null;
        }
        labelWinGold.text = score.ToString();
    }
}
