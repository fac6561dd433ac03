/*
 * Keeps music and sound-effect state without playing any audio. playBgm records the panel's music
 * and marks it playing, and stop clears that flag. setSound stores both volumes and saves them to
 * PlayerPrefs, from which Awake reads them back, with 1 as the default.
 */
using UnityEngine;

/// <summary>
/// 背景音乐（按界面名）和音效；这里没有音频设备，只保存状态：当前音乐、是否在放、音量
/// </summary>
public class SoundManager : MonoBehaviour
{
    public enum SoundEffect
    {
        AnswerRight,
        AnswerWrong,
    }

    public static SoundManager instance;

    [HideInInspector]
    public float volumeSound;   // 音乐音量 0-1
    [HideInInspector]
    public float volumeSE;      // 音效音量 0-1

    [HideInInspector]
    public string bgm = string.Empty;   // 当前背景音乐（界面名）
    [HideInInspector]
    public bool playing;

    void Awake()
    {
        instance = this;
        volumeSound = PlayerPrefs.GetFloat("volumeSound", 1);
        volumeSE = PlayerPrefs.GetFloat("volumeSE", 1);
    }

    /// <summary>
    /// 播放界面的背景音乐；空名字继续放当前的
    /// </summary>
    public void playBgm(string panelName)
    {
        if (panelName.Length > 0)
        {
            bgm = panelName;
        }
        playing = true;
    }

    public void stop()
    {
        playing = false;
    }

    public void setSound(float sound, float se)
    {
        volumeSound = sound;
        volumeSE = se;
        // Saving here lets the next Awake start with these volumes; the values are stored as
        // given, with no clamping to 0-1.
        PlayerPrefs.SetFloat("volumeSound", sound);
        PlayerPrefs.SetFloat("volumeSE", se);
    }

    public void playSe(SoundEffect se)
    {
        // 没有音频设备
    }
}
