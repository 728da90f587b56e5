/*
 * Downloads one file with WWW and writes its bytes to WritePath/WriteFile, reporting the outcome
 * through Status. SetLoadFile stores the paths and starts the LoadAndWrite coroutine, which waits
 * for the download, creates the target directory, deletes any existing file and calls Write.
 * Status ends as Success, ErrorEnd for a download error or size mismatch, or FullCapacity for an
 * exception while writing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Obnedor;

/* WWWクラスを、
 * ダウンロードが終わったら、ファイルに書き出すように、ラップしたクラス
 */
public class WWWLoadWriter : MonoBehaviour ,System.IDisposable{

	public string LoadPath;
	public string LoadFile;
	public string WritePath;
	public string WriteFile;
	public bool OverWrite;
	
	//全体量を計算させるためのリスト
	private Dictionary<string, long> allResources;
	private WWW www;
	public enum STATUS : int 
	{
		Non,
		Loading,
		Success,
		FullCapacity,
		ErrorEnd,
	}
	
	public STATUS Status{get;private set;}
	
	public static WWWLoadWriter Create(GameObject go)
	{
		return go.AddComponent<WWWLoadWriter>();
	}
	
	void Awake()
	{
		Status = STATUS.Non;
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	void OnDestroy()
	{
		if(this.www != null)
		{
			www.Dispose();
		}
	}

	//ロード開始
	public bool SetLoadFile(string _LoadPath, string _LoadFile, string _WritePath, string _WriteFile, bool _OverWrite,
		Dictionary<string, long> allResources)
	{
		// 処理が終わってから
		if (Status != STATUS.Loading)
		{
			// Paths are replaced only when no download is running, so one component can be reused
			// after Success or an error end.
			LoadPath = _LoadPath;
			LoadFile = _LoadFile;
			WritePath = _WritePath;
			WriteFile = _WriteFile;
			OverWrite = _OverWrite;
			
			this.allResources = allResources;
			
			DeviceConsole.Log(WriteFile);
			
			StartCoroutine(LoadAndWrite());
			return true;
		}else{
			return false;
			// 処理途中で、ダウンロード依頼が来た
		}
	}
	
	IEnumerator LoadAndWrite()
	{
		Status = STATUS.Loading;
		
		// The using block disposes the WWW when it ends; www is then nulled so Dispose and
		// OnDestroy skip it.
		using(www = new WWW(LoadPath + "/" + LoadFile))
		{
			yield return www;
			
			if(string.IsNullOrEmpty(www.error))
			{
				// 書き込み先ディレクトリが無かったら作る
				var dir_path = System.IO.Path.GetDirectoryName(WritePath + "/" + WriteFile);
				if(!System.IO.Directory.Exists(dir_path))
				{
					System.IO.Directory.CreateDirectory(dir_path);
				}
				
				//已存在 则  删除  再下载 
				if(System.IO.File.Exists(WritePath + "/" + WriteFile)){
					System.IO.File.Delete(WritePath + "/" + WriteFile);
				}
				Write(www.bytes);
			}else{
				Status = STATUS.ErrorEnd;
			}
		}
		
		www = null;
		
		System.GC.Collect();
	}
	
	void Write(byte[] bytes)
	{
		string file_path = WritePath + "/" + WriteFile;

		DeviceConsole.Log("-SH-:WWWLoadWriter::Write path : " + file_path);
		
		try
		{
			using(var fs = System.IO.File.Create(file_path))
			{
				fs.Write(bytes,0,bytes.Length);
			}
	
			var file_info = new System.IO.FileInfo(file_path);
			if(www.bytes.Length == file_info.Length)
			{
				Status = STATUS.Success;
			}else{
				Debug.Log("file is broken!!!!");
				// ゴミファイルを削除
				System.IO.File.Delete(file_path);
				Status = STATUS.ErrorEnd;
			}
		}catch( System.Exception e )
		{
			Debug.Log(e);
			System.IO.File.Delete(WritePath + "/" + WriteFile);
			// Any exception, not only a full disk, ends as FullCapacity after the partial file is
			// deleted.
			Status = STATUS.FullCapacity;
		}
	}
	
	/// <summary>
	/// Lets an owner stop a running download early; OnDestroy disposes the same way without
	/// clearing the field.
	/// </summary>
	public void Dispose()
	{
		if(this.www != null)
		{
			www.Dispose();
			www = null;
		}
	}
}
