/*
 * Drives the home stage-select map. On start it removes leftover region buttons, then either opens
 * the options screen or opens the map. Opening shows the menu, player info and cloud objects, then
 * a coroutine sends the saved receipt list and fetches my-page info before building a button for
 * each unlocked region on the scrolling map. The download indicator turned on in Open is turned
 * off only after all images are loaded. Each navigation handler calls Close first and then opens
 * its target screen.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class StageSelectManager : MonoBehaviour {

	public GameObject regionButtonPrefab;
	
	//管理下のスクリプト群
	public TitleManager title;
	public GameObject couldsAndBirdsObject;
	public TeamTopManager teamTopManager;
	public GachaManager gachaManager;
	public ShopManager shopManager;
	public FriendManager friendManager;
	public OptionManager optionManager;
	public MessageBoxManager messageBoxManager;
	public HomeHelpManager homeHelpManager;
	public QuestSupportManager questSupportManager;
	public QuestListManager questListManager;
	public QuestManager questManager;
	public PlayerInfoManager playerInfoManager;
	public MenuManager menuManager;
	public CameraAnimation3D cameraAnimation3D;
	
	//画像群
	public Image mapImage;

	// Use this for initialization
	void Start () {
		gameObject.SetActive(true);

		DestroyRegion();

		BGMManager.Instance.PlayIntroAndLoop("bgm_home_intro", "bgm_home");

		// When the select mode contains "QuestMemory", the map is never built; OnClickOption
		// closes this screen and opens options instead.
		if(DataManager.Instance.currentSelectMode.Contains("QuestMemory")) {
			Debug.Log("get_scenarioMemoryFlag...True!");
			OnClickOption();
		} else {
			Open();
		}
	}

	/**
	 *   ステージ選択画面を開く
	 */
	public void Open () {
		Resources.UnloadUnusedAssets();

		//ダウンロード中オブジェクト表示
		DataManager.Instance.ShowNowDownloadingObjects(true, string.Empty);

		//ゲームオブジェクト表示
		
		gameObject.SetActive(true);
		menuManager.gameObject.SetActive(true);
		playerInfoManager.gameObject.SetActive(true);
		couldsAndBirdsObject.SetActive(true);

		DataManager.Instance.battlePhase = 1;

		BGMManager.Instance.PlayIntroAndLoop("bgm_home_intro", "bgm_home");
		StartCoroutine(OpenCoroutine());
	}

	public IEnumerator OpenCoroutine() {
		// Each call runs to completion before the next starts, and the player info and menu panels
		// open only after both.
		yield return StartCoroutine(DataManager.Instance.apiPurchase(DataManager.Instance.getSavedReceiptList()));
		yield return StartCoroutine(DataManager.Instance.GetMypageInfo());
		playerInfoManager.Open();
		menuManager.Open();
		questListManager.Close();
		StartCoroutine(ShowImage());
	}

	private IEnumerator ShowImage() {
		// Buttons from an earlier Open are destroyed first, so opening again does not add a second set.
		DestroyRegion();
		GameObject scrollRect = gameObject.transform.FindChild("Canvas-StageSelect-Back/MapMaskImage/MapScrollRect").gameObject;
		List<Master_Region> regionList = DataManager.Instance.getMaster_RegionList();
		// Lets the "Next" marker go on only the first unlocked region, in master-list order, that
		// has an open main quest.
		bool isShownNext = false;
		foreach (Master_Region region in regionList) {
			// Region id 0 gets no button; every other region needs its quest cleared, unless
			// develop-test mode is on.
			if (region.regionId != 0) {
				if (DataManager.Instance.GetQuestClearFlag (region.questId) || DataManager.Instance.enableDevelopTest) {
	                GameObject regionButtonClone = Instantiate(regionButtonPrefab, new Vector3(region.x, region.y, 0.0f), Quaternion.identity);
					// Passing false keeps the local position equal to region.x and region.y, so
					// those act as coordinates inside the scroll content.
					regionButtonClone.transform.SetParent(scrollRect.transform, false);
					regionButtonClone.GetComponent<RegionButtonManager>().myRegionId = region.regionId;
					if(!isShownNext) {
						List<Master_QuestInfo> questInfoList = DataManager.Instance.getMaster_QuestInfoByRegionId(region.regionId);
						foreach (Master_QuestInfo questInfo in questInfoList) {
							if(questInfo.isOpen) {
								Master_Quest quest = DataManager.Instance.getMaster_Quest(questInfo.questId);
								if(quest.questType == CSDEF.QUESTTYPE_MAIN) {
									regionButtonClone.transform.FindChild("NextImage").gameObject.SetActive(true);
									isShownNext = true;
								}
							}
						}
					}
					// Buttons are usable when tutorialProgress is below 2, exactly 4, or 7 and
					// above; at 2, 3, 5 or 6 they are disabled and grey.
					if(DataManager.Instance.tutorialProgress >= 7 || DataManager.Instance.tutorialProgress == 4 || DataManager.Instance.tutorialProgress < 2) {
						regionButtonClone.GetComponent<Button>().enabled = true;
						regionButtonClone.GetComponent<Image>().color		= Color.white;
					} else {
						regionButtonClone.GetComponent<Button>().enabled = false;
						regionButtonClone.GetComponent<Image>().color		= Color.gray;
					}
				
					// Sprites load one at a time, so each region waits for the previous one's
					// image.
					yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_region_" + region.filename, regionButtonClone.GetComponent <Image>()));
				}
			}
		}
		
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_map_23ku", mapImage));
		yield return StartCoroutine(playerInfoManager.ShowImage());
		
		//ダウンロード中オブジェクト非表示
		DataManager.Instance.ShowNowDownloadingObjects(false, string.Empty);

		// Runs only after every region, map and player image has loaded.
		homeHelpManager.Open("stageSelect");
	}


	public void OnClickRegionButton(int regionId) {
		questListManager.Open(regionId);
		// This object stays active; only the menu, player info and clouds are hidden while the
		// quest list is shown.
		menuManager.gameObject.SetActive(false);
		playerInfoManager.gameObject.SetActive(false);
		couldsAndBirdsObject.SetActive(false);
	}
	
	/// <summary>
	/// Region buttons are not destroyed here; they stay until the next ShowImage or Start removes
	/// them.
	/// </summary>
	public void Close() {
		playerInfoManager.Close();
		menuManager.Close();
		this.gameObject.SetActive(false);
	}

	public void OnClickBack() {
		Close();
		title.Open();
	}

	public void OnClickTeamTop() {
		Close();
		teamTopManager.Open();
	}

	public void OnClickGacha() {
		Close();
		gachaManager.Open();
	}

	public void OnClickShop() {
		Close();
		shopManager.Open();
	}

	public void OnClickFriend() {
		Close();
		friendManager.Open();
	}

	public void OnClickOption() {
		Close();
		optionManager.Open();
	}

	public void OnClickMessageBox() {
		Close();
		messageBoxManager.Open();
	}

	private void DestroyRegion() {
		// Matches objects tagged "Region" across the whole scene, not just under this screen, and
		// only active ones; Destroy takes effect at the end of the frame.
		GameObject[] destLists=GameObject.FindGameObjectsWithTag("Region");
		foreach (GameObject destObject in destLists) {
			Destroy(destObject);
		}
	}

	public void OnClickBattle() {
		float cameraAnimationTime = 2.0f;
		// The camera animation takes 2 seconds, so OpenBattle runs 2.1 seconds later; it is looked
		// up by name, so renaming it breaks this call.
		Invoke("OpenBattle", cameraAnimationTime+0.1f);
	}

	// カメラ演出のあと、クエスト準備画面の開始ボタンと同じく出撃する
	void OpenBattle() {
		questManager.OnClickQuestStart();
	}
}
