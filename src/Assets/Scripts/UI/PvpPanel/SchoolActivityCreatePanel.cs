/*
 * Lets a user pick a book and create a school activity for it. When the panel is shown with an
 * empty list, it requests the school's activity books (13001) and lists them as selectable cells.
 * The category popup and the search box instead rebuild the list from the user's passed books.
 * Create then leads through two dialogs that require a positive participant count and a positive
 * device count, after which the request is sent with the selected book. A successful 13002 reply
 * stores the new activity ID, closes this panel and asks SchoolActivityPanel to load the activity.
 */
using UnityEngine;
using System.Collections.Generic;

public class SchoolActivityCreatePanel : MonoBehaviour
{
	public static SchoolActivityCreatePanel instance = null;//单例
	
	private GameObject window = null;//主面板

	private GameObject btnBack = null;
	public GameObject prefabBook = null;
	private UIGrid gridBook = null;
	private UIPopupList popClassify = null;
	private UIInput inputSearch = null;
	private UIButton btnCreate = null;

	private GameObject windowParticipant = null;
	private UIInput inputParticipant = null;
	private GameObject btnParticipant = null;
	private GameObject btnCancelParticipant = null;

	private GameObject windowDevice = null;
	private UIInput inputDevice = null;
	private GameObject btnDevice = null;
	private GameObject btnCancelDevice = null;

	/// <summary>
	/// Books currently listed; hiding the panel clears it, so the next showing requests the list
	/// again.
	/// </summary>
	private List<BookData> books = new List<BookData>();
	/// <summary>
	/// Currently selected cell; create is enabled only while one is set.
	/// </summary>
	private PvpBookCell selCell = null;
	/// <summary>
	/// Counts typed into the two dialogs; reset to 0 on cancel and on each showing.
	/// </summary>
	private int participantNum = 0;
	private int deviceNum = 0;

	//初始化
	private void Awake()
	{
		instance = this;

		window = transform.Find( "Window" ).gameObject;
		btnBack = window.transform.Find( "BackButton" ).gameObject;
		gridBook = window.transform.Find( "ScrollView/Grid" ).GetComponent<UIGrid>();
		popClassify = window.transform.Find( "Classify" ).GetComponent<UIPopupList>();
		inputSearch = window.transform.Find( "Search/Input" ).GetComponent<UIInput>();
		btnCreate = window.transform.Find( "ConfirmButton" ).GetComponent<UIButton>();

		windowParticipant = transform.Find( "ParticipantNumWindow" ).gameObject;
		inputParticipant = windowParticipant.transform.Find( "Input" ).GetComponent<UIInput>();
		btnParticipant = windowParticipant.transform.Find( "ConfirmButton" ).gameObject;
		btnCancelParticipant = windowParticipant.transform.Find( "CancelButton" ).gameObject;

		windowDevice = transform.Find( "DeviceNumWindow" ).gameObject;
		inputDevice = windowDevice.transform.Find( "Input" ).GetComponent<UIInput>();
		btnDevice = windowDevice.transform.Find( "ConfirmButton" ).gameObject;
		btnCancelDevice = windowDevice.transform.Find( "CancelButton" ).gameObject;
	}

