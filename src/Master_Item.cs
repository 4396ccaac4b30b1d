/// <summary>
/// One item of the item master, read by itemId. new Master_Item(null) reads nothing and only
/// serves getAllMasterNames.
/// </summary>
public class Master_Item : MasterDatas {
	public override string MASTER_NAME { get { return "Master_Item"; } }

	int _dt_itemId;
	public int itemId { get { return _dt_itemId; } }

	// CSDEF.ITEM_NORMAL/CARDLVUP/CARDSKILLUP/CARDLIMITBREAK
	int _dt_type;
	public int type { get { return _dt_type; } }

	// 0は全武器
	int _dt_weaponId;
	public int weaponId { get { return _dt_weaponId; } }

	// 0は全属性
	int _dt_element;
	public int element { get { return _dt_element; } }

	int _dt_rarity;
	public int rarity { get { return _dt_rarity; } }

	string _dt_name = string.Empty;
	public string name { get { return _dt_name; } }

	// "icon_item_"+filename
	string _dt_filename = string.Empty;
	public string filename { get { return _dt_filename; } }

	string _dt_note = string.Empty;
	public string note { get { return _dt_note; } }

	public Master_Item() {
	}

	public Master_Item(string id) {
		LoadFromFile(id);
	}
}
