// Plain stand-in for the game's SceneLoader: loads a level or a scene (a world map, the shop)
// and names the scene that is open.
public static class SceneLoader
{
	private static string current = "scene_title";

	// A live level names its own scene; otherwise the last map or shop opened.
	public static string SceneName
	{
		get
		{
			if (Level.Current != null)
				return "scene_level_" + Level.Current.CurrentLevel.ToString().ToLowerInvariant();
			return current;
		}
	}

	public static void SetCurrent(string sceneName)
	{
		current = sceneName;
	}

	// The mausoleum has its own level class; every other level is the plain arena.
	public static void LoadLevel(Levels level, Level.Mode mode = Level.Mode.Normal)
	{
		if (level == Levels.Mausoleum)
			GameHost.OpenLevel<MausoleumLevel>(level, mode);
		else
			GameHost.OpenLevel(level, mode);
	}
}
