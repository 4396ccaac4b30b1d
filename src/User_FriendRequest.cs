/*
 * Friend request reusing support player parsing, from JSON or by field copy.
 */
using SimpleJSON;


public class User_FriendRequest : User_SupportPlayer {

	public User_FriendRequest(JSONNode json) : base(json) {
	}
	public User_FriendRequest(User_FriendRequest req) : base(req) {
	}
}
