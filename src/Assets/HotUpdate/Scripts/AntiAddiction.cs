/*
 * Counts down an online-time allowance each frame and, every 5 seconds after begin, checks it.
 * Once it has run out and no answer is in progress, a one-button notice appears whose confirm logs
 * out, and checking stops.
 */
using UnityEngine;

public class AntiAddiction : MonoBehaviour {
	public static AntiAddiction instance;
	private float leftTime;

	void Awake() {
		instance = this;
	}

	public void begin(float time) {
		leftTime = time;
		if (!IsInvoking ("check")) {
			InvokeRepeating ("check", 5, 5);
		}
	}

	void check () {
		if (Global.gameState == GameState.Answer) {
			return;
		}
		if (leftTime > 0) {
			return;
		}
		// The shown hours are the stored value divided by 360 and then by 10f, so 7200 becomes 20
		// and then 2.0.
		ConfirmPanel.instance.show ("今天累计在线时间已经超过" + (Global.gameData.antiAddiction / 360 / 10f) + "小时，请赶快去休息，明天再来！", 1, delegate() {
			LoginPanel.instance.reqLogout(null);
		}, null, false);
		CancelInvoke ("check");
	}

	void Update () {
		if (leftTime > 0) {
			leftTime -= Time.deltaTime;
		}
	}

	public void clear () {
		leftTime = 0;
		if (IsInvoking ("check")) {
			CancelInvoke ("check");
		}
	}
}
