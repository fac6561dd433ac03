/*
 * One slot in the bag grid. setItem finds its Icon, Sel and Count children the first time it runs,
 * then shows the item's icon and count, or blanks the slot for null data; a click passes the cell
 * to the delegate given to setItem.
 */
using UnityEngine;

public class BagCell : MonoBehaviour {
	[HideInInspector]
	public UISprite icon;
	private GameObject sel;
	private UILabel count;
	
	public ItemData itemData;

	private ClickDelegate onClk;

	public void setItem(ItemData data, ClickDelegate clkItem = null, bool showCount = true) {
		if (sel == null) {
			icon = transform.Find("Icon").GetComponent<UISprite>();
			sel = transform.Find("Sel").gameObject;
			count = transform.Find("Count").GetComponent<UILabel>();
		}
		
		sel.SetActive(false);
		onClk = clkItem;
		// itemData keeps its previous value on this path.
		if (data == null) {
			icon.gameObject.SetActive(false);
			sel.SetActive(false);
			count.gameObject.SetActive(false);
		} else {
			icon.gameObject.SetActive(true);
			count.gameObject.SetActive(showCount);
			itemData = data;
			icon.spriteName = itemData.icon;
			count.text = itemData.count + string.Empty;
		}
	}

	public void selItem(bool bSel) {
		sel.SetActive(bSel);
	}
	
	private void OnClick() {
		if (onClk != null) onClk(this);
	}
	
	public delegate void ClickDelegate(BagCell cell);
}
