/*
 * Runs the team home screen: it loads a background, a foreground character image, the title and
 * five menu button sprites from asset bundles, greys out menu buttons by tutorial progress, and
 * sends clicks to the stage, team and card-select screens. Two private counters choose the art:
 * bgType picks the factory background or a team card's home background, and fgType steps through
 * foreground variants. Open shows the downloading indicator and ShowImage hides it after the last
 * sprite. Reopen reloads the same way without showing it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using P31RestKit;
using CodeStage.AntiCheat.ObscuredTypes;

public class TeamTopManager : MonoBehaviour {
	public Image bgImage;
	public Image fgImage;

	public StageSelectManager stage;
	public CardManager cardManager;
	public TeamManager teamManager;
	public CardSelectManager cardSelectManager;
	public HomeHelpManager homeHelpManager;

	public Image titleImage;
	public GameObject changeBgButton;
	public GameObject teamButton;
	public GameObject lvUpButton;
	public GameObject limitBreakButton;
	public GameObject showCardButton;
	public GameObject skillLvUpButton;
		
	/// <summary>
	/// 0 means the factory background; a value n from 1 to the team's cardId length means the card
	/// at cardId[n-1]. OnClickBgChange only ever sets it to 0 or to a slot holding a non-zero id.
	/// </summary>
	private int bgType;
	/// <summary>
	/// ShowFgImage advances this on every load, and changing bgType does not reset it. A card
	/// background shown after factory variant 1 or 2 therefore opens on its alternate image.
	/// </summary>
	private int fgType;

	/// <summary>
	/// ホーム画面を開く
	/// <summary>
	public void Open()
	{
		DataManager.Instance.ShowNowDownloadingObjects(true, string.Empty);

		// The object must be active before the coroutine starts, because StartCoroutine fails on
		// an inactive GameObject.
		gameObject.SetActive(true);
		CheckTutorial();

		StartCoroutine(ShowImage());
	}
	public void Reopen()
	{
		gameObject.SetActive(true);
		CheckTutorial();

		StartCoroutine(ShowImage());
	}

	private IEnumerator ShowImage()
	{
		// This call is not waited on, so the foreground loads alongside the other sprites. The
		// indicator may close before the foreground has arrived.
		StartCoroutine(ShowFgImage());
		switch (bgType) {
			case 0:
				yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle (
					"sprite_bg_factory",
					bgImage
				));
				break;
			// For bgType n the bundle name comes from the homeBg of the master card at
			// cardId[n-1]; for example, bgType 2 reads cardId[1].
			default:
				yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(
					"sprite_bg_" + DataManager.Instance.getMaster_Card(
						DataManager.Instance.getCurrentUser_Team().cardId[(bgType - 1)]
					).homeBg,
					bgImage
				));
				break;
		}
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(
			"sprite_titleImage_teamTop",
			titleImage.GetComponent<Image>()
		));
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(
			"sprite_btn_teamTop_changeBg",
			changeBgButton.GetComponent<Image>()
		));
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(
			"sprite_btn_teamTop_team",
			teamButton.GetComponent<Image>()
		));
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(
			"sprite_btn_teamTop_lvUp",
			lvUpButton.GetComponent<Image>()
		));
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(
			"sprite_btn_teamTop_limitBreak",
			limitBreakButton.GetComponent<Image>()
		));
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(
			"sprite_btn_teamTop_skillLvUp",
			skillLvUpButton.GetComponent<Image>()
		));
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(
			"sprite_btn_teamTop_cardInfo",
			showCardButton.GetComponent<Image>()
		));

		DataManager.Instance.ShowNowDownloadingObjects(false, string.Empty);
		yield return null;
	}

	/// <summary>
	/// In develop-test mode this returns at once and leaves the buttons as they are. When progress
	/// is below 2 or at TUTORIAL_FINISHED or above, all five buttons are enabled and white.
	/// Otherwise all five are disabled and grey, and then only the button for that step comes back:
	/// the team button at 2 or 6, the level-up button at 3. At progress 4 all five stay grey, and
	/// the background button is never changed.
	/// </summary>
	void CheckTutorial()
	{
		if (DataManager.Instance.enableDevelopTest) return;
		if (DataManager.Instance.tutorialProgress >= CSDEF.TUTORIAL_FINISHED ||
			DataManager.Instance.tutorialProgress < 2) {
			teamButton.GetComponent<Button>().enabled = true;
			limitBreakButton.GetComponent<Button>().enabled = true;
			lvUpButton.GetComponent<Button>().enabled = true;
			showCardButton.GetComponent<Button>().enabled = true;
			skillLvUpButton.GetComponent<Button>().enabled = true;

			teamButton.GetComponent<Image>().color = Color.white;
			limitBreakButton.GetComponent<Image>().color = Color.white;
			lvUpButton.GetComponent<Image>().color = Color.white;
			showCardButton.GetComponent<Image>().color = Color.white;
			skillLvUpButton.GetComponent<Image>().color = Color.white;
			return;
		}

		teamButton.GetComponent<Button>().enabled = false;
		limitBreakButton.GetComponent<Button>().enabled = false;
		lvUpButton.GetComponent<Button>().enabled = false;
		showCardButton.GetComponent<Button>().enabled = false;
		skillLvUpButton.GetComponent<Button>().enabled = false;

		teamButton.GetComponent<Image>().color = Color.gray;
		limitBreakButton.GetComponent<Image>().color = Color.gray;
		lvUpButton.GetComponent<Image>().color = Color.gray;
		showCardButton.GetComponent<Image>().color = Color.gray;
		skillLvUpButton.GetComponent<Image>().color = Color.gray;

		if (DataManager.Instance.tutorialProgress == 6) {
			teamButton.GetComponent<Button>().enabled = true;
			teamButton.GetComponent<Image>().color = Color.white;
		}
		if (DataManager.Instance.tutorialProgress == 3) {
			lvUpButton.GetComponent<Button>().enabled = true;
			lvUpButton.GetComponent<Image>().color = Color.white;
		}
		if (DataManager.Instance.tutorialProgress == 2) {
			teamButton.GetComponent<Button>().enabled = true;
			teamButton.GetComponent<Image>().color = Color.white;
		}
	}

	/// <summary>
	/// ホーム画面を閉じる
	/// <summary>
	public void Close()
	{
		gameObject.SetActive(false);
	}


	/// <summary>
	/// ボタンのイベント
	/// <summary>

	// 戻る
	public void OnClickBack()
	{
		Close();
		cardManager.Close();
		stage.Open(); // ステージ選択を開く
	}

	// 背景変更
	public void OnClickBgChange()
	{
		// Moves to the next slot, skips empty ones (id 0) and wraps back to 0 after the last. With
		// cardId {12, 0, 7} and bgType 1, countTeam goes to 2, then past the empty slot to 3, so
		// bgType becomes 3. The next click gives 4, which wraps to 0. The loop always ends,
		// because reaching 0 exits it.
		int countTeam = bgType + 1;
		if (countTeam > DataManager.Instance.getCurrentUser_Team().cardId.Length) {
			countTeam = 0;
		}
		while (
			countTeam != 0 &&
			DataManager.Instance.getCurrentUser_Team().cardId[Mathf.Max(countTeam-1, 0)] == 0
		) {
			countTeam++;
			if (countTeam > DataManager.Instance.getCurrentUser_Team().cardId.Length) {
				countTeam = 0;
			}
		}
		bgType = countTeam;
		// Reopen also runs ShowFgImage, so a background change advances fgType as well.
		Reopen();
	}

	// 前景変更
	public void OnClickFgChange()
	{
		// Reopen runs ShowFgImage, which draws the next variant.
		Reopen();
	}
	private IEnumerator ShowFgImage()
	{
		// The default is the portrait frame, 640x902 at (250, -130).
		int imageSize_x = 640;
		int imageSize_y = 902;
		float imageLocalPosition_x = 250f;
		float imageLocalPosition_y = -130f;
		switch (bgType) {
			// The factory background cycles three fixed images, and fgType stores the index of the
			// next one: 0, then 1, then 2, then back to 0.
			case 0:
				switch (fgType) {
					case 0:
						yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle (
							"fg_kurogane01",
							fgImage
						));
						fgType = 1;
						break;
					case 1:
						yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle (
							"fg_kurogane01b",
							fgImage
						));
						fgType = 2;
						break;
					case 2:
						yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle (
							"fg_kurogane01c",
							fgImage
						));
						fgType = 0;
						break;
				}
				break;
			default:
				int curCardId = DataManager.Instance.getCurrentUser_Team().cardId[(bgType - 1)];
				DataManager.Instance.PlayCardVoiceInRandom(curCardId);
				string imageName = "fg_" + DataManager.Instance.getMaster_Card(
					DataManager.Instance.getCurrentUser_Team().cardId[(bgType - 1)]
				).filename;
				// The name starts with "fg_", so IndexOf never returns 0. The test is true only
				// when the filename lacks "01", and then the frame becomes landscape, 904x640 at y
				// 0.
				if(imageName.IndexOf("01") < 1)
				{
					Debug.Log("直立ポーズ以外であると判定");
					imageSize_x = 904;
					imageSize_y = 640;
					imageLocalPosition_y = 0f;
				}
				switch (fgType)
				{
					case 0:
						yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(
							imageName,
							fgImage
						));
						fgType = 1;
						break;
					// Cards with rarity above 3 reload the same image as case 0, while other cards
					// load the filename with a "b" suffix.
					default:
						if (DataManager.Instance.getMaster_Card(curCardId).rarity > 3) {
							yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(
								"fg_" + DataManager.Instance.getMaster_Card(curCardId).filename,
								fgImage
							));
						} else {
							yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(
								"fg_" + DataManager.Instance.getMaster_Card(curCardId).filename + "b",
								fgImage
							));
						}
						fgType = 0;
						break;
				}
				break;
		}
		fgImage.GetComponent<RectTransform>().sizeDelta = new Vector2(imageSize_x, imageSize_y);
		fgImage.GetComponent<RectTransform>().localPosition = new Vector2(imageLocalPosition_x, imageLocalPosition_y);
	}

	// チーム編成画面を開く
	public void OnClickTeam()
	{
		Close();
		// Each menu handler closes this screen, stores a mode string on DataManager and then opens
		// the target screen. The four card flows all call cardSelectManager.Open(1) and differ
		// only in that string.
		DataManager.Instance.currentSelectMode = "TeamMemberSelect";
		teamManager.Open();
	}
	// 限界突破
	public void OnClickLimitBreak() {
		Close();
		DataManager.Instance.currentSelectMode = "LimitBreakSelect";
		cardSelectManager.Open(1); // カードセレクト
	}
	// カードを育てる
	public void OnClickCardLvUp() {
		Close();
		DataManager.Instance.currentSelectMode = "CardLvUpSelect";
		cardSelectManager.Open(1); // カードセレクト
	}
	// 技をパワーアップ
	public void OnClickCardPowerUp() {
		Close();
		DataManager.Instance.currentSelectMode = "CardSkillUpSelect";
		cardSelectManager.Open(1); // カードセレクト
	}
	public void OnClickCard() {
		Close();
		DataManager.Instance.currentSelectMode = "CardSelect";
		cardSelectManager.Open(1); // カードセレクト
	}
}
