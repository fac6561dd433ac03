/*
 * Holds a face-picture file name made from the time to the millisecond plus a random four-digit
 * number. It stays the same until the next reset and is empty before the first one.
 */
using UnityEngine;
using System;

/// <summary>
/// 人脸图片的随机文件名：重置后生成，下次重置前不变
/// </summary>
public class FaceManager : MonoBehaviour
{
    public static FaceManager instance;

    private string randomName = string.Empty;

    void Awake()
    {
        instance = this;
    }

    public void ResetRandomNameString()
    {
        randomName = DateTime.Now.ToString("yyyyMMddHHmmssfff") + UnityEngine.Random.Range(1000, 10000);
    }

    public string GetRandomNameString()
    {
        return randomName;
    }
}
