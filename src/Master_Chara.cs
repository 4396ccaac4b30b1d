/// <summary>
/// One character of the chara master, read by charaId (1 is the player, CSDEF.PLAYER_CHARA_ID).
/// </summary>
public class Master_Chara : MasterDatas {
	public override string MASTER_NAME { get { return "Master_Chara"; } }

	int _dt_charaId;
	public int charaId { get { return _dt_charaId; } }

	// 限界突破アイテムは32+regionId
	int _dt_regionId;
	/// <summary>
	/// This picks the limit break item. For example, region 3 gives item 35.
	/// </summary>
	public int regionId { get { return _dt_regionId; } }

	int _dt_friendCharaId;
	public int friendCharaId { get { return _dt_friendCharaId; } }

	int _dt_hateCharaId;
	public int hateCharaId { get { return _dt_hateCharaId; } }

	/// <summary>
	/// This is the skill applied when this character is set as the lover.
	/// </summary>
	int _dt_loverSkillId;
	public int loverSkillId { get { return _dt_loverSkillId; } }

	// 限界突破1/2/3で開放されるクエスト
	int _dt_chara1QuestId;
	public int chara1QuestId { get { return _dt_chara1QuestId; } }

	int _dt_chara2QuestId;
	public int chara2QuestId { get { return _dt_chara2QuestId; } }

	int _dt_loveQuestId;
	public int loveQuestId { get { return _dt_loveQuestId; } }

	string _dt_name = string.Empty;
	public string name { get { return _dt_name; } }

	// "icon_"+filename+"01"。"none"は絵なし
	string _dt_filename = string.Empty;
	/// <summary>
	/// A filename of "none" means no icon is loaded; any other value becomes "icon_"+filename+"01".
	/// </summary>
	public string filename { get { return _dt_filename; } }

	public Master_Chara() {
	}

	/// <summary>
	/// The id is the charaId of the row to load.
	/// </summary>
	public Master_Chara(string id) {
		LoadFromFile(id);
	}
}
