/*
 * Support player parsed from JSON, then always marked as friend and unlocked.
 */
using SimpleJSON;


public class User_FriendPlayer : User_SupportPlayer {

	public bool isLock;
	
	public User_FriendPlayer(JSONNode json) : base(json) {
		this.isLock = false;
		this.isFriend = true;
	}
}
