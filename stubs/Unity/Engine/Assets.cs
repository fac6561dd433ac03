// Stands in for UnityEngine's assets and loading: TextAsset, Texture/Texture2D (LoadImage reads the size of
// a PNG/JPEG with SkiaSharp), Sprite, Resources (files under Assets/Resources beside the program, or the
// folder env BOOK_resources names: images -> Texture2D, other files -> TextAsset, anything missing -> a
// blank placeholder asset GameObject), AsyncOperation, ResourceRequest, AssetBundle (holds the bytes,
// gives blank placeholders by name), AssetBundleRequest and WWW (a real GET on a background task).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using SkiaSharp;

namespace UnityEngine;

public class TextAsset : Object
{
    readonly byte[] data;

    internal TextAsset(byte[] data, string name)
    {
        this.data = data;
        this.name = name;
    }

    public string text { get { return Decode(data); } }
    public byte[] bytes { get { return data; } }

    internal static string Decode(byte[] data)
    {
        int bom = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
        return Encoding.UTF8.GetString(data, bom, data.Length - bom);
    }
}

public class Texture : Object
{
    public int width { get; set; }
    public int height { get; set; }
}

public enum TextureFormat
{
    RGB24 = 3,
    RGBA32 = 4,
    ARGB32 = 5
}

public class Texture2D : Texture
{
    public Texture2D(int width, int height)
    {
        this.width = width;
        this.height = height;
    }

    /// <summary>
    /// The format and mipChain are ignored here, while Unity creates the texture in that format and
    /// with mipmaps when mipChain is true.
    /// </summary>
    public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height)
    {
    }

    /// <summary>
    /// Only the width and height are read, and no pixels are kept, unlike Unity, which decodes the
    /// image into the texture.
    /// </summary>
    public bool LoadImage(byte[] data)
    {
        using (SKCodec codec = SKCodec.Create(new SKMemoryStream(data)))
        {
            if (codec == null)
            {
                return false;
            }
            width = codec.Info.Width;
            height = codec.Info.Height;
            return true;
        }
    }
}

public class Sprite : Object
{
}

public class AsyncOperation : YieldInstruction
{
    /// <summary>
    /// This reports done with progress 1 from the start, while Unity's operations report progress
    /// and finish later as the work runs.
    /// </summary>
    public bool isDone { get { return true; } }
    public float progress { get { return 1; } }
}

public class ResourceRequest : AsyncOperation
{
    public Object asset { get; internal set; }
}

public class AssetBundleRequest : AsyncOperation
{
    public Object asset { get; internal set; }
}

public static class Resources
{
    static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
    static readonly Dictionary<string, Object> blanks = new Dictionary<string, Object>();

    public static Object Load(string path) { return Load(path, typeof(Object)); }

    public static Object Load(string path, Type systemTypeInstance)
    {
        Object asset;
        if (!loaded.TryGetValue(path, out asset))
        {
            string file = FindFile(path);
            if (file != null)
            {
                byte[] data = File.ReadAllBytes(file);
                string ext = Path.GetExtension(file).ToLowerInvariant();
                string name = Path.GetFileName(path);
                if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
                {
                    Texture2D texture = new Texture2D(2, 2) { name = name };
                    texture.LoadImage(data);
                    asset = texture;
                }
                else
                {
                    asset = new TextAsset(data, name);
                }
            }
            loaded[path] = asset;
        }
        if (!ReferenceEquals(asset, null))
        {
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }
        // A missing asset asked for as any type but TextAsset gives a blank placeholder here,
        // while Unity returns null.
        return systemTypeInstance == typeof(TextAsset) ? null : Blank(blanks, path, systemTypeInstance);
    }

    /// <summary>
    /// This loads at once, while Unity loads in the background.
    /// </summary>
    public static ResourceRequest LoadAsync(string path) { return new ResourceRequest { asset = Load(path) }; }
    public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

    internal static void Forget()
    {
        loaded.Clear();
        blanks.Clear();
    }

