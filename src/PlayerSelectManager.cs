/*
 * Runs the character-appearance screen: the player picks one of five body types from a row of
 * cards, and confirming moves on to the voice-select screen. Open clamps the stored body type and
 * starts ShowImage. ShowImage builds the card objects once and loads their sprites, then calls
 * RedrawCharacters to lay them out. The arrow and card click handlers change
 * currentSelectCharacterIndex, write the matching body type to the user's player data, and redraw.
 * OnClickStart waits until isCompleted is set by ShowImage, then Close destroys the cards and the
 * voice screen opens.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class PlayerSelectManager : MonoBehaviour {

	public Image bgImage;
	public Image titleImage;
	public GameObject scrollRect;
	public GameObject cardButtonNoBorderPrefab;

	/// <summary>
	/// One card object per body type, in the same order as the body type array; null until
	/// ShowImage builds it and again after DestroyAllButtons.
	/// </summary>
	GameObject[] clone;

	bool isCompleted = false;

	public VoiceSelectManager voiceSelectManager;

	/// <summary>
	/// Zero-based position of the chosen card in the body type array, kept in step with
	/// user_Player.bodyType.
	/// </summary>
	int currentSelectCharacterIndex;

	public void Open()
	{
		// The loading indicator shown here is hidden again at the end of ShowImage.
		DataManager.Instance.ShowNowDownloadingObjects( true );

		this.gameObject.SetActive(true);

		isCompleted = false;
		// A stored body type outside the BODYTYPE1..BODYTYPE5 range falls back to BODYTYPE1, so
		// the index derived below stays in range.
		if( DataManager.Instance.user_Player.bodyType < CSDEF.PLAYER_BODYTYPE1 ||
		    DataManager.Instance.user_Player.bodyType > CSDEF.PLAYER_BODYTYPE5 )
		{	// ほんらい、こんな処理が必要ならバグにちかいのでは。。。
			DataManager.Instance.user_Player.bodyType = CSDEF.PLAYER_BODYTYPE1;
		}

		currentSelectCharacterIndex = DataManager.Instance.user_Player.bodyType - CSDEF.PLAYER_BODYTYPE1;

		StartCoroutine(ShowImage());
	}


	void RedrawCharacters()
	{
		// Middle slot of the row; with five cards this is 2.
		int ndx_selected = clone.Length / 2;

		int[] playerBodytypes = new int[] { CSDEF.PLAYER_BODYTYPE1, CSDEF.PLAYER_BODYTYPE2, CSDEF.PLAYER_BODYTYPE3,
			CSDEF.PLAYER_BODYTYPE4, CSDEF.PLAYER_BODYTYPE5 };

		for( int i = 0; i < clone.Length; i++ )
		{
			// Rotates slots so the selected card lands in the middle; with five cards and
			// selection 0, card 0 gets (0+2-0+5)%5 = 2, so pos_x = -500 + 2*250 = 0.
			int cloneNdx = ( i + ndx_selected - currentSelectCharacterIndex + clone.Length ) % clone.Length;	


			int pos_x = -500 +  cloneNdx * ( 1250 / clone.Length );
			int pos_y = -140;

			int imageSize_x = 0;
			int imageSize_y = 0;
			
			Master_Card card = DataManager.Instance.getMaster_Card( CSDEF.PLAYER_CARD1_ID );

			// The size comes from the PLAYER_CARD1_ID master card's filename: landscape when "01"
			// is absent or at position 0, otherwise portrait.
			if( card.filename.IndexOf("01") < 1 )
			{	// landscape
				imageSize_x = 904;
				imageSize_y = 640;
				pos_y = -140;
			}
			else
			{	// portrait
				imageSize_x = 640;
				imageSize_y = 902;
				pos_y = -140;
			}
			clone[i].GetComponent<Image>().rectTransform.sizeDelta = new Vector2(imageSize_x, imageSize_y);
			clone[i].GetComponent<RectTransform> ().localPosition = new Vector2 (pos_x, pos_y);


			// Unselected cards are darkened and halved; the selected one is full colour, full size
			// and drawn last so it sits on top.
			if( i != currentSelectCharacterIndex) 
			{
				clone[i].GetComponent<Image>().color = new Color (0.1f,0.1f,0.1f);
				float size = 0.5f;
				clone[i].GetComponent<RectTransform> ().localScale = new Vector3(size,size,size);
			}
			else
			{
				clone[i].GetComponent<Image>().color = Color.white;
				clone[i].GetComponent<RectTransform> ().localScale = new Vector3(1f,1f,1f);
				clone[i].GetComponent<RectTransform> ().SetAsLastSibling ();
			}
		}
	}

	IEnumerator ShowImage()
	{
		// Cards are built only on the first open after a DestroyAllButtons; later opens reuse them
		// and only reload the title and background.
		if( clone == null )
		{
			int[] playerBodytypes = new int[] { CSDEF.PLAYER_BODYTYPE1, CSDEF.PLAYER_BODYTYPE2, CSDEF.PLAYER_BODYTYPE3,
				CSDEF.PLAYER_BODYTYPE4, CSDEF.PLAYER_BODYTYPE5 };
			clone = new GameObject [ playerBodytypes.Length ];

			string[] imageName = new string [ playerBodytypes.Length ];

			for( int i = 0; i < playerBodytypes.Length; i++ )
			{
				clone[ i ] =  Instantiate(cardButtonNoBorderPrefab, new Vector3( ( -900 ) + i * ( 2250 / clone.Length ), -140f, 0f), Quaternion.identity);
				clone[ i ].transform.SetParent( scrollRect.transform, false );

				int imageSize_x = 0;
				int imageSize_y = 0;
				int imageLocalPosition_x = -750 + i * ( 1250 / clone.Length );
				int imageLocalPosition_y = -140;

				int cardId = CSDEF.PLAYER_CARD1_ID;

				imageName[ i ] = "fg_player01_bodytype" + playerBodytypes[ i ];
				imageSize_x = 640;
				imageSize_y = 902;
				imageLocalPosition_y = -140;
				clone[ i ].GetComponent<Image>().rectTransform.sizeDelta = new Vector2(imageSize_x, imageSize_y);
				// Zero scale hides each card until RedrawCharacters gives it its real scale.
				clone[ i ].GetComponent<RectTransform> ().localScale = new Vector3(0f,0f,0f);

				// Each sprite load is awaited before the next card is made, so the cards load one
				// after another.
				yield return StartCoroutine( DataManager.Instance.GetSpriteOnImageFromBundle (imageName[ i ], clone[ i ].GetComponent<Image> ()) );
			}

			RedrawCharacters();
		}

		yield return StartCoroutine( DataManager.Instance.GetSpriteOnImageFromBundle ("sprite_title_characterMaking", titleImage) );
		yield return StartCoroutine( DataManager.Instance.GetSpriteOnImageFromBundle ("sprite_bg_system", bgImage) );

		DataManager.Instance.ShowNowDownloadingObjects( false );
		isCompleted = true;
	}

	public void OnClickPlayerBodytypeChange( int bodytypeChangeN )
	{
		BGMManager.Instance.PlaySE ("se_ping");

		// Adding clone.Length before the modulo wraps negative steps: from index 0 a step of -1
		// gives (0-1+5)%5 = 4. Needs clone to be built already.
		int bodytypeN = ( currentSelectCharacterIndex + bodytypeChangeN + clone.Length )  % clone.Length;

		Debug.Log( string.Format(
			"DataManager.Instance.user_Player.bodyType: {0}",
			DataManager.Instance.user_Player.bodyType
			) );
		Debug.Log( string.Format(
			"bodytypeChangeN:{0}",
			bodytypeChangeN
			) );

		OnClickMember( bodytypeN );
	}

	public void OnClickMember( int cardOrderN )
	{
		// Clicking the card that is already selected changes nothing.
		if( currentSelectCharacterIndex == cardOrderN )
		{
			return;
		}

		currentSelectCharacterIndex = cardOrderN;

		int[] playerBodytypes = new int[] { CSDEF.PLAYER_BODYTYPE1, CSDEF.PLAYER_BODYTYPE2, CSDEF.PLAYER_BODYTYPE3,
			CSDEF.PLAYER_BODYTYPE4, CSDEF.PLAYER_BODYTYPE5 };
		DataManager.Instance.user_Player.bodyType = playerBodytypes[ cardOrderN ];

		// set button active color
		clone[ cardOrderN ].GetComponent<Image>().color = Color.blue;

		Debug.Log(string.Format(
			"{0}番のタイプへ、主人公の外見を変更しました。",
			playerBodytypes[ cardOrderN ]
			) );

		RedrawCharacters();
	}

	public void DestroyAllButtons()
	{   // 使い終わったらオブジェクトを破棄
		// Removes every object tagged CardButton in the scene as well as the cards this screen
		// made.
		GameObject[] cardButtonObjects =  GameObject.FindGameObjectsWithTag("CardButton");
		foreach (GameObject cardButtonObject in cardButtonObjects) {
			Destroy (cardButtonObject);
		}

		foreach( GameObject gameObject in clone )
		{
			Destroy (gameObject);
		}
		// Clearing the array makes the next ShowImage build fresh cards.
		clone = null;
	}

	public void OnClickStart()
	{
		BGMManager.Instance.PlaySE ("se_ping");

		int[] playerBodytypes = new int[] { CSDEF.PLAYER_BODYTYPE1, CSDEF.PLAYER_BODYTYPE2, CSDEF.PLAYER_BODYTYPE3,
			CSDEF.PLAYER_BODYTYPE4, CSDEF.PLAYER_BODYTYPE5 };
		DataManager.Instance.user_Player.bodyType = playerBodytypes[ currentSelectCharacterIndex ];

		// Started by name; AfterStartClick holds until ShowImage has finished loading before
		// leaving this screen.
		StartCoroutine ("AfterStartClick");
	}

	IEnumerator AfterStartClick()
	{
		while (!isCompleted)
		{
			yield return new WaitForEndOfFrame();
		}
		Close ();

		this.voiceSelectManager.Open();

		yield return null;
	}

	public void Close()
	{
		DestroyAllButtons ();
		this.gameObject.SetActive (false);
	}
}
