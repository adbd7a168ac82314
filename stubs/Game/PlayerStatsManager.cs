// Plain stand-in for the game's player stats: health and its maximum from the loadout's charm,
// hurt with a spell of invulnerability, death; the super meter filled by damage dealt and by
// parries, spent by EX and super.
using System;
using UnityEngine;

public class PlayerStatsManager : MonoBehaviour
{
    public enum PlayerState { Ready, Super }

    public class DeathEvent
    {
        public PlayerId playerId;

        public DeathEvent() { }
        public DeathEvent(PlayerId playerId) { this.playerId = playerId; }
    }

    public const int BaseHealth = 3;
    // Meter per point of basic damage dealt: a card (ExCost) per 100 damage.
    public const float MeterPerDamage = 0.1f;
    public const float ParryMeter = 10f;
    public const float HurtInvulnerability = 2f;

    public int Health { get; private set; }
    public int HealthMax { get; private set; }
    public float SuperMeter { get; private set; }
    public float SuperMeterMax { get; private set; } = 50f;
    public float ExCost => 10f;
    public PlayerState State { get; private set; }
    public bool isChalice { get; private set; }
    public PlayerData.PlayerLoadouts.PlayerLoadout Loadout { get; private set; }
    public AbstractPlayerController basePlayer { get; private set; }

    // Seconds of invulnerability left after a hit; set by supers too.
    public float Invulnerable { get; set; }

    public bool CanGainSuperMeter => State != PlayerState.Super && Health > 0;
    public bool CanUseEx => SuperMeter >= ExCost && State != PlayerState.Super && Health > 0;
    public bool CanUseSuper => SuperMeter >= SuperMeterMax && State != PlayerState.Super && Health > 0
        && Loadout != null && Loadout.super != Super.None;

    // meter, max, whether the change comes with the full-card flash.
    public event Action<float, float, bool> OnSuperChangedEvent;
    public event Action<int, int> OnHealthChangedEvent;
    public event Action OnPlayerDeathEvent;
    public event Action OnPlayerReviveEvent;

    private void Awake()
    {
        basePlayer = GetComponent<AbstractPlayerController>();
    }

    private void FixedUpdate()
    {
        if (Invulnerable > 0f) Invulnerable -= CupheadTime.FixedDelta;
    }

    // Sets the stats up for a level from the save's loadout for this player.
    public void LevelInit()
    {
        if (basePlayer == null) basePlayer = GetComponent<AbstractPlayerController>();
        PlayerId id = basePlayer != null ? basePlayer.id : PlayerId.PlayerOne;
        Loadout = PlayerData.Data.Loadouts.GetPlayerLoadout(id);
        isChalice = Loadout != null && Loadout.charm == Charm.charm_chalice;
        State = PlayerState.Ready;
        SuperMeter = 0f;
        Invulnerable = 0f;
        CalculateHealthMax();
        Health = HealthMax;
        OnHealthChanged();
        OnSuperChanged(false);
    }

    public void CalculateHealthMax()
    {
        int max = BaseHealth;
        if (Loadout != null)
        {
            if (Loadout.charm == Charm.charm_health_up_1) max += 1;
            else if (Loadout.charm == Charm.charm_health_up_2) max += 2;
        }
        HealthMax = max;
    }

    public void SetHealth(int health)
    {
        Health = Mathf.Clamp(health, 0, HealthMax);
        OnHealthChanged();
    }

    // A hit from an enemy: one heart, then a spell of invulnerability.
    public void TakeDamage()
    {
        if (Health <= 0 || Invulnerable > 0f) return;
        if (Level.Current != null && Level.Current.Ending) return;
        Health -= 1;
        Invulnerable = HurtInvulnerability;
        if (Level.ScoringData != null) Level.ScoringData.numTimesHit++;
        Vibrator.Vibrate(1f, 0.2f, basePlayer != null ? basePlayer.id : PlayerId.PlayerOne);
        OnHealthChanged();
        if (Health <= 0) Die();
    }

    private void Die()
    {
        PlayerId id = basePlayer != null ? basePlayer.id : PlayerId.PlayerOne;
        SuperMeter = 0f;
        OnSuperChanged(false);
        if (OnPlayerDeathEvent != null) OnPlayerDeathEvent();
        if (Level.Current != null) Level.Current.OnPlayerDeath(new DeathEvent(id));
    }

    // A revive brings the player back with one heart.
    public void OnPreRevive()
    {
        Health = 1;
        State = PlayerState.Ready;
        Invulnerable = HurtInvulnerability;
        OnHealthChanged();
        if (OnPlayerReviveEvent != null) OnPlayerReviveEvent();
    }

    // ---- meter ----

    public void OnDealDamage(float damage, DamageDealer dealer)
    {
        // Only basic attacks charge the meter.
        if (dealer != null && dealer.damageSource != DamageDealer.DamageSource.Neutral) return;
        if (!CanGainSuperMeter || damage <= 0f) return;
        SuperMeter = Mathf.Min(SuperMeterMax, SuperMeter + damage * MeterPerDamage);
        OnSuperChanged(false);
    }

    public void SuperChangedFromParry(float multiplier)
    {
        if (!CanGainSuperMeter) return;
        SuperMeter = Mathf.Min(SuperMeterMax, SuperMeter + ParryMeter * multiplier);
        if (Level.ScoringData != null) Level.ScoringData.numParries++;
        OnSuperChanged(true);
    }

    public void OnEx()
    {
        SuperMeter = Mathf.Max(0f, SuperMeter - ExCost);
        OnSuperChanged(true);
    }

    public void OnSuper()
    {
        SuperMeter = 0f;
        State = PlayerState.Super;
        OnSuperChanged(true);
    }

    // The super is over: the player is ready again.
    public void OnSuperEnd()
    {
        State = PlayerState.Ready;
    }

    private void OnSuperChanged(bool playEffect)
    {
        if (OnSuperChangedEvent != null) OnSuperChangedEvent(SuperMeter, SuperMeterMax, playEffect);
    }

    private void OnHealthChanged()
    {
        if (OnHealthChangedEvent != null) OnHealthChangedEvent(Health, HealthMax);
    }
}
