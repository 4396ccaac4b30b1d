/// <summary>
/// Holds the chosen quest, team, support id and support player; Init zeroes them.
/// </summary>
public class User_QuestSelect {
	public int questId;
	public int teamId;
	public int supportId;
	public User_SupportPlayer supportPlayer = null;

	public User_QuestSelect() {
	}
	
	public void Init() {
		this.questId = 0;
		this.teamId = 0;
		this.supportId = 0;
		this.supportPlayer = null;
	}
}
