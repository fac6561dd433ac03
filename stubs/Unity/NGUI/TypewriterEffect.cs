// Stand-in for NGUI's TypewriterEffect: reveals the UILabel's text on the same object a few characters per second.
// ResetToBeginning(string) is the game's own (non-stock) overload: it sets the text and starts typing it again.
using UnityEngine;

public class TypewriterEffect : MonoBehaviour
{
    public int charsPerSecond = 20;
    string mFullText;
    float mElapsed;
    int mShown = -1, mVisible;

    public void ResetToBeginning()
    {
        ResetToBeginning(mShown >= 0 ? mFullText : GetComponent<UILabel>().text);
    }

    public void ResetToBeginning(string text)
    {
        mFullText = text ?? "";
        mElapsed = 0f;
        mShown = 0;
        mVisible = 0;
        GetComponent<UILabel>().text = "";
    }

    void Update()
    {
        if (mShown < 0) return;
        mElapsed += Time.deltaTime;
        int target = (int)(mElapsed * charsPerSecond);
        while (mShown < mFullText.Length && (mVisible < target || TagLength(mShown) > 0))
        {
            int tag = TagLength(mShown);
            if (tag > 0) mShown += tag;   // BBCode tags appear at once
            else { mShown++; mVisible++; }
        }
        GetComponent<UILabel>().text = mFullText.Substring(0, mShown);
        if (mShown >= mFullText.Length) mShown = -1;
    }

    int TagLength(int i)
    {
        int close = mFullText[i] == '[' ? mFullText.IndexOf(']', i) : -1;
        return close > 0 && close - i <= 7 ? close - i + 1 : 0;
    }
}
