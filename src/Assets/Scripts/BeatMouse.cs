/*
 * Runs a whack-a-mole round: a repeating timer picks one mouse that is not out and calls its
 * drillOut, and each hit reported through beatOne adds to a score shown on a label.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 打地鼠：随机让地鼠钻出，统计打中的个数
/// </summary>
public class BeatMouse : MonoBehaviour
{
	public static BeatMouse instance;

	public Mouse[] mice;
	public UILabel labelCount;

	//钻出间隔（秒）
	private float interval = 1f;
	//金地鼠的分数
	private int goldenScore = 2;
	private int count;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		count = 0;
		labelCount.text = count + string.Empty;
		InvokeRepeating("drillOne", interval, interval);
	}

	//随机一只不在外面的地鼠钻出
	private void drillOne()
	{
		List<Mouse> idle = new List<Mouse>();
		foreach (Mouse m in mice)
		{
			if (!m.isAlive)
			{
				idle.Add(m);
			}
		}
		if (idle.Count == 0)
		{
			return;
		}
		idle[Random.Range(0, idle.Count)].drillOut();
	}

	//打中一只
	public void beatOne(Mouse mouse)
	{
		// A golden mouse adds goldenScore, which is two, and any other mouse adds one.
		count += mouse.isGolden ? goldenScore : 1;
		labelCount.text = count + string.Empty;
	}
}
