/*
 * Swaps the background texture on this object's UITexture to one of five inspector-set images,
 * chosen by screen.
 */
using UnityEngine;

public class BgManager : MonoBehaviour {
	public static BgManager instance;

	public enum BgTex {
		Login,
		Main,
		Book,
		Answer,
		Pvp
	}
	private UITexture textureBg;

	public Texture2D texLogin;
	public Texture2D texMain;
	public Texture2D texBook;
	public Texture2D texAnswer;
	public Texture2D texPvp;

	void Awake () {
		instance = this;
		textureBg = GetComponent<UITexture>();
	}

	void Start () {}
	
	public void show (BgTex tex) {
		switch (tex) {
		case BgTex.Login:
			textureBg.mainTexture = texLogin;
			break;
		case BgTex.Main:
			textureBg.mainTexture = texMain;
			break;
		case BgTex.Book:
			textureBg.mainTexture = texBook;
			break;
		case BgTex.Answer:
			textureBg.mainTexture = texAnswer;
			break;
		case BgTex.Pvp:
			textureBg.mainTexture = texPvp;
			break;
		// Any value outside the enum falls back to the book background.
		default:
			textureBg.mainTexture = texBook;
			break;
		}
	}
}
