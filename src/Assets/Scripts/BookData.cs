/*
 * Plain data for a book, its chapters and their questions. getStar adds up the stars of every
 * chapter in the list, and ChapterData.clear wipes the player's progress on one chapter.
 */
using System.Collections.Generic;

public class BookData
{
    public int bookID;
    public string bookName = string.Empty;
    public string author = string.Empty;
    public string[] questionMaker;
    public string desc = string.Empty;
    public int type;
    public string updateTime = string.Empty;
    public List<ChapterData> chapterData = new List<ChapterData>();

    public int getStar()
    {
        int star = 0;
        foreach (ChapterData chapter in chapterData)
        {
            star += chapter.star;
        }
        return star;
    }
}

public class ChapterData
{
    public int chapterID;
    public string chapterName = string.Empty;
    public bool isLock = true;
    public int star;
    public int cd;
    public List<QuestionData> questionData = new List<QuestionData>();

    //清除玩家相关的数据
    public void clear()
    {
        star = 0;
        cd = 0;
        // After a clear only chapter 1 stays open, and every other chapterID is locked again.
        isLock = chapterID != 1;
    }
}

public class QuestionData
{
    public int questionID;
    public int chapterID;
    public int bookID;
    public int classify;        //0 记忆 1 理解
    public int type;            //1 填空 2 选择 5 连线
    public bool isNeedOrder;
    public string question = string.Empty;
    /// <summary>
    /// Counts from 1 into answer, so 3 means answer[2], as Choice reads it.
    /// </summary>
    public int rightAnswer;
    /// <summary>
    /// These are four option slots, and Choice hides any slot whose text is empty.
    /// </summary>
    public string[] answer = new string[4];
    public string picture = string.Empty;
    public int answerPage;
    public bool isExpOnly;
}