	// Use this for initialization
	void Start()
	{
		UIEventListener.Get( btnBack ).onClick = delegate( GameObject go )
		{
			showPanel( false );
			PvpMainPanel.instance.showPanel( true );
		};

		EventDelegate.Add( popClassify.onChange, onPopChange );
		EventDelegate.Add( inputSearch.onChange, onSearchChange );
		UIEventListener.Get( btnCreate.gameObject ).onClick = delegate( GameObject go )
		{
			windowParticipant.SetActive( true );
		};

		UIEventListener.Get( btnParticipant ).onClick = delegate( GameObject go )
		{
			// TryParse sets participantNum to 0 when it fails. Non-numeric input shows one error
			// and a number of 0 or less shows another; only a positive count opens the device
			// dialog.
			if( int.TryParse( inputParticipant.value, out participantNum ) )
			{
				if( participantNum <= 0 )
				{
					ConfirmPanel.instance.show( "参赛人数必须大于0", 1 );
				}
				else
				{
					windowParticipant.SetActive( false );
					windowDevice.SetActive( true );
				}
			}
			else
			{
				ConfirmPanel.instance.show( "请输入正确的数字", 1 );
			}
		};

		UIEventListener.Get( btnCancelParticipant ).onClick = delegate( GameObject go )
		{
			participantNum = 0;
			windowParticipant.SetActive( false );
		};

		UIEventListener.Get( btnDevice ).onClick = delegate( GameObject go )
		{
			// Same checks for the device count; a valid value closes the dialog and sends the
			// create request straight away.
			if( int.TryParse( inputDevice.value, out deviceNum ) )
			{
				if( deviceNum <= 0 )
				{
					ConfirmPanel.instance.show( "设备数必须大于0", 1 );
				}
				else
				{
					windowDevice.SetActive( false );
					reqCreateSchoolActivity();
				}
			}
			else
			{
				ConfirmPanel.instance.show( "请输入正确的数字", 1 );
			}
		};
		
		UIEventListener.Get( btnCancelDevice ).onClick = delegate( GameObject go )
		{
			deviceNum = 0;
			windowDevice.SetActive( false );
		};

		MessageManager.register( 13001, recSchoolActivityBooks );
		MessageManager.register( 13002, recSchoolActivityCreate );
	}

	//显示面板
	public void showPanel( bool bShow )
	{
		window.SetActive( bShow );

		if( bShow )
		{
			Global.curPanel = gameObject;

			BgManager.instance.show( BgManager.BgTex.Book );

			// Both dialogs are closed and both counts reset, so an earlier unfinished creation
			// does not carry over.
			windowParticipant.SetActive( false );
			windowDevice.SetActive( false );
			participantNum = 0;
			deviceNum = 0;

			// The fetch runs only when the list is empty; because hiding clears it, each fresh
			// showing fetches again.
			if( books.Count == 0 )
			{
				reqSchoolActivityBooks();
			}
		}
		else
		{
			books.Clear();
		}
	}

	//刷新关卡
	private void refreshBook()
	{
		// Old cells are destroyed and one new cell per book is added under the grid; repositionNow
		// asks UIGrid to lay out its children again.
		List<Transform> cellList = gridBook.GetChildList();
		
		foreach( Transform trans in cellList )
		{
			Destroy( trans.gameObject );
		}
		
		GameObject go = null;
		PvpBookCell cell = null;
		
		for( int i = 0; i < books.Count; i++ )
		{
			go = NGUITools.AddChild( gridBook.gameObject, prefabBook );
			cell = go.GetComponent<PvpBookCell>();
			// Each cell receives selBook, so it can report a click back to this panel.
			cell.setBook( books[i], selBook );
		}
		
		gridBook.repositionNow = true;
	}
	
	//选中书目
	public void selBook( PvpBookCell cell )
	{
		// Only one cell stays highlighted: the previous one is unhighlighted before the new one is
		// marked.
		if( selCell != null )
		{
			selCell.selBook( false );
		}
		
		selCell = cell;
		selCell.selBook( true );
		btnCreate.isEnabled = true;
	}
	
	//取消选中书目
	private void cancelSelBook()
	{
		if( selCell != null )
		{
			selCell.selBook( false );
		}
		
		selCell = null;
		btnCreate.isEnabled = false;
	}
	
