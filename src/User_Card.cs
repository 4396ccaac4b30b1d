/// <summary>
/// Player-owned copy of a card. The constructor takes charaId from the master card through
/// DataManager, so a card must exist for that id. Levels start at 1, have and exp at 0, with three
/// zeroed skill-slot card ids and four zeroed skill-order entries.
/// </summary>
public class User_Card {
	public int cardId;
	public int charaId;
	public int have;
	public int exp;
	public int lv;
	public int weaponLv;
	public int skillLv;
	public int limitBreakLv;
	public int[] skillSlotCardId;
	public int[] skillSlotCardSkillOrder;

	public User_Card(int cardId) {
		Master_Card card = DataManager.Instance.getMaster_Card(cardId);
		
		this.cardId = cardId;
		this.charaId = card.charaId;
		this.have = 0;
		this.exp = 0;
		this.lv = 1;
		this.weaponLv = 1;
		this.skillLv = 1;
		this.limitBreakLv = 1;
		skillSlotCardId = new int[3];
		skillSlotCardSkillOrder = new int[4];
	}
}
