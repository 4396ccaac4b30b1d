// Stand-in for UnityEngine.WWW, WWWForm, AssetBundle and Caching: real HTTP through HttpClient; asset bundles come from no server and are blank.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds(60) };
		// Requests started and not yet seen done by the player.
		static List<WWW> inFlight = new List<WWW>();

		string m_url;
		Task task;
		bool done;
		byte[] m_bytes = new byte[0];
		string m_error;
		Dictionary<string, string> m_headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		AssetBundle m_bundle;

		public WWW(string url) : this(url, (byte[])null, null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
		{
		}

		public WWW(string url, byte[] postData) : this(url, postData, null)
		{
		}

		// GET when postData is null, else POST.
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_url = url;
			HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			string contentType = "application/x-www-form-urlencoded";
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> h in headers)
				{
					if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
					{
						contentType = h.Value;
					}
					else
					{
						req.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				}
			}
			if (postData != null)
			{
				req.Content = new ByteArrayContent(postData);
				req.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
			}
			task = Send(req);
			inFlight.Add(this);
		}

		WWW()
		{
		}

		async Task Send(HttpRequestMessage req)
		{
			try
			{
				using (HttpResponseMessage res = await client.SendAsync(req).ConfigureAwait(false))
				{
					byte[] body = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					headers["STATUS"] = "HTTP/" + res.Version + " " + (int)res.StatusCode + " " + res.ReasonPhrase;
					foreach (KeyValuePair<string, IEnumerable<string>> h in res.Headers.Concat(res.Content.Headers))
					{
						headers[h.Key] = string.Join(", ", h.Value);
					}
					lock (this)
					{
						m_bytes = body;
						m_headers = headers;
						m_error = res.IsSuccessStatusCode ? null : (int)res.StatusCode + " " + res.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				lock (this)
				{
					m_error = e.Message;
				}
			}
		}

		internal static bool InFlight
		{
			get { return inFlight.Count > 0; }
		}

		// Waits for the requests in flight (up to the timeout); those finished are done from now on.
		internal static void Settle(int timeoutMs)
		{
			if (inFlight.Count == 0)
			{
				return;
			}
			Task.WaitAll(inFlight.Select(w => w.task).ToArray(), timeoutMs);
			foreach (WWW w in inFlight.ToArray())
			{
				if (w.task.IsCompleted)
				{
					w.done = true;
					inFlight.Remove(w);
				}
			}
		}

		internal static void Forget()
		{
			inFlight.Clear();
		}

		// No request: a blank bundle, done no sooner than the next frame (as a request is); the version is recorded as cached.
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			WWW w = new WWW();
			w.m_url = url;
			w.task = Task.CompletedTask;
			inFlight.Add(w);
			w.m_bundle = new AssetBundle();
			w.m_bundle.m_name = url.Substring(url.LastIndexOf('/') + 1);
			Caching.cached.Add(url + "#" + version);
			return w;
		}

		public string url
		{
			get { return m_url; }
		}

		public bool isDone
		{
			get { return done; }
		}

		public override bool keepWaiting
		{
			get { return !done; }
		}

		public float progress
		{
			// Jumps straight from 0 to 1 once the request is marked done, whereas Unity's WWW
			// reports the download's progress in between.
			get { return done ? 1f : 0f; }
		}

		public byte[] bytes
		{
			get { lock (this) { return done ? m_bytes : new byte[0]; } }
		}

		public string text
		{
			get
			{
				string s = Encoding.UTF8.GetString(bytes);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		// null on success; else "code reason", or what went wrong.
		public string error
		{
			get { lock (this) { return done ? m_error : null; } }
		}

		public Dictionary<string, string> responseHeaders
		{
			get { lock (this) { return done ? m_headers : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); } }
		}

		public AssetBundle assetBundle
		{
			get { return m_bundle; }
		}

		/// <summary>
		/// Does nothing in this stub, so the request keeps running and stays in the in-flight list;
		/// Unity's Dispose releases the request and its data.
		/// </summary>
		public void Dispose()
		{
		}

		// Form style: spaces as '+', UTF-8 bytes as %XX.
		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		public static string UnEscapeURL(string s)
		{
			return WebUtility.UrlDecode(s);
		}
	}

	public class WWWForm
	{
		List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		// The fields url-encoded.
		public byte[] data
		{
			get
			{
				return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value))));
			}
		}

		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> h = new Dictionary<string, string>();
				h["Content-Type"] = "application/x-www-form-urlencoded";
				return h;
			}
		}
	}

	// A blank bundle: every asset asked for is a blank named after it.
	public class AssetBundle : Object
	{
		public Object LoadAsset(string name, Type type)
		{
			return Resources.Blank(name, type);
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return (T)LoadAsset(name, typeof(T));
		}

		/// <summary>
		/// Releases nothing in this stub; Unity's Unload frees the bundle's data, and with true
		/// also destroys the assets loaded from it.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}

	public static class Caching
	{
		internal static HashSet<string> cached = new HashSet<string>();

		public static bool ready
		{
			get { return true; }
		}

		public static bool IsVersionCached(string url, int version)
		{
			return cached.Contains(url + "#" + version);
		}

		public static bool CleanCache()
		{
			cached.Clear();
			return true;
		}
	}
}