	//针对分类选项过滤
	private void onPopChange()
	{
		// The search text is cleared so that the category filter works on the full passed-book
		// list.
		inputSearch.value = string.Empty;
		books.Clear();
		
		for( int i = 0; i < Global.userData.passBooks.Count; i++ )
		{
			// Passed books missing from local data are skipped. The popup value is compared with
			// fixed category labels that map to book.type 1 to 6; the "all" label admits every
			// book, and any other value admits none.
			BookData book = DataManager.instance.getBookData( (int)Global.userData.passBooks[i] );
			if( book == null )
			{
				continue;
			}
			
			//按照分类过滤
			if( ( popClassify.value == "全    部" ) ||
			   ( ( popClassify.value == "童    话" ) && ( book.type == 1 ) ) ||
			   ( ( popClassify.value == "寓    言" ) && ( book.type == 2 ) ) ||
			   ( ( popClassify.value == "故    事" ) && ( book.type == 3 ) ) ||
			   ( ( popClassify.value == "诗    歌" ) && ( book.type == 4 ) ) ||
			   ( ( popClassify.value == "文    学" ) && ( book.type == 5 ) ) ||
			   ( ( popClassify.value == "科    普" ) && ( book.type == 6 ) ) )
			{
				books.Add( book );
			}
		}
		
		refreshBook();
		// The list was rebuilt, so any earlier selection is dropped and create is disabled.
		cancelSelBook();
	}
	
	//针对搜索过滤
	private void onSearchChange()
	{
		books.Clear();
		
		for( int i = 0; i < Global.userData.passBooks.Count; i++ )
		{
			BookData book = DataManager.instance.getBookData( (int)Global.userData.passBooks[i] );
			if( book == null )
			{
				continue;
			}
			
			// An empty search keeps every passed book; otherwise the name must contain the text as
			// a case-sensitive substring.
			if( ( inputSearch.value.Length == 0 ) || ( book.bookName.Contains( inputSearch.value ) ) )
			{
				books.Add( book );
			}
		}
		
		refreshBook();
		cancelSelBook();
	}

	//请求学校活动书目
	private void reqSchoolActivityBooks()
	{
		BookMsg.ReqSchoolActivityBooks msg = new BookMsg.ReqSchoolActivityBooks();
		
		msg.userID = (uint)Global.userData.userID;
		msg.schoolID = (uint)Global.userData.schoolID;
		
		NetManager.instance.sendMessage( msg, SEVER_TYPE.GAME_SERVER );
	}
	
	//收到学校活动书目
	private void recSchoolActivityBooks( int id, byte[] data )
	{
		BookMsg.RecSchoolActivityBooks msg = new BookMsg.RecSchoolActivityBooks( data );

		// Received IDs are looked up in local data and appended to whatever books already holds.
		for( int i = 0; i < msg.listBooks.Count; i++ )
		{
			BookData book = DataManager.instance.getBookData( (int)msg.listBooks[i] );
			books.Add( book );
		}

		refreshBook();
		cancelSelBook();
	}

	//请求创建学校活动
	private void reqCreateSchoolActivity()
	{
		// Nothing is sent unless a book is selected.
		if( selCell == null )
		{
			return;
		}

		BookMsg.ReqSchoolActivityCreate msg = new BookMsg.ReqSchoolActivityCreate();

		msg.userID = (uint)Global.userData.userID;
		msg.bookID = (uint)selCell.bookID;
		msg.participantNum = (ushort)participantNum;
		msg.deviceNum = (ushort)deviceNum;

		NetManager.instance.sendMessage( msg, SEVER_TYPE.GAME_SERVER );
	}

	//收到创建学校活动
	private void recSchoolActivityCreate( int id, byte[] data )
	{
		BookMsg.RecSchoolActivityCreate msg = new BookMsg.RecSchoolActivityCreate( data );

		// Result 1 means success. The new ID is stored before reqSchoolActivityInfo runs, because
		// that request reads it from Global.schoolActivityData.
		if( msg.result == 1 )
		{
			Global.schoolActivityData.schoolActivityID = msg.schoolActivityID;
			showPanel( false );
			SchoolActivityPanel.instance.reqSchoolActivityInfo();
		}
		else
		{
			ConfirmPanel.instance.show( "创建活动失败", 1 );
		}
	}
}
