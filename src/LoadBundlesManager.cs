/*
 * Downloads one asset bundle from BundleURL, or takes it from Unity's cache when that URL and
 * version were stored before, then shows one sprite from it on testImage.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;


public class LoadBundlesManager : MonoBehaviour
{
	public string BundleURL;
	public int version;
	public Image testImage;

	void Start(){
		StartCoroutine(DownloadAndCacheBundle());
	}

	IEnumerator DownloadAndCacheBundle(){
		Debug.Log("AssetBundleのDownloadAndCache開始");

		// Cachingの準備がまだならここで待機
		while (!Caching.ready){
			yield return null;	
		}
		Debug.Log("AssetBundleのキャッシュ準備完了");

		using (WWW www = WWW.LoadFromCacheOrDownload(BundleURL, version)){
			Debug.Log("AssetBundleがキャッシュに無いと判別。ダウンロード開始");
			yield return www;
			if (www.error != null){
				throw new System.Exception("WWW download had an error:" + www.error);
			}
			Debug.Log("AssetBundleダウンロード完了");

			AssetBundle bundle = www.assetBundle;
			// The sprite outlives the bundle because the Unload below passes false, which keeps
			// already loaded assets.
			testImage.GetComponent<Image> ().sprite = bundle.LoadAsset ("fg_akaoni01", typeof(Sprite)) as Sprite;

			//ここがかなり重要 それほどメモリがないって時は true の方がいいかも
			bundle.Unload (false);

		} // memory is freed from the web stream (www.Dispose() gets called implicitly)
	}
}
