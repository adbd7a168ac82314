// Plain stand-in for the game's results screen (WinScreen): after a win it counts up its
// tickers (time, HP bonus, parries, super meter, skill level) one after another, then shows the
// continue prompt; accept then goes back to the map.
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WinScreenTicker : MonoBehaviour
{
	public Text valueText;
	public float value;
	public float target;

	// Counts from zero to the target over the given seconds.
	public IEnumerator TickUp(float target, float seconds)
	{
		this.target = target;
		value = 0f;
		for (float t = 0f; t < seconds; t += Time.deltaTime)
		{
			value = Mathf.Lerp(0f, target, t / seconds);
			Show();
			yield return null;
		}
		value = target;
		Show();
	}

	private void Show()
	{
		if (valueText != null) valueText.text = Mathf.RoundToInt(value).ToString();
	}
}

public class WinScreen : MonoBehaviour
{
	public const float TickSeconds = 0.3f;
	public const float Spacing = 40f;

	[SerializeField] private WinScreenTicker timeTicker;
	[SerializeField] private WinScreenTicker hitsTicker;
	[SerializeField] private WinScreenTicker parriesTicker;
	[SerializeField] private WinScreenTicker superMeterTicker;
	[SerializeField] private WinScreenTicker difficultyTicker;
	[SerializeField] private GameObject continuePrompt;
	[SerializeField] private LocalizationHelper spiritStockLabelLocalizationHelper;

	private readonly MenuInput input = new MenuInput();

	public bool Done { get; private set; }

	private void Awake()
	{
		if (timeTicker != null) return;
		timeTicker = Ticker("Time", "ResultsMenuTime", 0);
		hitsTicker = Ticker("Hits", "ResultsMenuHits", 1);
		parriesTicker = Ticker("Parries", "ResultsMenuParry", 2);
		superMeterTicker = Ticker("SuperMeter", "ResultsMenuSuperMeter", 3);
		difficultyTicker = Ticker("Difficulty", "ResultsMenuDifficulty", 4);
		spiritStockLabelLocalizationHelper = Label("SpiritStockLabel", "ResultsMenuSpiritStock", new Vector2(0f, Spacing));
		continuePrompt = Label("ContinuePrompt", "ResultsMenuContinue", new Vector2(0f, -Spacing * 7f)).gameObject;
		continuePrompt.SetActive(false);
		StartCoroutine(Count());
	}

	private WinScreenTicker Ticker(string name, string key, int row)
	{
		LocalizationHelper label = Label(name + "Label", key, new Vector2(-100f, -Spacing * row));
		var go = new GameObject(name + "Ticker", typeof(RectTransform));
		go.transform.SetParent(transform, false);
		((RectTransform)go.transform).anchoredPosition = new Vector2(100f, -Spacing * row);
		var ticker = go.AddComponent<WinScreenTicker>();
		ticker.valueText = go.AddComponent<Text>();
		return ticker;
	}

	private LocalizationHelper Label(string name, string key, Vector2 at)
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(transform, false);
		((RectTransform)go.transform).anchoredPosition = at;
		go.AddComponent<Text>();
		var helper = go.AddComponent<LocalizationHelper>();
		helper.key = key;
		helper.ApplyTranslation();
		return helper;
	}

	// The tickers run in turn from the level's scoring data, then the prompt shows.
	private IEnumerator Count()
	{
		LevelScoringData score = Level.ScoringData;
		Level level = Level.Current;
		float time = score != null ? score.time : 0f;
		float hits = score != null ? Mathf.Max(0, 3 - score.numTimesHit) : 0f;
		float parries = score != null ? score.numParries : 0f;
		float super = score != null ? score.superMeterUsed : 0f;
		float difficulty = level != null ? (int)level.mode + 1 : 0f;
		yield return timeTicker.TickUp(time, TickSeconds);
		yield return hitsTicker.TickUp(hits, TickSeconds);
		yield return parriesTicker.TickUp(parries, TickSeconds);
		yield return superMeterTicker.TickUp(super, TickSeconds);
		yield return difficultyTicker.TickUp(difficulty, TickSeconds);
		continuePrompt.SetActive(true);
		Done = true;
	}

	private void Update()
	{
		if (Done && input.Down(PlayerId.PlayerOne, MenuAction.Accept))
			GameHost.OpenMap(PlayerData.Data.CurrentMap);
	}
}
