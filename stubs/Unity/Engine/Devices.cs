// Stands in for the device side: WebCamTexture/WebCamDevice (one device "camera" when the setting camera
// names an image file) and the Android bridge (AndroidJavaClass/AndroidJavaObject) with the activity the
// game calls: GetMac answers setting mac; HasFinger answers whether there is a fingerprint reader (setting finger
// set); GetFinger/RegFinger send setting finger back to GameManager at the next frame (onGetFinger/onRegFinger)
// when it is set; KillLauncher logs a line.
using System;

namespace UnityEngine;

public struct WebCamDevice
{
    internal WebCamDevice(string name) { this.name = name; }
    public string name { get; }
    public bool isFrontFacing { get { return false; } }
}

public class WebCamTexture : Texture
{
    public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
    {
        this.deviceName = deviceName;
        width = requestedWidth;
        height = requestedHeight;
    }

    public static WebCamDevice[] devices
    {
        get { return StandInSettings.Get("camera").Length == 0 ? new WebCamDevice[0] : new[] { new WebCamDevice("camera") }; }
    }

    public string deviceName { get; set; }

    public void Play()
    {
    }
}

public class AndroidJavaObject : IDisposable
{
    public AndroidJavaObject(string className, params object[] args)
    {
    }

    public T GetStatic<T>(string fieldName)
    {
        return fieldName == "currentActivity" ? (T)(object)new AndroidJavaObject("activity") : default(T);
    }

    public void Call(string methodName, params object[] args) { Call<object>(methodName, args); }

    public T Call<T>(string methodName, params object[] args)
    {
        switch (methodName)
        {
            case "GetMac":
                return (T)(object)StandInSettings.Get("mac");
            case "HasFinger":
                return (T)(object)(StandInSettings.Get("finger").Length > 0);
            case "GetFinger":
            case "RegFinger":
                string finger = StandInSettings.Get("finger");
                string message = methodName == "GetFinger" ? "onGetFinger" : "onRegFinger";
                if (finger.Length > 0)
                {
                    ConsolePlayer.Post(() => GameObject.Find("GameManager").SendMessage(message, finger));
                }
                break;
            case "KillLauncher":
                Debug.Log("activity: KillLauncher");
                break;
        }
        return default(T);
    }

    public void Dispose()
    {
    }
}

public class AndroidJavaClass : AndroidJavaObject
{
    public AndroidJavaClass(string className) : base(className)
    {
    }
}
