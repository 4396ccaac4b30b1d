/*
 * Animates the gacha select board in and out with iTween. Awake saves the buttons' rest positions
 * before any offset. OnEnable swings the board in from the upper right and slides the buttons up
 * to those positions. BattleStart throws the board out to the lower left while a white cover fades
 * in.
 */
using UnityEngine;

public class GachaSelectAnimation : MonoBehaviour {
	// 背景
	[SerializeField]
	DamageEffect frontCamera;
	// ボード
	[SerializeField]
	CanvasRenderer board;
	// ガチャ1ボタン
	[SerializeField]
	CanvasRenderer gachaButton;
	// キャンセルボタン
	[SerializeField]
	CanvasRenderer cancelButton;
	// カバー背景
	[SerializeField]
	CanvasRenderer coverBG;

	Vector3 initButtonPosition;
	Vector3 initCancelButtonPosition;
	private void Awake() {
		initButtonPosition = gachaButton.transform.localPosition;
		initCancelButtonPosition = cancelButton.transform.localPosition;
	}

	private void OnEnable() {
		// Start pose: offset up and right and rotated 150 degrees, then tweened to zero.
		board.transform.localPosition = new Vector3(800, 800, 0);
		board.transform.eulerAngles = new Vector3(0, 0, 150);
		coverBG.SetColor(new Color(0, 0, 0, 0));
		coverBG.gameObject.SetActive(false);
		// Vector3.down * (-200) is (0,200,0), so each button moves 200 down and then tweens back
		// up. The offset is applied to the current position.
		gachaButton.transform.localPosition -= Vector3.down * (-200);
		cancelButton.transform.localPosition -= Vector3.down * (-200);

		iTween.MoveTo(
			board.gameObject,
			iTween.Hash("position", Vector3.zero, "islocal", true, "time", 0.5f, "easetype", iTween.EaseType.easeOutBack)
		);
		iTween.RotateTo(
			board.gameObject,
			iTween.Hash("rotation", Vector3.zero, "islocal", true, "time", 0.5f, "easetype", iTween.EaseType.easeOutQuad)
		);
		// The 0.4 s delay brings the buttons in as the 0.5 s board tween ends, finishing at 0.7 s.
		iTween.MoveTo(
			gachaButton.gameObject,
			iTween.Hash("position", initButtonPosition, "islocal", true, "time", 0.3f, "delay", 0.4f, "easetype", iTween.EaseType.easeOutQuart)
		);

		iTween.MoveTo(
			cancelButton.gameObject,
			iTween.Hash("position", initCancelButtonPosition, "islocal", true, "time", 0.3f, "delay", 0.4f, "easetype", iTween.EaseType.easeOutQuart)
		);
	}

	void OnCompleteAnimation() {
		// Plays the DamageEffect on frontCamera.
		frontCamera.Effect();
	}

	public void BattleStart(float duration) {
		iTween.MoveTo(
			board.gameObject,
			iTween.Hash("position", new Vector3(-800, -800, 0), "islocal", true, "time", duration * 0.5f, "easetype", iTween.EaseType.easeInBack)
		);
		iTween.RotateTo(
			board.gameObject,
			iTween.Hash("rotation", new Vector3(0, 0, -150), "islocal", true, "time", duration * 0.5f, "easetype", iTween.EaseType.easeInQuad)
		);
		// The board leaves in half the duration, while the cover fades over the full duration.
		// iTween calls OnUpdateValue by name with values from 0 to 1.
		iTween.ValueTo(this.gameObject,
			iTween.Hash("from", 0.0f, "to", 1.0f, "time", duration, "onupdate", "OnUpdateValue", "easetype", iTween.EaseType.easeInQuad)
		);
	}

	void OnUpdateValue(float val) {
		// OnEnable hid the cover, so it is turned back on at the first update.
		coverBG.gameObject.SetActive(true);
		coverBG.SetColor(new Color(1, 1, 1, val));
	}
}
