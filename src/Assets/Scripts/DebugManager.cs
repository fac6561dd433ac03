/*
 * Keeps every log line in memory with a time prefix and also sends it to Unity's console. While
 * the window is shown, the latest twenty lines go on a label. getLog joins all lines with newlines
 * for callers such as the mail sender.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 调试日志：每行也写到 Debug.Log；保存在内存里（LogManager 发邮件用），可在日志窗口显示
/// </summary>
public class DebugManager : MonoBehaviour
{
    public static DebugManager instance;

    // 日志窗口显示的行数
    const int SHOW_LINES = 20;

    private GameObject window;
    private UILabel labelLog;
    private bool show;

    private List<string> lines = new List<string>();

    void Awake()
    {
        instance = this;
        window = transform.Find("Window").gameObject;
        labelLog = window.transform.Find("Log").GetComponent<UILabel>();
        // Setting the property, rather than the field, also hides the window at start.
        isShow = false;
    }

    /// <summary>
    /// 日志窗口是否显示
    /// </summary>
    public bool isShow
    {
        get { return show; }
        set
        {
            show = value;
            window.SetActive(value);
            refresh();
        }
    }

    public void addLog(string msg)
    {
        Debug.Log(msg);
        add(msg);
    }

    /// <summary>
    /// 错误日志（第二个参数调用方都传 true，含义不明，未用）
    /// </summary>
    public void addError(string msg, bool flag)
    {
        Debug.LogError(msg);
        add("[error] " + msg);
    }

    /// <summary>
    /// 全部日志
    /// </summary>
    public string getLog()
    {
        return string.Join("\n", lines.ToArray());
    }

    void add(string msg)
    {
        lines.Add(DateTime.Now.ToString("HH:mm:ss ") + msg);
        refresh();
    }

    void refresh()
    {
        if (!show)
        {
            return;
        }
        int start = Math.Max(0, lines.Count - SHOW_LINES);
        labelLog.text = string.Join("\n", lines.GetRange(start, lines.Count - start).ToArray());
    }
}
