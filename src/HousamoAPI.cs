using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// 東京放課後サモナーズサーバー専用APIクラス
/// </summary>
public class HousamoAPI {

	private static string domain { get { return Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "https://elb.game.example"; } }
	private static string _userAgent = "HousamoAPI/%VER% %OS% %DEVICE%";
	private static string _cacheUserAgent;
	private static string _dbVerHeaderName = "MasterDataVersion";
	private static string _dbVerCache;

	/// <summary>
	/// UserAgent
	/// </summary>
	public static string userAgent {
		get {
			if(_cacheUserAgent == null) {
				_cacheUserAgent = _userAgent.Replace("%VER%", CSDEF.APPLICATION_VERSION)
					.Replace("%OS%", SystemInfo.operatingSystem)
					.Replace("%DEVICE%", SystemInfo.deviceModel);
			}
			return _cacheUserAgent;
		}
	}

	/// <summary>
	/// 戻り値タイプ
	/// </summary>
	public enum ErrorCode {
		/// <summary>
		/// 初期化エラー
		/// </summary>
		INIT_ERROR = 0,

		/// <summary>
		/// サーバーエラー
		/// </summary>
		SERVER_ERROR = 1,

		/// <summary>
		/// JSON解析エラー
		/// </summary>
		JSON_PARSE_ERROR = 2,

		/// <summary>
		/// APIエラー
		/// </summary>
		API_ERROR = 3,
	}

	// 通信変数類
	private WWW _www;
	private string method;
	private string path;
	private Dictionary<string,string> param;
	private int _newestMasterDataVersion;
	private string _uri;
	private bool _isDone;
	private bool _resultCached;
	private string _error;
	private ErrorCode _errorCode;
	private JSONNode _json;
	private bool _isMaintenance;
	private bool _isOldVersion;

	/// <summary>
	/// ダウンロード中に呼ばれるコールバック
	/// </summary>
	protected Func<WWW,bool> funcDownloading;

	/// <summary>
	/// エラー時に呼ばれるコールバック
	/// </summary>
	protected Func<WWW,ErrorCode,string,bool> funcError = _default_ErrorFunc;

	/// <summary>
	/// 正常終了時に呼ばれるコールバック
	/// </summary>
	protected Func<JSONNode,bool> funcSuccess;

	/// <summary>
	/// クライアントが最新でない場合に呼ばれるコールバック
	/// </summary>
	protected Func<HousamoAPI, bool> funcNewVersionRelease = _default_NewVersionReleaseFunc;

	/// <summary>
	/// 新しいMasterDataリリースされてた場合に呼ばれるコールバック
	/// </summary>
	protected Func<HousamoAPI, bool> funcNewMasterDataRelease;

	/// <summary>
	/// メンテナンス中のときに呼ばれるコールバック
	/// </summary>
	protected Func<HousamoAPI, bool> funcMaintenance = _default_MaintenanceFunc;

	/// <summary>
	/// AuthKey
	/// </summary>
	static private string _cache_authKey;
	static private bool _cache_isSetAuthKey;

	/// <summary>
	/// MasterDataVersion（キャッシュ）
	/// </summary>
	static private int? _cache_masterdata_version;

	/// <summary>
	/// エラー時のリトライまでの秒数
	/// </summary>
	public float waitSeconds = 3f;

	/// <summary>
	/// 東京放課後サモナーズサーバーへのリクエストをリクエストするクラスです。
	/// </summary>
	public HousamoAPI(string method, string path, Dictionary<string,string> param) {
		method = method.ToUpper();
		switch(method) {
		case "GET":
		case "POST":
			break;
		default:
			method = "GET";
			break;
		}
		this.method = method;
		this.path = path;
		this.param = param;
	}

	private void _www_init() {
		_resultCached = false;
		_error = null;
		_errorCode = ErrorCode.INIT_ERROR;
		_json = null;
		_isMaintenance = false;
		_isOldVersion = false;
		_www = null;
	}

