// Plain stand-in for the game's players: the controller made by Create (stats, weapons, motor,
// animation, hitbox, death burst), its pad read each fixed step from PlayerManager, walking,
// jumping, ducking, dashing and aiming, hurt by enemy shots, death and joining a level.
using System;
using UnityEngine;

// The pad actions the game reads (Rewired action ids); partial so the menus can name theirs.
public static partial class PadAction
{
    public const int MoveX = 0, MoveY = 1, Jump = 2, Shoot = 3, Super = 4, Switch = 5, Lock = 6, Dash = 7, Pause = 8;
}

// One fixed step's reading of a player's pad.
public struct PadState
{
    public float x, y;
    public bool jump, jumpDown, shoot, superDown, switchDown, lockHeld, dashDown, pauseDown;

    public static PadState Read(Rewired.Player p)
    {
        var s = new PadState();
        if (p == null) return s;
        s.x = p.GetAxis(PadAction.MoveX);
        s.y = p.GetAxis(PadAction.MoveY);
        s.jump = p.GetButton(PadAction.Jump);
        s.jumpDown = p.GetButtonDown(PadAction.Jump);
        s.shoot = p.GetButton(PadAction.Shoot);
        s.superDown = p.GetButtonDown(PadAction.Super);
        s.switchDown = p.GetButtonDown(PadAction.Switch);
        s.lockHeld = p.GetButton(PadAction.Lock);
        s.dashDown = p.GetButtonDown(PadAction.Dash);
        s.pauseDown = p.GetButtonDown(PadAction.Pause);
        return s;
    }

    // -1, 0 or 1 past the stick's dead zone.
    public static int Digital(float v) => v > 0.35f ? 1 : v < -0.35f ? -1 : 0;
}

public abstract class AbstractPlayerController : MonoBehaviour
{
    public PlayerId id;
    public PlayerMode mode;
    public PlayerStatsManager stats;

    public bool IsDead { get; protected set; }

    public virtual Vector3 center => transform.position;

    // Builds a whole player for the given mode, registered with PlayerManager and set up from the
    // save's loadout for this id.
    public static AbstractPlayerController Create(PlayerId id, Vector2 pos, PlayerMode mode)
    {
        var go = new GameObject(id.ToString());
        go.SetActive(false);
        go.tag = "Player";
        go.transform.position = pos;
        AbstractPlayerController p = mode == PlayerMode.Plane
            ? go.AddComponent<PlanePlayerController>()
            : (AbstractPlayerController)go.AddComponent<LevelPlayerController>();
        p.id = id;
        p.mode = mode;
        p.Build();
        PlayerManager.Register(p);
        go.SetActive(true);
        p.Init();
        return p;
    }

    // Adds the parts (while the object is still inactive).
    protected virtual void Build()
    {
        stats = gameObject.AddComponent<PlayerStatsManager>();
    }

    // Sets the parts up once they are awake.
    protected virtual void Init()
    {
        stats.LevelInit();
    }
}

public class LevelPlayerController : AbstractPlayerController
{
    public const float Width = 60f;
    public const float Height = 110f;

    public LevelPlayerMotor motor;
    public LevelPlayerWeaponManager weaponManager;
    public LevelPlayerAnimationController animationController;
    public Animator animator;
    public bool levelStarted;

    private PlayerDeathEffect deathEffect;
    private BoxCollider2D hitbox;
    private bool paused;

    // This step's pad.
    public PadState Pad { get; private set; }
    public bool IsPaused => paused;

    public override Vector3 center =>
        transform.position + new Vector3(0f, motor != null && motor.Ducking ? Height * 0.3f : Height * 0.5f, 0f);

    protected override void Build()
    {
        base.Build();
        var body = new GameObject("Sprite");
        body.transform.SetParent(transform, false);
        body.transform.localPosition = new Vector3(0f, Height * 0.5f, 0f);
        var sr = body.AddComponent<SpriteRenderer>();
        sr.sortingLayerName = "Player";

        animator = gameObject.AddComponent<Animator>();
        gameObject.AddComponent<AnimationHelper>();
        animationController = gameObject.AddComponent<LevelPlayerAnimationController>();
        animationController.spriteRenderer = sr;
        motor = gameObject.AddComponent<LevelPlayerMotor>();
        weaponManager = gameObject.AddComponent<LevelPlayerWeaponManager>();

        hitbox = gameObject.AddComponent<BoxCollider2D>();
        hitbox.isTrigger = true;
        hitbox.size = new Vector2(Width, Height);
        hitbox.offset = new Vector2(0f, Height * 0.5f);
        var rb = gameObject.AddComponent<Rigidbody2D>();
        rb.isKinematic = true;
        rb.gravityScale = 0f;
        gameObject.AddComponent<DamageReceiver>().type = DamageReceiver.Type.Player;

        deathEffect = PlayerDeathEffect.Build(transform);
    }

