/// <summary>
/// One region of the map, read by regionId (the key is a number). new Master_Region() reads
/// nothing and only serves getAllMasterNames.
/// </summary>
public class Master_Region : MasterDatas {
	public override string MASTER_NAME { get { return "Master_Region"; } }

	// 0はボタンなし
	int _dt_regionId;
	public int regionId { get { return _dt_regionId; } }

	// このクエストをクリアすると開放
	int _dt_questId;
	public int questId { get { return _dt_questId; } }

	// ボタンの位置
	int _dt_x;
	public int x { get { return _dt_x; } }

	int _dt_y;
	public int y { get { return _dt_y; } }

	string _dt_name = string.Empty;
	public string name { get { return _dt_name; } }

	string _dt_filename = string.Empty;
	public string filename { get { return _dt_filename; } }

	public Master_Region() {
	}

	public Master_Region(string id) {
		LoadFromFile(id);
	}
}
