/*
 * Shows the player's own profile window: head, class, name, sex icon, star count and title, how
 * many stars remain until the next title, and counts of passed and not-passed books from the game
 * server. Opening the window disables the Camera on CharacterManager's object, and closing it
 * re-enables it. Each opening calls refresh, which fills the local fields and sends a
 * read-book-count request. The reply (message 22101) fills the two book-count labels. A separate
 * hint window is toggled by its own two buttons.
 */
using UnityEngine;
using System.Collections.Generic;

public class AccountPanel : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so if several instances awaken, only the last one is reachable here.
	/// </summary>
	public static AccountPanel instance = null;//单例
	
	private GameObject window = null;//主面板
	public GameObject btnOk = null;
	public UISprite spriteHead = null;
	public UILabel labelClass = null;
	public UILabel labelName = null;
	public UISprite spriteSex = null;
	public UILabel labelStar = null;
	public UILabel labelTitle = null;
	public UILabel labelNextTitle = null;
	public UILabel labelNextStar = null;
	public UILabel labelPass = null;
	public UILabel labelNoPass = null;
	public GameObject btnHint = null;
	public GameObject windowHint = null;
	public GameObject btnHintConfirm = null;

	//初始化
	private void Awake()
	{
		instance = this;
		
		window = transform.Find( "Window" ).gameObject;
	}
	
	// Use this for initialization
	void Start()
	{					
		// Handlers are attached in Start rather than Awake; the button fields are public and are
		// not looked up in code, so they must already be assigned on the object.
		UIEventListener.Get( btnOk ).onClick = delegate( GameObject go )
		{
			showPanel( false );
		};

		UIEventListener.Get( btnHint ).onClick = delegate( GameObject go )
		{
			showHint( true );
		};

		UIEventListener.Get( btnHintConfirm ).onClick = delegate( GameObject go )
		{
			showHint( false );
		};

		// Replies with id 22101 go to recReadBookCount; refresh sends the matching request.
		MessageManager.register( 22101, recReadBookCount );
	}
	
	//显示面板
	public void showPanel( bool bShow )
	{
		window.SetActive( bShow );

		if( bShow )
		{
			// The character camera stays off while the window is open and is turned back on when
			// it is hidden.
			CharacterManager.instance.GetComponent<Camera>().enabled = false;

			refresh();
		}
		else
		{
			CharacterManager.instance.GetComponent<Camera>().enabled = true;
		}
	}

	//显示提示
	private void showHint( bool bShow )
	{
		windowHint.SetActive( bShow );
	}

	//刷新
	private void refresh()
	{
		Global.setHead( spriteHead );
		Global.setClass( labelClass );
		labelName.text = Global.userData.name;
		spriteSex.spriteName = ( Global.userData.sex == 1 ) ? ( "男" ) : ( "女" );
		labelStar.text = Global.userData.star.ToString();
		Global.setTitle( labelTitle, Global.userData.star );

		// Titles are scanned from index 1 in list order, and the first whose threshold exceeds the
		// player's stars is the next title. Example: thresholds 0, 10 and 30 with 14 stars give
		// the 30 title, with 16 stars to go. If no threshold is higher, targetStar stays 0 and the
		// next-title label is blanked.
		int targetStar = 0;
		string targetTitle = string.Empty;
		List<TitleData> titles = DataManager.instance.titleData;

		for( int i = 1; i < titles.Count; i++ )
		{
			if( Global.userData.star < titles[i].star )
			{
				targetTitle = titles[i].name;
				targetStar = titles[i].star - Global.userData.star;
				break;
			}
		}

		labelNextStar.text = targetStar.ToString();
		labelNextTitle.text = ( targetStar == 0 ) ? ( string.Empty ) : ( targetTitle );

		// The book counts are not known locally; they arrive later through recReadBookCount.
		BookMsg.ReqReadBookCount msg = new BookMsg.ReqReadBookCount();

		msg.userID = (uint)Global.userData.userID;

		NetManager.instance.sendMessage( msg, SEVER_TYPE.GAME_SERVER );
	}

	//收到阅读书本数
	private void recReadBookCount( int id, byte[] data )
	{
		BookMsg.RecReadBookCount msg = new BookMsg.RecReadBookCount( data );

		labelPass.text = msg.passBook.ToString();
		labelNoPass.text = msg.nopassBook.ToString();
	}
}
