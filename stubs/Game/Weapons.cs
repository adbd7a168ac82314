// Plain stand-in for the game's level weapons: the weapon base class and the player's weapon
// manager (the prefab table, aiming, basic fire while shoot is held, weapon switch, EX on the
// super button when the meter holds a card, and the super when it is full).
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractLevelWeapon : MonoBehaviour
{
    protected LevelPlayerController player;
    protected LevelPlayerWeaponManager weaponManager;
    public Weapon id;

    // The shot this weapon fires; stock weapons make theirs when they wake.
    protected AbstractProjectile basicPrefab;

    protected virtual bool rapidFire => true;
    protected virtual float rapidFireRate => 0.1f;

    public bool RapidFire => rapidFire;
    public float RapidFireRate => rapidFireRate;

    public void Initialize(LevelPlayerWeaponManager weaponManager, Weapon id)
    {
        this.weaponManager = weaponManager;
        this.id = id;
        player = weaponManager != null ? weaponManager.GetComponent<LevelPlayerController>() : null;
    }

    public virtual void BeginBasic() { }
    public virtual void EndBasic() { }

    protected virtual AbstractProjectile fireBasic() { return null; }
    protected virtual AbstractProjectile fireEx() { return null; }

    // The manager's way in to the protected fire calls.
    public AbstractProjectile FireBasicShot() { return fireBasic(); }
    public AbstractProjectile FireExShot() { return fireEx(); }

    protected virtual void OnDestroy() { }

    // Player one and player two have their own loop sounds.
    protected void BasicSoundLoop(string playerOneSound, string playerTwoSound)
    {
        AudioManager.PlayLoop(player != null && player.id == PlayerId.PlayerTwo ? playerTwoSound : playerOneSound);
    }

    protected void StopLoopSound(string playerOneSound, string playerTwoSound)
    {
        AudioManager.Stop(playerOneSound);
        AudioManager.Stop(playerTwoSound);
    }

    // Hooked to this weapon's shots. A dealer owned by this player already told the stats of the
    // hit when it landed; any other is passed on here, so each hit reaches the stats once.
    public void OnDealDamage(float damage, DamageReceiver receiver, DamageDealer dealer)
    {
        if (player == null || player.stats == null) return;
        if (dealer != null && dealer.PlayerId == player.id) return;
        player.stats.OnDealDamage(damage, dealer);
    }
}

public class LevelPlayerWeaponManager : MonoBehaviour
{
    // How far from the player's middle shots and EX leave.
    public const float BulletDistance = 70f;
    public const float ExDistance = 90f;
    // How long the EX move holds the player's weapons.
    public const float ExTime = 0.3f;

    // The player's weapons, one of each, made under the given root.
    public class WeaponPrefabs
    {
        private LevelPlayerWeaponManager weaponManager;
        private Transform root;
        private Dictionary<Weapon, AbstractLevelWeapon> weapons;

        public void Init(LevelPlayerWeaponManager weaponManager, Transform root)
        {
            this.weaponManager = weaponManager;
            this.root = root;
            weapons = new Dictionary<Weapon, AbstractLevelWeapon>();
            foreach (KeyValuePair<Weapon, Type> kv in StockWeapon.Types)
            {
                var go = new GameObject(kv.Value.Name);
                go.transform.SetParent(root, false);
                var w = (AbstractLevelWeapon)go.AddComponent(kv.Value);
                w.Initialize(weaponManager, kv.Key);
                weapons[kv.Key] = w;
            }
        }

        public AbstractLevelWeapon GetWeapon(Weapon weapon)
        {
            AbstractLevelWeapon w;
            return weapons != null && weapons.TryGetValue(weapon, out w) && w != null ? w : null;
        }
    }

    // Whether an EX can start, and the one under way.
    public class ExState
    {
        public bool Able { get; set; } = true;
        public bool Firing { get; set; }
        public float TimeLeft { get; set; }
    }

    private ExState ex = new ExState();
    private WeaponPrefabs weaponPrefabs;
    private LevelPlayerController player;
    private Weapon currentWeapon = Weapon.None;
    private Vector2 aim = Vector2.right;
    private float fireTimer;
    private bool firedThisPress;

    public event Action OnSuperStart;
    public event Action OnSuperEnd;
    public event Action OnExStart;
    public event Action<Weapon> OnWeaponChangeEvent;

    public bool IsShooting { get; private set; }
    public AbstractLevelWeapon CurrentWeapon => weaponPrefabs != null ? weaponPrefabs.GetWeapon(currentWeapon) : null;
    public Weapon CurrentWeaponId => currentWeapon;
    public Vector2 Aim => aim;

    internal void LevelInit(LevelPlayerController player)
    {
        this.player = player;
        var root = new GameObject("Weapons");
        root.transform.SetParent(transform, false);
        weaponPrefabs = new WeaponPrefabs();
        weaponPrefabs.Init(this, root.transform);
        PlayerData.PlayerLoadouts.PlayerLoadout l = player.stats.Loadout;
        currentWeapon = l != null ? l.primaryWeapon : Weapon.None;
        if (CurrentWeapon == null && l != null) currentWeapon = l.secondaryWeapon;
        UpdateAim();
    }

    public AbstractLevelWeapon GetWeapon(Weapon weapon) => weaponPrefabs != null ? weaponPrefabs.GetWeapon(weapon) : null;

