/// <summary>
/// Limit break data of one card at one break count; the key is "<cardId>_<count>".
/// </summary>
public class Master_Card_Limit : MasterDatas {
	/// <summary>
	/// Rows are keyed as "&lt;cardId&gt;_&lt;count&gt;", so card 100101 after one break reads
	/// "100101_1".
	/// </summary>
	public override string MASTER_NAME { get { return "Master_Card_Limit"; } }

	// その突破数での最大Lv
	int _dt_lv;
	/// <summary>
	/// This is the level cap that holds while the card is at this break count.
	/// </summary>
	public int lv { get { return _dt_lv; } }

	// 次の突破に要るアイテムと個数
	int _dt_itemId1;
	/// <summary>
	/// Each itemIdN pairs with itemValueN, the count of that item needed for the next break.
	/// </summary>
	public int itemId1 { get { return _dt_itemId1; } }

	int _dt_itemId2;
	public int itemId2 { get { return _dt_itemId2; } }

	int _dt_itemId3;
	public int itemId3 { get { return _dt_itemId3; } }

	int _dt_itemId4;
	public int itemId4 { get { return _dt_itemId4; } }

	int _dt_itemId5;
	public int itemId5 { get { return _dt_itemId5; } }

	int _dt_itemValue1;
	public int itemValue1 { get { return _dt_itemValue1; } }

	int _dt_itemValue2;
	public int itemValue2 { get { return _dt_itemValue2; } }

	int _dt_itemValue3;
	public int itemValue3 { get { return _dt_itemValue3; } }

	int _dt_itemValue4;
	public int itemValue4 { get { return _dt_itemValue4; } }

	int _dt_itemValue5;
	public int itemValue5 { get { return _dt_itemValue5; } }

	/// <summary>
	/// This leaves all values at 0, with no row loaded.
	/// </summary>
	public Master_Card_Limit() {
	}

	public Master_Card_Limit(string id) {
		LoadFromFile(id);
	}
}
