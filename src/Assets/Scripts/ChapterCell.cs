/*
 * Shows up to five chapter slots, each with a lock state, up to three stars and a cooldown label,
 * and sends slot clicks to ChapterPanel. reset blanks all five slots; setChapterData fills one
 * slot and binds its click. refresh, which ChapterPanel calls every second, updates the cooldown
 * labels from ChapterData.cd. Clicking a locked chapter offers to jump to the nearest playable
 * earlier chapter instead.
 */
using UnityEngine;

/// <summary>
/// 关卡单元
/// </summary>
public class ChapterCell : MonoBehaviour
{
    public GameObject[] cell;
    public GameObject[] unlock;
    public GameObject[] locked;
    public GameObject[] star1;
    public GameObject[] star2;
    public GameObject[] star3;
    public UILabel[] cd;
    /// <summary>
    /// 本单元保存章节数
    /// </summary>
    public ChapterData[] chapterData = new ChapterData[5];

    public void reset()
    {
        for (int i = 0; i < 5; i++)
        {
            chapterData[i] = null;
            locked[i].SetActive(true);
            unlock[i].SetActive(false);
            cell[i].SetActive(false);
            cd[i].gameObject.SetActive(false);
        }
    }

    public void setChapterData(int index, ChapterData data)
    {
        chapterData[index] = data;
        // Stars are updated only for unlocked chapters; a locked slot keeps whatever star objects
        // it last showed.
        if (data.isLock)
        {
            locked[index].SetActive(true);
            unlock[index].SetActive(false);
        }
        else
        {
            locked[index].SetActive(false);
            unlock[index].SetActive(true);
            // Stars light up cumulatively: a star value of 2 shows star1 and star2.
            star1[index].SetActive(data.star > 0);
            star2[index].SetActive(data.star > 1);
            star3[index].SetActive(data.star > 2);
        }
        cell[index].SetActive(true);
        // The lambda captures index, so each slot reports its own position. Assigning onClick
        // replaces the handler left by an earlier call.
        UIEventListener.Get(cell[index]).onClick = delegate(GameObject go)
        {
            clkChapter(index);
        };
    }

    public void refresh()
    {
        for (int i = 0; i < 5; i++)
        {
            if (chapterData[i] != null && chapterData[i].cd > 0)
            {
                cd[i].gameObject.SetActive(true);
                cd[i].text = Global.formatTime(chapterData[i].cd) + "秒";
            }
            else
            {
                cd[i].gameObject.SetActive(false);
            }
        }
    }

    private void clkChapter(int index)
    {
        if (chapterData[index].isLock)
        {
            ConfirmPanel.instance.show("您还未解锁该关卡，需要先通关之前的关卡。是否直接进入之前的关卡进行闯关？", btnType: 2, btnCall: delegate()
            {
                ChapterPanel.instance.enterNearestChapter(chapterData[index].chapterID);
            });
        }
        else
        {
            ChapterPanel.instance.enterGame(chapterData[index]);
        }
    }
}
