/*
 * Plays a reveal for each gacha result that passes the checks in Close and Open_co, one result at
 * a time, and then returns to the gacha screen. Open pauses the music and calls Close with i at
 * -1. Close scans forward for the next qualifying result; when it finds one it moves i there and
 * calls Open_co, which shows the loading indicator and starts ShowGachaResult. Each close press
 * calls Close again to move on. When no qualifying result remains, i is set past the end,
 * isCompleted becomes true, and Close_co tears the screen down and opens gachaManager.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class GachaGreetingManager : MonoBehaviour {

    public GachaManager gachaManager;

    public Image bgImage;
	public Image fgImage01;
	public Image fgImage02;
	public GameObject closeButton;

	/// <summary>
	/// Index into gachaResultType and gachaResultId of the result being shown; Close moves it
	/// forward, and Open sets -1 so the first scan starts at 0.
	/// </summary>
	private int i;
	/// <summary>
	/// Close_co waits on this flag, so the teardown runs only after Close has moved i past the last
	/// result.
	/// </summary>
	private bool isCompleted = false;

	public void OnClickClose() {
		Close();
	}

	public void Open() {
		this.gameObject.SetActive(true);
		BGMManager.Instance.Pause();
		i = -1;
		Close();
	}

	public void Open_co() {
		closeButton.SetActive(false);
		// Each guard that rejects the result calls Close, which skips ahead to the next qualifying
		// index instead of showing this one.
		if ( i >= DataManager.Instance.gachaResultType.Length ) {
			Close();
		} else if ( ! DataManager.Instance.gachaResultType[i].Contains ("card") ) {
			Close();
		} else if ( DataManager.Instance.getMaster_Card(DataManager.Instance.gachaResultId[i]).rarity <= 2 ) {
			Close();
		} else {
			// The loading indicator stays on until ShowGachaResult has fetched all three sprites.
			DataManager.Instance.ShowNowDownloadingObjects (true, string.Empty);
			StartCoroutine(ShowGachaResult());
		}
	}

	private IEnumerator ShowGachaResult() {
        string gachaResultType = DataManager.Instance.gachaResultType[i];
        int cardId = DataManager.Instance.gachaResultId[i];
        int charaId = DataManager.Instance.getMaster_Card(cardId).charaId;
        string imageName_chara = "fg_" + DataManager.Instance.getMaster_Chara(charaId).filename;
        string imageName_fg01 = "fg_none";
        string imageName_fg02 = "fg_none";
        // Characters whose filename contains "none" use fg_none for both layers; the others use
        // the fg_ name with 01 and 02 appended.
        if (!DataManager.Instance.getMaster_Chara(charaId).filename.Contains("none")) {
            imageName_fg01 = imageName_chara + "01";
            imageName_fg02 = imageName_chara + "02";
        }
		//スケーリング暫定対応
		fgImage01.rectTransform.sizeDelta = new Vector2(640,902);
		fgImage02.rectTransform.sizeDelta = new Vector2(904,640);
		fgImage01.rectTransform.localPosition = new Vector2(0,-120);
		fgImage02.rectTransform.localPosition = new Vector2 (0, 0);
        // Both foreground layers start fully transparent; ChangeAlpha fades them in later.
        fgImage01.color = new Color(fgImage01.color.r, fgImage01.color.g, fgImage01.color.b, 0);
        fgImage02.color = new Color(fgImage02.color.r, fgImage02.color.g, fgImage02.color.b, 0);
        // The three sprites load one after another, and each load waits for the previous one to
        // finish.
        yield return(StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(imageName_fg01, fgImage01.GetComponent<Image>())));
		yield return(StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(imageName_fg02, fgImage02.GetComponent<Image>())));
		string bgImageName = "sprite_bg_" + DataManager.Instance.getMaster_Card (cardId).homeBg;
		Debug.Log ("bgImageName: " + bgImageName);
		yield return(StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(bgImageName, bgImage)));
		DataManager.Instance.ShowNowDownloadingObjects (false, string.Empty);

        float image_rgb = 0.0f;
        float target_image_rgb = 1.0f;
		// Fades the background from black to full color; image_rgb gains Time.deltaTime each
		// frame, so the fade takes about one second.
		while ( image_rgb < target_image_rgb ) {
			image_rgb += Time.deltaTime;
			bgImage.color = new Color(image_rgb, image_rgb, image_rgb);
			yield return null;
		}

		image_rgb = 0.0f;
		target_image_rgb = 1.0f;
		// For cards whose master filename has no "01", the second layer fades in while it slides
		// right at 300 units per second until x reaches 200, which takes about 0.67 seconds.
		if(DataManager.Instance.gachaResultType[i].Contains ("card") && !(DataManager.Instance.getMaster_Card(cardId).filename.Contains ("01"))){
			StartCoroutine(ChangeAlpha(fgImage02));
			
			fgImage02.rectTransform.localPosition = new Vector2 (0, 0);

			float current_positionX = 0.0f;
			while ( current_positionX < 200) {
				current_positionX += Time.deltaTime * 300.0f;
				fgImage02.GetComponent<RectTransform> ().localPosition = new Vector2 (current_positionX, fgImage02.GetComponent<RectTransform> ().localPosition.y);
				yield return new WaitForSeconds(Time.deltaTime);
			}

		} else {
			fgImage02.rectTransform.localPosition = new Vector2 (0, 0);
			// For all other cards the second layer stays hidden with zero alpha.
			fgImage02.color = new Color(fgImage01.color.r, fgImage01.color.g, fgImage01.color.b, 0);
		}
		
		// The first layer starts fading in without waiting; for the same cards it also slides left
		// from x 0 at 500 units per second until it passes -200, which takes about 0.4 seconds.
		StartCoroutine(ChangeAlpha(fgImage01));
		if(DataManager.Instance.gachaResultType[i].Contains ("card") &&!(DataManager.Instance.getMaster_Card(cardId).filename.Contains ("01"))){
			float current_positionX = fgImage01.GetComponent<RectTransform>().localPosition.x;
			while (current_positionX > -200) {
				current_positionX -= Time.deltaTime * 500.0f;
				fgImage01.GetComponent<RectTransform> ().localPosition = new Vector2 (current_positionX, fgImage01.GetComponent<RectTransform> ().localPosition.y);
				yield return new WaitForSeconds(Time.deltaTime);
			}
		}

        //ボイスを再生
        DataManager.Instance.PlayCardVoice(cardId, "gacha");

        // The close button appears one second after the voice starts.
        yield return new WaitForSeconds(1.0f);
		
		closeButton.SetActive (true);
        yield return null;
    }

    /// <summary>
    /// Raises the alpha by the frame time on each step and keeps the color until the alpha reaches
    /// 1, so a fade lasts about one second.
    /// </summary>
    private IEnumerator ChangeAlpha(Image fgImage) {
        float image_rgb = 0.0f;
        float target_image_rgb = 1.0f;
        while (image_rgb < target_image_rgb)
        {
            image_rgb += Time.deltaTime;
            fgImage.color = new Color(fgImage.color.r, fgImage.color.g, fgImage.color.b, image_rgb);
            yield return new WaitForSeconds(Time.deltaTime);
        }
        yield return null;
    }

	public void Close() {
		Debug.Log ("Close Start! i: " + i);
		bool notStopGacha = true;
		// i_rep is the candidate index under test; it starts at the same index i moves to on the
		// next line.
		int i_rep = i + 1;	//配列の残りをどれだけ走査しているか？
		i ++;	//今見ているindex
		bool setLastIndex = true;

		for ( ; i_rep < DataManager.Instance.gachaResultId.Length; i_rep ++ ) {
			Debug.Log ("i_rep: "+i_rep+", name: "+DataManager.Instance.getMaster_Card( DataManager.Instance.gachaResultId[i_rep] ).name+", gachaResultId[i_rep]: " + DataManager.Instance.gachaResultId[i_rep] + ", gachaResultType[i_rep]: " + DataManager.Instance.gachaResultType[i_rep] + ", have: " + DataManager.Instance.getUser_Card( DataManager.Instance.gachaResultId[i_rep] ).have);
			//このi_rep番目抽選結果が、でて2枚目か？IDが同じ何枚目か
			int getNums = DataManager.Instance.getSameCardNInGachaResults ( DataManager.Instance.gachaResultId[i_rep] );
			Master_Card thisCard = DataManager.Instance.getMaster_Card( DataManager.Instance.gachaResultId[i_rep] );
			int increseLvValue = DataManager.Instance.getWeaponLvIncreaseByRarity ( thisCard.rarity ) ;
			int firstIndex = DataManager.Instance.get1stOrderNInGachaResult( thisCard.cardId );
			// A result qualifies when its id is nonzero and it is a card, the user's weaponLv for
			// it equals (getNums - 1) * increseLvValue + 1, this is the card's first position in
			// the results, and its rarity is 3 or more. For example, getNums 2 with increseLvValue
			// 3 requires weaponLv 4.
			if (
				DataManager.Instance.gachaResultId [i_rep] != 0
				&& DataManager.Instance.gachaResultType [i_rep].Contains ("card")
				&& DataManager.Instance.getUser_Card (DataManager.Instance.gachaResultId [i_rep]).weaponLv == (getNums - 1) * increseLvValue + 1 
				&& (i_rep == firstIndex)
				&& (DataManager.Instance.getMaster_Card(DataManager.Instance.gachaResultId [i_rep]).rarity >= 3)
				&& notStopGacha
			) {
				// Any match, even one rejected below as overlapped, keeps i from being pushed to
				// the end.
				setLastIndex = false;
				bool notOverlapped = true;
				// Compares against the results at indices 1 to i_rep - 1; a match there rejects
				// the card and the scan goes on.
				for ( int j=1; j<i_rep; j++ ) {
					if ( DataManager.Instance.gachaResultId[j] == DataManager.Instance.gachaResultId[i_rep] ) {
						notOverlapped = false;
						Debug.Log ("Overlapped!");
					}
				}
				if ( notOverlapped ) {
					notStopGacha = false;
					isCompleted = false;
					i = i_rep;
					// Setting i_rep to the length ends the outer loop after this pass, so one call
					// opens at most one result.
					i_rep = DataManager.Instance.gachaResultId.Length;
					//スキップされた演出用の音声を止める
					BGMManager.Instance.StopVoice();
					Debug.Log ("No Overlapped. i: " + i + ", i_rep: " + i_rep);
					this.Open_co();
				}
			}
		}
		// With no match, i moves to the length so that the completion check below succeeds.
		if ( setLastIndex ) {
			i = DataManager.Instance.gachaResultId.Length;
		}
		Debug.Log ("loop end: i: "+i+", i_rep: "+i_rep+", DataManager.Instance.gachaResultId.Length: "+DataManager.Instance.gachaResultId.Length);

		// Only moving past the last index counts as complete.
		if (
			i >= DataManager.Instance.gachaResultId.Length
		) {
			isCompleted = true;
			notStopGacha = true;
		}

		// Close_co starts when this call opened no result, or when i has passed the end.
		if ( notStopGacha ) {
			StartCoroutine( this.Close_co() );
		}

	}
	
	public IEnumerator Close_co() {
        while (!isCompleted)
        {
            yield return new WaitForEndOfFrame();
        }
		// Removes every object tagged IconButton before this screen is hidden and the gacha screen
		// reopens.
		GameObject[] clones = GameObject.FindGameObjectsWithTag("IconButton");
		foreach(GameObject clone in clones)
		{
			Destroy(clone);
		}
		BGMManager.Instance.StopVoice();
		BGMManager.Instance.Replay();
		this.gameObject.SetActive(false);
		Resources.UnloadUnusedAssets ();
		BGMManager.Instance.Replay();

		gachaManager.Open();
	}

	/// <summary>
	/// Close then starts its scan at 100; with 100 results or fewer the loop is skipped, i becomes
	/// the length and the teardown runs at once.
	/// </summary>
	public void OnClickAllSkip() {
		i = 99;
		Close ();
	}

	public void OnClickGachaGreetingEnd() {
		Close();
	}

}
