using UnityEngine;

/// <summary>
/// In-app web view on the object tagged "MyWebView": shows a page (news, help, gacha rates) over
/// the game. Closing is left to the web view itself (its back button).
/// </summary>
public class MyWebViewManager : MonoBehaviour {

	private UniWebView webView;

	public void ClickOnWebOpen(string url) {
		// One web view on this object, reused for every page.
		if (webView == null) {
			webView = GetComponent<UniWebView>();
			if (webView == null) {
				webView = gameObject.AddComponent<UniWebView>();
			}
		}
		webView.Load(url);
		webView.Show();
	}
}