	~HousamoAPI() {
		if(_www != null) {
			_www.Dispose();
		}
	}

	static PopupWindowManager newVersionReleasePopup;
	static PopupWindowManager maintenancePopup;

	/// <summary>
	/// 戻り値のエラーが発生した時のデフォルトメソッド
	/// </summary>
	static private bool _default_ErrorFunc(WWW www, ErrorCode errorCode, string errorMsg) {
		string errorCodeStr = _getStringByErrorCode(errorCode);
		var p = PopupWindowManager.CreateWindow();
		p.AddMessage("通信エラーが発生しました。");
		p.AddMessage(string.Format("{0}: {1}", errorCodeStr, errorMsg));
		p.AddButton("CLOSE", null);
		p.Show();
		return true;
	}

	/// <summary>
	/// 新規バージョンがリリースされた時
	/// </summary>
	static bool _default_NewVersionReleaseFunc(HousamoAPI api) {
		if(newVersionReleasePopup == null) {
			newVersionReleasePopup = PopupWindowManager.CreateWindow();
			newVersionReleasePopup.AddMessage("新しいクライアントがリリースされています。");
			string storeName = "ストア";
			string storeUrl = null;
			#if UNITY_IPHONE
				storeName = "App Store";
				storeUrl = CSDEF.APPLICATION_APPSTORE_URL;
			#elif UNITY_ANDROID
				storeName = "GooglePlay";
				storeUrl = CSDEF.APPLICATION_GOOGLEPLAY_URL;
			#endif
			newVersionReleasePopup.AddMessage(string.Format("{0}からクライアントの更新をしてください。", storeName));
			newVersionReleasePopup.AddButton("CLOSE", delegate(string val) {
				if(storeUrl != null) {
					Application.OpenURL(storeUrl);
				}
				Application.Quit();
			});
		}
		newVersionReleasePopup.Show();
		Time.timeScale = 0f;
		return true;
	}

	/// <summary>
	/// メンテナンス時
	/// </summary>
	static bool _default_MaintenanceFunc(HousamoAPI api) {
		if(maintenancePopup == null) {
			maintenancePopup = PopupWindowManager.CreateWindow();
			maintenancePopup.AddMessage("現在、メンテナンス中です。");
			maintenancePopup.AddMessage("終了時間の予定については\n『東京放課後サモナーズ』公式ウェブサイト\n（http://www.game.example）\nをご参照ください。");
			maintenancePopup.AddButton("CLOSE", delegate(string val) {
				Application.Quit();
			});
		}
		maintenancePopup.Show();
		Time.timeScale = 0f;
		return true;
	}

	/// <summary>
	/// 通信の開始
	/// </summary>
	public IEnumerator start() {
		if(_www != null) {
			Debug.LogError("HousamoAPI Duplicate start call!! [" + this.path + "]");
			yield break;
		}

		string add_query = string.Empty;
		if(this.method == "GET") {
			foreach(KeyValuePair<string, string> kvp in this.param) {
				if(add_query != string.Empty) {
					add_query += "&";
				}
				add_query += WWW.EscapeURL(kvp.Key) + "=" + WWW.EscapeURL(kvp.Value);
			}
			if(add_query != string.Empty) {
				add_query = "?" + add_query;
			}
		}
		_uri = domain + this.path + add_query;

		WWWForm _wwwForm = null;
		if(this.method == "POST") {
			_wwwForm = new WWWForm();
			foreach(KeyValuePair<string, string> kvp in this.param) {
				_wwwForm.AddField(kvp.Key, kvp.Value);
			}
		}

		Dictionary<string, string> _wwwHeader = new Dictionary<string, string>();
		_wwwHeader["User-Agent"] = userAgent;
		if(_dbVerCache == null) {
			_dbVerCache = GetMasterDataVersions();
		}
		_wwwHeader[_dbVerHeaderName] = _dbVerCache;
		_wwwHeader["Response-Crypt"] = "enable";

		while(true) {
			_www_init();
			if(_wwwForm == null) {
				_www = new WWW(_uri, null, _wwwHeader);
			} else {
				_www = new WWW(_uri, _wwwForm.data, _wwwHeader);
			}
			while(!_www.isDone) {
				if(funcDownloading != null) {
					funcDownloading(_www);
				}
				yield return null;
			}
			_parseJson();

			bool isRetry = false;
			if(_isOldVersion) {
				if(funcNewVersionRelease != null) {
					funcNewVersionRelease(this);
				}
				break;
			}
			if(_isMaintenance) {
				if(funcMaintenance != null) {
					funcMaintenance(this);
				}
				break;
			}
			if(funcNewMasterDataRelease != null && _newestMasterDataVersion > GetMasterDataVersionByInt()) {
				funcNewMasterDataRelease(this);
				_isDone = true;
				break;
			}
			if(error == null) {
				if(funcSuccess != null) {
					isRetry = !funcSuccess(json);
				}
			} else if(funcError != null) {
				isRetry = !funcError(_www, errorCode, error);
			}
			if(!isRetry) {
				_isDone = true;
				break;
			}
			if(waitSeconds > 0f) {
				yield return new WaitForSeconds(waitSeconds);
			}
		}
	}