    protected override void Init()
    {
        base.Init();
        stats.OnPlayerDeathEvent += OnDeath;
        weaponManager.LevelInit(this);
    }

    // The level has begun: the pad now drives the player.
    public void LevelStart()
    {
        levelStarted = true;
    }

    // Joins a level already under way, at the given spot.
    public void LevelJoin(Vector2 pos)
    {
        transform.position = pos;
        PlayerJoinEffect.Create(pos, id);
        AudioManager.Play("player_spawn");
        levelStarted = true;
    }

    private void FixedUpdate()
    {
        Pad = PadState.Read(PlayerManager.GetPlayerInput(id));
        if (Pad.pauseDown && levelStarted && !IsDead && Level.Current != null && !Level.Current.Ending)
        {
            if (PauseManager.state == PauseManager.State.Paused) PauseManager.Unpause();
            else PauseManager.Pause();
        }
        if (!levelStarted || IsDead || paused || PauseManager.state == PauseManager.State.Paused) return;
        float dt = CupheadTime.FixedDelta;
        motor.Step(Pad, dt);
        weaponManager.Step(Pad, dt);
    }

    // Enemy shots hurt on contact.
    private void OnTriggerEnter2D(Collider2D col) { Touch(col); }
    private void OnTriggerStay2D(Collider2D col) { Touch(col); }

    private void Touch(Collider2D col)
    {
        if (IsDead || col == null || !levelStarted) return;
        if (col.CompareTag(AbstractProjectile.EnemyProjectileTag)) stats.TakeDamage();
    }

    // Stops this player only (its motor, weapons and animator).
    public void PauseAll()
    {
        paused = true;
        AnimationHelper h = GetComponent<AnimationHelper>();
        if (h != null) h.LocalPaused = true;
    }

    public void UnpauseAll(bool forced)
    {
        paused = false;
        AnimationHelper h = GetComponent<AnimationHelper>();
        if (h != null) h.LocalPaused = false;
    }

    // The stats ran out of health: the death burst, and the player is out of play.
    private void OnDeath()
    {
        if (IsDead) return;
        IsDead = true;
        weaponManager.OnDeath();
        if (deathEffect != null) deathEffect.Play(this);
        if (animationController.spriteRenderer != null) animationController.spriteRenderer.enabled = false;
        hitbox.enabled = false;
        AudioManager.Play("player_die");
    }

    private void OnDestroy()
    {
        Vibrator.StopVibrating(id);
    }
}

// Moves a level player from its pad: walk, jump (shorter when let go early), duck, dash, and the
// lock that holds it in place to aim. Feet are at the transform's position.
public class LevelPlayerMotor : MonoBehaviour
{
    public const float WalkSpeed = 490f;
    public const float JumpSpeed = 1500f;
    public const float JumpCut = 450f;
    public const float Gravity = 4200f;
    public const float DashSpeed = 1100f;
    public const float DashTime = 0.3f;

    public Trilean2 TrueLookDirection { get; private set; } = new Trilean2(1, 0);
    public bool Grounded { get; private set; } = true;
    public bool Ducking { get; private set; }
    public bool Dashing { get; private set; }
    public bool Locked { get; private set; }
    public Vector2 velocity;

    private float dashLeft;
    private int dashDir = 1;
    private bool airDashUsed;

    private float Floor => Level.Current != null ? Level.Current.Ground : float.NegativeInfinity;

    internal void Step(PadState pad, float dt)
    {
        if (dt <= 0f) return;
        int ix = PadState.Digital(pad.x), iy = PadState.Digital(pad.y);
        Locked = pad.lockHeld;
        int look = ix != 0 ? ix : TrueLookDirection.x;
        TrueLookDirection = new Trilean2(look, iy);
        Vector3 pos = transform.position;

        if (!Dashing && pad.dashDown && (Grounded || !airDashUsed))
        {
            Dashing = true;
            dashLeft = DashTime;
            dashDir = look;
            if (!Grounded) airDashUsed = true;
            velocity.y = 0f;
        }

        if (Dashing)
        {
            Ducking = false;
            pos.x += dashDir * DashSpeed * dt;
            dashLeft -= dt;
            if (dashLeft <= 0f) Dashing = false;
        }
        else
        {
            Ducking = Grounded && iy < 0 && !Locked;
            if (pad.jumpDown && Grounded && !Locked)
            {
                velocity.y = JumpSpeed;
                Grounded = false;
                Ducking = false;
            }
            // Letting go of jump early makes a short hop.
            if (!Grounded && !pad.jump && velocity.y > JumpCut) velocity.y = JumpCut;
            velocity.x = Locked || Ducking ? 0f : ix * WalkSpeed;
            if (!Grounded) velocity.y -= Gravity * dt;
            pos.x += velocity.x * dt;
            pos.y += velocity.y * dt;
        }

        float floor = Floor;
        if (pos.y <= floor)
        {
            pos.y = floor;
            velocity.y = 0f;
            Grounded = true;
            airDashUsed = false;
        }
        else if (!Dashing && velocity.y == 0f && Grounded && pos.y > floor + 0.01f)
            Grounded = false;

        if (Level.Current != null)
            pos.x = Mathf.Clamp(pos.x, Level.Current.Left + LevelPlayerController.Width * 0.5f, Level.Current.Right - LevelPlayerController.Width * 0.5f);
        transform.position = pos;
    }
}

