/*
 * Controls one mole-style target that rises from a hole, stays up for 2 seconds unless hit, then
 * sinks and hides. A click shows the hit sprite and effects, cancels the timed sink, hides it
 * after 0.5 s and reports the hit to BeatMouse.
 */
using UnityEngine;

public class Mouse : MonoBehaviour {
	public Sprite spriteNormal;
	public Sprite spriteDie;
	public Sprite spriteGold;
	public Sprite spriteGoldDie;

	public Object prefabHit;
	public Object prefabBeat;

	public bool isAlive;
	public bool isGolden;

	private SpriteRenderer render;

	void Awake () {
		gameObject.SetActive (false);
		transform.localPosition = Vector3.zero;
		render = transform.GetChild (0).GetComponent<SpriteRenderer> ();
	}

	public void drillOut () {
		isGolden = false;
		// Range over ints 1 to 99, so values 1 to 9 make it golden, a 9 in 99 chance.
		if (Random.Range (1, 100) < 10) {
			isGolden = true;
		}
		render.sprite = isGolden ? spriteGold : spriteNormal;

		isAlive = true;
		GetComponent<Collider2D> ().enabled = true;
		gameObject.SetActive (true);
		iTween.MoveTo (gameObject, iTween.Hash ("y", 0.75, "time", 0.3f, "islocal", true));
		Invoke ("drillIn", 2);
	}

	public void drillIn () {
		// Sinks only if still alive.
		if (isAlive) {
			iTween.MoveTo (gameObject, iTween.Hash ("y", 0, "time", 0.3f, "islocal", true, "oncomplete", "onDrillIn"));
		}
	}

	void onDrillIn () {
		isAlive = false;
		gameObject.SetActive (false);
		transform.localPosition = Vector3.zero;
	}

	void OnMouseDown () {
		render.sprite = isGolden ? spriteGoldDie : spriteDie;
		_playHitFX ();
		GetComponent<Collider2D> ().enabled = false;
		// Cancelling the timed sink stops it from running after the hit hide.
		CancelInvoke ("drillIn");
		Invoke ("onDrillIn", 0.5f);
		BeatMouse.instance.beatOne (this);
	}

	void _playHitFX () {
		GameObject go = Instantiate (prefabBeat) as GameObject;
		go.transform.parent = transform.parent;
		go.transform.localPosition = new Vector3 (1.5f, 1.5f, 0);
		go.transform.localScale = new Vector3 (0.5f, 0.5f, 1);
		iTween.RotateTo (go, iTween.Hash ("z", 10, "time", 0.2f, "looptype", "pingPong", "islocal", true));
		go = Instantiate (prefabHit) as GameObject;
		go.transform.parent = transform.parent;
		go.transform.localPosition = new Vector3(0, 1.5f, 0);
		go.transform.localScale = new Vector3(1, 1, 1);
	}
}
