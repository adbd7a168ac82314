// Plain stand-in for the game's damage plumbing: a dealer with a cooldown per receiver that
// applies its damage times its multiplier, tells its listeners and its owner's stats; receivers
// that pass the damage on (an enemy's to the level's timeline, a player's to the stats).
using System.Collections.Generic;
using UnityEngine;

public class DamageDealer
{
    public enum DamageSource { Neutral, Ex, Super }

    public delegate void OnDealDamageHandler(float damage, DamageReceiver receiver, DamageDealer damageDealer);

    // Which kinds of receiver a projectile's dealer may hurt.
    public class DamageTypesManager
    {
        public bool Player;
        public bool Enemies;
        public bool Other;

        public DamageTypesManager() { }

        public void PlayerProjectileDefault()
        {
            Player = false;
            Enemies = true;
            Other = true;
        }
    }

    private float damage;
    private float damageRate;
    public DamageSource damageSource;
    private readonly bool damagesPlayer;
    private readonly bool damagesEnemies;
    private readonly bool damagesOther;

    // Seconds left before each receiver can be hit again.
    private readonly Dictionary<DamageReceiver, float> cooldowns = new Dictionary<DamageReceiver, float>();

    public PlayerId PlayerId { get; set; } = PlayerId.None;
    public float DamageMultiplier { get; set; } = 1f;

    public event OnDealDamageHandler OnDealDamage;

    public DamageDealer(float damage, float damageRate) : this(damage, damageRate, DamageSource.Neutral, true, true, true) { }

    public DamageDealer(float damage, float damageRate, DamageSource source, bool damagesPlayer, bool damagesEnemies, bool damagesOther)
    {
        this.damage = damage;
        this.damageRate = damageRate;
        damageSource = source;
        this.damagesPlayer = damagesPlayer;
        this.damagesEnemies = damagesEnemies;
        this.damagesOther = damagesOther;
    }

    public void SetDamage(float damage) { this.damage = damage; }

    // A player's own attacks never hurt players.
    private bool OwnedByPlayer => PlayerId != PlayerId.None;

    private bool Damages(DamageReceiver r)
    {
        switch (r.type)
        {
            case DamageReceiver.Type.Enemy: return damagesEnemies;
            case DamageReceiver.Type.Player: return damagesPlayer && !OwnedByPlayer;
            default: return damagesOther;
        }
    }

    // Hits the receiver on the object (or the one its DamageReceiverChild points at); returns the
    // damage dealt, 0 when nothing was hit or the receiver is still on cooldown.
    public float DealDamage(GameObject hit)
    {
        if (hit == null) return 0f;
        DamageReceiver r = hit.GetComponent<DamageReceiver>();
        if (r == null)
        {
            DamageReceiverChild child = hit.GetComponent<DamageReceiverChild>();
            if (child != null) r = child.Receiver;
        }
        if (r == null || !r.enabled || !r.gameObject.activeInHierarchy || !Damages(r)) return 0f;

        float left;
        if (cooldowns.TryGetValue(r, out left) && left > 0f) return 0f;
        cooldowns[r] = damageRate;

        float dealt = damage * DamageMultiplier;
        if (dealt <= 0f) return 0f;
        r.TakeDamage(dealt, this);
        if (OnDealDamage != null) OnDealDamage(dealt, r, this);

        // The owner's stats hear of every hit its attacks land.
        if (OwnedByPlayer && r.type != DamageReceiver.Type.Player)
        {
            AbstractPlayerController owner = PlayerManager.GetPlayer(PlayerId);
            if (owner != null && owner.stats != null) owner.stats.OnDealDamage(dealt, this);
        }
        return dealt;
    }

    // Ticks the cooldowns; the owner calls it every fixed step.
    public void FixedUpdate()
    {
        if (cooldowns.Count == 0) return;
        float dt = CupheadTime.FixedDelta;
        foreach (DamageReceiver r in new List<DamageReceiver>(cooldowns.Keys))
        {
            float left = cooldowns[r] - dt;
            if (left <= 0f) cooldowns.Remove(r);
            else cooldowns[r] = left;
        }
    }
}

public class DamageReceiver : MonoBehaviour
{
    public enum Type { Enemy, Player }

    public Type type = Type.Enemy;

    // Everything this receiver has taken.
    public float TotalDamage { get; private set; }

    public event DamageDealer.OnDealDamageHandler OnDamageTaken;

    public void TakeDamage(float damage, DamageDealer dealer)
    {
        TotalDamage += damage;
        if (OnDamageTaken != null) OnDamageTaken(damage, this, dealer);

        switch (type)
        {
            case Type.Enemy:
                if (Level.Current != null) Level.Current.OnEnemyDamaged(damage);
                break;
            case Type.Player:
                PlayerStatsManager stats = GetComponent<PlayerStatsManager>();
                if (stats != null) stats.TakeDamage();
                break;
        }
    }
}

// Sits on an enemy's extra hitbox and passes hits to the enemy's receiver.
public class DamageReceiverChild : MonoBehaviour
{
    public DamageReceiver Receiver;
}