// The player's looks: its sprite, and the flash the healing charm shows.
public class LevelPlayerAnimationController : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;

    public int HealerCharmFlashes { get; private set; }

    public void OnHealerCharm()
    {
        HealerCharmFlashes++;
        Animator a = GetComponent<Animator>();
        if (a != null) a.SetTrigger("OnHealerCharm");
    }
}

// A player in a plane level: only stats and looks here.
public class PlanePlayerController : AbstractPlayerController
{
    public PlanePlayerAnimationController animationController;

    protected override void Build()
    {
        base.Build();
        animationController = gameObject.AddComponent<PlanePlayerAnimationController>();
    }
}

public class PlanePlayerAnimationController : MonoBehaviour
{
    public int HealerCharmFlashes { get; private set; }

    public void OnHealerCharm() { HealerCharmFlashes++; }
}

// The puff a player appears in when joining a level under way; its picture goes by the slot
// (player one's art is Cuphead's, player two's Mugman's).
public class PlayerJoinEffect : MonoBehaviour
{
    public PlayerId playerId;
    public string character;

    public static PlayerJoinEffect Create(Vector2 pos, PlayerId playerId)
    {
        var go = new GameObject("PlayerJoinEffect");
        go.transform.position = pos;
        go.AddComponent<SpriteRenderer>();
        var fx = go.AddComponent<PlayerJoinEffect>();
        fx.playerId = playerId;
        fx.character = playerId == PlayerId.PlayerOne ? "cuphead" : "mugman";
        Destroy(go, 1f);
        return fx;
    }
}

// Holds the player's death burst, made fresh from its prefab at each death.
public class PlayerDeathEffect : MonoBehaviour
{
    public LevelPlayerDeathEffect explosionPrefab;

    public static string CharacterOf(PlayerId id, bool chalice)
    {
        if (chalice) return "chalice";
        bool mugman = id == PlayerId.PlayerOne ? PlayerManager.player1IsMugman : !PlayerManager.player1IsMugman;
        return mugman ? "mugman" : "cuphead";
    }

    internal static PlayerDeathEffect Build(Transform player)
    {
        var go = new GameObject("DeathEffect");
        go.transform.SetParent(player, false);
        var de = go.AddComponent<PlayerDeathEffect>();
        de.explosionPrefab = LevelPlayerDeathEffect.BuildPrefab(go.transform);
        return de;
    }

    internal void Play(LevelPlayerController player)
    {
        if (explosionPrefab == null) return;
        LevelPlayerDeathEffect fx = Instantiate(explosionPrefab);
        fx.Init(player.transform.position, player.id, player.motor.Grounded);
    }
}

// The burst a player dies in, with one picture per character; Init shows the player's own.
public class LevelPlayerDeathEffect : MonoBehaviour
{
    private const float Life = 2f;

    private SpriteRenderer cuphead;
    private SpriteRenderer mugman;
    private SpriteRenderer chalice;

    internal static LevelPlayerDeathEffect BuildPrefab(Transform parent)
    {
        var go = new GameObject("DeathExplosion");
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        var fx = go.AddComponent<LevelPlayerDeathEffect>();
        fx.cuphead = Part(go.transform, "Cuphead");
        fx.mugman = Part(go.transform, "Mugman");
        fx.chalice = Part(go.transform, "Chalice");
        return fx;
    }

    private static SpriteRenderer Part(Transform parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<SpriteRenderer>();
    }

    public void Init(Vector3 pos, PlayerId playerId, bool isGrounded)
    {
        transform.SetParent(null, false);
        transform.position = pos;
        AbstractPlayerController p = PlayerManager.GetPlayer(playerId);
        string who = PlayerDeathEffect.CharacterOf(playerId, p != null && p.stats != null && p.stats.isChalice);
        if (cuphead != null) cuphead.enabled = who == "cuphead";
        if (mugman != null) mugman.enabled = who == "mugman";
        if (chalice != null) chalice.enabled = who == "chalice";
        gameObject.SetActive(true);
        Destroy(gameObject, Life);
    }
}
