/*
 * Holds the game's static tables and the per-book quiz content, parsed from XML and exposed
 * through a scene-wide singleton. Items and titles are read from bundled resources in Awake, and
 * word characters are read on first use. Book headers and chapter questions come in as XML text:
 * loadBook must have created a book before loadQuestion fills its chapters. The getters then look
 * entries up by key or by linear scan and return null when nothing matches.
 */
using UnityEngine;
using System.Xml;
using System;
using System.Collections.Generic;


public class DataManager : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so it is only usable by scripts that run after this component has awoken.
    /// </summary>
    public static DataManager instance;
    /// <summary>
    /// Guards only the find-or-create step in loadBook, so two loads of the same book ID share one
    /// BookData.
    /// </summary>
    private object locker = new System.Object();
    private static Dictionary<String, int> fq;

    public Dictionary<int, BookData> bookData = new Dictionary<int, BookData>();
    public Dictionary<int, ItemData> itemData = new Dictionary<int, ItemData>();
    public List<TitleData> titleData = new List<TitleData>();

    /// <summary>
    /// Filled lazily by _loadWord on the first getRandomWord call; each entry is one character.
    /// </summary>
    [HideInInspector]
    public List<char> wordData = new List<char>();

    void Awake() {
        instance = this;

        // Items and titles are loaded eagerly; the word list is deferred until a random word is
        // requested.
        _loadItem();
        _loadTitle();
    }

	public BookData getBookData(int bookID) {
        if (bookData.ContainsKey(bookID)) {
            return bookData[bookID];
        }
        return null;
	}

    /// <summary>
    /// Scans every chapter of the book in order and returns the first question with the ID, or null
    /// when the book or question is absent; it only finds questions after loadQuestion has run for
    /// that book.
    /// </summary>
    public QuestionData getQuestionData(int bookID, int questionID) {
        BookData book = getBookData(bookID);
        if (book == null) {
            return null;
        }
        foreach(ChapterData chapter in book.chapterData) {
            foreach(QuestionData question in chapter.questionData) {
                if (question.questionID == questionID) {
                    return question;
                }
            }
        }

        return null;
    }
	
    /// <summary>
    /// Loads the word list on first use. If the resource holds no tables, Range(0, 0) returns 0 and
    /// indexing the empty list throws.
    /// </summary>
    public char getRandomWord() {
        if (wordData.Count == 0) {
            _loadWord();
        }
        return wordData[UnityEngine.Random.Range(0, wordData.Count)];
    }

    public ItemData getItemData(int itemID) {
        if (itemData.ContainsKey(itemID)) {
            return itemData[itemID];
        }
        return null;
    }

    public TitleData getTitleByID(int titleID) {
        for (int i = 0; i < titleData.Count; ++i) {
            if (titleID == titleData[i].titleID) {
                return titleData[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Walks titles from the start and keeps the last one whose need_star is at most star, stopping
    /// at the first that needs more. With stars 0, 10, 30, a star of 15 yields the 10 entry, and a
    /// negative star yields null. The result is the highest reached title only while titleData is
    /// in ascending star order, the order of the title resource.
    /// </summary>
    public TitleData getTitleData(int star) {
        TitleData result = null;
        for (int i = 0; i < titleData.Count; ++i) {
            if (star >= titleData[i].star) {
                result = titleData[i];
            }
            else {
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Each table row creates or updates one book header; chapters and questions are untouched, so
    /// reloading headers keeps any loaded questions.
    /// </summary>
    public void loadBook(string text) {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(text);

        XmlNode result = xmlDoc.SelectSingleNode("database");
        XmlNodeList nodeList = result.SelectNodes("table");
        foreach (XmlNode node in nodeList) {
            int bookID = int.Parse(node.SelectSingleNode("id").InnerText);
            BookData book;
            lock (locker) {
                // An existing entry is reused rather than replaced, so references already held by
                // callers see the updated fields.
                if (!bookData.ContainsKey(bookID)) {
                    book = new BookData();
                    bookData.Add(bookID, book);
                }
                book = bookData[bookID];
            }

            book.bookID = bookID;
            book.bookName = node.SelectSingleNode("bookname").InnerText;
            book.author = node.SelectSingleNode("author").InnerText;
            // inputoper and booktype are optional; when absent, the previous or default values
            // stay. The other fields are required, and a missing node throws a
            // NullReferenceException.
            if (node.SelectSingleNode("inputoper") != null)
                book.questionMaker = node.SelectSingleNode("inputoper").InnerText.Split(',');
            book.desc = node.SelectSingleNode("booknote").InnerText;
            if (node.SelectSingleNode("booktype") != null)
                book.type = int.Parse(node.SelectSingleNode("booktype").InnerText);
        }
    }

    /// <summary>
    /// Rebuilds the chapters of one book from question rows and returns the picture names they
    /// reference, or null when there are no rows. The book ID is taken from the first row, and it
    /// must already exist in bookData from loadBook, otherwise the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    public List<string> loadQuestion(string text) {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(text);

        XmlNode result = xmlDoc.SelectSingleNode("database");
        XmlNodeList nodeList = result.SelectNodes("table");

        if (nodeList.Count == 0) {
            DebugManager.instance.addError("loadQuestion empty: " + text, true);
            return null;
        }
            
        List<string> listTexture = new List<string>();


        int bookID = int.Parse(nodeList[0].SelectSingleNode("bookid").InnerText);
        BookData book = bookData[bookID];
        book.chapterData.Clear();

        foreach (XmlNode node in nodeList) {
            int chapterID = int.Parse(node.SelectSingleNode("bookguanid").InnerText);
            // Chapter IDs are 1-based. Missing chapters are created up to the row's ID, so a first
            // row in chapter 3 creates chapters 1, 2 and 3. Only chapter 1 is explicitly unlocked
            // here.
            while (book.chapterData.Count < chapterID) {
                ChapterData chapter = new ChapterData();
                chapter.chapterID = book.chapterData.Count + 1;
                // Global.mapNumber must have an entry for every chapter number that appears.
                chapter.chapterName = "第" + Global.mapNumber[chapter.chapterID] + "章";
                if (chapter.chapterID == 1) {
                    chapter.isLock = false;
                }
                book.chapterData.Add(chapter);
            }

            List<QuestionData> list = book.chapterData[chapterID - 1].questionData;

            QuestionData data = new QuestionData();
            data.chapterID = chapterID;
            data.bookID = int.Parse(node.SelectSingleNode("bookid").InnerText);
            data.questionID = int.Parse(node.SelectSingleNode("id").InnerText);
            data.classify = int.Parse(node.SelectSingleNode("isexp").InnerText);
            data.type = int.Parse(node.SelectSingleNode("type").InnerText);
            data.isNeedOrder = node.SelectSingleNode("isneedorder").InnerText == "1";
            data.question = node.SelectSingleNode("question").InnerText;
            // rightanswer, page and exponly may be empty; then the QuestionData defaults are kept
            // instead of being parsed.
            if (node.SelectSingleNode("rightanswer").InnerText.Length > 0) {
                data.rightAnswer = int.Parse(node.SelectSingleNode("rightanswer").InnerText);
            }
            data.answer[0] = node.SelectSingleNode("answer1").InnerText;
            data.answer[1] = node.SelectSingleNode("answer2").InnerText;
            data.answer[2] = node.SelectSingleNode("answer3").InnerText;
            data.answer[3] = node.SelectSingleNode("answer4").InnerText;
            data.picture = node.SelectSingleNode("picname").InnerText;
            if (node.SelectSingleNode("page").InnerText.Length > 0) {
                data.answerPage = int.Parse(node.SelectSingleNode("page").InnerText);
            }
            if (node.SelectSingleNode("exponly").InnerText.Length > 0) {
                data.isExpOnly = node.SelectSingleNode("exponly").InnerText == "1";
            }

            list.Add(data);

            // Empty names and the literal markers NULL and 0 mean no picture, so only real names
            // are returned for loading.
            if (data.picture.Length > 0 && data.picture != "NULL" && data.picture != "0") {
                listTexture.Add(data.picture);
            }
        }

        return listTexture;
    }

    /// <summary>
    /// Each table row holds child elements told apart by their name attribute; unknown names are
    /// ignored. Add throws if two rows share an item ID.
    /// </summary>
    void _loadItem() {
        TextAsset _txt = Resources.Load("item") as TextAsset;
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(_txt.text);
        XmlNode result = xmlDoc.SelectSingleNode("pma_xml_export");
        XmlNode xmlns = result.SelectSingleNode("database");

        XmlNodeList nodeList = xmlns.SelectNodes("table");
        foreach (XmlNode node in nodeList) {
            ItemData data = new ItemData();
            foreach (XmlElement element in node.ChildNodes) {
                switch (element.GetAttribute("name")) {
                    case "id":
                        data.itemID = int.Parse(element.InnerText);
                        break;
                    case "itemName":
                        data.name = element.InnerText;
                        break;
                    case "itemIconNum":
                        data.icon = element.InnerText;
                        break;
                    case "itemTypeId":
                        data.type = int.Parse(element.InnerText);
                        break;
                    case "itemDesc":
                        data.desc = element.InnerText;
                        break;
                    case "itemLimit":
                        data.max = int.Parse(element.InnerText);
                        break;
                    case "itemSellMoney":
                        data.price = int.Parse(element.InnerText);
                        break;
                    case "needTitleId":
                        data.title = int.Parse(element.InnerText);
                        break;
                }
            }
            itemData.Add(data.itemID, data);
        }
    }

    /// <summary>
    /// Titles are appended in file order, which getTitleData relies on for its ascending star scan.
    /// </summary>
    void _loadTitle() {
        TextAsset _txt = Resources.Load("title") as TextAsset;
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(_txt.text);
        XmlNode result = xmlDoc.SelectSingleNode("pma_xml_export");
        XmlNode xmlns = result.SelectSingleNode("database");

        XmlNodeList nodeList = xmlns.SelectNodes("table");
        foreach (XmlNode node in nodeList) {
            TitleData data = new TitleData();
            foreach (XmlElement element in node.ChildNodes) {
                switch (element.GetAttribute("name")) {
                    case "id":
                        data.titleID = int.Parse(element.InnerText);
                        break;
                    case "title_name":
                        data.name = element.InnerText;
                        break;
                    case "need_star":
                        data.star = int.Parse(element.InnerText);
                        break;
                }

            }
            titleData.Add(data);
        }
    }

    /// <summary>
    /// Keeps only the first character of each row's text; an empty row throws
    /// IndexOutOfRangeException.
    /// </summary>
    public void _loadWord () {
        TextAsset _txt = Resources.Load("word") as TextAsset;
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(_txt.text);
        XmlNode result = xmlDoc.SelectSingleNode("pma_xml_export");
        XmlNode xmlns = result.SelectSingleNode("database");

        XmlNodeList nodeList = xmlns.SelectNodes("table");
        foreach (XmlNode node in nodeList) {
            wordData.Add(node.InnerText.ToCharArray()[0]);
        }
    }
}
