/*
 * Drives the waiting room of a two-player PVP match: a room owner, one participant slot and up to
 * ten listed watchers. All room state lives in Global.roomData. recRoomInfo rebuilds it from a
 * full snapshot (11300), and recRoomJoin, recQuitRoom and recDisbandRoom update it from later
 * server messages (11310, 11311, 11312). Every change ends in refresh, which redraws the slots
 * from that shared state. Only the owner sees the start button; pressing it requests a match, and
 * the 11320 reply hands the room ID to Pvp11Panel.
 */
using UnityEngine;

public class PvpRoomPanel : MonoBehaviour
{
	public static PvpRoomPanel instance = null;//单例

	private GameObject window = null;//主面板

	private GameObject btnBack = null;

	private UILabel labelRoomID = null;//房间ID
	private UILabel labelBookName = null;//书名
	private UIButton btnStart = null;
	private UISprite spriteHead1 = null;//编程者头像
	private UILabel labelName1 = null;//编程者名字
	private UILabel labelClass1 = null;//编程者班级
	private UISprite spriteHead2 = null;//举手者头像
	private UILabel labelName2 = null;//举手者名字
	private UILabel labelClass2 = null;//举手者班级
	private UILabel labelWaiting = null;//等待文字
	private GameObject goWatch = null;//观战父物体
	/// <summary>
	/// Filled by refresh, which writes at most ten names, so the array needs as many entries as
	/// watchers shown, up to ten.
	/// </summary>
	public UILabel[] labelWatch = null;//观战者列表

	//初始化
	private void Awake()
	{
		instance = this;

		window = transform.Find( "Window" ).gameObject;

		btnBack = window.transform.Find( "BackButton" ).gameObject;

		labelRoomID = window.transform.Find( "Info/Room" ).GetComponent<UILabel>();
		labelBookName = window.transform.Find( "Info/Bookname" ).GetComponent<UILabel>();
		btnStart = window.transform.Find( "StartButton" ).GetComponent<UIButton>();

		spriteHead1 = window.transform.Find( "Member/Slot0/Head" ).GetComponent<UISprite>();
		labelName1 = window.transform.Find( "Member/Slot0/Name" ).GetComponent<UILabel>();
		labelClass1 = window.transform.Find( "Member/Slot0/Class" ).GetComponent<UILabel>();

		spriteHead2 = window.transform.Find( "Member/Slot1/Head" ).GetComponent<UISprite>();
		labelName2 = window.transform.Find( "Member/Slot1/Name" ).GetComponent<UILabel>();
		labelClass2 = window.transform.Find( "Member/Slot1/Class" ).GetComponent<UILabel>();
		labelWaiting = window.transform.Find( "Member/Slot1/Waiting" ).GetComponent<UILabel>();

		goWatch = window.transform.Find( "Watcher" ).gameObject;
	}

	// Use this for initialization
	void Start()
	{					
		UIEventListener.Get( btnBack ).onClick = clkBack;
		UIEventListener.Get( btnStart.gameObject ).onClick = clkStart;
		
		//注册消息
		MessageManager.register( 11300, recRoomInfo );
		MessageManager.register( 11310, recRoomJoin );
		MessageManager.register( 11311, recQuitRoom );
		MessageManager.register( 11312, recDisbandRoom );
		MessageManager.register( 11320, recBeginMatch );
	}

	//显示面板
	public void showPanel( bool bShow )
	{
		window.SetActive( bShow );

		if( bShow )
		{
			Global.curPanel = gameObject;

			BgManager.instance.show( BgManager.BgTex.Pvp );

			// Showing marks the room as Waiting and hiding resets it to None, so hiding the panel
			// also ends the room state locally.
			Global.roomData.state = RoomData.RoomState.Waiting;
		}
		else
		{
			Global.roomData.state = RoomData.RoomState.None;
		}
	}

	//请求房间信息
	public void reqRoomInfo( uint roomID )
	{
		BookMsg.ReqRoomInfo msg = new BookMsg.ReqRoomInfo();
		
		msg.userID = (uint)Global.userData.userID;
		msg.roomID = roomID;

		NetManager.instance.sendMessage( msg, SEVER_TYPE.GAME_SERVER );
	}

