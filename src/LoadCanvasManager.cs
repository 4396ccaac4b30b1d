/*
 * Shows the loading screen's server status: a fixed message when there is no network, otherwise a
 * message that cycles every second. It also keeps a name-to-done map of loads and a map of errors,
 * which are queried for progress, completion and failure.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class LoadCanvasManager : MonoBehaviour {
	private Dictionary<string,bool> loadingList = new Dictionary<string, bool>();
	private Dictionary<string,int> errorList = new Dictionary<string, int> ();
	private bool isAllFinished;

    public Text showAccessStatusText;
    public GameObject errorButton;
    public Text showErrorText;

    void Awake () {
	}

	void Start(){
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            showAccessStatusText.text = "インターネットアクセスが確立されていません。";
        }
        else
        {
            // Started by name, so the loop can be stopped with StopCoroutine("moveText").
            StartCoroutine("moveText");
        }
        
    }

	void Update()
	{
    }

    IEnumerator moveText()
    {
        // Never ends; it runs until stopped or until the object is disabled, one three-second
        // cycle after another.
        while (true)
        {
            showAccessStatusText.text = "サーバと通信中です………";
            yield return new WaitForSeconds(1.0f);
            showAccessStatusText.text = "…サーバと通信中です……";
            yield return new WaitForSeconds(1.0f);
            showAccessStatusText.text = "……サーバと通信中です…";
            yield return new WaitForSeconds(1.0f);
        }
    }

    private int[] getLoadingCompleteInfo() // ロード完了情報を[全体数、完了数]の配列で返します
    {
		int[] retArr = new int[2];

		retArr[0] = 0;
		retArr[1] = 0;

		// E.g. three entries with two true give {3, 2}.
		foreach (KeyValuePair<string, bool> item in loadingList) {
			retArr [0]++;
			if (item.Value) {
				retArr [1]++;
			}
		}

		return retArr;
	}

	public void LoadingListInit(){
		loadingList.Clear();
		errorList.Clear();
	}

	public bool LoadingCompleted(){
		// An empty list counts as completed.
		foreach(KeyValuePair<string, bool> item in loadingList){
			if(!item.Value) {
			    return false;
			}
		}

		return true;
	}

	public bool isError(){
		if (errorList.Count > 0) {
			return true;
		}
		return false;
	}

    public void OnClickRestart(){
        SceneManager.LoadScene("Title");
    }
}
