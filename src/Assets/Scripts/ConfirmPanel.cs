/*
 * Message box found under a child named Window, with an OK button and an optional Cancel button.
 * show stores the callbacks and opens the window. hide clears both callbacks before closing and
 * only then calls the OK callback, so a callback that opens a new message is not wiped. Type 0
 * shows text alone, and the box stays up until hide is called.
 */
using UnityEngine;

/// <summary>
/// 提示框：文字 + 确定/取消按钮
/// </summary>
public class ConfirmPanel : MonoBehaviour
{
    public enum ConfirmType
    {
        Ok = 1,
        OkCancel = 2,
    }

    public static ConfirmPanel instance;

    private GameObject window;
    private UILabel labelMsg;
    private GameObject btnOk;
    private GameObject btnCancel;

    private VoidDelegate onOk;
    private VoidDelegate onCancel;

    void Awake()
    {
        instance = this;
        window = transform.Find("Window").gameObject;
        labelMsg = window.transform.Find("Label").GetComponent<UILabel>();
        btnOk = window.transform.Find("OkButton").gameObject;
        btnCancel = window.transform.Find("CancelButton").gameObject;

        UIEventListener.Get(btnOk).onClick = (go) => { hide(true); };
        UIEventListener.Get(btnCancel).onClick = (go) =>
        {
            // Taken before hide clears onCancel, or the cancel callback would be lost.
            VoidDelegate cancel = onCancel;
            hide(false);
            if (cancel != null)
            {
                cancel();
            }
        };
    }

    /// <summary>
    /// 显示提示
    /// </summary>
    /// <param name="msg">文字</param>
    /// <param name="btnType">0 只有文字（之后由 hide 关闭），1 确定，2 确定/取消</param>
    /// <param name="btnCall">确定的回调</param>
    /// <param name="cancelCall">取消的回调</param>
    /// <param name="arg5">调用方都传 false，含义不明，未用</param>
    public void show(string msg, int btnType = 1, VoidDelegate btnCall = null, VoidDelegate cancelCall = null, bool arg5 = true)
    {
        Debug.Log("ConfirmPanel: " + msg);
        labelMsg.text = msg;
        // btnType 1 shows OK only, 2 shows both buttons, and 0 shows neither.
        btnOk.SetActive(btnType >= 1);
        btnCancel.SetActive(btnType == 2);
        onOk = btnCall;
        onCancel = cancelCall;
        window.SetActive(true);
    }

    /// <summary>
    /// Passes ConfirmType's value as the int type, with no cancel callback.
    /// </summary>
    public void show(string msg, ConfirmType type, VoidDelegate btnCall = null)
    {
        show(msg, (int)type, btnCall);
    }

    /// <summary>
    /// 关闭提示框；bCall 为 true 时调用确定的回调
    /// </summary>
    public void hide(bool bCall)
    {
        VoidDelegate ok = onOk;
        onOk = null;
        onCancel = null;
        window.SetActive(false);
        if (bCall && ok != null)
        {
            ok();
        }
    }
}
