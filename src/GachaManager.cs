/*
 * Runs the gacha screen, from loading the list of gachas to sending a draw request and handing the
 * result on. Open fetches the gacha list through DataManager. OpenAfterPlayBgm then resets the
 * buttons and enables or greys them by the user's holdings, and ShowImage loads sprites from
 * bundles before showing the buttons, playing BGM and setting isCompleted. The change buttons wait
 * for isCompleted, step currentGachaArrayN around the list and reload. The draw buttons check
 * holdings, then either start at once or open the select board and rewire its confirm button.
 * gachaStart_co fetches the draw, writes ids and types into DataManager's result arrays and opens
 * the cut-in, while the loading counter blocks repeated starts.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class GachaManager : MonoBehaviour {
	// MyWebView
	private MyWebViewManager myWebViewManager;

	/// <summary>
	/// Screen reopened by OnClickBack after this one closes.
	/// </summary>
	public StageSelectManager			stage;
	public GameObject					gachaUiBack;					// グレー背景
	public GachaSelectBoard 			gachaSelectBoard;
	public GachaCutinManager			gachaCutinManager;
	/// <summary>
	/// Its onClick listeners are replaced on every selection, so a tap runs only the latest gacha
	/// and price pair.
	/// </summary>
	public GameObject					gachaConfirmButton;

	// 選択中ガチャのボタン
	public GameObject					gachaInfoButton;
	public Image						gachaTitleImage;
	public Image						buttonLeftTitleimage;
	public Image						buttonRightTitleimage;
	public Image						gachaBannerImage;
	public Image						bgImage;
	public GameObject					gachaButton;
	public GameObject					gacha10Button;
	public GameObject					gachaButtonWithTicket;
	
	// ガチャ切替ボタン
	public GameObject					gachaChangeButton_R;
	public GameObject					gachaChangeButton_L;
	
	//現在選択中ガチャの配列N
	private int currentGachaArrayN;
	
	// 石 or champオブジェクトのHaveN
	public Text[]	itemHaveNText = new Text[3];
	/// <summary>
	/// Holdings that pay for the current gacha: friend points for the friend gacha, otherwise free
	/// and paid stones added together. RenewTargetItemHaveN refreshes it before each check.
	/// </summary>
	private int targetItemHaveN;

	//ローディング画面
	private GameObject loadCanvasPrefab;

	// ガチャ実行中・表示完了フラグ
	private int loading;
	/// <summary>
	/// False from the start of OpenAfterPlayBgm until ShowImage has finished; OnClickGachaChange_co
	/// polls it.
	/// </summary>
	private bool isCompleted;

	// Webview追加
	private void Awake() {
		// An object tagged MyWebView must exist when this component wakes; its manager is later
		// used by OnClickOpenUrl.
		GameObject MyWebView = GameObject.FindGameObjectWithTag("MyWebView");
		myWebViewManager = MyWebView.GetComponent<MyWebViewManager>();
	}

	// 外部から呼び出して、表示させる
	public void Open() {
		// The loading indicator shown here is hidden at the end of ShowImage.
		DataManager.Instance.ShowNowDownloadingObjects(true);
		gameObject.SetActive(true);
		gachaUiBack.SetActive(true);
		StartCoroutine(GachaDataInit());
	}

	// 最初に開いた時と同じ処理を行う(ガチャの演出中にデータの更新する時)
	public void Reload() {
		// Unlike GachaDataInit, this neither refetches the list nor resets the index, so the
		// current selection is kept.
		StartCoroutine(OpenAfterPlayBgm());
	}
	
	public IEnumerator GachaDataInit() {
		// The list is fetched before the index is reset to 0, so index 0 points into the new list;
		// the list must not be empty because the display code indexes it.
		yield return StartCoroutine(DataManager.Instance.GetGachaList());
		currentGachaArrayN = 0;
		yield return StartCoroutine(OpenAfterPlayBgm());
	}

	private void RenewTargetItemHaveN() {
		// ガチャの種類によって使用可能アイテムを分ける
		List<JSONNode> gachaList = DataManager.Instance.gachaList;
		targetItemHaveN = 0;
		// Example: 3 free stones plus 10 paid stones give 13 for any gacha other than the friend
		// gacha.
		if(gachaList[currentGachaArrayN]["gachaId"].AsInt == CSDEF.ID_GACHA_FRIEND) {//戦友ガチャの場合は戦友ポイント
			targetItemHaveN = DataManager.Instance.getUser_Item(CSDEF.ITEM_FRIENDPT).haveN;
		} else {
			targetItemHaveN = DataManager.Instance.getUser_Item(CSDEF.ITEM_FREESTONE).haveN + DataManager.Instance.getUser_Item(CSDEF.ITEM_STONE).haveN;
		}
	}

	public IEnumerator OpenAfterPlayBgm() {
		DataManager.Instance.ShowNowDownloadingObjects(true);
		// Cleared first, so change clicks made during the reload wait instead of moving the index
		// mid-load.
		isCompleted = false;
		
		List<JSONNode> gachaList = DataManager.Instance.gachaList;

		//表示ボタンをリセットしておく
		gachaButton.SetActive(false);
		gacha10Button.SetActive(false);
		gachaButtonWithTicket.SetActive(false);
		gachaChangeButton_R.SetActive(false);
		gachaChangeButton_L.SetActive(false);

		RenewTargetItemHaveN();	// 所持量更新
		UpdateItemHaveNText();

		// ガチャ1、10ボタンの有効化/無効化
		UnityEngine.Debug.Log("gachaList[currentGachaArrayN][gachaId].AsInt: "+gachaList[currentGachaArrayN]["gachaId"].AsInt);
		// Both draw buttons are restored first, because the greyed state left by a previous friend
		// gacha would otherwise carry over.
		gachaButton.GetComponent<Button>().enabled = true;
		gachaButton.GetComponent<Image>().color = Color.white;
		gacha10Button.GetComponent<Button>().enabled = true;
		gacha10Button.GetComponent<Image>().color = Color.white;

		if(gachaList[currentGachaArrayN]["gachaId"].AsInt == CSDEF.ID_GACHA_FRIEND) {//戦友ガチャの場合
			//リセットのあと戦友ガチャの場合は
			UnityEngine.Debug.Log("戦友ガチャ...targetItemHaveN: "+targetItemHaveN);
			// Friend gacha costs 200 points per draw here. Example: 1500 points keeps the single
			// draw (1500 ≥ 200) but greys the 10-draw (1500 < 2000). These limits only set the
			// buttons; the click handlers check 5 and 50 instead.
			int targetItemRequired = 200;
			if(targetItemHaveN < targetItemRequired*1) {
				gachaButton.GetComponent<Button>().enabled = false;
				gachaButton.GetComponent<Image>().color = Color.gray;
			}
			if(targetItemHaveN < targetItemRequired*10) {
				gacha10Button.GetComponent<Button>().enabled = false;
				gacha10Button.GetComponent<Image>().color = Color.gray;
			}
		}

		// ガチャ1(チケット使用)ボタンの有効化/無効化
		gachaButtonWithTicket.SetActive(false);
		// 召喚の書が1つでも持っている場合のみボタンを有効にする
		// 戦友ガチャは不可
		if(gachaList[currentGachaArrayN]["gachaId"].AsInt != CSDEF.ID_GACHA_FRIEND) {
			gachaButtonWithTicket.SetActive(true);
			// Shown for every gacha but the friend gacha, and greyed while no ticket is held.
			if(DataManager.Instance.getUser_Item(CSDEF.ITEM_TICKET).haveN > 0) {
				gachaButtonWithTicket.GetComponent<Button>().enabled = true;
				gachaButtonWithTicket.GetComponent<Image>().color = Color.white;
			} else {
				// ボタンの色を変える
				gachaButtonWithTicket.GetComponent<Button>().enabled = false;
				gachaButtonWithTicket.GetComponent<Image>().color = Color.gray;
			}
		}
		
		yield return StartCoroutine(ShowImage());

		yield return null;
	}

	void Update(){
		// Refreshes the three counters every frame, so changes to holdings made elsewhere show up.
		UpdateItemHaveNText();
	}

	// 所持量を更新する
	private void UpdateItemHaveNText() {
		// Fixed slots: 0 is paid plus free stones, 1 is tickets, 2 is friend points; itemHaveNText
		// needs all three entries.
		for(int i=0;i<3;i++){
			int itemId = 0;
			int haveNowN = 0;
			if(i == 0){
				itemId = CSDEF.ITEM_STONE;
				int freeItemId = CSDEF.ITEM_FREESTONE;
				haveNowN = DataManager.Instance.getUser_Item(itemId).haveN + DataManager.Instance.getUser_Item(freeItemId).haveN;
			}else if(i == 1){
				itemId = CSDEF.ITEM_TICKET;
				haveNowN = DataManager.Instance.getUser_Item(itemId).haveN;
			}
			else if(i == 2){
				itemId = CSDEF.ITEM_FRIENDPT;
				haveNowN = DataManager.Instance.getUser_Item(itemId).haveN;
			}
			itemHaveNText[i].text = haveNowN.ToString();
		}
	}

	// ガチャの画像表示処理
	public IEnumerator ShowImage() {
		List<JSONNode> gachaList = DataManager.Instance.gachaList;

		// バナー画像をAssetBundleから取得して割り当てる
		string bannerImageName = "banner_" + (string)gachaList[currentGachaArrayN]["bannerName"];

		//ガチャ情報ボタンを割りあてる
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_btn_gacha_info", gachaInfoButton.gameObject.GetComponent<Image>()));
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(bannerImageName, gachaBannerImage));
		yield return null;

		if(gachaList[currentGachaArrayN]["gachaId"].AsInt != CSDEF.ID_GACHA_FRIEND) {
			// 石ガチャボタン割りあて
			yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_btn_gacha_stone5", gachaButton.GetComponent<Image>()));
			yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_btn_gacha_stone50", gacha10Button.GetComponent<Image>()));
			yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_btn_gacha_ticket1", gachaButtonWithTicket.GetComponent<Image>()));
			gachaButtonWithTicket.SetActive(true);
		} else {
			// 戦友ガチャボタン割りあて
			yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_btn_gacha_friend1", gachaButton.GetComponent<Image>()));
			yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_btn_gacha_friend10", gacha10Button.GetComponent<Image>()));
			// 戦友ガチャではチケットガチャ使用不可
			gachaButtonWithTicket.SetActive(false);

			// Called only on the friend gacha branch.
			DataManager.Instance.ShowItemAlertObjects();
		}
		
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_gacha", bgImage));
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_titleimage_gacha_"+gachaList[currentGachaArrayN]["gachaId"].AsInt, gachaTitleImage));
		
		//ガチャ切替ボタン画像割りあて
		//gachaId　IDを減らすと戻るガチャ、gachaId　IDを加えるすると次のガチャが出ます
		int gachaId_right = gachaList[currentGachaArrayN]["gachaId"].AsInt - 1;
		if(gachaId_right < 1) {
			gachaId_right = gachaList.Count;
		}
		int gachaId_left = gachaList[currentGachaArrayN]["gachaId"].AsInt + 1;
		if(gachaId_left > gachaList.Count) {
			gachaId_left = 1;
		}

		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_titleimage_gacha_next"+gachaId_left, buttonLeftTitleimage));		//左送信ボタン
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_titleimage_gacha_next"+gachaId_right, buttonRightTitleimage));	//右送信ボタン
		// The info button is hidden for the friend gacha.
		gachaInfoButton.SetActive(true);
		if(gachaList[currentGachaArrayN]["gachaId"].AsInt == CSDEF.ID_GACHA_FRIEND) {
			gachaInfoButton.SetActive(false);
		}

		//ガチャ画像の割り当てが終わってから、ガチャボタンを表示
		gachaButton.SetActive(true);
		gacha10Button.SetActive(true);
		
		//ガチャ切替を表示
		Debug.Log("有効化完了");
		gachaChangeButton_R.SetActive(true);
		gachaChangeButton_L.SetActive(true);

		//BGM再生
		BGMManager.Instance.PlayIntroAndLoop("bgm_gacha", "bgm_gacha");

		// Hides the indicator that Open or OpenAfterPlayBgm turned on.
		DataManager.Instance.ShowNowDownloadingObjects(false);

		// Lets any waiting OnClickGachaChange_co continue.
		isCompleted = true;
		
		yield return null;
	}

	// 外部から、非表示にさせる
	public void Close() {
		gameObject.SetActive(false);
		gachaUiBack.SetActive(false);
	}

	// ガチャでアイテムみた時Item入れておいて、消すための奴
	private void DestroyItem() {
		// Destroys every object in the scene tagged Item.
		GameObject[] userItemClone = GameObject.FindGameObjectsWithTag("Item");
		foreach (var clone in userItemClone) {
			Destroy(clone);
		}
	}

	//ボタンをクリック
	public void OnClickBack() {
		Close();

		//ステージセレクト画面に戻る
		stage.Open();		//ステージセレクト画面
	}

	// 前後のガチャボタンを押したとき
	public void OnClickGachaChange(int gachaArrayNChange){
		StartCoroutine(OnClickGachaChange_co(gachaArrayNChange));
	}

	// 前後のガチャボタンを押したときの処理をコルーチンで管理し、切替え中の誤クリック対策をながくします
	private IEnumerator OnClickGachaChange_co(int gachaArrayNChange){
		List<JSONNode> gachaList = DataManager.Instance.gachaList;
		// Several clicks made during loading each wait here. The first to resume calls Reload,
		// which clears isCompleted again at once, so the others keep waiting and each click is
		// applied after one full display.
		while(!isCompleted) {
			yield return new WaitForEndOfFrame();
		}
		if (gachaList.Count <= 1) {
			currentGachaArrayN = 0;
		} else {
			// Adding Count before the modulo keeps the index non-negative. Example: index 0,
			// change -1, 4 gachas gives (0-1+4)%4 = 3. With one gacha or none, the index is held
			// at 0.
			currentGachaArrayN = (currentGachaArrayN+gachaArrayNChange+gachaList.Count)%gachaList.Count;
		}
		Reload();
	}

	// 石ガチャ1を引くを押したとき
	public void OnClickGacha1Select(){
		RenewTargetItemHaveN();	// 所持量更新
		// At least 5 of the target item is needed (friend points for the friend gacha), else the
		// stone purchase prompt opens; price type 1 is then checked against the real price.
		if(targetItemHaveN >= 5){
			List<JSONNode> gachaList = DataManager.Instance.gachaList;
			int gachaId = gachaList[currentGachaArrayN]["gachaId"].AsInt;
			OnClickGachaSelect_Sub(gachaId, 1);	// 石1つ：1
		} else {
			DataManager.Instance.ShowBuyStoneObjects();
		}
	}

	// チケットガチャ1を引くを押したとき
	public void OnClickGacha1SelectWithTicket() {
		List<JSONNode> gachaList = DataManager.Instance.gachaList;
		int gachaId = gachaList[currentGachaArrayN]["gachaId"].AsInt;
		// Holdings are not checked here; OnClickGachaSelect_Sub compares the ticket count with
		// price type 3.
		OnClickGachaSelect_Sub(gachaId, 3);		//召喚の書１つ：3
	}

	// 石ガチャ10を引くを押したとき
	public void OnClickGacha10Select(){
		RenewTargetItemHaveN();	// 所持量更新
		// Same as the single draw, with 50 as the threshold and price type 2.
		if(targetItemHaveN >= 50){
			List<JSONNode> gachaList = DataManager.Instance.gachaList;
		    int gachaId = gachaList[currentGachaArrayN]["gachaId"].AsInt;
			OnClickGachaSelect_Sub(gachaId, 2);		//石50
		} else {
			DataManager.Instance.ShowBuyStoneObjects();
		}
	}

	/// <summary>
	/// Finds the gacha's price entry by priceTypeId and returns silently if the gacha has no such
	/// entry. Otherwise it compares holdings with the price and then starts or confirms the draw.
	/// </summary>
	public void OnClickGachaSelect_Sub(int gachaId, int priceTypeId){
		JSONNode priceType = getPriceType(DataManager.Instance.getGachaData(gachaId), priceTypeId);
		if(priceType == null) {
			return;
		}
		int priceItemId = priceType["itemId"].AsInt;
		int price = priceType["price"].AsInt;
		int nowItemN = 0;

		Master_Item item = DataManager.Instance.getMaster_Item(priceItemId);
		// A price in either stone type is paid from the pooled paid and free stones.
		if(priceItemId == CSDEF.ITEM_STONE || priceItemId == CSDEF.ITEM_FREESTONE) {
			nowItemN = DataManager.Instance.getUser_Item(CSDEF.ITEM_STONE).haveN + DataManager.Instance.getUser_Item(CSDEF.ITEM_FREESTONE).haveN;
		} else {
			nowItemN = DataManager.Instance.getUser_Item(priceItemId).haveN;
		}

		// アイテム所持個数判定
		if(nowItemN < price){
			ShowNoGachaResult();
			return;
		}

		// With the develop test flag set, the draw starts at once without the select board.
		if( DataManager.Instance.enableDevelopTest )
		{
			// 1. ガチャ演出リザルト画面を表示させない場合を考慮
			OnClickGachaStart(gachaId, priceTypeId);
		}
		else
		{
			// 2. ガチャ演出リザルト画面を表示させる場合
			gachaSelectBoard.Open(gachaId);
			// Old listeners are removed first; otherwise a tap would also start draws for earlier
			// selections.
			gachaConfirmButton.GetComponent<Button>().onClick.RemoveAllListeners();
			gachaConfirmButton.GetComponent<Button>().onClick.AddListener(
				() => OnClickGachaStart(gachaId, priceTypeId)
			);
			// Cleared so an earlier start cannot block this confirm tap.
			loading = 0;
		}
	}

	private void OnClickGachaStart(int gachaId, int priceTypeId){
		// Ignores repeat taps until the server's answer is handled and loading is set back to 0.
		if(loading > 0) return;
		loading++;
		StartCoroutine(gachaStart_co(gachaId, priceTypeId));
	}

	public IEnumerator gachaStart_co(int gachaId, int priceTypeId){
		JSONNode priceType = getPriceType(DataManager.Instance.getGachaData(gachaId), priceTypeId);
		if(priceType == null) {
			ShowNoGachaResult();
			yield break;
		}

		// Every slot is reset to 0 and "none", so slots past this draw stay empty;
		// GachaResultManager counts the non-zero ids to get the number of draws.
		for(int i = 0; i < DataManager.Instance.gachaResultId.Length; i++) {
			DataManager.Instance.gachaResultId[i] = 0;
			DataManager.Instance.gachaResultType[i] = "none";
		}

		yield return DataManager.Instance.GetGachaResult(gachaId, priceTypeId);
		JSONNode gachaResult = DataManager.Instance.gachaResult;
		
		// A null result ends silently after clearing loading; a false "result" shows the server's
		// error message.
		if( gachaResult == null ) { loading = 0; yield break; }
		if( !gachaResult["result"].AsBool ) { loading = 0; ShowNoGachaResult(DataManager.Instance.gachaErrorMessage); yield break; }
		
		List<JSONNode> resultDatas = new List<JSONNode>();
		// The number of drawCards must not exceed the length of the result arrays, because they
		// are written by the same index.
		foreach (JSONNode drawData in gachaResult["drawCards"].Childs) {
			resultDatas.Add(drawData);
		}

		for(int i = 0; i < resultDatas.Count; i++) {
			DataManager.Instance.gachaResultId[i] = resultDatas[i]["id"].AsInt;

			string type = string.Empty;
			// Type 1 maps to "card", 2 to "item", and any other value to "none".
			switch(resultDatas[i]["type"].AsInt) {
				case 1:		//カード
					type = "card";
					break;
				case 2:		//アイテム
					type = "item";
					break;
				default:	//タイプが分からないもの
					type = "none";
					break;
			}
			DataManager.Instance.gachaResultType[i] = type;
		}

		loading = 0;
		gachaCutinManager.Open();

		// The board's Close restarts OpenAfterPlayBgm here, so the selection screen is rebuilt
		// behind the cut-in.
		gachaSelectBoard.Close();
		gachaUiBack.SetActive(false);

		yield return null;
	}

	/// <summary>
	/// The default text covers too few items; failed draws pass the server's message instead.
	/// </summary>
	private void ShowNoGachaResult(string message = "所持数が足りないため、召喚できません"){
		// ガチャの抽選結果が無かった場合のメッセージ
		PopupWindowManager popup = PopupWindowManager.CreateWindow();
		popup.AddMessage(message);
		popup.Show();
	}

	// price_typesから入力されたものと同じidのものを探し出す
	private JSONNode getPriceType(JSONNode gacha, int priceTypeId){
		// The first entry with a matching id wins; null when none match.
		foreach (JSONNode priceType in gacha["priceTypes"].Childs) {
			if (priceType["priceTypeId"].AsInt == priceTypeId) {
				return priceType;
			}
		}
		return null;
	}
	// 選択中ガチャのURLから、対応したURLに飛ぶ
	public void OnClickOpenUrl(){
		List<JSONNode> gachaList = DataManager.Instance.gachaList;
		// The page address is built from the current gachaId and opened in the web view found in
		// Awake.
		string url = "http://blog.gamestudio.example/webview_housamo/gacha"+gachaList[currentGachaArrayN]["gachaId"].AsInt+"/";
		
		myWebViewManager.ClickOnWebOpen(url);
	}
}
