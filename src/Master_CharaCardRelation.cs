/// <summary>
/// Cards and relations of one character, read by charaId.
/// </summary>
public class Master_CharaCardRelation : MasterDatas {
	public override string MASTER_NAME { get { return "Master_CharaCardRelation"; } }

	// キャラの全カード（表示順）
	int[] _dt_cardIds = new int[0];
	public int[] cardIds { get { return _dt_cardIds; } }

	// このキャラを好きなキャラ（[0]だけ表示）
	int[] _dt_diagramBeFriend = new int[0];
	public int[] diagramBeFriend { get { return _dt_diagramBeFriend; } }

	// このキャラを嫌いなキャラ
	int[] _dt_diagramBeHate = new int[0];
	public int[] diagramBeHate { get { return _dt_diagramBeHate; } }

	public Master_CharaCardRelation() {
	}

	public Master_CharaCardRelation(string id) {
		LoadFromFile(id);
	}
}