	//收到房间信息
	private void recRoomInfo( int id, byte[] data )
	{
		BookMsg.RecRoomInfo msg = new BookMsg.RecRoomInfo( data );

		Global.roomData.reset();
		Global.roomData.roomID = msg.roomID;
		Global.roomData.bookID = msg.bookID;

		foreach( BookMsg.RoomMemberInfo member in msg.listMember )
		{
			// Members are keyed by user ID, so a repeated ID overwrites the earlier entry. Type 0
			// is the owner, 1 the participant and 2 a watcher. The local player's own type is also
			// kept for later owner checks.
			Global.roomData.member[member.userID] = member;

			if( member.userID == Global.userData.userID )
			{
				Global.roomData.memberType = (BookMsg.RoomMemberType)member.memberType;
			}

			if( member.memberType == 0 )
			{
				Global.roomData.roomOwner = member.userID;
			}
			else if( member.memberType == 1 )
			{
				Global.roomData.participant = member.userID;
			}
			else if( member.memberType == 2 )
			{
				Global.roomData.watcher.Add( member.userID );
			}
		}

		Global.roomData.state = RoomData.RoomState.Waiting;

		labelRoomID.text = Global.roomData.roomID.ToString();
		refresh();

		// The face panel is hidden before this one is shown; showPanel(true) sets the state to
		// Waiting again.
		PvpFacePanel.instance.showPanel( false );
		showPanel( true );

		BookData book = DataManager.instance.getBookData( (int)msg.bookID );
		
		// If the book is not in local data yet, a message is shown while it downloads, and the
		// name label is filled in the completion callback. Until then, the label keeps its
		// previous text.
		if( book == null )
		{
			ConfirmPanel.instance.show( "正在下载书目。。。", 0, null );
			BookManager.instance.downloadBooks( new System.Collections.Generic.List<int>() { (int)msg.bookID }, delegate()
			{
				ConfirmPanel.instance.hide( false );

				book = DataManager.instance.getBookData( (int)msg.bookID );
				labelBookName.text = book.bookName;
			} );
		}
		else
		{
			labelBookName.text = book.bookName;
		}
	}

	//刷新
	private void refresh()
	{
		// The owner entry is read without a check, so it must already be present in member, as
		// recRoomInfo ensures.
		BookMsg.RoomMemberInfo roomOwner = Global.roomData.member[Global.roomData.roomOwner];

		Global.setHead( spriteHead1, roomOwner.clothID, roomOwner.sex );
		labelName1.text = roomOwner.name;
		Global.setClass( labelClass1, roomOwner.gradeNo, roomOwner.classNo );

		// Participant ID 0 means the second slot is empty. Its head, name and class are hidden,
		// and the waiting label is shown instead.
		if( Global.roomData.participant != 0 )
		{
			BookMsg.RoomMemberInfo participant = Global.roomData.member[Global.roomData.participant];
			
			Global.setHead( spriteHead2, participant.clothID, participant.sex );
			labelName2.text = participant.name;
			Global.setClass( labelClass2, participant.gradeNo, participant.classNo );

			spriteHead2.gameObject.SetActive( true );
			labelName2.gameObject.SetActive( true );
			labelClass2.gameObject.SetActive( true );
			labelWaiting.gameObject.SetActive( false );
		}
		else
		{
			spriteHead2.gameObject.SetActive( false );
			labelName2.gameObject.SetActive( false );
			labelClass2.gameObject.SetActive( false );
			labelWaiting.gameObject.SetActive( true );
		}

		goWatch.SetActive( Global.roomData.watcher.Count > 0 );

		// All watcher labels are cleared and hidden first, so labels for watchers who have left do
		// not linger.
		foreach( UILabel label in labelWatch )
		{
			label.text = string.Empty;
			label.gameObject.SetActive( false );
		}

		for( int i = 0; i < Global.roomData.watcher.Count; i++ )
		{
			// Only the first ten watchers get a label; with 12 watchers, indices 10 and 11 are
			// skipped.
			if( i == 10 )
			{
				break;
			}

			labelWatch[i].text = Global.roomData.member[Global.roomData.watcher[i]].name;
			labelWatch[i].gameObject.SetActive( true );
		}

		// Non-owners never see the start button; the owner sees it disabled until a participant
		// has joined.
		if( Global.roomData.isRoomOwner() )
		{
			btnStart.gameObject.SetActive( true );
			btnStart.isEnabled = Global.roomData.participant != 0;
		}
		else
		{		
			btnStart.gameObject.SetActive( false );
		}
	}

