// Plain stand-in for the game's level HUD: one card per player made from an inactive template,
// each with the player's hearts, weapon icon and super cards that fill with the meter.
using UnityEngine;
using UnityEngine.UI;

public class LevelHUD : MonoBehaviour
{
    public static LevelHUD Current { get; private set; }

    private LevelHUDPlayer levelHudTemplate;
    private LevelHUDPlayer cuphead;
    private LevelHUDPlayer mugman;
    private RectTransform cards;

    private void Awake()
    {
        Current = this;
    }

    private void OnDestroy()
    {
        if (Current == this) Current = null;
    }

    // The HUD's parts: the row the cards sit in and the inactive card template.
    internal static LevelHUD Build()
    {
        var go = new GameObject("LevelHUD", typeof(RectTransform));
        var hud = go.AddComponent<LevelHUD>();
        var row = new GameObject("Cards", typeof(RectTransform));
        row.transform.SetParent(go.transform, false);
        hud.cards = (RectTransform)row.transform;
        hud.levelHudTemplate = LevelHUDPlayer.BuildTemplate(hud.cards);
        return hud;
    }

    // A card for each human player in play.
    internal void LevelInit()
    {
        var one = PlayerManager.GetPlayer(PlayerId.PlayerOne) as LevelPlayerController;
        if (one != null) cuphead = MakeCard(one, false);
        var two = PlayerManager.GetPlayer(PlayerId.PlayerTwo) as LevelPlayerController;
        if (two != null) mugman = MakeCard(two, true);
    }

    private LevelHUDPlayer MakeCard(LevelPlayerController player, bool playerTwo)
    {
        LevelHUDPlayer card = Instantiate(levelHudTemplate);
        card.name = player.id.ToString() + "Card";
        card.transform.SetParent(cards, false);
        card.gameObject.SetActive(true);
        card.Init(player, playerTwo);
        return card;
    }

    internal static void Clear() { Current = null; }
}

public class LevelHUDPlayer : MonoBehaviour
{
    public static readonly Vector2 PlayerOnePosition = new Vector2(20f, 20f);
    public static readonly Vector2 PlayerTwoPosition = new Vector2(140f, 20f);

    private LevelPlayerController player;
    private Text health;
    private LevelHUDWeapon weapon;
    private LevelHUDPlayerSuper super;

    public LevelPlayerController Player => player;

    internal static LevelHUDPlayer BuildTemplate(Transform parent)
    {
        var go = new GameObject("LevelHUDPlayer", typeof(RectTransform));
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        var card = go.AddComponent<LevelHUDPlayer>();

        var hp = new GameObject("Health", typeof(RectTransform));
        hp.transform.SetParent(go.transform, false);
        card.health = hp.AddComponent<Text>();

        var w = new GameObject("Weapon", typeof(RectTransform));
        w.transform.SetParent(go.transform, false);
        ((RectTransform)w.transform).anchoredPosition = new Vector2(0f, 30f);
        w.AddComponent<Image>();
        card.weapon = w.AddComponent<LevelHUDWeapon>();
        card.weapon.animator = w.AddComponent<Animator>();

        var s = new GameObject("Super", typeof(RectTransform));
        s.transform.SetParent(go.transform, false);
        ((RectTransform)s.transform).anchoredPosition = new Vector2(40f, 0f);
        card.super = LevelHUDPlayerSuper.BuildInto(s);
        ((RectTransform)go.transform).anchoredPosition = PlayerOnePosition;
        return card;
    }

    public void Init(LevelPlayerController player, bool isPlayerTwo)
    {
        this.player = player;
        // Parts are looked up again: the card may be a copy of the template.
        if (health == null) health = transform.Find("Health")?.GetComponent<Text>();
        if (weapon == null) weapon = GetComponentInChildren<LevelHUDWeapon>(true);
        if (super == null) super = GetComponentInChildren<LevelHUDPlayerSuper>(true);
        if (isPlayerTwo) SetupPlayerTwo();

        if (player != null && player.stats != null)
        {
            player.stats.OnHealthChangedEvent += OnHealthChanged;
            OnHealthChanged(player.stats.Health, player.stats.HealthMax);
        }
        if (player != null && player.weaponManager != null)
        {
            player.weaponManager.OnWeaponChangeEvent += OnWeaponChanged;
            if (weapon != null) weapon.SetIcon(player.weaponManager.CurrentWeaponId);
        }
        if (super != null) super.Init(player);
    }

