/*
 * Loads a table of asset file names and version numbers into a dictionary held by a lazily created
 * single instance, and answers version lookups from it. Initialize must run as a coroutine first;
 * until then, and for unknown names, getVersion returns 0.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;
using System.Collections;

//全クラスへの処理を記述
public class Master_AssetVersion_Manager
{
	private const string FILE_PATH = "Master_AssetVersion/asset";

	private static         Master_AssetVersion_Manager instance = null;
	public static Master_AssetVersion_Manager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new Master_AssetVersion_Manager();
			}
			return instance;
		}
	}

	public Dictionary<string, Master_AssetVersion> datas = new Dictionary<string, Master_AssetVersion>();

	public IEnumerator Initialize()
	{
		string fullpath = MasterDatas.getMasterDataDirPath() + FILE_PATH;
		string json_text = FileModule.read(new FileModule.FilePath(fullpath));

		if (json_text != null)
		{
			JSONNode jn;
			try
			{
				// Decryption is tried first and plain JSON second, the reverse of the order in
				// MasterDatas.LoadFromText.
				jn = JSON.Parse(LibCrypt.Decrypt(json_text));
			}
			catch
			{
				try
				{
					jn = JSON.Parse(json_text);
				}
				catch (Exception e)
				{
					Debug.LogError(string.Format("AssetVersionManager JSON parse error. {0}", e.Message));
					jn = null;
				}
			}
			yield return null;

			if (jn != null)
			{
				// Cleared only after a successful parse, so a failed reload keeps the old entries;
				// a repeated filename keeps its last version.
				datas.Clear();
				int i = 0;
				foreach (JSONNode node in jn.Childs)
				{
					datas[node["filename"]] = Master_AssetVersion.NewObject(node["filename"].Value, node["version"].AsInt);
					// i is tested before it is incremented, so the coroutine yields after the 1st,
					// 11th, 21st entry and so on.
					if (i++ % 10 == 0)
						yield return null;
				}
			}
		}
	}

	public int getVersion(string filename)
	{
		if (datas.ContainsKey(filename))
		{
			return datas[filename].version;
		}
		else
		{
			return 0;
		}
	}

	public class Master_AssetVersion
	{
		public string								filename			= string.Empty;
		public int									version;
		
		public static Master_AssetVersion NewObject(string filename, int version)
		{
			return new Master_AssetVersion()
			{
				filename	= filename, 
				version		= version
			};
		}
	}
}