	//收到有人进入房间
	private void recRoomJoin( int id, byte[] data )
	{
		BookMsg.RecRoomJoin msg = new BookMsg.RecRoomJoin( data );

		// A joiner of type 1 takes the participant slot and type 2 is appended to watchers. Any
		// other type is still stored in member but placed in no slot.
		if( msg.member.memberType == 1 )
		{
			Global.roomData.participant = msg.member.userID;
		}
		else if( msg.member.memberType == 2 )
		{
			Global.roomData.watcher.Add( msg.member.userID );
		}

		Global.roomData.member[msg.member.userID] = msg.member;

		refresh();
	}

	//开始对战
	private void clkStart( GameObject go )
	{
		BookMsg.ReqBeginMatch msg = new BookMsg.ReqBeginMatch();
		
		msg.userID = (uint)Global.userData.userID;
		msg.roomID = Global.roomData.roomID;

		NetManager.instance.sendMessage( msg, SEVER_TYPE.GAME_SERVER );
	}

	//收到开始对战
	private void recBeginMatch( int id, byte[] data )
	{
		// The reply body is not read; the match starts with the room ID already held locally.
		Pvp11Panel.instance.begin( Global.roomData.roomID );
	}

	//点击返回
	private void clkBack( GameObject go )
	{
		// An owner leaving disbands the whole room. Anyone else asks to quit with action 1, naming
		// themselves as the member; recQuitRoom treats that code as a voluntary exit.
		if( Global.roomData.isRoomOwner() )
		{
			BookMsg.ReqDisbandRoom msg = new BookMsg.ReqDisbandRoom();
			
			msg.userID = (uint)Global.userData.userID;
			msg.roomID = Global.roomData.roomID;
			
			NetManager.instance.sendMessage( msg, SEVER_TYPE.GAME_SERVER );
		}
		else
		{
			BookMsg.ReqQuitRoom msg = new BookMsg.ReqQuitRoom();
			
			msg.userID = (uint)Global.userData.userID;
			msg.roomID = Global.roomData.roomID;
			msg.action = 1;
			msg.memberID = (uint)Global.userData.userID;

			NetManager.instance.sendMessage( msg, SEVER_TYPE.GAME_SERVER );
		}
	}

	//收到成员退出
	private void recQuitRoom( int id, byte[] data )
	{
		BookMsg.RecQuitRoom msg = new BookMsg.RecQuitRoom( data );

		if( msg.action == 1 )					//成员退出
		{
			// If the leaver is the local player, this panel closes and the face panel returns.
			// Otherwise the ID is cleared from the participant slot or removed from the watcher
			// list, and the room is redrawn.
			if( msg.memberID == Global.userData.userID )
			{
				showPanel( false );
				PvpFacePanel.instance.showPanel( true );
			}
			else
			{
				if( Global.roomData.participant == msg.memberID )
				{
					Global.roomData.participant = 0;
				}
				else
				{
					Global.roomData.watcher.Remove( msg.memberID );
				}

				refresh();
			}
		}
		else if( msg.action == 2 )				//踢出房间
		{
			// Action 2 means the local player was removed; the panel closes only after the message
			// is acknowledged.
			ConfirmPanel.instance.show( "你被房主踢出了房间", 1, delegate()
			{
				showPanel( false );
				PvpFacePanel.instance.showPanel( true );
			} );
		}
	}

	//收到解散房间
	private void recDisbandRoom( int id, byte[] data )
	{
		// The owner, who asked for the disband, goes straight back to the face panel. Other
		// members get a notice, and once they confirm, the PVP panels are hidden and the main PVP
		// panel is shown.
		if( Global.roomData.isRoomOwner() )
		{
			showPanel( false );
			PvpFacePanel.instance.showPanel( true );
		}
		else
		{
			ConfirmPanel.instance.show( "房主离开了房间", 1, delegate()
			{
				showPanel( false );
				Pvp11Panel.instance.showPanel( false );
				PvpFacePanel.instance.showPanel( false );
				PvpResultPanel.instance.showPanel( false );
				PvpMainPanel.instance.showPanel( true );
			} );
		}
	}
}
