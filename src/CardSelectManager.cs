/*
 * Builds a card picker screen that lists the player's owned cards as icon buttons under
 * scrollRect, then passes the tapped card to the next screen chosen by
 * DataManager.Instance.currentSelectMode. Open gathers the owned card ids, drops hidden elements
 * and cards already placed in the team, sorts what is left, creates one icon per card, and starts
 * ShowImage. ShowImage loads the icon sprites from the asset bundle and sets isCompleted. The back
 * button and card clicks go through coroutines that wait for isCompleted before closing the
 * screen. Changing the filter, the sort type or the sort order rebuilds the list by calling Close
 * and then Open.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class CardSelectManager : MonoBehaviour
{
		/// <summary>
		/// Receives the background sprite at the end of ShowImage.
		/// </summary>
		public UnityEngine.UI.Image bgImage;
		public UnityEngine.UI.Text noteText;
		/// <summary>
		/// Shows how many owned cards there are, counted before the element filter is applied.
		/// </summary>
		public UnityEngine.UI.Text totalCardNumberText;

		public TeamManager teamManager;
		public TeamTopManager teamTopManager;
		public LimitBreakManager limitBreakManager;
		public CardManager cardManager;
		public CardPowerUpManager cardPowerUpManager;
		public HomeHelpManager homeHelpManager;

		/// <summary>
		/// Team slot index being edited. When it is 0, Open offers no remove icon. It also indexes
		/// currentTeam.cardId in the duplicate-character check and is passed to setCard plus one.
		/// </summary>
		public int selectTeamMemberN = 0;
		/// <summary>
		/// Set to the chosen card during team member selection and reset to 0 by OnClickBack. In
		/// this class it is otherwise only logged.
		/// </summary>
		public int selectTeamCardN = 0;

		public GameObject iconPrefab;
		public GameObject scrollRect;

		/// <summary>
		/// False from the start of ShowImage until the background has loaded and help has opened.
		/// AfterLoadClick and ChangeTeamMember wait on it so a click can't close the screen during
		/// loading.
		/// </summary>
		private bool isCompleted = false;

		/// <summary>
		/// Icons built by Open. resetImageObject destroys them and clears this list.
		/// </summary>
		private List <ImageGameObject>imageObjects = new List<ImageGameObject>();

		// 所持しているカードの中から定いした要素のものを表示するかどうかを決める
		public bool[] isFilteredElement = new bool[6];
		/// <summary>
		/// Filter panel. Closing it through OnClickCloseFilter is what rebuilds the list with the
		/// new flags.
		/// </summary>
		public GameObject setFilterObject;
		/// <summary>
		/// Indexed like isFilteredElement, so button n toggles element id n. Owned cards' element
		/// ids must lie in 0..5 for the lookup in Open.
		/// </summary>
		public Button[] setFilterButton = new Button[6];
		public UnityEngine.UI.Text sortTypeText;
		public UnityEngine.UI.Button sortOrderButton;
		// sortがascか否か
		public bool isAscendingSort = true;

		/// <summary>
		/// Pairs a bundle sprite name with the icon instance whose IconImage should receive that
		/// sprite.
		/// </summary>
		public class ImageGameObject
		{
				public string imageName = string.Empty;
				public GameObject gameObject;
				public ImageGameObject (string imageName, GameObject gameObject)
				{
						this.imageName = imageName;
						this.gameObject = gameObject;
				}
		}

	//
	// CardSelect画面を開始する
	//
		public void Open (int teamMemberN)
		{
				// Read on every Open so the label follows DataManager's sort type after
				// OnClickChangeSortType.
				sortTypeText.text = DataManager.Instance.GetSortTypeName();
		
				selectTeamMemberN = teamMemberN;
				// Activation has to come before the StartCoroutine at the end of Open, because
				// Unity can't start a coroutine on an inactive GameObject. Every Close-then-Open
				// rebuild relies on this order.
				this.gameObject.SetActive (true);
				resetImageObject ();
				int[] cardSerialArray = DataManager.Instance.getUser_Card_Keys ();
		
				if (selectTeamMemberN != 0) {
						// カード選択でないときはresetボタンを表示	

						if (DataManager.Instance.currentSelectMode.Contains ("TeamMemberSelect") || DataManager.Instance.currentSelectMode.Contains ("BeforeQuest")) {
								// The remove icon calls OnClickCard(0), so ChangeTeamMember writes
								// 0 into the edited slot and recalcUserTeamMember packs the team
								// around the gap.
								GameObject removebtn = GameObject.Instantiate (iconPrefab);
								string removeImgName = "icon_remove";
								removebtn.transform.SetParent (scrollRect.transform, false);
								removebtn.GetComponent<Button> ().onClick.AddListener (() => {
										this.OnClickCard (0);
								});
				
								removebtn.GetComponent<Image> ().enabled = false;
								removebtn.transform.FindChild ("BackImage").gameObject.SetActive (false);

								removebtn.transform.FindChild ("WeaponImage").gameObject.SetActive (false);
								removebtn.transform.FindChild ("ElementImage").gameObject.SetActive (false);
								removebtn.transform.FindChild ("WakuImage").gameObject.SetActive (false);
								// This frame sprite is shown only until ShowImage loads
								// icon_remove from the bundle into the same IconImage.
								removebtn.transform.FindChild ("IconImage").GetComponent<Image> ().sprite = Resources.Load ("LargeIcons/largeicon_waku_rarity0", typeof(Sprite)) as Sprite;

								imageObjects.Add (new ImageGameObject (removeImgName, removebtn));
						}
				}

				List<int> sortedList = new List<int>();

				int totalCardNumber = 0;

				for (int cs_idx = 0; cs_idx < cardSerialArray.Length; cs_idx++) {
						Master_Card master_card = DataManager.Instance.getMaster_Card (cardSerialArray [cs_idx]);				
						User_Card card = DataManager.Instance.getUser_Card (cardSerialArray [cs_idx]);				
		
						if (card.have <= 0) {
								continue;
						}

						// Counted before the element filter, so the total still includes hidden
						// cards.
						totalCardNumber ++;

						// 表示しないelementならスキップ
						if(isFilteredElement[DataManager.Instance.getMaster_Card(card.cardId).elementId] == true){
								continue;
						}

						int cardId = card.cardId;
						bool isNotSelected = true;

						// During team editing a card is left out when any of the six slots already
						// holds it. When a slot is being edited, it is also left out when another
						// slot holds the same character, unless the edited slot already holds that
						// character or the matching slot is the support slot. supportPosition is
						// 1-based, hence the minus one.
						for (int i = 0; i < 6; i ++) {
								int tmpCardId = DataManager.Instance.getCurrentUser_Team ().cardId [i];
								int tmpCharaId = DataManager.Instance.getMaster_Card (tmpCardId).charaId;
								User_Team currentTeam = DataManager.Instance.getCurrentUser_Team ();

								if (tmpCardId == cardId) {
										isNotSelected = false;
										break;
								}

								if (teamMemberN > 0) {

										if (tmpCharaId == card.charaId) {
												if (DataManager.Instance.getMaster_Card (currentTeam.cardId [teamMemberN]).charaId != card.charaId) {
														if ((currentTeam.supportPosition - 1) != i) {
																isNotSelected = false;
																break;
														}
												}
										}
								}
						}

						// Outside team member and pre-quest selection the exclusion is ignored,
						// and every owned card that passes the filter is listed.
						if (isNotSelected || (!DataManager.Instance.currentSelectMode.Contains ("TeamMemberSelect") && !DataManager.Instance.currentSelectMode.Contains ("BeforeQuest"))) {

								sortedList.Add(card.cardId);

						}
			
				}

				totalCardNumberText.text = totalCardNumber + "枚";

				if (DataManager.Instance.currentSelectMode.Contains ("TeamMemberSelect")) {
						noteText.text = "チームに編成するカードを\n選択して下さい";
				} else if (DataManager.Instance.currentSelectMode.Contains ("CardLvUpSelect")) {
						noteText.text = "強化対象カードを\n選択して下さい";
				} else if (DataManager.Instance.currentSelectMode.Contains ("CardSkillUpSelect")) {
						noteText.text = "スキル強化対象カードを\n選択して下さい";
				} else if (DataManager.Instance.currentSelectMode.Contains ("LimitBreakSelect")) {
						noteText.text = "限界突破対象カードを\n選択して下さい";
				} else {
						noteText.text = "カードを選択して下さい";
				}




				// Keys are tried in the fixed order ID, LV, rarity, element, weapon. Each key is
				// used only when the sort type name contains its label and the two cards differ on
				// it. isAscendingSort flips these keys, but the final cardSerialId tiebreak is
				// always ascending. Example: with an ascending LV sort, levels 10 and 5 return 5,
				// so the level 10 card goes after the level 5 card.
				sortedList.Sort ((a, b) => {
						
						Master_Card a_card = DataManager.Instance.getMaster_Card(a);
						Master_Card b_card = DataManager.Instance.getMaster_Card(b);
						User_Card a_user_card = DataManager.Instance.getUser_Card(a);
						User_Card b_user_card = DataManager.Instance.getUser_Card(b);

						// 絶対あり得ないが，cardがnullの場合は，cardIdが若いものが優先になる
						if(a_card == null && b_card == null){
								// Cards without master data sort after all others, and two such
								// cards compare by id in the chosen order.
								if (isAscendingSort)
								return a - b;
								else
								return b - a;

						} else if(a_card == null){

							return 1;
					
						} else if(b_card == null){

							return -1;

						}

						// 場合わけ
						if(DataManager.Instance.GetSortTypeName().Contains("ＩＤ")){
							if (a_card.charaId != b_card.charaId){
									if (isAscendingSort)
									return a_card.charaId - b_card.charaId;
									else
									return b_card.charaId - a_card.charaId;
							}
						}

						if(DataManager.Instance.GetSortTypeName().Contains("ＬＶ")){
							if (a_user_card.lv != b_user_card.lv){
									if (isAscendingSort)
									return a_user_card.lv - b_user_card.lv;
									else
									return b_user_card.lv - a_user_card.lv;
							}
						}

						if(DataManager.Instance.GetSortTypeName().Contains("レア")){
							if (a_card.rarity != b_card.rarity){
									if (isAscendingSort)
										return a_card.rarity - b_card.rarity;
									else
										return b_card.rarity - a_card.rarity;
							}
						}

						if(DataManager.Instance.GetSortTypeName().Contains("属性")){
							if (a_card.elementId != b_card.elementId){
								if (isAscendingSort)
									return a_card.elementId - b_card.elementId;
								else
									return b_card.elementId - a_card.elementId;
							}
						}

						if(DataManager.Instance.GetSortTypeName().Contains("武器")){
							if (a_card.weaponId != b_card.weaponId){
									if (isAscendingSort)
										return a_card.weaponId - b_card.weaponId;
									else
										return b_card.weaponId - a_card.weaponId;
							}

						}

						return a_card.cardSerialId - b_card.cardSerialId;

				}	);

				foreach (int cardId in sortedList)
				{
						User_Card card = DataManager.Instance.getUser_Card(cardId);
						Master_Card cs_card = DataManager.Instance.getMaster_Card(card.cardId);
			
						GameObject b = GameObject.Instantiate(iconPrefab);
						b.transform.SetParent(scrollRect.transform, false);
						string imgName = "icon_"+cs_card.filename;

						// Rarity below 3 appends "b", so rarity 2 gives icon_<filename>b. Names
						// containing icon_none are left as they are.
						if(cs_card.rarity < 3 && !imgName.Contains("icon_none")){
								imgName += "b"; // R以下の場合はbを付ける
						}
						b.transform.FindChild("WeaponImage").gameObject.SetActive(true);
						b.transform.FindChild("ElementImage").gameObject.SetActive(true);

						string weaponFileNameIdx = DataManager.Instance.getMaster_Weapon(DataManager.Instance.getMaster_Card(cardId).weaponId).filename;

						// Weapon, element and frame sprites load synchronously from Resources
						// here, while the main icon comes later from the bundle in ShowImage.
						b.transform.FindChild("WeaponImage").GetComponent<Image>().sprite = Resources.Load("Icons/Weapon/icon_weapon_"+weaponFileNameIdx, typeof(Sprite)) as Sprite;

						string elementFileNameIdx = DataManager.Instance.getMaster_Element(DataManager.Instance.getMaster_Card(cardId).elementId).filename;

						b.transform.FindChild("ElementImage").GetComponent<Image>().sprite = Resources.Load("Icons/Element/icon_element_"+elementFileNameIdx, typeof(Sprite)) as Sprite;

						b.transform.FindChild("WakuImage").GetComponent<Image>().sprite = Resources.Load("LargeIcons/largeicon_waku_rarity"+DataManager.Instance.getMaster_Card(cardId).rarity, typeof(Sprite)) as Sprite;

						// Declared inside the loop, so each listener captures its own card id
						// rather than the last one.
						int tmp = DataManager.Instance.getUser_Card(cardId).cardId;
	
						// While tutorialProgress is 3, the CSDEF.PLAYER_CARD1_ID icon gets no
						// listener, so tapping it does nothing.
						if(DataManager.Instance.tutorialProgress != 3 || tmp != CSDEF.PLAYER_CARD1_ID){
								b.GetComponent<Button>().onClick.AddListener(()=>{
										this.OnClickCard(tmp);
								});
						}
			
						imageObjects.Add(new ImageGameObject(imgName,b));

				}

				StartCoroutine(ShowImage());

		}

		/// <summary>
		/// Icon loads are started without being awaited; only the background load is awaited. Some
		/// icons may therefore still be arriving after isCompleted turns true.
		/// </summary>
		private IEnumerator ShowImage(){
				
				isCompleted = false;

				foreach(ImageGameObject obj in imageObjects){

						if(obj == null){
							 continue;
						}
						
						// Unity's null check is also true for an icon that has been destroyed, so
						// such entries are skipped.
						if(obj.gameObject == null){
							continue;
						}

						StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(obj.imageName, obj.gameObject.transform.FindChild("IconImage").GetComponent<Image>()));

				}
				yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_system", bgImage));		

				homeHelpManager.Open ("cardSelect");	

				isCompleted = true;

				yield return null;
		}

	//
	// CardSelectで使用したすべてのイメージボタンを破棄する
	//
		public void DestroyAllButtons ()
		{
				// Searches all active objects in the scene by tag, not just those under
				// scrollRect, so any active object tagged Item or IconButton is destroyed.
				GameObject[] itemGameObjects = GameObject.FindGameObjectsWithTag ("Item");

				foreach (GameObject item in itemGameObjects) {
						GameObject.Destroy (item);
				}
		
				GameObject[] iconGameObjects = GameObject.FindGameObjectsWithTag ("IconButton");
		
				foreach (GameObject item in iconGameObjects) {
						GameObject.Destroy (item);
				}
		}

	//
	// CardSelect画面を閉じる
	//
		public void Close ()
		{
				resetImageObject ();
				DestroyAllButtons ();
				// Deactivating also stops coroutines running on this component at their next
				// yield.
				this.gameObject.SetActive (false);
		}

	//
	// 戻るボタンのイベントレシーバ
	//
		public void OnClickBack ()
		{
				selectTeamCardN = 0;
        
				StartCoroutine ("AfterLoadClick");
		}
    
	//
	// 戻るボタンからの処理
	//
		private IEnumerator AfterLoadClick ()
		{
				// Polls once per frame until ShowImage has finished.
				while (!isCompleted) {
						yield return new WaitForEndOfFrame ();
				}
		
				Debug.Log ("selectTeamCardN = " + selectTeamCardN);

				// Close deactivates this object, but the screen switch below still runs because
				// code before the next yield executes at once.
				Close ();
        
				if (DataManager.Instance.currentSelectMode.Contains ("BeforeQuest")) {
						teamManager.Open ();
				} else if (DataManager.Instance.currentSelectMode.Contains ("TeamMemberSelect")) {
						teamManager.Open ();
				} else {
						teamTopManager.Open ();
				}
        
				yield return null;
		}

	//
	// カードが選択されたときのイベントレシーバ
	//
		public void OnClickCard (int cardId)
		{
				StartCoroutine (ChangeTeamMember (cardId));
		}
    
		private IEnumerator ChangeTeamMember (int cardId)
		{
				while (!isCompleted) {
						yield return new WaitForEndOfFrame ();
				}
				
				// Skipped only when both the card id and the slot are 0. The remove icon exists
				// only for a nonzero slot, so its click enters this branch.
				if (cardId != 0 || selectTeamMemberN != 0) {
						
						// 編成画面でのメンバー選択	
						if (DataManager.Instance.currentSelectMode.Contains ("TeamMemberSelect")) {
								selectTeamCardN = cardId;
								
								User_Team currentTeam = DataManager.Instance.getCurrentUser_Team ();
								// setCard receives the slot index plus one; packing then removes
								// any gap that was left.
								currentTeam.setCard (selectTeamMemberN + 1, cardId);
								
								// カード配列を確認し間を空けず順に格納しなおす
								recalcUserTeamMember (currentTeam);
								
								Close ();
								teamManager.Open ();
								yield return null;
								// Ends here so the power-up and card-detail checks below don't run
								// for team edits.
								yield break;
						}
				}
				
				// 戦闘準備画面でのメンバー選択
				if (cardId != 0 || selectTeamMemberN != 0) {
						
						// Same as the branch above, except selectTeamCardN is not recorded.
						if (DataManager.Instance.currentSelectMode.Contains ("BeforeQuest")) {
								User_Team currentTeam = DataManager.Instance.getCurrentUser_Team ();
								currentTeam.setCard (selectTeamMemberN + 1, cardId);
								
								// カード配列を確認し間を空けず順に格納しなおす
								recalcUserTeamMember (currentTeam);
								
								Close ();
								teamManager.Open ();
								yield return null;
								yield break;
						}
				}
				
				
				if (DataManager.Instance.currentSelectMode.Contains ("LimitBreakSelect")) {
						Debug.Log ("LimitBreakSelect!");
						Close ();
						DataManager.Instance.initializeSelectedItem ();
						// Each power-up mode clears the selected item state and then opens
						// cardPowerUpManager with the card and that mode's CSDEF item constant.
						cardPowerUpManager.Open (cardId, CSDEF.ITEM_CARDLIMITBREAK);
				} else if (DataManager.Instance.currentSelectMode.Contains ("CardLvUpSelect")) {
						Debug.Log ("CardLvUpSelect!");
						Close ();
						DataManager.Instance.initializeSelectedItem ();
						cardPowerUpManager.Open (cardId, CSDEF.ITEM_CARDLVUP);
				} else if (DataManager.Instance.currentSelectMode.Contains ("CardSkillUpSelect")) {
						Debug.Log ("CardSkillUpSelect!");
						Close ();
						DataManager.Instance.initializeSelectedItem ();
						cardPowerUpManager.Open (cardId, CSDEF.ITEM_CARDSKILLUP);
				} else if (DataManager.Instance.currentSelectMode.Contains ("CardSelect")) {
						Debug.Log ("CardSelect GO!");
						Close ();
						cardManager.Open (cardId);
				}
				
				yield return null;
		}
    
		/// <summary>
		/// Packs nonzero card ids to the front while the support card keeps its own slot. Example:
		/// [10,0,30,40,50,0] with supportPosition 3 becomes [10,40,30,50,0,0], because 30 stays at
		/// index 2 and later cards skip over it. The log lines read indices up to 5, so the team
		/// needs at least six slots.
		/// </summary>
		private User_Team recalcUserTeamMember (User_Team team)
		{
				Debug.Log ("Recalc Start..." + "DataManager.Instance.getCurrentUser_Team().cardId[0]: " + DataManager.Instance.getCurrentUser_Team ().cardId [0] + ", cardId[1]: " + DataManager.Instance.getCurrentUser_Team ().cardId [1] + ", cardId[2]: " + DataManager.Instance.getCurrentUser_Team ().cardId [2] + ", cardId[3]: " + DataManager.Instance.getCurrentUser_Team ().cardId [3]);
		
				int[] tmp_cards = new int[team.cardId.Length];
				int tmp_cards_idx = 0;
				for (int i = 0; i < tmp_cards.Length; i++) {
						tmp_cards [i] = 0;
				}
				for (int i = 0; i < team.cardId.Length; i++) {
						// Before placing a card, the write index steps past the reserved support
						// slot.
						if ((tmp_cards_idx + 1) == team.supportPosition) {
								if (tmp_cards_idx < tmp_cards.Length) {
										tmp_cards_idx++;
								}
						}
						if (team.cardId [i] != 0) {
								// The support card is accepted even when the write index has run
								// off the end, because it is copied at its own index.
								if ((tmp_cards_idx) < tmp_cards.Length || (i + 1) == team.supportPosition) {
										
										// The support card is copied in place at its own index,
										// and the loop goes on to the next card. This keeps the
										// support member from being moved by the packing.
										if ((i + 1) == team.supportPosition) {
												Debug.Log ("Skip i!");
												tmp_cards [i] = team.cardId [i];
												continue;
										}
										
										Debug.Log ("i: " + i + ", tmp_cards_idx: " + tmp_cards_idx + ", tmp_cards: " + tmp_cards [0] + ", " + tmp_cards [1] + ", " + tmp_cards [2] + ", " + tmp_cards [3] + ", " + tmp_cards [4] + ", " + tmp_cards [5]);
										tmp_cards [tmp_cards_idx] = team.cardId [i];
										Debug.Log ("i: " + i + ", tmp_cards_idx: " + tmp_cards_idx + ", tmp_cards: " + tmp_cards [0] + ", " + tmp_cards [1] + ", " + tmp_cards [2] + ", " + tmp_cards [3] + ", " + tmp_cards [4] + ", " + tmp_cards [5]);
										
										tmp_cards_idx++;
								}
						}
				}
		
				// Replaces the team's array with the packed copy and returns the same object. The
				// callers above ignore the return value.
				team.cardId = tmp_cards;
		
				return team;
		}
	
		public IEnumerator saveTeamInfo (User_Team currentTeam)
		{
				yield return null;
		}
	
		//
		// 所持カードから操作内容の属性のみ表示させる
		//
		public void OnClickFilter(int orderN){
				// Only flips the flag and sets the button to 30% alpha while the element is
				// hidden. The list isn't rebuilt until OnClickCloseFilter.
				if(isFilteredElement[orderN] == true){
						isFilteredElement[orderN] = false;
						setFilterButton[orderN].gameObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
				}else{
						isFilteredElement[orderN] = true;
						setFilterButton[orderN].gameObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.3f);
				}
		}
		
		public void OnClickOpenFilter(){
				setFilterObject.SetActive(true);
		}
		
		public void OnClickCloseFilter(){
				setFilterObject.SetActive(false);
				Close();
				Open(selectTeamMemberN);
		}

		public void OnClickChangeSortType(){
				// SortTypeを変更する
				DataManager.Instance.ChangeSortType();
				Close ();
				Open (selectTeamMemberN);
		}

		public void OnClickChangeSort(){
				if(isAscendingSort == true){
						// Descに変更
						isAscendingSort = false;
						// The button sprite shows the new order before the list is rebuilt.
						sortOrderButton.GetComponent<Image>().sprite = Resources.Load("CardSelect/sprite_btn_order2", typeof (Sprite)) as Sprite;
				}else{
						// Ascに変更
						isAscendingSort = true;
						sortOrderButton.GetComponent<Image>().sprite = Resources.Load("CardSelect/sprite_btn_order1", typeof (Sprite)) as Sprite;
				}
				Close ();
				Open (selectTeamMemberN);
		}

		private void resetImageObject ()
		{
				if (imageObjects == null) {
						imageObjects = new List<ImageGameObject> ();
				}

				foreach (ImageGameObject go in imageObjects) {
						// Destroy is deferred to the end of the frame, so these objects still
						// exist during an immediate Open.
						Destroy (go.gameObject);
				}

				imageObjects.Clear ();
		}
    
}
