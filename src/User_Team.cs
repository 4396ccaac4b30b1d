/*
 * Holds one party's six card slots, loaded from a JSON party node or built as defaults, and flags
 * when setCard alters a slot.
 */
using UnityEngine;
using SimpleJSON;

public class User_Team
{
	public const int dataSize = 6;
	/// <summary>
	/// 1부터 시작
	/// </summary>
	public int teamSerialId = 0;
	/// <summary>
	/// Index i holds the card at position i+1; 0 means an empty slot.
	/// </summary>
	public int[] cardId = new int[dataSize];
	public int supportPosition = 0;
	public bool isChanged = false;
	
	public User_Team()
	{
		
	}
	
	public User_Team(SimpleJSON.JSONNode team)
	{
		this.teamSerialId = team["partyId"].AsInt;
		this.supportPosition = team["supportPosition"].AsInt;
		
		int[] arr = new int[User_Team.dataSize];
		for (int i = 0; i < arr.Length; ++i)
		{
			arr[i] = 0;
		}
		
		foreach (SimpleJSON.JSONNode member in team["members"].Childs) {
			// positionId is 1-based, so a value outside 1..6 throws IndexOutOfRangeException.
			int pos = member["positionId"].AsInt - 1;
			int card = member["cardId"].AsInt;
			arr[pos] = card;
		}
		
		this.cardId = arr;
		
		// Freshly loaded data counts as unchanged.
		this.isChanged = false;
	}
	
	public void setCard(int position, int setCardId)
	{
		int pos = position - 1;
		
		// Out-of-range positions are ignored without error.
		if (pos < 0 || pos >= this.cardId.Length) {
			return;
		}

		if (this.cardId[pos] != setCardId) {
			this.cardId[pos] = setCardId;
			this.isChanged = true;
		}
	}
	
	public static void Initialize_User_Team()
	{
		DataManager.Instance.user_Team = new User_Team[User_Team.dataSize];

		for (int i = 0; i < User_Team.dataSize; ++i)
		{
			User_Team user_Team = new User_Team();
			user_Team.teamSerialId = i + 1;
			user_Team.supportPosition = 4;				// 초기값으로 4의 위치로 설정
			// With supportPosition 4 and six slots, index 3 (position 4) gets the fixed card id.
			if (user_Team.cardId.Length > user_Team.supportPosition) {
				user_Team.cardId[user_Team.supportPosition - 1] = 999999999;
			}
			DataManager.Instance.user_Team[i] = user_Team;
		}
	}
}
