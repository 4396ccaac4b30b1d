/*
 * Builds and runs the party editing screen, where each slot of the current party is drawn as a
 * card button with its rarity frame, weapon, element, level, HP, attack and cost. Open creates the
 * slot objects synchronously into the clone array and then starts ShowImage, which loads the
 * character art and board sprites one after another and sets isCompleted when done. Click handlers
 * either move to another screen (card select, card detail, team top) or switch party, and any path
 * that leaves or switches the party first saves the current team if its isChanged flag is set.
 * Close and DestroyButton remove the generated buttons by tag, so every rebuild goes through them
 * before Open runs again.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TeamManager : MonoBehaviour {

	public TeamTopManager teamTopManager;
	public CardManager cardManager;
	public CardSelectManager cardSelectManager;
	public HomeHelpManager homeHelpManager;

	public GameObject scrollRect;
	public Text teamTotalCostText;
	public Image[] teamChangeButtonImage = new Image[6];
	public GameObject bgImage, backButton, cardButtonPrefab, detailButtonPrefab, cardSimpleInfoPrefab;
	public GameObject arrowLeftButton, arrowRightButton;

	public Image teamBoardImage;
	public GameObject errorObject;
	public GameObject confirmTeamBreakObject;
	public GameObject teamBreakButton;

	private string[] imageName;
	/// <summary>
	/// Slot objects indexed by team slot, created in Open and read later by ShowImage, so ShowImage
	/// must not run before Open has filled them.
	/// </summary>
	private GameObject[] clone;

	/// <summary>
	/// False while ShowImage is still loading art; AfterLoadClick waits on it before closing the
	/// screen.
	/// </summary>
	private bool isCompleted;

	public void Open(){

        // The downloading indicator stays visible until the end of ShowImage, which hides it after
        // the last sprite is loaded.
        DataManager.Instance.ShowNowDownloadingObjects(true, string.Empty);
        Resources.UnloadUnusedAssets();

		//선대 파티 전환기능 비활성화
		teamBreakButton.GetComponent<Button> ().enabled = true;
		teamBreakButton.GetComponent<Image> ().color = Color.white;
		// During the tutorial the break button is shown gray and its Button is disabled, so taps
		// on it are ignored.
		if(DataManager.Instance.tutorialProgress < CSDEF.TUTORIAL_FINISHED){
			teamBreakButton.GetComponent<Button>().enabled = false;
			teamBreakButton.GetComponent<Image>().color = Color.gray;
		}

		gameObject.SetActive (true);

		// In the pre-quest flow the background and back button are hidden, and the support player
		// is set again when the quest allows support or names a non-player.
		if(DataManager.Instance.currentSelectMode.Contains ("BeforeQuest")){

			ShowBgObject(false);

			if(DataManager.Instance.user_Quest.supportOK != 0 || DataManager.Instance.user_Quest.nonPlayerId != 0){
				DataManager.Instance.setSupportPlayer(DataManager.Instance.user_Player.currentSupportID);
			}

		}else{
			ShowBgObject(true);
		}

		for(int i=0; i<DataManager.Instance.user_Team.Length; i++){
			teamChangeButtonImage[i].color = new Color(1f, 1f, 1f, 1f);
			teamChangeButtonImage[i].color = Color.white;


			// Before the tutorial is finished, the party buttons and both arrows are grayed and
			// disabled so the player cannot switch parties.
			if(DataManager.Instance.tutorialProgress < CSDEF.TUTORIAL_FINISHED){
				teamChangeButtonImage[i].color = Color.gray;

				teamChangeButtonImage[i].gameObject.GetComponent<Button>().enabled = false;

				arrowLeftButton.gameObject.GetComponent<Image>().color = Color.gray;
				arrowRightButton.gameObject.GetComponent<Image>().color = Color.gray;
				
				arrowLeftButton.gameObject.GetComponent<Button>().enabled = false;
				arrowRightButton.gameObject.GetComponent<Button>().enabled = false;

			}else{
				arrowLeftButton.gameObject.GetComponent<Image>().color = Color.white;
				arrowRightButton.gameObject.GetComponent<Image>().color = Color.white;
				
				arrowLeftButton.gameObject.GetComponent<Button>().enabled = true;
				arrowRightButton.gameObject.GetComponent<Button>().enabled = true;
			}

			// currentPartyId is 1-based, so party 2 highlights the button at index 1 in yellow.
			if(i == DataManager.Instance.currentPartyId-1){
				teamChangeButtonImage[i].color = Color.yellow;
			}
		}

		clone = new GameObject[7];
		imageName = new string[7];

		// The number of slots comes from the first team's cardId array; each slot gets a button
		// placed 175 units to the right of the previous one, starting at x = -434.
		for(int i=0; i<DataManager.Instance.user_Team[0].cardId.Length;i++){
			clone[i] = Instantiate(cardButtonPrefab, new Vector3(-434 + ( i * 175 ) , -30, 0), Quaternion.identity);
			// Passing false keeps the prefab's layout relative to the scroll content, so the given
			// coordinates act as local positions.
			clone[i].transform.SetParent(scrollRect.transform, false);
			int willSetCardId = 0;
			int charaId = 0;
			User_Team currentTeam = DataManager.Instance.getCurrentUser_Team();
			willSetCardId = currentTeam.cardId [i];

			//1번은 초기값 있게끔 설정.
			if(willSetCardId<=0 && i==0){
				DataManager.Instance.getCurrentUser_Team().cardId[i] = CSDEF.PLAYER_CARD1_ID;
				willSetCardId = CSDEF.PLAYER_CARD1_ID;
			}

			Master_Card currentMaster_Card = DataManager.Instance.getMaster_Card (willSetCardId); 
			User_Card currentUser_Card = DataManager.Instance.getUser_Card (willSetCardId); 

			charaId = currentMaster_Card.charaId;
			int lv = currentUser_Card.lv;
			//if it is not the support position
			if(currentTeam.supportPosition-1 != i){

				clone[i].transform.FindChild("CardNumberImage").GetComponent<Image>().sprite = Resources.Load("Team/thincard_number" + (i+1), typeof(Sprite)) as Sprite;

				if(charaId != 0){
					var image = clone[i].transform.FindChild("CardImage").GetComponent<Image>();

					string rarityKind = "low";
					// Rarity 3 maps to the mid frame, anything above 3 to the high frame, and all
					// lower values keep the low frame; rarity 4 loads thincard_waku_rarity_high.
					if(DataManager.Instance.getMaster_Card(willSetCardId).rarity == 3) rarityKind = "mid";
					if(DataManager.Instance.getMaster_Card(willSetCardId).rarity > 3) rarityKind = "high";
					
					image.sprite =  Resources.Load("ThinCard/" + "thincard_waku_rarity_" + rarityKind, typeof(Sprite)) as Sprite;
					
					
					clone[i].transform.FindChild("StarImage").GetComponent<Image>().sprite = Resources.Load("ThinCard/" + "starImage_rarity" + DataManager.Instance.getMaster_Card(willSetCardId).rarity, typeof(Sprite)) as Sprite;

        	        if(!DataManager.Instance.currentSelectMode.Contains ("BeforeQuest")){
        	        	// The detail button sits 57 units right of and 100 units below its card
        	        	// slot, and is created only outside the pre-quest flow.
        	        	var detailButton = Instantiate(detailButtonPrefab, new Vector3(-377 + ( i * 175 ) , -130, 0), Quaternion.identity);
            	    	detailButton.transform.SetParent(scrollRect.transform, false);
               	    	int tmpCardId = willSetCardId;
               			// Taps are wired only when tutorial progress is below 2 or at least 6; at
               			// exactly 2 only the second slot (index 1) responds, and at 3 to 5 no slot
               			// does.
               			if(DataManager.Instance.tutorialProgress >= 6 || DataManager.Instance.tutorialProgress < 2 || (DataManager.Instance.tutorialProgress == 2 && i == 1)){
							detailButton.GetComponent<Button>().onClick.AddListener(() => OnClickChara(tmpCardId));
						}
               	    }
					
					string weaponFileName = DataManager.Instance.getMaster_Weapon(currentMaster_Card.weaponId).filename;
					
					clone[i].transform.FindChild("WeaponImage").gameObject.SetActive(true);
					clone[i].transform.FindChild("WeaponImage").GetComponent<Image>().sprite = Resources.Load("Icons/Weapon/icon_weapon_" + weaponFileName, typeof(Sprite)) as Sprite;
					
					int elementId = currentMaster_Card.elementId;
					clone[i].transform.FindChild("ElementImage").gameObject.SetActive(true);
					clone[i].transform.FindChild("ElementImage").GetComponent<Image>().sprite = Resources.Load("Icons/Element/icon_element_" + DataManager.Instance.getMaster_Element(elementId).filename, typeof(Sprite)) as Sprite;
					
					// The parameter text holds four lines in order: level, HP, attack and cost,
					// with HP and attack computed from the card's current level.
					clone[i].transform.FindChild("CardParameterText").GetComponent<Text>().text = currentUser_Card.lv + "\n";
					clone[i].transform.FindChild("CardParameterText").GetComponent<Text>().text += DataManager.Instance.getCardHp(willSetCardId, lv) + "\n";
					clone[i].transform.FindChild("CardParameterText").GetComponent<Text>().text += DataManager.Instance.getCardAtk(willSetCardId, lv) + "\n";
					clone[i].transform.FindChild("CardParameterText").GetComponent<Text>().text += DataManager.Instance.getMaster_Card(willSetCardId).cost;

					var element = DataManager.Instance.getMaster_Element(elementId);
				}else{
					clone[i].transform.FindChild("ElementImage").gameObject.SetActive(false);
					clone[i].transform.FindChild("WeaponImage").gameObject.SetActive(false);
					var image = clone[i].transform.FindChild("CardImage").GetComponent<Image>();
					image.sprite = Resources.Load("ThinCard/" + "thincard_waku_nomember", typeof(Sprite)) as Sprite;
					clone[i].transform.FindChild("CardCharaMaskImage/CardCharaImage").gameObject.SetActive(false);	
					
					// An empty slot is grayed when the slot before it is an empty regular slot, or
					// when the slot before it is the support slot and the one before that is
					// empty; with supportPosition 3 and cardId[1] == 0, the slot at index 3 is
					// grayed.
					if(i>0 && currentTeam.supportPosition-1 != i-1 && currentTeam.cardId[i-1] == 0){ //if prev is empty
						clone[i].transform.FindChild("CardImage").gameObject.GetComponent<Image>().color = Color.gray;
					}else if(i>=2 && currentTeam.supportPosition-1 == i-1 && currentTeam.cardId[i-2] == 0){	
						clone[i].transform.FindChild("CardImage").gameObject.GetComponent<Image>().color = Color.gray;
					}
				}

				if(DataManager.Instance.tutorialProgress >= 6 || DataManager.Instance.tutorialProgress < 2 || (DataManager.Instance.tutorialProgress == 2 && i == 1)){

					// The loop index is copied because the lambda would otherwise capture the
					// shared loop variable and receive its final value when clicked.
					int tmpSetCardIndex = i;
					clone[i].GetComponent<Button>().onClick.AddListener(() => OnClickMember(tmpSetCardIndex));
				}
			
			}else{ //if it is the support member

				clone[i].transform.FindChild("ElementImage").gameObject.SetActive(true);
				clone[i].transform.FindChild("WeaponImage").gameObject.SetActive(true);
				
				// When selecting members, or before a quest that disallows support, the support
				// slot shows a placeholder frame with element 0's icon and the support weapon icon
				// instead of a card.
				if(DataManager.Instance.currentSelectMode.Contains("TeamMemberSelect") || (DataManager.Instance.currentSelectMode.Contains("BeforeQuest") && DataManager.Instance.user_Quest.supportOK == 0)){
					int elementId = 0;
					clone[i].transform.FindChild("ElementImage").GetComponent<Image>().sprite = Resources.Load("Icons/Element/icon_element_" + DataManager.Instance.getMaster_Element(elementId).filename, typeof(Sprite)) as Sprite;
					clone[i].transform.FindChild("WeaponImage").GetComponent<Image>().sprite = Resources.Load("Icons/Weapon/icon_weapon_support" , typeof(Sprite)) as Sprite;
					
					clone[i].transform.FindChild("CardNumberImage").GetComponent<Image>().sprite = Resources.Load("Team/thincard_numbersupport", typeof(Sprite)) as Sprite;
					var image = clone[i].transform.FindChild("CardImage").GetComponent<Image>();
					image.sprite = Resources.Load("ThinCard/" + "thincard_waku_supportmember" , typeof(Sprite)) as Sprite;
					clone[i].transform.FindChild("CardCharaMaskImage/CardCharaImage").gameObject.SetActive(false);	
				}else{


					// Without an active support player the card id stays 0 and the card 0 master
					// data is used for the frame and stars, while the weapon, element and stats
					// are taken from the card master found earlier in the loop.
					willSetCardId = 0;
					User_SupportPlayer activatedSupport = DataManager.Instance.getPlayerFromAllType(DataManager.Instance.user_Player.currentSupportID);
					int charaBodyType = 1;
					if(activatedSupport != null) {
						willSetCardId = activatedSupport.leaderCardId; //서포트로 설정한 카드는 일반 카드에 비해 레벨이 고정되어있다
						currentMaster_Card = DataManager.Instance.getMaster_Card (willSetCardId);
						charaBodyType = activatedSupport.playerBodyType;
					}
					
					string rarityKind = "low";
					if(DataManager.Instance.getMaster_Card(willSetCardId).rarity == 3) rarityKind = "mid";
					if(DataManager.Instance.getMaster_Card(willSetCardId).rarity > 3) rarityKind = "high";
					
					var image = clone[i].transform.FindChild("CardImage").GetComponent<Image>();
					image.sprite =  Resources.Load("ThinCard/" + "thincard_waku_rarity_" + rarityKind, typeof(Sprite)) as Sprite;
					
					clone[i].transform.FindChild("CardNumberImage").GetComponent<Image>().sprite = Resources.Load("Team/thincard_numbersupport", typeof(Sprite)) as Sprite;
					clone[i].transform.FindChild("StarImage").GetComponent<Image>().sprite = Resources.Load("ThinCard/" + "starImage_rarity" + DataManager.Instance.getMaster_Card(willSetCardId).rarity, typeof(Sprite)) as Sprite;
					
					string weaponFileName = DataManager.Instance.getMaster_Weapon(currentMaster_Card.weaponId).filename;
					
					clone[i].transform.FindChild("WeaponImage").gameObject.SetActive(true);
					clone[i].transform.FindChild("WeaponImage").GetComponent<Image>().sprite = Resources.Load("Icons/Weapon/icon_weapon_" + weaponFileName, typeof(Sprite)) as Sprite;
					
					int elementId = currentMaster_Card.elementId;
					clone[i].transform.FindChild("ElementImage").gameObject.SetActive(true);
					clone[i].transform.FindChild("ElementImage").GetComponent<Image>().sprite = Resources.Load("Icons/Element/icon_element_" + DataManager.Instance.getMaster_Element(elementId).filename, typeof(Sprite)) as Sprite;
					
					// Level, HP and attack use the support player's fixed leader card level rather
					// than a user card level, and the cost line is always 0.
					clone[i].transform.FindChild("CardParameterText").GetComponent<Text>().text = DataManager.Instance.getUser_SupportPlayer(DataManager.Instance.user_Player.currentSupportID).leaderCardLv + "\n";
					clone[i].transform.FindChild("CardParameterText").GetComponent<Text>().text += DataManager.Instance.getCardHp(willSetCardId, DataManager.Instance.getUser_SupportPlayer(DataManager.Instance.user_Player.currentSupportID).leaderCardLv) + "\n";
					clone[i].transform.FindChild("CardParameterText").GetComponent<Text>().text += DataManager.Instance.getCardAtk(willSetCardId, DataManager.Instance.getUser_SupportPlayer(DataManager.Instance.user_Player.currentSupportID).leaderCardLv) + "\n";
					clone[i].transform.FindChild("CardParameterText").GetComponent<Text>().text += "0";
					
					Master_Element element = DataManager.Instance.getMaster_Element(elementId);

				}

			}
			
		}

		// 확보된 전비용/파티 최대 비용
		teamTotalCostText.text = DataManager.Instance.getTeamTotalCost(DataManager.Instance.currentPartyId-1) + "/" + DataManager.Instance.getMaster_Rank(DataManager.Instance.user_Player.playerRank).costMax;
		teamTotalCostText.color = Color.black;
		// The same cost-over-limit check also blocks OnClickBack and OnClickTeam, and here it only
		// turns the total red.
		if(DataManager.Instance.getTeamTotalCost(DataManager.Instance.currentPartyId-1) > DataManager.Instance.getMaster_Rank(DataManager.Instance.user_Player.playerRank).costMax){
			teamTotalCostText.color = Color.red;
		}

		// The art is loaded asynchronously after the slots exist; until it finishes, isCompleted
		// is false.
		StartCoroutine(ShowImage());

	}

	/// <summary>
	/// Loads each slot's character image in slot order, waiting for every load before the next,
	/// then the board and background sprites, opens the help panel for this screen and hides the
	/// downloading indicator. The support slot uses the active support player's leader card with
	/// the support flag; if no support player is found it falls back to the id stored in the team
	/// with the flag off.
	/// </summary>
	public IEnumerator ShowImage(){
		isCompleted = false;
		User_Team currentTeam = DataManager.Instance.getCurrentUser_Team();
		for(int i=0;i<currentTeam.cardId.Length;i++){
			int willSetCardId = currentTeam.cardId [i];

			bool isSupport = false;


			if(currentTeam.supportPosition-1 == i){ //if it is support team position

				User_SupportPlayer activatedSupport = DataManager.Instance.getPlayerFromAllType(DataManager.Instance.user_Player.currentSupportID);
				int charaBodyType = 1;
				if(activatedSupport != null) {
					willSetCardId = activatedSupport.leaderCardId; //서포트로 설정한 카드는 일반 카드에 비해 레벨이 고정되어있다
					isSupport = true;
					Master_Card currentMaster_Card = DataManager.Instance.getMaster_Card (willSetCardId);
					charaBodyType = activatedSupport.playerBodyType;
				}
			}

			yield return StartCoroutine (DataManager.Instance.ShowLargeCard (willSetCardId, clone[i].transform.FindChild("CardCharaMaskImage/CardCharaImage").GetComponent<Image>(), 0.65f, isSupport));
		}

        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_teamBoard", teamBoardImage));
		yield return StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle ("sprite_bg_system", bgImage.GetComponent<Image>()));
		
		homeHelpManager.Open ("team");
        
        DataManager.Instance.ShowNowDownloadingObjects(false, string.Empty);

		this.isCompleted = true;
		yield return null;
	}

	/// <summary>
	/// FindGameObjectsWithTag returns only active objects, so button clones must still be active
	/// when this runs; afterwards the panel itself is deactivated.
	/// </summary>
	public void Close(){
		GameObject[] clones;
		clones = GameObject.FindGameObjectsWithTag ("CardButton");
		foreach(GameObject clone in clones){
			Destroy(clone);
		}

		clones= GameObject.FindGameObjectsWithTag ("DetailButton");
		foreach(GameObject clone in clones){
			Destroy(clone);
		}

		gameObject.SetActive (false);
	}

	/// <summary>
	/// With a party over its rank's cost limit the player cannot leave; the error panel is shown
	/// instead.
	/// </summary>
	public void OnClickBack(){
		if(DataManager.Instance.getTeamTotalCost(DataManager.Instance.currentPartyId-1) > DataManager.Instance.getMaster_Rank(DataManager.Instance.user_Player.playerRank).costMax){
			SetActiveErrorObject(true);
		}else{
			StartCoroutine (AfterLoadClick());
		}
	}


	/// <summary>
	/// Waits for ShowImage to finish so the slot images are not destroyed mid-load, then saves any
	/// change before handing over to the team top screen.
	/// </summary>
	private IEnumerator AfterLoadClick(){

		while(!isCompleted){
			yield return new WaitForEndOfFrame();
		}

		User_Team beforeTeam = DataManager.Instance.getCurrentUser_Team();
		
		// 파티의 변경이 있다면 저장
		if (beforeTeam.isChanged) {
			yield return StartCoroutine(saveTeamInfo(beforeTeam));
		}

		Close ();
		teamTopManager.Open ();
	}

	public void SetActiveErrorObject(bool isActivated){
		errorObject.gameObject.SetActive (isActivated);
	}
	
	public void OnClickConfirmError(){
		SetActiveErrorObject (false);
	}

	/// <summary>
	/// teamN is the 1-based party id that Co_ChangeTeam writes into currentPartyId; the switch is
	/// refused while the current party is over its cost limit.
	/// </summary>
	public void OnClickTeam(int teamN){



		if(DataManager.Instance.getTeamTotalCost(DataManager.Instance.currentPartyId-1) > DataManager.Instance.getMaster_Rank(DataManager.Instance.user_Player.playerRank).costMax){
			SetActiveErrorObject(true);
		}else{
			BGMManager.Instance.PlaySE("se_ping");
			StartCoroutine (Co_ChangeTeam(teamN));
		}
	}

	public void OnClickMember(int teamMemberN){
		StartCoroutine (OnClickMember_co (teamMemberN));
	}

	/// <summary>
	/// Adding into a slot is allowed only if every earlier slot is filled or is the support
	/// position; with supportPosition 2 and cardId[1] == 0, tapping index 3 still succeeds because
	/// index 1 is the support slot.
	/// </summary>
	public IEnumerator OnClickMember_co (int teamMemberN){
		bool isAbleToAdd = true;
		User_Team currentTeam = DataManager.Instance.getCurrentUser_Team();
		
		//서포트 동료일 경우를 고려해서, 디폴트 서포트더라도 빈 공간에 추가시킬수 있도록 함.
		for(int i=0; i<teamMemberN; i++){
			if(currentTeam.cardId[i] == 0 && currentTeam.supportPosition-1 != i){
				isAbleToAdd = false;
				break;
			}
		}
		
		if(isAbleToAdd){
			// The buttons are removed before the panel is closed so the card select screen opens
			// without leftover slot clones.
			DestroyButton();
			Close ();
			cardSelectManager.Open (teamMemberN);
		}
		yield return null;
	}

	/// <summary>
	/// Opens the card detail screen for the given card id after removing this screen's buttons.
	/// </summary>
	public void OnClickChara(int cardId){
		DestroyButton();
		Close ();
		cardManager.Open (cardId);
	}

	public void ShowBgObject(bool inputShowOrUnshow){
		bgImage.SetActive (inputShowOrUnshow);
		backButton.SetActive (inputShowOrUnshow);
	}

	public void DestroyButton(){
		GameObject[] clones;
		clones = GameObject.FindGameObjectsWithTag ("CardButton");
		foreach(GameObject clone in clones){
			Destroy(clone);
		}
		
		clones= GameObject.FindGameObjectsWithTag ("DetailButton");
		foreach(GameObject clone in clones){
			Destroy(clone);
		}
	}

	public void OnClickCurrentPartyChange(int teamChangeN){
		BGMManager.Instance.PlaySE("se_ping");
		
		int	partyId = DataManager.Instance.currentPartyId;
		
		int partyMaxCount = DataManager.Instance.user_Team.Length;
		// The id is moved to 0-based, stepped, wrapped and moved back to 1-based; with 6 parties,
		// going -1 from party 1 gives (1 - 1 + 6 - 1) % 6 + 1 = 6, and going +1 from party 6 gives
		// 12 % 6 + 1 = 1. The dividend must stay non-negative, which single steps of -1 or +1
		// guarantee.
		partyId = (partyId + teamChangeN + partyMaxCount - 1) % partyMaxCount + 1;
		
		StartCoroutine (Co_ChangeTeam(partyId));
	}
	
	/// <summary>
	/// Resets the current party in memory so the 1-based first position holds the player card and
	/// every other position is 0, then asks for confirmation; the screen is rebuilt only when the
	/// confirmation is accepted.
	/// </summary>
	public void OnClickTeamBreak() {
		BGMManager.Instance.PlaySE("se_ping");
		
		User_Team currentTeam = DataManager.Instance.getCurrentUser_Team();
		currentTeam.setCard(1, CSDEF.PLAYER_CARD1_ID);
		for(int i=1; i<DataManager.Instance.getCurrentUser_Team().cardId.Length; i++){
			currentTeam.setCard (i+1, 0);
		}

		confirmTeamBreakObject.SetActive (true);
	}
	
	public void OnClickConfirmTeamBreak(){
		confirmTeamBreakObject.SetActive (false);
		DestroyButton ();
		Close ();
		Open ();
	}

	/// <summary>
	/// Posts the team, then advances the tutorial: from 2 to 3 once the second slot is filled, or
	/// from 6 to 7 once the third slot is filled. isChanged is cleared only after these requests
	/// have returned, so a save that does not get that far leaves the flag set for the next
	/// attempt.
	/// </summary>
	public IEnumerator saveTeamInfo(User_Team team) {
		
		if (team.isChanged) {
			yield return StartCoroutine(DataManager.Instance.PostPartySetParty(team));
			
			// 튜토리얼 12. 파티구축하기
			if (DataManager.Instance.tutorialProgress == 2 && team.cardId[1] != 0) {
				yield return StartCoroutine(DataManager.Instance.PostSetTutorialProgress(3));
				
			} else if (DataManager.Instance.tutorialProgress == 6 && team.cardId[2] != 0) {
				// 튜토리얼 22. 파티내 서포트 	
				yield return StartCoroutine(DataManager.Instance.PostSetTutorialProgress(7));
			}
			
			team.isChanged = false;
		}
	}

	/// <summary>
	/// The old team is saved before currentPartyId changes, because getCurrentUser_Team follows
	/// currentPartyId and would otherwise return the new party; the screen is then rebuilt for the
	/// new party.
	/// </summary>
	IEnumerator Co_ChangeTeam(int teamN){

		User_Team beforeTeam = DataManager.Instance.getCurrentUser_Team();
		
		if (beforeTeam.isChanged) {
			yield return StartCoroutine (saveTeamInfo (beforeTeam));
		}

		DataManager.Instance.currentPartyId = teamN;
		
		DestroyButton ();
		Close ();	
		Open ();
	}
}
