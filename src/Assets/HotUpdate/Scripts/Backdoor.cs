/*
 * Shows a hidden console after a burst of clicks on a button: the first click starts a 3-second
 * window, and clicks are counted while the console is hidden. Text entered there goes to the login
 * panel when OK is pressed.
 */
using UnityEngine;
using System.Collections;

public class Backdoor : MonoBehaviour {
	private GameObject btnBackdoor;
	private GameObject goConsole;
	private UIInput inputConsole;
	private GameObject btnOK;
	private int clkCount;

	void Awake () {
		btnBackdoor = transform.Find ("Backdoor").gameObject;
		goConsole = transform.Find ("Console").gameObject;
		inputConsole = transform.Find ("Console/Input").GetComponent<UIInput>();
		btnOK = transform.Find ("Console/OK").gameObject;
	}

	void Start () {
		UIEventListener.Get(btnBackdoor).onClick = delegate(GameObject go) {
			if (!goConsole.activeInHierarchy) {
				if (clkCount == 0) {
					StartCoroutine(checkClk());
				}
				clkCount ++;
			}
		};
		UIEventListener.Get (btnOK).onClick = delegate(GameObject go) {
			LoginPanel.instance.checkBackdoor(inputConsole.value);
		};
	}

	IEnumerator checkClk () {
		yield return new WaitForSeconds(3);
		// Needs at least 11 clicks within the window; the count resets either way, so the next
		// click opens a new window.
		if (clkCount > 10) {
			goConsole.SetActive(true);
		}
		clkCount = 0;
	}
}
