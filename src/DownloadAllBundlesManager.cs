/*
 * Downloads every asset bundle whose version is not yet cached and shows the progress in noteText.
 * OnClickGo starts NowDownloadingBundles, which builds the list and then starts ten
 * Multi_Downloads lines. Each line takes the next entry through popByDownloadList until the list
 * runs out or downloadCancel is set. runningLine counts the live lines so the main coroutine knows
 * when all have ended, and downloadCo keeps every started coroutine so OnClickStop can halt them.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class DownloadAllBundlesManager : MonoBehaviour
{

	public Text noteText;

	public GameObject goButton;
	public GameObject cancelButton;
	public GameObject confirmButton;

	public GameObject stopButton;
	public GameObject stopNoteObject;
	
	/// <summary>
	/// Index of the next entry popByDownloadList hands out; all lines share it, and coroutines run
	/// on the main thread, so no two lines get the same entry.
	/// </summary>
	private int cacheDownloadIdx = 0;
	private int downloadSummaryCount = 0;
	private int downloadCompletedCount = 0;
	/// <summary>
	/// Each line adds one on entry and removes one on exit; OnClickStop forces it to zero because
	/// stopped coroutines never reach their decrement.
	/// </summary>
	private int runningLine = 0;
	private bool downloadCancel = false;
	
	private List<Coroutine> downloadCo = new List<Coroutine>();
	private List<Master_AssetVersion_Manager.Master_AssetVersion> cacheDownloadList = new List<Master_AssetVersion_Manager.Master_AssetVersion>();

	public void Open() {
		this.gameObject.SetActive(true);
		this.goButton.SetActive(true);
		this.cancelButton.SetActive(true);
		this.confirmButton.SetActive(false);
		this.noteText.text = "画像や音声のデータを一括ダウンロードすることで\n";
		this.noteText.text += "ゲームプレイ中のローディング時間を短縮し\n";
		this.noteText.text += "より快適にプレイすることができます。\n";
		this.noteText.text += "一括ダウンロードを実行しますか？\n";
		this.noteText.text += "容量が大きい為、wifi環境での実行推奨\n\n";
		this.noteText.text += "※後でオプション画面から実行する事も可能です\n";
		this.noteText.text += "その場合、必要な都度ダウンロードを実行します";
	}

	public void OnClickGo() {
		this.goButton.SetActive(false);
		this.cancelButton.SetActive(false);
		this.stopButton.SetActive(true);
		this.downloadCo.Clear ();
		this.downloadCo.Add (StartCoroutine (NowDownloadingBundles ()));

	}

	private IEnumerator NowDownloadingBundles()
	{

		// Lines from an earlier run are asked to stop after their current bundle, and the method
		// waits for all of them to exit before it resets the shared counters and list.
		if ( runningLine > 0 ) {
			downloadCancel = true;
			while ( runningLine > 0 ) {
				yield return null;
			}
		}
		downloadSummaryCount = 0;
		downloadCompletedCount = 0;
		cacheDownloadIdx = 0;
		cacheDownloadList.Clear ();
		foreach (Master_AssetVersion_Manager.Master_AssetVersion asset in Master_AssetVersion_Manager.Instance.datas.Values) {
			if ( ! DataManager.Instance.IsVersionCached(asset.filename, asset.version) ) {
				downloadSummaryCount ++;
				cacheDownloadList.Add (asset);
			}
		}
		if ( downloadSummaryCount > 0 ) {
			downloadCancel = false;
			
			// Nothing has finished yet, so a fresh run with 40 bundles shows 0.00％ (0/40).
			float downloadProgress = downloadCompletedCount * 100f/ downloadSummaryCount;
			noteText.text = string.Format("現在、{0:##0.00}％ をダウンロード完了...\n({1}/{2})\n中断する時は下のボタンを押して下さい", downloadProgress, downloadCompletedCount, downloadSummaryCount);

            // StartCoroutine runs each line up to its first yield at once, so a line that took a
            // bundle is already counted in runningLine before the wait below.
            for ( int downloadLine = 0; downloadLine < 10; downloadLine ++ ) {
                downloadCo.Add (StartCoroutine (Multi_Downloads (downloadLine)));
                yield return null;
			}
			yield return null;
			while ( runningLine > 0 ) {
				yield return null;
			}

		}

		// Reached after all lines finish and also when nothing needed downloading, so an empty
		// list goes straight to the completion message.
		stopButton.SetActive(false);
		noteText.text = "ダウンロードが完了しました。";
		confirmButton.SetActive(true);

		yield return null;
		
	}

	private Master_AssetVersion_Manager.Master_AssetVersion popByDownloadList() {
		int currentI = cacheDownloadIdx;
		cacheDownloadIdx ++;
		// The index still advances past the end, so every later call returns null and each line
		// ends.
		if ( cacheDownloadList.Count > currentI ) {
			return cacheDownloadList[currentI];
		} else {
			return null;
		}
	}

	private IEnumerator Multi_Downloads(int lineNo)
	{
		runningLine ++;
		
		Master_AssetVersion_Manager.Master_AssetVersion asset;
		while ((asset = popByDownloadList ()) != null && ! downloadCancel) {
			string bundleName = asset.filename;
			
			yield return DataManager.Instance.DoCacheBundle (bundleName, null);
			
			// The count is raised only after the text is built, so the text uses count plus one:
			// with 40 bundles the first finished bundle shows 2.50％ (1/40).
			float downloadProgress = (downloadCompletedCount + 1) * 100f/ downloadSummaryCount;
			noteText.text = string.Format("現在、{0:##0.00}％ をダウンロード完了...\n({1}/{2})\n中断する時は下のボタンを押して下さい", downloadProgress, downloadCompletedCount + 1, downloadSummaryCount);
			
			downloadCompletedCount ++;

		}
		runningLine --;
	}

	public void OnClickCancelDownload() {
		this.gameObject.SetActive(false);
	}

	public void OnClickStop() {
		stopButton.SetActive(false);
		downloadCancel = true;
		// Halts the main coroutine as well as the lines, so the completion message is not shown
		// after a stop.
		foreach(Coroutine co in downloadCo) {
			StopCoroutine (co);
		}
		downloadCo.Clear ();
		runningLine = 0;
		stopNoteObject.SetActive (true);
	}

	public void OnClickConfirmStop() {
		stopNoteObject.SetActive(false);
		this.gameObject.SetActive(false);
	}

	public void OnClickClose() {
		this.gameObject.SetActive(false);
	}

}
