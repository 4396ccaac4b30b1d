/*
 * Shows tutorial help text during battle for two quest ids and picks the text by the current wave.
 * Open activates this panel and its help button; for quest 10001 or 10002 it also turns on the
 * help objects and writes that wave's instructions into battleHelpText. Close and the two click
 * handlers hide everything again, and one handler sets PieceManager's afterMoved flag first.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleHelpManager : MonoBehaviour {

	public BattleManager battleManager;

	public GameObject battleHelpObjects;
	public Text battleHelpText;
	public GameObject battleHelpButton;
	public GameObject battleHelpButtonWithAfterMovedOn;

	public void Open(bool isMyTurnSkip = false){
		this.gameObject.SetActive (true);

		// With isMyTurnSkip true, only this object is activated: the button, help objects and text
		// are left untouched.
		if (!isMyTurnSkip) {
			battleHelpButton.SetActive (true);

			// For quest 10001 the help objects are switched on for any wave, even one outside 1 to
			// 4, where the text is left as it was. Quest 10002 switches them on only for waves 1
			// to 4, and any other quest shows only this object and the help button.
			if (battleManager.battleInfo.questInfo.questId == 10001) {
				battleObjectsOn ();
				switch (battleManager.battleInfo.nowWave) {
				case 1:
					Help_main1_phase1 ();
					break;
				case 2:
					Help_main1_phase2 ();
					break;
				case 3:
					Help_main1_phase3 ();
					break;
				case 4:
					Help_main1_phase4 ();
					break;
				}
			}

			if (battleManager.battleInfo.questInfo.questId == 10002) {
				switch (battleManager.battleInfo.nowWave) {
				case 1:
					battleObjectsOn ();
					Help_main2_phase1 ();
					break;
				case 2:
					battleObjectsOn ();
					Help_main2_phase2 ();
					break;
				case 3:
					battleObjectsOn ();
					Help_main2_phase3 ();
					break;
				case 4:
					battleObjectsOn ();
					Help_main2_phase4 ();
					break;
				}
			}
		} else {
		}
	}

	void Help_main1_phase1(){
		// Each help method replaces the text with its first assignment and appends the remaining
		// lines, so no text from an earlier wave is kept.
		battleHelpText.text = "バトルでは、自陣内のユニットを\n";
		battleHelpText.text += "敵の前へ移動させ攻撃します。\n";
		battleHelpText.text += "移動範囲は縦横斜め１マス以内！\n";

		battleHelpText.text += "まずは主様のコマを\n";
		battleHelpText.text += "右に１マスドラッグして\n";
		battleHelpText.text += "敵の正面(=マーカーの直上)へ\n";
		battleHelpText.text += "動かしてみましょう！\n";
	}

	void Help_main1_phase2(){
		battleHelpText.text = "今度は敵が２体\n";
		battleHelpText.text += "登場してきました。\n";
		battleHelpText.text += "「斬撃」タイプのキャラは\n";
		battleHelpText.text += "正面と左右１マスを\n";
		battleHelpText.text += "同時に攻撃出来ます。\n";
		battleHelpText.text += "左に１マス動かして\n";
		battleHelpText.text += "２体同時に倒しましょう。\n";
	}

	void Help_main1_phase3(){
		battleHelpText.text = "主様は確率で発動するスキルとして\n";
		battleHelpText.text += "攻撃力増の「クリティカル」状態を自身に\n";
		battleHelpText.text += "付与するスキルを保有しています。\n";
		battleHelpText.text += "全てのスキルは自動で確率発動します。\n";
		battleHelpText.text += "今回だけ必ず発動するようにしました！\n";
		battleHelpText.text += "左へ移動させて攻撃し\n";
		battleHelpText.text += "スキルを発動してみましょう！\n";
	}

	void Help_main1_phase4(){
		battleHelpText.text = "さあ、ここからは自由に\n";
		battleHelpText.text += "コマを動かして下さいませ。\n";
		battleHelpText.text += "敵のボスは遠くから\n";
		battleHelpText.text += "攻撃できる突撃属性に加え\n";
		battleHelpText.text += "毎ターンダメージを与える\n";
		battleHelpText.text += "状態異常「毒」をスキルで\n";
		battleHelpText.text += "確率付与してくるようです。\n";
		battleHelpText.text += "どうかご注意を、主様！";
	}

	void Help_main2_phase1(){
		battleHelpText.text = "味方のコマ上を通過すると\n";
		battleHelpText.text += "自キャラと位置が\n";
		battleHelpText.text += "入れ替わります。\n";

		battleHelpText.text += "今回は、主様のコマを\n";
		battleHelpText.text += "右に１マス動かして\n";
		battleHelpText.text += "みましょう！";
	}

	void Help_main2_phase2(){
		battleHelpText.text = "OKです！\n";
		battleHelpText.text += "新たな敵が登場です。\n";
		battleHelpText.text += "上手く動かして\n";
		battleHelpText.text += "一度に全員倒しましょう！\n";
		battleHelpText.text += "操作ユニットを上手く使い\n";
		battleHelpText.text += "他のユニットを２マス以上\n";
		battleHelpText.text += "動かす事が出来ます。\n";
	}

	void Help_main2_phase3(){
		battleHelpText.text = "ダメージを与える、\n";
		battleHelpText.text += "又は受けるとＣＰが溜まり\n";
		battleHelpText.text += "100%になると必殺技を\n";
		battleHelpText.text += "繰り出す事ができます！\n";
		battleHelpText.text += "主様のコマを\n";
		battleHelpText.text += "中央・上へ動かして\n";

		battleHelpText.text += "発動してみましょう！";
	}

	void Help_main2_phase4(){
		battleHelpText.text = "OKです！\n";
		battleHelpText.text += "ここからは自由に\n";
		battleHelpText.text += "コマを動かして\n";
		battleHelpText.text += "敵を倒して\n";
		battleHelpText.text += "いきましょう！\n";
		battleHelpText.text += "主様の幸運をお祈り致します…";
	}

	void Help_skipMove(){
		
	}

	void battleObjectsOn(){
		battleHelpObjects.SetActive(true);
	}

	/// <summary>
	/// Hides both help buttons and the help objects as well as this object, so either click handler
	/// leaves the panel fully closed.
	/// </summary>
	public void Close(){
		battleHelpButton.SetActive (false);
		battleHelpButtonWithAfterMovedOn.SetActive (false);
		battleHelpObjects.SetActive(false);
		this.gameObject.SetActive (false);
	}

	public void OnClickBattleHelpEnd(){
		Close ();
	}

	public void OnClickBattleHelpEnd_WithAfterMoveOn(){
		// Unlike OnClickBattleHelpEnd, this handler sets PieceManager.Instance.afterMoved to true
		// before closing.
		PieceManager.Instance.afterMoved = true;
		Close ();
	}
}
