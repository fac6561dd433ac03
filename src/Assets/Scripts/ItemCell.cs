/*
 * A button for one item on the answer screen. setItem binds the item, shows its icon and count and
 * re-enables the button with a click callback. setDisabled greys it and makes clicks do nothing
 * until the next setItem.
 */
using UnityEngine;

/// <summary>
/// 答题界面的道具按钮（子节点 Icon、Count）
/// </summary>
public class ItemCell : MonoBehaviour
{
	[HideInInspector]
	public ItemData itemData;
	[HideInInspector]
	public UISprite _icon;
	[HideInInspector]
	public Collider _collider;
	private UILabel _count;

	private ClickDelegate onClk;
	//本局已用过，不能再点
	private bool disabled;

	/// <summary>
	/// The children are found here, so setItem and refresh work only after Awake has run.
	/// </summary>
	void Awake()
	{
		_icon = transform.Find("Icon").GetComponent<UISprite>();
		_count = transform.Find("Count").GetComponent<UILabel>();
		_collider = GetComponent<Collider>();
	}

	public void setItem(ItemData data, ClickDelegate clkItem)
	{
		itemData = data;
		onClk = clkItem;
		disabled = false;
		_icon.spriteName = itemData.icon;
		_icon.color = Color.white;
		_collider.enabled = true;
		refresh();
	}

	//用过后变灰，直到下一局 setItem
	public void setDisabled()
	{
		disabled = true;
		_icon.color = Color.gray;
	}

	//显示道具个数
	public void refresh()
	{
		_count.text = itemData.count + string.Empty;
	}

	private void OnClick()
	{
		if (disabled)
		{
			return;
		}
		if (onClk != null)
		{
			onClk(this);
		}
	}

	public delegate void ClickDelegate(ItemCell cell);
}
