/// <summary>
/// Team formation table, read by key. No column is read yet.
/// </summary>
public class Master_Formation : MasterDatas {
	public override string MASTER_NAME { get { return "Master_Formation"; } }

	public Master_Formation() {
	}

	public Master_Formation(string id) {
		LoadFromFile(id);
	}
}
