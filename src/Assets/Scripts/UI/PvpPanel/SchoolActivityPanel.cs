/*
 * Shows the schedule and running score of a school activity. reqSchoolActivityInfo asks the server
 * for the activity whose ID is held in Global.schoolActivityData. The 13004 reply stores the book,
 * state and matches there, then updates the total score and the slider. It then shows the panel,
 * which builds one SchoolActivityMatchCell per stored match. The back button returns to the main
 * PVP panel.
 */
using UnityEngine;

public class SchoolActivityPanel : MonoBehaviour
{
	public static SchoolActivityPanel instance = null;//单例
	
	private GameObject window = null;//主面板

	private GameObject btnBack = null;
	public GameObject prefabMatch = null;
	private UIGrid gridMatch = null;
	private UILabel labelRoomID = null;
	private UILabel labelScore = null;
	private UISlider sliderMatch = null;
	private GameObject btnStart = null;

	//初始化
	private void Awake()
	{
		instance = this;
		
		window = transform.Find( "Window" ).gameObject;
		btnBack = window.transform.Find( "BackButton" ).gameObject;
		gridMatch = window.transform.Find( "ScrollView/Grid" ).GetComponent<UIGrid>();
		labelScore = window.transform.Find( "Score" ).GetComponent<UILabel>();
		sliderMatch = window.transform.Find( "Slider" ).GetComponent<UISlider>();
	}
	
	// Use this for initialization
	void Start()
	{
		UIEventListener.Get( btnBack ).onClick = delegate( GameObject go )
		{
			showPanel( false );
			PvpMainPanel.instance.showPanel( true );
		};

		MessageManager.register( 13004, recSchoolActivityInfo );
	}
	
	//显示面板
	public void showPanel( bool bShow )
	{
		window.SetActive( bShow );
		
		if( bShow )
		{
			Global.curPanel = gameObject;
			
			BgManager.instance.show( BgManager.BgTex.Book );

			initMatch();
		}
	}

	//请求学校活动信息
	public void reqSchoolActivityInfo()
	{
		BookMsg.ReqSchoolActivityInfo msg = new BookMsg.ReqSchoolActivityInfo();
		
		msg.userID = (uint)Global.userData.userID;
		msg.schoolActivityID = Global.schoolActivityData.schoolActivityID;
		
		NetManager.instance.sendMessage( msg, SEVER_TYPE.GAME_SERVER );
	}

	//收到学校活动信息
	private void recSchoolActivityInfo( int id, byte[] data )
	{
		BookMsg.RecSchoolActivityInfo msg = new BookMsg.RecSchoolActivityInfo( data );
	
		Global.schoolActivityData.bookID = msg.bookID;
		Global.schoolActivityData.state = msg.state;
		// The message's match list is copied into a new list, so the stored list is separate from
		// the message object.
		Global.schoolActivityData.listMatch = new System.Collections.Generic.List<BookMsg.SchoolActivityMatchInfo>( msg.listMatch );

		// The score is updated first; showPanel(true) then rebuilds the cells from the list just
		// stored.
		refreshMatch();
		showPanel( true );
	}

	//创建赛程
	private void initMatch()
	{
		// Old cells are destroyed before one cell per stored match is added, so showing the panel
		// again does not duplicate rows.
		System.Collections.Generic.List<Transform> cellList = gridMatch.GetChildList();
		
		foreach( Transform trans in cellList )
		{
			Destroy( trans.gameObject );
		}
		
		GameObject go = null;
		SchoolActivityMatchCell cell = null;
		
		for( int i = 0; i < Global.schoolActivityData.listMatch.Count; i++ )
		{
			go = NGUITools.AddChild( gridMatch.gameObject, prefabMatch );
			cell = go.GetComponent<SchoolActivityMatchCell>();
			cell.setMatchInfo( Global.schoolActivityData.listMatch[i] );
		}
		
		gridMatch.repositionNow = true;
	}

	//刷新赛程
	private void refreshMatch()
	{
		int blueScore = 0;
		int redScore = 0;

		foreach( BookMsg.SchoolActivityMatchInfo info in Global.schoolActivityData.listMatch )
		{
			blueScore += info.blueScore;
			redScore += info.redScore;
		}

		// Scores are summed over all matches and shown as blue:red, for example 6:2.
		labelScore.text = blueScore + ":" + redScore;
		// The slider is set to total points times 0.1 divided by the match count, or 0 with no
		// matches. Example: 4 matches whose scores sum to 6 and 2 give 8 × 0.1 / 4 = 0.2.
		sliderMatch.value = Global.schoolActivityData.listMatch.Count == 0 ? 0 : ( blueScore + redScore ) * 0.1f / Global.schoolActivityData.listMatch.Count;
	}
}
