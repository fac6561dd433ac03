// Stand-in for the QR-code/face camera plug-in (QRCodeDecodeController on the "QrCode" prefab, customised with face mode).
// The camera is the image file named by the `camera` setting: QR mode decodes the QR code in it with ZXing.Net,
// face mode hands over its JPEG bytes. The scanner closes itself afterwards.
using System.IO;
using SkiaSharp;
using UnityEngine;
using ZXing;

public class QRCodeDecodeController : MonoBehaviour
{
    public delegate void QRScanFinished(string str);
    public delegate void FaceDelegate(byte[] bytes);

    public QRScanFinished onQRScanFinished;
    public QRScanFinished onStopwork;
    bool working;
    FaceDelegate face;
    string result = "";

    public void StartWork()
    {
        face = null;
        working = true;
    }

    public void SetFace(FaceDelegate del)
    {
        face = del;
        working = true;
    }

    public void StopWork()
    {
        working = false;
        if (onStopwork != null) onStopwork(result);
        Destroy(transform.root.gameObject);
    }

    void Update()
    {
        if (!working) return;
        working = false;
        string path = StandInSettings.Get("camera");
        try
        {
            if (face != null) face(Photo(path));
            else
            {
                result = Decode(path);
                if (onQRScanFinished != null) onQRScanFinished(result);
            }
        }
        finally
        {
            StopWork();
        }
    }

    static byte[] Photo(string path)
    {
        if (path == "" || !File.Exists(path)) return new byte[0];
        byte[] bytes = File.ReadAllBytes(path);
        if (bytes.Length > 2 && bytes[0] == 0xFF && bytes[1] == 0xD8) return bytes;
        using (SKBitmap bitmap = SKBitmap.Decode(bytes))
        using (SKData jpeg = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90))
            return jpeg.ToArray();
    }

    static string Decode(string path)
    {
        if (path == "" || !File.Exists(path)) return "";
        using (SKBitmap decoded = SKBitmap.Decode(path))
        using (SKBitmap rgba = decoded.Copy(SKColorType.Rgba8888))
        {
            BarcodeReaderGeneric reader = new BarcodeReaderGeneric();
            reader.Options.TryHarder = true;
            Result found = reader.Decode(new RGBLuminanceSource(rgba.Bytes, rgba.Width, rgba.Height, RGBLuminanceSource.BitmapFormat.RGBA32));
            return found != null ? found.Text : "";
        }
    }
}
