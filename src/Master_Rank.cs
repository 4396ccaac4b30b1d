/// <summary>
/// Player rank table, read by rank.
/// </summary>
public class Master_Rank : MasterDatas {
	public override string MASTER_NAME { get { return "Master_Rank"; } }

	int _dt_apMax;
	public int apMax { get { return _dt_apMax; } }

	int _dt_costMax;
	public int costMax { get { return _dt_costMax; } }

	int _dt_friendMax;
	public int friendMax { get { return _dt_friendMax; } }

	// 次のランクまでの経験値
	int _dt_rankExpMax;
	public int rankExpMax { get { return _dt_rankExpMax; } }

	/// <summary>
	/// Reads nothing, so every value stays 0; only Master_Rank(string id) calls LoadFromFile, with
	/// the rank as id.
	/// </summary>
	public Master_Rank() {
	}

	public Master_Rank(string id) {
		LoadFromFile(id);
	}
}
