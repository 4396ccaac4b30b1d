/*
 * Shows the pre-title loading screen: on start it stops the BGM and launches the first data
 * download, with a text animation running alongside it. The text reads the shared download
 * progress from `DataManager` until it reaches 100, then waits for the all-complete flag before it
 * shows the continue button. Pressing that button clears the flag, starts the title BGM and swaps
 * this screen for the title screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BeforeTitleManager : MonoBehaviour
{
    public TitleManager title;
    //titleView
    public GameObject buttonAfterLoad;
    public UnityEngine.UI.Text downloadText;
    private bool moveTextStart = false;

    // Use this for initialization
    void Start()
    {
        BGMManager.Instance.Stop();
        //ダウンロード処理
        StartCoroutine(DataManager.Instance.FirstDownload());
		// The download and the text animation run as separate coroutines; they communicate only
		// through `DataManager`'s progress fields and completion flag.
		StartCoroutine (moveText());
    }

    private IEnumerator moveText()
    {
        int textIndex = 0;
        string[] frameTexts = new string[]{
            "…サーバと通信中です…",
            "……サーバと通信中です……",
            "………サーバと通信中です………"
        };
        float completePercent = 0;
        while (DataManager.Instance.downloadPercent < 100)
        {
			//全ダウンロード数
			if (Time.frameCount % 60 == 0) {
				// Advances the dot animation on every frame number divisible by 60, cycling
				// through the three texts in the order 0, 1, 2, 0.
				textIndex = (textIndex + 1) % frameTexts.Length;
			}
			if (DataManager.Instance.downloadSummaryCount > 0)
            {
                completePercent = (DataManager.Instance.downloadCompleteCount * 100f + DataManager.Instance.downloadPercent) / (DataManager.Instance.downloadSummaryCount);
            }
            downloadText.text = "『東京放課後サモナーズ』最新データを確認しています\n"
                            + frameTexts[textIndex] + "\n" 
                            + DataManager.Instance.downloadPercent.ToString("f2") + "%完了";
			yield return null;
		}
        downloadText.text = "『東京放課後サモナーズ』最新データを確認しています\n"
                                            + frameTexts[textIndex] + "\n100%完了...読み込みを行っています...";
		// Reaching 100 percent is not enough to continue; the button appears only once the
		// download routine reports that everything is complete.
		while (!DataManager.Instance.isFirstDownloadAllCompleted) {
			yield return null;
		}
		//タイトルボタン表示
		buttonAfterLoad.gameObject.SetActive(true);
	}

    //開く
    public void Open(){
		gameObject.SetActive (true);
	}

    //閉じる
    public void Close(){
		gameObject.SetActive (false);
	}

	//クリックしたらタイトル表示
	public void OnClickButton()
    {
        // Clears `isFirstDownloadAllCompleted` so the flag does not count as already set the next
        // time a download runs.
        StartCoroutine(AfterLoadClick());
    }

    private IEnumerator AfterLoadClick()
    {
        //ダウンロード中を消す
        DataManager.Instance.ShowNowDownloadingObjects(true, string.Empty);

        //ボタンを消す
        buttonAfterLoad.gameObject.SetActive(false);
        //ダウンロード完了フラグを下す
        DataManager.Instance.isFirstDownloadAllCompleted = false;

        //bgmをここで再生
        BGMManager.Instance.PlayIntroAndLoop("bgm_title", "bgm_title");

        //自分を閉じて、TitleManagerを開く
        Close();
        // The title screen is opened only after this screen has deactivated itself.
        title.Open();

        yield return null;
    }
}
