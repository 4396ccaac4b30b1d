/*
 * Fills a text panel with the player's name, rank and guild details from the shared user data, and
 * hides the panel again on close. Surname and nickname lines are added only when they are not
 * empty. The guild rank is looked up from the guild experience rather than read directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShowPlayerInfoManager : MonoBehaviour
{
	public Text userInfoText;

	public void Open ()
	{
		gameObject.SetActive (true);

		// Plain assignment clears the text left by an earlier Open before the other lines are
		// appended.
		userInfoText.text = "プレイヤー名: " + DataManager.Instance.user_Player.playerName + "\n";

		if (DataManager.Instance.user_Player.playerSurname.Length > 0) {
			userInfoText.text += "プレイヤー苗字: " + DataManager.Instance.user_Player.playerSurname + "\n";
		}

		if (DataManager.Instance.user_Player.playerNickname.Length > 0) {
			userInfoText.text += "プレイヤーあだ名: " + DataManager.Instance.user_Player.playerNickname + "\n";
		}

		userInfoText.text += "プレイヤーランク: " + DataManager.Instance.user_Player.playerRank + "\n";

		userInfoText.text += "プレイヤーランク経験値: " + DataManager.Instance.user_Player.playerRankExp + "\n";

		// The rank is found by passing the player's guild experience to
		// Master_Guild_Rank.findByExp.
		userInfoText.text += "ギルドランク: " + Master_Guild_Rank.findByExp (DataManager.Instance.user_Player.guildExp).rank + "\n";

		userInfoText.text += "ギルド経験値: " + DataManager.Instance.user_Player.guildExp + "\n";
	}

	public void OnClickClose ()
	{
		gameObject.SetActive (false);
	}
}