    // ---- aim ----

    // Points the gun from the pad: eight ways, never down on the ground, forward when ducking.
    public void UpdateAim()
    {
        if (player == null) player = GetComponent<LevelPlayerController>();
        if (player == null || player.motor == null) return;
        LevelPlayerMotor m = player.motor;
        int look = m.TrueLookDirection.x == 0 ? 1 : m.TrueLookDirection.x;
        int ix = PadState.Digital(player.Pad.x), iy = PadState.Digital(player.Pad.y);
        Vector2 d;
        if (m.Ducking || m.Dashing) d = new Vector2(look, 0f);
        else if (iy > 0) d = new Vector2(ix, 1f);
        else if (iy < 0 && !m.Grounded) d = new Vector2(ix, -1f);
        else if (iy < 0) d = new Vector2(look, -1f);
        else d = new Vector2(look, 0f);
        aim = d.normalized;
    }

    public Vector3 GetBulletPosition()
    {
        Vector3 c = player != null ? player.center : transform.position;
        return c + (Vector3)(aim * BulletDistance);
    }

    public float GetBulletRotation() => Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;

    // Shots facing left are flipped so their art stays upright.
    public Vector3 GetBulletScale() => new Vector3(1f, aim.x < 0f ? -1f : 1f, 1f);

    public Vector2 ExPosition
    {
        get
        {
            Vector3 c = player != null ? player.center : transform.position;
            return (Vector2)c + aim * ExDistance;
        }
    }

    // ---- the step ----

    internal void Step(PadState pad, float dt)
    {
        if (player == null) return;
        if (ex.Firing)
        {
            ex.TimeLeft -= dt;
            if (ex.TimeLeft <= 0f) _WeaponEndEx();
            return;
        }
        if (player.stats.State == PlayerStatsManager.PlayerState.Super)
        {
            if (IsShooting) EndBasic();
            return;
        }
        if (pad.switchDown) SwitchWeapon();
        if (pad.superDown)
        {
            if (player.stats.CanUseSuper)
            {
                StartSuper();
                return;
            }
            if (player.stats.CanUseEx && ex.Able)
            {
                StartEx();
                return;
            }
        }
        UpdateAim();

        AbstractLevelWeapon w = CurrentWeapon;
        if (w == null) return;
        if (pad.shoot)
        {
            if (!IsShooting)
            {
                IsShooting = true;
                fireTimer = 0f;
                firedThisPress = false;
                w.BeginBasic();
            }
            if (w.RapidFire)
            {
                fireTimer -= dt;
                // Fires at once, then every rapidFireRate seconds while held.
                int shots = 0;
                while (fireTimer <= 0.0001f && shots++ < 10)
                {
                    w.FireBasicShot();
                    fireTimer += Mathf.Max(0.01f, w.RapidFireRate);
                }
            }
            else if (!firedThisPress)
            {
                firedThisPress = true;
                w.FireBasicShot();
            }
        }
        else if (IsShooting)
            EndBasic();
    }

    private void EndBasic()
    {
        if (!IsShooting) return;
        IsShooting = false;
        AbstractLevelWeapon w = CurrentWeapon;
        if (w != null) w.EndBasic();
    }

    // Between primary and secondary, when there is a secondary.
    private void SwitchWeapon()
    {
        PlayerData.PlayerLoadouts.PlayerLoadout l = player.stats.Loadout;
        if (l == null) return;
        Weapon next = currentWeapon == l.primaryWeapon ? l.secondaryWeapon : l.primaryWeapon;
        if (next == currentWeapon || GetWeapon(next) == null) return;
        EndBasic();
        currentWeapon = next;
        AudioManager.Play("player_weapon_switch");
        if (OnWeaponChangeEvent != null) OnWeaponChangeEvent(next);
    }

    // ---- EX ----

    private void StartEx()
    {
        if (!ex.Able || CurrentWeapon == null) return;
        EndBasic();
        UpdateAim();
        ex.Able = false;
        ex.Firing = true;
        ex.TimeLeft = ExTime;
        if (OnExStart != null) OnExStart();
        _WeaponFireEx();
    }

    private void _WeaponFireEx()
    {
        AbstractLevelWeapon w = CurrentWeapon;
        if (w == null) return;
        w.FireExShot();
        player.stats.OnEx();
        if (Level.ScoringData != null) Level.ScoringData.superMeterUsed += 1;
    }

    private void _WeaponEndEx()
    {
        ex.Firing = false;
        ex.Able = true;
    }

    // ---- super ----

    private void StartSuper()
    {
        EndBasic();
        UpdateAim();
        player.stats.OnSuper();
        if (Level.ScoringData != null) Level.ScoringData.superMeterUsed += 5;
        if (OnSuperStart != null) OnSuperStart();
        ex.Able = false;
        AbstractPlayerSuper.Create(player.stats.Loadout.super, player);
    }

    // The super tells the manager it is over.
    public void EndSuperFromSuper()
    {
        if (player != null && player.stats != null) player.stats.OnSuperEnd();
        ex.Able = true;
        if (OnSuperEnd != null) OnSuperEnd();
    }

    internal void OnDeath()
    {
        EndBasic();
        ex.Firing = false;
        ex.Able = true;
    }
}