    // <root>/<path>.<any extension>, or null
    internal static string FindFile(string path)
    {
        string root = Environment.GetEnvironmentVariable("BOOK_resources") ?? Path.Combine(AppContext.BaseDirectory, "Assets", "Resources");
        string dir = Path.GetDirectoryName(Path.Combine(root, path));
        if (!Directory.Exists(dir))
        {
            return null;
        }
        foreach (string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
        {
            if (Path.GetFileNameWithoutExtension(file) == Path.GetFileName(path) && !file.EndsWith(".meta"))
            {
                return file;
            }
        }
        return null;
    }

    // a blank asset of the type asked: texture, sprite, or a placeholder GameObject (one per path)
    internal static Object Blank(Dictionary<string, Object> cache, string path, Type type)
    {
        string name = Path.GetFileName(path);
        if (type == typeof(Texture) || type == typeof(Texture2D))
        {
            return new Texture2D(2, 2) { name = name };
        }
        if (type == typeof(Sprite))
        {
            return new Sprite { name = name };
        }
        Object asset;
        if (!cache.TryGetValue(path, out asset))
        {
            cache[path] = asset = new GameObject(name, false);
        }
        GameObject go = (GameObject)asset;
        return typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : go;
    }
}

public class AssetBundle : Object
{
    readonly byte[] data;
    readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

    internal AssetBundle(byte[] data, string name)
    {
        this.data = data;
        this.name = name;
    }

    public Object mainAsset { get { return LoadAsset(name); } }
    public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }

    public Object LoadAsset(string name, Type type)
    {
        // The bundle's contents are never read: a TextAsset holds all the bundle's bytes and other
        // types are placeholders, while Unity returns the named asset or null.
        return type == typeof(TextAsset) ? new TextAsset(data, name) : Resources.Blank(assets, name, type);
    }

    public AssetBundleRequest LoadAssetAsync(string name, Type type)
    {
        return new AssetBundleRequest { asset = LoadAsset(name, type) };
    }
}

// http(s) through HttpClient (no proxy: the servers are local), file:// and plain paths from disk.
public class WWW : IDisposable
{
    static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false });
    volatile bool done;
    volatile float fraction;
    string failure;
    byte[] data;
    AssetBundle bundle;

    public WWW(string url)
    {
        this.url = url;
        Task.Run(Fetch);
    }

    /// <summary>
    /// The version is ignored and nothing is cached, so every call downloads again, unlike Unity.
    /// </summary>
    public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
    public string url { get; }
    public bool isDone { get { return done; } }
    public float progress { get { return done ? 1 : fraction; } }
    public string error { get { return done ? failure : null; } }
    public byte[] bytes { get { return done ? data : null; } }
    public string text { get { return bytes == null ? null : TextAsset.Decode(bytes); } }

    public Texture2D texture
    {
        get
        {
            Texture2D t = new Texture2D(2, 2);
            if (bytes != null)
            {
                t.LoadImage(bytes);
            }
            return t;
        }
    }

    public AssetBundle assetBundle
    {
        get
        {
            if (ReferenceEquals(bundle, null) && bytes != null && failure == null)
            {
                bundle = new AssetBundle(bytes, Path.GetFileNameWithoutExtension(url.Split('?')[0]));
            }
            return bundle;
        }
    }

    public void Dispose()
    {
    }

    async Task Fetch()
    {
        try
        {
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                        return;
                    }
                    long total = response.Content.Headers.ContentLength ?? -1;
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    {
                        MemoryStream received = new MemoryStream();
                        byte[] buffer = new byte[65536];
                        int n;
                        while ((n = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            received.Write(buffer, 0, n);
                            if (total > 0)
                            {
                                fraction = (float)received.Length / total;
                            }
                        }
                        data = received.ToArray();
                    }
                }
            }
            else
            {
                data = File.ReadAllBytes(url.StartsWith("file://") ? new Uri(url).LocalPath : url);
            }
        }
        catch (Exception e)
        {
            failure = e.Message;
        }
        finally
        {
            done = true;
        }
    }
}