	public HousamoAPI setFuncDownloading(Func<WWW, bool> func) {
		funcDownloading = func;
		return this;
	}
	public HousamoAPI setFuncError(Func<WWW, ErrorCode, string, bool> func) {
		funcError = func;
		return this;
	}
	public HousamoAPI setFuncSuccess(Func<JSONNode, bool> func) {
		funcSuccess = func;
		return this;
	}
	public HousamoAPI setFuncNewMasterDataRelease(Func<HousamoAPI, bool> func) {
		funcNewMasterDataRelease = func;
		return this;
	}
	public HousamoAPI setFuncNewVersionRelease(Func<HousamoAPI, bool> func) {
		funcNewVersionRelease = func;
		return this;
	}
	public HousamoAPI setFuncMaintenance(Func<HousamoAPI, bool> func) {
		funcMaintenance = func;
		return this;
	}

	/// <summary>
	/// 受信完了しているかどうか
	/// </summary>
	public bool isDone {
		get { return _isDone; }
	}

	/// <summary>
	/// 受信状況
	/// </summary>
	public float progress {
		get { return _www == null ? 0f : _www.progress; }
	}

	/// <summary>
	/// 受信で帰ってきたレスポンスヘッダー
	/// </summary>
	public Dictionary<string, string> responseHeaders {
		get { return _www == null ? null : _www.responseHeaders; }
	}

	/// <summary>
	/// 受信データ内容(JSON)
	/// </summary>
	public string text {
		get { return _www == null ? null : _www.text; }
	}

	/// <summary>
	/// レスポンス解析
	/// </summary>
	private void _parseJson() {
		if(_resultCached) {
			return;
		}
		if(_www == null) {
			return;
		}
		if(!_www.isDone) {
			return;
		}

		// ClientVersionチェック
		if(_www.responseHeaders.ContainsKey("ClientVersion")) {
			string serverClientVersion = _www.responseHeaders["ClientVersion"];
			string thisClientVersion = CSDEF.APPLICATION_VERSION;
			string[] serverVerArr = serverClientVersion.Split(new char[]{'.'});
			string[] thisVerArr = thisClientVersion.Split(new char[]{'.'});
			for(int i = 0;i < serverVerArr.Length;i++) {
				if(i >= thisVerArr.Length) {
					_isOldVersion = true;
					break;
				}
				int svVerNumber;
				if(!int.TryParse(serverVerArr[i], out svVerNumber)) {
					svVerNumber = 0;
				}
				int tcVerNumber;
				if(!int.TryParse(thisVerArr[i], out tcVerNumber)) {
					tcVerNumber = 0;
				}
				if(svVerNumber > tcVerNumber) {
					_isOldVersion = true;
					break;
				}
				if(svVerNumber < tcVerNumber) {
					break;
				}
			}
		}

		// Maintenance
		if(_www.responseHeaders.ContainsKey("Maintenance")) {
			_isMaintenance = true;
		}

		// MasterDataVersion
		if(_www.responseHeaders.ContainsKey("MasterDataVersion")) {
			int masterDataVersion = 0;
			if(int.TryParse(_www.responseHeaders["MasterDataVersion"], out masterDataVersion)) {
				_newestMasterDataVersion = masterDataVersion;
			}
		}

		// レスポンスなしの場合
		if(_www.error != null) {
			_errorCode = ErrorCode.SERVER_ERROR;
			_error = _www.error;
			_resultCached = true;
			return;
		}

		// JSONのパース
		try {
			JSONNode rd = null;
			try {
				rd = JSON.Parse(LibCrypt.Decrypt(_www.text));
			} catch {
				rd = JSON.Parse(_www.text);
			}
			_json = rd;
		} catch {
			_errorCode = ErrorCode.JSON_PARSE_ERROR;
			_error = "JSON parse error";
		}
		_resultCached = true;
	}

