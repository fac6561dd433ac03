/*
 * Two startup paths exist. Start adds GameManager from the loaded code and removes this component
 * right away. The download path, run through checkUpdate, fetches an assembly, saves a copy in
 * persistent storage, loads it from the bytes and adds its GameManager type if present, retrying
 * every 3 seconds on failure.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Reflection;

public class HotUpdate : MonoBehaviour {
	private WWW www;

	void Start () {
		gameObject.AddComponent<GameManager> ();
		Destroy (this);
	}

	void checkUpdate () {
		StartCoroutine (download ());
	}

	IEnumerator download () {
		DownloadPanel.instance.show ("正在获取更新信息", 0);
		www = new WWW ("http://www.updates.example/ftp/book.dll");
		yield return www;
		if (www.error == null) {
			DownloadPanel.instance.show ("成功获取更新信息", 1);
			FileStream writefile = new FileStream(Application.persistentDataPath + "/book.dll", FileMode.Create);
			writefile.Write(www.bytes, 0, www.bytes.Length);
			writefile.Flush();
			writefile.Close();
			// The assembly is loaded from the bytes in memory, not from the saved file.
			Assembly assembly = Assembly.Load (www.bytes);
			if (assembly.GetType ("GameManager") != null) {
				gameObject.AddComponent(assembly.GetType("GameManager"));
			}
			Destroy (this);
		} else {
			DownloadPanel.instance.show ("获取更新信息失败(" + www.error + ")，正在重试", 0);
			yield return new WaitForSeconds (3);
			checkUpdate ();
		}
	}

	void Update () {
		if (www != null) {
			// Keeps overwriting the panel text with the progress message each frame while www is
			// set, including after the download ends.
			DownloadPanel.instance.show ("正在下载更新数据", www.progress);
		}
	}
}
