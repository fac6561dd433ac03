/*
 * Shows two kinds of server announcements: a login popup, and a scrolling banner fed by a string
 * queue. show sends type 1 to the popup and type 2 into the queue through add. Each time a banner
 * pass ends, the label's TweenPosition calls onfinish, which shows the next queued message or
 * hides the window once the queue is empty. Closing the popup sends a read notice for the
 * announcement whose ID show stored as the popup label's object name.
 */
using UnityEngine;
using System.Collections.Generic;
using BookMsg;

public class AnnouncePanel : MonoBehaviour {
	public static AnnouncePanel instance;
	GameObject window;
	
	public UILabel labelAnnounce;
	private TweenPosition tweenPos;
	
	public GameObject goLoginAnnounce;
	private List<string> announceList = new List<string>();

	void Awake() {
		instance = this;
		window = transform.Find("Window").gameObject;
		tweenPos = labelAnnounce.GetComponent<TweenPosition>();
		tweenPos.SetOnFinished(onfinish);

		//登录公告
		UIEventListener.Get(goLoginAnnounce.transform.Find ("Panel/CloseButton").gameObject).onClick = delegate(GameObject go) {
			UILabel l = goLoginAnnounce.GetComponentInChildren<UILabel>();
			goLoginAnnounce.SetActive(false);
			
			ReqAnnounceRead req = new ReqAnnounceRead();
			req.userID = (uint)Global.userData.userID;
			// The ID is read back from the label's name, which show sets to the announcement ID; a
			// non-numeric name would make uint.Parse throw.
			req.announceID = uint.Parse(l.name);
			NetManager.instance.sendMessage(req, SEVER_TYPE.GAME_SERVER);
		};
	}
	
	public void add(string msg, int times = 1, bool prior = false) {
		for (int i=0; i<times; i++) {
			if (prior) {
				announceList.Insert(0, msg);
			} else {
				announceList.Add(msg);
			}
		}
		// A disabled tween means nothing is scrolling, so the first message starts at once;
		// otherwise new messages wait for the current pass to finish.
		if (!tweenPos.enabled) onfinish();
	}
	
	public void hide() {
		window.SetActive(false);
		tweenPos.enabled = false;
	}
	
	private void onfinish() {
		if (announceList.Count == 0) {
			hide();
			return;
		}
		
		window.SetActive(true);
		labelAnnounce.text = announceList[0];
		announceList.RemoveAt(0);
		tweenPos.ResetToBeginning();
		tweenPos.PlayForward();
	}
	
	public void show(int id, int type, string content) {
		switch (type) {
		case 1:
			UILabel l = goLoginAnnounce.GetComponentInChildren<UILabel>();
			l.text = content;
			l.name = id.ToString();
			goLoginAnnounce.SetActive(true);
			TweenPosition tp = goLoginAnnounce.GetComponentInChildren<TweenPosition>();
			tp.ResetToBeginning();
			tp.PlayForward();
			break;
		case 2:
			add(content);
			break;
		}
	}
}
