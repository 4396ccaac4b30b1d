// Stand-in for UnityEngine.SceneManagement: a scene load happens at the end of the frame (see Player).
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
			Player.RequestScene(sceneName);
		}
	}
}
