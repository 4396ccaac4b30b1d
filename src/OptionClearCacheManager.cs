using UnityEngine;

/// <summary>
/// キャッシュ削除管理クラス
/// </summary>
public class OptionClearCacheManager : MonoBehaviour
{
	public OptionManager optionManager;

	public GameObject resultObject;

	/// <summary>
	/// Open this instance.
	/// </summary>
	public void Open ()
	{
		gameObject.SetActive (true);
	}

	/// <summary>
	/// Close this instance.
	/// </summary>
	public void Close ()
	{
		// Hides the success message too, so the next Open starts without the previous result
		// showing.
		resultObject.SetActive (false);
		gameObject.SetActive (false);
	}

	/// <summary>
	/// Raises the click clear cache event.
	/// </summary>
	public void OnClickClearCache ()
	{
		// The result panel is shown only when CleanCache reports success; on false nothing is
		// shown to the player.
		if (Caching.CleanCache ()) {
			resultObject.SetActive (true);
			Debug.Log ("Cacheを消去しました。");
		}
	}

	/// <summary>
	/// Raises the click close event.
	/// </summary>
	public void OnClickClose ()
	{
		Close ();
	}
}
