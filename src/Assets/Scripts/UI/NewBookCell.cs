/*
 * Book cell whose Awake finds its cover, name and recommend parts by child name. It loads
 * "cover.jpg" from the book's asset path, keeps the existing cover when no texture is found, and
 * leaves the name label's pivot unchanged.
 */
using UnityEngine;

public class NewBookCell	: BookCell
{
	void Awake() {
		UIEventListener.Get(gameObject).onClick	= delegate(GameObject go) { clkBook(); };
		textureCover		= transform.Find("Cover"	).GetComponent<UITexture>();
		spriteCoverBg		= textureCover.transform.GetChild(0).GetComponent<UISprite>();
		labelName			= transform.Find("Name"		).GetComponent<UILabel>();
		spriteRecommend		= transform.Find("Recommend").GetComponent<UISprite>();
		_collider           = GetComponent<Collider>();
	}

	protected	override	void showBookData() {
		Texture tex = AssetManager.instance.getTexture(Global.getBookPath(bookID), "cover.jpg");
		if(tex == null) {
			return;
		}
		textureCover.mainTexture	= tex;
	}

	protected	override	void setTextPivot(UILabel nameLabel) {
	}
}
