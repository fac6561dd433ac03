using UnityEngine;

/// <summary>
/// Shows a signed score change on a label, with cyan-like gradient for gains and magenta-like
/// gradient otherwise, and animates its scale. The second overload also sets a position tween to
/// move from the given point to the origin and pulses the scale on a ping-pong loop.
/// </summary>
public class NumberFX : MonoBehaviour {
	public void setNumber (int num) {
		UILabel label = GetComponent<UILabel> ();
		// Zero counts as non-positive, so it shows "0" with the loss colour.
		if (num > 0) {
			label.text = "+" + num.ToString ();
			label.gradientBottom = new Color(0.2f, 1, 1);
		} else {
			label.text = num.ToString ();
			label.gradientBottom = new Color(1, 0.2f, 1);
		}

		iTween.ScaleTo (gameObject, new Vector3(3, 3, 3), 0.1f);
		// The delay lets the 0.1 s grow to 3x finish before shrinking back to normal size.
		iTween.ScaleTo (gameObject, iTween.Hash ("scale", Vector3.one, "delay", 0.1f));
	}

	public void setNumber (int num, Vector3 from) {
		UILabel label = GetComponent<UILabel> ();
		if (num > 0) {
			label.text = "+" + num.ToString ();
			label.gradientBottom = new Color(0.2f, 1, 1);
		} else {
			label.text = num.ToString ();
			label.gradientBottom = new Color(1, 0.2f, 1);
		}

		TweenPosition tween = GetComponent<TweenPosition> ();
		tween.from = from;
		tween.to = Vector3.zero;
		iTween.ScaleTo (gameObject, iTween.Hash ("scale", new Vector3(5, 5, 5), "time", 0.5f, "easetype", iTween.EaseType.easeOutCubic, "looptype", "pingPong"));
	}
}
