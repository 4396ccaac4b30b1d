/// <summary>
/// Card level table, read by level.
/// </summary>
public class Master_Lv : MasterDatas {
	public override string MASTER_NAME { get { return "Master_Lv"; } }

	// 次のLvまでの経験値
	int _dt_expMax;
	public int expMax { get { return _dt_expMax; } }

	public Master_Lv() {
	}

	public Master_Lv(string id) {
		LoadFromFile(id);
	}
}
