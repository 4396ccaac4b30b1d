// Stand-in for the rest of UnityEngine the game touches: Debug, Time, Application, Resources, Screen, SystemInfo, Input, audio, cameras, renderers and assets (plain values, no effect).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Player.Say("[log] " + Text(message));
		}

		/// <summary>
		/// Uses the same [log] prefix as Log, so a warning cannot be told from a message in the
		/// transcript.
		/// </summary>
		public static void LogWarning(object message)
		{
			Player.Say("[log] " + Text(message));
		}

		public static void LogError(object message)
		{
			Player.Say("[error] " + Text(message));
		}

		public static void LogException(Exception exception)
		{
			Player.LogException(exception);
		}

		public static void Assert(bool condition)
		{
			if (!condition)
			{
				LogError("Assertion failed");
			}
		}

		public static void Assert(bool condition, object message)
		{
			if (!condition)
			{
				LogError(message);
			}
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}
	}

	// Simulated time: Player.Frame moves it on by a fixed step.
	public static class Time
	{
		internal static double timeD;
		internal static double unscaledTimeD;

		public static float time
		{
			get { return (float)timeD; }
		}

		public static float unscaledTime
		{
			get { return (float)unscaledTimeD; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)unscaledTimeD; }
		}

		/// <summary>
		/// A writable field here; Unity's deltaTime is a read-only property measured each frame.
		/// </summary>
		public static float deltaTime = Player.FrameStep;
		public static float unscaledDeltaTime = Player.FrameStep;
		public static float timeScale = 1f;
		public static int frameCount;
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public static class Application
	{
		public static string loadedLevelName = "";

		/// <summary>
		/// Always Android here, whatever machine runs the player; Unity reports the platform it
		/// actually runs on.
		/// </summary>
		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		// GAME_DATA_DIR, else "userdata" in the working directory; read each time, made when missing.
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
				{
					dir = Path.Combine(Directory.GetCurrentDirectory(), "userdata");
				}
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static NetworkReachability internetReachability
		{
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		public static void OpenURL(string url)
		{
			Player.Say("[url] " + url);
		}

		/// <summary>
		/// Only writes to the transcript and ends nothing, unlike a built Unity player, which
		/// exits.
		/// </summary>
		public static void Quit()
		{
			Player.Say("[quit]");
		}
	}

	public static class Screen
	{
		public static int width
		{
			get { return 1136; }
		}

		public static int height
		{
			get { return 640; }
		}
	}

	public static class SystemInfo
	{
		public static string operatingSystem
		{
			get { return "Android OS 7.0 / API-24"; }
		}

		public static string deviceModel
		{
			get { return "Headless Player"; }
		}
	}

	// No pointer here: nothing is ever pressed; the position is where the host's drag puts it (Player.MousePosition).
	public static class Input
	{
		public static Vector3 mousePosition
		{
			get { return Player.MousePosition; }
		}

		public static bool GetMouseButtonDown(int button)
		{
			return false;
		}
	}

	// No asset files: a blank object named after the path (a GameObject is a detached prefab).
	public static class Resources
	{
		internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();

		// Untyped: the game keeps its textures under Tex/; everything else it loads so is a prefab.
		public static Object Load(string path)
		{
			return Load(path, path.StartsWith("Tex/") ? typeof(Texture2D) : typeof(GameObject));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			Object obj;
			if (cache.TryGetValue(key, out obj) && obj != null)
			{
				return obj;
			}
			obj = Blank(path.Substring(path.LastIndexOf('/') + 1), systemTypeInstance);
			cache[key] = obj;
			return obj;
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}

		internal static Object Blank(string name, Type type)
		{
			if (type == typeof(GameObject) || type == typeof(Object))
			{
				return SceneData.Prefab(name);
			}
			if (type.IsAbstract || typeof(Component).IsAssignableFrom(type))
			{
				return null;
			}
			Object obj = (Object)Activator.CreateInstance(type, true);
			obj.m_name = name;
			return obj;
		}
	}

	public class Sprite : Object
	{
	}

	public class Texture : Object
	{
		public int width;
		public int height;
	}

	public class Texture2D : Texture
	{
	}

	public class Material : Object
	{
		public Texture mainTexture;
		public Color color = Color.white;
	}

	public class Mesh : Object
	{
		public Vector3[] normals = new Vector3[0];
		int[][] triangles = new int[0][];

		public int subMeshCount
		{
			get { return triangles.Length; }
		}

		public int[] GetTriangles(int submesh)
		{
			return (int[])triangles[submesh].Clone();
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			this.triangles[submesh] = (int[])triangles.Clone();
		}
	}

	public class AudioClip : Object
	{
		/// <summary>
		/// Always 0 here; in Unity it is the clip's duration in seconds.
		/// </summary>
		public float length
		{
			get { return 0f; }
		}
	}

	public static class AudioSettings
	{
		public static double dspTime
		{
			get { return Time.unscaledTimeD; }
		}
	}

	// Plays nothing; isPlaying follows Play/Stop; a clip played goes to the transcript: "[sound] clip name".
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public float reverbZoneMix = 1f;
		bool playing;

		/// <summary>
		/// Stays true until Stop or Pause, as nothing plays; in Unity it turns false once a clip
		/// that does not loop has ended.
		/// </summary>
		public bool isPlaying
		{
			get { return playing; }
		}

		public void Play()
		{
			playing = true;
			Heard(clip);
		}

		/// <summary>
		/// The time is ignored and the clip counts as playing at once; Unity starts it at that
		/// dspTime.
		/// </summary>
		public void PlayScheduled(double time)
		{
			playing = true;
			Heard(clip);
		}

		public void PlayOneShot(AudioClip clip)
		{
			Heard(clip);
		}

		public void Stop()
		{
			playing = false;
		}

		public void Pause()
		{
			playing = false;
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
			Heard(clip);
		}

		static void Heard(AudioClip clip)
		{
			if ((object)clip != null)
			{
				Player.Say("[sound] " + clip.name);
			}
		}
	}

	public class Camera : Behaviour
	{
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		// The camera tagged MainCamera; the scene had one, so one is made when absent.
		public static Camera main
		{
			get
			{
				foreach (GameObject go in Player.objects)
				{
					if (go.tag == "MainCamera" && go.activeInHierarchy)
					{
						foreach (Component c in go.components)
						{
							if (c is Camera && !c.destroyed)
							{
								return (Camera)c;
							}
						}
					}
				}
				GameObject made = new GameObject("Main Camera");
				made.tag = "MainCamera";
				return made.AddComponent<Camera>();
			}
		}

		/// <summary>
		/// Gives the position back unchanged in both directions; Unity projects through the camera.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return position;
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return position;
		}
	}

	public class Canvas : Behaviour
	{
		public int sortingOrder;
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
	}

	public class CanvasRenderer : Component
	{
		Color color = Color.white;

		public void SetColor(Color color)
		{
			this.color = color;
		}

		public Color GetColor()
		{
			return color;
		}
	}

	public class Renderer : Component
	{
		Material m_material;
		public string sortingLayerName = "Default";
		public int sortingOrder;
		public bool enabled = true;

		public Material material
		{
			get
			{
				if ((object)m_material == null)
				{
					m_material = new Material();
				}
				return m_material;
			}
			set { m_material = value; }
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class MeshFilter : Component
	{
		Mesh m_mesh;

		public Mesh mesh
		{
			get
			{
				if ((object)m_mesh == null)
				{
					m_mesh = new Mesh();
				}
				return m_mesh;
			}
			set { m_mesh = value; }
		}
	}

	public class Collider : Component
	{
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
	}

	public class ParticleSystem : Component
	{
		bool playing;

		public bool isPlaying
		{
			get { return playing; }
		}

		public void Play()
		{
			playing = true;
		}

		public void Stop()
		{
			playing = false;
		}
	}
}
