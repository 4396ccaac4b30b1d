/// <summary>
/// Ownership and lover id for one character; the id constructor starts it unowned with lover id 0.
/// </summary>
public class User_Chara {
	public int charaId;
	public bool have;
	public int loverCharaId;

	public User_Chara() {
	}
	
	public User_Chara(int charaId) {
		this.charaId = charaId;
		this.have = false;
		this.loverCharaId = 0;
	}
}
