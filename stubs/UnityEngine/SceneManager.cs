// Stand-in for Unity's SceneManagement (UnityEngine.SceneManagement): the scenes are the builders registered with
// EngineHost.RegisterScene; a load happens at the end of the frame (EngineHost.LoadRequestedScene).
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene() { return EngineHost.activeScene; }
		public static void LoadScene(int sceneBuildIndex) { EngineHost.RequestScene(sceneBuildIndex, null); }
		public static void LoadScene(string sceneName) { EngineHost.RequestScene(EngineHost.SceneIndex(sceneName), null); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return EngineHost.RequestScene(sceneBuildIndex, new AsyncOperation()); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return EngineHost.RequestScene(EngineHost.SceneIndex(sceneName), new AsyncOperation()); }
	}
}
