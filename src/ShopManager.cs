/*
 * Drives the shop screen. Open and Reopen activate the panel and load its foreground and
 * background sprites through a coroutine. The buttons hand off to DataManager's stone purchase and
 * AP recovery dialogs, return to stage select, or toggle a placeholder panel. Open also re-shows
 * the AP recover button, while Reopen leaves that button as it was.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class ShopManager : MonoBehaviour {
	
	public Image bgImage;
	public Image fgImage;

	public StageSelectManager stage;

	public GameObject shopApRecoverButton;
	public GameObject tbdObject;
	
	public void Open () {
		gameObject.SetActive (true);
		shopApRecoverButton.SetActive (true);
		int maxAp = DataManager.Instance.getMaster_Rank (DataManager.Instance.user_Player.playerRank).apMax;

		StartCoroutine (ShowImage ());
	}

	public void Reopen () {
		gameObject.SetActive (true);
		StartCoroutine (ShowImage ());
	}

	IEnumerator ShowImage () {
		// Each load is awaited in turn, so the background request starts only after the foreground
		// one finishes.
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle ("fg_andvari01",fgImage));
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle ("sprite_bg_ring_room",bgImage));
		yield return null;
	}
	
	public void Close () {
		gameObject.SetActive (false);
	}

	public void OnClickBack () {
		Close ();
		stage.Open ();
	}

	public void OnClickStartBuyStone () {
		DataManager.Instance.ShowBuyStoneObjects ();
	}

	public void OnClickStartApRecover () {
		DataManager.Instance.ShowRecoverAPObjects (false);
	}
	public void OnClickOpenTBD () {
		// Rank defaults to 1 when no guild rank matches the current experience, and the next-rank
		// threshold falls back to a fixed value when rank+1 has no entry; both only feed the log
		// line.
		Master_Guild_Rank nowGuildRank = Master_Guild_Rank.findByExp (DataManager.Instance.user_Player.guildExp);
		int nowRank = 1; 
		if (nowGuildRank != null) {
			nowRank = nowGuildRank.rank;
		} 
		Master_Guild_Rank nextGuildRank = Master_Guild_Rank.findByRank (nowRank + 1);
		int nextRankExp = 9999999; 
		if (nextGuildRank != null) {
			nextRankExp = nextGuildRank.exp;
		} 
		Debug.Log (string.Format ("guildExp:{0}, guildRank:{1}, next:{2}",DataManager.Instance.user_Player.guildExp, nowRank, nextRankExp));
		tbdObject.SetActive (true);
	}

	public void OnClickCloseTBD () {
		tbdObject.SetActive (false);
	}
}
