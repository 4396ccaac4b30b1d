/// <summary>
/// One quest of the quest master, read by questId (10001 and 10002 are the tutorial).
/// </summary>
public class Master_Quest : MasterDatas {
	public override string MASTER_NAME { get { return "Master_Quest"; } }

	int _dt_questId;
	public int questId { get { return _dt_questId; } }

	int _dt_regionId;
	public int regionId { get { return _dt_regionId; } }

	int _dt_lv;
	public int lv { get { return _dt_lv; } }

	// CSDEF.QUESTTYPE_* / Master_QuestInfo.QuestType
	int _dt_questType;
	public int questType { get { return _dt_questType; } }

	int _dt_apCost;
	public int apCost { get { return _dt_apCost; } }

	// 0はなし
	int _dt_charaId;
	/// <summary>
	/// A value of 0 means the quest is tied to no character.
	/// </summary>
	public int charaId { get { return _dt_charaId; } }

	// CSDEF.YOUBI_*
	int _dt_dayOfWeek;
	public int dayOfWeek { get { return _dt_dayOfWeek; } }

	int _dt_exp;
	public int exp { get { return _dt_exp; } }

	int _dt_rankExp;
	public int rankExp { get { return _dt_rankExp; } }

	int _dt_phaseN;
	public int phaseN { get { return _dt_phaseN; } }

	int _dt_maxColumn;
	public int maxColumn { get { return _dt_maxColumn; } }

	int _dt_maxRow;
	public int maxRow { get { return _dt_maxRow; } }

	// 1でサポート可
	int _dt_supportOK;
	/// <summary>
	/// Any value other than 1 forbids a support card.
	/// </summary>
	public int supportOK { get { return _dt_supportOK; } }

	// 初回クリア報酬
	int _dt_itemId1st;
	/// <summary>
	/// This item, in the count itemN1st, is granted only on the first clear.
	/// </summary>
	public int itemId1st { get { return _dt_itemId1st; } }

	int _dt_itemN1st;
	public int itemN1st { get { return _dt_itemN1st; } }

	// "main"/"love"を含むとストーリーへ
	string _dt_label = string.Empty;
	/// <summary>
	/// Labels containing "main" or "love" route the quest to its story.
	/// </summary>
	public string label { get { return _dt_label; } }

	string _dt_name = string.Empty;
	public string name { get { return _dt_name; } }

	string _dt_spotName = string.Empty;
	public string spotName { get { return _dt_spotName; } }

	string _dt_battleBg = string.Empty;
	public string battleBg { get { return _dt_battleBg; } }

	// "yyyy-MM-dd HH:mm:ss"。空なら期限なし
	string _dt_startTime = string.Empty;
	/// <summary>
	/// This has the form "yyyy-MM-dd HH:mm:ss". An empty startTime or endTime leaves that side of
	/// the window open.
	/// </summary>
	public string startTime { get { return _dt_startTime; } }

	string _dt_endTime = string.Empty;
	public string endTime { get { return _dt_endTime; } }

	/// <summary>
	/// This reads nothing, so every field keeps its default.
	/// </summary>
	public Master_Quest() {
	}

	/// <summary>
	/// The id is the questId of the row to load.
	/// </summary>
	public Master_Quest(string id) {
		LoadFromFile(id);
	}
}
