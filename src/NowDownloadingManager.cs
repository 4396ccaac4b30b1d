/*
 * Shows a loading overlay. Open stores the label text and starts a coroutine. The coroutine picks
 * one random tip for tipsText, then cycles downloadText through four dotted versions of the label,
 * one step per second, until Close clears the shared moveTextStart flag. The flag is read once per
 * frame, so Close takes effect on the next frame and leaves the last shown frame text in place.
 * textIndex and timeCount are fields rather than locals, so their values carry over into the next
 * Open.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// ダウンロード中テキスト表示処理です。
/// </summary>
public class NowDownloadingManager : MonoBehaviour
{
	public Text tipsText;
	public Text downloadText;

	private bool moveTextStart;
	private int textIndex;
	private float timeCount;
	private string showText = "NOW LOADING";

	/// <summary>
	/// inputShowText must not be null, because its Length is read directly; an empty string falls
	/// back to the default label.
	/// </summary>
	public void Open (string inputShowText)
	{
		moveTextStart = true;
		if (inputShowText.Length == 0) {
			//inputShowTextが空の場合は、一括アセットダウンロード用として振舞う
			showText = "NOW LOADING";
		} else {
			showText = inputShowText;
		}
		// The coroutine is started by name, so this string must match the method name exactly;
		// renaming moveText without changing the string breaks the link, and the compiler does not
		// catch it.
		StartCoroutine ("moveText");
	}
	
	private IEnumerator moveText ()
	{
		tipsText.text = GetLoadingHelp();
		// Each frame surrounds the label with one more ellipsis character on both sides, from one
		// up to four.
		string[] frameTexts = new string[]{"…" + showText + "…", "……" + showText + "……", "………" + showText + "………", "…………" + showText + "…………"};
		while (moveTextStart) {
			timeCount += Time.deltaTime;
			// Frame time adds up each frame; once it passes one second, the index advances and the
			// counter resets to zero. For example, index 3 wraps to 0 because 4 % 4 is 0. Any time
			// over the threshold is dropped, so steps come slightly more than a second apart.
			if (timeCount > 1f) {
				textIndex = (textIndex + 1) % frameTexts.Length;
				timeCount = 0;
			}
			downloadText.text = frameTexts [textIndex];
			yield return null;
		}
	}

	public void Close ()
	{
		moveTextStart = false;
	}

	/// <summary>
	/// ローディング中に表示するヘルプテキストをランダムに取得する。
	/// </summary>
	/// <returns>The loading help.</returns>
	private string GetLoadingHelp ()
	{
		// With integer arguments the upper bound is exclusive, so the draw is 0 to 29, and each
		// value selects one of the thirty numbered cases with equal chance.
		int sentenceNum = Random.Range (0, 30);
		string sentence;
		switch (sentenceNum) {
		case 0:
			sentence = "【ローディング時間】\n一括DLを行っていない場合、\n初めて表示する画面では画像等のダウンロードの為\nローディング時間が長くなりますが、二回目以降は短縮されます。";
			break;
		case 1:
			sentence = "【最新情報】\nホーム画面左上のボタンから\n現在開催中のイベントの詳細などを確認できます。";
			break;
		case 2:
			sentence = "【バトルの移動範囲】\n基本的に、移動力は自陣内の、更にタテヨコナナメ方向１マス範囲以内です。\nただし、所持スキルによりタテやヨコ方向に\nより広く移動できる場合があります。";
			break;
		case 3:
			sentence = "【移動時間の制限】\n味方ユニットの移動には時間制限があります。\nこの制限を過ぎると、その時点からユニットの移動が出来なくなります。";
			break;
		case 4:
			sentence = "【サポート枠と戦友】\n選んだプレイヤーのリーダーカードはサポート枠としてバトルに参加し、\n戦友の場合もしくはＮＰＣの場合は、チャージスキルが使用可能となります。\n選択する、又は他のプレイヤーにより選択される事で、\n戦友ガチャで使用できる戦友Ptを取得可能です。";
			break;
		case 5:
			sentence = "【カードの属性タイプ】\n基本として「火」「水」「木」「天」「冥」「魔」の\n６種類があり、相性が存在します。\n（これに当てはまらない例外もあります）";
			break;
		case 6:
			sentence = "【カードの武器タイプ】\nカードはそれぞれ、異なる武器タイプが設定されており、\nバトルでの攻撃範囲等が異なります。\n武器タイプには斬撃、突撃、打撃、射撃、魔法などの種類が存在します。";
			break;
		case 7:
			sentence = "【カードスキル】\n一つのカードにつき、最大４つのスキルを習得可能です。\nカードは入手段階で、１つのスキルを習得済みで、\n限界突破を行うたびに、新しいスキルを習得します。";
			break;
		case 8:
			sentence = "【チーム編成】\n所持するカード最大５枚＋サポート１枚でパーティを編成します。\n同じキャラのカードを一つのチームに編成することはできません。\nサブメンバーが設定されている場合、メインメンバーが\n戦闘不能になると入れ替わり参戦します。";
			break;
		case 9:
			sentence = "【チーム編成の総コスト】\n各カードにはコストが設定されており、\n最大コストを超えてチームを編成する事はできません。\nプレイヤーＬｖの上昇により、最大コストは上昇します。\nサポートのコストは総コストに加算されません。";
			break;
		case 10:
			sentence = "【カードの強化】\nカードについて、以下のパラメータを強化することが可能です。\n（１）カードＬｖ（２）カードスキルＬｖ\n（３）カード神器Ｌｖ（４）限界突破";
			break;
		case 11:
			sentence = "【カードＬｖ強化】\nクエストバトルをクリアする事で、\n経験値を獲得し、カードＬｖを強化する事が出来ます。";
			break;
		case 12:
			sentence = "【カードスキルＬｖ強化】\nスキルＬｖ強化用アイテムを合成することで、\nカードスキルＬｖを強化する事が出来ます。\nカードＬｖ強化よりも多くのコインが必要となります。\n入手コインに余裕が出てきてから実施する事をお勧めします。";
			break;
		case 13:
			sentence = "【カード神器Ｌｖ強化】\n同じカードを手に入れる事で強化する事が出来ます。";
			break;
		case 14:
			sentence = "【カード限界突破】\nゲーム中で手に入る特定のアイテムを合成する事で、\n最大３段階の限界突破を実行可能です。\nカードの種類とレアリティごとに必要なアイテムと個数が異なります。";
			break;
		case 15:
			sentence = "【転光石】\nクエスト等の報酬または、ショップの購入で入手可能です。\nＡＰの回復、★３以上のレアカードを入手できる転光召喚ガチャ、\nまたはバトル全滅時のコンティニューに使用可能です。";
			break;
		case 16:
			sentence = "【カードＬｖ強化アイテム】\nホーム画面のメニュー「仲間」→「Ｌｖ強化」で使用する事が出来ます。";
			break;
		case 17:
			sentence = "【カードスキルＬｖ強化アイテム】\nホーム画面のメニュー「仲間」→「スキルＬｖ強化」で使用する事が出来ます。";
			break;
		case 18:
			sentence = "【チャージの変化】\nダメージを受ける、攻撃が当たる等で、ＣＰが溜まっていきます。\nチャージが１００％になると、強力なチャージスキルを発動できます。";
			break;
		case 19:
			sentence = "【チャージスキルの発動条件】\n発動にはＣＰが１００％である事に加え、\nチャージスキル範囲に敵が居る事が必要です。\n発動範囲内に敵が居ない場合、\nチャージスキルは発動しません。";
			break;
		case 20:
			sentence = "【バトルMENUボタン】\nバトル画面左上に表示されているMENUボタンから\n獲得済みドロップの内容確認と、\nクエストバトルのギブアップが可能です。";
			break;
		case 21:
			sentence = "【バトルスピード変更ボタン】\nバトル中、画面左上の三角マークをタップすることで\nバトルスピードを１倍～３倍の範囲で切り替え可能です。";
			break;
		case 22:
			sentence = "【キャラ相関図】\n手に入れたカードのキャラクター同士の関係性を確認できます。\n持っていない或いは未実装のキャラクターは表示されません。";
			break;
		case 23:
			sentence = "【カード属性・火/水/木】\n「火」は「木」に強く、\n「水」は「火」に強く、\n「木」は「水」に強い相性を持ちます。";
			break;
		case 24:
			sentence = "【カード属性・天/冥/魔】\n「天」と「冥」はお互いに大ダメージを与え合います。\n「魔」は「火水木天冥」に大ダメージを与え、\nそして相手からも大ダメージを受けます。";
			break;
		case 25:
			sentence = "【状態異常ダメージ】\n「毒」などの一部の状態異常は\n毎ターン終了時にダメージを受けます。\n状態異常ダメージで戦闘不能になることはありません。HPが1残ります。";
			break;
		case 26:
			sentence = "【バトル早送り】\nバトル中の進行速度は画面左上の▶マークを押す事で\n変更する事が可能です。";
			break;
		case 27:
			sentence = "【クエストの再開】\nクエスト開始後にアプリが落とされた場合、\n次回起動時に同じクエストを再開する事が出来ます。\nこの時、フェーズ１からの再開となりますので、ご注意ください。";
			break;
		case 28:
			sentence = "【クリティカル】\n一部キャラクターは、ダメージ量を追加する１ターンのみの\n状態変化「クリティカル」を自身に付与する事が出来ます。\nこの状態変化は発生ターン終了時に消滅します。";
			break;
		case 29:
			sentence = "【チャージスキルの発動保留】\nＣＰが100%になっても、敵に攻撃が届かない場所ではチャージスキルは発動しません。\nこれを利用して、発動タイミングを調整する事が可能です。";
			break;
			
		default:
			sentence = "【バトル早送り】\nバトル中の進行速度は\n画面左上の▶マークを押す事で\n変更する事が可能です。";
			break;
		}
		return sentence;
	}
}
