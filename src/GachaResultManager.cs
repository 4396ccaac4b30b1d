/*
 * Shows the results of one gacha draw as a grid of icons. Open counts the non-zero ids in
 * DataManager.gachaResultId as the number of draws. ShowGachaResult creates one icon per draw in a
 * five-column grid and sets its frame, weapon, element and NEW or level-up markers from master
 * data, recording an image name for each slot. ShowGachaResultIcon then loads those images plus
 * the background and title from bundles and sets isCompleted. Close waits for that flag, destroys
 * the icons and opens the greeting screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class GachaResultManager : MonoBehaviour {
	public GachaGreetingManager gachaGreetingManager;
	public GameObject iconButtonPrefab;
	public Image gachaResultTitleImage;
	public Image touchScreenImage;
	public Image bgImage;

	public GameObject gachaEffect;
	public GameObject cardObject;

	/// <summary>
	/// Twelve slots, so a draw can show at most twelve icons.
	/// </summary>
	private GameObject[] clone = new GameObject[12];
	private string[] imageName = new string[12];
	/// <summary>
	/// The loops use indices 0..gachaTimes-1, which relies on the non-zero ids coming first;
	/// gachaStart_co fills them from index 0.
	/// </summary>
	private int gachaTimes;

	// 結果アイコンの表示が終わるまで、
	// 閉じられないようにするため。
	private bool isCompleted;

	//「カードガチャ」に用編集　2017/05/13
	public void OnClickClose(){
		Close();
	}

	// 「カードガチャ表示中」 に用編集　2017/05/14
	public void Open(){
		DataManager.Instance.ShowNowDownloadingObjects(true);
		gameObject.SetActive(true);
		isCompleted = false;

		gachaTimes = 0;
		for(int i = 0; i < DataManager.Instance.gachaResultId.Length; i++) {
			if(DataManager.Instance.gachaResultId[i] != 0) {
				gachaTimes++;
			}
		}
		Debug.Log("gachaTimes: "+gachaTimes);
		StartCoroutine(ShowGachaResult());
	}

	//　ガチャして出てきたカードをアイコンで並べて表示します
	private IEnumerator ShowGachaResult() {
		for( int i=0; i<gachaTimes; ++i )
		{

			// 横5件で表示します
			int iconColumnN = 5;
			
			// アイコン表示座標　X軸とY軸を計算しています
			int cloneX = 0;
			int cloneY = 0;
			// Five columns 180 apart and rows 200 apart. Example: i = 7 lands in column 2, row 1,
			// giving x = -350+360 = 10 and y = 100-200 = -100.
			cloneX = -350 + ( ( i % iconColumnN ) * 180 );
			cloneY = 100 - ( ( i / iconColumnN ) * 200 );
			Debug.Log("ガチャ生成 i = "+i);

			// アイコンを規定の位置に生成
			clone[ i ] = Instantiate ( iconButtonPrefab, new Vector3 (cloneX, cloneY, 0), Quaternion.identity);
			// With false, the instantiated coordinates become local positions inside cardObject.
			clone[ i ].transform.SetParent ( cardObject.transform, false);

			// アイテムだった場合
			string gachaResultType = DataManager.Instance.gachaResultType[i];
			if(gachaResultType == "item") {
				int gachaResultItemId = DataManager.Instance.gachaResultId[i];

				//AssetBundle用の画像名
				imageName[i] = "icon_item_" + DataManager.Instance.getMaster_Item(gachaResultItemId).filename;

				int starN = 0;
				for( int j=0; j<DataManager.Instance.getMaster_Item(gachaResultItemId).rarity; ++j )
				{
					starN++;
				}
				Debug.Log("i: "+i+", gachaResultItemId: "+gachaResultItemId+", DataManager.Instance.getMaster_Item(gachaResultItemId).rarity: "+DataManager.Instance.getMaster_Item(gachaResultItemId).rarity);

				// WakuImage属性値
				clone[ i ].transform.FindChild ( "WakuImage" ).GetComponent<Image> ().sprite = Resources.Load ( "LargeIcons/largeicon_waku_rarity" +DataManager.Instance.getMaster_Item(gachaResultItemId).rarity, typeof ( Sprite ) ) as Sprite;	//レアリティ
				
				//射撃,療養,補助　属性非表示
				clone[ i ].transform.FindChild ( "WeaponImage" ).gameObject.SetActive(false);
				//水属性,火属性,風属性,雷属性　属性非表示
				clone[ i ].transform.FindChild ( "ElementImage" ).gameObject.SetActive(false);
			}
			else if(gachaResultType == "card") {
				int gachaResultCardId = DataManager.Instance.gachaResultId[i];
				User_Card userCard = DataManager.Instance.getUser_Card(gachaResultCardId);
				Master_Card masterCard = DataManager.Instance.getMaster_Card(userCard.cardId);

				//AssetBundle用の画像名
				imageName[i] = "icon_" + DataManager.Instance.getMaster_Card(gachaResultCardId).filename;

				int starN = 0;
				for( int j=0; j<DataManager.Instance.getMaster_Card(gachaResultCardId).rarity; ++j )
				{
					starN++;//取得したデータの分だけ、表示するためのstarNにデータを入れています
				}

				// NEWフラグ
				Master_Card master_Card = DataManager.Instance.getMaster_Card(gachaResultCardId);
				int wlvUpN = DataManager.Instance.getWeaponLvIncreaseByRarity(master_Card.rarity);
				int firstOrderN = DataManager.Instance.get1stOrderNInGachaResult(master_Card.cardId);

				int sameCardN = DataManager.Instance.getSameCardNInGachaResults(DataManager.Instance.gachaResultId[i]);	// 同一カードが何枚あったかを取得しています。
				

				Debug.Log("i: "+i+", gachaResultCardId: "+gachaResultCardId+", sameCardN: "+sameCardN+", wlvUpN: "+wlvUpN);
				
				// 新しいカードの場合はNEW表示、それ以外は武器熟練度アップ表示
				if( DataManager.Instance.getUser_Card(gachaResultCardId).weaponLv == (sameCardN - 1) * wlvUpN + 1 && i == firstOrderN )
				{
					clone[ i ].transform.FindChild ( "Text" ).gameObject.SetActive(false);
					clone[ i ].transform.FindChild ( "NewImage" ).gameObject.SetActive(true);
				}
				else
				{
					clone[ i ].transform.FindChild ( "NewImage" ).gameObject.SetActive(false);
					clone[ i ].transform.FindChild ( "WLvUpImage" ).gameObject.SetActive(true);
					// The level-up sprite is picked by the level gain for the rarity.
					clone[ i ].transform.FindChild ( "WLvUpImage" ).GetComponent<Image> ().sprite = Resources.Load ( "Gacha/sprite_titleImage_wLvUp" +wlvUpN, typeof ( Sprite ) ) as Sprite;
			
				}

				//射撃,療養,補助　属性表示
				clone[ i ].transform. FindChild ( "WeaponImage" ).gameObject.SetActive(true);
				//水属性,火属性,風属性,雷属性　属性表示
				clone[ i ].transform.FindChild ( "ElementImage" ).gameObject.SetActive(true);
				// ガチャのカード要素
				int weaponId = DataManager.Instance.getMaster_Card(gachaResultCardId).weaponId;
				string weaponIconImageName = DataManager.Instance.getMaster_Weapon(weaponId).filename;
				clone[ i ].transform.FindChild ( "WeaponImage" ).GetComponent<Image> ().sprite = Resources.Load ( "Icons/Weapon/icon_weapon_" + weaponIconImageName, typeof ( Sprite ) ) as Sprite;
				
				int elementId = DataManager.Instance.getMaster_Card(gachaResultCardId).elementId;
				string elementIconImageName = DataManager.Instance.getMaster_Element(elementId).filename;
				clone[ i ].transform.FindChild ( "ElementImage" ).GetComponent<Image> ().sprite = Resources.Load ( "Icons/Element/icon_element_" + elementIconImageName, typeof ( Sprite ) ) as Sprite;
				
				clone[ i ].transform.FindChild ( "WakuImage" ).GetComponent<Image> ().sprite = Resources.Load ( "LargeIcons/largeicon_waku_rarity" + DataManager.Instance.getMaster_Card(gachaResultCardId).rarity, typeof ( Sprite ) ) as Sprite;	//レアリティ

				// レアリティ3未満は別画像を使う
				if(masterCard.rarity < 3 && !imageName[i].Contains("icon_none")) {
					imageName[i] = imageName[i] + "b";
				}
			}

			Debug.Log("imageName[i] = "+imageName[i]);
		}
		yield return StartCoroutine(ShowGachaResultIcon());
		
		yield return null;
	}

	private IEnumerator ShowGachaResultIcon() {
		for( int i=0; i<gachaTimes; ++i )
		{
			// 画像をAssetBundleから取得して割り当てる
			yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(imageName[i], clone[i].transform.FindChild("IconImage").GetComponent<Image>()));
		}
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_gacha", bgImage));
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_titleImage_gachaResult", gachaResultTitleImage));
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_image_touchScreen", touchScreenImage));
		
		// Hides the indicator turned on in Open.
		DataManager.Instance.ShowNowDownloadingObjects(false);

		isCompleted = true;
		yield return null;
	}

	// 結果画面を閉じる 「カードガチャ表示を閉じる」 に用編集　2017/05/14
	public void Close(){
		// 表示が終了するまで消さない。
		StartCoroutine(Close_co());
	}

	public IEnumerator Close_co(){
		// Close waits here until every image has loaded, so icons are not destroyed mid-load.
		while(!isCompleted) {
			yield return new WaitForEndOfFrame();
		}

		// Destroys every object in the scene tagged IconButton.
		GameObject[] iconButtonClone = GameObject.FindGameObjectsWithTag("IconButton");
		foreach (var clone in iconButtonClone) {
			Destroy(clone);
		}

		gameObject.SetActive(false);

		gachaGreetingManager.Open();
	}
}
