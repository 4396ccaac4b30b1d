/*
 * Base class for master data records that fill their own fields by reflection from JSON.
 * LoadFromFile builds a path from getMasterDataDirPath and getFileName, decrypts the file and
 * hands the text to LoadFromText. LoadFromText parses the text and passes each top-level key,
 * prefixed with _dt_, to SetField. Subclasses supply MASTER_NAME and declare matching fields;
 * isEmpty turns false only after a whole load succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System.Reflection;
using UnityEngine;

// 継承専用
// マスターデータへの処理を記述
public class MasterDatas {

	protected bool __isEmpty = true;	//データ構造体の汎用的な初期化確認
	public bool isEmpty {
		get { return this.__isEmpty; }
	}

	// /Assets/MasterDatas/{MASTER_NAME}/0xxxx.json → "0xxxx.json"をkeyにしたHashに全データのインスタンスを保存
	public virtual string	MASTER_NAME		{ get { return string.Empty; } }	//"master_unit"のように各継承クラスで定義

	//ハッシュの中に入れるデータのセット
	public void SetField(string key, System.Object data)
	{
		// Finds a public or non-public instance field by name; a missing field or an unhandled
		// field type is skipped without error.
		FieldInfo fi = this.GetType().GetField(key, 
		                                       BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		if (fi == null)
		{
			return;
		}

		if (fi.FieldType == typeof(int))
		{
			// The text null leaves int, double and bool fields at their current value, while a
			// string field receives null as literal text.
			if(data.ToString() != "null")
			{
				fi.SetValue(this, Convert.ToInt32(data));
			}
		}
		else if (fi.FieldType == typeof(int[]))
		{
			// The data is JSON array text, so [1,2,3] becomes a new int[3] holding 1, 2 and 3.
			JSONNode array = JSONNode.Parse(data.ToString());
			int[] arr_data = new int[array.Count];
			int i = 0;
			foreach (string val in array.Childs)
			{
				arr_data.SetValue(Convert.ToInt32(val), i);
				++i;
			}
			fi.SetValue(this, arr_data.Clone());
		}
		else if (fi.FieldType == typeof(string))
		{
			fi.SetValue(this, Convert.ToString(data));
		}
		else if (fi.FieldType == typeof(double))
		{
			if(data.ToString() != "null")
			{
				fi.SetValue(this, Convert.ToDouble(data));
			}
		}
		else if (fi.FieldType == typeof(bool))
		{
			if( data.ToString() != "null" )
			{
				fi.SetValue(this, Convert.ToBoolean(data));
			}
		}
	}
	
	public void SetArrField(string key, System.Object data)
	{
		FieldInfo fi = this.GetType().GetField(key, 
			BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		if (fi == null)
		{
			return;
		}
		
		// Unlike SetField, this has no null text check and handles no int[] or bool fields.
		if (fi.FieldType == typeof(int))
		{
			fi.SetValue(this, Convert.ToInt32(data));
		}
		else if (fi.FieldType == typeof(string))
		{
			fi.SetValue(this, Convert.ToString(data));
		}
		else if (fi.FieldType == typeof(double))
		{
			fi.SetValue(this, Convert.ToDouble(data));
		}
	}

	/// <summary>
	/// Only public instance properties are set.
	/// </summary>
	public void SetProperty(string key, System.Object data)
	{
		PropertyInfo pi = this.GetType().GetProperty(key, BindingFlags.Instance | BindingFlags.Public);
		if (pi == null)
		{
			return;
		}

		// int.Parse throws on text that is not an integer, and the string case needs data to be a
		// string already.
		if (pi.PropertyType == typeof(int))
		{
			pi.SetValue(this, int.Parse(data.ToString()), null);
		}
		else if (pi.PropertyType == typeof(string))
		{
			pi.SetValue(this, (string)data, null);
		}
		else if (pi.PropertyType == typeof(double))
		{
			pi.SetValue(this, Convert.ToDouble(data), null);
		}
	}
	
	// internalなものをここにまとめています

	// ファイルからロードしてJSON形式へ
	protected bool LoadFromFile(string identify_id)
	{
		if (identify_id == null)
		{
			return false;
		}

		string path = getMasterDataDirPath() + getFileName(identify_id);
		// The file text is decrypted here, and LoadFromText decrypts once more if the result still
		// does not parse.
		return LoadFromText(LibCrypt.Decrypt(FileModule.read(new FileModule.FilePath(path))));
	}

	// JSON形式の文字列からロード
	protected bool LoadFromText(string json_text)
	{
		if (json_text == null)
		{
			return false;
		}

		try
		{
			JSONNode json;
			try
			{
				try
				{
					json = JSON.Parse(json_text);  //("暗号化失敗はここで弾いてRetry")
				}
				catch
				{
					json = JSON.Parse(LibCrypt.Decrypt(json_text));  //("パースに失敗した場合、暗号化失敗が考えられるのでDecryptしてRetry")
				}
			}
			catch (Exception parseEx)
			{
				Debug.LogError("JSON PARSE ERROR!! LoadFromText");
				Debug.LogError("ErrorMessage: " + parseEx.Message);
				json = null;
			}

			if (json == null)
			{
				return false;
			}
			JSONClass json_class = json.AsObject;
			// Each value's JSON text is stripped of its surrounding quotes, so
			// {"name":"abc","id":5} sets _dt_name to abc and _dt_id to 5.
			foreach (KeyValuePair<string, JSONNode> kvp in json_class)
			{
				SetField("_dt_" + kvp.Key, kvp.Value.ToString().Trim(new char[] {'"'}));
			}
			__isEmpty = false;
			return true;
		}
		catch (Exception ex)
		{
			// If a SetField call throws, the fields set before it stay set, but isEmpty remains
			// true and false is returned.
			Debug.Log("SET FIELD ERROR!!");
			Debug.Log("ErrorMessage: " + ex.Message);
		}
		return false;
	}

	// ファイル名。キー
	public virtual string getFileName(string identify_id)
	{
		// For identify_id 0001.json and MASTER_NAME master_unit this gives master_unit/0001.json,
		// which LoadFromFile prefixes with /MasterDatas/.
		return MASTER_NAME + "/" + identify_id;
	}

	public static string getMasterDataDirPath()
	{
		return "/MasterDatas/";
	}

	//デフォルトのレコード名を取得
	public virtual IEnumerable<string> getAllMasterNames()
	{
		// Both overloads are lazy iterators, so the directory is read only when the result is
		// enumerated.
		foreach (string name in MasterDatas.getAllMasterNames(MASTER_NAME))  //("for文じゃなくすべて返したい")
		{
			yield return name;
		}
	}

	//カレントディレクトリ以下のマスターデータ名を全て取得
	public static IEnumerable<string> getAllMasterNames(string masterName)
	{
		string dirName = MasterDatas.getMasterDataDirPath() + masterName;  // Assets/MasterDatas/DIRNAME
		foreach (string name in FileModule.getDirFiles(new FileModule.FilePath(dirName)))
		{
			yield return name;
		}
	}
}
