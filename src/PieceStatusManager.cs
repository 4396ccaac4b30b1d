/*
 * Binds one battle piece to its status panel. setPiece stores the piece, links it back through
 * pieceStatus, sets the name and picks the MP text colour. Start launches setIcon, which polls
 * each frame until a piece exists and then loads the card, weapon and element icons and the leader
 * and support badges; this lets setPiece come before or after Start. Update refreshes HP and
 * charge every frame for non-enemy pieces, and updateStatus is called separately to redraw
 * status-effect icons.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class PieceStatusManager : MonoBehaviour {
	public  Text charaNameText;		// キャラクター名テキスト
	public  Text hpText;			// hpテキスト
	public  Text mpText;			// mpテキスト
	public  Slider hpSlider;		// hpスライダー
	/// <summary>
	/// updateStatus fills these slots in order, and the array length caps how many effects show; an
	/// array assigned in the inspector replaces this default of 12.
	/// </summary>
	public  Image[] statusIconImage = new Image[12];	// ステータスアイコン
	
	private Piece piece;
	private enum MPwaku{none,team,team_fullcharge};		// 枠の種類
	/// <summary>
	/// Records which frame sprite is applied so that Update loads one only when the state changes;
	/// it starts at none, so the first non-enemy Update always loads a frame.
	/// </summary>
	private MPwaku mpwaku = MPwaku.none;


	//--------------------------
	// コルーチン処理
	//--------------------------

	// アイコンを設定するコルーチン
	private IEnumerator setIcon(){

		// Kept as the fallback when the card master lookup returns null.
		string imageName = "icon_none"; //カードの名前

		// pieceが設定されるまで待つ
		while(piece==null){
			yield return null;
		}

		Master_Card card = DataManager.Instance.getMaster_Card(piece.getCardId());
		if(card != null){
			imageName = "icon_" + card.filename;
		}
		
		// ボディタイプ決定
		int supportBodyType = PieceManager.Instance.battleManager.battleInfo.questInfo.supportPlayer.bodyType;
		
		// プレイヤーカードならボディタイプ別アイコン
		if( piece.getCardId() == CSDEF.PLAYER_CARD1_ID && piece.getIsSupport()){
			// Only the support copy of the player card takes this path, and it uses the quest's
			// support player body type; for example, body type 3 gives icon_player01_bodytype3 in
			// place of the card filename.
			imageName = "icon_player01_bodytype" + supportBodyType;
		}

		// 画像適用(DLしたのから拾う)
		Transform CharacterIcon = transform.FindChild("CharacterIcon");
		// The coroutine waits here for the bundle sprite, so the weapon, element and badge steps
		// run only after the character icon is applied.
		yield return StartCoroutine( DataManager.Instance.GetSpriteOnImageFromBundle( imageName,CharacterIcon.FindChild("BattleIconCardImage").GetComponent<Image>()) );	
		
		Transform statusTransform = transform.FindChild("StatusInfo");

		// 武器アイコン決定
		Transform statusWepEle = statusTransform.FindChild("WeaponElementIcon"); // 武器・属性アイコンある場所を探す
		string weaponImageName = "icon_weapon_" + DataManager.Instance.getMaster_Weapon(piece.getWeaponId()).filename;
		// Weapon and element sprites are loaded from Resources, not from the downloaded bundle.
		statusWepEle.FindChild("BattleIconWeaponImage").GetComponent<Image>().sprite = Resources.Load("Icons/Weapon/"+weaponImageName, typeof(Sprite)) as Sprite;

		// 属性アイコン決定
		string elementImageName = "icon_element_" + DataManager.Instance.getMaster_Element(piece.getElementId()).filename;
		statusWepEle.FindChild("BattleIconElementImage").GetComponent<Image>().sprite = Resources.Load("Icons/Element/"+elementImageName, typeof(Sprite)) as Sprite;

		// チーム役割決定
		if( piece.isLeader ){
			// isLeader and isSupport are checked separately, so both badges can be switched on
			// together.
			CharacterIcon.FindChild("LeaderTitleImage").gameObject.SetActive(true);
		}
		if( piece.isSupport ){
			CharacterIcon.FindChild("SupportTitleImage").gameObject.SetActive(true);
		}

	}


	//==========================
	// パブリック処理
	//==========================
	
	// piece設定
	public void setPiece(Piece piece){
		// The field is assigned before the null check, so passing null detaches the piece; Update
		// then skips and updateStatus only clears the icons.
		this.piece = piece;
		if (this.piece==null)
			return;
		this.piece.pieceStatus = this;

		// HPセット
		if (this.piece.getIsSupport()&&!this.piece.getIsFriend()) {
			// A support piece that is not a friend gets grey MP text and every other piece gets
			// white; Start repeats this rule for a piece set before it runs.
			mpText.color=Color.gray;
		} else {
			mpText.color=Color.white;
		}

		charaNameText.text = piece.getName();
	}

	//---------------------
	// system関数
	//---------------------
	
	// Use this for initialization
	void Start () {
		// With no piece yet, setIcon is started anyway and waits until setPiece assigns one.
		if (piece==null) {
			StartCoroutine( setIcon() );
			return;
		}
		// The piece was set before Start, so the colour is applied here and the icons load without
		// waiting.
		if (piece.getIsSupport()&&!piece.getIsFriend()) {
		    mpText.color=Color.gray;
		} else {
		    mpText.color=Color.white;
		}

		// アイコン設定
		StartCoroutine( setIcon() );

	}
	
	// Update is called once per frame
	void Update () {
		if (piece==null)
			return;
		// Enemy panels are not refreshed here; only own-side pieces track HP and charge.
		if (piece.isEnemy) {
			return;
		}
		// HPセット
		hpText.text = string.Format("{0}/{1}", piece.getHp(),piece.getMaxHp());
		// The cast comes before the division so integers do not truncate; for example, 30 of 120
		// gives 0.25.
		hpSlider.value = (float)piece.getHp()/piece.getMaxHp();
		if (piece.getIsFullCharge()) {
			mpText.text = "100%";
			// Each frame sprite is loaded once, when the charge crosses into or out of full charge.
			if (mpwaku == MPwaku.team_fullcharge)
				return;
			// 枠を置き換え(チーム またはゲスト)フルチャージ
			transform.FindChild("CharacterIcon").FindChild("BattleIconWakuImage").GetComponent<Image>().sprite = Resources.Load("Icons/icon_waku_team_charged", typeof(Sprite)) as Sprite;
			mpwaku = MPwaku.team_fullcharge;
		}else{
			// Below full charge the raw getCp value is shown; the text is updated before the early
			// return, so it changes every frame.
			mpText.text = string.Format("{0}%", piece.getCp());
			if (mpwaku == MPwaku.team)
				return;
			// 枠を置き換え(チーム またはゲスト)
			transform.FindChild("CharacterIcon").FindChild("BattleIconWakuImage").GetComponent<Image>().sprite = Resources.Load("Icons/icon_waku_team", typeof(Sprite)) as Sprite;
			mpwaku = MPwaku.team;
		}
	}

	//==========================
	// 追加処理
	//==========================

	// 状態異常表示を更新
	public void updateStatus(){

		//ステータスを全てクリア
		string imageName = "icon_status_none";
		Sprite sprite = Resources.Load("Icons/Status/"+imageName, typeof(Sprite)) as Sprite;
		// Every slot is reset to the empty sprite first, so ended effects disappear even when the
		// piece is null or an enemy.
		for( var i=0; i<statusIconImage.Length; i++ ){
			statusIconImage[i].sprite=sprite;
		}

		if (piece==null)
			return;
		if (piece.isEnemy) {
			return;
		}
		// 状態異常がセットされているものだけ追加
		int pieceCountStatus=0;
		// Status ids are walked in master order, and an effect is shown only when its flag is set
		// and its turn count is positive; for example, flags on ids 2 and 5 with turns 0 and 3
		// fill only slot 0, with id 5.
		for (int i=0; i<DataManager.Instance.master_Status.Length; ++i) {
			if( piece.getStatusFlag(i) == true ){
				if( piece.getStatusTurn(i) > 0 ){
					imageName = "icon_status_" + DataManager.Instance.getMaster_Status(i).filename;
					statusIconImage[pieceCountStatus].sprite = Resources.Load("Icons/Status/"+imageName, typeof(Sprite)) as Sprite;
				  // ピースの調べる状態異常を進める
				  ++pieceCountStatus;
					// The loop stops once every slot is used, so further active effects are not
					// shown.
					if (pieceCountStatus >= statusIconImage.Length)
						break;
				}
			}
		}
	}

	// ーーーー使用していない関数ーーーー
	//順番　1Pの順番
	public void setOrderN(int inputOrderN){
		
		Debug.LogError("不要");
	}
	
	// 敵フラグ
	public void setIsEnemy(bool inputIsEnemy){
		Debug.LogError("不要");
	}
	
	//サポートフラグ
	public void setIsSupport(bool inputIsSupport){
		Debug.LogError("不要");
	}
}