    // Player two's card sits to the right of player one's.
    private void SetupPlayerTwo()
    {
        ((RectTransform)transform).anchoredPosition = PlayerTwoPosition;
    }

    private void OnHealthChanged(int hp, int max)
    {
        if (health != null) health.text = "HP. " + hp;
    }

    private void OnWeaponChanged(Weapon w)
    {
        if (weapon != null) weapon.SetIcon(w);
    }

    private void OnDestroy()
    {
        if (player == null) return;
        if (player.stats != null) player.stats.OnHealthChangedEvent -= OnHealthChanged;
        if (player.weaponManager != null) player.weaponManager.OnWeaponChangeEvent -= OnWeaponChanged;
    }
}

// The row of super cards: each holds one EX cost of meter.
public class LevelHUDPlayerSuper : MonoBehaviour
{
    public const int CardCount = 5;
    public const float CardSpacing = 18f;

    private LevelHUDPlayerSuperCard[] cards;
    private PlayerStatsManager stats;

    private AbstractPlayerController _player { get; set; }

    internal static LevelHUDPlayerSuper BuildInto(GameObject go)
    {
        var s = go.AddComponent<LevelHUDPlayerSuper>();
        s.cards = new LevelHUDPlayerSuperCard[CardCount];
        for (int i = 0; i < CardCount; i++)
        {
            var c = new GameObject("Card" + i, typeof(RectTransform));
            c.transform.SetParent(go.transform, false);
            ((RectTransform)c.transform).anchoredPosition = new Vector2(CardSpacing * i, 0f);
            c.AddComponent<Image>();
            c.AddComponent<Animator>();
            s.cards[i] = c.AddComponent<LevelHUDPlayerSuperCard>();
        }
        return s;
    }

    public void Init(AbstractPlayerController player)
    {
        _player = player;
        if (cards == null || cards.Length == 0) cards = GetComponentsInChildren<LevelHUDPlayerSuperCard>(true);
        stats = player != null ? player.stats : null;
        float exCost = stats != null ? stats.ExCost : 10f;
        foreach (LevelHUDPlayerSuperCard c in cards) c.Init(player != null ? player.id : PlayerId.PlayerOne, exCost);
        if (stats != null)
        {
            stats.OnSuperChangedEvent += OnSuperChanged;
            OnSuperChanged(stats.SuperMeter, stats.SuperMeterMax, false);
        }
    }

    private void OnSuperChanged(float meter, float max, bool playEffect)
    {
        if (cards == null || stats == null) return;
        for (int i = 0; i < cards.Length; i++)
            if (cards[i] != null) cards[i].SetAmount(Mathf.Clamp(meter - i * stats.ExCost, 0f, stats.ExCost));
    }

    private void OnDestroy()
    {
        if (stats != null) stats.OnSuperChangedEvent -= OnSuperChanged;
    }
}

// One super card: its picture fills with the meter it holds.
public class LevelHUDPlayerSuperCard : MonoBehaviour
{
    public Animator animator;
    private Image image;
    private PlayerId playerId;
    private float exCost = 10f;

    public float Amount { get; private set; }
    public RectTransform rectTransform => (RectTransform)transform;

    private void Awake()
    {
        FindParts();
    }

    private void FindParts()
    {
        if (image == null) image = GetComponent<Image>();
        if (animator == null) animator = GetComponent<Animator>();
    }

    public void Init(PlayerId playerId, float exCost)
    {
        FindParts();
        this.playerId = playerId;
        this.exCost = exCost > 0f ? exCost : 10f;
        SetAmount(0f);
    }

    public void SetAmount(float amount)
    {
        bool wasFull = Amount >= exCost;
        Amount = amount;
        if (image != null) image.fillAmount = Mathf.Clamp01(amount / exCost);
        // The card flips over when it fills.
        if (animator != null && animator.enabled && !wasFull && amount >= exCost) animator.SetTrigger("Full");
    }
}

// The weapon icon on a player's card.
public class LevelHUDWeapon : MonoBehaviour
{
    public Animator animator;

    public Weapon Icon { get; private set; } = Weapon.None;

    public void SetIcon(Weapon weapon)
    {
        Icon = weapon;
        if (animator != null)
        {
            animator.Play(weapon.ToString());
        }
    }
}
