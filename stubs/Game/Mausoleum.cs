// Plain stand-in for the game's mausoleum level (MausoleumLevel): ghosts fly at the urn in
// waves timed by the level's properties (per mode); once every wave has come and gone the level
// is won, which gives the players the mausoleum's super.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class MausoleumLevelProperties
{
	public State[] states;

	public class State
	{
		public RegularGhost regularGhost;
		public CircleGhost circleGhost;
	}

	public class RegularGhost : AbstractLevelPropertyGroup
	{
		public float speed;
		public string[] delayString;
	}

	public class CircleGhost : AbstractLevelPropertyGroup
	{
		public float speed;
		public float spawnDelay;
		public string[] delayString;
	}

	public static MausoleumLevelProperties GetMode(Level.Mode mode)
	{
		switch (mode)
		{
			case Level.Mode.Easy:
				return Make(200f, new[] { "1.2,1.2" }, 150f, 1.5f, new[] { "1.5" });
			case Level.Mode.Hard:
				return Make(300f, new[] { "0.8,0.8,0.8", "1,1" }, 220f, 1f, new[] { "1,1" });
			default:
				return Make(250f, new[] { "1,1,1" }, 180f, 1.2f, new[] { "1.2,1.2" });
		}
	}

	private static MausoleumLevelProperties Make(float speed, string[] delays, float circleSpeed, float circleDelay, string[] circleDelays)
	{
		var state = new State
		{
			regularGhost = new RegularGhost { speed = speed, delayString = delays },
			circleGhost = new CircleGhost { speed = circleSpeed, spawnDelay = circleDelay, delayString = circleDelays },
		};
		return new MausoleumLevelProperties { states = new[] { state } };
	}
}

public class MausoleumLevel : Level
{
	// Which stock super each world's mausoleum holds.
	public static Super StockSuper(Scenes map)
	{
		switch (map)
		{
			case Scenes.scene_map_world_2: return (Super)1495012282;
			case Scenes.scene_map_world_3: return (Super)1467617939;
			default: return (Super)1456815409;
		}
	}

	private bool noChalice;
	private Animator helpSignAnimator;
	private Animator currentUrnAnimator;
	private Super super = Super.None;
	private MausoleumLevelProperties properties;

	private readonly List<MausoleumGhost> ghosts = new List<MausoleumGhost>();

	public Super LevelSuper => super;
	public MausoleumLevelProperties Properties => properties;
	public Vector2 UrnPosition => new Vector2(0f, Ground + 60f);
	public int GhostsSpawned { get; private set; }

	protected override void Awake()
	{
		var sign = new GameObject("HelpSign");
		sign.transform.SetParent(transform, false);
		helpSignAnimator = sign.AddComponent<Animator>();
		var urn = new GameObject("Urn");
		urn.transform.SetParent(transform, false);
		currentUrnAnimator = urn.AddComponent<Animator>();

		// With this mausoleum's super already owned the urn is spent: no glow, no help sign, and
		// the chalice stays out.
		noChalice = PlayerData.Data.IsUnlocked(PlayerId.Any, StockSuper(PlayerData.Data.CurrentMap));
		sign.SetActive(!noChalice);
		if (noChalice) currentUrnAnimator.SetTrigger("NoGlow");
		base.Awake();
	}

	protected override void PartialInit()
	{
		base.PartialInit();
		properties = MausoleumLevelProperties.GetMode(mode);
	}

	protected override void Start()
	{
		super = StockSuper(PlayerData.Data.CurrentMap);
		BlockChaliceCharm = new[] { noChalice, noChalice };
		base.Start();
		StartCoroutine(Waves());
	}

	// Each group spawns a ghost after each delay of its delay strings, all groups at once; the
	// level is won when every ghost has been spawned and none is left.
	private IEnumerator Waves()
	{
		var groups = new List<IEnumerator>();
		MausoleumLevelProperties.State state = properties.states[0];
		groups.Add(Spawner(state.regularGhost.delayString, 0f, state.regularGhost.speed, Left));
		groups.Add(Spawner(state.circleGhost.delayString, state.circleGhost.spawnDelay, state.circleGhost.speed, Right));
		bool running = true;
		while (running)
		{
			running = false;
			foreach (IEnumerator g in groups)
				if (g.MoveNext()) running = true;
			yield return null;
		}
		while (ghosts.Exists(x => x != null))
			yield return null;
		if (!Ending) zHack_OnWin();
	}

	private IEnumerator Spawner(string[] delayString, float firstDelay, float speed, float fromX)
	{
		for (float t = 0f; t < firstDelay; t += CupheadTime.Delta)
			yield return null;
		foreach (string list in delayString)
			foreach (string d in list.Split(','))
			{
				float delay = float.Parse(d, CultureInfo.InvariantCulture);
				for (float t = 0f; t < delay; t += CupheadTime.Delta)
					yield return null;
				ghosts.Add(MausoleumGhost.Spawn(this, new Vector2(fromX, UrnPosition.y + 150f), speed));
				GhostsSpawned++;
			}
	}

	// The win gives every player this mausoleum's super and counts the mausoleums won.
	protected override void OnWin()
	{
		base.OnWin();
		PlayerData.Data.Gift(PlayerId.PlayerOne, super);
		PlayerData.Data.Gift(PlayerId.PlayerTwo, super);
		Dialoguer.SetGlobalFloat(14, Dialoguer.GetGlobalFloat(14) + 1f);
	}
}

// A ghost flying straight at the urn; it is gone when it gets there.
public class MausoleumGhost : MonoBehaviour
{
	public float speed;
	public Vector2 target;

	public static MausoleumGhost Spawn(MausoleumLevel level, Vector2 at, float speed)
	{
		var go = new GameObject("MausoleumGhost");
		go.tag = "EnemyProjectile";
		go.transform.position = at;
		var g = go.AddComponent<MausoleumGhost>();
		g.speed = speed;
		g.target = level.UrnPosition;
		go.AddComponent<SpriteRenderer>().sprite = MetaArt.Solid("mausoleum_ghost", 12, 12, new Color32(200, 220, 255, 200));
		return g;
	}

	private void Update()
	{
		Vector2 p = transform.position;
		Vector2 d = target - p;
		float step = speed * CupheadTime.Delta;
		if (d.magnitude <= step)
		{
			Destroy(gameObject);
			return;
		}
		transform.position = p + d.normalized * step;
	}
}