	/// <summary>
	/// 通信結果のJSON
	/// </summary>
	public JSONNode json {
		get { _parseJson(); return _json; }
	}

	/// <summary>
	/// 通信エラーの文字列
	/// </summary>
	public string error {
		get { _parseJson(); return _error; }
	}

	/// <summary>
	/// 通信成功
	/// </summary>
	public bool isSuccess {
		get { return this.error == null; }
	}

	/// <summary>
	/// 戻り値
	/// </summary>
	public ErrorCode errorCode {
		get { _parseJson(); return _errorCode; }
	}

	/// <summary>
	/// メンテナンス中
	/// </summary>
	public bool isMaintenance {
		get { _parseJson(); return _isMaintenance; }
	}

	/// <summary>
	/// 最新マスターデータバージョン
	/// </summary>
	public int newestMasterDataVersion {
		get { _parseJson(); return _newestMasterDataVersion; }
	}

	private static string _getStringByErrorCode(ErrorCode errorCode) {
		string errorCodeName = "unknown";
		switch(errorCode) {
		case ErrorCode.INIT_ERROR :
			errorCodeName = "INIT_ERROR";
			break;
		case ErrorCode.API_ERROR :
			errorCodeName = "API_ERROR";
			break;
		case ErrorCode.SERVER_ERROR :
			errorCodeName = "SERVER_ERROR";
			break;
		case ErrorCode.JSON_PARSE_ERROR :
			errorCodeName = "JSON_PARSE_ERROR";
			break;
		default :
			errorCodeName = errorCode.ToString();
			break;
		}
		return errorCodeName;
	}

	/// <summary>
	/// バックアップ設定
	/// </summary>
	public enum BackupScope {
		NoAction = 0,
		DisableBackupFile,
		DisableBackupDirectory,
		EnableBackupFile,
		EnableBackupDirectory,
	}

	/// <summary>
	/// AuthKeyを返す。
	/// </summary>
	/// <returns>AuthKey</returns>
	public static string GetAuthKey() {
		if(_cache_isSetAuthKey) {
			return _cache_authKey;
		}
		try {
			var authKey = FileModule.read(new FileModule.FilePath("/Data/AuthKey"));
			_cache_authKey = authKey;
			_cache_isSetAuthKey = true;
			return authKey;
		} catch(Exception e) {
			Debug.Log("HousamoAPI.GetAuthKey Error!!! " + e.Message);
		}
		return null;
	}

	/// <summary>
	/// AuthKeyを保存する。
	/// </summary>
	/// <returns>成否</returns>
	public static bool SaveAuthKey(string authKey) {
		try {
			_cache_isSetAuthKey = true;
			_cache_authKey = authKey;
			return FileModule.save(new FileModule.FilePath("/Data/AuthKey"), authKey);
		} catch(Exception e) {
			Debug.LogError("HousamoAPI.SaveAuthKey Error!!! " + e.Message);
		}
		return false;
	}

