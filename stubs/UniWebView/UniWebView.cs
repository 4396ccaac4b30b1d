// Stand-in for UniWebView (the in-app web view): shows nothing; it records the page it is asked to show (url, lastShownUrl, shownUrls) and logs "[webview] <url>".
using System.Collections.Generic;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
	// Every page shown, oldest first, for tests.
	public static List<string> shownUrls = new List<string>();
	public static string lastShownUrl;

	// The page loaded in this view.
	public string url;
	public bool isShowing;

	public void Load(string url)
	{
		this.url = url;
	}

	public void Show()
	{
		isShowing = true;
		lastShownUrl = url;
		shownUrls.Add(url);
		Debug.Log("[webview] " + url);
	}

	public void Hide()
	{
		isShowing = false;
	}
}
