/// <summary>
/// One element (attribute), read by elementId (CSDEF.ELEMENT_ID_*).
/// </summary>
public class Master_Element : MasterDatas {
	public override string MASTER_NAME { get { return "Master_Element"; } }

	// 相手のelementIdごとのダメージ倍率(%)
	int[] _dt_mult2Element = new int[0];
	/// <summary>
	/// Each entry is a percentage for one opponent element, so 150 means one and a half times the
	/// damage.
	/// </summary>
	public int[] mult2Element { get { return _dt_mult2Element; } }

	string _dt_name = string.Empty;
	public string name { get { return _dt_name; } }

	string _dt_filename = string.Empty;
	public string filename { get { return _dt_filename; } }

	public Master_Element() {
	}

	/// <summary>
	/// The id is the elementId to load.
	/// </summary>
	public Master_Element(string id) {
		LoadFromFile(id);
	}
}
