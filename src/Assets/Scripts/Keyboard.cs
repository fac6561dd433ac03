/*
 * On-screen input box with a title and an OK button. show fills in the current text and stores one
 * callback, and OK closes the window and passes the input's value to that callback. The callback
 * is cleared before it runs, so it fires once and may reopen the keyboard.
 */
using UnityEngine;

/// <summary>
/// 屏幕键盘：输入框 + 确定按钮，确定后把输入交给回调
/// </summary>
public class Keyboard : MonoBehaviour
{
    public delegate void InputFinish(string value);

    public static Keyboard instance;

    private GameObject window;
    private UILabel labelTitle;
    private UIInput input;
    private GameObject btnOk;

    private InputFinish onFinish;

    void Awake()
    {
        instance = this;
        window = transform.Find("Window").gameObject;
        labelTitle = window.transform.Find("Title").GetComponent<UILabel>();
        input = window.transform.Find("Input").GetComponent<UIInput>();
        btnOk = window.transform.Find("OkButton").gameObject;

        UIEventListener.Get(btnOk).onClick = (go) =>
        {
            window.SetActive(false);
            InputFinish finish = onFinish;
            onFinish = null;
            if (finish != null)
            {
                finish(input.value);
            }
        };
    }

    /// <summary>
    /// 打开键盘
    /// </summary>
    /// <param name="mode">0 账号，1 密码</param>
    /// <param name="current">当前内容</param>
    /// <param name="onFinish">确定后的回调</param>
    public void show(int mode, string current, InputFinish onFinish)
    {
        this.onFinish = onFinish;
        // Any mode other than 0 gets the password title.
        labelTitle.text = mode == 0 ? "请输入账号" : "请输入密码";
        input.value = current;
        window.SetActive(true);
    }
}
