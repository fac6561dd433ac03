/*
 * Progress window with a message label and a slider. show can be called every frame with a new
 * value, and the console gets a message only when it changes.
 */
using UnityEngine;

/// <summary>
/// 下载进度界面
/// </summary>
public class DownloadPanel : MonoBehaviour
{
    public static DownloadPanel instance;

    private GameObject window;
    private UILabel labelMsg;
    private UISlider sliderProgress;
    private string lastMsg = string.Empty;

    void Awake()
    {
        instance = this;
        window = transform.Find("Window").gameObject;
        labelMsg = window.transform.Find("Label").GetComponent<UILabel>();
        sliderProgress = window.transform.Find("Slider").GetComponent<UISlider>();
    }

    public void show(string msg, float progress)
    {
        if (msg != lastMsg)
        {
            Debug.Log("DownloadPanel: " + msg);
            lastMsg = msg;
        }
        labelMsg.text = msg;
        sliderProgress.value = progress;
        window.SetActive(true);
    }

    public void hide()
    {
        // Cleared so that the first message of the next download is logged even if it matches the
        // last one.
        lastMsg = string.Empty;
        window.SetActive(false);
    }
}
