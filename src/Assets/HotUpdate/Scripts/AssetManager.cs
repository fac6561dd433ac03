/*
 * Loads asset bundles through the platform's versioned download cache and keeps them in a
 * per-instance dictionary keyed by file name without extension. The getOrLoad methods choose
 * between such a bundle and the Resources folder by whether PlayerPrefs holds a key for that file
 * name, and loadAsset writes that key. Async lookups leave their request and result in public
 * fields for the caller to read after yielding. Separate helpers download textures and plain files
 * to disk and read textures back. Only one WWW is tracked at a time for progress reporting.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;

public class AssetRef {
	public AssetBundle asset;
	public string url;
	public string filename;
	public int version;
}

public class AssetManager : MonoBehaviour {
	public static AssetManager instance;

	public delegate void AssetDownloadFinishDelegate (AssetBundle asset);
	public delegate void AssetDownloadErrorDelegate(string err);
	public delegate void AssetDownloadDelegate(float percent);

	/// <summary>
	/// Keyed by file name without extension, so bundles from different URLs that share a name
	/// collide and only the first is kept.
	/// </summary>
	private Dictionary<string, AssetRef> assets = new Dictionary<string, AssetRef> ();
	private Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D> ();

	/// <summary>
	/// After yielding on getAssetAsync or getOrLoadAsync, callers read these fields; a later call
	/// overwrites them.
	/// </summary>
	public AssetBundleRequest abReq;
	public ResourceRequest resReq;
	[HideInInspector]
	public Object asset;

	/// <summary>
	/// Shared by loadAsset and loadAssets, so running both at once lets the later one replace the
	/// tracked download.
	/// </summary>
	public WWW www;
	private AssetDownloadDelegate onAssetDownload;

	void Awake () {
		instance = this;
	}

	/// <summary>
	/// Reports download progress every frame while a loadAsset download is running and a progress
	/// callback was given.
	/// </summary>
	void Update () {
		if (www != null && onAssetDownload != null) {
			onAssetDownload (www.progress);
		}
	}

	/// <summary>
	/// net or local
	/// </summary>
	/// <returns>The asset.</returns>
	/// <param name="url">URL.</param>
	public IEnumerator loadAsset (string url, int version, 
		AssetDownloadFinishDelegate onfinish = null, 
		AssetDownloadErrorDelegate onerror = null, 
		AssetDownloadDelegate ondownload = null) {
		string filename = Path.GetFileNameWithoutExtension (url);
		// An already loaded name is skipped without invoking any callback.
		if (!assets.ContainsKey(filename)) {
			DebugManager.instance.addLog("loadAsset: " + url + " " + version);
				onAssetDownload = ondownload;
				// The version is passed to the cache, so a higher version number for the same URL
				// forces a fresh download.
				using (www = WWW.LoadFromCacheOrDownload(url, version)) {
					yield return www;
					if (!string.IsNullOrEmpty(www.error)) {
						if (onerror != null) {
							onerror(www.error);
						}
					} else if (www.assetBundle != null) {
						AssetRef asset = new AssetRef();
						asset.asset = www.assetBundle;
						asset.url = url;
						asset.version = version;
						assets.Add(filename, asset);

						// Records "url;version" under the file name; the getOrLoad methods only
						// test that this key exists, and it stays in PlayerPrefs after the app
						// closes.
						string sign = url + ";" + version.ToString();
						PlayerPrefs.SetString(filename, sign);
						if (onfinish != null) {
							onfinish(www.assetBundle);
						}
					}
				}
				// Cleared after the using block so Update stops reporting progress.
				www = null;
				onAssetDownload = null;
		}
	}

	/// <summary>
	/// Loads the given URL/version pairs one at a time. Unlike loadAsset it writes no PlayerPrefs
	/// key, and any download error throws, which ends the coroutine and leaves later files
	/// unloaded.
	/// </summary>
	public IEnumerator loadAssets (List<KeyValuePair<string, int>> files) {
		foreach (KeyValuePair<string, int> file in files) {
			string url = file.Key;
			string filename = Path.GetFileNameWithoutExtension (url);
			if (!assets.ContainsKey (filename)) {
				using (www = WWW.LoadFromCacheOrDownload(url, file.Value)) {
					yield return www;
					if (!string.IsNullOrEmpty(www.error)) {
						throw new System.Exception("loadAssets download error:" + www.error);

					} else if (www.assetBundle != null) {
						AssetRef asset = new AssetRef();
						asset.asset = www.assetBundle;
						asset.url = url;
						asset.version = file.Value;
						assets.Add(filename, asset);
					}
				}
				www = null;
				onAssetDownload = null;
			}
		}
	}

	public Object getAsset (string filename) {
		if (assets.ContainsKey (filename)) {
			return assets[filename].asset.mainAsset;
		} else {
			return null;
		}
	}

	public Object getAsset (string filename, string assetname) {
		if (assets.ContainsKey (filename)) {
			return assets [filename].asset.LoadAsset (assetname);
		} else {
			return null;
		}
	}

	public Object getAsset (string filename, string asset, System.Type type) {
		if (assets.ContainsKey (filename)) {
			return assets [filename].asset.LoadAsset (asset, type);
		} else {
			return null;
		}
	}

	public IEnumerator getAssetAsync (string filename, string assetname) {
		// The file name must already be in the loaded set; otherwise the dictionary lookup throws
		// before any request starts.
		abReq = assets[filename].asset.LoadAssetAsync (assetname, typeof(GameObject));
		yield return abReq;
	}

	public IEnumerator getOrLoadAsync (string filename, string path) {
		// The bundle branch loads an asset named after the bundle itself, and it still needs that
		// bundle loaded in this session.
		if (PlayerPrefs.HasKey(filename)) {
			abReq = assets [filename].asset.LoadAssetAsync (filename, typeof(GameObject));
			yield return abReq;
			asset = abReq.asset as GameObject;

		} else {
			// The Resources path is the prefix and name joined as is, so "UI/" and "Shop" give
			// "UI/Shop"; the prefix must carry its own separator.
			StringBuilder temp = new StringBuilder();
			temp.Append(path);
			temp.Append(filename);
			resReq = Resources.LoadAsync (temp.ToString());
			yield return resReq;
			asset = resReq.asset as GameObject;
		}
	}

	public Object getOrLoadAsset (string filename, string path) {
		if (PlayerPrefs.HasKey(filename)) {
			return getAsset(filename);
		} else {
			StringBuilder temp = new StringBuilder();
			temp.Append(path);
			temp.Append(filename);
			return Resources.Load(temp.ToString());
		}
	}

	public Object getOrLoadAsset (string filename, string res, string path) {
		if (PlayerPrefs.HasKey(filename)) {
			return getAsset(filename, res);
		} else {
			StringBuilder temp = new StringBuilder();
			temp.Append(path);
			temp.Append(res);
			return Resources.Load(temp.ToString());
		}
	}

	public Object getOrLoadAsset (string filename, string res, System.Type type, string path) {
		if (PlayerPrefs.HasKey(filename)) {
			return getAsset(filename, res, type);
		} else {
			StringBuilder temp = new StringBuilder();
			temp.Append(path);
			temp.Append(res);
			return Resources.Load(temp.ToString(), type);
		}
	}

	public void unloadAsset (string file) {
	}

	/// <summary>
	/// The texture is cached in memory under path plus URL file name, the callback runs, and then
	/// the raw bytes are written to that same path. A later getTexture can therefore rebuild it
	/// from disk.
	/// </summary>
	public IEnumerator downloadTexture (string url, string path, VoidDelegate onfinish = null) {
		using (WWW w3 = new WWW (url)) {
			yield return w3;
			if (w3.error != null) {
				DebugManager.instance.addError("download texture error:" + w3.error + "\r\n" + url, true);
			} else if (w3.texture != null) {
				string filename = Path.GetFileName(url);
				textures[path + filename] = w3.texture;
				if (onfinish != null) {
					onfinish ();
				}
				FileStream writefile = new FileStream(path + filename, FileMode.Create);
				writefile.Write(w3.bytes, 0, w3.bytes.Length);
				writefile.Flush();
				writefile.Close();
			}
		}
	}

	public Texture2D getTexture (string path, string filename) {
		if (!File.Exists (path + filename)) {
			return null;
		}

		try {
			FileStream readfile = new FileStream(path + filename, FileMode.Open);
			byte[] bytes = new byte[readfile.Length];
			readfile.Read(bytes, 0, (int)readfile.Length);
			readfile.Close();
			// LoadImage resizes the 0x0 texture to the image's real size.
			Texture2D te = new Texture2D(0, 0, TextureFormat.RGB24, false);
			te.LoadImage(bytes);
			return te;

		} catch (IOException e) {
			DebugManager.instance.addLog("getTexture exception: " + e.Message);
			return null;
		}
	}

	/// <summary>
	/// Unlike downloadTexture, the callback runs only after the file has been written.
	/// </summary>
	public IEnumerator downloadFile (string url, string path, VoidDelegate onfinish = null) {
		string filename = Path.GetFileName(url);
		using (WWW w3 = new WWW (url)) {
			yield return w3;
			if (w3.error != null) {
				DebugManager.instance.addError("download file error:" + w3.error + "\r\n" + url, true);
			} else if (w3.bytes != null) {
				FileStream writefile = new FileStream(path + filename, FileMode.Create);
				writefile.Write(w3.bytes, 0, w3.bytes.Length);
				writefile.Flush();
				writefile.Close();
				if (onfinish != null) {
					onfinish ();
				}
			}
		}
	}
}
