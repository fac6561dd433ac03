/*
 * Blanks the screen on school devices after awaitTime seconds (30) with no touch or key input,
 * except while answering or in PK. While the screen is blank and a panel is current, it requests a
 * logout after another awaitTime seconds. Update drives both timers from
 * Time.realtimeSinceStartup. showPanel toggles the window, stops or resumes the background music,
 * and resets the timer that the other branch of Update reads. Clicking the blank window dismisses
 * it.
 */
using UnityEngine;

public class BlackPanel : MonoBehaviour
{
    public static BlackPanel instance;
    GameObject window;
    /// <summary>
    /// 最后触摸事件
    /// </summary>
    float lastTouchTime;
    float blackTime;
    [HideInInspector]
    public bool blacking;
    /// <summary>
    /// 触发黑屏时间（秒）
    /// </summary>
    float awaitTime = 30f;
    
    void Awake()
    {
        instance = this;
        window = transform.Find("Window").gameObject;
        UIEventListener.Get(window).onClick = delegate(GameObject go)
        {
            showPanel(false);
        };
    }
    
    public void showPanel(bool bShow)
    {
        window.SetActive(bShow);
        if (bShow)
        {
            blacking = true;
            blackTime = Time.realtimeSinceStartup;
            SoundManager.instance.stop();
        }
        else
        {
            blacking = false;
            // Restarting lastTouchTime on dismissal keeps Update from blanking the screen again on
            // the very next frame.
            lastTouchTime = Time.realtimeSinceStartup;
            SoundManager.instance.playBgm(string.Empty);
        }
    }

    void Update()
    {
        if (!Global.isSchoolDevice())
        {
            return;
        }
        //在答题和结算时不黑屏
        if (Global.gameState == GameState.Input || Global.gameState == GameState.PK)
        {
            return;
        }
        if (window.activeInHierarchy)
        {
            //黑屏时判断登出
            if (Global.curPanel == null)
            {
                //表示没有登录
                return;
            }
            if (Time.realtimeSinceStartup - blackTime > awaitTime)
            {
                LoginPanel.instance.reqLogout(null);
                // Restarting blackTime means that if curPanel is still set, the next logout
                // request waits another full awaitTime seconds instead of firing every frame.
                blackTime = Time.realtimeSinceStartup;
            }
        }
        else
        {
            //非黑屏状态触发黑屏
            if (Input.touchCount > 0 || Input.anyKey)
            {
                lastTouchTime = Time.realtimeSinceStartup;
            }
            else
            {
                if (Time.realtimeSinceStartup - lastTouchTime > awaitTime)
                {
                    showPanel(true);
                }
            }
        }
    }
}
