// Plain stand-in for the engine's scene management: one loaded scene.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; }
        public bool isLoaded { get; }
        internal Scene(string name, bool isLoaded) { this.name = name; this.isLoaded = isLoaded; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene("Main", true);
    }
}
