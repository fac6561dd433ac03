/// <summary>
/// Per-session game state: the current book and chapter, exam settings, answer-time bounds and a
/// GameResult. reset clears all of it except answerTimeLower, answerTimeUpper and antiAddiction,
/// and GameResult.reset sets every result field to zero.
/// </summary>
public class GameData
{
    public BookData book;
    public ChapterData chapter;
    public int answerCount;
    public bool isExam;
    public int examID;
    public int examTime;
    public GameResult result = new GameResult();

    public int answerTimeLower;
    public int answerTimeUpper;
    public int antiAddiction;

    public int lastBookID;
    public int lastChapterID;

    public void reset()
    {
        book = null;
        chapter = null;
        answerCount = 0;
        isExam = false;
        examID = 0;
        examTime = 0;
        result.reset();
        lastBookID = 0;
        lastChapterID = 0;
    }
}

public class GameResult
{
    public int rightRemember;
    public int rightUnderstand;
    public bool win;
    public int answerTime;
    public float leftTime;

    public void reset()
    {
        rightRemember = 0;
        rightUnderstand = 0;
        win = false;
        answerTime = 0;
        leftTime = 0;
    }
}
