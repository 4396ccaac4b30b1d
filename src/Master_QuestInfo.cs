/// <summary>
/// The player's state of one quest, one entry of "quests" in the /quest/questList reply, kept by
/// questId. Loaded from that entry's JSON text, not from a master file.
/// </summary>
public class Master_QuestInfo : MasterDatas {

	/// <summary>
	/// Master_Quest.questType. The values are CSDEF.QUESTTYPE_*: Memory is main (1, the only type
	/// DataManager.GetIsQuestPlayable lets through before the tutorial ends, as the tutorial's 10002
	/// is chosen from the quest list at step 4; clearFlag 16 closes it), WhimsicalRoad free (2),
	/// Training chara (3), Normal love/date (4), Daily youbi (5), Event limited (6).
	/// </summary>
	public enum QuestType {
		Memory = 1,				// メイン
		WhimsicalRoad = 2,		// 夢幻回廊（フリー）
		Training = 3,			// 合宿（キャラ）
		Normal = 4,				// デート（恋人）
		Daily = 5,				// 曜日
		Event = 6,				// 限定イベント
	}

	int _dt_questId;
	public int questId { get { return _dt_questId; } }

	int _dt_regionId;
	public int regionId { get { return _dt_regionId; } }

	// ビットフラグ。16は回想済み
	int _dt_clearFlag;
	public int clearFlag { get { return _dt_clearFlag; } }

	bool _dt_isOpen;
	public bool isOpen { get { return _dt_isOpen; } }

	bool _dt_isPlayed;
	public bool isPlayed { get { return _dt_isPlayed; } }

	bool _dt_isCleared;
	public bool isCleared { get { return _dt_isCleared; } }

	public Master_QuestInfo(string json) {
		LoadFromText(json);
	}

	/// <summary>
	/// The name kept in User_Quest.questType; a love quest's contains "love" (AdvStarter routes on
	/// it). An unknown type gives an empty string, never null.
	/// </summary>
	public static string ConvertQuestTypeToString(QuestType questType) {
		switch (questType) {
			case QuestType.Memory: return "main";
			case QuestType.WhimsicalRoad: return "free";
			case QuestType.Training: return "chara";
			case QuestType.Normal: return "love";
			case QuestType.Daily: return "youbi";
			case QuestType.Event: return "limited";
			default: return string.Empty;
		}
	}

	public static string ConvertQuestTypeToString(int questType) {
		return ConvertQuestTypeToString((QuestType)questType);
	}
}
