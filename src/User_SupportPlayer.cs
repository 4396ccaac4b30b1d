using System;
using SimpleJSON;


/// <summary>
/// Another player offered as support. It is built from one of two JSON layouts.
/// </summary>
public class User_SupportPlayer {
	public int playerId;
	public string playerName = "None";
	public int playerRank;
	public int playerBodyType = 1;
	public int playerVoiceId = 1;
	
	public int leaderCardId;
	public int leaderCardLv;
	public int leaderCardSkillLv = 1;
	public int leaderCardWeaponLv = 1;
	public int leaderCardLimitBreakLv;
	public long lastLoginTime;
	public bool isFriend;
	public bool isNpc;

	public User_SupportPlayer() {
	}

	public User_SupportPlayer(User_SupportPlayer support) {
		this.playerId = support.playerId;
		this.playerName = support.playerName;
		this.playerRank = support.playerRank;
		this.playerBodyType = support.playerBodyType;
		this.playerVoiceId = support.playerVoiceId;
		this.leaderCardId = support.leaderCardId;
		this.leaderCardLv = support.leaderCardLv;
		this.leaderCardSkillLv = support.leaderCardSkillLv;
		this.leaderCardWeaponLv = support.leaderCardWeaponLv;
		this.leaderCardLimitBreakLv = support.leaderCardLimitBreakLv;
		this.lastLoginTime = support.lastLoginTime;
		this.isFriend = support.isFriend;
		this.isNpc = support.isNpc;
	}
	
	public User_SupportPlayer(JSONNode node) {
		// A null node leaves every field at its default.
		if (node == null) return;

		// The camelCase playerId key marks the user-status layout. Every other node is read with
		// snake_case keys.
		if (node["playerId"] != null) {
			// from user status
			this.setUserSupportByUserStatus(node);
			return;
		}
		
		if (node["player_id"] != null) {
			this.playerId = node["player_id"].AsInt;	// player id
		} else {
			// user_id is the fallback key, used for players listed in a guild.
			this.playerId = node["user_id"].AsInt;	// player id in guild
		}
		this.playerName = node["player_name"].Value;	// player name
		this.playerRank = node["rank"].AsInt;			// player rank
		this.playerBodyType = node["body_type"].AsInt;	// player body type
		this.playerVoiceId = node["voice_id"].AsInt;	// player voice id
		this.leaderCardId = node["leader"]["cardId"].AsInt;	// leader card id
		this.leaderCardLv = node["leader"]["lv"].AsInt;		// leader card lv
		this.leaderCardSkillLv = node["leader"]["skillLv"].AsInt;		// leader card skillLv
		this.leaderCardWeaponLv = node["leader"]["weaponLv"].AsInt;		// leader card weaponLv
		this.leaderCardLimitBreakLv = node["leader"]["limitBreakLv"].AsInt;		// leader card lbLv
		this.isFriend = node["is_friend"].AsBool;
		this.isNpc = node["is_npc"].AsBool;
		long tmp;
		// If last_login is missing or not a number, the time becomes 0, which shows as 30 or more
		// days ago.
		if (long.TryParse(node["last_login"].Value, out tmp)){	// last login unix time
			this.lastLoginTime = tmp;
		} else {
			this.lastLoginTime = 0;
		}
	}

	private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);

	private void setUserSupportByUserStatus(JSONNode node) {
		if (node == null) return;
		this.playerId = node["playerId"].AsInt;	// player id
		this.playerName = node["playerName"].Value;	// player name
		this.playerRank = node["rank"].AsInt;	// player rank
		this.playerBodyType = node["bodyType"].AsInt;	// player body type
		this.playerVoiceId = node["voiceId"].AsInt;	// player voice id
		this.leaderCardId = node["leaderCard"].AsInt;	// leader card id
		this.leaderCardLv = node["leaderCardLv"].AsInt;		// leader card lv
		this.leaderCardSkillLv = node["leaderSkillLv"].AsInt;	// card skillLv
		this.leaderCardWeaponLv = node["leaderWeaponLv"].AsInt;	// card weaponLv
		// This layout reads limitBreakLv from the nested "leader" object, unlike the other fields
		// here.
		this.leaderCardLimitBreakLv = node["leader"]["limitBreakLv"].AsInt;	// card limitBreakLv
		this.isFriend = node["isFriend"].AsBool;	// isFriend
		this.isNpc = false; // user status support never return npc.
		long tmp;
		if (long.TryParse(node["lastLoginAt"].Value, out tmp)){	// last login unix time
			this.lastLoginTime = tmp;
		} else {
			this.lastLoginTime = 0;
		}
	}

	/// <summary>
	/// Turns a login time in Unix seconds into a Japanese relative label. 0 or less, or a gap of 30
	/// or more days, gives "30日以上前".
	/// </summary>
	public static string CalcLastLoginString(long lastLoginTime) {
		if (lastLoginTime <= 0) return "30日以上前";
		// A future timestamp makes diff negative, which gives "5分以内".
		long diff = (long)(DateTime.UtcNow - UNIX_EPOCH).TotalSeconds - lastLoginTime;
		if (diff < 5*60) {	// 5 mins
			return "5分以内";
		} else if (diff < 60*60) {	// 1 hour
			// Whole minutes, truncated. For example, 7199 seconds falls in the next branch as 1
			// hour.
			return (diff/60).ToString() + "分前";
		} else if (diff < 24*60*60) {	// 1 day
			return (diff/(60*60)).ToString() + "時間前";
		} else if (diff < 30*24*60*60) {	// 30 days
			return (diff/(24*60*60)).ToString() + "日前";
		} else {
			return "30日以上前";
		}
	}
}
