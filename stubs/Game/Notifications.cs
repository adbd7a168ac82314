// Plain stand-in for the map's event notification (MapEventNotification): a panel that shows
// an event for a few seconds; for a new super, the three super cup strips (AnimatedUISprite)
// play on it.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Plays a strip of sprites on a UI image.
public class AnimatedUISprite : MonoBehaviour
{
	public Sprite[] Sprites { get; set; }
	public Image UIImage { get; set; }
	public float fps = 12f;

	private float time;

	private void OnEnable()
	{
		time = 0f;
		Show();
	}

	private void Update()
	{
		time += Time.unscaledDeltaTime;
		Show();
	}

	private void Show()
	{
		if (UIImage == null || Sprites == null || Sprites.Length == 0) return;
		UIImage.sprite = Sprites[(int)(time * fps) % Sprites.Length];
	}
}

public class MapEventNotification : MonoBehaviour
{
	public enum Type { Super, Coin }

	public static MapEventNotification Current { get; private set; }

	public const float ShowSeconds = 3f;

	public GameObject panel;
	public Text label;
	[SerializeField] private GameObject super1;
	[SerializeField] private GameObject super2;
	[SerializeField] private GameObject super3;

	// Every event shown, in order.
	public readonly List<Type> Shown = new List<Type>();

	public bool Showing { get; private set; }

	private readonly Queue<Type> queue = new Queue<Type>();

	private void Awake()
	{
		Current = this;
		if (panel == null) Build();
		panel.SetActive(false);
	}

	private void OnDestroy()
	{
		if (Current == this) Current = null;
	}

	private void Build()
	{
		panel = new GameObject("Panel", typeof(RectTransform));
		panel.transform.SetParent(transform, false);
		var l = new GameObject("Label", typeof(RectTransform));
		l.transform.SetParent(panel.transform, false);
		label = l.AddComponent<Text>();
		super1 = Strip("Super1", 0);
		super2 = Strip("Super2", 1);
		super3 = Strip("Super3", 2);
	}

	private GameObject Strip(string name, int k)
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(panel.transform, false);
		var image = go.AddComponent<Image>();
		var anim = go.AddComponent<AnimatedUISprite>();
		anim.Sprites = MetaArt.SuperCupStrip(k);
		anim.UIImage = image;
		image.sprite = anim.Sprites[0];
		return go;
	}

	// Events wait their turn while one is showing.
	public void ShowEvent(Type eventType)
	{
		if (Showing) queue.Enqueue(eventType);
		else InternalShowEvent(eventType);
	}

	private void InternalShowEvent(Type eventType)
	{
		Showing = true;
		Shown.Add(eventType);
		panel.SetActive(true);
		label.text = eventType.ToString();
		bool super = eventType == Type.Super;
		super1.SetActive(super);
		super2.SetActive(super);
		super3.SetActive(super);
		StartCoroutine(Hide());
	}

	private IEnumerator Hide()
	{
		for (float t = 0f; t < ShowSeconds; t += Time.unscaledDeltaTime)
			yield return null;
		panel.SetActive(false);
		Showing = false;
		if (queue.Count > 0) InternalShowEvent(queue.Dequeue());
	}
}
