// Plain stand-in for the game's world map: the Map scene with its players, layer changers and
// level nodes (MapLevelLoader, entered with the accept button near it, opening the start card
// MapBasicStartUI, whose accept opens the level), and the level-dependent entities such as the
// mausoleum, which react once when the map is reached from their level won.
using UnityEngine;
using UnityEngine.UI;

public class Map : MonoBehaviour
{
	public static Map Current { get; private set; }

	// Where players come back to: set when a level is entered from a map, used by that map's
	// next Start.
	public static bool HasReturn;
	public static Scenes ReturnMap;
	public static Vector2 ReturnSingle, ReturnOne, ReturnTwo;

	public Scenes scene;
	public MapPlayerController[] players;

	// The level this visit came back from, and whether it was won.
	public bool cameFromLevel;
	public Levels cameFrom;
	public bool cameFromWin;

	private void Awake()
	{
		Current = this;
	}

	private void Start()
	{
		if (HasReturn && ReturnMap == scene && players != null)
		{
			if (players.Length == 1 && players[0] != null)
				players[0].transform.position = ReturnSingle;
			else if (players.Length > 1)
			{
				if (players[0] != null) players[0].transform.position = ReturnOne;
				if (players[1] != null) players[1].transform.position = ReturnTwo;
			}
		}
		HasReturn = false;
	}

	private void OnDestroy()
	{
		if (Current == this) Current = null;
	}

	public static void ResetStatics()
	{
		Current = null;
		HasReturn = false;
	}
}

// A player on the map: walks with the stick; its look is drawn by child renderers.
public class MapPlayerController : MonoBehaviour
{
	public const int DefaultSortingOrder = 500;
	public PlayerId id;
	public float speed = 3f;

	public static MapPlayerController Create(PlayerId id, Transform parent, Vector2 at)
	{
		var go = new GameObject("MapPlayer_" + id);
		go.transform.SetParent(parent, false);
		go.transform.position = at;
		var p = go.AddComponent<MapPlayerController>();
		p.id = id;
		Part(go, "Body", new Color32(230, 90, 70, 255), DefaultSortingOrder);
		Part(go, "Shadow", new Color32(20, 20, 20, 120), DefaultSortingOrder - 1);
		return p;
	}

	private static void Part(GameObject parent, string name, Color32 c, int order)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		var r = go.AddComponent<SpriteRenderer>();
		r.sprite = MetaArt.Solid("map_player_" + name, 8, 8, c);
		r.sortingOrder = order;
	}

	private void Update()
	{
		if (MapBasicStartUI.Current != null && MapBasicStartUI.Current.IsOpen) return;
		Rewired.Player input = PlayerManager.GetPlayerInput(id);
		if (input == null) return;
		var move = new Vector2(input.GetAxis(PadAction.MoveX), input.GetAxis(PadAction.MoveY));
		if (move.sqrMagnitude > 0.01f)
			transform.position += (Vector3)(move * speed * Time.deltaTime);
	}
}

// A piece of scenery at a sorting order; the map's players pass in front of or behind it.
public class MapLayerChanger : MonoBehaviour
{
	[SerializeField]
	private int sortingOrder;

	public static MapLayerChanger Create(Transform parent, string name, int order, Vector2 at)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.position = at;
		var c = go.AddComponent<MapLayerChanger>();
		c.sortingOrder = order;
		var r = go.AddComponent<SpriteRenderer>();
		r.sprite = MetaArt.Solid("map_scenery", 32, 32, new Color32(90, 140, 80, 255));
		r.sortingOrder = order;
		return c;
	}
}

// A level's node on the map.
public class MapLevelLoader : MonoBehaviour
{
	[System.Serializable]
	public struct PositionProperties
	{
		public Vector2 singlePlayer;
		public Vector2 playerOne;
		public Vector2 playerTwo;
	}

	public Levels level;
	// The localization key of its start card's title.
	public string levelTitle;
	public Vector2 interactionPoint;
	public float interactionDistance = 0.5f;
	public PositionProperties returnPositions;

	private readonly MenuInput input = new MenuInput();

	public Vector2 InteractionPosition => (Vector2)transform.position + interactionPoint;

	private void Update()
	{
		Map map = Map.Current;
		if (map == null || map.players == null) return;
		if (MapBasicStartUI.Current != null && MapBasicStartUI.Current.IsOpen) return;
		foreach (MapPlayerController p in map.players)
		{
			if (p == null) continue;
			if (Vector2.Distance(p.transform.position, InteractionPosition) > interactionDistance) continue;
			if (input.Down(p.id, MenuAction.Accept))
			{
				Activate();
				return;
			}
		}
	}

	// Shows the level's start card; without one the level opens at once.
	public void Activate()
	{
		if (MapBasicStartUI.Current != null)
			MapBasicStartUI.Current.Open(this);
		else
			Enter(Level.Mode.Normal);
	}

