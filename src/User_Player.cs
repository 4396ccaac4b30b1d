/*
 * Plain holder of the player's profile and stamina values with no logic. Rank starts at 1, the
 * name and password fields at empty strings, and nearRestApTime at the UTC time the object is
 * created.
 */
using System;
using DeviceKit;
using P31RestKit;
using SimpleJSON;


public class User_Player {
	public int playerId;
	public int playerRank = 1;
	public int playerRankExp;
	public int playerAp;
	public int playerMaxAp;
	public string playerSurname = string.Empty;
	public string playerName = string.Empty;
	public string playerNickname = string.Empty;
	public string playerPasswd = string.Empty;
	public int currentSupportID;
	public int sex;
	public int bodyType;
	public int voiceType;
	public int clearedMainQuestN;
	public int age;
	public DateTime nearRestApTime = DateTime.UtcNow;
	public int guildExp;

	public User_Player() {
	}
}
