using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Player voice picker in character making, between the body type (PlayerSelectManager) and the
/// name (NameEnterManager). A voice button plays a sample and selects that voice.
/// </summary>
public class VoiceSelectManager : MonoBehaviour {

	public Image bgImage;
	public Image titleImage;

	// Voices 1 to 5; voiceButton[i] is voice i, as in OptionNameManager.
	public GameObject[] voiceButton = new GameObject[6];

	public PlayerSelectManager playerSelectManager;
	public NameEnterManager nameEnterManager;

	public void Open() {
		DataManager.Instance.ShowNowDownloadingObjects(true);

		gameObject.SetActive(true);

		// A new player has no voice yet; the first one is selected until another is picked.
		if (DataManager.Instance.user_Player.voiceType < 1 || DataManager.Instance.user_Player.voiceType > 5) {
			DataManager.Instance.user_Player.voiceType = 1;
		}
		Redraw();

		StartCoroutine(ShowImage());
	}

	IEnumerator ShowImage() {
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_title_characterMaking", titleImage));
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_system", bgImage));

		DataManager.Instance.ShowNowDownloadingObjects(false);
	}

	void Redraw() {
		for (int i = 0; i < voiceButton.Length; i++) {
			if (voiceButton[i] == null) {
				continue;
			}
			if (DataManager.Instance.user_Player.voiceType == i) {
				voiceButton[i].GetComponent<Image>().color = Color.yellow;
			} else {
				voiceButton[i].GetComponent<Image>().color = Color.white;
			}
		}
	}

	/// <summary>
	/// Same sample as OptionNameManager.OnClickPlayerVoiceIdChange: "_turn" for a newly picked
	/// voice, "_skill" when the selected one is pressed again.
	/// </summary>
	public void OnClickPlayerVoiceIdChange(int voiceOrderN) {
		BGMManager.Instance.PlaySE("se_ping");
		if (DataManager.Instance.user_Player.voiceType == voiceOrderN) {
			BGMManager.Instance.PlayVoice("voice_player" + voiceOrderN + "_skill");
		} else {
			BGMManager.Instance.PlayVoice("voice_player" + voiceOrderN + "_turn");
		}
		DataManager.Instance.user_Player.voiceType = voiceOrderN;
		Debug.Log(voiceOrderN + "番のタイプへ、主人公のボイスを設定しました。");
		Redraw();
	}

	public void OnClickStart() {
		BGMManager.Instance.PlaySE("se_ping");
		Close();
		nameEnterManager.Open();
	}

	// 体型選択へ戻る
	public void OnClickBack() {
		BGMManager.Instance.PlaySE("se_ping");
		Close();
		playerSelectManager.Open();
	}

	public void Close() {
		gameObject.SetActive(false);
	}
}
