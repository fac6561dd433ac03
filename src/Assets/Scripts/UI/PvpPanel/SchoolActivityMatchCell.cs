/*
 * Fills one row of a school activity schedule, with a blue side and a red side, each showing a
 * name, head and score. The owning panel calls setMatchInfo with one match record. For state 3 the
 * heads are hidden and the result sprites shown; for other states the heads stay visible and the
 * result sprites are hidden. All child widgets are looked up by path in Awake.
 */
using UnityEngine;

public class SchoolActivityMatchCell : MonoBehaviour
{
	private UILabel blueName = null;
	private UISprite blueHead = null;
	private UISprite blueResult = null;
	private UILabel blueScore = null;
	private UILabel redName = null;
	private UISprite redHead = null;
	private UISprite redResult = null;
	private UILabel redScore = null;
	private UILabel labelResult = null;
	private GameObject btnWatch = null;
	private GameObject btnReply = null;

	/// <summary>
	/// Children are found by fixed paths under the prefab; if one is missing, its GetComponent call
	/// fails here in Awake.
	/// </summary>
	private void Awake()
	{
		blueName = transform.Find( "Blue/Name" ).GetComponent<UILabel>();
		blueHead = transform.Find( "Blue/Head" ).GetComponent<UISprite>();
		blueResult = transform.Find( "Blue/Result" ).GetComponent<UISprite>();
		blueScore = transform.Find( "Blue/Score" ).GetComponent<UILabel>();

		redName = transform.Find( "Red/Name" ).GetComponent<UILabel>();
		redHead = transform.Find( "Red/Head" ).GetComponent<UISprite>();
		redResult = transform.Find( "Red/Result" ).GetComponent<UISprite>();
		redScore = transform.Find( "Red/Score" ).GetComponent<UILabel>();

		labelResult = transform.Find( "Result" ).GetComponent<UILabel>();
		btnWatch = transform.Find( "WatchButton" ).gameObject;
		btnReply = transform.Find( "ReplyButton" ).gameObject;
	}

	// Use this for initialization
	void Start()
	{
		UIEventListener.Get( btnWatch ).onClick = delegate( GameObject go )
		{

		};

		UIEventListener.Get( btnReply ).onClick = delegate( GameObject go )
		{

		};
	}

	//设置赛事信息
	public void setMatchInfo( BookMsg.SchoolActivityMatchInfo info )
	{
		blueName.text = info.blueInfo.name;
		blueResult.spriteName = string.Empty;
		blueScore.text = info.blueScore.ToString();

		redName.text = info.redInfo.name;
		Global.setHead( redHead, info.redInfo.clothID, info.redInfo.sex );
		redResult.spriteName = string.Empty;		
		redScore.text = info.redScore.ToString();

		// Both heads are set whatever the state; the state below only decides whether heads or
		// result sprites are visible.
		Global.setHead( blueHead, info.blueInfo.clothID, info.blueInfo.sex );
		Global.setHead( redHead, info.redInfo.clothID, info.redInfo.sex );

		//状态为胜负已分时才显示胜负图
		if( info.state == 3 )
		{
			// State 3 swaps the heads for the result sprites, and the result label is not touched
			// in this branch.
			blueHead.gameObject.SetActive( false );
			redHead.gameObject.SetActive( false );
			blueResult.gameObject.SetActive( true );
			redResult.gameObject.SetActive( true );

			if( info.blueScore > info.redScore )
			{
				blueResult.spriteName = string.Empty;				
				redResult.spriteName = string.Empty;
			}
			else
			{
				blueResult.spriteName = string.Empty;
				redResult.spriteName = string.Empty;
			}
		}
		else
		{
			blueHead.gameObject.SetActive( true );
			redHead.gameObject.SetActive( true );
			blueResult.gameObject.SetActive( false );
			redResult.gameObject.SetActive( false );

			// States -1, 1 and 2 each assign the result label; any other state leaves it as it
			// was.
			if( info.state == -1 )
			{
				labelResult.text = string.Empty;
			}
			else if( info.state == 1 )
			{
				labelResult.text = string.Empty;
			}
			else if( info.state == 2 )
			{
				labelResult.text = string.Empty;
			}
		}
	}
}
