/// <summary>
/// Owned count for one item id, starting at zero.
/// </summary>
public class User_Item {
	public int itemId;
	public int haveN;

	public User_Item(int itemId) {
		this.itemId = itemId;
		this.haveN = 0;
	}
}
