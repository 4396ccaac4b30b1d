/*
 * Plays battle cutscenes as coroutines: a short pop-up banner for ordinary skills and for item or
 * card drops, and a longer full-screen sequence for charge skills. PlayCutin copies the acting
 * piece's card, element, weapon and side into public fields, then either runs the charge sequence,
 * which reads those fields, or spawns a skill banner and hands it to PlayNormalCutin.
 * PlayDropCutin builds a drop banner and uses the same pop-up animation. The charge sequence fades
 * a white overlay in and out through WhiteOut and WhiteOut_Reverse, zooms the character portrait
 * in, lays out portraits of living enemies for player skills, spawns two effect prefabs, then
 * cleans up and deactivates this object. The public methods yield their nested coroutines, so a
 * caller that waits on them resumes only after the whole cutin has finished.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class BattleCutinManager : MonoBehaviour {
	public BattleManager battleManager;
	public GameObject battleUi;
	public GameObject skillChargeEffectObject1;
	public GameObject skillChargeEffectObject2;
	public Image whiteOutImage;
	public GameObject skillCutinPrefab;
	public GameObject dropCutinPrefab;
	public Camera mainCamera;
	public Camera effectCamera;
	/// <summary>
	/// cardId, skillId, elementId, weaponId, isEnemy and isSupport are filled by PlayCutin;
	/// PlayChargeSkillCutin reads cardId, isEnemy and isSupport from these fields rather than from
	/// parameters, so it must only run after PlayCutin has set them.
	/// </summary>
	public int cardId;
	public int skillId;
	public int elementId;
	public int weaponId;
	public bool isEnemy;
	public bool isSupport;
	public GameObject chargeCutin1Object;
	public Image chargeCutin1FgImage;
	public GameObject chargeCutinTargetObject;
	public GameObject chargeCutinTargetPrefab;
	public Image chargeCutinImage;
	public Image chargeCutinSkillNameImage;
	public Text chargeCutinSkillTitleText;
	public Text chargeCutinSkillNameText;
	public Text chargeCutinSkillNameRubyText;
	public int imageLocalPosition_x;
	public int imageLocalPosition_y;
	/// <summary>
	/// Defaults for the charge portrait size; PlayChargeSkillCutin overwrites these and multScale
	/// on every run, based on the card image name.
	/// </summary>
	public int imageSize_x = 640;
	public int imageSize_y = 902;
	public float multScale = 1.0f;

	public IEnumerator PlayCutin(Piece piece, int inputSkillId, bool isChargeSkill, Vector2 playCutinPosition){

		cardId = piece.getCardId();
		skillId = inputSkillId;
		elementId = piece.getElementId();
		weaponId = piece.getWeaponId();
		isEnemy = piece.isEnemy;
		isSupport = piece.isSupport;

		// Charge skills activate this object, which hosts the full-screen sequence and is switched
		// off again at its end; ordinary skills leave it as it is.
		if (isChargeSkill) {
			this.gameObject.SetActive(true);
			yield return StartCoroutine(PlayChargeSkillCutin());
		} else {

			Vector2 addClonePosition = new Vector2(0, 25); // カットインをスキル発動したキャラの位置より25ユニットY方向に動かす
			GameObject clone = Instantiate(skillCutinPrefab, playCutinPosition + addClonePosition, Quaternion.identity);
			// The banner text is the skill note after its first "に"; when the note has none,
			// IndexOf returns -1 and Substring(0) keeps the whole note.
			int skillNoteStartPosition = DataManager.Instance.getMaster_Skill (skillId).note.IndexOf("に");
			clone.transform.FindChild("Text").GetComponent<Text>().text = DataManager.Instance.getMaster_Skill(skillId).note.Substring(skillNoteStartPosition + 1);	

			// With worldPositionStays false the spawn position is kept as a local position under
			// the piece's parent, so the 25-unit offset is measured in that parent's space.
			clone.transform.SetParent(piece.transform.parent, false);
			yield return StartCoroutine(PlayNormalCutin(clone.GetComponent<Image>(), clone.transform.FindChild("Text").GetComponent<Text>(), false, false));

		}
			
		yield return null;
	}

	public IEnumerator PlayDropCutin(int inputDropId, string inputDropType, Vector3 playCutinPosition){

		GameObject clone = Instantiate(dropCutinPrefab, playCutinPosition, Quaternion.identity);

		string drop_imageName = "icon_item_coin"; // 初期値コイン

		BGMManager.Instance.PlaySE("se_itemDrop");

		// Drop types are matched by substring, so any type containing "card" or "item" counts; any
		// other type keeps the coin icon and leaves the star frame as the prefab set it.
		if (inputDropType.Contains("card")) {

			int cardId = inputDropId;

			drop_imageName = "icon_" + DataManager.Instance.getMaster_Card (cardId).filename;
			// Cards below rarity 3 use the icon variant with a "b" suffix, so a rarity-2 card gets
			// its icon name plus "b".
			if (DataManager.Instance.getMaster_Card (cardId).rarity < 3) {
				drop_imageName = drop_imageName + "b";
			} 
			// レア度フレーム
			clone.transform.FindChild("StarImage").GetComponent<Image>().sprite = Resources.Load("ThinCard/starImage_rarity"+ DataManager.Instance.getMaster_Card (cardId).rarity, typeof(Sprite)) as Sprite;

		} else if (inputDropType.Contains("item")) {

			int itemId = inputDropId;
			string itemFilename = DataManager.Instance.getMaster_Item (itemId).filename;
			// Items whose filename contains "coin" or "stone" share one generic icon; the coin
			// test runs first, so a name containing both gets the coin icon.
			if (itemFilename.IndexOf ("coin") != -1) {
				drop_imageName = "icon_item_coin";
			} else if (itemFilename.IndexOf ("stone") != -1) {
				drop_imageName = "icon_item_stone";
			} else {
				drop_imageName = "icon_item_" + itemFilename;
			} 
			clone.transform.FindChild("StarImage").GetComponent<Image>().sprite = Resources.Load("ThinCard/starImage_rarity"+ DataManager.Instance.getMaster_Item (itemId).rarity, typeof(Sprite)) as Sprite;
		}

		// Both the drop sprite and the overlay sprite are loaded from the bundle before the clone
		// is parented and animated, so the banner appears with its images already set.
		yield return StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle (drop_imageName, clone.GetComponent<Image>()));

		clone.transform.FindChild("GetImage").gameObject.SetActive(true);

		yield return StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle ("sprite_gacha_get", clone.transform.FindChild("GetImage").GetComponent<Image>()));

		// Drop banners go under this object rather than next to a piece, and they use the drop
		// branch of the pop-up animation, which hides the banner afterwards.
		clone.transform.SetParent(transform, false);
		yield return StartCoroutine(PlayNormalCutin(clone.GetComponent<Image>(), clone.transform.FindChild("Text").GetComponent<Text>(), false, true));
	
		yield return null;
	}

	IEnumerator PlayChargeSkillCutin(){

		// 暗転

		yield return StartCoroutine (WhiteOut ());
		// The reverse fade is started without waiting, so the screen fades back while the portrait
		// is being laid out below.
		StartCoroutine(WhiteOut_Reverse());

		// 位置調整
		int shiftY = 0;
		string imageName = "fg_" + DataManager.Instance.getMaster_Card (cardId).filename;
		// The name always starts with "fg_", so IndexOf can never return 0, and this branch means
		// the filename has no "01". Such images get a 904x640 frame at normal scale; names
		// containing "01" get 640x902, a 130-unit downward shift and 1.5x scale.
		if (imageName.IndexOf ("01") < 1) {
			this.imageSize_x = 904;
			this.imageSize_y = 640;
			this.multScale = 1.0f;
		} else {
			this.imageSize_x = 640;
			this.imageSize_y = 902;
			shiftY = -130;
			this.multScale = 1.5f;


		}

		chargeCutin1FgImage.rectTransform.sizeDelta = new Vector2(this.imageSize_x, this.imageSize_y);
		chargeCutin1Object.GetComponent<RectTransform>().localPosition = new Vector2(0,0);
		// The portrait group starts transparent and is faded in by the zoom loop below.
		chargeCutin1Object.GetComponent<CanvasGroup>().alpha = 0f;
		chargeCutinSkillTitleText.text = "偽装展開 Lv" + DataManager.Instance.getUser_Card(cardId).weaponLv;
		chargeCutinSkillNameText.text =  DataManager.Instance.getMaster_Card (cardId).chargeSkillName;
		// A ruby value containing "none" means no reading is shown, so the ruby text is cleared.
		if (DataManager.Instance.getMaster_Card (cardId).chargeSkillNameRuby.Contains ("none")) {
			chargeCutinSkillNameRubyText.GetComponent<Text>().text = string.Empty;
		} else {
			chargeCutinSkillNameRubyText.GetComponent<Text>().text =  DataManager.Instance.getMaster_Card (cardId).chargeSkillNameRuby;	
		}

		// ShowLargeCard fills the portrait first; the -180 x offset and shiftY are then added to
		// whatever position it leaves, and the scale chosen above is applied.
		yield return StartCoroutine (DataManager.Instance.ShowLargeCard(cardId, chargeCutin1FgImage, 1.0f, isSupport)); // fg
		chargeCutin1FgImage.rectTransform.localPosition = new Vector2(chargeCutin1FgImage.rectTransform.localPosition.x - 180,chargeCutin1FgImage.rectTransform.localPosition.y + shiftY); 
		chargeCutin1FgImage.rectTransform.localScale = new Vector3 (this.multScale, this.multScale, this.multScale);
		chargeCutinSkillNameImage.gameObject.SetActive(true); // 必殺技名
		skillChargeEffectObject1.SetActive(true); // star
		// カットイン

		float scale = 10;
		chargeCutin1Object.GetComponent<RectTransform>().localScale = new Vector3(scale,scale,scale);
		float fgAlpha = 0f;

		chargeCutin1Object.SetActive(true);
		chargeCutin1FgImage.gameObject.SetActive(true);
		// Scale drops from 10 by 30 per second of frame time while alpha rises by the frame time,
		// and each step waits five frame lengths. At 60 fps (deltaTime about 0.0167) each step
		// removes 0.5, so there are about 18 steps, and alpha reaches only about 0.3. That is why
		// scale and alpha are snapped to 1 afterwards.
		while (scale > 1) {


			float increment = 30 * Time.deltaTime;
			scale -= increment;

			chargeCutin1Object.GetComponent<RectTransform>().localScale = new Vector3(scale,scale,scale);
			fgAlpha += Time.deltaTime;
			chargeCutin1Object.GetComponent<CanvasGroup>().alpha = fgAlpha;
			yield return new WaitForSeconds (Time.deltaTime * 5f);
		}
		chargeCutin1Object.GetComponent<RectTransform>().localScale = new Vector3(1f,1f,1f);
		chargeCutin1Object.GetComponent<CanvasGroup>().alpha = 1f;

		yield return new WaitForSeconds (1.5f);

		// 暗転
		yield return StartCoroutine (WhiteOut ());

		// Enemy portraits are only shown when the charge skill belongs to the player side.
		if(!isEnemy) {

			// :敵の数だけ、画面に描画
			User_Quest.Phase phase = PieceManager.Instance.battleManager.battleInfo.questInfo.getPhase ();

			int allShowN = 0;
			int tmp_count = 0;
			// The first pass marks which slots of enemyPieceList hold a live enemy (non-null,
			// active, hp above 0) and counts them in allShowN. The second pass walks the list in
			// the same order, so the flags line up by index.
			bool[] isAlive = new bool[battleManager.enemyPieceList.Count];
			foreach (GameObject obj in battleManager.enemyPieceList) {
				isAlive [tmp_count] = false;
				if (obj == null) {
					tmp_count++;
					continue;
				} else if (obj.activeSelf == false) {
					tmp_count++;
					continue;
				} else if (obj.GetComponent<Piece> ().getHp () <= 0) {
					tmp_count++;
					continue;
				} else {
					isAlive [tmp_count] = true;
					tmp_count++;
					allShowN++;
				}
			}
			tmp_count = 0;
			int showN = 0;
			float showPosition_X = 0;
			foreach (GameObject obj in battleManager.enemyPieceList) {
				if (!isAlive [tmp_count]) {
					tmp_count++;
					continue;
				} else {
					tmp_count++;

					chargeCutinTargetObject.SetActive (true);
					// Odd counts centre the first portrait at 0 and alternate left and right in
					// 320-unit steps (0, -320, 320, -640, 640); even counts use -160, 160, -480,
					// 480. For example, 3 live enemies land at 0, -320 and 320. From the fifth
					// portrait on, every portrait gets 640 for an odd count or 0 for an even
					// count.
					switch (showN) {
						case 0: 
							if(allShowN % 2 == 1) {
								showPosition_X = 0f;
							} else {
								showPosition_X = -160f;
							}
							break;
						case 1:
							if(allShowN % 2 == 1) {
								showPosition_X = -320f;
							} else {
								showPosition_X = 160f;
							}
							break;
						case 2:
							if(allShowN % 2 == 1) {
								showPosition_X = 320f;
							} else {
								showPosition_X = -480f;
							}
							break;
						case 3:
							if(allShowN % 2 == 1) {
								showPosition_X = -640f;
							} else {
								showPosition_X = 480f;
							}
							break;
						default:
							if(allShowN % 2 == 1) {
								showPosition_X = 640f;
							} else {
								showPosition_X = 0f;
							}
							break;
					}
					GameObject clone3D = Instantiate (chargeCutinTargetPrefab,  new Vector3 (showPosition_X, 0, 0), Quaternion.identity);
					int targetCardId = obj.GetComponent<Piece> ().getCardId ();
					string targetImageName = "fg_" + DataManager.Instance.getMaster_Card (targetCardId).filename;
					float targetImageSize_x = 640f;
					float targetImageSize_y = 904f;
					// Same orientation rule as for the charging character, without the scale
					// change: a name with no "01" gets a landscape 904x640 frame.
					if (targetImageName.IndexOf ("01") < 1) {
						targetImageSize_x = 904f;
						targetImageSize_y = 640f;
					} 
					clone3D.GetComponent<Image>().rectTransform.sizeDelta = new Vector2(targetImageSize_x, targetImageSize_y);
					// Each enemy sprite is loaded before the next portrait is created, so the
					// portraits appear one after another.
					yield return StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle (targetImageName, clone3D.GetComponent<Image>()));
					clone3D.transform.SetParent (chargeCutinTargetObject.transform, false);
					clone3D.GetComponent<RectTransform> ().localScale = new Vector3 (0.5f, 0.5f, 0.5f);

					showN++;
				}
			}
		}

		// The screen fades back from the second white-out in parallel while the star effect is
		// swapped for the second effect container.
		StartCoroutine(WhiteOut_Reverse());

		skillChargeEffectObject1.SetActive(false);
		chargeCutin1Object.gameObject.SetActive(false);
		skillChargeEffectObject2.SetActive(true);

		yield return new WaitForSeconds(1.5f);

		// Newエフェクト 1
		Vector3 position_chargeEffect1 = Vector3.zero;
		// The two effect prefabs are named by the card's charge effect filenames under
		// Resources/Effect. They are placed at the origin of skillChargeEffectObject2, 1.5 seconds
		// apart, and both are destroyed 2.5 seconds after the second one spawns.
		GameObject chargeEffect1 = Instantiate (
			Resources.Load ("Effect/" + DataManager.Instance.getMaster_Card (cardId).chargeSkillEffectFilename1) as GameObject
			, position_chargeEffect1, Quaternion.identity);
		chargeEffect1.transform.SetParent (skillChargeEffectObject2.transform, false);

		yield return new WaitForSeconds(1.5f); // Timing Adjust
	
		// Newエフェクト 2
		Vector3 position_chargeEffect2 = Vector3.zero;
		GameObject chargeEffect2 = Instantiate (
			Resources.Load ("Effect/" + DataManager.Instance.getMaster_Card (cardId).chargeSkillEffectFilename2) as GameObject
			, position_chargeEffect2, Quaternion.identity);
		chargeEffect2.transform.SetParent (skillChargeEffectObject2.transform, false);

		yield return new WaitForSeconds (2.5f);

		Destroy (chargeEffect1);
		Destroy (chargeEffect2);
		// Teardown hides the overlay and the skill name and re-enables the battle UI canvas before
		// the short final wait.
		whiteOutImage.gameObject.SetActive(false);
		chargeCutinSkillNameImage.gameObject.SetActive(false);
		battleUi.GetComponent<Canvas>().enabled = true;

		yield return new WaitForSeconds(0.5f);
	
		// The enemy portraits are destroyed, so a later charge skill shows only the enemies alive then.
		foreach (Transform target in chargeCutinTargetObject.transform) {
			Destroy (target.gameObject);
		}
		chargeCutinTargetObject.SetActive (false);
		// Deactivating this object also stops every coroutine still running on its components.
		this.gameObject.SetActive(false);
	}

	IEnumerator PlayNormalCutin(Image cutinImage, Text cutinText, bool isChargeSkill, bool isDropItem){

		// This tiny scale is replaced on the first animation step, which counts up from 0.
		cutinImage.rectTransform.localScale = new Vector3(0.01f,0.01f,0.01f);
		yield return StartCoroutine(PlayNormalCutin_co(cutinImage, isChargeSkill, isDropItem));
		yield return null;
	}

	IEnumerator PlayNormalCutin_co(Image cutinImage, bool isChargeSkill, bool isDropItem){
		cutinImage.gameObject.SetActive(true);

		// Drop banners grow to just over 3 at 5 per second (about 0.6 s), hold for one second and
		// are then hidden. Skill banners grow to just over 0.5 at 2 per second (about 0.25 s) and
		// stay visible.
		if (isDropItem) {
			float scale = 0;
			float scaleMax = 3;
			float coeff = 5;
			while(scale <= scaleMax) {
				float increment = coeff * Time.deltaTime;
				scale += increment;
				cutinImage.rectTransform.localScale = new Vector3(scale,scale,scale);
				yield return null;
			}
			yield return new WaitForSeconds(1);
			cutinImage.gameObject.SetActive(false);
		} else {
			float scale = 0;
			float scaleMax = 0.5f;
			float coeff = 2;
			while(scale <= scaleMax) {
				float increment = coeff * Time.deltaTime;
				scale += increment;
				cutinImage.rectTransform.localScale = new Vector3(scale,scale,scale);
				yield return null;
			}
		}
		// Both charge effect containers are switched off after either kind of banner.
		skillChargeEffectObject1.SetActive(false);
		skillChargeEffectObject2.SetActive(false);
		yield return null;	
	}

	// カメラを回転
	IEnumerator RotateMainCamera(float targetRotateAngle){
		Debug.Log("rotate start!");
		float cameraRotateSpeed = 7.0f;
		float totalCameraRotateAngle = 0; // 今までの合計角度
		float diffAngle = targetRotateAngle - totalCameraRotateAngle; // 残り角度
		// Each step turns by the remaining angle times 7 times deltaTime, so the turn slows as it
		// nears the target. Once 1 degree or less remains, the rest is applied in one go. For a
		// 90-degree target at deltaTime 0.0167, the first step turns about 10.5 degrees. Targets
		// of 1 degree or less, including negative ones, skip the loop and rotate at once.
		while (diffAngle > 1.0f) {
			var s = diffAngle * cameraRotateSpeed * Time.deltaTime; // 残りの角度の経過時間分を計算
			mainCamera.transform.Rotate(new Vector3(0,s,0));
			totalCameraRotateAngle += s; // 合計角度に足す
			diffAngle = targetRotateAngle - totalCameraRotateAngle; // 残り角度を計算
			Debug.Log("diffAngle: " + diffAngle);
			yield return new WaitForSeconds(0.01f);
		}
		Debug.Log("done!");
		float overAngle = targetRotateAngle - totalCameraRotateAngle;
		mainCamera.transform.Rotate(new Vector3(0,overAngle,0));
		yield return null;
	}

	public IEnumerator WhiteOut(){
		whiteOutImage.gameObject.SetActive(true);
		float current_alpha = 0f;
		float target_alpha = 1.0f;
		float diff_alpha = Mathf.Abs(target_alpha - current_alpha);
		// Alpha rises from 0 by twice the frame time and stops once it is within 0.05 of 1, after
		// about 0.48 s; it is then set to exactly 1. The RGB values are kept from the image.
		while (diff_alpha > 0.05f) {
			current_alpha += Time.deltaTime * 2;
			diff_alpha = target_alpha - current_alpha;
			whiteOutImage.color = new Color(whiteOutImage.color.r, whiteOutImage.color.g, whiteOutImage.color.b, current_alpha);
			yield return new WaitForSeconds (Time.deltaTime);
		}
		whiteOutImage.color = new Color(whiteOutImage.color.r, whiteOutImage.color.g, whiteOutImage.color.b, target_alpha);
	}
	
	public IEnumerator WhiteOut_Reverse(){
		whiteOutImage.gameObject.SetActive(true);
		// Starts from the overlay's current alpha rather than from 1, so it can follow a partial
		// white-out. Alpha falls at 3 per second, which takes about a third of a second from full.
		float current_alpha = whiteOutImage.color.a;
		float target_alpha = 0f;
		float diff_alpha = Mathf.Abs(target_alpha - current_alpha);
		while (diff_alpha > 0.05f) {
			current_alpha -= Time.deltaTime * 3;
			diff_alpha = current_alpha - target_alpha;
			whiteOutImage.color = new Color(whiteOutImage.color.r, whiteOutImage.color.g, whiteOutImage.color.b, current_alpha);
			yield return new WaitForSeconds (Time.deltaTime);
		}
		whiteOutImage.color = new Color(whiteOutImage.color.r, whiteOutImage.color.g, whiteOutImage.color.b, target_alpha);
	}
}
