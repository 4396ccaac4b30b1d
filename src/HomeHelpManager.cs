/*
 * Shows a help panel on the home screens and fills in its message. Open picks the text from the
 * saved tutorial progress and a screen-mode string, which it matches by substring (stageSelect,
 * team, cardSelect, cardPowerUp, Item). It turns the background and help objects on only when some
 * message applies. Once the tutorial is finished, it shows a pending login-bonus message on stage
 * select instead. OnClickHomeHelpEnd dismisses the panel, and at the last tutorial step it first
 * reports completion to the server.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class HomeHelpManager : MonoBehaviour {
	public Image		bgImage;
	public GameObject	homeHelpObjects;
	public Text			homeHelpText;

	public void Open(string currentMode){
		// Turning the object off and then on again makes Unity run its disable and enable
		// callbacks each time Open is called, even if the object was already active.
		this.gameObject.SetActive(false);
		this.gameObject.SetActive(true);

		// When enableDevelopTest is true, no tutorial step is shown. When no branch matches the
		// mode, helpObjectsOn is never called, so the background and help objects keep their
		// previous visibility.
		if(DataManager.Instance.tutorialProgress < CSDEF.TUTORIAL_FINISHED)
		{
			if(DataManager.Instance.tutorialProgress == 2 && DataManager.Instance.enableDevelopTest != true)
			{
				if(currentMode.Contains("stageSelect"))
				{
					helpObjectsOn();
					homeHelpText.text = "アカオニのプロフィール\n";
					homeHelpText.text += "カードを手に入れました。\n";
					homeHelpText.text += "画面右下の\n";
					homeHelpText.text +=	"「編成」ボタンから\n";
					homeHelpText.text += "入手したカードを\n";
					homeHelpText.text += "自チームの２番目へ\n";
					homeHelpText.text += "編成してみましょう！\n";
				}
				else if(currentMode.Contains("team") && DataManager.Instance.getCurrentUser_Team().cardId[1] == 0)
				{
					helpObjectsOn();
					homeHelpText.text = "左から２番目の\n";
					homeHelpText.text += "空白のカードをタップして\n";
					homeHelpText.text += "アカオニを\n";
					homeHelpText.text += "自チームの２番目へ\n";
					homeHelpText.text += "編成してみましょう！\n";
				}
				else if(currentMode.Contains("team") && DataManager.Instance.getCurrentUser_Team().cardId[1] != 0)
				{
					helpObjectsOn();
					homeHelpText.text = "アカオニのカードを\n";
					homeHelpText.text += "編成しました！\n";
					homeHelpText.text += "次は先ほど手に入れた\n";
					homeHelpText.text += "アイテムでカードのLvを\n";
					homeHelpText.text += "強化してみましょう\n";
					homeHelpText.text += "画面左上「戻る」ボタンから\n";
					homeHelpText.text += "一つ前の画面に戻り\n";
					homeHelpText.text += "「Lv強化」を選択します\n";
				}
			}
			else if(DataManager.Instance.tutorialProgress == 3 && DataManager.Instance.enableDevelopTest != true)
			{
				if(currentMode.Contains("team"))
				{
					helpObjectsOn();
					homeHelpText.text = "アカオニのカードを\n";
					homeHelpText.text += "編成しました！\n";
					homeHelpText.text += "次は先ほど手に入れた\n";
					homeHelpText.text += "アイテムでカードのLvを\n";
					homeHelpText.text += "強化してみましょう\n";
					homeHelpText.text += "画面左上「戻る」ボタンから\n";
					homeHelpText.text += "一つ前の画面に戻り\n";
					homeHelpText.text += "「Lv強化」を選択します\n";
				}
				else if(currentMode.Contains("stageSelect"))
				{
					helpObjectsOn();
					homeHelpText.text = "アカオニのカードを\n";
					homeHelpText.text += "編成しました！\n";
					homeHelpText.text += "次は先ほど手に入れた\n";
					homeHelpText.text += "アイテムでカードのLvを\n";
					homeHelpText.text += "強化してみましょう\n";
					homeHelpText.text += "画面右下の「編成」ボタンから\n";
					homeHelpText.text += "「Lv強化」を選択します\n";
				}
				else if(currentMode.Contains("team"))
				{
					helpObjectsOn();
					homeHelpText.text = "アカオニのカードを\n";
					homeHelpText.text += "編成しました！\n";
					homeHelpText.text += "次は先ほど手に入れた\n";
					homeHelpText.text += "アイテムでカードのLvを\n";
					homeHelpText.text += "強化してみましょう\n";
					homeHelpText.text += "画面右上の「戻る」ボタンから\n";
					homeHelpText.text += "「Lv強化」を選択します\n";
				}
				else if(currentMode.Contains("cardSelect"))
				{
					helpObjectsOn();
					homeHelpText.text = "先ほど入手した\n";
					homeHelpText.text += "アカオニのカードを\n";
					homeHelpText.text += "選択してみましょう\n";
				}
				else if(currentMode.Contains("cardPowerUp") && !currentMode.Contains("Item")
					&& DataManager.Instance.getSelectedItem()[0] == 0)
				{
					helpObjectsOn();
					homeHelpText.text = "先ほどのクエストクリアで\n";
					homeHelpText.text += "入手したアイテムを\n";
					homeHelpText.text += "選択しましょう！\n";
					homeHelpText.text += "「CLICK SELECT ITEM」を\n";
					homeHelpText.text += "どれかひとつ押しましょう";
				}
				else if(currentMode.Contains("cardPowerUp") && currentMode.Contains("Item"))
				{
					helpObjectsOn();
					homeHelpText.text = "先ほどのクエストクリアで\n";
					homeHelpText.text += "入手したアイテムを\n";
					homeHelpText.text += "選択しましょう！\n";
				}
				else if(currentMode.Contains("cardPowerUp") && !currentMode.Contains("Item")
					&& DataManager.Instance.getSelectedItem()[0] != 0)
				{
					helpObjectsOn();
					homeHelpText.text = "画面右下の\n";
					homeHelpText.text += "「強化実行」ボタンを\n";
					homeHelpText.text += "タップして\n";
					homeHelpText.text += "カードの強化を\n";
					homeHelpText.text += "実行してみましょう！\n";
				}
			}
			else if(DataManager.Instance.tutorialProgress == 4 && DataManager.Instance.enableDevelopTest != true)
			{
				if(currentMode.Contains("stageSelect"))
				{
					helpObjectsOn();
					homeHelpText.text = "マップ上「新宿区」のボタンから\n";
					homeHelpText.text += "次のクエストへ\n";
					homeHelpText.text += "進みましょう！";
				}
				else if(currentMode.Contains("cardPowerUp"))
				{
					helpObjectsOn();
					homeHelpText.text = "準備が出来ました！\n";
					homeHelpText.text += "画面左上の戻るボタンから\n";
					homeHelpText.text += "マップ画面へ戻り、\n";
					homeHelpText.text += "マップ上「新宿区」のボタンから\n";
					homeHelpText.text += "次クエスト「サモナーの心得」\n";
					homeHelpText.text += "へと進みましょう！";
				}
			}
			else if(DataManager.Instance.tutorialProgress == 5 && DataManager.Instance.enableDevelopTest != true)
			{
				if(currentMode.Contains("stageSelect"))
				{
					helpObjectsOn();
					homeHelpText.text = "「転光石」を手に入れました。\n";
					homeHelpText.text += "画面右下の\n";
					homeHelpText.text += "「召喚ガチャ」ボタンから\n";
					homeHelpText.text += "転光召喚ガチャを\n";
					homeHelpText.text += "１回引きましょう！";
				}
			}
			else if(DataManager.Instance.tutorialProgress == 6 && DataManager.Instance.enableDevelopTest != true)
			{
				if(currentMode.Contains("stageSelect"))
				{
					helpObjectsOn();
					homeHelpText.text = "画面右下の\n";
					homeHelpText.text += "「編成」ボタンから\n";
					homeHelpText.text += "ガチャで入手したカードを\n";
					homeHelpText.text += "自チームの３人目へ\n";
					homeHelpText.text += "編成してみましょう！";
				}
			}
			else if(DataManager.Instance.tutorialProgress == 7 && DataManager.Instance.enableDevelopTest != true)
			{
				if(currentMode.Contains("stageSelect"))
				{
					helpObjectsOn();
					homeHelpText.text = "全てのチュートリアルを\n";
					homeHelpText.text += "完了しました！\n";
					homeHelpText.text += "新宿区エリアに\n";
					homeHelpText.text += "新たに登場した\n";
					homeHelpText.text += "メインクエストを\n";
					homeHelpText.text += "進めましょう！\n";
				}
			}
		}
		else
		{
			if(currentMode.Contains("stageSelect"))
			{
				// A null result means there is no bonus to show. Marking it viewed and then
				// clearing it stops the same message from appearing on the next Open.
				string loginBonusMessage = DataManager.Instance.GetIsLoginBonusPopupShown();
				if(loginBonusMessage != null) {
					DataManager.Instance.user_LoginBonus.isViewed = true;
					helpObjectsOn();
					homeHelpText.text = loginBonusMessage;
					DataManager.Instance.user_LoginBonus.Clear();
				}
			}
		}
	}
	/// <summary>
	/// Only makes the panel visible. Callers set homeHelpText right after this call, so the text
	/// shown is always the one chosen for the current step.
	/// </summary>
	void helpObjectsOn(){
		bgImage.gameObject.SetActive(true);
		homeHelpObjects.SetActive(true);
	}
	public void Close(){
		bgImage.gameObject.SetActive(false);
		homeHelpObjects.SetActive(false);
	}

	/// <summary>
	/// Runs as a coroutine because the end of the tutorial has to wait for two server calls before
	/// the panel closes.
	/// </summary>
	public void OnClickHomeHelpEnd () {
		StartCoroutine(HomeHelpEnd_Coroutine());
	}
	public IEnumerator HomeHelpEnd_Coroutine () {
		// Progress 7 shows the final "all tutorials complete" message, so dismissing it sets
		// progress to TUTORIAL_FINISHED. The account login is fetched again after the post
		// finishes. At any other progress value, the panel closes at once.
		if(DataManager.Instance.tutorialProgress == 7) {
			yield return StartCoroutine(DataManager.Instance.PostSetTutorialProgress(CSDEF.TUTORIAL_FINISHED));
			//BGM読み込み待ち対策によるチュートリアル修復ロジック。
			yield return StartCoroutine(DataManager.Instance.GetAccountLogin());
		}
		// At step 7, Close runs only after both coroutines have finished, so the panel stays
		// visible while the server calls are in progress.
		Close();
	}
}
