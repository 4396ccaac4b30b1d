/// <summary>
/// Sex names, read by sex (1 male, 2 female, 3 other).
/// </summary>
public class Master_Sex : MasterDatas {
	public override string MASTER_NAME { get { return "Master_Sex"; } }

	string _dt_name = string.Empty;
	public string name { get { return _dt_name; } }

	public Master_Sex() {
	}

	public Master_Sex(string id) {
		LoadFromFile(id);
	}
}