	// Opens the level, remembering where the players come back to.
	public void Enter(Level.Mode mode)
	{
		Vector2 at = transform.position;
		Map.HasReturn = true;
		Map.ReturnMap = PlayerData.Data.CurrentMap;
		Map.ReturnSingle = at + returnPositions.singlePlayer;
		Map.ReturnOne = at + returnPositions.playerOne;
		Map.ReturnTwo = at + returnPositions.playerTwo;
		SceneLoader.LoadLevel(level, mode);
	}
}

// The card shown before a level: its title, then accept opens the level and cancel closes it.
public class MapBasicStartUI : MonoBehaviour
{
	public static MapBasicStartUI Current { get; private set; }

	public Text title;
	public Level.Mode mode = Level.Mode.Normal;
	public MapLevelLoader loader;

	private readonly MenuInput input = new MenuInput();
	private int openedFrame;

	public bool IsOpen { get; private set; }

	private void Awake()
	{
		Current = this;
		if (title == null)
		{
			var go = new GameObject("Title", typeof(RectTransform));
			go.transform.SetParent(transform, false);
			title = go.AddComponent<Text>();
		}
		title.gameObject.SetActive(IsOpen);
	}

	private void OnDestroy()
	{
		if (Current == this) Current = null;
	}

	public void Open(MapLevelLoader loader)
	{
		this.loader = loader;
		IsOpen = true;
		openedFrame = Time.frameCount;
		title.gameObject.SetActive(true);
		InitUI(loader.levelTitle);
	}

	public void InitUI(string level)
	{
		title.text = Localization.Translate(level).text;
	}

	private void Update()
	{
		// The press that opened the card still reads as down for a frame.
		if (!IsOpen || Time.frameCount <= openedFrame + 1) return;
		PlayerId p = PlayerId.PlayerOne;
		if (input.Down(p, MenuAction.Accept)) Confirm();
		else if (input.Down(p, MenuAction.Cancel)) Close();
	}

	public void Confirm()
	{
		if (!IsOpen || loader == null) return;
		IsOpen = false;
		loader.Enter(mode);
	}

	public void Close()
	{
		IsOpen = false;
		title.gameObject.SetActive(false);
	}
}

// A map object that depends on a level: when the map is reached from that level won and its
// condition holds, it reacts (once per visit).
public abstract class AbstractMapLevelDependentEntity : MonoBehaviour
{
	public Levels level;

	protected virtual void Start()
	{
		Map map = Map.Current;
		if (map != null && map.cameFromLevel && map.cameFromWin && map.cameFrom == level && ValidateCondition())
		{
			OnConditionMet();
		}
	}

	protected virtual bool ValidateCondition()
	{
		return true;
	}

	protected virtual void OnConditionMet() { }
}

// A mausoleum on the map: when its super has been won, the map shows the super notification.
public class MapLevelMausoleumEntity : AbstractMapLevelDependentEntity
{
	[SerializeField]
	private Super superUnlock;

	public Animator animator;

	public Super SuperUnlock => superUnlock;

	protected override bool ValidateCondition()
	{
		return PlayerData.Data.IsUnlocked(PlayerId.Any, superUnlock);
	}

	protected override void OnConditionMet()
	{
		if (animator != null) animator.SetTrigger("Unlock");
		if (MapEventNotification.Current != null) MapEventNotification.Current.ShowEvent(MapEventNotification.Type.Super);
	}

	// The map's mausoleum: sprite, animator, edge collider and its level node as a child.
	public static MapLevelMausoleumEntity Create(Transform parent, Vector2 at, int number, Super super)
	{
		var go = new GameObject("Mausoleum_" + number);
		go.transform.SetParent(parent, false);
		go.transform.position = at;
		var e = go.AddComponent<MapLevelMausoleumEntity>();
		e.level = Levels.Mausoleum;
		e.superUnlock = super;
		var r = go.AddComponent<SpriteRenderer>();
		r.sprite = MetaArt.Solid("map_mausoleum", 24, 24, new Color32(150, 150, 170, 255));
		r.sortingOrder = 300;
		e.animator = go.AddComponent<Animator>();
		var edge = go.AddComponent<EdgeCollider2D>();

		var node = new GameObject("LevelLoader");
		node.transform.SetParent(go.transform, false);
		var l = node.AddComponent<MapLevelLoader>();
		l.level = Levels.Mausoleum;
		l.levelTitle = "Mausoleum_" + number;
		l.interactionPoint = new Vector2(0f, -0.5f);
		l.interactionDistance = 0.6f;
		l.returnPositions.singlePlayer = new Vector2(0f, -0.5f);
		l.returnPositions.playerOne = new Vector2(-0.3f, -0.5f);
		l.returnPositions.playerTwo = new Vector2(0.3f, -0.5f);
		return e;
	}
}