	/// <summary>
	/// AuthKeyを削除する。
	/// </summary>
	/// <returns>成否</returns>
	public static bool DeleteAuthKey() {
		try {
			_cache_isSetAuthKey = false;
			_cache_authKey = null;
			return FileModule.delete(new FileModule.FilePath("/Data/AuthKey"));
		} catch(Exception e) {
			Debug.Log("HousamoAPI.DeleteAuthKey Error!!! " + e.Message);
		}
		return false;
	}

	/// <summary>
	/// マスターデータバージョンを返す。
	/// </summary>
	/// <returns>マスターデータバージョン</returns>
	public static string GetMasterDataVersions() {
		try {
			var masterDataVersions = FileModule.read(new FileModule.FilePath("/Data/MasterDataVersions"));
			if(masterDataVersions == null) {
				masterDataVersions = "0";
			}
			return masterDataVersions;
		} catch(Exception e) {
			Debug.Log("HousamoAPI.MasterDataVersions Error!!! " + e.Message);
		}
		return null;
	}

	/// <summary>
	/// マスターデータバージョン(int)を返す。
	/// </summary>
	/// <returns>マスターデータバージョン</returns>
	public static int GetMasterDataVersionByInt() {
		if(_cache_masterdata_version == null) {
			int masterDataVersion = 0;
			string mdv = GetMasterDataVersions();
			if(int.TryParse(mdv, out masterDataVersion)) {
				_cache_masterdata_version = masterDataVersion;
			}
		}
		return _cache_masterdata_version != null ? (int)_cache_masterdata_version : 0;
	}

	/// <summary>
	/// マスターデータバージョンを保存する。
	/// </summary>
	/// <returns>成否</returns>
	public static bool SaveMasterDataVersions(int newVersion) {
		return SaveMasterDataVersions(newVersion, false);
	}

	/// <summary>
	/// マスターデータバージョンを保存する。
	/// </summary>
	/// <returns>成否</returns>
	public static bool SaveMasterDataVersions(int newVersion, bool force) {
		_dbVerCache = null;
		_cache_masterdata_version = null;
		if(!force) {
			int currentVersion = int.Parse(GetMasterDataVersions());
			if(currentVersion == newVersion) {
				return true;
			} else if(currentVersion > newVersion) {
				return false;
			}
		}
		return FileModule.save(new FileModule.FilePath("/Data/MasterDataVersions"), newVersion.ToString(), FileModule.BackupScope.DisableBackupFile);
	}

	/// <summary>
	/// マスターデータを保存する。
	/// </summary>
	/// <param name="tableName">テーブル名</param>
	/// <param name="json">データ</param>
	/// <returns>成否</returns>
	public static bool SaveMasterData(string tableName, JSONNode json) {
		if(json == null) {
			Debug.Log("SaveMasterData Failed [" + tableName + "] data empty.");
			return false;
		}
		JSONClass jsonClass = json.AsObject;
		if(jsonClass == null) {
			JSONArray jsonArray = json.AsArray;
			int idx = 0;
			foreach(JSONNode jsonData in jsonArray) {
				if(!_WriteMasterData(tableName, idx.ToString(), LibCrypt.Encrypt(jsonData.ToString()))) {
					return false;
				}
				idx++;
			}
		} else {
			foreach(KeyValuePair<string, JSONNode> kvp in jsonClass) {
				if(!_WriteMasterData(tableName, kvp.Key, LibCrypt.Encrypt(kvp.Value.ToString()))) {
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// マスターデータを書き込む。
	/// </summary>
	/// <param name="tableName">テーブル名</param>
	/// <param name="key">キー</param>
	/// <param name="value">データ</param>
	/// <returns>成否</returns>
	private static bool _WriteMasterData(string tableName, string key, string value) {
		var filePath = new FileModule.FilePath(MasterDatas.getMasterDataDirPath() + tableName + "/" + key);
		return FileModule.save(filePath, value, FileModule.BackupScope.DisableBackupDirectory);
	}
}
